/*
 * Last screen of a successful forced update: RestartApp publishes, on the UI thread, an
 * application close request with reloadFromHost true and ignoreProcesses left false.
 */
using Caliburn.Micro;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;
using EvriLix.AnalyticsUI.Interfaces;

namespace EvriLix.ForceUpdate.ViewModels
{
    [AppScope(Scope.Child, isUiScreen: false, appUsing: AppUsing.CaliburnMicro)]
    public class SuccessfulForceUpdateViewModel : ForceUpdateBaseViewModel
    {
        public SuccessfulForceUpdateViewModel(IEventAggregator eventAggregator, IAnalyticsService analyticsService) : base(eventAggregator, analyticsService)
        {
        }

        public void RestartApp()
        {
            EventAggregator.PublishOnUIThread(new ApplicationCloseRequestedMessage(true));
        }
    }
}
