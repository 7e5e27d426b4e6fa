/*
 * Two analytics contracts that take vault items: one sends accessible-locker information, and the
 * other sends cloud locker versions asynchronously.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Vault;

namespace EvriLix.SysTray.Services.Analytics.Contracts
{
	public interface ISharedLockersAnalyticsService
	{
		void SendAccessibleLockersInformation(VaultSharableItem[] items);
	}
	
	public interface ILockersVersionsAnalyticsService
	{
		Task SendCloudLockersVersions(VaultSharableItem[] items);
	}
}
