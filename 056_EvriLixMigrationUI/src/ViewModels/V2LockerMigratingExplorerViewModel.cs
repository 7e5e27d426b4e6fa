/*
 * An explorer container screen with paste disabled. It asks to be activated whenever the migration
 * manager reports a running migration; refresh and the after-activation step do nothing.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.MigrationUI.ViewModels
{
    public class V2LockerMigratingExplorerViewModel : Screen, IFileExplorerContainer
    {
        private readonly ILockerMigrationManager _lockerMigrationManager;

        public bool IsPasteEnabled => false;

        public V2LockerMigratingExplorerViewModel(ILockerMigrationManager lockerMigrationManager)
        {
            _lockerMigrationManager = lockerMigrationManager;
        }

        public void RefreshContainer()
        {
            // Method intentionally left empty.
        }

        public Task AfterActivate()
        {
            return Task.CompletedTask;
        }

        public bool ShouldBeActivated(int filesCount, Guid lockerId, bool isInLockerRoot)
        {
            // The locker id, file count and root flag are not checked, so this applies to every
            // locker while a migration runs.
            return _lockerMigrationManager.IsMigrationRunning();
        }
    }
}
