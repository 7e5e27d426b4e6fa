/*
 * Keeps the UI-side record of which lockers are still to be migrated and which are busy, plus
 * whether a whole migration or a locker download is under way. Each state-changing call updates
 * the record first and then publishes a matching message on the UI thread, so handlers see the new
 * state. Reset replaces the set, per-locker calls mark, clear or remove entries, and logout
 * empties it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Defaults;
using EvriLix.Data.Lockers;
using EvriLix.MigrationUI.Messages;
using LockerMigrationStartedMessage = EvriLix.MigrationUI.Messages.LockerMigrationStartedMessage;
using LockerMigrationFinishedMessage = EvriLix.MigrationUI.Messages.LockerMigrationFinishedMessage;

namespace EvriLix.MigrationUI.Services
{
    public class LockerMigrationManager : ILockerMigrationManager, EvriLix.Data.Client.Contracts.ILockerMigrationManager, IHandle<LogoutRequestedMessage>
    {
        private readonly IEventAggregator _eventAggregator;
        private bool _isMigrationRunning = false;
        private bool _isLockerDownloadInProgress = false;
        /// <summary>
        /// A key that is present means the locker is still to be migrated; a true value means a
        /// download or migration of it is in progress.
        /// </summary>
        private IDictionary<Guid, bool> _lockersToMigrate = new Dictionary<Guid, bool>();

        public LockerMigrationManager(IEventAggregator eventAggregator)
        {
            this._eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Count of lockers in the last Reset whose crypto version equals the V2 constant; for
        /// example, three lockers with two at that version give 2.
        /// </summary>
        public int InitialV2MigrationLockersCount { get; private set; }

        /// <summary>
        /// Builds a new dictionary and swaps it in only at the end, so a duplicate LockerId, which
        /// makes Add throw, leaves the previous set in place and publishes nothing, though the V2
        /// count has already changed.
        /// </summary>
        public async Task Reset(Locker[] lockersToMigrate)
        {
            this.InitialV2MigrationLockersCount = 0;
            var lockers = new Dictionary<Guid, bool>();
            foreach (var locker in lockersToMigrate)
            {
                lockers.Add(locker.LockerId, false);
                if (locker.CloudCryptoVersion == MigrationConstants.V2_LOCKER_VERSION) this.InitialV2MigrationLockersCount++;
            }

            this._lockersToMigrate = lockers;

            await this._eventAggregator.PublishOnUIThreadAsync(new LockersToMigrateDetectedMessage());
        }

        public bool IsMigrationLocker(Guid lockerId)
        {
            return this._lockersToMigrate.Any(x => x.Key == lockerId);
        }

        public bool IsLockerMigrating(Guid lockerId)
        {
            // TryGetValue leaves false for an unknown id, so lockers outside the set read as not
            // migrating.
            this._lockersToMigrate.TryGetValue(lockerId, out bool isMigrating);
            return isMigrating;
        }

        public bool IsLockerDownloadInProgress()
        {
            return this._isLockerDownloadInProgress;
        }

        public bool IsMigrationRunning()
        {
            return _isMigrationRunning;
        }

        public async Task DownloadStartedForLocker(Guid lockerId)
        {
            this._isLockerDownloadInProgress = true;
            // The indexer adds the id if it is missing, so a start for an unknown locker enrols it
            // in the set.
            this._lockersToMigrate[lockerId] = true;
            await this._eventAggregator.PublishOnUIThreadAsync(new SingleLockerDownloadStartedMessage(lockerId));
        }

        public async Task DownloadFinishedForLocker(Guid lockerId, bool success)
        {
            this._isLockerDownloadInProgress = false;
            this._lockersToMigrate[lockerId] = false;
            await this._eventAggregator.PublishOnUIThreadAsync(new SingleLockerDownloadFinishedMessage(lockerId, success));
        }

        public async Task MigrationStartedForLocker(Guid lockerId)
        {
            this._lockersToMigrate[lockerId] = true;
            await this._eventAggregator.PublishOnUIThreadAsync(new SingleLockerMigrationStartedMessage(lockerId));
        }

        public async Task MigrationFinishedForLocker(Guid lockerId)
        {
            // Removal ends the locker's membership, so IsMigrationLocker turns false; an unknown
            // id is ignored.
            this._lockersToMigrate.Remove(lockerId);
            await this._eventAggregator.PublishOnUIThreadAsync(new SingleLockerMigrationFinishedMessage(lockerId));
        }

        public async Task MigrationStarted()
        {
            this._isMigrationRunning = true;
            await this._eventAggregator.PublishOnUIThreadAsync(new LockerMigrationStartedMessage());
        }

        public async Task MigrationFinished(bool success)
        {
            _isMigrationRunning = false;
            // Keys are copied first so the loop does not enumerate the dictionary it writes to;
            // every entry stays in the set and is only marked idle.
            var keys = _lockersToMigrate.Keys.ToArray();
            foreach (var k in keys)
            {
                this._lockersToMigrate[k] = false;
            }
            await this._eventAggregator.PublishOnUIThreadAsync(new LockerMigrationFinishedMessage(success));
        }

        public Task HandleAsync(LogoutRequestedMessage message, CancellationToken cancellationToken)
        {
            // Logout drops every locker from the set without publishing a message.
            this._lockersToMigrate.Clear();
            return Task.CompletedTask;
        }
    }
}
