/*
 * Decides at startup whether a stored session can continue in migration mode or the app must fall
 * back to V3. It reads stored tokens, then loads the user and keypair in parallel, runs the user
 * validators and rejects accounts with an empty identity. It then lets the mode resolver restart
 * the app if needed, and only then runs the login chain and marks the app authenticated. No
 * tokens, an empty identity, an invalid user or keypair, or any exception each lead to SwitchToV3;
 * the last two clear stored auth state first. A failing validator instead moves the app to that
 * validator's state without switching modes.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using MediatR;

namespace EvriLix.Authentication;

/// <summary>
/// Startup authenticator for migration mode.
/// <para>
/// On any failure path that disqualifies migration, this handler switches the app
/// runtime mode to V3 and requests a restart.
/// </para>
/// </summary>
internal class MigrationAuthHandler : IStartupAuthHandler
{
    private readonly ILogger<MigrationAuthHandler> _logger;
    private readonly IExceptionHandler<MigrationAuthHandler> _exceptionHandler;
    private readonly ICurrentUserManager _userManager;
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly ITokenManager _tokenManager;
    private readonly IMediator _mediator;
    private readonly IApplicationStateManager _applicationStateManager;
    private readonly ILoginChain _loginChain;
    private readonly IMigrationModeResolver _migrationModeResolver;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly IAppRestarter _appRestarter;
    private readonly IUserValidator[] _userValidators;

    public MigrationAuthHandler(
        ILogger<MigrationAuthHandler> logger,
        IExceptionHandler<MigrationAuthHandler> exceptionHandler,
        ITokenManager tokenManager,
        ICurrentUserManager userManager,
        IUserKeyPairManager keyPairManager,
        IMediator mediator,
        IUserValidator[] userValidators,
        IApplicationStateManager applicationStateManager,
        ILoginChain loginChain,
        IMigrationModeResolver migrationModeResolver,
        IAppSettingsRepository appSettingsRepository,
        IAppRestarter appRestarter)
    {
        _logger = logger;
        _exceptionHandler = exceptionHandler;
        _tokenManager = tokenManager;
        _userManager = userManager;
        _keyPairManager = keyPairManager;
        _mediator = mediator;
        _userValidators = userValidators;
        _applicationStateManager = applicationStateManager;
        _loginChain = loginChain;
        _migrationModeResolver = migrationModeResolver;
        _appSettingsRepository = appSettingsRepository;
        _appRestarter = appRestarter;
    }

    public async Task Authenticate()
    {
        // The progress flag is set true here and false in finally, so it is cleared on every path,
        // including early returns and exceptions.
        await _mediator.Publish(new AuthProgressMessage(true, false));

        try
        {
            var tokenResult = _tokenManager.RetrieveTokens();
            // The second case of the token result is treated as having no stored tokens. With
            // nothing to clear, the app goes straight to V3.
            if (tokenResult.IsT1)
            {
                await SwitchToV3("no stored tokens");
                return;
            }

            // Both loads run concurrently and are only inspected once both have finished.
            var (userResult, keyPairResult) = await TaskEx.WhenAll(
                _userManager.LoadUser(),
                _keyPairManager.LoadKeyPair());

            if (userResult.IsSuccess)
            {
                // The user is announced as soon as it loads, even if the keypair check below then
                // fails and clears the state again.
                await _mediator.Publish(new CurrentUserSetMessage { NewUser = _userManager.User });
            }

            if (!userResult.IsSuccess || !keyPairResult.IsAuthorized)
            {
                _logger.LogWarning("Authentication failed, access token is invalid.");
                // Stored tokens, user and keypair are wiped before the restart so the V3 run does
                // not reuse them.
                await ClearState();
                await SwitchToV3("invalid token");
                return;
            }

            if (!await IsUserValid())
            {
                // No V3 switch here; IsUserValid has already moved the app to the failing
                // validator's state.
                return;
            }

            // New accounts have empty identity. Migration is meaningless without a populated
            // keypair, so we drop back to V3.
            if (keyPairResult.EmptyIdentity)
            {
                await SwitchToV3("new account");
                return;
            }

            // Mismatch of the stored mode requests a restart into the correct mode.
            if (await _migrationModeResolver.ResolveModeAndRestartIfNeeded(CancellationToken.None))
            {
                // True means the resolver already requested a restart into another mode, so login
                // is skipped.
                return;
            }

            await _loginChain.Login();
            // Reached only when every earlier check passed and no restart was requested.
            await _applicationStateManager.ChangeStateWhenAll(AppState.Authenticated);
        }
        catch (Exception ex)
        {
            // Covers failures in any step, including the login chain and state change. If
            // ClearState or SwitchToV3 throws here, that exception escapes after finally runs.
            _exceptionHandler.HandleAsError(ex);
            await ClearState();
            await SwitchToV3("exception");
        }
        finally
        {
            await _mediator.Publish(new AuthProgressMessage(false, false));
        }
    }

    private async Task SwitchToV3(string reason)
    {
        _logger.LogInformation("Migration mode cannot proceed ({Reason}) — switching to V3", reason);
        // The mode is persisted before the restart request so the restarted app reads V3.
        await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V3);
        _appRestarter.RequestRestart();
    }

    private async Task ClearState()
    {
        _tokenManager.DeleteTokens();
        _userManager.ClearCurrentUser();
        _keyPairManager.ClearKeyPair();
        // The local stores are cleared first, then other components are told through the message.
        await _mediator.Publish(new ClearAuthStateMessage());
    }

    private async Task<bool> IsUserValid()
    {
        // Validators run in array order and the first failure stops the loop. An empty array
        // counts as valid.
        foreach (var validator in _userValidators)
        {
            if (!await validator.Validate())
            {
                await _applicationStateManager.ChangeStateWhenAll(validator.AssociatedAppState);
                return false;
            }
        }

        return true;
    }
}
