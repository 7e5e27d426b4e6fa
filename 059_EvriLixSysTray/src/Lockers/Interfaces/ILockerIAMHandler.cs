/*
 * Declares two contracts: one loads cloud lockers asynchronously, and the other updates a managed
 * locker's share status from a vault item.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Vault;

namespace EvriLix.SysTray.Lockers.Interfaces
{
	public interface ICloudLockerManager
	{
		Task LoadCloudLockers();
	}

	public interface ILockerShareStatusManager
	{
		void UpdateLockerShareStatus(Core.Lockers.ManagedLocker locker, VaultSharableItem item);
	}
}
