/*
 * Decides whether legacy keys have been migrated by combining three checks: the keychain version,
 * the container keys and the options. If all three pass, the result is cached in
 * AreLegacyKeysMigrated. Otherwise a screen request runs in the background through the tray
 * wrapper. A user-unauthenticated notification from MediatR clears the cached flag, so the next
 * check starts afresh.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState;
using EvriLix.Api.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Tray.Contracts.Grpc;
using EvriLix.Data.Tray.Contracts.LegacyKeys;
using EvriLix.Data.Tray.Events;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Migration.Services;

public class LegacyKeysService : ILegacyKeysService, INotificationHandler<UserUnauthenticatedMessage>
{
    private readonly IApiClient _apiClient;
    private readonly IItemKeyService _itemKeyService;
    private readonly IMelranexLogger _logger;
    private readonly IAuthScreenActivatorGrpcService _authScreenActivator;
    private readonly IMediator _mediator;
    private readonly IGrpcRequestTrayWrapper _grpcRequestTrayWrapper;
    private readonly IMooseAppCurrentStateContextSetter _mooseAppCurrentStateContextSetter;

    /// <summary>
    /// Set to true only after all three checks pass, and read by the chain handler to skip
    /// re-checking.
    /// </summary>
    public bool AreLegacyKeysMigrated { get; private set; }

    public LegacyKeysService(IApiClient apiClient,
        IItemKeyService itemKeyService, IMelranexLogger logger, IAuthScreenActivatorGrpcService authScreenActivator, IMooseAppCurrentStateContextSetter mooseAppCurrentStateContextSetter,
        IMediator mediator, IGrpcRequestTrayWrapper grpcRequestTrayWrapper)
    {
        _apiClient = apiClient;
        _itemKeyService = itemKeyService;
        _logger = logger;
        _authScreenActivator = authScreenActivator;
        _mooseAppCurrentStateContextSetter = mooseAppCurrentStateContextSetter;
        _mediator = mediator;
        _grpcRequestTrayWrapper = grpcRequestTrayWrapper;
    }

    public async Task CheckIfLegacyKeysAreMigrated(string version)
    {
        // IsKeychainMigrated runs synchronously before the two async checks start; the results
        // come back as a bool array in argument order.
        var areLegacyKeysMigrated = await Task.WhenAll(
            Task.FromResult(IsKeychainMigrated(version)),
            AreContainerKeysMigrated(),
            AreOptionsMigrated()
        );

        // True only when none of the three checks returned false.
        if (!areLegacyKeysMigrated.Any(isMigrated => !isMigrated))
        {
            _logger.Info("All legacy keys were migrated.", MelranexLoggerScope.Tray);
            AreLegacyKeysMigrated = true;
            return;
        }

        // The app shows its legacy-keys screen; AreLegacyKeysMigrated stays false, so the next chain
        // pass checks again.
        _grpcRequestTrayWrapper.RunInBackground(_authScreenActivator.ShowLegacyKeysNotMigratedScreen);
    }

    private async Task<Result<StorageValue>> GetStorageValue(string key) =>
        await _apiClient.GetStorageValue(key, default(CancellationToken));

    private bool IsKeychainMigrated(string version)
    {
        // Version.Parse throws on null or unparsable input, and comparison is by numeric
        // component, so 1.10.0 counts as newer than 1.2.0.
        var currentVersion = Version.Parse(version);

        var migratedVersion = Version.Parse("1.2.0");

        return currentVersion >= migratedVersion;
    }

    private async Task<bool> AreContainerKeysMigrated()
    {
        // Any existing Locker item counts as migrated and skips the server count call.
        if (await _itemKeyService.ItemsOfTypeExist(ItemType.Locker))
        {
            return true;
        }

        var containerKeyCount = await _apiClient.GetContainerGuidCount();

        // A failed count call counts as migrated; only a successful nonzero count, such as 3,
        // yields false and is logged.
        var keysAreMigrated = !containerKeyCount.Success || containerKeyCount.Value == 0;
        if (!keysAreMigrated)
        {
            _logger.Info($"Container keys are not migrated, count - {containerKeyCount.Value}", MelranexLoggerScope.Tray);
        }

        return keysAreMigrated;
    }

    private async Task<bool> AreOptionsMigrated()
    {
        var areOptionsMigrated = await _itemKeyService.ItemsOfTypeExist(ItemType.Option);

        if (!areOptionsMigrated)
        {
            // Without Option items, options count as migrated only if the cloud_keys storage
            // lookup fails; a successful lookup yields false.
            areOptionsMigrated = !(await GetStorageValue("cloud_keys")).Success;
        }

        if (!areOptionsMigrated)
        {
            _logger.Info($"Options are not migrated", MelranexLoggerScope.Tray);
        }

        return areOptionsMigrated;
    }

    /// <summary>
    /// Clearing the flag makes LegacyKeysChainHandler run the check again on its next pass instead
    /// of returning true.
    /// </summary>
    public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
    {
        AreLegacyKeysMigrated = false;
        return Task.CompletedTask;
    }
}
