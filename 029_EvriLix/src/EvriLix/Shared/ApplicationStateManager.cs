/*
 * Holds the application's overall state and publishes every change through MediatR as an
 * ApplicationStateChanged notification. ChangeSyncState records individual sync conditions as
 * flags and turns them into a single state by a fixed priority, but only while the key pair is
 * unlocked. The unlock and key-pair-created messages set that unlocked flag and move the state to
 * Syncing. The logout message clears the flag and moves the state to LoggedOut, waiting for all
 * handlers to finish.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Data;

namespace EvriLix.Shared {
	internal class ApplicationStateManager: IApplicationStateManager, EvriLix.Shared.Contracts.ApplicationState.IApplicationStateManager, INotificationHandler<UserKeyPairUnlockedMessage>, INotificationHandler<LogoutChainStartedMessage>, INotificationHandler<UserKeyPairCreatedMessage> {
		public AppState CurrentState { get; private set; }

		private readonly IMediator _mediator;
		private readonly ILogger<ApplicationStateManager> _logger;

		public ApplicationStateManager(
			IMediator mediator,
			ILogger<ApplicationStateManager> logger)
		{
			_mediator = mediator;
			_logger = logger;
		}

		/// <summary>
		/// Publishes without waiting for handlers to complete. Asking for the state already held
		/// returns early, so no notification is sent.
		/// </summary>
		public async Task ChangeStateNoWait(AppState appState) {
			if (appState == CurrentState) {
				return;
			}

			AppState oldState = CurrentState;
			CurrentState = appState;

			await _mediator.Publish(new ApplicationStateChanged() {
				OldState = oldState,
				NewState = appState,
				PublishStrategy = PublishStrategy.ParallelNoWait
			});
		}

		/// <summary>
		/// Same as ChangeStateNoWait, except that the await lasts until every handler of the
		/// notification has completed.
		/// </summary>
		public async Task ChangeStateWhenAll(AppState appState) {
			if (appState == CurrentState) {
				return;
			}

			AppState oldState = CurrentState;
			CurrentState = appState;

			await _mediator.Publish(new ApplicationStateChanged() {
				OldState = oldState,
				NewState = appState,
				PublishStrategy = PublishStrategy.ParallelWhenAll
			});
		}

		/// <summary>
		/// Last reported value of each sync condition. These persist across calls, so each derived
		/// state reflects all conditions together, not just the one being changed.
		/// </summary>
		private bool _jobsInProgress;
		private bool _reconciling;
		private bool _lostConnection;
		private bool _paused;
		private bool _someJobFailed;
		private bool _operationsInProgress;
		private bool _cacheUpdating;
		private bool _isUnlocked;

		/// <summary>
		/// Serializes ChangeSyncState so that flag updates and state derivation don't interleave.
		/// The Handle and ChangeState methods don't take this lock.
		/// </summary>
		private readonly System.Threading.SemaphoreSlim _stateLock = new(1, 1);

		public async Task ChangeSyncState(SyncState syncState, bool isActive) {
			using AsyncLock _ = await _stateLock.LockAsync().ConfigureAwait(false);

			_logger.LogInformation("Changing sync state {SyncState} to {IsActive}", syncState, isActive);

			switch (syncState) {
				case SyncState.JobsInProgress:
					_jobsInProgress = isActive;
					break;
				case SyncState.Reconciling:
					_reconciling = isActive;
					break;
				case SyncState.LostConnection:
					_lostConnection = isActive;
					break;
				case SyncState.Paused:
					_paused = isActive;
					break;
				case SyncState.SomeJobFailed:
					_someJobFailed = isActive;
					break;
				case SyncState.OperationsInProgress:
					_operationsInProgress = isActive;
					break;
				case SyncState.CacheUpdating:
					_cacheUpdating = isActive;
					break;
			}

			// Flags are still recorded while locked, so the first ChangeSyncState call after
			// unlocking derives the state from them.
			if (!_isUnlocked) {
				return;
			}

			// Sync activity doesn't override these locked states.
			if (CurrentState is AppState.MountDriveAndLock or AppState.ResourcesReconciledAndLocked) {
				return;
			}

			// Priority runs from lost connection, to paused, to any activity, to a failed job. For
			// example, paused plus jobs in progress gives Paused, and a failed job while
			// reconciling gives Syncing.
			if (_lostConnection) {
				await ChangeStateNoWait(AppState.ConnectionLost);
			} else if (_paused) {
				await ChangeStateNoWait(AppState.Paused);
			} else if (_reconciling || _jobsInProgress || _operationsInProgress || _cacheUpdating) {
				await ChangeStateNoWait(AppState.Syncing);
			} else if (_someJobFailed) {
				await ChangeStateNoWait(AppState.SyncError);
			} else {
				await ChangeStateNoWait(AppState.ResourcesReconciledAndUnlocked);
			}
		}

		public async Task Handle(UserKeyPairUnlockedMessage notification, System.Threading.CancellationToken cancellationToken) {
			_isUnlocked = true;
			await ChangeStateNoWait(AppState.Syncing);
		}

		public async Task Handle(UserKeyPairCreatedMessage notification, System.Threading.CancellationToken cancellationToken) {
			_isUnlocked = true;
			await ChangeStateNoWait(AppState.Syncing);
		}

		/// <summary>
		/// Returns the publish task directly, so a caller that awaits it waits for all state-change
		/// handlers.
		/// </summary>
		public Task Handle(LogoutChainStartedMessage notification, System.Threading.CancellationToken cancellationToken) {
			_isUnlocked = false;
			return ChangeStateWhenAll(AppState.LoggedOut);
		}
	}
}
