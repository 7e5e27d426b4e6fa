/*
 * Keeps the tray's locker records in step with vault item events and forwards locker-open requests
 * to whoever listens on OpenLocker. The constructor subscribes to three item key service events. A
 * cache update refreshes share status and the matching locker, and a bulk cache update refreshes
 * share status only. A single item update decrypts the item's keys, rebuilds the locker record and
 * publishes a rename request when the name differs. On UserSettingsLoaded it applies pending
 * NewName renames in the background, and the delegate properties are only stored here, never
 * invoked by this class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.Contracts;
using EvriLix.Data.Config;
using EvriLix.Core.Contracts;
using EvriLix.Data.Models.Vault;
using EvriLix.Core.Functional;
using EvriLix.Core.Extensions;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Core.Settings.Notifications;
using EvriLix.Api.Contracts.Container;
using EvriLix.Data.Lockers;
using EvriLix.Data.Enums;
using EvriLix.Core.Models;
using LockerExtensions = EvriLix.Core.Extensions.LockerExtensions;
using EvriLix.SystemBase.Utils;
using EvriLix.Core.Keys;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging.Enums;

namespace EvriLix.SysTray.Services
{
    [AppScope(Scope.Singleton)]
    public class LockerService : ILockerService, INotificationHandler<UserSettingsLoaded>
    {
        private readonly IItemKeyService _itemKeyService;
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMelranexLogger _logger;
        private readonly IMediator _mediator;

        public LockerService(IItemKeyService itemKeyService, ITrayLockerManager trayLockerManager, IMediator mediator, IMelranexLogger logger)
        {
            _itemKeyService = itemKeyService;
            _trayLockerManager = trayLockerManager;
            _mediator = mediator;
            // These subscriptions are not removed anywhere in this class, so the handlers stay
            // attached for the service's lifetime.
            _itemKeyService.ItemCacheUpdated += ItemCacheUpdated;
            _itemKeyService.ItemUpdated += OnItemUpdated;
            _itemKeyService.ItemsCacheUpdated += OnItemsCacheUpdated;
            _logger = logger;
        }

        public event EventHandler<OpenLockerWithSourceRequest> OpenLocker;

        public Func<Locker, Task<Result<CloudOperationMountResponse>>> MountCloud { get; set; }

        public Func<CloudOperationMountResponse, Task> UnmountCloud { get; set; }

        public Func<ILockerContainer, bool, Task<LockerLoadResult>> Mount { get; set; }

        public Func<ILockerContainer, Task<bool>> Unmount { get; set; }

        public Func<string, ILockerContainer> GetMounted { get; set; }

        public Func<ILockerContainer, Task<bool>> IsLockerInUse { get; set; }

        public Func<Locker, string, Task<Result>> RenameLocal { get; set; }

        public Func<Locker, bool, Task<bool>> DeleteLocker { get; set; }

        public Func<Locker, Task<Result>> UnmountLockerAndMountNext { get; set; }

        public Func<Locker, ItemContainerKeys, Task<Result>> RestoreLocker { get; set; }

        public Func<Locker, ContainerConfigAndShareListItems, Task<Result>> UpdateLocker { get; set; }
        public Action<string> AfterLockerSuccessfulMount { get; set; }

        /// <summary>
        /// The renames run through TaskRunner with CancellationToken.None and the method returns at
        /// once, so the publisher does not wait for them and the incoming token cannot stop them.
        /// </summary>
        public Task Handle(UserSettingsLoaded notification, System.Threading.CancellationToken cancellationToken)
        {
            TaskRunner.Run(UpdateLockersNewNames, System.Threading.CancellationToken.None);
            return Task.CompletedTask;
        }

        public void ChangeLocker(OpenLockerWithSourceRequest args)
        {
            OpenLocker?.Invoke(this, args);
        }

        private async Task UpdateLockersNewNames()
        {
            if (_trayLockerManager.Lockers == null)
            {
                return;
            }

            // Lockers are renamed one at a time, each awaited before the next; a blank or
            // whitespace NewName means no rename is pending.
            foreach (var locker in _trayLockerManager.Lockers.Where(r => !string.IsNullOrWhiteSpace(r.NewName)))
            {
                await _trayLockerManager.RenameLocker(locker, locker.NewName);
            }
        }

        private void ItemCacheUpdated(object sender, VaultSharableItem item)
        {
            UpdateLockerByApiItem(item);

            // After the share status update, only a locker whose LockerId equals the item Id is
            // refreshed; an item with no matching locker changes share status alone.
            var locker = _trayLockerManager.Lockers.FirstOrDefault(l => l.LockerId == item.Id);
            if (locker != null)
            {
                _trayLockerManager.UpdateLocker(locker);
            }
        }

        private void OnItemsCacheUpdated(object sender, VaultSharableItem[] items)
        {
            // Unlike the single-item handler, no locker record is refreshed here.
            foreach (var item in items)
            {
                UpdateLockerByApiItem(item);
            }
        }

        private void UpdateLockerByApiItem(VaultSharableItem item)
        {
            _trayLockerManager.UpdateLockerShareStatus(item.Id, item);
        }

        /// <summary>
        /// Event handlers return void, so nothing awaits this; exceptions from ItemUpdated are
        /// caught and logged here instead of being lost.
        /// </summary>
        private async void OnItemUpdated(object sender, VaultSharableItem item)
        {
            try
            {
                await ItemUpdated(item);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception encountered during item update", ex);
            }
        }

        private async Task ItemUpdated(VaultSharableItem item)
        {
            var locker = _trayLockerManager.FindLocker(item.Id);

            // A null ActiveItemKey also stops here, because the null-conditional read gives null,
            // which is not Accepted.
            if (item.ActiveItemKey?.Status != Data.Enums.ItemShareStatus.Accepted || locker == null)
            {
                return;
            }

            var result = await _itemKeyService.DecryptItem<ItemContainerKeys>(item);
            if (!result.Success)
            {
                _logger.Error("Failed to decrypt item: " + result.Error);
                return;
            }

            string newName = string.Empty;

            // The comparison is ordinal and case-sensitive, so a local name "Docs" against a
            // decrypted "docs" still sets newName to "docs".
            if (!LockerExtensions.ContainerNameUnextended(locker).Equals(result.Value.LockerName))
            {
                newName = result.Value.LockerName;
            }

            // Type, path, access time, user and flags are copied from the existing record; the
            // version comes from the decrypted ConfigVersion and the ACL from the first entry of
            // the active key, so an empty ItemAcls throws and OnItemUpdated logs it.
            var updatedLocker = new Locker(
                item.Id,
                locker.Type,
                locker.Path,
                locker.LastAccessed,
                locker.UserId,
                result.Value.ConfigVersion.ToVersionMajor(),
                item.ActiveItemKey.ItemAcls.First(),
                locker.IsNotAccessible,
                locker.IsShared);

            // A sync status of None is not copied, leaving whatever the new Locker starts with.
            if (locker.SyncStatus != LockerStatus.None)
            {
                updatedLocker.SyncStatus = locker.SyncStatus;
            }

            // The new record is stored before the cache-update path runs, and the rename is
            // published only after both.
            _trayLockerManager.UpdateLocker(item.Id, updatedLocker);

            ItemCacheUpdated(this, item);

            if (!string.IsNullOrWhiteSpace(newName))
            {
                await _mediator.Publish(new LockerLocalRenameRequired(item.Id, newName));
            }
        }
    }
}
