using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions.Synchronization;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core.RunState;
using EvriLix.SyncEngine.Operations.Local;
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using IActivityLog = EvriLix.Shared.Contracts.IActivityLog;
using IApplicationStateManager = EvriLix.Shared.Contracts.IApplicationStateManager;
using IFileJournalWatcher = EvriLix.Shared.Contracts.IFileJournalWatcher;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;
using IJobManager = EvriLix.Shared.Contracts.IJobManager;
using IRalveRiaJournalInfo = EvriLix.Shared.Contracts.IRalveRiaJournalInfo;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;
using ISpecialDirsHandler = EvriLix.Shared.Contracts.ISpecialDirsHandler;
using ISyncEngineManager = EvriLix.Shared.Contracts.SyncEngine.ISyncEngineManager;
using ISyncRootManager = EvriLix.Shared.Contracts.ISyncRootManager;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.SyncEngine.Core;

class SyncEngineManager : ISyncEngineManager, EvriLix.Shared.Contracts.ISyncEngineManager, IJobManager, IDisposable
{
	private readonly ISpecialDirsHandler _specialDirsHandler;
	private readonly IFileOperationWrapper _fileOperationWrapper;
	private readonly ISyncEngineOrchestrator _orchestrator;
	private readonly IRalveRiaJournalInfo _journalInfo;
	private readonly IRalveRiaJournalNodeOperations _nodeOperations;

	// Services
	private readonly IFileJournalWatcher _journalWatcher;
	private readonly EvriLix.SyncEngine.Core.Services.PinScannerService _pinScanner;

	// Periodic-activation surface
	private readonly ISyncEngineGate _gate;
	private readonly IPauseController _pauseController;
	private readonly IReconciliationScanScheduler _scanScheduler;
	private readonly ISyncRootManager _syncRootManager;
	private readonly IApplicationStateManager _appStateManager;
	private readonly ISyncRootPathProvider _pathProvider;
	private readonly IActivityLog _activityLog;
	private readonly IExceptionHandler<SyncEngineManager> _exceptionHandler;
	private readonly ILogger<SyncEngineManager> _logger;

	private readonly BehaviorSubject<SyncEngineStatus> _engineStatus = new(SyncEngineStatus.Inactive);
	/// <summary>
	/// Serializes StartCore against every run-state transition so device IO never overlaps.
	/// </summary>
	private readonly SemaphoreSlim _runStateLock = new(1, 1);
	private bool _isInitialized;
	private bool _gateSubscribed;
	private bool _markResetRequested;
	private bool _disposed;

	private static readonly TimeSpan PauseDrainTimeout = TimeSpan.FromSeconds(30);

	public SyncEngineManager(
		ISpecialDirsHandler specialDirsHandler,
		IFileOperationWrapper fileOperationWrapper,
		ISyncEngineOrchestrator orchestrator,
		IRalveRiaJournalInfo journalInfo,
		IRalveRiaJournalNodeOperations nodeOperations,
		IFileJournalWatcher journalWatcher,
		EvriLix.SyncEngine.Core.Services.PinScannerService pinScanner,
		ISyncEngineGate gate,
		IPauseController pauseController,
		IReconciliationScanScheduler scanScheduler,
		ISyncRootManager syncRootManager,
		IApplicationStateManager appStateManager,
		ISyncRootPathProvider pathProvider,
		IActivityLog activityLog,
		IExceptionHandler<SyncEngineManager> exceptionHandler,
		ILogger<SyncEngineManager> logger)
	{
		_specialDirsHandler = specialDirsHandler;
		_fileOperationWrapper = fileOperationWrapper;
		_orchestrator = orchestrator;
		_journalInfo = journalInfo;
		_nodeOperations = nodeOperations;
		_journalWatcher = journalWatcher;
		_pinScanner = pinScanner;
		_gate = gate;
		_pauseController = pauseController;
		_scanScheduler = scanScheduler;
		_syncRootManager = syncRootManager;
		_appStateManager = appStateManager;
		_pathProvider = pathProvider;
		_activityLog = activityLog;
		_exceptionHandler = exceptionHandler;
		_logger = logger;
	}

	/// <summary>
	/// Observe sync engine lifecycle transitions. Yields Active on activation,
	/// Suspended or AwaitingConnectivity on pause.
	/// </summary>
	public Observable<SyncEngineStatus> EngineStatus => _engineStatus;

