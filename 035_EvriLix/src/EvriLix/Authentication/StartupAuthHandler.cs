/*
 * Restores a session quietly at startup from stored tokens. It follows the same load, validate,
 * migration-check and login steps as AuthHandler, wrapped in progress messages: the first flags
 * login and the last clears both flags. A token result that fails returns without any message.
 * Rejected user or key-pair results only clear the token, user and key-pair state. Exceptions are
 * logged as errors, clear that state and publish the generic error, but are not rethrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using OneOf.Types;

namespace EvriLix.Authentication;

internal class StartupAuthHandler : IStartupAuthHandler
{
    private readonly ILogger<StartupAuthHandler> _logger;
    private readonly IExceptionHandler<StartupAuthHandler> _exceptionHandler;
    private readonly ITokenManager _tokenManager;
    private readonly ICurrentUserManager _userManager;
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly IMediator _mediator;
    private readonly IApplicationStateManager _applicationStateManager;
    private readonly ILoginChain _loginChain;
    private readonly IMigrationModeResolver _migrationModeResolver;
    private readonly IUserValidator[] _userValidators;

    public StartupAuthHandler(
        ILogger<StartupAuthHandler> logger,
        IExceptionHandler<StartupAuthHandler> exceptionHandler,
        ITokenManager tokenManager,
        ICurrentUserManager userManager,
        IUserKeyPairManager keyPairManager,
        IMediator mediator,
        IUserValidator[] userValidators,
        IApplicationStateManager applicationStateManager,
        ILoginChain loginChain,
        IMigrationModeResolver migrationModeResolver)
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
    }

    public async Task Authenticate()
    {
        // This is published before the try block, so the closing message in finally pairs with it.
        await _mediator.Publish(new AuthProgressMessage(true, false));
        try
        {
            if (_tokenManager.RetrieveTokens().IsT1)
            {
                // No error is published on this path, unlike AuthHandler, but finally still clears
                // progress.
                return;
            }

            (SuccessOrUnauthorized userResult, KeyPairLoadResult keyPairResult) = await TaskEx.WhenAll(_userManager.LoadUser(), _keyPairManager.LoadKeyPair());
            // The user is announced before the key-pair result is checked, so ClearState on the
            // next branch can withdraw it.
            if (userResult.IsSuccess)
            {
                await _mediator.Publish(new CurrentUserSetMessage { NewUser = _userManager.User });
            }

            if (!userResult.IsSuccess || !keyPairResult.IsAuthorized)
            {
                _logger.LogWarning("Authentication failed, access token is invalid.");
                // Only local state is cleared here; the user sees no error for an unauthorized
                // session at startup.
                await ClearState();
                return;
            }

            if (!await IsUserValid())
            {
                return;
            }

            if (!keyPairResult.EmptyIdentity && await _migrationModeResolver.ResolveModeAndRestartIfNeeded(CancellationToken.None))
            {
                return; // app is restarting into the correct migration mode
            }

            await _loginChain.Login();
            await _applicationStateManager.ChangeStateWhenAll(
                keyPairResult.EmptyIdentity ? AppState.LoggedInNotUnlocked : AppState.LoggedIn);
        }
        catch (Exception ex)
        {
            // The exception is swallowed after cleanup, so startup continues in a cleared state
            // with only the generic error shown.
            _exceptionHandler.HandleAsError(ex);
            await ClearState();
            await NotifyFailure();
        }
        finally
        {
            await _mediator.Publish(new AuthProgressMessage(false, false));
        }
    }

    private async Task ClearState()
    {
        _tokenManager.DeleteTokens();
        _userManager.ClearCurrentUser();
        _keyPairManager.ClearKeyPair();
        await _mediator.Publish(new ClearAuthStateMessage());
    }

    private Task NotifyFailure()
        => _mediator.Publish(new AuthenticationErrorMessage() { ErrorMessage = Translations.GenericErrorText, PublishStrategy = PublishStrategy.ParallelWhenAll });

    /// <summary>
    /// Validators run in array order and stop at the first failure, and the app moves to that
    /// validator's associated state. An empty array passes.
    /// </summary>
    private async Task<bool> IsUserValid()
    {
        foreach (IUserValidator validator in _userValidators)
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
