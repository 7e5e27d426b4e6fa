/*
 * Handles the sign-in callback URL. It parses the query and accepts only a status of done or
 * error. For done, it needs a known action and an exchange token; the token goes to the OAuth
 * service before the auth handler authenticates. Every rejected link or error status publishes the
 * same generic error. Once the action is known, a progress message flags login or signup, and
 * finally publishes one with both flags cleared.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Resources;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using System.Diagnostics.CodeAnalysis;

namespace EvriLix.Authentication;

internal class DeepLinkHandler(
    IExceptionHandler<DeepLinkHandler> exceptionHandler,
    ILogger<DeepLinkHandler> logger,
    IOAuthService oAuthService,
    IAuthHandler authHandler,
    IMediator mediator) : IDeepLinkHandler
{
    private const string OAUTH_STATUS_NAME = "status";
    private const string OAUTH_STATUS_SUCCESS = "done";
    private const string OAUTH_STATUS_ERROR = "error";
    private const string OAUTH_ERROR_CODE_NAME = "code";
    private const string OAUTH_EXCHANGE_TOKEN_NAME = "exchange_token";
    private const string OAUTH_SIGNUP_ACTION = "signup";
    private const string OAUTH_LOGIN_ACTION = "login";
    private const string OAUTH_ACTION_NAME = "action";

    private readonly IExceptionHandler<DeepLinkHandler> _exceptionHandler = exceptionHandler;
    private readonly ILogger<DeepLinkHandler> _logger = logger;
    private readonly IOAuthService _oAuthService = oAuthService;
    private readonly IAuthHandler _authHandler = authHandler;
    private readonly IMediator _mediator = mediator;

    public async Task ProcessDeepLink(string deepLinkUrl)
    {
        if (!TryParseAndValidateQuery(deepLinkUrl, out Dictionary<string, string>? query))
        {
            await NotifyFailure();
            return;
        }

        // The indexer cannot throw here because TryParseAndValidateQuery already required the
        // status key.
        if (query[OAUTH_STATUS_NAME] == OAUTH_STATUS_ERROR)
        {
            await HandleFailure(query);
            return;
        }

        // This check runs before the try block, so a missing or unknown action never publishes the
        // closing progress message; no opening one was sent either.
        if (!await TryNotifyProgressStart(query))
        {
            await NotifyFailure();
            return;
        }

        try
        {
            // Returning here still passes through finally, so the progress flags are reset.
            if (!query.TryGetValue(OAUTH_EXCHANGE_TOKEN_NAME, out string? exchangeToken))
            {
                _logger.LogWarning("Deep link exchange token is missing.");
                await NotifyFailure();
                return;
            }

            await _oAuthService.FinalizeOAuthFlow(exchangeToken);
            await _authHandler.Authenticate();
        }
        catch (OAuthNotInitializedException)
        {
            // A callback that arrives with no sign-in in progress is only logged. No error is
            // published, though finally still resets progress.
            _logger.LogInformation("Ignoring a sign-in callback that arrived with no sign-in in progress.");
        }
        catch (Exception ex)
        {
            // Any exception from FinalizeOAuthFlow or Authenticate ends up here as a user-facing
            // error plus a warning.
            await NotifyFailure();
            _exceptionHandler.HandleAsWarning(ex);
        }
        finally
        {
            await _mediator.Publish(new AuthProgressMessage(false, false));
        }
    }

    /// <summary>
    /// Returns false for a missing or unrecognized action. The comparison is case-sensitive, so
    /// action=Login fails.
    /// </summary>
    private async Task<bool> TryNotifyProgressStart(Dictionary<string, string> query)
    {
        if (!query.TryGetValue(OAUTH_ACTION_NAME, out string? action))
        {
            _logger.LogWarning("Deep link action is not specified.");
            return false;
        }

        switch (action)
        {
            case OAUTH_SIGNUP_ACTION:
                await _mediator.Publish(new AuthProgressMessage(false, true));
                return true;
            case OAUTH_LOGIN_ACTION:
                await _mediator.Publish(new AuthProgressMessage(true, false));
                return true;
            default:
                _logger.LogWarning("Unknown deep link action: {DeepLinkAction}", action);
                return false;
        }
    }

    /// <summary>
    /// Yields the query only when it is non-empty and its status is exactly done or error. For
    /// example, status=done&amp;action=login passes, while status=Done or a query without status
    /// gets a warning and a null result. A string that the Uri constructor or the query parser
    /// throws on is treated the same way.
    /// </summary>
    private bool TryParseAndValidateQuery(string deepLinkUrl, [NotNullWhen(true)] out Dictionary<string, string>? deepLinkQuery)
    {
        try
        {
            Uri uri = new(deepLinkUrl);
            deepLinkQuery = uri.ParseQueryParameters();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsWarning(ex);
            deepLinkQuery = null;
            return false;
        }

        if (deepLinkQuery.Count == 0)
        {
            _logger.LogWarning("Deep link doesn't have any query parameters.");
            deepLinkQuery = null;
            return false;
        }

        if (!deepLinkQuery.TryGetValue(OAUTH_STATUS_NAME, out string? status))
        {
            _logger.LogWarning("Deep link doesn't have status parameter");
            deepLinkQuery = null;
            return false;
        }

        if (status != OAUTH_STATUS_SUCCESS && status != OAUTH_STATUS_ERROR)
        {
            _logger.LogWarning("Deep link unknown status type: {DeepLinkStatus}", status);
            deepLinkQuery = null;
            return false;
        }

        return true;
    }

    /// <summary>
    /// The error code is only logged. The user sees the same generic message whether or not a code
    /// is present.
    /// </summary>
    private async Task HandleFailure(Dictionary<string, string> query)
    {
        if (query.TryGetValue(OAUTH_ERROR_CODE_NAME, out string? failCode))
        {
            _logger.LogWarning("Deep link oAuth failed with code {DeepLinkFailCode}", failCode);
        }
        else
        {
            _logger.LogWarning("Deep link oAuth failed without any code");
        }
        await NotifyFailure();
    }

    private Task NotifyFailure()
        => _mediator.Publish(new AuthenticationErrorMessage() { ErrorMessage = Translations.GenericErrorText, PublishStrategy = PublishStrategy.ParallelWhenAll });
}
