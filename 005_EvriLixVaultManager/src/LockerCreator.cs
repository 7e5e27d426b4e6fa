/*
 * Creates a new locker on the backend as two items. The first is a Folder item holding the locker
 * definition, with the given id, freshly generated container keys and a null parent argument. The
 * second is an Item holding the default file tree, with a new random id and the locker id passed
 * in that parent position. Both are built with the same two generated key pairs and sent together
 * in one CreateItems call.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;

namespace EvriLix.VaultManager;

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

        // Both key pairs are shared by the two create requests and disposed when the method
        // returns, after the requests have been sent.
        using var itemKeyPair = this._sodium.GenerateKeyPair();
        using var itemSecretKeyPair = this._sodium.GenerateKeyPair();

        var lockerFileTree = LockerTreeFactory.GetDefault(lockerId);
        // Each of the three container keys is freshly generated. The signing key takes only Item1
        // of a generated pair, and the other half is discarded.
        var lockerDefinition = new DecryptedLockerDefinition
        {
            LockerName = lockerName,
            Guid = lockerId,
            Keys = new ContainerKeys
            {
                EncryptionSecretKey = this._sodium.GenerateUnsecuredKey(),
                SigningSecretKey = this._sodium.GenerateUnsecuredKeyPair().Item1,
                VolumeKey = this._sodium.GenerateUnsecuredKey(),
            },
            ConfigVersion = "3.0.0",
            CryptoConfigVersion = 1,
            MarkedForDeletion = false,
            ShardUrl = "deprecated_url",
        };

        _logger.LogDebug("Creating locker item");
        var lockerCreationRequest = _itemCreateService.CreateVaultItem(
            lockerId,
            lockerDefinition,
            ItemType.Folder,
            null,
            itemKeyPair,
            itemSecretKeyPair);

        _logger.LogDebug("Creating tree item");
        var treeCreationRequest = _itemCreateService.CreateVaultItem(
            Guid.NewGuid(),
            lockerFileTree,
            ItemType.Item,
            lockerId,
            itemKeyPair,
            itemSecretKeyPair);

        // Both items go in one request, definition first. A code-3070 migration error is swallowed
        // by CreateItems, so this method can return without the locker having been created.
        await this._itemsApiService.CreateItems(new[] { lockerCreationRequest, treeCreationRequest });
    }
}
