/*
 * Signs the user in from stored tokens: it loads the current user and the key pair together,
 * rejects the session if either load is not authorized, runs the user validators and checks the
 * migration mode, then runs the login chain and moves the app to a logged-in state. A rejected
 * token, user or key pair clears the token, user and key-pair state and publishes the generic
 * error. A failed validator instead moves the app to that validator's own state. Any exception
 * clears the same state and is rethrown to the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using OneOf.Types;

namespace EvriLix.Authentication;

internal class AuthHandler : IAuthHandler
{
    private readonly ILogger<AuthHandler> _logger;
    private readonly ITokenManager _tokenManager;
    private readonly ICurrentUserManager _userManager;
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly IMediator _mediator;
    private readonly IApplicationStateManager _applicationStateManager;
    private readonly ILoginChain _loginChain;
    private readonly IMigrationModeResolver _migrationModeResolver;
    /// <summary>
    /// Checked in array order by IsUserValid, and the first one that fails decides the app state.
    /// </summary>
    private readonly IUserValidator[] _userValidators;

    public AuthHandler(
        ILogger<AuthHandler> logger,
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
        try
        {
            // The second alternative of the token result ends the attempt before any user or
            // key-pair load starts. Nothing is cleared on this path; only the error is published.
            if (_tokenManager.RetrieveTokens().IsT1)
            {
                await NotifyFailure();
                return;
            }

            (SuccessOrUnauthorized userResult, KeyPairLoadResult keyPairResult) = await TaskEx.WhenAll(_userManager.LoadUser(), _keyPairManager.LoadKeyPair());
            // Both loads were started before either was awaited. The user is announced as soon as
            // it loads, even if the key pair failed, so subscribers can briefly see a user that
            // ClearState then withdraws on the next branch.
            if (userResult.IsSuccess)
            {
                await _mediator.Publish(new CurrentUserSetMessage { NewUser = _userManager.User });
            }

            if (!userResult.IsSuccess || !keyPairResult.IsAuthorized)
            {
                _logger.LogWarning("Authentication failed, access token is invalid.");
                await ClearState();
                await NotifyFailure();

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
            // An empty identity leaves the app logged in but not unlocked; any other identity
            // makes it fully logged in.
            await _applicationStateManager.ChangeStateWhenAll(
                keyPairResult.EmptyIdentity ? AppState.LoggedInNotUnlocked : AppState.LoggedIn);
        }
        catch (Exception)
        {
            await ClearState();
            throw;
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
    /// Returns true for an empty validator array. Validators after the first failure are not run.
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
