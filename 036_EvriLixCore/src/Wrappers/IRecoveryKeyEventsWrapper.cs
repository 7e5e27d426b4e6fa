/*
 * Declares two Task operations whose isKeyChainSet flag defaults to false when omitted.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Wrappers
{
    public interface IRecoveryKeyEventsWrapper
    {
        Task SendRecoveryKeyScreenToAnalytics(bool isKeyChainSet = false);
        Task SendRecoveryKeyCopyToAnalytics(bool isKeyChainSet = false);
    }
}
