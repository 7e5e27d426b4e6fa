/*
 * Builds the status screen for a sidebar locker row. A locker the migration manager counts as a
 * migration locker gets a LockerMigrationStatusViewModel, told whether a migration is running now;
 * any other locker gets a new LockerSyncStatusViewModel. Each call makes a new instance, and
 * SideBarItemViewModel calls it again on migration messages to decide whether to swap.
 */
using System;
using Caliburn.Micro;
using EvriLix.MigrationUI.Services;
using EvriLix.MigrationUI.ViewModels;
using EvriLix.Sidebar.LeftSideBar.ViewModels;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Sidebar.LeftSideBar.Factories
{
    [AppScope(Scope.Child, isUiScreen: true, appUsing: AppUsing.AutoFac)]
    public class LockerStatusViewModelFactory : ILockerStatusViewModelFactory
    {
        private readonly ILockerMigrationManager _lockerMigrationManager;
        private readonly IEventAggregator _eventAggregator;

        public LockerStatusViewModelFactory(ILockerMigrationManager lockerMigrationManager,
            IEventAggregator eventAggregator)
        {
            _lockerMigrationManager = lockerMigrationManager;
            _eventAggregator = eventAggregator;
        }

        public Screen Create(Guid lockerId)
        {
            bool isLockerMigrationRunning = _lockerMigrationManager.IsMigrationRunning();
            bool isMigrationLocker = _lockerMigrationManager.IsMigrationLocker(lockerId);

            if (isMigrationLocker)
               return new LockerMigrationStatusViewModel(_eventAggregator, lockerId, isLockerMigrationRunning);

            return new LockerSyncStatusViewModel();
        }
    }
}
