/*
 * Reports that the read-only banner in the file explorer was closed, as one
 * FileExplorer/CloseReadonlyBanner event sent through the shared analytics service.
 */
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.Core.Analytics.Enums;
using EvriLix.SystemBase.Utils;

namespace EvriLix.AnalyticsUI.Services
{
    [AppScope(Scope.Ai, true, AppUsing.ClientInstance)]
    public class FileExplorerAnalyticsService : IFileExplorerAnalyticsService
    {
        private readonly IAnalyticsService _analyticsService;

        public FileExplorerAnalyticsService(IAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
        }
        
        public void SendCloseReadonlyBannerEvent()
        {
            // No label or isMainApp is given, so the label and cm2 go out empty.
            _analyticsService.FireEvent(AnalyticsCategory.FileExplorer, AnalyticsAction.CloseReadonlyBanner);
        }
    }
}
