/*
 * Asynchronous contract that reports analytics from an array of vault sharable items.
 */
using System.Threading.Tasks;
using EvriLix.Data.Models.Vault;

namespace EvriLix.Analytics.Interfaces
{
    public interface IAdditionalAnalyticsService
    {
        Task SendAccessibleLockersAnalytics(VaultSharableItem[] items);
    }
}
