/*
 * Tray analytics: fires view-mode events, looks up a file category by path, and triggers an
 * AnalyticsEvent with a file extension.
 */
using EvriLix.Core.Analytics;
using EvriLix.Data.Enums;
using System.Threading.Tasks;

namespace EvriLix.Core.Contracts
{
    public interface IAnalyticsTrayGrpcService
    {
        Task FireViewModeAnalytics(bool cloudLocker, ViewEnum viewMode);
        string GetFileCategory(string path);
        Task TriggerEvent(AnalyticsEvent analyticsEvent, string fileExtension);
    }
}