	/// <summary>
	/// Request a local mark reset.
	/// Executes in StartCore before the orchestrator accepts events.
	/// </summary>
	public void RequestMarkReset()
	{
		_logger.LogInformation("Mark reset requested — will execute before next sync engine start");
		// Read and cleared only under _runStateLock in StartCore; this write itself takes no lock.
		_markResetRequested = true;
	}

	public async Task Init()
	{
		await Task.Run(() =>
		{
			_isInitialized = true;

			_orchestrator.Init();

			// Subscribe to orchestrator-raised pause requests.
			_orchestrator.PauseRequested
				.SubscribeHandled(reason =>
				{
					_logger.LogWarning("Pausing sync engine due to: {Reason}", reason);
					_pauseController.Hold(reason);
				}, _exceptionHandler);
		});
	}

	public int JobsCount => 0;

	public Task Start()
	{
		return Task.Run(StartCore);
	}

	private async Task StartCore()
	{
		// Held for the whole start, so a gate transition that fires during startup waits until the
		// seed scan has finished.
		using var _ = await _runStateLock.LockAsync().ConfigureAwait(false);

		if (_markResetRequested)
		{
			_logger.LogInformation("Resetting local marks due to sync root recovery");
			// Runs before StartAcceptingEvents, so no journal event is handled against the old
			// marks.
			await _nodeOperations.ResetLocalMarks().ConfigureAwait(false);
			_markResetRequested = false; // one-time
		}

		_orchestrator.StartAcceptingEvents();

		// Session legend — maps opaque FileIds to names in the activity log
		LogSyncRootLegend();

		// Subscribe to the gated run-state once; ApplyRunState owns device IO
		// per state transition.
		if (!_gateSubscribed)
		{
			_gateSubscribed = true;
			_gate.Start()
				.SelectAwait((state, _) => ApplyRunState(state))
				.SubscribeHandled(_ => { }, _exceptionHandler);
		}

		// Published before the watchers start, so the first gated state that says run is treated
		// as a no-op instead of a second activation.
		_engineStatus.OnNext(SyncEngineStatus.Active);

		// Start services and the seed scan.
		_journalWatcher.Start();
		await _scanScheduler.RefreshPermissionsAndScan().ConfigureAwait(false);
		_pinScanner.Start();

		// Periodic scan — `ReconciliationScanScheduler` owns the schedule.
		_scanScheduler.StartPeriodic();
	}

	/// Applies a gated run-state. Idempotent; suspend may re-fire on reason-set
	/// changes within a state (AwaitingConnectivity ↔ Suspended). Device IO
	/// inside serializes against StartCore via _runStateLock.
	private async ValueTask ApplyRunState(EngineRunState state)
	{
		_logger.LogDebug("Run-state: {Mode} — reasons: {Reasons}", state.Mode, state.Reasons);

		using var _ = await _runStateLock.LockAsync().ConfigureAwait(false);

		// Active is the only running status; AwaitingConnectivity and Suspended both count as
		// stopped.
		var wasProcessing = _engineStatus.Value == SyncEngineStatus.Active;
		// A transition is applied only when run/stop actually flips; repeated states do no device
		// IO.
		if (state.ShouldRun == wasProcessing)
		{
			// Reason-set change without a run/stop transition — skip device IO;
			// only republish the projected status when stopped.
			if (!state.ShouldRun)
			{
				_engineStatus.OnNext(ProjectStatus(state));
			}
			return;
		}

		if (state.ShouldRun)
		{
			await ActivateCore().ConfigureAwait(false);
		}
		else
		{
			await SuspendCore(state).ConfigureAwait(false);
		}
	}

	private static SyncEngineStatus ProjectStatus(EngineRunState state)
	{
		if (state.ShouldRun) return SyncEngineStatus.Active;
		return state.Reasons.HasFlag(PauseReason.AwaitingConnectivity)
			? SyncEngineStatus.AwaitingConnectivity
			: SyncEngineStatus.Suspended;
	}

