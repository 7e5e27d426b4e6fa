/*
 * Hands the update details to the installation service, which verifies them and starts the update
 * with a shutdown. UpdateInfo is a settable property read only when RestartAndUpdate runs, so it
 * has to hold the intended update by then. Whatever it holds at that moment, null included, is
 * passed on unchanged.
 */
using Caliburn.Micro;
using Melranex.Common.Classes;
using EvriLix.Services.UpdaterService;
using EvriLix.SystemBase.Utils;
using EvriLix.AnalyticsUI.Interfaces;

namespace EvriLix.ForceUpdate.ViewModels
{
    [AppScope(Scope.Child, isUiScreen: false, appUsing: AppUsing.CaliburnMicro)]
    public class ForceUpdateRestartToUpdateViewModel : ForceUpdateBaseViewModel
    {
        private readonly IUpdateInstallationService _updateInstallationService;
        public UpdateInfo UpdateInfo { get; set; }

        public ForceUpdateRestartToUpdateViewModel(IEventAggregator eventAggregator,
            IUpdateInstallationService updateInstallationService,
            IAnalyticsService analyticsService) : base(eventAggregator, analyticsService)
        {
            _updateInstallationService = updateInstallationService;
        }

        public void RestartAndUpdate()
        {
            _updateInstallationService.VerifyAndStartUpdateWithShutdown(UpdateInfo);
        }
    }
}
