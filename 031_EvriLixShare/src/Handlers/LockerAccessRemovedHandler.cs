/*
 * Revokes local access to lockers when share or group events say the user lost it. Revocation
 * unmounts a locker, flags it inaccessible and marks it DownloadAvailable. Per-item events do this
 * only when the API no longer shows an active, accepted key. Group events do it for every item
 * without an active key that still has a local locker. When users leave a locker themselves, it is
 * instead unmounted and deleted under a semaphore. Per-item revocations act before publishing
 * their notification, while group removal publishes first.
 */
using MediatR;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Keys;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Logging.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Logging.Enums;

namespace EvriLix.Share.Handlers
{
    public class LockerAccessRemovedHandler : 
        INotificationHandler<OwnLockerAccessRemoved>, 
        INotificationHandler<CurrentUserDeclinedShare>,
        INotificationHandler<UserItemKeyRevokedEventReceived>, 
        INotificationHandler<GroupItemKeyRevokedEventReceived>,
        INotificationHandler<IdentityRemovedFromGroupEventReceived>,
        INotificationHandler<GroupItemDeleted>
    {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IMounterHelper _mounterHelper;
        private readonly IItemKeyService _itemKeyService;
        private readonly IMediator _mediator;
        private readonly IMelranexLogger _logger;
        /// <summary>
        /// With a count of one, only one leave-locker deletion runs at a time, so two such events
        /// cannot unmount and delete concurrently.
        /// </summary>
        private readonly SemaphoreSlim _lockerDeleteSemaphore = new SemaphoreSlim(1, 1);

        public LockerAccessRemovedHandler(
            ITrayLockerManager trayLockerManager,
            IMounterHelper mounterHelper,
            IItemKeyService itemKeyService,
            IMediator mediator,
            IMelranexLogger logger)
        {
            _trayLockerManager = trayLockerManager;
            _mounterHelper = mounterHelper;
            _itemKeyService = itemKeyService;
            _mediator = mediator;
            _logger = logger;
        }

        /// <summary>
        /// Declining a share reuses the revocation path but publishes no notification.
        /// </summary>
        public Task Handle(CurrentUserDeclinedShare notification, CancellationToken cancellationToken) => 
            HandleItemKeyRevoked(notification.ItemId);

        /// <summary>
        /// A deleted group item triggers a sweep over all cached locker items rather than a lookup
        /// by id.
        /// </summary>
        public Task Handle(GroupItemDeleted notification, CancellationToken cancellationToken) =>
            RemoveAccessForInaccessibleLockers();

        public async Task Handle(IdentityRemovedFromGroupEventReceived notification, CancellationToken cancellationToken)
        {
            ShareNotificationData shareNotificationData = new ShareNotificationData
            {
                ItemId = notification.GroupId,
                Type = NotificationType.GroupUserRemoved,
                ShareType = ShareType.Group,
                UpdatedAt = notification.SentAt,
                ShareReceiver = notification.GroupName,
                SharerEmail = notification.SharerEmail
            };

            // The user-removed notification goes out before lockers are examined, so it is
            // published even if none are affected.
            await _mediator.Publish(new ShareNotificationReceived(shareNotificationData));

            await RemoveAccessForLockers(notification);
        }

        public async Task Handle(UserItemKeyRevokedEventReceived notification, CancellationToken cancellationToken)
        {
            // If the API still shows an active, accepted key the local locker is kept, but the
            // removed-share notification below is still published.
            await HandleItemKeyRevoked(notification.ItemId);

            // Unlike the group variant, this notification carries the item status taken from the
            // event.
            ShareNotificationData shareNotificationData = new ShareNotificationData
            {
                ItemId = notification.ItemId,
                ItemStatus = notification.Status,
                Type = NotificationType.RemovedShare,
                ShareType = ShareType.User,
                UpdatedAt = notification.SentAt,
                ShareReceiver = string.Empty,
                SharerEmail = notification.Email
            };

            await _mediator.Publish(new ShareNotificationReceived(shareNotificationData));
        }

        public async Task Handle(GroupItemKeyRevokedEventReceived notification, CancellationToken cancellationToken)
        {
            await HandleItemKeyRevoked(notification.ItemId);

            ShareNotificationData shareNotificationData = new ShareNotificationData
            {
                ItemId = notification.ItemId,
                Type = NotificationType.RemovedShare,
                ShareType = ShareType.Group,
                UpdatedAt = notification.SentAt,
                ShareReceiver = notification.GroupName,
                SharerEmail = notification.Email
            };

            await _mediator.Publish(new ShareNotificationReceived(shareNotificationData));
        }

        public async Task Handle(OwnLockerAccessRemoved notification, CancellationToken cancellationToken)
        {
            try
            {
                await _lockerDeleteSemaphore.WaitAsync();
                // An active, accepted key means the user still has access, so nothing is deleted;
                // the finally block still releases the semaphore.
                if (await CanAccessTheItem(notification.LockerId))
                    return;

                _logger.Info($"User removed his access to locker {notification.LockerId}. Initiating deletion.");

                // A locker unknown to the tray manager ends the method without deleting anything.
                Locker locker = _trayLockerManager.FindLocker(notification.LockerId);

                if (locker is null)
                    return;

                // The locker is unmounted before DeleteLocker runs on it.
                await _mounterHelper.UnmountAndMountNext(locker);

                await _mounterHelper.DeleteLocker(locker, true);

                _logger.Info($"Locker {notification.LockerId} deleted succesfully");
            }
            catch(Exception e)
            {
                _logger.Error("Failed to unmount and delete locker which user left.", e);
            }
            finally
            {
                _lockerDeleteSemaphore.Release();
            }
        }

        private async Task RemoveAccessForLockers(IdentityRemovedFromGroupEventReceived notification)
        {
            try
            {
                VaultSharableItem[] items = await _itemKeyService.GetLockerItemsWithDeleted();
                // A null active key marks lost access, and only ids that also have a local locker
                // are kept. Example: A (key present), B (no key, local locker) and C (no key, no
                // local locker) leave just B.
                VaultSharableItem[] lockersToRemoveAccess = items.Where(
                        i =>
                            i.ActiveItemKey is null && // removed access
                            _trayLockerManager.FindLocker(i.Id) is not null // there is a locker with given id
                        )
                    .ToArray();

                // With no affected lockers, no removed-group-access notification is published.
                if (lockersToRemoveAccess.Length == 0)
                {
                    return;
                }

                // ItemId holds the group id and SharerEmail is empty, so this notification
                // describes the group rather than a single locker.
                ShareNotificationData shareNotificationData = new ShareNotificationData
                {
                    ItemId = notification.GroupId,
                    Type = NotificationType.RemovedGroupAccess,
                    ShareType = ShareType.Group,
                    UpdatedAt = notification.SentAt,
                    ShareReceiver = notification.GroupName,
                    SharerEmail = string.Empty
                };

                await _mediator.Publish(new ShareNotificationReceived(shareNotificationData));

                foreach (var lockerToRemoveAccess in lockersToRemoveAccess)
                    RemoveAccessForLocker(lockerToRemoveAccess.Id);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to fetch lockers after organization group was removed", e);
            }
        }

        /// <summary>
        /// Uses the same filter as the group-removal path but publishes no notification.
        /// </summary>
        private async Task RemoveAccessForInaccessibleLockers()
        {
            try
            {
                VaultSharableItem[] items = await _itemKeyService.GetLockerItemsWithDeleted();
                foreach (var item in items)
                    if (item.ActiveItemKey is null && // removed access
                        _trayLockerManager.FindLocker(item.Id) is not null) // there is a locker with given id
                        RemoveAccessForLocker(item.Id);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to fetch lockers after organization group was removed", e);
            }
        }

        private async Task HandleItemKeyRevoked(Guid itemId)
        {
            try
            {
                // Access counts as intact only with a non-null active key whose status is
                // Accepted; a pending or missing key falls through to removal.
                if (await CanAccessTheItem(itemId))
                    return;

                await RemoveAccessForLocker(itemId);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to handle removed item key.", e);
            }
        }

        private async Task RemoveAccessForLocker(Guid lockerId)
        {
            // Nothing happens when the tray manager has no locker with this id.
            Locker inaccessibleLocker = _trayLockerManager.FindLocker(lockerId);

            if (inaccessibleLocker is not null)
            {
                _logger.Info($"Removing access for locker {lockerId} and making it inaccessible.");
                // The locker is unmounted before it is flagged inaccessible, and it is then
                // offered again as DownloadAvailable rather than being deleted.
                await _mounterHelper.ForceUnmount(lockerId);
                _trayLockerManager.UpdateLockerAccessibility(inaccessibleLocker.LockerId, true);
                _trayLockerManager.UpdateLockerSyncStatus(inaccessibleLocker, LockerStatus.DownloadAvailable);
            }
        }

        private async Task<bool> CanAccessTheItem(Guid itemId)
        {
            // A null result counts as no access. Exceptions from the lookup propagate to each
            // caller's catch, so removal or deletion is skipped when the check fails.
            VaultSharableItem itemOrThrow = await _itemKeyService.GetApiItemOrThrow(itemId);

            if (itemOrThrow is null)
                return false;

            return itemOrThrow.ActiveItemKey is not null && // Access was not removed ...
                   itemOrThrow.ActiveItemKey.Status == ItemShareStatus.Accepted; // ...and item was accepted
        }
    }
}
