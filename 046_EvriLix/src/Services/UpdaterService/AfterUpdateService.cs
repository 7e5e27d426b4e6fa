/*
 * Handles the client's first run after an update. At construction, if the stored setting asks for
 * it, it publishes an app-updated toast on the UI thread. The toast holds a callback to
 * ShowLatestReleaseNotes, which fetches the latest release for the configured update channel and
 * opens the release-notes dialog.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Application.Abstract;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;
using EvriLix.UpdateReleaseNotes.ViewModels;

namespace EvriLix.Services.UpdaterService
{
    [AppScope(Scope.Child, registerAsInterface: true, isUiScreen: true, appUsing: AppUsing.AutoFac)]
    public class AfterUpdateService : IAfterUpdateService
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly IUpdateTrayService _updateTrayService;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IEventAggregator _eventAggregator;

        public AfterUpdateService(IUpdateTrayService updateTrayService, ILockerDialogService lockerDialogService, IEventAggregator eventAggregator)
        {
            _updateTrayService = updateTrayService;
            _lockerDialogService = lockerDialogService;
            _eventAggregator = eventAggregator;

            if (SettingsManager.GetShowAppUpdatedToast())
                ShowAppUpdatedToast();
        }

        private void ShowAppUpdatedToast()
        {
            var updateToast = new AppUpdatedToastViewModel(async () => await ShowLatestReleaseNotes());
            _eventAggregator.PublishOnUIThread(new ToastNotificationMessage(updateToast));
            // Clearing the flag right after publishing makes the toast show once; later
            // constructions skip it until the setting is turned on again.
            SettingsManager.SetShowAppUpdatedToast(false);
        }

        public async Task ShowLatestReleaseNotes()
        {
            var latestRelease = await _updateTrayService.GetLatestRelease(SettingsManager.GetUpdateChannel());

            // A null release is logged and nothing is shown; the toast callback gets no other
            // feedback.
            if (latestRelease == null)
            {
                _logger.Error("Failed getting latest release notes from updater service");
                return;
            }

            _lockerDialogService.ShowUpdateReleaseNotesDialog(latestRelease, true);
        }
    }
}
