/*
 * Coordinates application updates through one of two paths: the built-in updater of the active
 * MelranexApp instance, used when the alternative-updater setting is on and an instance exists, or
 * the MelranexUpdateServiceClient. Initialize must run before CheckForUpdates, because it loads
 * the force-update feature flag and picks which path is live. With force update enabled, found
 * updates install without asking and later steps open force-update screens; otherwise dialogs ask
 * the user. An installer is started only after its signature check passes, and then the app is
 * asked to close.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using DevExpress.Xpf.Core;
using Melranex.Common.Classes;
using Melranex.Common.Validation.FileSigning;
using Melranex.Communication.UpdateService.Data.Enums;
using Melranex.Communication.UpdateService.Data.Json;
using EvriLix.Application.Abstract;
using EvriLix.Core.Authentication;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Core.Settings;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using ForceUpdateScreens = EvriLix.Data.Update.Enums.ForceUpdateScreen;
using EvriLix.ForceUpdate.Messages;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.GlobalMessengerService;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;
using EnumExtensions = EvriLix.Core.Extensions.EnumExtensions;

namespace EvriLix.Services.UpdaterService
{
    [AppScope(Scope.AppLocal, true)]
    public class UpdaterService : IUpdaterService
    {
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        /// <summary>
        /// Lazy defers reading the setting to first use in Initialize; missing global settings
        /// count as false.
        /// </summary>
        private readonly Lazy<bool> _useInternalUpdater = new Lazy<bool>(() =>
            SettingsManager.GlobalSettings?.UseAlternativeUpdater.Value ?? false);

        private readonly IMessageDialogService _messageDialogService;
        private readonly IGlobalMessengerService _globalMessengerService;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly MelranexUpdateServiceClient _melranexUpdateServiceClient;
        private readonly ICloudApp _cloudApp;

        /// <summary>
        /// True only after Initialize took the built-in path; CheckForUpdates uses it to choose
        /// which updater to call.
        /// </summary>
        private bool _internalUpdaterInitialized;
        /// <summary>
        /// Stays false until Initialize has awaited the feature flag, so callbacks arriving before
        /// that take the prompting branches.
        /// </summary>
        private bool _isForceUpdateEnabled;

        public bool UpdaterAvailable => MelranexApp.ActiveInstance != null && MelranexApp.ActiveInstance.UpdateServiceAvailable;

        public UpdateChannel UpdateChannel => SettingsManager.GlobalSettings.UpdateChannel;

        public UpdaterService(IMessageDialogService messageDialogService, IGlobalMessengerService globalMessengerService,
            ILockerDialogService lockerDialogService, MelranexUpdateServiceClient melranexUpdateServiceClient, IEventAggregator eventAggregator, ICloudApp cloudApp)
        {
            _messageDialogService = messageDialogService;
            _globalMessengerService = globalMessengerService;
            _lockerDialogService = lockerDialogService;
            _melranexUpdateServiceClient = melranexUpdateServiceClient;
            // The client is given a reference to this service before its own Initialize runs.
            _melranexUpdateServiceClient.UpdaterService = this;

            _eventAggregator = eventAggregator;
            _cloudApp = cloudApp;

            // Without an active instance no built-in updater events are subscribed, and only the
            // client path can work.
            if (MelranexApp.ActiveInstance != null)
            {
                MelranexApp.ActiveInstance.FoundUpdates += ShowUpdatesFoundDialog;
                MelranexApp.ActiveInstance.FoundNoUpdates += ShowNoUpdatesFoundMessage;
                MelranexApp.ActiveInstance.InstalledUpdates += ShowUpdateInstalledMessage;
                MelranexApp.ActiveInstance.UpdateRebootRequested += ShowUpdateRebootRequestedMessage;
                MelranexApp.ActiveInstance.UpdateRequestedAppShutdown += ShowUpdateRequiresAppShutdownMessage;
                _internalUpdaterInitialized = false;
            }
        }

        public async Task Initialize()
        {
            _isForceUpdateEnabled = await ForceUpdateEnabled();
            if (_useInternalUpdater.Value && MelranexApp.ActiveInstance != null)
            {
                // The update channel is passed as its enum member string value.
                MelranexApp.ActiveInstance.DoAppReady(UpdateChannel.GetEnumMemberValue());
                _internalUpdaterInitialized = true;
            }
            else
            {
                // The client starts on a background task that is not awaited, so Initialize
                // returns before the client is ready.
                TaskRunner.Run(_melranexUpdateServiceClient.Initialize);
            }
        }

        public async Task<bool> CheckForUpdates()
        {
            // On the built-in path the check is only triggered and true returns at once; results
            // arrive later through the FoundUpdates and FoundNoUpdates handlers.
            if (_internalUpdaterInitialized)
            {
                MelranexApp.ActiveInstance?.DoCheckForUpdates();
                return true;
            }

            // On the client path the check runs on the thread pool and its own result is returned.
            return await Task.Run(_melranexUpdateServiceClient.CheckForUpdates);
        }

        public void Shutdown()
        {
            TaskRunner.Run(_melranexUpdateServiceClient.Shutdown);
        }

        public void UpdatesFound(UpdateFoundMessage updateInfo)
        {
            // new Version throws if the version string cannot be parsed, before any decision is
            // made.
            UpdateInfo info = new UpdateInfo(new Version(updateInfo.Version), updateInfo.Path, updateInfo.Title,
                updateInfo.Description);


            // The decision is written back into the message's DownloadAction rather than returned;
            // force update installs without showing release notes.
            if (_isForceUpdateEnabled)
            {
                updateInfo.DownloadAction = DownloadAction.Install;
            }
            else if (_lockerDialogService.ShowUpdateReleaseNotesDialog(info) == DialogResult.Yes)
            {
                updateInfo.DownloadAction = DownloadAction.Install;
            }
            else
            {
                updateInfo.DownloadAction = DownloadAction.Skip;
            }
        }

        public void UpdatesDownloaded(UpdateDownloadedMessage updateInfo)
        {
            // Every downloaded update is set to restart and install, with no prompt.
            updateInfo.InstallAction = InstallAction.RestartAndInstall;
        }

        public void NoUpdatesFound()
        {
            ShowNoUpdatesFoundMessage(this, EventArgs.Empty);
        }

        public void AppShutdownRequired(UpdateInstallResultMessage updateInfo)
        {
            UpdateInfo info = new UpdateInfo(new Version(updateInfo.Version), updateInfo.Path, updateInfo.Title,
                updateInfo.Description);

            // Force update replaces the confirm dialog with a restart-and-update screen that
            // carries the update info.
            if (_isForceUpdateEnabled)
            {
                _eventAggregator.PublishOnUIThread(
                    new ActivateForceUpdateScreenMessage(ForceUpdateScreens.RestartAndUpdate, info));
            }
            else
            {
                ShowUpdateRequiresAppShutdownMessage(this, info);
            }
        }

        public void SystemRebootRequired()
        {
            if (_isForceUpdateEnabled)
            {
                _eventAggregator.PublishOnUIThread(
                    new ActivateForceUpdateScreenMessage(ForceUpdateScreens.RestartDevice));
            }
            else
            {
                ShowUpdateRebootRequestedMessage(this, EventArgs.Empty);
            }
        }

        public void UpdatesInstalled(UpdateInstallResultMessage updateInfo)
        {
            if (_isForceUpdateEnabled)
            {
                _eventAggregator.PublishOnUIThread(
                    new ActivateForceUpdateScreenMessage(ForceUpdateScreens.RestartApp));
            }
            else
            {
                ShowUpdateInstalledMessage(this, EventArgs.Empty);
            }
        }

        public void VerifyAndStartUpdateWithShutdown(UpdateInfo updateInfo)
        {
            // Passes this service as the sender to the private overload.
            VerifyAndStartUpdateWithShutdown(this, updateInfo);
        }

        private void ShowUpdatesFoundDialog(object sender, UpdateEventArgs e)
        {
            // The answer is written into the event args, where the built-in updater reads it after
            // the handler returns.
            e.InstallUpdate = _lockerDialogService.ShowUpdateReleaseNotesDialog(e.UpdateInfo) == DialogResult.Yes;
        }

        private void ShowNoUpdatesFoundMessage(object sender, EventArgs e)
        {
            _messageDialogService.ShowInfoMessage(Strings.NoNewUpdatesYet, Strings.CheckForUpdates);
        }

        private void ShowUpdateInstalledMessage(object sender, EventArgs e)
        {
            // Yes is the default answer; the answer decides the contents of the global
            // UpdateInstalledMessage.
            bool restartNow = _messageDialogService.ConfirmMessage(Strings.AfterUpdateRestartPrompt, Strings.UpdateInstalled, MessageBoxResult.Yes);
            _globalMessengerService.PostGlobalMessage(new UpdateInstalledMessage(invokeRestart: !restartNow));
        }

        private void ShowUpdateRebootRequestedMessage(object sender, EventArgs e)
        {
            _messageDialogService.ShowWarningMessage(Strings.AfterUpdateRebootPrompt, Strings.UpdateInstalled);
        }

        private void ShowUpdateRequiresAppShutdownMessage(object sender, UpdateInfo updateInfo)
        {
            bool install = _messageDialogService.ConfirmMessage(Strings.UpdateRequiresAppShutdownMessage,
                Strings.UpdateRequiresAppShutdownHeader,
                MessageBoxResult.Yes);
            // If the user declines, nothing further happens and the update stays pending.
            if (install)
            {
                VerifyAndStartUpdateWithShutdown(sender, updateInfo);
            }
        }

        private void VerifyAndStartUpdateWithShutdown(object sender, UpdateInfo updateInfo)
        {
            try
            {
                // A failed signature check ends the method silently, with no process started and
                // no warning shown.
                if (VerifySignature(updateInfo.Path))
                {
                    ProcessStartHelper.StartProcess(updateInfo.Path, "", true);
                    // The close request is posted only after the installer process has been
                    // started.
                    _globalMessengerService.PostGlobalMessage(new ApplicationCloseRequestedMessage());
                }
            }
            catch (Exception e)
            {
                _messageDialogService.ShowWarningMessage(Strings.UnableToUpdateMessage, Strings.UnableToUpdateHeader);
                _logger.Error("Failed to update: ", e);
            }
        }

        public static bool VerifySignature(string path)
        {
            // The expected certificate is built from fixed values, and the file is valid only if
            // FileSignatureValidationHelper matches it against them.
            CertificateInfo certInfo = new CertificateInfo("a4f97db7178d499cae99ae49eb24bdb3bf21977f", "Example Holdings S.A.",
                "2.5.4.15");
            return FileSignatureValidationHelper.IsValid(path, certInfo);
        }

        private async Task<bool> ForceUpdateEnabled()
        {
            // The flag comes from the cloud app's feature switches and is read once per Initialize
            // call.
            return await _cloudApp.IsFeatureEnabled(FeatureEnum.ForceUpdate);
        }
    }
}
