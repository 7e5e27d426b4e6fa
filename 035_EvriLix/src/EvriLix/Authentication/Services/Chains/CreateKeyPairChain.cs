/*
 * Runs the key pair creation path from a recovery key and a password. It creates the user key
 * pair, or, if the server answers with a conflict, loads the existing pair and unlocks it with the
 * password. The unlocked pair then unlocks RalveRia. When migration is enabled, or the app runs in
 * standalone file encryption mode, a migration in the NotStarted or Running state is skipped.
 * Last, it sends the local sign-up analytics event, publishes UserKeyPairCreatedMessage and runs
 * the init chain, awaiting each step in turn.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using System.Net;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Analytics;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Data.Models.V4;
using AppModeReader = EvriLix.Shared.Services.AppSettings.AppModeReader;
using V4 = EvriLix.Shared.Data.Models.V4;
using Melranex.SecureData;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Data.Enums;

namespace EvriLix.Authentication.Services.Chains;

public class CreateKeyPairChain : ICreateKeyPairChain
{
    private readonly IUserKeyPairManager _userKeyPairManager;
    private readonly IRalveRiaUnlocker _ralveRiaUnlocker;
    private readonly IMediator _mediator;
    private readonly IAnalyticsService _analyticsService;
    private readonly IRalveRiaMigrationManager _migrationManager;
    private readonly ICurrentUserManager _currentUserManager;
    private readonly IAppSettingsRepository _appSettings;
    private readonly ILogger<CreateKeyPairChain> _logger;
    private readonly IInitChain _initChain;

    public CreateKeyPairChain(
        IUserKeyPairManager userKeyPairManager,
        IRalveRiaUnlocker ralveRiaUnlocker,
        IMediator mediator,
        IAnalyticsService analyticsService,
        IRalveRiaMigrationManager migrationManager,
        ICurrentUserManager currentUserManager,
        IAppSettingsRepository appSettings,
        ILogger<CreateKeyPairChain> logger,
        IInitChain initChain)
    {
        _userKeyPairManager = userKeyPairManager;
        _ralveRiaUnlocker = ralveRiaUnlocker;
        _mediator = mediator;
        _analyticsService = analyticsService;
        _migrationManager = migrationManager;
        _currentUserManager = currentUserManager;
        _appSettings = appSettings;
        _logger = logger;
        _initChain = initChain;
    }

    public async Task CreateKeyPair(SecureValue recoveryKey, SecureValue password, CancellationToken cancellationToken = default)
    {
        // A null recovery key stops the chain before any key pair call is made.
        if (recoveryKey == null)
        {
            throw new InvalidOperationException("Recovery key was not initialized.");
        }

        try
        {
            await _userKeyPairManager.CreateNewKeyPair(recoveryKey, password);
        }
        catch (HttpRequestException e) when (e.StatusCode == HttpStatusCode.Conflict)
        {
            await _userKeyPairManager.LoadKeyPair();
            _userKeyPairManager.UnlockKeyPair(password);
        }

        // Checked after either branch, before the pair is handed to RalveRia.
        _userKeyPairManager.EnsureKeyPairUnlocked();
        await _ralveRiaUnlocker.Unlock(_userKeyPairManager.KeyPair);

        // Migration handling runs unless migration is disabled. Standalone file encryption mode
        // forces it to run even when migration is disabled.
        if (!_appSettings.IsMigrationDisabled()
            || AppModeReader.GetAppMode() == AppRuntimeMode.StandaloneFileEncryption)
        {
            var migrationState = await _migrationManager.GetMigrationState(new UnlockSettings
            {
                CachePath = AppConstants.RALVERIA_CACHE_PATH,
                IdentityId = _currentUserManager.User.Uuid,
            }, cancellationToken);

            _logger.LogInformation("Migration state before skip is {State}", migrationState);

            // Only these two states are skipped; any other returned state is left untouched.
            if (migrationState is MigrationState.NotStarted or MigrationState.Running)
            {
                _logger.LogInformation("Skipping migration for this account");
                await _migrationManager.Skip(cancellationToken);
            }
        }

        _analyticsService.SendEvent(AnalyticsEvent.LocalSignUp);

        // Published after RalveRia is unlocked and before the init chain starts.
        await _mediator.Publish(new UserKeyPairCreatedMessage(), cancellationToken);

        await _initChain.Init(cancellationToken);
    }
}
