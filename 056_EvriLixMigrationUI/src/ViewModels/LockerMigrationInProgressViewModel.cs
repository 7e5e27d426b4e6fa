/*
 * File explorer container with no refresh, activation or paste behaviour of its own. Its one
 * decision, ShouldBeActivated, asks the migration manager whether a run is active and whether the
 * given locker belongs to it.
 */
using System;
using Caliburn.Micro;
using EvriLix.MigrationUI.Services;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.MigrationUI.ViewModels;

public class LockerMigrationInProgressViewModel : Screen, IFileExplorerContainer
{
    private readonly ILockerMigrationManager _lockerMigrationManager;

    public bool IsPasteEnabled => false;

    public LockerMigrationInProgressViewModel(ILockerMigrationManager lockerMigrationManager)
    {
        _lockerMigrationManager = lockerMigrationManager;
    }

    public void RefreshContainer()
    {
        // NOOP
    }

    public void AfterActivate()
    {
        // NOOP
    }

    /// <summary>
    /// filesCount is ignored. For example, a running migration asked about a locker outside its set
    /// returns false.
    /// </summary>
    public bool ShouldBeActivated(int filesCount, Guid lockerId)
    {
        var migrationIsRunning = _lockerMigrationManager.IsMigrationRunning();
        var isMigrationLocker = _lockerMigrationManager.IsMigrationLocker(lockerId);
        return migrationIsRunning && isMigrationLocker;
    }
}
