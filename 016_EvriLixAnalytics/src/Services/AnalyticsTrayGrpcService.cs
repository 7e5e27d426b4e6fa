/*
 * Exposes the app's analytics to the tray over gRPC. View-mode events and file-category lookups go
 * to the Google Analytics service, and general events go to the analytics manager. Every call runs
 * synchronously and returns an already completed task.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Analytics.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Data.Enums;

namespace EvriLix.Analytics.Services
{
    public class AnalyticsTrayGrpcService : IGrpcService<IAnalyticsTrayGrpcService>, IGrpcServiceBuilder, IAnalyticsTrayGrpcService
    {
        private readonly IGoogleAnalyticsService _googleAnalyticsService;
        private readonly IAnalyticsManager _analyticsManager;

        public AnalyticsTrayGrpcService(IGoogleAnalyticsService googleAnalyticsService, IAnalyticsManager analyticsManager)
        {
            _googleAnalyticsService = googleAnalyticsService;
            _analyticsManager = analyticsManager;
        }

        public Task FireViewModeAnalytics(bool cloudLocker, ViewEnum viewMode)
        {
            _googleAnalyticsService.FireViewModeAnalytics(cloudLocker, viewMode);

            return Task.CompletedTask;
        }

        public string GetFileCategory(string path)
        {
            return _googleAnalyticsService.GetFileCategory(path);
        }

        /// <summary>
        /// A non-empty fileExtension replaces the event's Label with the file category that
        /// GetFileCategory returns for it. A null or empty extension leaves the label as received.
        /// The event is then passed to the manager.
        /// </summary>
        public Task TriggerEvent(AnalyticsEvent analyticsEvent, string fileExtension = null)
        {
            if (!string.IsNullOrEmpty(fileExtension))
            {
                analyticsEvent.Label = _googleAnalyticsService.GetFileCategory(fileExtension);
            }

            _analyticsManager.TriggerEvent(analyticsEvent);

            return Task.CompletedTask;
        }
    }
}
