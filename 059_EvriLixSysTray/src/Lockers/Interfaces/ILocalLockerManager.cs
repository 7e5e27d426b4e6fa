/*
 * Contract for loading local lockers, with a flag that suppresses saving them.
 */
namespace EvriLix.SysTray.Lockers.Interfaces
{
	public interface ILocalLockerManager
	{
		bool SuppressLockersSave { get; set; }
		void LoadLocalLockers();
	}
}
