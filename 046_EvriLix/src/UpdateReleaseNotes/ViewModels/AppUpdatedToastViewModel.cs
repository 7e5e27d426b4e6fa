/*
 * View model for the toast shown after the app has updated, with fixed text and a version line
 * built once from the running app version. ShowLatestReleaseNotes runs the action given at
 * construction and then closes the toast. Closing only raises NotificationCloseFired, with the
 * toast as both sender and argument, and leaves the removal to the handler.
 */
using Caliburn.Micro;
using EvriLix.Core.Settings;
using EvriLix.Data.Client.Contracts.ToastNotifications;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Languages;
using System;

namespace EvriLix.UpdateReleaseNotes.ViewModels
{
    public class AppUpdatedToastViewModel : Screen, IToastNotification
    {
        private string _versionText;
        private readonly Action _showLatestReleaseNotesAction;

        public event EventHandler<IToastNotification> NotificationCloseFired;

        public ToastNotificationResult NotificationType => ToastNotificationResult.AppUpdated;

        public string NotificationText => Strings.EvriLixIsUpToDate;

        public bool IsSticky => false;

        public bool IsTimeoutEnabled { get; set; }

        public int TimeOutInSeconds { get; set; }

        public Guid LockerId => Guid.Empty;

        public string VersionText
        {
            get => _versionText;
            set => Set(ref _versionText, value);
        }

        public AppUpdatedToastViewModel(Action action)
        {
            VersionText = string.Format(Strings.YourVersionIs, SettingsManager.GetAppVersion());
            _showLatestReleaseNotesAction = action;
        }

        public void ShowLatestReleaseNotes()
        {
            // Runs before Close, so the release notes are already requested by the time handlers
            // of NotificationCloseFired run.
            _showLatestReleaseNotesAction.Invoke();

            Close();
        }

        public void Close()
        {
            NotificationCloseFired?.Invoke(this, this);
        }
    }
}
