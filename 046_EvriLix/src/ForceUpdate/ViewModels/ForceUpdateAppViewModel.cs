/*
 * Runs an update check through the tray service with CheckForUpdatesArgs built from false. When
 * the check completes, it publishes a screen-switch message on the UI thread: Updating if the
 * result reports success, Failed otherwise.
 */
using System;
using Caliburn.Micro;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Data.Update.Models;
using ForceUpdateScreens = EvriLix.Data.Update.Enums.ForceUpdateScreen;
using EvriLix.ForceUpdate.Messages;
using EvriLix.AnalyticsUI.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.ForceUpdate.ViewModels
{
    [AppScope(Scope.Child, isUiScreen: false, appUsing: AppUsing.CaliburnMicro)]
    public class ForceUpdateAppViewModel : ForceUpdateBaseViewModel
    {
        private readonly IUpdateTrayService _updateTrayService;

        public ForceUpdateAppViewModel(IEventAggregator eventAggregator,
            IAnalyticsService analyticsService,
            IUpdateTrayService updateTrayService) : base(eventAggregator, analyticsService)
        {
            _updateTrayService = updateTrayService;
        }

        public async void CheckForUpdates()
        {
            var result = await _updateTrayService.CheckForUpdates(new CheckForUpdatesArgs(false));
            // No UpdateInfo is attached, so receivers of this message see null for it.
            EventAggregator.PublishOnUIThread(new ActivateForceUpdateScreenMessage(result.Success ? ForceUpdateScreens.Updating : ForceUpdateScreens.Failed));
        }
    }
}
