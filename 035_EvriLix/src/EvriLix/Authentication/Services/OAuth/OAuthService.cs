/*
 * Runs a browser-based OAuth sign-in in the manner of PKCE. Beginning a login or registration
 * creates a random verifier and sends its SHA-256 hash as the challenge, along with the redirect
 * addresses and the flow name. The backend returns an attempt id and a redirect URL, which is
 * checked and then opened. FinalizeOAuthFlow later sends the exchange token together with the
 * stored attempt id and verifier, and saves the returned access token as a bootstrap token with
 * its renew token. The verifier and attempt id are instance state shared between the two calls, so
 * a successful Begin must come first. A new Begin overwrites any pending attempt.
 */
using MediatR;
using EvriLix.Authentication.Contracts.OAuth;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Authentication.Exceptions.OAuth;
using EvriLix.Authentication.Models.Oauth;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Crypto;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared;
using Sodium;

namespace EvriLix.Authentication.Services.OAuth;

internal class OAuthService : IOAuthService
{
	private const string LOGIN_FLOW_NAME = "login";
	private const string REGISTER_FLOW_NAME = "registration";
	/// <summary>
	/// Sixty-four random bytes become a verifier of 128 hex characters.
	/// </summary>
	private const int LOGIN_VERIFIER_LENGTH = 64;

	private readonly IExceptionHandler<OAuthService> _exceptionHandler;
	private readonly IProcessStartService _processStartService;
	private readonly IOAuthApiService _oAuthApiService;
	private readonly ITokenManager _tokenManager;
	private readonly ISodium _sodium;
	private readonly IMediator _mediator;

	private string _verifier;
	private Guid _attemptId;

	public OAuthService(IExceptionHandler<OAuthService> exceptionHandler, IProcessStartService processStartService,
		IOAuthApiService oAuthApiService, ITokenManager tokenManager, IMediator mediator, ISodium sodium)
	{
		_mediator = mediator;
		_processStartService = processStartService;
		_exceptionHandler = exceptionHandler;
		_oAuthApiService = oAuthApiService;
		_tokenManager = tokenManager;
		_sodium = sodium;
	}

	public Task<bool> BeginLoginFlow(CancellationToken cancellationToken = default) =>
		InitializeOAuthFlow(LOGIN_FLOW_NAME, cancellationToken);

	public Task<bool> BeginRegisterFlow(CancellationToken cancellationToken = default) =>
		InitializeOAuthFlow(REGISTER_FLOW_NAME, cancellationToken);

	private async Task<bool> InitializeOAuthFlow(string flowName, CancellationToken cancellationToken)
	{
		_verifier = (_sodium.GetRandomBytes(LOGIN_VERIFIER_LENGTH)).BinaryToHex();
		// The hash is computed over the verifier's hex string, and its 32-byte result is sent as
		// 64 hex characters.
		var challenge = (_sodium.Sha256(_verifier)).BinaryToHex();
		// The request is built outside the try, so a failure while generating the verifier or hash
		// escapes the method instead of returning false.
		var requestModel = GenerateLoginRequest(challenge, flowName);

		try
		{
			var loginResponse = await _oAuthApiService.InitiateOAuthFlow(requestModel, cancellationToken);
			// The attempt id is stored before the URL is checked. If the check fails, the catch
			// resets it.
			_attemptId = loginResponse.AttemptId;
			var redirectUrl = loginResponse.RedirectUrl;
			// The URL is checked before it is opened, so only an HTTPS address on the backend API
			// host reaches StartProcess.
			ValidateRedirectUrl(redirectUrl);
			_processStartService.StartProcess(redirectUrl);
			return true;
		}
		catch (Exception ex)
		{
			// Resetting both values makes a later Finalize throw OAuthNotInitializedException
			// instead of using a half-started attempt.
			_exceptionHandler.HandleAsWarning(ex, "Failed initiating login flow.");
			_verifier = null;
			_attemptId = Guid.Empty;
			await _mediator.Publish(new AuthenticationErrorMessage
			{
				ErrorMessage = Translations.GenericErrorText,
				PublishStrategy = PublishStrategy.Async
			});
			return false;
		}
	}

	private void ValidateRedirectUrl(string redirectUrl)
	{
		// A malformed or relative URL throws here and is handled by the caller's catch like any
		// other failure.
		var redirect = new Uri(redirectUrl);

		if (redirect.Scheme != Uri.UriSchemeHttps)
		{
			throw new UriFormatException($"Redirect URL must be HTTPS `{redirectUrl}`");
		}

		if (!ApiHostHelper.IsBackendApi(redirect))
		{
			throw new UriFormatException($"Redirect URL must point to same host as api URL `{redirect}`");
		}
	}

	public async Task FinalizeOAuthFlow(string exchangeToken, CancellationToken cancellationToken = default)
	{
		// Each guard throws before any network call when Begin has not succeeded.
		if (_verifier is null)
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
			var tokens = await _oAuthApiService.GetToken(tokenRequest, cancellationToken);
			// The access token is stored as a bootstrap token, not a device-bound one.
			_tokenManager.SaveBootstrapToken(BootstrapToken.Create(tokens.AccessToken), tokens.RenewToken);
		}
		finally
		{
			// Both values are cleared even when the exchange fails, so a retry needs a new Begin.
			_verifier = null;
			_attemptId = Guid.Empty;
		}
	}

	private LoginRequest GenerateLoginRequest(string challenge, string flow) => new()
	{
		FailureRedirectUri = GetCalvoTraFailRedirectAddress(),
		LoginSuccessRedirectUri = GetCalvoTraLoginRedirectAddress(),
		SignUpSuccessRedirectUri = GetCalvoTraSignUpRedirectAddress(),
		PreferredFlow = flow,
		Challenge = challenge
	};

	private static string GetCalvoTraFailRedirectAddress() =>
		"https://account.example/product/app/login/error";

	private static string GetCalvoTraLoginRedirectAddress() =>
		"https://account.example/product/app/login/success/?redirect_upon_open=1";

	private static string GetCalvoTraSignUpRedirectAddress() =>
		"https://account.example/product/app/signup/success/?redirect_upon_open=1";
}
