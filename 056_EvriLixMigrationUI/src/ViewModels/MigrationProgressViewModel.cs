/*
 * A sticky toast with a progress display for a running migration. Its text starts at zero percent,
 * and Close raises NotificationCloseFired with the toast itself as both sender and argument, so
 * the host that shows it can remove it.
 */
using System;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts.ToastNotifications;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Languages;

namespace EvriLix.MigrationUI.ViewModels
{
    public class MigrationProgressViewModel : Screen, IToastNotification
    {
        private string _progressText;
        private const int INITIAL_PROGRESS_PERCENT = 0;

        public event EventHandler<IToastNotification> NotificationCloseFired;

        public ToastNotificationResult NotificationType => ToastNotificationResult.MigrationInProgress;
        public string NotificationText => Strings.MigrationProgressToastText;
        public bool IsSticky => true;
        public bool IsTimeoutEnabled { get; set; }
        public int TimeOutInSeconds { get; set; }
        public bool HasProgress => true;

        public string ProgressText
        {
            get => _progressText;
            set => Set(ref _progressText, value);
        }

        public Guid LockerId { get; set; }

        public MigrationProgressViewModel()
        {
            // Fills the localized percent format with 0, so the toast reads zero percent until
            // ProgressText is set to a newer value.
            ProgressText = string.Format(Strings.PercentDone, INITIAL_PROGRESS_PERCENT);
        }

        public void Close()
        {
            // With no subscriber, the null-conditional call does nothing and the toast stays.
            NotificationCloseFired?.Invoke(this, this);
        }
    }
}
