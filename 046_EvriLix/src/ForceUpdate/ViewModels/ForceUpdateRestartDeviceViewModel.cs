/*
 * Lets the user restart the machine from the force-update flow. Any exception from
 * WindowsRestartHelper.Restart is caught and logged as an application-scope error rather than
 * reaching the caller, so the screen stays in place when the restart fails.
 */
using System;
using Caliburn.Micro;
using EvriLix.SystemBase.Utils;
using EvriLix.AnalyticsUI.Interfaces;
using Melranex.Common.Utils;
using EvriLix.Logging.Enums;

namespace EvriLix.ForceUpdate.ViewModels
{
    [AppScope(Scope.Child, isUiScreen: false, appUsing: AppUsing.CaliburnMicro)]
    public class ForceUpdateRestartDeviceViewModel : ForceUpdateBaseViewModel
    {
        public ForceUpdateRestartDeviceViewModel(IEventAggregator eventAggregator, IAnalyticsService analyticsService) : base(eventAggregator, analyticsService)
        {
        }

        public void RestartDevice()
        {
            try
            {
                WindowsRestartHelper.Restart();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to restart device", ex, MelranexLoggerScope.Application);
            }
        }
    }
}
