/*
 * Contract for sending an analytics event asynchronously and for deriving an analytics category
 * from a locker path.
 */
using System.Threading.Tasks;
using EvriLix.Core.Analytics.Enums;

namespace EvriLix.Core.Analytics
{
    public interface IAnalyticsManager
    {
        Task TriggerEvent(AnalyticsEvent analyticsEvent);

        AnalyticsCategory GetAnalyticsCategoryFromLockerPath(string lockerPath);
    }
}
