using System;
using System.Threading.Tasks;

namespace EvriLix.MigrationUI.Services;

/// <summary>
/// State for the whole run and state for each locker are set through separate calls.
/// </summary>
public interface ILockerMigrationManager
{
    int InitialMigrationLockersCount { get; }
    Task Reset(Guid[] lockersToMigrate);

    bool IsMigrationLocker(Guid lockerId);
    bool IsLockerMigrating(Guid lockerId);
    bool IsMigrationRunning();
    Task MigrationStartedForLocker(Guid lockerId);
    Task MigrationFinishedForLocker(Guid lockerId);
    Task MigrationStarted();
    Task MigrationFinished(bool success);
}
