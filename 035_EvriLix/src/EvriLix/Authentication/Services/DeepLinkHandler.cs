/*
 * Turns an OAuth deep link into authentication progress and error notifications published through
 * the mediator. ProcessDeepLink has TryParseAndValidateQuery turn the URL into a query dictionary.
 * It then sends an error status to HandleFailure, or announces progress through
 * TryNotifyProgressStart and finishes the flow with the exchange token. A bad link or a failed
 * exchange is reported through NotifyFailure and the logs instead of being thrown. Once progress
 * has been announced, the finally block publishes a reset progress message on every exit.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Resources.LanguageTranslations;

namespace EvriLix.Authentication.Services;

internal class DeepLinkHandler(
    IExceptionHandler<DeepLinkHandler> exceptionHandler,
    ILogger<DeepLinkHandler> logger,
    IOAuthService oAuthService,
    IAuthHandler authHandler,
    IMediator mediator) : IDeepLinkHandler
{
    /// <summary>
    /// Keys and values are compared with ordinal, case-sensitive string equality, so a status of
    /// "Done" fails validation.
    /// </summary>
    private const string OAUTH_STATUS_NAME = "status";
    private const string OAUTH_STATUS_SUCCESS = "done";
    private const string OAUTH_STATUS_ERROR = "error";

    private const string OAUTH_ERROR_CODE_NAME = "code";

    private const string OAUTH_EXCHANGE_TOKEN_NAME = "exchange_token";

    private const string OAUTH_SIGNUP_ACTION = "signup";
    private const string OAUTH_LOGIN_ACTION = "login";
    private const string OAUTH_ACTION_NAME = "action";

    public async Task ProcessDeepLink(string deepLinkUrl)
    {
        // Validate
        if (!TryParseAndValidateQuery(deepLinkUrl, out var query))
        {
            await NotifyFailure();
            return;
        }

        // Check if OAuth flow failed
        if (query[OAUTH_STATUS_NAME] == OAUTH_STATUS_ERROR)
        {
            // Validation rejects links without a status, so the indexer cannot miss here. An error
            // status skips the progress messages and goes straight to failure reporting.
            await HandleFailure(query);
            return;
        }

        if (!await TryNotifyProgressStart(query))
        {
            await NotifyFailure();
            return;
        }

        // Process
        try
        {
            // For example, the query status=done, action=login, exchange_token=abc publishes a
            // waiting-for-OAuth message, finalizes with "abc", authenticates, then resets progress
            // in the finally block.
            if (!query.TryGetValue(OAUTH_EXCHANGE_TOKEN_NAME, out var exchangeToken))
            {
                logger.LogWarning("Deep link exchange token is missing.");
                await NotifyFailure();
                return;
            }

            await oAuthService.FinalizeOAuthFlow(exchangeToken);
            await authHandler.Authenticate();
        }
        catch (Exception ex)
        {
            // The exception is logged as a warning after the user is notified and is not rethrown.
            await NotifyFailure();
            exceptionHandler.HandleAsWarning(ex);
        }
        finally
        {
            // Also runs after the missing-token return, clearing both flags that
            // TryNotifyProgressStart set.
            await mediator.Publish(new AuthProgressMessage(
                waitingForOAuth: false,
                isSigningUp: false));
        }
    }

    /// <summary>
    /// Signup sets only isSigningUp and login sets only waitingForOAuth. A missing or unknown
    /// action returns false before anything is published, so the caller has no progress state to
    /// reset.
    /// </summary>
    private async Task<bool> TryNotifyProgressStart(Dictionary<string, string> query)
    {
        if (!query.TryGetValue(OAUTH_ACTION_NAME, out var action))
        {
            logger.LogWarning("Deep link action is not specified.");
            return false;
        }

        switch (action)
        {
            case OAUTH_SIGNUP_ACTION:
                await mediator.Publish(new AuthProgressMessage(
                    waitingForOAuth: false,
                    isSigningUp: true));
                return true;

            case OAUTH_LOGIN_ACTION:
                await mediator.Publish(new AuthProgressMessage(
                    waitingForOAuth: true,
                    isSigningUp: false));
                return true;

            default:
                logger.LogWarning("Unknown deep link action: {DeepLinkAction}", action);
                return false;
        }
    }

    private bool TryParseAndValidateQuery(string deepLinkUrl, [NotNullWhen(true)] out Dictionary<string, string>? deepLinkQuery)
    {
        try
        {
            // The Uri constructor throws for null, relative or malformed strings. The catch turns
            // that, or any parse failure, into false with a null query.
            var uri = new Uri(deepLinkUrl);
            deepLinkQuery = uri.ParseQueryParameters();
        }
        catch (Exception ex)
        {
            exceptionHandler.HandleAsWarning(ex);
            deepLinkQuery = null;
            return false;
        }

        // A link passes only with a non-empty query whose status is exactly "done" or "error". The
        // action and the exchange token are checked later by the caller.
        if (deepLinkQuery.Count == 0)
        {
            logger.LogWarning("Deep link doesn't have any query parameters.");
            deepLinkQuery = null;
            return false;
        }

        if (!deepLinkQuery.TryGetValue(OAUTH_STATUS_NAME, out var status))
        {
            logger.LogWarning("Deep link doesn't have status parameter");
            deepLinkQuery = null;
            return false;
        }

        if (status != OAUTH_STATUS_SUCCESS && status != OAUTH_STATUS_ERROR)
        {
            logger.LogWarning("Deep link unknown status type: {DeepLinkStatus}", status);
            deepLinkQuery = null;
            return false;
        }

        return true;
    }

    private async Task HandleFailure(Dictionary<string, string> query)
    {
        if (query.TryGetValue(OAUTH_ERROR_CODE_NAME, out var errorCode))
        {
            logger.LogWarning("Deep link oAuth failed with code {DeepLinkFailCode}", errorCode);
        }
        else
        {
            logger.LogWarning("Deep link oAuth failed without any code");
        }
        await NotifyFailure();
    }

    /// <summary>
    /// Publishes a generic translated error without any detail from the link; the specific reasons
    /// go only to the logs.
    /// </summary>
    private Task NotifyFailure() => mediator.Publish(new AuthenticationErrorMessage()
    {
        ErrorMessage = Translations.GenericErrorText,
        PublishStrategy = Shared.Data.Enums.Mediatr.PublishStrategy.ParallelNoWait,
    });

}
