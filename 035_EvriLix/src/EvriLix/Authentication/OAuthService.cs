/*
 * Runs a browser sign-in built on a verifier/challenge pair. A begin call creates a random
 * verifier, sends a hash of it as the challenge with fixed redirect addresses, keeps the returned
 * attempt id, and opens the redirect URL after checking it. FinalizeOAuthFlow, called later with
 * an exchange token, sends the attempt id and verifier back and stores the returned tokens. The
 * verifier and attempt id are instance state shared between the two calls, so a begin must come
 * before a finalize and a new begin overwrites a pending attempt. Both values are cleared after a
 * failed begin and after every finalize.
 */
using System.Diagnostics;
using MediatR;
using Microsoft.Extensions.Logging;
using Melranex.SecureData;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

internal class OAuthService : IOAuthService
{
    /// <summary>
    /// Sent as PreferredFlow; the login and register entry points differ only in this value.
    /// </summary>
    private const string LOGIN_FLOW_NAME = "login";
    private const string REGISTER_FLOW_NAME = "registration";
    /// <summary>
    /// 64 random bytes become a 128-character hex verifier.
    /// </summary>
    private const int LOGIN_VERIFIER_LENGTH = 64;
    private readonly IProcessStartService _processStartService;
    private readonly IExceptionHandler<OAuthService> _exceptionHandler;

    private readonly IOAuthApiService _oAuthApiService;
    private readonly ITokenManager _tokenManager;
    private readonly ISodium _sodium;

    private readonly IMediator _mediator;

    /// <summary>
    /// Holds the single pending attempt: written by InitializeOAuthFlow and consumed and cleared by
    /// FinalizeOAuthFlow.
    /// </summary>
    private string? _verifier;
    private Guid _attemptId;

    public OAuthService(
        IExceptionHandler<OAuthService> exceptionHandler,
        IProcessStartService processStartService,
        IOAuthApiService oAuthApiService,
        ITokenManager tokenManager,
        IMediator mediator,
        ISodium sodium)
    {
        _mediator = mediator;
        _processStartService = processStartService;
        _exceptionHandler = exceptionHandler;
        _oAuthApiService = oAuthApiService;
        _tokenManager = tokenManager;
        _sodium = sodium;
    }

    public Task<bool> BeginLoginFlow(CancellationToken cancellationToken = default)
    {
        return InitializeOAuthFlow(LOGIN_FLOW_NAME, cancellationToken);
    }

    public Task<bool> BeginRegisterFlow(CancellationToken cancellationToken = default)
    {
        return InitializeOAuthFlow(REGISTER_FLOW_NAME, cancellationToken);
    }

    private async Task<bool> InitializeOAuthFlow(string flowName, CancellationToken cancellationToken)
    {
        _verifier = Sodium.Utilities.BinaryToHex(_sodium.GetRandomBytes(LOGIN_VERIFIER_LENGTH));

        // The challenge is the hex of the verifier's SHA-256 digest, so 32 bytes give 64 hex
        // characters. Only the challenge is sent now; the verifier is revealed at finalize.
        var challenge = Sodium.Utilities.BinaryToHex(_sodium.Sha256(_verifier));

        var request = GenerateLoginRequest(challenge, flowName);

        try
        {
            var login = await _oAuthApiService.InitiateOAuthFlow(request, cancellationToken);
            _attemptId = login.AttemptId;

            var redirectUrl = login.RedirectUrl;
            // The URL is checked before it is launched; a rejected URL throws into the catch and
            // nothing opens.
            ValidateRedirectUrl(redirectUrl);

            // UseShellExecute hands the URL to the system's default handler, normally the browser.
            _processStartService.StartProcessOrThrow(new ProcessStartInfo { UseShellExecute = true, FileName = redirectUrl });

            return true;
        }
        catch (Exception e)
        {
            // Every failure ends here, including API errors and URL rejections. The caller gets
            // false instead of an exception.
            _exceptionHandler.HandleAsWarning(e, "Failed initiating login flow.");

            // Without this reset, a later finalize could use the verifier of an attempt that never
            // reached the browser.
            _verifier = null;
            _attemptId = Guid.Empty;

            await _mediator.Publish(new AuthenticationErrorMessage
            {
                ErrorMessage = Translations.GenericErrorText,
                PublishStrategy = PublishStrategy.ParallelNoWait
            });

            return false;
        }
    }

    private void ValidateRedirectUrl(string redirectUrl)
    {
        // A relative or malformed string already throws UriFormatException here, so every
        // rejection uses that one exception type.
        var url = new Uri(redirectUrl, UriKind.Absolute);
        if (url.Scheme != Uri.UriSchemeHttps)
        {
            throw new UriFormatException($"Redirect URL must be HTTPS `{redirectUrl}`");
        }

        // Beyond HTTPS, the host must be recognized by ApiHostHelper as the backend API.
        if (!ApiHostHelper.IsBackendApi(url))
        {
            throw new UriFormatException($"Redirect URL must point to same host as api URL `{url}`");
        }
    }

    /// <inheritdoc />
    /// <exception cref="OAuthNotInitializedException">Thrown when OAuth was not previously initialized.</exception>
    public async Task FinalizeOAuthFlow(
        string exchangeToken,
        CancellationToken cancellationToken = default)
    {
        // Both guards make a finalize without a successful begin fail before any network call.
        if (_verifier == null)
        {
            throw new OAuthNotInitializedException("Failed to retrieve token as verifier is not set.");
        }

        if (_attemptId == Guid.Empty)
        {
            throw new OAuthNotInitializedException("Failed to retreive token as attemptId is not set");
        }

        var tokenRequest = new TokenRequest
        {
            Attempt = _attemptId,
            ExchangeToken = exchangeToken,
            Verifier = _verifier
        };

        try
        {
            var response = await _oAuthApiService.GetToken(tokenRequest, cancellationToken);

            // The access token is stored as a bootstrap token, together with the renew token.
            _tokenManager.SaveBootstrapToken(BootstrapToken.Create(response.AccessToken), response.RenewToken);
        }
        finally
        {
            // We need to reset these values no matter what
            _verifier = null;
            // Because this reset runs even when GetToken throws, retrying finalize requires a new
            // begin.
            _attemptId = Guid.Empty;
        }
    }

    private LoginRequest GenerateLoginRequest(string challenge, string flow)
    {
        // Only the challenge and flow name vary; the three redirect addresses are fixed.
        return new LoginRequest
        {
            FailureRedirectUri = GetCalvoTraFailRedirectAddress(),
            LoginSuccessRedirectUri = GetCalvoTraLoginRedirectAddress(),
            SignUpSuccessRedirectUri = GetCalvoTraSignUpRedirectAddress(),
            PreferredFlow = flow,
            Challenge = challenge
        };
    }

    /// <summary>
    /// Returns the address used for redirecting the user in the case of OAUTH flow failure.
    /// </summary>
    private static string GetCalvoTraFailRedirectAddress()
        => "https://signin.example/product/evrilix/login/error";

    /// <summary>
    /// Returns the address used for redirecting the user in the case of OAUTH flow login success.
    /// </summary>
    private static string GetCalvoTraLoginRedirectAddress()
        => "https://signin.example/product/evrilix/login/success/?redirect_upon_open=1";

    /// <summary>
    /// Returns the address used for redirecting the user in the case of OAUTH flow signup success.
    /// </summary>
    private static string GetCalvoTraSignUpRedirectAddress()
        => "https://signin.example/product/evrilix/signup/success/?redirect_upon_open=1";
}