	/// <summary>
	/// Suspend processing — stop watchers and scheduler, drain operations, disconnect.
	/// </summary>
	private async Task SuspendCore(EngineRunState state)
	{
		try
		{
			_logger.LogInformation(
				"Pausing sync engine — {Mode} (reasons: {Reasons})",
				state.Mode,
				state.Reasons);

			// Stop new work generation first
			_journalWatcher.Stop();
			_pinScanner.Stop();
			_scanScheduler.StopPeriodic();

			// Cancel in-flight operations so drain doesn't block on long transfers
			_orchestrator.CancelInFlightOperations();

			// Wait for in-flight operations to drain.
			using var timeoutCts = new CancellationTokenSource(PauseDrainTimeout);
			// The drain is bounded by PauseDrainTimeout; on timeout the disconnect still happens
			// with work possibly in flight.
			try
			{
				await _orchestrator.WaitForIdleAsync(timeoutCts.Token).ConfigureAwait(false);
			}
			catch (OperationCanceledException)
			{
				_logger.LogWarning("Pause timed out waiting for idle; proceeding with disconnect");
			}

			// Disconnect CFAPI and update status
			await _syncRootManager.Disconnect().ConfigureAwait(false);
			await _appStateManager.ChangeSyncState(SyncState.Paused, true).ConfigureAwait(false);

			_logger.LogDebug("Sync engine paused");
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Failed to pause sync engine");
			// A failed pause is reported as Error, yet the finally still publishes a stopped
			// status.
			await _appStateManager.ChangeSyncState(SyncState.Error, true).ConfigureAwait(false);
		}
		finally
		{
			// Always published, so Pause() waiting on a non-Active status is released even when
			// suspend fails.
			_engineStatus.OnNext(ProjectStatus(state));
		}
	}

