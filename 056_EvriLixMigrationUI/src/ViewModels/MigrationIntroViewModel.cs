/*
 * Shows the introduction screen for locker migration and starts the chosen migration path. Show
 * stores the migration kind, sends the analytics event that matches it, and asks the shell to
 * activate this screen through a message. InitMigration and InitV1Migration both set IsBusy,
 * remove leftover migration-failed toasts, and return the user to the explorer. The V2 path sends
 * a locker update event and then starts the V2 migration. The V1 path first opens the first cloud
 * locker that has the V1 crypto version, if there is one. Every message to the rest of the app is
 * published on the UI thread through the event aggregator.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Topics.LockerMigration;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.MigrationUI.Services;

namespace EvriLix.MigrationUI.ViewModels
{
    public class MigrationIntroViewModel : Screen, IMigrationIntroViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ILockerMigrationStarter _lockerMigrationStarter;
        private readonly ILockerMigrationEventsService _lockerMigrationEventsService;
        private readonly ILockerManager _lockerManager;

        private bool _isBusy;
        private LockersMigrationType _lockersMigrationType;

        public MigrationIntroViewModel(
            IEventAggregator eventAggregator,
            ILockerMigrationStarter lockerMigrationStarter,
            ILockerMigrationEventsService lockerMigrationEventsService,
            ILockerManager lockerManager)
        {
            _eventAggregator = eventAggregator;
            _lockerMigrationStarter = lockerMigrationStarter;
            _lockerMigrationEventsService = lockerMigrationEventsService;
            _lockerManager = lockerManager;
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public LockersMigrationType MigrationType
        {
            get => _lockersMigrationType;
            set => Set(ref _lockersMigrationType, value);
        }

        public async Task Show(LockersMigrationType migrationType)
        {
            // Busy is reset on every show because both Init methods set it to true and nothing in
            // this class sets it back to false.
            IsBusy = false;
            MigrationType = migrationType;
            SendMigrationTypeAnalytics(MigrationType);
            await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
        }

        public async Task InitMigration()
        {
            IsBusy = true;

            // Awaited first, so stale failure toasts are gone before a new attempt can raise a new
            // one.
            await ClearLeftoverMigrationNotifications();

            _lockerMigrationEventsService.SendUpdateLockers();
            await _eventAggregator.PublishOnUIThreadAsync(new BackToExplorerMessage());
            // The migration is started only after BackToExplorerMessage has been published, and
            // the call is not awaited.
            _lockerMigrationStarter.StartV2Migration();
        }

        public async Task InitV1Migration()
        {
            IsBusy = true;

            await ClearLeftoverMigrationNotifications();
            
            // Only the first cloud locker with the V1 version is opened; any further V1 lockers
            // are left alone.
            var v1Locker = _lockerManager.Lockers.FirstOrDefault(l =>
                l.Type == LockerType.Cloud &&
                l.CloudCryptoVersion == MigrationConstants.V1_LOCKER_VERSION);
            if (v1Locker is not null)
            {
                await _eventAggregator.PublishOnUIThreadAsync(new OpenLockerMessage(LockerSource.MigrationIntro, v1Locker, false));
            }

            // Published whether or not a V1 locker was found, so the user always returns to the
            // explorer.
            await _eventAggregator.PublishOnUIThreadAsync(new BackToExplorerMessage());
        }

        private void SendMigrationTypeAnalytics(LockersMigrationType migrationType)
        {
            // Each locked kind maps to one analytics event; any other value sends nothing.
            switch (migrationType)
            {
                case LockersMigrationType.V1Locked:
                    _lockerMigrationEventsService.SendLockersOutdatedV1();
                    break;
                case LockersMigrationType.V2Locked:
                    _lockerMigrationEventsService.SendLockersOutdatedV2();
                    break;
                case LockersMigrationType.AllLocked:
                    _lockerMigrationEventsService.SendLockersOutdatedV2V1();
                    break;
                default:
                    break;
            }
        }

        private Task ClearLeftoverMigrationNotifications()
        {
            // Toasts are matched only by text equal to the localized MigrationFailedToast string,
            // so toasts with any other text stay.
            return _eventAggregator.PublishOnUIThreadAsync(new RemoveToastNotificationsMessage(x => x.NotificationText == Strings.MigrationFailedToast));
        }
    }
}
