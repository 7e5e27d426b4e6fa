/*
 * Answers update lifecycle callbacks from the updater, either with user dialogs or, when forced
 * updates are on, with force-update screen messages. Found updates are offered through a
 * release-notes dialog, and downloaded updates are always installed. After installation the user
 * is asked about restarting. A needed shutdown hands the installer to IUpdateInstallationService
 * after confirmation. The force-update flag is read from the feature toggle service once
 * ApplicationReadyMessage arrives. Several methods block on dialog tasks with .Result and return
 * tasks that are already complete.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using Melranex.Common.Classes;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.Data.Update.Enums;
using EvriLix.Data.Update.Interfaces;
using ForceUpdateScreens = EvriLix.Data.Update.Enums.ForceUpdateScreen;
using EvriLix.ForceUpdate.Messages;
using EvriLix.Services.GlobalMessengerService;
using EvriLix.SystemBase.Utils;
using EvriLix.Shell.Messages;

// ReSharper disable once CheckNamespace

namespace EvriLix.Services.UpdaterService
{
    // Inside the namespace, so that it is found before EvriLix.Services' own IFeatureToggleService.
    using IFeatureToggleService = EvriLix.Core.Contracts.IFeatureToggleService;

    [AppScope(Scope.Global)]
    public class UpdateMessagingService : IUpdateMessagingService, IUpdateAppService, IHandle<ApplicationReadyMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IGlobalMessengerService _globalMessengerService;
        private readonly IUpdateInstallationService _updateInstallationService;
        private readonly IFeatureToggleService _featureToggleService;

        /// <summary>
        /// Public setter: besides the ready-message handler, any caller can switch the forced path
        /// on or off.
        /// </summary>
        public bool IsForceUpdateEnabled { get; set; }

        public UpdateMessagingService(ILockerDialogService lockerDialogService, IMessageDialogService messageDialogService, 
            IGlobalMessengerService globalMessengerService, IUpdateInstallationService updateInstallationService,
            IEventAggregator eventAggregator, IFeatureToggleService featureToggleService)
        {
            _eventAggregator = eventAggregator;
            _lockerDialogService = lockerDialogService;
            _messageDialogService = messageDialogService;
            _globalMessengerService = globalMessengerService;
            _updateInstallationService = updateInstallationService;
            _featureToggleService = featureToggleService;
        }

        public Task<UpdateAction> AppUpdatesFound(UpdateInfo updateInfo)
        {
            // Runs the dialog synchronously and wraps the answer; the returned task is already
            // complete.
            return Task.FromResult(AppUpdatesFoundSync(updateInfo));
        }

        public UpdateAction AppUpdatesFoundSync(UpdateInfo updateInfo)
        {
            // Forced updates download without asking.
            if (IsForceUpdateEnabled)
            {
                return UpdateAction.Download;
            }


            var releaseInfo = new ReleaseInfo
            {
                Version = updateInfo.Version.ToString(),
                Title = updateInfo.Title,
                Description = updateInfo.Description
            };

            // .Result blocks this thread until the release-notes dialog returns; only Yes
            // downloads, and any other answer ignores the update.
            var updateVersionDialogResult = _lockerDialogService.ShowUpdateReleaseNotesDialog(releaseInfo).Result;
            if (updateVersionDialogResult == DialogResult.Yes)
            {
                return UpdateAction.Download;
            }

            return UpdateAction.Ignore;
        }

        public Task<UpdateAction> AppUpdatesDownloaded(UpdateInfo updateInfo)
        {
            // Every downloaded update is installed, with no prompt.
            return Task.FromResult(UpdateAction.Install);
        }

        public Task AppUpdateInstalled()
        {
            if (IsForceUpdateEnabled)
            {
                // The restart is left to the force-update screen; no dialog is shown.
                _eventAggregator.PublishOnUIThread(new ActivateForceUpdateScreenMessage(ForceUpdateScreens.RestartApp));
                return Task.CompletedTask;
            }
            
            var result = _messageDialogService.ConfirmMessage(
                Strings.AfterUpdateRestartPrompt, 
                Strings.UpdateInstalled, MessageBoxResult.Yes).Result;
            // Yes gives RestartDeferred false; a No answer posts UpdateInstalledMessage(true).
            _globalMessengerService.PostGlobalMessage(new UpdateInstalledMessage(!result));

            return Task.CompletedTask;
        }

        public Task AppShutdownRequired(UpdateInfo updateInfo)
        {
            if (IsForceUpdateEnabled)
            {
                // Passes updateInfo along with the force-update screen message.
                _eventAggregator.PublishOnUIThread(new ActivateForceUpdateScreenMessage(ForceUpdateScreens.RestartAndUpdate, updateInfo));
                return Task.CompletedTask;
            }
            
            var confirm = _messageDialogService.ConfirmMessage(
                Strings.UpdateRequiresAppShutdownMessage,
                Strings.UpdateRequiresAppShutdownHeader,
                MessageBoxResult.Yes).Result;

            // Declining leaves the application running and the update not started.
            if (!confirm)
            {
                return Task.CompletedTask;
            }

            _updateInstallationService.VerifyAndStartUpdateWithShutdown(updateInfo);
            return Task.CompletedTask;
        }

        public Task SystemRebootRequired()
        {
            // Forced mode shows the restart-device screen instead of the warning.
            if (IsForceUpdateEnabled)
            {
                _eventAggregator.PublishOnUIThread(new ActivateForceUpdateScreenMessage(ForceUpdateScreens.RestartDevice));
                return Task.CompletedTask;
            }
            
            _messageDialogService.ShowWarningMessage(
                Strings.AfterUpdateRebootPrompt,
                Strings.UpdateInstalled);

            return Task.CompletedTask;
        }

        public Task NoAppUpdatesFound()
        {
            // Shown even when forced updates are on, as this method has no forced branch.
            _messageDialogService.ShowInfoMessage(Strings.NoNewUpdatesYet, Strings.CheckForUpdates);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The flag changes once the await completes.
        /// </summary>
        public async Task HandleAsync(ApplicationReadyMessage message, CancellationToken cancellationToken)
        {
            // Until this runs, IsForceUpdateEnabled is false unless set elsewhere, so early
            // callbacks take the dialog path.
            IsForceUpdateEnabled = await _featureToggleService.IsForceUpdateEnabled();
        }
    }
}
