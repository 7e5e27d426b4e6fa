/*
 * Contract for tracking a locker migration. Reset takes the lockers to migrate, and the bool
 * queries report per-locker and overall state. The task-returning calls record when downloads,
 * single-locker migrations and the whole run start and finish.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Lockers;

namespace EvriLix.MigrationUI.Services;

public interface ILockerMigrationManager
{
    int InitialV2MigrationLockersCount { get; }
    Task Reset(Locker[] lockersToMigrate);

    bool IsMigrationLocker(Guid lockerId);
    bool IsLockerMigrating(Guid lockerId);
    bool IsMigrationRunning();
    bool IsLockerDownloadInProgress();
    Task DownloadStartedForLocker(Guid lockerId);
    Task DownloadFinishedForLocker(Guid lockerId, bool success);
    Task MigrationStartedForLocker(Guid lockerId);
    Task MigrationFinishedForLocker(Guid lockerId);
    Task MigrationStarted();
    Task MigrationFinished(bool success);
}
