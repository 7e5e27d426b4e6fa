/*
 * Runs the token, user, key pair, validator, migration and login steps for sign-in inside two
 * AuthProgressMessage publishes. The first, with true, goes out before any work. The second, with
 * false, is in the finally block, so it is sent after early returns and exceptions too. Missing
 * tokens, or an invalid user or key pair, end the flow quietly with no error message. Exceptions
 * are not rethrown: they are logged as errors, all auth state is cleared and a generic
 * authentication error is published.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Contracts.SingleInstanceManagement;
using EvriLix.Shared.Core.Extensions.Async;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;

namespace EvriLix.Authentication.Services.Handlers.Composite;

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
        IMigrationModeResolver migrationModeResolver
    )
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
        // Published before the try, so an exception from this publish skips the finally and no
        // closing progress message is sent.
        await _mediator.Publish(new AuthProgressMessage(true, false));

        try
        {
            var tokensRetrieved = _tokenManager.RetrieveTokens();
            if (tokensRetrieved.IsT1)
            {
                // Having no stored tokens ends the flow without clearing or reporting anything;
                // the finally block still publishes the closing progress message.
                return;
            }

            var (userResult, keyPairResult) = await TaskEx.WhenAll(_userManager.LoadUser(), _keyPairManager.LoadKeyPair());

            if (userResult.IsSuccess)
            {
                await _mediator.Publish(new CurrentUserSetMessage { NewUser = _userManager.User });
            }

            // A failed user load or an unauthorized key pair clears state but, unlike a thrown
            // exception, publishes no error.
            if (!userResult.IsSuccess || !keyPairResult.IsAuthorized)
            {
                _logger.LogWarning("Authentication failed, access token is invalid.");

                await ClearState();

                return;
            }

            // A failing validator has already set its own app state, so the flow stops without
            // clearing anything.
            if (!await IsUserValid())
            {
                return;
            }

            // The migration check runs only when an identity exists; a true result from the
            // resolver ends the flow, so login is skipped.
            if (!keyPairResult.EmptyIdentity && await _migrationModeResolver.ResolveModeAndRestartIfNeeded())
            {
                return;
            }

            await _loginChain.Login();

            await _applicationStateManager.ChangeStateWhenAll(keyPairResult.EmptyIdentity
                ? AppState.SignedInAndIdentityMissing
                : AppState.SignedIn
                );
        }
        catch (Exception ex)
        {
            // The exception is swallowed after logging, so callers see a completed task;
            // ClearState runs before the error is published.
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
    {
        return _mediator.Publish(new AuthenticationErrorMessage
        {
            ErrorMessage = Translations.GenericErrorText,
            PublishStrategy = PublishStrategy.ParallelNoWait
        });
    }

    private async Task<bool> IsUserValid()
    {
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
