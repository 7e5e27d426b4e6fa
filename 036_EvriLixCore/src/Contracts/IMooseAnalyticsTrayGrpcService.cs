/*
 * Sends one Moose AnalyticsMessage asynchronously.
 */
using EvriLix.Core.Analytics.Moose;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IMooseAnalyticsTrayGrpcService
    {
        Task SendEvent(AnalyticsMessage payload);
    }
}
