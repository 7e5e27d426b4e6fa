/*
 * Turns share events into local cloud lockers. Each grant resolves a locker id, fetches and
 * decrypts its item key, builds a Locker under the cloud locker folder, downloads it, refreshes
 * the cached item and clears old removed-share notifications. Group-added events first publish a
 * user-added notification. They then pick the cached locker items whose active key's folder equals
 * the group id, publish one granted-access notification for the batch and grant each locker.
 * Locker-shared events grant first and notify afterwards.
 */
using MediatR;
using EvriLix.Cloud.Contracts;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Core.Extensions;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Extensions;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Logging.Interfaces;
using EvriLix.Logging.Enums;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Settings;
using EvriLix.SystemBase;

namespace EvriLix.Share.Handlers
{
    /// <summary>
    /// Grants local access to shared cloud lockers, either for talleto on request or for every
    /// locker linked to a group the user was added to. Every failure is logged and swallowed, so
    /// callers never see an exception from these handlers.
    /// </summary>
    public class LockerAccessGrantedHandler : IRequestHandler<LockerAccessGranted>,
        INotificationHandler<LockerSharedForGroupEventReceived>,
        INotificationHandler<IdentityAddedToGroupEventReceived>
    {
        private readonly ICurrentUser _currentUser;
        private readonly IItemKeyService _itemKeyService;
        private readonly ILockerDownloadCloudService _lockerDownloadCloudService;
        private readonly IMediator _mediator;
        private readonly IMelranexLogger _logger;
        private readonly INotificationsPublisher _notificationsPublisher;

        public LockerAccessGrantedHandler(
            IItemKeyService itemKeyService,
            ICurrentUser currentUser,
            ILockerDownloadCloudService downloadLockerHandler,
            IMediator mediator,
            IMelranexLogger logger,
            INotificationsPublisher notificationsPublisher)
        {
            _itemKeyService = itemKeyService;
            _currentUser = currentUser;
            _lockerDownloadCloudService = downloadLockerHandler;
            _mediator = mediator;
            _logger = logger;
            _notificationsPublisher = notificationsPublisher;
        }

        /// <summary>
        /// A direct request grants access without publishing any share notification.
        /// </summary>
        public Task Handle(LockerAccessGranted request, CancellationToken cancellationToken) =>
            GrantLockerAccess(request.LockerId);

        public async Task Handle(LockerSharedForGroupEventReceived notification, CancellationToken cancellationToken)
        {
            // GrantLockerAccess logs and swallows its own errors, so the notification below is
            // published even when the download failed.
            await GrantLockerAccess(notification.ItemId);
            ShareNotificationData shareNotificationData = new ShareNotificationData
            {
                ItemId = notification.ItemId,
                Type = NotificationType.GrantedGroupAccess,
                ShareType = ShareType.Group,
                UpdatedAt = notification.SentAt,
                ShareReceiver = notification.GroupTitle,
                SharerEmail = notification.SharerEmail
            };

            await _mediator.Publish(new ShareNotificationReceived(shareNotificationData));
        }

        public async Task Handle(IdentityAddedToGroupEventReceived notification, CancellationToken cancellationToken)
        {
            ShareNotificationData shareNotificationData = new ShareNotificationData
            {
                ItemId = notification.GroupId,
                Type = NotificationType.GroupUserAdded,
                ShareType = ShareType.Group,
                UpdatedAt = notification.SentAt,
                ShareReceiver = notification.GroupName,
                SharerEmail = notification.SharerEmail
            };

            // The user-added notification goes out before any locker lookup, so it appears even
            // when the group has no lockers.
            await _mediator.Publish(new ShareNotificationReceived(shareNotificationData));

            await GrantAccessToLockers(notification);
        }

        private async Task GrantAccessToLockers(IdentityAddedToGroupEventReceived notification)
        {
            try
            {
                VaultSharableItem[] items = await _itemKeyService.GetLockerItems();
                // The null check skips items with no active key or folder before the comparison.
                // Example: for items in folders G and H and group G, only the G item is granted.
                VaultSharableItem[] lockersToGrantAccess = items.Where(
                        i =>
                            i.ActiveItemKey?.FolderId is not null &&
                            i.ActiveItemKey.FolderId == notification.GroupId)
                    .ToArray();

                // With no matching lockers nothing more is published, so the granted-access
                // notification appears only when at least one locker qualifies.
                if (lockersToGrantAccess.Length == 0)
                {
                    return;
                }

                // One notification is sent for the whole group, keyed by the group id rather than
                // by each locker.
                ShareNotificationData shareNotificationData = new ShareNotificationData
                {
                    ItemId = notification.GroupId,
                    Type = NotificationType.GrantedGroupAccess,
                    ShareType = ShareType.Group,
                    UpdatedAt = notification.SentAt,
                    ShareReceiver = notification.GroupName,
                    SharerEmail = notification.SharerEmail
                };

                await _mediator.Publish(new ShareNotificationReceived(shareNotificationData));

                foreach (var lockerToGrantAccess in lockersToGrantAccess)
                    GrantLockerAccess(lockerToGrantAccess.Id);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to fetch lockers after organization group was added", e);
            }
        }

        private async Task GrantLockerAccess(Guid lockerId)
        {
            try
            {
                // A null item ends the grant without creating a locker.
                VaultSharableItem item = await _itemKeyService.GetApiItem(lockerId);

                if (item is null)
                    return;

                // The null-conditional keeps a failed decryption from throwing here; the check
                // below then ends the method, as it does for keys that are not cloud lockers.
                ItemContainerKeys itemKey = (await _itemKeyService.DecryptItem<ItemContainerKeys>(item))?.Value;

                if (itemKey is not { } || !itemKey.IsCloudLocker())
                    return;

                // Names with symbols not allowed in file names are rewritten so the name can serve
                // as the last path segment.
                string lockerName = itemKey.LockerName.IsValidFileNameSymbols()
                    ? itemKey.LockerName
                    : itemKey.LockerName.ReplaceInvalidFileNameSymbols();

                // The path runs from the cloud locker folder through the item id to the name, so
                // two lockers with the same name still get separate folders.
                string lockerPath = LockerContainerPath.Extended(SystemBase.IO.PathCombine(
                    SettingsManager.CloudLockerPath,
                    item.Id.ToString(),
                    lockerName
                ));

                // The locker stores the current user's id, the key's crypto config version and the
                // first ACL of the active key, or null when that list is empty.
                Locker locker = new Locker(
                    item.Id,
                    LockerType.Cloud,
                    lockerPath,
                    DateTime.Now,
                    _currentUser.User.Id,
                    itemKey.CryptoConfigVersion,
                    item.ActiveItemKey.ItemAcls.FirstOrDefault(),
                    false);

                // The item refresh and notification cleanup run only if the download succeeds,
                // since any exception jumps straight to the catch.
                await _lockerDownloadCloudService.DownloadLocker(locker);
                await _itemKeyService.UpdateItemFromApi(locker.LockerId);
                // Earlier removed-share notifications for this locker are deleted now that access
                // exists again.
                await _notificationsPublisher.DeleteNotifications(locker.LockerId, NotificationType.RemovedShare);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to download locker.", e);
            }
        }
    }
}