	/// <summary>
	/// Resume processing — reconnect CFAPI, restart watchers, trigger full scan.
	/// </summary>
	private async Task ActivateCore()
	{
		try
		{
			_logger.LogInformation("Resuming sync engine");

			// Reset operation cancellation so new operations work
			_orchestrator.ResetOperationCancellation();

			// Reconnect CFAPI
			await _syncRootManager.Connect().ConfigureAwait(false);
			await _appStateManager.ChangeSyncState(SyncState.Paused, false).ConfigureAwait(false);

			// Restart watchers
			_journalWatcher.Start();
			_pinScanner.Start();

			// Restart periodic scheduling
			_scanScheduler.StartPeriodic();

			// Signal that engine is now active
			_engineStatus.OnNext(SyncEngineStatus.Active);

			_logger.LogDebug("Sync engine resumed");

			// Trigger immediate scan to catch changes while suspended
			await _scanScheduler.TriggerFullScan().ConfigureAwait(false);
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Failed to resume sync engine");
			await _appStateManager.ChangeSyncState(SyncState.Error, true).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Hold on <see cref="PauseReason.ManualPause"/> and wait until the engine
	/// status leaves Active.
	/// </summary>
	public async Task<bool> Pause()
	{
		// Completes only after the gate calls SuspendCore; if another reason already holds the
		// engine stopped, the first status received is already non-Active.
		_pauseController.Hold(PauseReason.ManualPause);

		// ApplyRunState → SuspendCore owns the actual transition; we only signal intent.
		await _engineStatus.Where(s => s != SyncEngineStatus.Active)
			.FirstAsync().ConfigureAwait(false);
		return true;
	}

	Task IJobManager.Pause() => Pause();

	Task IJobManager.PauseAndWaitForJobsToFinish() => Pause();

	Task IJobManager.Resume() => Resume();

	/// <summary>
	/// Release <see cref="PauseReason.ManualPause"/> + <see cref="PauseReason.QuotaExceeded"/>
	/// from the controller; ActivateCore fires asynchronously when the gated state evaluates to Active.
	/// </summary>
	public Task<bool> Resume()
	{
		// Releases only these two reasons; a connectivity hold keeps the engine stopped.
		_pauseController.Release(PauseReason.ManualPause | PauseReason.QuotaExceeded);
		return Task.FromResult(true);
	}

	/// <summary>
	/// Requests a full workspace scan. Forwarded to the scheduler.
	/// </summary>
	public Task TriggerFullScan()
	{
		return _scanScheduler.TriggerFullScan();
	}

	/// Lifecycle diagnostic — anchors the other FileId-bearing logs at startup.
	private void LogSyncRootLegend()
	{
		try
		{
			// Any failed lookup skips the rest of the legend; startup goes on.
			var syncRootId = _pathProvider.GetSyncRootFileId();
			var myFilesId = _fileOperationWrapper.GetFileId(_specialDirsHandler.MyFilesDir);
			var sharedId = _fileOperationWrapper.GetFileId(_specialDirsHandler.SharedWithMeDir);
			_activityLog.SetKnownFileId("root", syncRootId);
			_activityLog.SetKnownFileId("my-files", myFilesId);
			_activityLog.SetKnownFileId("shared", sharedId);

			var recycleBinId = _pathProvider.GetTrashBinFileId();
			_activityLog.SetKnownFileId("recycle-bin", recycleBinId);
			_activityLog.SetKnownNodeId("my-files", _journalInfo.RootJournalId);
			_activityLog.SetKnownNodeId("shared", _journalInfo.SharedRootJournalId);

			_logger.LogInformation(
				"Session legend: <root>={SyncRootId} <my>={MyFilesId} <shared>={SharedId} <recycle-bin>={RecycleBinId} "
				+ "journal-my={RootJournal} journal-shared={SharedJournal}",
				syncRootId, myFilesId, sharedId, recycleBinId,
				_journalInfo.RootJournalId, _journalInfo.SharedRootJournalId);
		}
		catch (Exception e)
		{
			_logger.LogDebug(e, "Could not log sync root legend");
		}
	}

	/// <summary>
	/// Held across a change made outside the engine (a sync root update); disposing it requests a
	/// full scan, so the changes made meanwhile are picked up.
	/// </summary>
	public IAsyncDisposable RescanAfterExternalChanges(string reason)
	{
		_logger.LogInformation("Rescan after external changes requested: {Reason}", reason);
		return new RescanScope(this);
	}

	public void Shutdown() => Dispose();

	private sealed class RescanScope(SyncEngineManager manager) : IAsyncDisposable
	{
		public async ValueTask DisposeAsync() => await manager.TriggerFullScan().ConfigureAwait(false);
	}

	public void Dispose()
	{
		if (_disposed) return;
		_disposed = true;

		_scanScheduler.StopPeriodic();
		_journalWatcher.Stop();
		_pinScanner.Stop();
	}

	/// <summary>
	/// Check interval between stabilization polls. After idle is reached,
	/// WaitForFinish requires 3 consecutive idle polls. Default 10ms.
	/// </summary>
	public static TimeSpan StabilizationPollInterval { get; set; } = TimeSpan.FromMilliseconds(10);

	private static readonly TimeSpan WaitForFinishImminentRetryThreshold = TimeSpan.FromSeconds(3);

	/// <summary>
	/// Waits for the sync engine to reach a stable idle state: no active
	/// operations, no imminent retries, and an idle journal watcher, observed
	/// for 3 consecutive stabilization polls.
	/// Throws <see cref="TimeoutException"/> when cancelled.
	/// </summary>
	public async Task WaitForFinish(CancellationToken ct)
	{
		// A stopped watcher counts as idle from the start; a running one stays not idle until
		// IsIdle emits.
		bool? lastJournalIdle = _journalWatcher.IsRunning ? null : true;

		try
		{
			var subscription = _journalWatcher.IsIdle.Subscribe(x => lastJournalIdle = x);

			while (!ct.IsCancellationRequested)
			{
				await _orchestrator.WaitForIdleAsync(ct).ConfigureAwait(false);

				// Stabilization check: require 3 consecutive idle polls to avoid
				// false positives from transient idle windows.
				int stableCount = 0;
				while (stableCount < 3 && !ct.IsCancellationRequested)
				{
					await Task.Delay(StabilizationPollInterval, ct).ConfigureAwait(false);

					// Retries due within three seconds count as pending work; ones further out do
					// not block finishing.
					bool instantIdle = _orchestrator.ActiveCount == 0
						&& !_orchestrator.HasImminentRetries(WaitForFinishImminentRetryThreshold)
						&& lastJournalIdle == true;

					if (instantIdle)
					{
						stableCount++;
					}
					else
					{
						stableCount = 0;
						// A single busy poll restarts the count, so three idle polls must come in
						// a row after another wait for idle.
						await _orchestrator.WaitForIdleAsync(ct).ConfigureAwait(false);
					}
				}

				if (stableCount >= 3)
				{
					subscription.Dispose();
					return;
				}
			}

			subscription.Dispose();
		}
		catch (OperationCanceledException)
		{
			// Cancellation shows up as TimeoutException; the subscription is not disposed on this
			// path.
			throw new TimeoutException("WaitForFinish timed out — engine did not reach idle state");
		}
	}
}
