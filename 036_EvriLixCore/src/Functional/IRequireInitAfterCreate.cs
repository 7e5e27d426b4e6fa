using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Core.Functional
{
	/// <summary>
	/// A service that starts its work once the container has created it; the start awaits every
	/// <see cref="Start"/> before the modules' initializers run.
	/// </summary>
	public interface IRequireInitAfterCreate
	{
		Task Start(CancellationToken ct);
	}
}
