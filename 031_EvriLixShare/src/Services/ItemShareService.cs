/*
 * Client-side singleton that shares vault items with other users by email and tracks share
 * invitations and their outcomes. Share looks up the local item, fetches public keys for the
 * recipients who are registered, and sends one request. That request holds re-encrypted item keys
 * for registered users and signed pending entries for the remaining emails. The constructor
 * subscribes to master-password entry and notification-center events. Pending-share events re-run
 * the pass that completes shares for users who have since registered, while accept, reject and
 * remove events are stored as notifications in the current user's settings and saved.
 * GetPendingItems merges local pending items, server invitations and those stored notifications,
 * and every method reads keys and settings from the shared CurrentUser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Share.Contracts;
using EvriLix.Share.Helpers;
using EvriLix.Share.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Crypto;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Settings;
using EvriLix.Core.Settings.Enums;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Share.Services
{
    [AppScope(Scope.Singleton, isClientSide: true, appUsing: AppUsing.Client)]
    public partial class ItemShareService : IItemShareService
    {
        /// <summary>
        /// The logger comes from a static initializer rather than the constructor. Each failure
        /// path below logs the error and then returns, continues or passes the result on.
        /// </summary>
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        private readonly CurrentUser _currentUser;
        private readonly IShareApiClient _apiClient;
        private readonly IItemKeyService _itemKeyService;
        private readonly INotificationCenterClient _notificationCenterClient;

        /// <summary>
        /// Besides storing dependencies, the constructor wires every event subscription, so
        /// handlers run as soon as this singleton is created.
        /// </summary>
        public ItemShareService(
            CurrentUser currentUser,
            IShareApiClient apiClient,
            IItemKeyService itemKeyService,
            INotificationCenterClient notificationCenterClient
        )
        {
            _currentUser = currentUser;
            _apiClient = apiClient;
            _itemKeyService = itemKeyService;
            _notificationCenterClient = notificationCenterClient;

            // Master-password entry and a new-pending-share notification both start the same pass.
            // The password event matters because that pass returns early until the key chain
            // secret is set.
            _currentUser.MasterPasswordEntered += CreateSharesForNewUsers;
            _notificationCenterClient.ItemShareNewPendingEventReceived += CreateSharesForNewUsers;
            // Remove events carry only item ids. Each id is paired with an empty string to fit the
            // dictionary shape shared with accept and reject, where the value ends up as the
            // notification's Email.
            _notificationCenterClient.ItemShareRemoveEventReceived += (s, e) =>
                HandleInvitationResponseEvent(s, e.ToDictionary(id => id, id => string.Empty), ItemShareStatusEnum.Removed);
            _notificationCenterClient.ItemShareAcceptEventReceived += (s, e) =>
                HandleInvitationResponseEvent(s, e, ItemShareStatusEnum.Accepted);
            _notificationCenterClient.ItemShareRejectEventReceived += (s, e) =>
                HandleInvitationResponseEvent(s, e, ItemShareStatusEnum.Rejected);
        }

        /// <summary>
        /// Returns a failure with the same ShareFolderTitle text in three cases: the item is not in
        /// the local vault, the key lookup fails, or the share call fails. On success, the returned
        /// users are built from the item object fetched at the start of this call.
        /// </summary>
        public async Task<Result<IEnumerable<ItemShareUser>>> Share(Recent shareLocker, IList<string> emails)
        {
            var existingItem = await _itemKeyService.GetVaultItem(shareLocker.Id);
            if (existingItem != null)
            {
                // Emails that get no matching key in this response are treated as unregistered by
                // GetShareItemRequest and go into the pending list instead.
                var getSharedKeysResult = await _apiClient.GetKeysByUserEmail(new UserKeysByEmailsRequest { Emails = emails.ToArray() });

                if (getSharedKeysResult.Success == false)
                {
                    _logger.Error(getSharedKeysResult.Error, null);
                    return Result.Fail<IEnumerable<ItemShareUser>>(Strings.ShareFolderTitle);
                }

                var itemShareRequest = await GetShareItemRequest(shareLocker.ContainerNameUnextended, existingItem, getSharedKeysResult.Value, emails);

                var shareResult = await _apiClient.ShareItem(new List<VaultItemShareRequest> { itemShareRequest });
                if (shareResult.Success == false)
                {
                    _logger.Error(shareResult.Error, null);
                    return Result.Fail<IEnumerable<ItemShareUser>>(Strings.ShareFolderTitle);
                }

                return Result.Ok(ModelConverter.ToItemShareUser(existingItem, shareLocker.ContainerNameUnextended));
            }

            return Result.Fail<IEnumerable<ItemShareUser>>(Strings.ShareFolderTitle);
        }

        /// <summary>
        /// Loads two key chains for the item, the second with the flag set to true, and pairs them
        /// with the item and secret halves of the item key. Keys and Pending are assigned iterator
        /// sequences, so no encryption or signing runs until the request is enumerated, for example
        /// when ShareItem consumes it. The secrets opened inside those iterators live only for that
        /// enumeration.
        /// </summary>
        private async Task<VaultItemShareRequest> GetShareItemRequest(
            string lockerName,
            VaultSharableItem item,
            IEnumerable<PublicKeysWithTrust> userKeys,
            IEnumerable<string> emails)
        {
            var itemDecryptKeyChain = await _itemKeyService.GetKeyChainForItemDecrypt(item);
            var itemSecretDecryptKeyChain = await _itemKeyService.GetKeyChainForItemDecrypt(item, true);

            var result = new VaultItemShareRequest
            {
                ItemId = item.Id,
                Email = _currentUser.User.Email,
                LockerName = lockerName,
                SharerIdentityId = _currentUser.KeyChain.Guid,
                Keys = GetExistingUsersShareKeys(item, userKeys, itemDecryptKeyChain, itemSecretDecryptKeyChain),
                Pending = GetNonExistingUsersShareKeys(item.Id, emails.Where(e => !userKeys.Any(uk => uk.Email.EqualsIgnoringCase(e))))
            };

            return result;
        }

        /// <summary>
        /// For each registered recipient, the method opens the item's private key and the item's
        /// secret private key with the item key chains. It re-encrypts each one to the recipient,
        /// signs the results, and yields one share key per recipient.
        /// </summary>
        private IEnumerable<VaultItemShareKey> GetExistingUsersShareKeys(
            VaultSharableItem item,
            IEnumerable<PublicKeysWithTrust> keys,
            UserKeyChain keyChain,
            UserKeyChain secretKeyChain)
        {
            // Null or empty input yields nothing, before any secret is opened.
            if (keys?.Any() != true)
            {
                yield break;
            }

            // The three secrets are disposed when the iterator completes or is disposed, so they
            // stay open across all recipients in one enumeration.
            using var sharerSecret = _currentUser.KeyChain.GetSecret();
            using var valueSecret = keyChain.GetSecret();
            using var secret = secretKeyChain.GetSecret();

            foreach (var share in keys)
            {
                /*
                 * We encrypt the symmetric key of the VaultItem with the recipient public key. This means we effectively
                 * share access to our private key associated with vaultItem with that user.
                 */

                // calc encrypted version of way up private key to be encrypted with way up encapsulation keys of the user we are sharing with
                var wayUpPrivateKeyEncrypted = MySodium.SealCurvedDecrypt(
                    item.ItemKey.EncryptedItemPrivateKey,
                    valueSecret.Buffer,
                    keyChain.PublicKey).Value;
                // The recipient's root-folder public key is preferred. When RootFolder is null,
                // the recipient's own public key is used and FolderId below is also null.
                var wayUpPrivateKeyEncryptedToUser = MySodium.SealCurvedEncrypt(wayUpPrivateKeyEncrypted, share.RootFolder?.PublicKey ?? share.PublicKey).Value;
                // The message is the base64 of the ciphertext for the recipient, and the signing
                // key is the decrypted item private key itself.
                var signatureWayUpKey = MySodium.SignData(
                    wayUpPrivateKeyEncryptedToUser.ToBase64(),
                    wayUpPrivateKeyEncrypted);

                // The same ciphertext is signed again with the sharer's key chain secret, which
                // gives one signature from the item key and one from the sharer.
                var sharerWayUpKeySignature = MySodium.SignData(
                    wayUpPrivateKeyEncryptedToUser.ToBase64(),
                    sharerSecret.Buffer);

                // calc encrypted version of way out private key to be encrypted with way up encapsulation keys of the user we are sharing with
                var wayOutPrivateKeyEncrypted = MySodium.SealCurvedDecrypt(
                    item.ItemKey.EncryptedSecretPrivateKey,
                    secret.Buffer,
                    secretKeyChain.PublicKey).Value;

                // Without a root folder, the secret private key also falls back to the recipient's
                // plain PublicKey, not a separate secret public key.
                var wayOutPrivateKeyEncryptedToUser = MySodium.SealCurvedEncrypt(wayOutPrivateKeyEncrypted, share.RootFolder?.SecretPublicKey ?? share.PublicKey).Value;
                var signatureWayOutKey = MySodium.SignData(
                    wayOutPrivateKeyEncryptedToUser.ToBase64(),
                    wayOutPrivateKeyEncrypted);

                // The secret-key ciphertext is signed three times: by the decrypted secret key, by
                // the sharer secret, and, just below, by the decrypted item key.
                var shareSecretKeySignature = MySodium.SignData(
                    wayOutPrivateKeyEncryptedToUser.ToBase64(),
                    sharerSecret.Buffer);

                // Note the mapping below: this signature, made with the item key, is stored as
                // ItemSecretSignature, while the one made with the secret key goes into
                // SecretSignature.
                var secretKeySignature = MySodium.SignData(
                   wayOutPrivateKeyEncryptedToUser.ToBase64(),
                   wayUpPrivateKeyEncrypted);

                // Version is taken from the sharer's key chain, not the recipient's.
                yield return new VaultItemShareKey
                {
                    Email = share.Email,
                    IdentityKeyId = share.IdentitiKeyId,
                    EncryptedItemPrivateKey = wayUpPrivateKeyEncryptedToUser,
                    ItemSignature = signatureWayUpKey,
                    SharerSignature = sharerWayUpKeySignature,
                    EncryptedSecretPrivateKey = wayOutPrivateKeyEncryptedToUser,
                    ItemSecretSignature = secretKeySignature,
                    SecretSignature = signatureWayOutKey,
                    SecretSharerSignature = shareSecretKeySignature,
                    DekInfo = "XChaCha20-Poly1305-IETF",
                    Version = _currentUser.KeyChain.Version,
                    FolderId = share.RootFolder?.ItemId
                };
            }
        }

        /// <summary>
        /// Builds pending entries for emails without registered keys. Each entry holds only the
        /// email and the sharer's signature over the email plus the item id, and no key material.
        /// </summary>
        private IEnumerable<VaultItemPendingShare> GetNonExistingUsersShareKeys(
            Guid itemId,
            IEnumerable<string> emails)
        {
            if (emails?.Any() != true)
            {
                yield break;
            }

            // A single sharer secret serves every email in the loop and is disposed when
            // enumeration ends.
            using var secret = _currentUser.KeyChain.GetSecret();

            foreach (var email in emails)
            {
                /* In order to hide the list of email addresses we want to share the item with,
				 * we keep the emails on the client and only send the sharing info (sharee email + signature of
				 * itemId + sharee email as item id and email should be the only way to determine eligibility to claim the key
				 * we want to share privately with that user.
				 *
				 * This way, the server has no clue the item was shared with <email> but if that user registers, encounters
				 * the itemId + encryptedKey + signature to verify it themselves, the server will hand them the encrypted verified key
				 * so they can decrypt and gain access to the privately shared item.
				 */

                // sign our email + itemId combo to make it verifiable by the sharee
                var signedEmailItem = MySodium.SignData(
                    $"{email}{itemId}".ToBytes(),
                    secret.Buffer);

                yield return new VaultItemPendingShare
                {
                    Email = email,
                    Signature = signedEmailItem,
                    DekInfo = "XChaCha20-Poly1305-IETF",
                    Version = _currentUser.KeyChain.Version
                };
            }
        }

        /// <summary>
        /// Results come in a fixed order: received local pending items, then server-side
        /// invitations, then stored notifications. Nothing is de-duplicated across the three
        /// sources.
        /// </summary>
        public async Task<List<ItemShareUser>> GetPendingItems()
        {
            var result = await GetReceivedActions();
            result.AddRange(await GetPendingActions());
            result.AddRange(GetReceivedNotifications());

            return result;
        }

        /// <summary>
        /// Reads local Share-type items whose key is present, still Pending and not deleted. Each
        /// one is decrypted to recover the locker name.
        /// </summary>
        private async Task<List<ItemShareUser>> GetReceivedActions()
        {
            var actions = new List<ItemShareUser>();
            var pendingItems = (await _itemKeyService.GetItems(new[] { ItemType.Share }))
                .Where(i => i.ItemKey != null &&
                            i.ItemKey.Status == ItemShareStatusEnum.Pending &&
                            !i.ItemKey.DeletedAt.HasValue);

            foreach (var pendingItem in pendingItems)
            {
                // Items that fail to decrypt are skipped without logging, so they never appear in
                // the list.
                var decrypted = await _itemKeyService.DecryptItem<ItemContainerKeys>(pendingItem);
                if (decrypted?.Success == true)
                {
                    actions.Add(new ItemShareUser
                    {
                        IdentityKeyId = pendingItem.ItemKey.IdentityKeyId,
                        ItemId = pendingItem.Id,
                        LockerName = decrypted.Value.LockerName,
                        Email = pendingItem.ItemKey.Email ?? _currentUser.User.Email,
                        Acls = pendingItem.ItemKey.ItemAcls,
                        Status = pendingItem.ItemKey.Status,
                        SharerEmail = pendingItem.ItemKey.SharerEmail,
                        DeletedAt = pendingItem.ItemKey.DeletedAt,
                        UpdatedAt = pendingItem.ItemKey.UpdatedAt,
                        IsUser = true
                    });
                }
            }

            return actions;
        }

        /// <summary>
        /// Turns server-side pending invitations into list entries. These have no identity key or
        /// locker name yet, so they get Guid.Empty, an empty name, read-only ACL and Invited
        /// status.
        /// </summary>
        private async Task<List<ItemShareUser>> GetPendingActions()
        {
            var actions = new List<ItemShareUser>();
            var result = await _apiClient.GetPendingItems();
            // On failure, the method returns an empty list rather than a failure, so
            // GetPendingItems still returns the other two sources.
            if (result.Success == false)
            {
                _logger.Error(result.Error, null);
                return actions;
            }

            foreach (var pendingShare in result.Value.Where(ps => !ps.DeletedAt.HasValue))
            {
                actions.Add(new ItemShareUser
                {
                    IdentityKeyId = Guid.Empty,
                    ItemId = pendingShare.ItemId,
                    LockerName = string.Empty,
                    Email = _currentUser.User.Email,
                    Acls = new[] { AclEnum.Read },
                    Status = ItemShareStatusEnum.Invited,
                    SharerEmail = pendingShare.Email,
                    DeletedAt = pendingShare.DeletedAt,
                    UpdatedAt = DateTime.Now,
                    IsUser = true
                });
            }

            return actions;
        }

        /// <summary>
        /// Converts the notifications saved in the current user's settings into list entries. A
        /// missing settings object or a null list gives an empty result.
        /// </summary>
        private List<ItemShareUser> GetReceivedNotifications()
        {
            var result = new List<ItemShareUser>();

            if (_currentUser.Settings?.ShareNotifications == null)
            {
                return result;
            }

            foreach (var notification in _currentUser.Settings?.ShareNotifications)
            {
                result.Add(new ItemShareUser
                {
                    IdentityKeyId = Guid.Empty,
                    ItemId = notification.ItemId,
                    LockerName = notification.LockerName,
                    Email = notification.Email,
                    Acls = new[] { AclEnum.Read },
                    Status = notification.Status,
                    SharerEmail = notification.SharerEmail,
                    DeletedAt = notification.DeletedAt,
                    UpdatedAt = notification.UpdatedAt,
                    IsUser = true
                });
            }

            return result;
        }

        /// <summary>
        /// Accept and reject both delegate to UpdateInvitationStatus and differ only in the action
        /// value they pass.
        /// </summary>
        public async Task<Result> AcceptShare(Guid itemId)
        {
            return await UpdateInvitationStatus(itemId, VaultItemShareActionsEnum.Accept);
        }

        public async Task<Result> RejectShare(Guid itemId)
        {
            return await UpdateInvitationStatus(itemId, VaultItemShareActionsEnum.Reject);
        }

        /// <summary>
        /// Registered recipients are removed by identity key id and unregistered ones by email.
        /// Both projections are lazy Select sequences that are only evaluated when the request is
        /// consumed.
        /// </summary>
        public async Task<Result> RemoveShare(
            Guid itemId,
            IEnumerable<Guid> pendingKeyIdsToRemove,
            IEnumerable<string> pendingSharesToRemove)
        {
            // The timestamp is Unix seconds as a decimal string. The signed text is that string,
            // followed by the action's display name and then the item id, and the same timestamp
            // string is passed to RemoveItemShares with the request.
            var timestamp = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            var signature = $"{timestamp}{VaultItemShareActionsEnum.Remove.ToDisplayName()}{itemId}";

            // IdentityKeyId and SharerIdentityKeyId are both the current user's key chain id.
            var updateShareList = new VaultItemRemoveShare
            {
                ActionSignature = MySodium.SignData(signature.ToBytes(), _currentUser.KeyChain.GetSecret().Buffer),
                ItemId = itemId,
                IdentityKeyId = _currentUser.KeyChain.Guid,
                SharerIdentityKeyId = _currentUser.KeyChain.Guid,
                RegisteredUsersIdentityKeysIds = pendingKeyIdsToRemove.Select(pk => new VaultItemRemoveShareKey
                {
                    IdentityKeyId = pk
                }),
                NotRegisteredUsersEmails = pendingSharesToRemove.Select(ps =>
                    new VaultItemRemoveSharePending
                    {
                        Email = ps
                    }),
                RegisteredUsersToBeRemovedEmails = null
            };
            // A failed result is logged and still returned to the caller unchanged.
            var result = await _apiClient.RemoveItemShares(timestamp, new List<VaultItemRemoveShare> { updateShareList });
            if (result.Success == false)
            {
                _logger.Error(result.Error, null);
            }

            return result;
        }

        /// <summary>
        /// Passes the emails and organization id to the API with a Unix-seconds timestamp. Unlike
        /// the remove calls, it signs nothing.
        /// </summary>
        public async Task<Result<OrganizationEmailsValidationApiResponse>> GetOrganizationEmailsValidation(
            Guid? organizationUuid,
            IEnumerable<string> emails)
        {
            var timestamp = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            var request = new OrganizationEmailsValidationRequest
            {
                Emails = emails, OrganizationUuid = organizationUuid
            };
            var result = await _apiClient.GetOrganizationEmailsValidation(request, timestamp);
            if (result.Success == false)
            {
                _logger.Error(result.Error, null);
            }

            return result;
        }

        public async Task<Result> RemoveAllShares(Guid itemId)
        {
            var timestamp = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            // The signed text has the same layout as in RemoveShare but uses the RemoveAll action
            // name.
            var signature = $"{timestamp}{VaultItemShareActionsEnum.RemoveAll.ToDisplayName()}{itemId}";
            var message = signature.ToBytes();
            var updateShareList = new VaultItemRemoveAllShares
            {
                ActionSignature = MySodium.SignData(message, _currentUser.KeyChain.GetSecret().Buffer),
                ItemId = itemId,
                IdentityKeyId = _currentUser.KeyChain.Guid
            };
            var result =
                await _apiClient.RemoveAllItemShares(timestamp, new List<VaultItemRemoveAllShares> { updateShareList });
            // Only a successful server call removes the item from the local item key service. On
            // failure, the local copy is kept and the error is logged.
            if (result.Success)
            {
                _itemKeyService.RemoveItem(itemId);
            }
            else
            {
                _logger.Error(result.Error, null);
            }

            return result;
        }

        /// <summary>
        /// Unlike Share, which reads the local vault item, this method reads the item through
        /// GetApiItem. The locker name is supplied by the caller instead of being decrypted here.
        /// </summary>
        public async Task<Result<IEnumerable<ItemShareUser>>> GetSharesList(Guid itemId, string lockerName)
        {
            var item = await _itemKeyService.GetApiItem(itemId);
            if (item == null)
            {
                return Result.Fail<IEnumerable<ItemShareUser>>(Strings.LockerConfigNotFound);
            }

            return Result.Ok(ModelConverter.ToItemShareUser(item, lockerName));
        }

        /// <summary>
        /// Adapts the EventHandler signature of the subscribed events to the parameterless pass
        /// below.
        /// </summary>
        private void CreateSharesForNewUsers(object sender, EventArgs e)
        {
            CreateSharesForNewUsers();
        }

        /// <summary>
        /// Runs as async void, so the raising event does not wait for it. It fetches pending shares
        /// that the current user created, with keys for recipients who now have them, and turns
        /// each one into a real key share.
        /// </summary>
        private async void CreateSharesForNewUsers()
        {
            // Without the key chain secret, no item key can be opened, so the pass stops here. The
            // MasterPasswordEntered subscription runs it again once the secret is available.
            if (!_currentUser.KeyChain.IsSecretSet())
            {
                return;
            }

            var request = new VaultPendingSharesWithKeys
            {
                Type = ItemShareStatusEnum.Pending,
                SharerUserId = _currentUser.User.Id,
                IncludeKeys = true
            };
            var result = await _apiClient.GetPendingShares(request);

            if (result.Success == false)
            {
                _logger.Error(result.Error, null);
                return;
            }

            // Each pending share is handled on its own. A missing local item or a failed
            // decryption skips that share, and a failed ShareItem is only logged.
            foreach (var pendingShare in result.Value)
            {
                var item = await _itemKeyService.GetVaultItem(pendingShare.ItemId);
                if (item == null)
                {
                    continue;
                }

                var keys = await _itemKeyService.DecryptItem<ItemContainerKeys>(item);
                if (keys.Success == false)
                {
                    _logger.Error(keys.Error, null);
                    continue;
                }

                // No emails are passed, so the request's Pending sequence is empty and only key
                // shares for the newly registered recipients are sent.
                var itemShareRequest = await GetShareItemRequest(keys.Value.LockerName, item, pendingShare.Keys, Enumerable.Empty<string>());
                var itemShareResult = await _apiClient.ShareItem(new List<VaultItemShareRequest> { itemShareRequest });
                if (itemShareResult.Success == false)
                {
                    _logger.Error(itemShareResult.Error, null);
                }
            }
        }

        public async Task<IEnumerable<ItemShareUser>> GetRejectedList(IDictionary<Guid, string> rejectedList)
        {
            return await GetChangedItems(rejectedList, ItemShareStatusEnum.Rejected);
        }

        public async Task<IEnumerable<ItemShareUser>> GetAcceptedList(IDictionary<Guid, string> acceptedList)
        {
            return await GetChangedItems(acceptedList, ItemShareStatusEnum.Accepted);
        }

        /// <summary>
        /// Removed items carry no email, so each id is paired with the current user's email before
        /// the shared conversion.
        /// </summary>
        public async Task<IEnumerable<ItemShareUser>> GetRemovedList(List<Guid> removedList)
        {
            return await GetChangedItems(
                removedList.ToDictionary(ri => ri, ri => _currentUser.User.Email),
                ItemShareStatusEnum.Removed);
        }

        /// <summary>
        /// Builds one entry per changed item id, using the given status and a UTC timestamp. Items
        /// whose locker data cannot be loaded are silently dropped.
        /// </summary>
        private async Task<IEnumerable<ItemShareUser>> GetChangedItems(IDictionary<Guid, string> changedItems, ItemShareStatusEnum status)
        {
            var items = new List<ItemShareUser>();
            foreach (var changedItem in changedItems)
            {
                var lockerData = await _itemKeyService.GetItem<ItemContainerKeys>(changedItem.Key);
                if (lockerData.Success)
                {
                    items.Add(new ItemShareUser
                    {
                        ItemId = changedItem.Key,
                        LockerName = lockerData.Value.LockerName,
                        Email = changedItem.Value,
                        Status = status,
                        UpdatedAt = DateTime.UtcNow,
                        IsUser = true
                    });
                }
            }

            return items;
        }

        /// <summary>
        /// A notification is stored only when none exists with the same item id and status. The
        /// same item can therefore hold, for example, both an Accepted and a Removed notification.
        /// </summary>
        private void HandleInvitationResponseEvent(object sender, IDictionary<Guid, string> itemsIds, ItemShareStatusEnum status)
        {
            foreach (var id in itemsIds)
            {
                if (_currentUser.Settings?.ShareNotifications?.Any(sn => sn.ItemId == id.Key && sn.Status == status) != true)
                {
                    StoreNotificationInSettings(id, status);
                }
            }

            // Settings are saved once per event, even when every id was already recorded.
            UpdateSettings();
        }

        /// <summary>
        /// Only items found in the user's recent list produce a notification, since the locker name
        /// comes from that entry. The notification list is created on first use.
        /// </summary>
        private void StoreNotificationInSettings(KeyValuePair<Guid, string> id, ItemShareStatusEnum status)
        {
            var item = _currentUser.Settings?.GetRecent(id.Key);
            if (item != null)
            {
                _currentUser.Settings.ShareNotifications ??= new List<ItemShareUser>();
                _currentUser.Settings.ShareNotifications.Add(new ItemShareUser
                {
                    ItemId = id.Key,
                    LockerName = item.ContainerNameUnextended,
                    Status = status,
                    UpdatedAt = DateTime.Now,
                    Email = id.Value
                });
            }
        }

        /// <summary>
        /// Sets the save flag, saves the current settings and then raises a Recent settings-updated
        /// event. The finally block clears the flag even if Save or the event throws.
        /// </summary>
        private void UpdateSettings()
        {
            try
            {
                SettingsManager.HasToSaveSettings = true;
                SettingsManager.Save(_currentUser.Settings);
                SettingsManager.TriggerSettingsUpdatedEvent(SettingsUpdateType.Recent);
            }
            finally
            {
                SettingsManager.HasToSaveSettings = false;
            }
        }
    }
}
