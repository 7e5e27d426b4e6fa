/*
 * Decides whether a user who still has a legacy keychain has finished moving to the new identity.
 * Users without a legacy keychain pass at once. Other users must have an initialized key pair, and
 * their vault items must then show that container keys and options were both migrated. Each item
 * check passes either when a matching item type exists or when its legacy source is absent, so
 * only legacy data left without a migrated counterpart fails.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts;
using Microsoft.Extensions.Logging;

namespace EvriLix.Authentication;

internal class IdentityMigrationValidator : IUserValidator
{
    private readonly ILegacyContainersService _legacyContainersService;
    private readonly IKeyValueStorageService _keyValueStorageService;
    private readonly ILogger<IdentityMigrationValidator> _logger;
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly IItemsRepository _itemsRepository;

    public IdentityMigrationValidator(
        ILegacyContainersService legacyContainersService,
        IKeyValueStorageService keyValueStorageService,
        ILogger<IdentityMigrationValidator> logger,
        IUserKeyPairManager userKeyPairManager,
        IItemsRepository itemsRepository)
    {
        _legacyContainersService = legacyContainersService;
        _keyValueStorageService = keyValueStorageService;
        _userKeyPairManager = userKeyPairManager;
        _itemsRepository = itemsRepository;
        _logger = logger;
    }

    public AppState AssociatedAppState => AppState.IdentityMigrationRequired;

    public async Task<bool> Validate()
    {
        return await CheckIfLegacyKeysAreMigrated();
    }

    private async Task<bool> CheckIfLegacyKeysAreMigrated()
    {
        if (!await IsLegacyUser())
        {
            _logger.LogInformation("The user doesn't have legacy keychain, skipping checks.");
            return true;
        }

        // The synchronous key pair check runs before the items are loaded, so an unmigrated
        // identity fails without reading the repository.
        if (!IsIdentityMigrated())
        {
            return false;
        }

        var items = await _itemsRepository.GetAllItems();
        // Both checks share one item array and run concurrently; any single false fails the whole
        // validation, so the order of the results does not matter.
        var results = await Task.WhenAll(
            AreContainerKeysMigrated(items),
            AreOptionsMigrated(items)
        );

        if (results.Any(r => !r))
        {
            return false;
        }

        _logger.LogInformation("The user passed the identity check.");

        return true;
    }
    private async Task<bool> IsLegacyUser()
    {
        return await _legacyContainersService.LegacyKeychainExists();
    }

    private bool IsIdentityMigrated()
    {
        if (_userKeyPairManager.IsKeyPairInitialized())
        {
            return true;
        }

        _logger.LogError("Identity is not migrated.");
        return false;
    }

    private async Task<bool> AreContainerKeysMigrated(VaultItem[] items)
    {
        // If any item is LockerProperties, the legacy lookup is skipped; otherwise this fails only
        // when legacy containers still exist.
        bool hasContainers = items.Any(i => i.Type == VaultItemType.LockerProperties);

        if (hasContainers)
        {
            return true;
        }

        if (!await _legacyContainersService.LegacyContainersExist())
        {
            return true;
        }

        _logger.LogError("Container keys are not migrated.");
        return false;
    }

    private async Task<bool> AreOptionsMigrated(VaultItem[] items)
    {
        bool hasCloudKeys = items.Any(i => i.Type == VaultItemType.Options);
        if (hasCloudKeys)
        {
            return true;
        }

        // A stored "cloud_keys" value with no Options item means options were left behind; no
        // stored value means there was nothing to migrate.
        var migratedValue = await _keyValueStorageService.GetValue<string>("cloud_keys");
        if (migratedValue == null)
        {
            return true;
        }

        _logger.LogError("Options are not migrated.");
        return false;
    }
}
