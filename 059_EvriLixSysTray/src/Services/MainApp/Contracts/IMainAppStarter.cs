/*
 * Contract for starting the main app, either plainly or for a given locker path and source.
 */
using EvriLix.Data.Enums;

namespace EvriLix.SysTray.Services.MainApp.Contracts
{
	public interface IMainAppStarter
	{
		void Start();
		void Start(string lockerPath, LockerSource source);
	}
}
