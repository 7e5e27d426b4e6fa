/*
 * Signs the user in from stored tokens by loading the user and key pair, running the validators,
 * letting the migration resolver restart the app if needed, and then running the login chain and
 * setting a signed-in state. Each failed step ends the flow early. Missing tokens, or an unusable
 * user or key pair, also publish a generic authentication error. Any exception clears tokens, user
 * and key pair, then is rethrown.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.SingleInstanceManagement;
using EvriLix.Shared.Core.Extensions.Async;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;

namespace EvriLix.Authentication.Services.Handlers.Composite;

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
        IMigrationModeResolver migrationModeResolver
        )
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
            var tokensRetrieved = _tokenManager.RetrieveTokens();
            // IsT1 is the second case of the retrieval result; here it ends the flow with only an
            // error message, and nothing is cleared.
            if (tokensRetrieved.IsT1)
            {
                await NotifyFailure();

                return;
            }

            // Both loads start before either is awaited; the tuple gives the user result first and
            // the key pair result second.
            var (userResult, keyPairResult) = await TaskEx.WhenAll(_userManager.LoadUser(), _keyPairManager.LoadKeyPair());

            // The user is announced whenever it loaded, even if the key pair check below then
            // fails and clears it again.
            if (userResult.IsSuccess)
            {
                await _mediator.Publish(new CurrentUserSetMessage { NewUser = _userManager.User });
            }

            // Both results must be good; a loaded user with an unauthorized key pair still clears
            // all stored auth state.
            if (!userResult.IsSuccess || !keyPairResult.IsAuthorized)
            {
                _logger.LogWarning("Authentication failed, access token is invalid.");

                await ClearState();

                await NotifyFailure();

                return;
            }

            // A failing validator has already set its own app state, so the flow stops without
            // clearing state or reporting an error.
            if (!await IsUserValid())
            {
                return;
            }

            // With an empty identity the migration check is skipped; a true result from the
            // resolver ends the flow before login.
            if (!keyPairResult.EmptyIdentity && await _migrationModeResolver.ResolveModeAndRestartIfNeeded())
            {
                return;
            }

            await _loginChain.Login();

            await _applicationStateManager.ChangeStateWhenAll(keyPairResult.EmptyIdentity
                ? AppState.SignedInAndIdentityMissing
                : AppState.SignedIn
                );

            return;
        }
        catch (Exception)
        {
            // ClearState runs before the rethrow so a half-finished sign-in leaves no tokens, user
            // or key pair behind.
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
    {
        return _mediator.Publish(new AuthenticationErrorMessage
        {
            ErrorMessage = Translations.GenericErrorText,
            PublishStrategy = PublishStrategy.ParallelNoWait
        });
    }

    private async Task<bool> IsUserValid()
    {
        // Validators run one at a time in array order and stop at the first that returns false; an
        // empty array passes.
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
