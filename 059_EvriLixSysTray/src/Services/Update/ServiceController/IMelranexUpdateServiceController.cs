/*
 * Contract that asynchronously applies a start, stop or restart action to the update service and
 * answers with a bool.
 */
using System.Threading.Tasks;
using EvriLix.SysTray.Services.Update.Enums;

namespace EvriLix.SysTray.Services.Update.ServiceController
{
	public interface IMelranexUpdateServiceController
	{
		Task<bool> ControlUpdateService(UpdateServiceAction action);
	}
}
