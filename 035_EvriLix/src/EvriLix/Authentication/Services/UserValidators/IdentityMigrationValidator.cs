/*
 * Decides whether a user who still has the legacy keychain has finished migrating to the newer
 * identity and vault data, and reports the result as a boolean. Users without that keychain pass
 * at once. Legacy users must have an initialized key pair, and then both container keys and
 * options must count as migrated, checked concurrently over one snapshot of vault items. A check
 * counts as migrated when a matching vault item exists or when the legacy source it would come
 * from is absent.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.LegacyContainers;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;

namespace EvriLix.Authentication.Services.UserValidators;

internal class IdentityMigrationValidator : IUserValidator {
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
        IItemsRepository itemsRepository) {
        _legacyContainersService = legacyContainersService;
        _keyValueStorageService = keyValueStorageService;
        _userKeyPairManager = userKeyPairManager;
        _itemsRepository = itemsRepository;
        _logger = logger;
    }

    public AppState AssociatedAppState => AppState.Loading;

    public async Task<bool> Validate() {
        return await CheckIfLegacyKeysAreMigrated();
    }

    private async Task<bool> CheckIfLegacyKeysAreMigrated() {
        if (!await IsLegacyUser()) {
            _logger.LogInformation("The user doesn't have legacy keychain, skipping checks.");
            return true;
        }

        // This runs before vault items are loaded, so a missing key pair fails fast without
        // querying the repository.
        if (!IsIdentityMigrated()) return false;

        var items = await _itemsRepository.GetAllItems();
        // Both checks receive the same items array; if either returns false, the whole validation
        // fails.
        var validationResults = await Task.WhenAll(AreContainerKeysMigrated(items), AreOptionsMigrated(items));

        if (validationResults.Any(r => r == false)) return false;

        _logger.LogInformation("The user passed the identity check.");
        return true;
    }

    private async Task<bool> IsLegacyUser() {
        return await _legacyContainersService.LegacyKeychainExists();
    }

    private bool IsIdentityMigrated() {
        if (_userKeyPairManager.IsKeyPairInitialized())
            return true;

        _logger.LogError("Identity is not migrated.");
        return false;
    }

    private async Task<bool> AreContainerKeysMigrated(Shared.Data.Models.VaultItem[] items) {
        // Example: with no Container items but legacy containers still present, the keys are
        // unmigrated. With no legacy containers there is nothing to migrate, so the check passes.
        if (items.Any(i => i.Type == VaultItemType.Container))
            return true;

        if (!await _legacyContainersService.LegacyContainersExist())
            return true;

        _logger.LogError("Container keys are not migrated.");

        return false;
    }

    private async Task<bool> AreOptionsMigrated(Shared.Data.Models.VaultItem[] items) {
        if (items.Any(i => i.Type == VaultItemType.Option))
            return true;


        // A missing cloud_keys entry means no legacy options remain to migrate.
        if (await _keyValueStorageService.GetValue<string>("cloud_keys") == null)
            return true;

        _logger.LogError("Options are not migrated.");

        return false;
    }
}
