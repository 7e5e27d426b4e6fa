/*
 * Contract with a single async call that activates forced update when needed.
 */
using System.Threading.Tasks;

namespace EvriLix.SysTray.Services.Update.ForceUpdate
{
	public interface IForceUpdateActivationService
	{
		Task ActivateForceUpdateIfNeeded();
	}
}
