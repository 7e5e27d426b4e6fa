/*
 * Sets up a user's key pair after sign-in and unlocks the RalveRia layer with it. It then may skip
 * migration, announces the new key pair and runs the init chain. The steps run in sequence in one
 * method, and each awaited step finishes before the next starts, so an exception anywhere stops
 * the rest.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.Authentication;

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

    public CreateKeyPairChain (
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

    public async Task CreateKeyPair (SecureValue recoveryKey, SecureValue password, CancellationToken cancellationToken = default)
    {
        // Only recoveryKey is checked here; password is passed on to the key pair manager as
        // given.
        if (recoveryKey == null)
        {
            throw new InvalidOperationException ("Recovery key was not initialized.");
        }

        try
        {
            await _userKeyPairManager.CreateNewKeyPair (recoveryKey, password);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Conflict)
        {
            // A Conflict response from key creation leads here, where the existing key pair is
            // loaded and unlocked with the given password instead. Any other HTTP failure
            // propagates to the caller.
            await _userKeyPairManager.LoadKeyPair ();

            // We now have a valid key pair
            _userKeyPairManager.UnlockKeyPair (password);
        }

        // Runs on both paths, after creation or after loading an existing pair, before the key
        // pair is handed to the unlocker.
        _userKeyPairManager.EnsureKeyPairUnlocked ();

        // This call passes CancellationToken.None, so the caller's token cannot cancel the unlock.
        await _ralveRiaUnlocker.Unlock (_userKeyPairManager.KeyPair, CancellationToken.None);

        // Migration state is checked unless migration is disabled in settings. In Migration app
        // mode it is checked even when disabled.
        if (!_appSettings.IsMigrationDisabled() || AppModeReader.GetAppMode() == AppRuntimeMode.Migration)
        {
            var migrationState = await _migrationManager.GetMigrationState (new UnlockSettings
            {
                CachePath = AppConstants.RALVERIA_CACHE_PATH,
                IdentityId = _currentUserManager.User.Uuid
            }, cancellationToken);

            _logger.LogInformation ("Migration state before skip is {State}", migrationState);

            // Only Unqualified or Qualified states are skipped; any other state is just logged and
            // left as it is.
            if (migrationState is MigrationState.Unqualified or MigrationState.Qualified)
            {
                _logger.LogInformation ("Skipping migration for this account");
                await _migrationManager.Skip (cancellationToken);
            }
        }

        _analyticsService.SendEvent (AnalyticsEvent.CloudPasswordCreate);
        await _mediator.Publish (new UserKeyPairCreatedMessage(), cancellationToken);

        // The init chain runs last, after the created message has been published.
        await _initChain.Init(cancellationToken);
    }
}
