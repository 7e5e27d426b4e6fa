/*
 * Keeps the tray manager's local lockers in step with those held in the user settings. Loading
 * removes registered non-cloud lockers missing from settings, then adds or updates each stored one
 * by LockerId. Saving writes every Local-type locker back, and it runs on each LockersUpdated
 * notification unless SuppressLockersSave is set.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.SysTray.Lockers.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Lockers
{
    [AppScope(Scope.Singleton, isPublic: true)]
    public class LocalLockerManager : ILocalLockerManager, INotificationHandler<LockersUpdated>
    {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IUserSettingsManager _userSettingsManager;

        /// <summary>
        /// Set to true while lockers change in bulk, so LockersUpdated notifications do not each
        /// rewrite the settings.
        /// </summary>
        public bool SuppressLockersSave { get; set; }

        public LocalLockerManager(ITrayLockerManager trayLockerManager, IUserSettingsManager userSettingsManager)
        {
            _trayLockerManager = trayLockerManager;
            _userSettingsManager = userSettingsManager;
        }

        public void LoadLocalLockers()
        {
            // Removal runs before add/update, so a locker is never removed right after being
            // added.
            Locker[] localLockers = GetLocalLockers();
            RemoveNonExistingLockersFromManager(localLockers);
            AddNewOrUpdateLocalLockersInList(localLockers);
        }

        public void SaveLocalLockers()
        {
            // Skips saving until settings are loaded, which keeps an empty list from overwriting
            // the stored lockers.
            if (!_userSettingsManager.AreSettingsLoaded())
            {
                return;
            }

            // Local files
            _userSettingsManager.SetLocalLockers(_trayLockerManager.Lockers.Where(l => l.Type == LockerType.Local)
                .ToList());
        }

        private void RemoveNonExistingLockersFromManager(Locker[] localLockers)
        {
            foreach (Locker l in _trayLockerManager.Lockers)
            {
                // Cloud lockers are never removed here, because the settings hold only local
                // lockers.
                if (localLockers.FirstOrDefault(old => old.LockerId == l.LockerId) == null &&
                    !l.IsCloudLocker())
                {
                    _trayLockerManager.RemoveLocker(l);
                }
            }
        }

        private void AddNewOrUpdateLocalLockersInList(Locker[] localLockers)
        {
            foreach (Locker locker in localLockers)
            {
                Locker managerLocker = _trayLockerManager.FindLocker(locker.LockerId);
                if (managerLocker == null)
                {
                    _trayLockerManager.AddLocker(locker);
                }
                else
                {
                    // An existing entry is updated by its own LockerId instead of being added
                    // again, so entries are not duplicated.
                    _trayLockerManager.UpdateLocker(managerLocker.LockerId, locker);
                }
            }
        }

        private Locker[] GetLocalLockers()
        {
            // Missing settings give an empty array, so loading then removes every non-cloud
            // locker.
            return _userSettingsManager.GetLocalLockers()?.ToArray() ?? Array.Empty<Locker>();
        }

        public Task Handle(LockersUpdated notification, CancellationToken cancellationToken)
        {
            if (SuppressLockersSave)
            {
                return Task.CompletedTask;
            }

            SaveLocalLockers();

            return Task.CompletedTask;
        }
    }
}
