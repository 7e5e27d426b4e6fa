/*
 * Tears down the signed-in session and hands the app back to V3 mode. It runs when Logout is
 * called directly or when a UserUnauthenticatedMessage is published. Logout announces the start,
 * stops every file watcher, clears the key pair, tokens and current user, disconnects the sync
 * root, and then persists the runtime mode and requests a restart. A one-slot semaphore taken
 * without waiting lets only one teardown run at a time. Failures are reported and rethrown, and
 * the semaphore is released in every case.
 */
using MediatR;
using EvriLix.Authentication.Contracts.Token;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.AppSettings;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Helpers.AppVersioning;

namespace EvriLix.Authentication.Services.Migration;

/// <summary>
/// Migration-mode implementation of <see cref="ILogoutChain"/>. Writes
/// <see cref="AppRuntimeMode.V3"/> as the app runtime mode before requesting restart.
/// </summary>
internal class LogoutChainMigration : ILogoutChain, INotificationHandler<UserUnauthenticatedMessage>
{
	/// <summary>
	/// Initial and maximum count are both 1, so at most one Logout body runs at a time.
	/// </summary>
	private readonly SemaphoreSlim _semaphore = new(1, 1);

	private readonly IFileSystemChangeWatcher[] _fileWatchers;
	private readonly IUserKeyPairManager _userKeyPairManager;
	private readonly ITokenManager _tokenManager;
	private readonly ICurrentUserManager _currentUserManager;
	private readonly IMediator _mediator;
	private readonly IAppRestarter _appRestarter;
	private readonly IAppSettingsRepository _appSettingsRepository;
	private readonly ISyncRootRegistrar _syncRootRegistrar;
	private readonly IExceptionHandler<LogoutChainMigration> _exceptionHandler;

	public LogoutChainMigration(
		IFileSystemChangeWatcher[] fileWatchers,
		IUserKeyPairManager userKeyPairManager,
		ITokenManager tokenManager,
		ICurrentUserManager currentUserManager,
		IMediator mediator,
		IAppRestarter appRestarter,
		IAppSettingsRepository appSettingsRepository,
		ISyncRootRegistrar syncRootRegistrar,
		IExceptionHandler<LogoutChainMigration> exceptionHandler
	)
	{
		_fileWatchers = fileWatchers;
		_userKeyPairManager = userKeyPairManager;
		_tokenManager = tokenManager;
		_currentUserManager = currentUserManager;
		_mediator = mediator;
		_appRestarter = appRestarter;
		_appSettingsRepository = appSettingsRepository;
		_syncRootRegistrar = syncRootRegistrar;
		_exceptionHandler = exceptionHandler;
	}

	public async Task Logout()
	{
		// With TimeSpan.Zero the wait returns false at once if another logout holds the slot. The
		// second caller then returns immediately without waiting for the first teardown to finish.
		if (!await _semaphore.WaitAsync(TimeSpan.Zero))
		{
			return;
		}

		try
		{
			await _mediator.Publish(new LogoutChainStartedMessage());

			foreach (var watcher in _fileWatchers)
			{
				watcher.StopWatchingRoot();
			}

			_userKeyPairManager.ClearKeyPair();
			_tokenManager.DeleteTokens();
			_currentUserManager.ClearCurrentUser();

			await _syncRootRegistrar.Disconnect(CancellationToken.None);

			// The mode is written before the restart is requested. If writing fails, the catch
			// rethrows and no restart is requested.
			await _appSettingsRepository.SetAppRuntimeMode(AppRuntimeMode.V3);
			_appRestarter.RequestRestart();
		}
		catch (Exception ex)
		{
			_exceptionHandler.HandleAsError(ex, "Migration logout chain failed");
			// Rethrowing sends the failure to the caller, which is the publisher when logout was
			// started by the notification.
			throw;
		}
		finally
		{
			_semaphore.Release();
		}
	}

	/// <summary>
	/// The cancellation token is not passed on, so a notification always runs the full teardown.
	/// </summary>
	public async Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
	{
		await Logout();
	}
}
