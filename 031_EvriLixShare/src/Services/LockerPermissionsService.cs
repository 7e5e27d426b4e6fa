/*
 * Changes the access role a locker item grants to one recipient: an existing user identified by
 * identity key id, a pending user identified by email, or a group identified by folder. Each
 * public method reads the current Unix time in seconds and builds a single-item request whose
 * action signature covers that timestamp, a fixed marker and the item id. It then passes the
 * request to a shared sender, which posts it under the current key chain's id and re-reads the
 * item afterwards. Exceptions while building or sending become a failed Result with an empty
 * message, and the details go only to the log.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;

namespace EvriLix.Share.Services
{
    public class LockerPermissionsService : ILockerPermissionsService
    {
        /// <summary>
        /// Middle part of the signed text, between the timestamp and the item id; changing it
        /// changes every action signature this class produces.
        /// </summary>
        private const string CHANGE_ACL_SIGNATURE = "change-acl";
        
        private readonly ILockerPermissionsApiClient _apiClient;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IMelranexLogger _logger;
        private readonly IItemKeyService _itemKeyService;
        
        public LockerPermissionsService(ILockerPermissionsApiClient apiClient, IKeyChainLockService keyChainLockService, IKeyChainManager keyChainManager, IMelranexLogger logger, IItemKeyService itemKeyService)
        {
            _apiClient = apiClient;
            _keyChainLockService = keyChainLockService;
            _keyChainManager = keyChainManager;
            _logger = logger;
            _itemKeyService = itemKeyService;
        }

        public async Task<Result> ChangeEmailPermissions(Guid itemId, Guid receiverIdentityKeyId, AclEnum role)
        {
            _logger.Info("Changing permissions for the existing user");
            
            // The same timestamp string goes into the signature and into the API call. For
            // timestamp T, the signed text is T, then change-acl, then the item id in default Guid
            // format.
            var timestamp = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            
            // The request is built lazily by the factory, so a failure while building it is caught
            // by the sender's catch rather than escaping to the caller.
            return await SendPermissionsChangeRequest(timestamp, () => new PermissionsChangeEmailItemRequest
            {
                ReceiverIdentityKeyId = receiverIdentityKeyId,
                ItemId = itemId,
                Acl = role,
                ActionSignature = CreateActionSignature(timestamp, itemId)
            });
        }

        public async Task<Result> ChangePendingEmailPermissions(Guid itemId, string receiverEmail, AclEnum role)
        {
            _logger.Info("Changing permissions for a pending user");

            var timestamp = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            
            return await SendPermissionsChangeRequest(timestamp, () => new PermissionsChangePendingEmailItemRequest
            {
                ReceiverEmail = receiverEmail,
                
                ItemId = itemId,
                Acl = role,
                ActionSignature = CreateActionSignature(timestamp, itemId)
            });
        }

        public async Task<Result> ChangeGroupPermissions(Guid itemId, Guid folderId, AclEnum role)
        {
            _logger.Info("Changing permissions for the group");

            var timestamp = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
            
            return await SendPermissionsChangeRequest(timestamp, () => new PermissionsChangeGroupItemRequest
            {
                ReceiverIdentityKeyId = Guid.NewGuid(),
                ItemId = itemId,
                Acl = role,
                ActionSignature = CreateActionSignature(timestamp, itemId),
                FolderId = folderId
            });
        }

        /// <summary>
        /// Signs the timestamp, marker and item id with the unlocked key chain's secret. On any
        /// failure it logs and returns an empty array, and the request is still sent with that
        /// empty signature.
        /// </summary>
        private byte[] CreateActionSignature(string timestamp, Guid itemId)
        {
            try
            {
                var message = $"{timestamp}{CHANGE_ACL_SIGNATURE}{itemId}";
                
                // The using declaration disposes the secret-bytes wrapper once the method returns.
                using var keyChainSecret = _keyChainLockService.GetUnlockedKeyChain().GetSecretBytes();
                return MySodium.SignData(message.ToBytes(), keyChainSecret.Buffer);
            }
            catch
            {
                _logger.Error("Failed to generate the action signature for permissions change, setting empty value.");
                return Array.Empty<byte>();
            }
        }
        
        /// <summary>
        /// Wraps the built item in a one-element request, so each call changes exactly one
        /// recipient's role.
        /// </summary>
        private async Task<Result> SendPermissionsChangeRequest(string timestamp, Func<PermissionsChangeItemRequestBase> itemFactoryFunc)
        {
            try
            {
                var item = itemFactoryFunc.Invoke();
                var changeAclRequest = new PermissionsChangeRequest
                {
                    Items = new List<PermissionsChangeItemRequestBase> { item }
                };
                
                await _apiClient.ChangePermissions(timestamp, _keyChainManager.KeyChain.Guid, changeAclRequest);
                // The item is fetched again after the change; if this throws, the call reports
                // failure even though the change request already completed.
                await _itemKeyService.GetApiItemOrThrow(item.ItemId);

                return Result.Ok();
            }
            catch (Exception e)
            {
                _logger.Error("Changing permissions failed because of:", e);
                // Callers get no reason text; the cause is only in the log entry above.
                return Result.Fail(string.Empty);
            }
        }
    }
}
