using System;
using System.Threading.Tasks;

namespace EvriLix.SysTray.Services.Background.Contracts
{
	/// <summary>
	/// Contains interface to interact with periodical task launcher
	/// </summary>
	public interface IPeriodicalTask : IDisposable
	{
		/// <summary>
		/// Code that should be executed by task
		/// </summary>
		/// <returns>void</returns>
		Task Run();

		/// <summary>
		/// Used to setup delegate for periodical task (IE Timer.Elapsed)
		/// Attention: in some cases needs to be called in order for the task to run
		/// </summary>
		void Initialize();
	}
}
