/*
 * Turns migration messages from the event aggregator into toast notifications and migration
 * events. A start message clears old failure toasts, resets the running total, and publishes a new
 * progress toast kept in a field. Progress messages for migration lockers update that toast's
 * percentage text. The finish message closes it and shows either a success toast or a failure
 * toast with a retry action. The progress and finish handlers read the toast field, so a start
 * message has to come first; download messages hide failure toasts on start and report success or
 * failure on finish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Languages;
using EvriLix.MigrationUI.Messages;
using LockerMigrationStartedMessage = EvriLix.MigrationUI.Messages.LockerMigrationStartedMessage;
using LockerMigrationFinishedMessage = EvriLix.MigrationUI.Messages.LockerMigrationFinishedMessage;
using EvriLix.MigrationUI.ViewModels;

namespace EvriLix.MigrationUI.Services {
    public class LockerMigrationProgressService :
        IHandle<LockerMigrationStartedMessage>,
        IHandle<SingleLockerMigrationProgressChangedMessage>,
        IHandle<LockerMigrationFinishedMessage>,
        IHandle<SingleLockerMigrationFinishedMessage>,
        IHandle<SingleLockerDownloadStartedMessage>,
        IHandle<SingleLockerDownloadFinishedMessage> {
        private readonly ILockerMigrationManager _lockerMigrationManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerMigrationStarter _lockerMigrationStarter;
        private readonly EvriLix.Core.Topics.LockerMigration.ILockerMigrationEventsService _lockerMigrationEventsService;
        /// <summary>
        /// Sum of the shares of lockers that reported exactly 100; reset to zero on each start
        /// message and grown only in CalculateTotalMigrationProgress.
        /// </summary>
        private double _totalMigrationProgress;
        /// <summary>
        /// Per-locker progress value at which a locker's share is committed to the running total.
        /// </summary>
        private const int FINISHED_MIGRATION_PROGRESS = 100;
        /// <summary>
        /// Progress toast of the current migration, set on each start message; the progress and
        /// finish handlers need it set before they run.
        /// </summary>
        private MigrationProgressViewModel _activeProgressToastNotification;

        public LockerMigrationProgressService(ILockerMigrationManager lockerMigrationManager,
                                              IEventAggregator eventAggregator,
                                              ILockerMigrationStarter lockerMigrationStarter,
                                              EvriLix.Core.Topics.LockerMigration.ILockerMigrationEventsService lockerMigrationEventsService) {
            _lockerMigrationManager = lockerMigrationManager;
            _eventAggregator = eventAggregator;
            _lockerMigrationStarter = lockerMigrationStarter;
            _lockerMigrationEventsService = lockerMigrationEventsService;
        }

        public async Task HandleAsync(LockerMigrationStartedMessage message, CancellationToken cancellationToken) {
            _totalMigrationProgress = 0;
            // Removes failure toasts left over from an earlier attempt before the new progress
            // toast appears.
            HideMigrationNotifications();
            _activeProgressToastNotification = new MigrationProgressViewModel();
            await _eventAggregator.PublishOnUIThreadAsync(new ToastNotificationMessage(_activeProgressToastNotification));

            _lockerMigrationEventsService.SendLockersUpdating();
        }

        public Task HandleAsync(LockerMigrationFinishedMessage message, CancellationToken cancellationToken) {
            _activeProgressToastNotification.Close();

            if (message.Success) {
                _lockerMigrationEventsService.SendMigrationSuccess();
                ShowFinishNotification();
            } else {
                _lockerMigrationEventsService.SendMigrationFailure();
                ShowRetryNotification();
            }

            return Task.CompletedTask;
        }

        public Task HandleAsync(SingleLockerMigrationProgressChangedMessage message, CancellationToken cancellationToken) {
            // Progress of lockers outside the migration set leaves the shown percentage unchanged.
            if (!_lockerMigrationManager.IsMigrationLocker(message.LockerId)) {
                return Task.CompletedTask;
            }

            // Example with 4 lockers and a stored total of 25: a locker at 50 shows 25 + 12.5 =
            // 37.5, and when it reports 100 the stored total becomes 50.
            double calculatedMigrationProgress =
                CalculateTotalMigrationProgress(_lockerMigrationManager.InitialV2MigrationLockersCount,
                                                message.Progress);

            // Strings.PercentDone is used as a format string with the percentage as its only
            // argument.
            _activeProgressToastNotification.ProgressText = string.Format(Strings.PercentDone,
                                                                           calculatedMigrationProgress);
            return Task.CompletedTask;
        }

        public Task HandleAsync(SingleLockerMigrationFinishedMessage message, CancellationToken cancellationToken) {
            _lockerMigrationEventsService.SendSingleLockerMigrationSuccess();

            return Task.CompletedTask;
        }

        public Task HandleAsync(SingleLockerDownloadStartedMessage message, CancellationToken cancellationToken) {
            HideMigrationNotifications();
            return Task.CompletedTask;
        }

        public Task HandleAsync(SingleLockerDownloadFinishedMessage message, CancellationToken cancellationToken) {
            if (message.Success) {
                ShowDownloadSuccessNotification();
                _lockerMigrationEventsService.SuccessfulV1Download();
                return Task.CompletedTask;
            }

            ShowDownloadFailedNotification();
            _lockerMigrationEventsService.FailedV1Download();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The publish task here and in the other toast helpers is not awaited, so the handler
        /// returns before the toast is shown.
        /// </summary>
        private void ShowDownloadSuccessNotification() {
            _eventAggregator.PublishOnUIThreadAsync(
                new BasicToastNotificationMessage(Strings.MigrationLockerDownloadSuccess));
        }

        private void ShowDownloadFailedNotification() {
            _eventAggregator.PublishOnUIThreadAsync(
                new BasicToastNotificationMessage(Strings.MigrationFailedToDownloadLocker,
                                                  Data.Client.Enums.ToastNotificationResult.Error));
        }

        private void ShowRetryNotification() {
            // Error toast whose Try again action calls RestartMigrationAndSendEvent.
            _eventAggregator.PublishOnUIThreadAsync(
                new ActionToastNotificationMessage(Strings.MigrationFailedToast,
                                                   RestartMigrationAndSendEvent,
                                                   Strings.TryAgain,
                                                   ToastNotificationResult.Error,
                                                   true,
                                                   false));
        }

        private void ShowFinishNotification() {
            _eventAggregator.PublishOnUIThreadAsync(
                new BasicToastNotificationMessage(Strings.MigrationFinishedToast));
        }

        private void HideMigrationNotifications() {
            // Matches toasts by their text, so only toasts showing the migration failure text are
            // removed.
            _eventAggregator.PublishOnUIThreadAsync(
                new RemoveToastNotificationsMessage(x => x.NotificationText == Strings.MigrationFailedToast));
        }

        /// <summary>
        /// Each locker counts for 1/totalLockers of the whole, rounded to one decimal. A value
        /// below or above 100 is added to the total only for display, while exactly 100 stores the
        /// share. With zero lockers the double division gives infinity or NaN.
        /// </summary>
        private double CalculateTotalMigrationProgress(int totalLockers, double currentLockerProgress) {
            double calculatedProgressOfLocker = Math.Round(currentLockerProgress / totalLockers, 1);

            if (currentLockerProgress != FINISHED_MIGRATION_PROGRESS) {
                return _totalMigrationProgress + calculatedProgressOfLocker;
            }

            return _totalMigrationProgress += calculatedProgressOfLocker;
        }

        /// <summary>
        /// Starts the V2 migration again, then records the retry event.
        /// </summary>
        private void RestartMigrationAndSendEvent() {
            _lockerMigrationStarter.StartV2Migration();
            _lockerMigrationEventsService.SendMigrationTryAgain();
        }
    }
}
