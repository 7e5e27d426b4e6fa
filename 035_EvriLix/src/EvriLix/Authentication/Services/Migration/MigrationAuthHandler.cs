/*
 * Restores a stored session at startup before the user has chosen between V3 and V4. Every path
 * that cannot continue ends by writing V3 as the runtime mode and requesting a restart. The steps
 * run in this order: show progress, check for stored tokens, load the user and key pair together,
 * publish the user, check authorization, run the validators, check for an empty identity, let the
 * migration resolver decide, and finally run the login chain and move to Ready. The progress
 * indicator is hidden in the finally block on every exit, including early returns and exceptions.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Authentication.Contracts;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Migration;
using EvriLix.Shared.Core.Extensions.Async;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Messages.Authentication;

namespace EvriLix.Authentication.Services.Migration;

/// <summary>
/// V4-flavoured auth handler used while the user has not yet made the V3/V4 choice. Picks the
/// mode via <see cref="IMigrationModeResolver"/>.
/// </summary>
internal class MigrationAuthHandler : IStartupAuthHandler
{
	private readonly ILogger<MigrationAuthHandler> _logger;
	private readonly IExceptionHandler<MigrationAuthHandler> _exceptionHandler;
	private readonly ITokenManager _tokenManager;
	private readonly ICurrentUserManager _userManager;
	private readonly IUserKeyPairManager _keyPairManager;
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
		IAppRestarter appRestarter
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
		_appSettingsRepository = appSettingsRepository;
		_appRestarter = appRestarter;
	}

	public async Task Authenticate()
	{
		await _mediator.Publish(new AuthProgressMessage(isProgressShown: true, showProgressTitle: false));

		try
		{
			// The second case of the token result, IsT1, is treated as "no stored tokens". No
			// state is cleared on this path.
			if (_tokenManager.RetrieveTokens().IsT1)
			{
				await SwitchToV3("no stored tokens");
				return;
			}

			// Both loads run at the same time and both are awaited before either result is
			// checked.
			var (userResult, keyPairResult) = await TaskEx.WhenAll(
				_userManager.LoadUser(),
				_keyPairManager.LoadKeyPair()
			);

			// The user is published as soon as it loads, even when the key pair failed. In that
			// case ClearState then follows with a ClearAuthStateMessage.
			if (userResult.IsSuccess)
			{
				await _mediator.Publish(new CurrentUserSetMessage
				{
					NewUser = _userManager.User
				});
			}

			// A failure of either load clears the stored tokens, user and key pair before
			// switching to V3.
			if (!userResult.IsSuccess || !keyPairResult.IsAuthorized)
			{
				_logger.LogWarning("Authentication failed, access token is invalid.");
				await ClearState();
				await SwitchToV3("invalid token");
				return;
			}

			// On a failed validation the handler has already moved the app to that validator's
			// state. It returns without clearing state or switching to V3.
			if (!await IsUserValid())
			{
				return;
			}

			// An account with no identity goes to V3 with its tokens and user left in place.
			if (keyPairResult.EmptyIdentity)
			{
				await SwitchToV3("new account");
				return;
			}

			// A true result means the resolver has handled the mode and any restart itself, so
			// login is skipped.
			if (await _migrationModeResolver.ResolveModeAndRestartIfNeeded())
			{
				return;
			}

			await _loginChain.Login();
			await _applicationStateManager.ChangeStateWhenAll(AppState.Ready);
		}
		catch (Exception ex)
		{
			// The exception is reported and swallowed. If ClearState or SwitchToV3 throws here,
			// that exception leaves the method after the finally block runs.
			_exceptionHandler.HandleAsError(ex);
			await ClearState();
			await SwitchToV3("exception");
		}
		finally
		{
			await _mediator.Publish(new AuthProgressMessage(isProgressShown: false, showProgressTitle: false));
		}
	}

	/// <summary>
	/// Writes V3 as the mode first and then requests the restart. A failed write means no restart
	/// is requested.
	/// </summary>
	private async Task SwitchToV3(string reason)
	{
		_logger.LogInformation("Migration mode cannot proceed ({Reason}) — switching to V3", reason);
		await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V3);
		_appRestarter.RequestRestart();
	}

	/// <summary>
	/// Deletes tokens, then the user, then the key pair, and only then announces the cleared state.
	/// </summary>
	private async Task ClearState()
	{
		_tokenManager.DeleteTokens();
		_userManager.ClearCurrentUser();
		_keyPairManager.ClearKeyPair();
		await _mediator.Publish(new ClearAuthStateMessage());
	}

	/// <summary>
	/// Validators run in array order and the first failure stops the rest. An empty array counts as
	/// valid.
	/// </summary>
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
