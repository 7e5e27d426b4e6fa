/*
 * Declares a contract for tracking locker migration: Reset receives the lockers to migrate,
 * per-locker calls report migration and download progress, and the boolean queries expose current
 * state.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Lockers;

namespace EvriLix.Data.Client.Contracts
{
    public interface ILockerMigrationManager
    {
        int InitialV2MigrationLockersCount { get; }

        Task Reset(Locker[] lockersToMigrate);

        bool IsMigrationLocker(Guid lockerId);

        bool IsLockerMigrating(Guid lockerId);

        bool IsMigrationRunning();

        bool IsLockerDownloadInProgress();

        Task MigrationStartedForLocker(Guid lockerId);

        Task MigrationFinishedForLocker(Guid lockerId);

        Task DownloadStartedForLocker(Guid lockerId);

        /// <summary>
        /// Reports the download outcome for one locker, separately from the overall result passed
        /// to MigrationFinished.
        /// </summary>
        Task DownloadFinishedForLocker(Guid lockerId, bool success);

        Task MigrationStarted();

        Task MigrationFinished(bool success);
    }
}
