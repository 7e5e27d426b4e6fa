/*
 * Creates a new locker as two vault items sent in one CreateItems call. The first is a Folder item
 * holding a locker definition with freshly generated container keys. The second is an Item holding
 * a default file tree whose parent is the locker id. Both items are created with the same two
 * generated key pairs.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.VaultManager.Contracts;
using EvriLix.VaultManager.Enums;
using EvriLix.VaultManager.Helpers;
using EvriLix.VaultManager.Models.Values;

namespace EvriLix.VaultManager.Services;

internal class LockerCreator : ILockerCreator
{
    private readonly IItemCreateService _itemCreateService;
    private readonly ISodium _sodium;
    private readonly IItemsApiService _itemsApiService;
    private readonly ILogger<LockerCreator> _logger;

    public LockerCreator(
        IItemCreateService itemCreateService,
        ISodium sodium,
        IItemsApiService itemsApiService,
        ILogger<LockerCreator> logger)
    {
        _itemCreateService = itemCreateService;
        _sodium = sodium;
        _itemsApiService = itemsApiService;
        _logger = logger;
    }

    public async Task CreateLocker(string lockerName, Guid lockerId)
    {
        _logger.LogDebug("Creating locker with id {id}", lockerId);

        // The key pairs are disposed when the method returns, which happens after CreateItems has
        // been awaited.
        using var itemKeyPair = _sodium.GenerateKeyPair();
        using var itemSecretKeyPair = _sodium.GenerateKeyPair();
        // The default tree is built for this locker's id.
        var fileTree = LockerTreeFactory.GetDefault(lockerId);

        // The encryption and volume keys are new random keys, and the signing key is the first
        // element of a newly generated pair.
        var lockerItemValue = new DecryptedLockerDefinition()
        {
            LockerName = lockerName,
            Guid = lockerId,
            Keys = new ContainerKeys()
            {
                EncryptionSecretKey = _sodium.GenerateUnsecuredKey(),
                // this has to be the only usage of key pairs outside of sodium as libevrilix.so uses GenerateKeyPair to generate a pair of keys
                SigningSecretKey = _sodium.GenerateUnsecuredKeyPair().Item1, 
                VolumeKey = _sodium.GenerateUnsecuredKey(),
            },
            ConfigVersion = "3.0.0",
            CryptoConfigVersion = 1,
            MarkedForDeletion = false,
            ShardUrl = "deprecated_url"
        };
        _logger.LogDebug("Creating locker item");
        // The locker item uses lockerId as its own id and has no parent (null).
        var lockerItemCreate = _itemCreateService.CreateVaultItem(lockerId, lockerItemValue, ItemType.Folder, null,
            itemKeyPair, itemSecretKeyPair);
        _logger.LogDebug("Creating tree item");
        // The tree item gets a new random id, and lockerId as its parent links it to the locker
        // item.
        var fileTreeCreate = _itemCreateService.CreateVaultItem(Guid.NewGuid(),
            fileTree,
            ItemType.Item,
            lockerId,
            itemKeyPair,
            itemSecretKeyPair);
        // Both items are created in a single request, with the locker item listed ahead of the
        // tree item.
        await _itemsApiService.CreateItems(new[] { lockerItemCreate, fileTreeCreate });
    }
}
