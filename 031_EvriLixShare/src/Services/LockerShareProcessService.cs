using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Core.Keys;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;

namespace EvriLix.Share.Services
{
    /// <summary>
    /// Answers and revokes the shares of a locker through the share API. Each request is signed
    /// as timestamp, action name and item id with the user's key chain, and the same timestamp is
    /// sent with it; after a change the item is fetched again, so its keys are current.
    /// </summary>
    public class LockerShareProcessService : ILockerShareProcessService
    {
        private readonly IShareApiClient _apiClient;
        private readonly ISharableItemDataConverter _sharableItemDataConverter;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IItemKeyService _itemKeyService;
        private readonly IMelranexLogger _logger;

        public LockerShareProcessService(IShareApiClient apiClient,
            ISharableItemDataConverter sharableItemDataConverter,
            IKeyChainLockService keyChainLockService,
            IKeyChainManager keyChainManager,
            IItemKeyService itemKeyService,
            IMelranexLogger logger)
        {
            _apiClient = apiClient;
            _sharableItemDataConverter = sharableItemDataConverter;
            _keyChainLockService = keyChainLockService;
            _keyChainManager = keyChainManager;
            _itemKeyService = itemKeyService;
            _logger = logger;
        }

        public Task<Result> AcceptShare(Guid itemId) =>
            Send(itemId, VaultItemShareActionsEnum.Accept, (timestamp, signature) => _apiClient.AcceptShare(timestamp, new VaultItemAcceptShare
            {
                Id = _keyChainManager.KeyChain.Guid,
                Items = new[] { new VaultItemAcceptShareItem { ItemId = itemId, ActionSignature = signature } }
            }));

        public Task<Result> RejectShare(Guid itemId) =>
            Send(itemId, VaultItemShareActionsEnum.Reject, (timestamp, signature) => _apiClient.RejectShare(timestamp, new VaultItemRejectShare
            {
                Id = _keyChainManager.KeyChain.Guid,
                Items = new[] { new VaultItemRejectShareItem { ItemId = itemId, ActionSignature = signature } }
            }));

        /// <summary>
        /// A registered receiver's key is removed by its identity key id; an invitation to an address
        /// without an account (a pending share) by its e-mail.
        /// </summary>
        public async Task<Result> RemoveUserShare(Guid lockerId, string email)
        {
            var share = (await _sharableItemDataConverter.Convert(lockerId))
                .FirstOrDefault(s => s.Type != ShareType.Group && email.EqualsIgnoringCase(s.ShareReceiver));

            if (share is null)
            {
                return Result.Fail("");
            }

            return await RemoveShare(lockerId, share.Type == ShareType.NonExistingUser
                ? new VaultItemRemoveShare { Pending = new[] { new VaultItemRemoveSharePending { Email = share.ShareReceiver } } }
                : new VaultItemRemoveShare { Keys = new[] { new VaultItemRemoveShareKey { IdentityKeyId = share.IdentityKeyId } } });
        }

        /// <summary>
        /// A group's key is the one whose folder is the group's.
        /// </summary>
        public async Task<Result> RemoveGroupShare(Guid lockerId, Guid groupId)
        {
            var share = (await _sharableItemDataConverter.Convert(lockerId))
                .FirstOrDefault(s => s.Type == ShareType.Group && s.FolderId == groupId);

            if (share is null)
            {
                return Result.Fail("");
            }

            return await RemoveShare(lockerId, new VaultItemRemoveShare
            {
                Keys = new[] { new VaultItemRemoveShareKey { IdentityKeyId = share.IdentityKeyId, FolderId = groupId } }
            });
        }

        /// <summary>
        /// Leaving removes the user's own key from the locker.
        /// </summary>
        public Task<Result> LeaveLocker(Guid itemId) =>
            RemoveShare(itemId, new VaultItemRemoveShare
            {
                Keys = new[] { new VaultItemRemoveShareKey { IdentityKeyId = _keyChainManager.KeyChain.Guid } }
            });

        private Task<Result> RemoveShare(Guid itemId, VaultItemRemoveShare request) =>
            Send(itemId, VaultItemShareActionsEnum.Remove, (timestamp, signature) =>
            {
                request.ItemId = itemId;
                request.IdentityKeyId = _keyChainManager.KeyChain.Guid;
                request.ActionSignature = signature;
                return _apiClient.RemoveItem(timestamp, new[] { request });
            });

        private async Task<Result> Send(Guid itemId, VaultItemShareActionsEnum action, Func<string, byte[], Task<Result>> request)
        {
            try
            {
                var timestamp = $"{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";

                byte[] signature;
                using (var keyChainSecret = _keyChainLockService.GetUnlockedKeyChain().GetSecretBytes())
                {
                    signature = MySodium.SignData($"{timestamp}{action.ToDisplayName()}{itemId}".ToBytes(), keyChainSecret.Buffer);
                }

                var result = await request(timestamp, signature);
                if (!result.Success)
                {
                    _logger.Error($"Share action {action.ToDisplayName()} on item {itemId} failed: {result.Error}");
                    return result;
                }

                await _itemKeyService.UpdateItemFromApi(itemId);
                return result;
            }
            catch (Exception e)
            {
                _logger.Error($"Share action {action.ToDisplayName()} on item {itemId} failed.", e);
                return Result.Fail(string.Empty);
            }
        }
    }
}
