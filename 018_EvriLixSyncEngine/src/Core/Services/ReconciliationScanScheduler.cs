using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Operations;
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using IFileJournalWatcher = EvriLix.Shared.Contracts.IFileJournalWatcher;
using IFileOperationWrapper = EvriLix.Shared.Contracts.IFileOperationWrapper;
using IJournalPermissionCache = EvriLix.Shared.Contracts.IJournalPermissionCache;
using IRalveRiaJournalInfo = EvriLix.Shared.Contracts.IRalveRiaJournalInfo;
using IRalveRiaJournalNodeOperations = EvriLix.Shared.Contracts.IRalveRiaJournalNodeOperations;
using ISpecialDirsHandler = EvriLix.Shared.Contracts.ISpecialDirsHandler;

namespace EvriLix.SyncEngine.Core.Services;

/// <summary>
/// Triggers periodic directory scans to reconcile local state with the server.
/// V4 adaptation: schedules a full ReconciliationScan instead of targeted directory scans.
/// </summary>
internal sealed class ReconciliationScanScheduler
	: IReconciliationScanScheduler, IDisposable
{
	/// <summary>
	/// Number of consecutive busy ticks a periodic scan may be deferred before it is forced.
	/// </summary>
	internal const int MaxScanSkips = 4;

	/// <summary>
	/// Default periodic scan interval: 15 minutes.
	/// </summary>
	private static readonly TimeSpan PeriodicScanInterval = TimeSpan.FromMinutes(15);

	/// <summary>
	/// Hard ceiling on how long a single ReconciliationScan may run; the next periodic scan
	/// retries after a timeout.
	/// </summary>
	private static readonly TimeSpan FullScanTimeout = TimeSpan.FromSeconds(30);

	/// <summary>
	/// Specialized folders handler collaborator.
	/// </summary>
	private readonly ISpecialDirsHandler _specialDirsHandler;

	/// <summary>
	/// File operation wrapper collaborator.
	/// </summary>
	private readonly IFileOperationWrapper _fileOperationWrapper;

	/// <summary>
	/// Core journal info collaborator.
	/// </summary>
	private readonly IRalveRiaJournalInfo _journalInfo;

	/// <summary>
	/// Collaborator.
	/// </summary>
	private readonly IRalveRiaJournalNodeOperations _nodeOperations;

	/// <summary>
	/// Sync engine orchestrator collaborator.
	/// </summary>
	private readonly ISyncEngineOrchestrator _orchestrator;

	/// <summary>
	/// Journal permission cache collaborator.
	/// </summary>
	private readonly IJournalPermissionCache _permissionCache;

	/// <summary>
	/// File journal watcher collaborator.
	/// </summary>
	private readonly IFileJournalWatcher _journalWatcher;

	/// <summary>
	/// Exception handler collaborator.
	/// </summary>
	private readonly IExceptionHandler<IReconciliationScanScheduler> _exceptionHandler;

	/// <summary>
	/// Logger collaborator.
	/// </summary>
	private readonly ILogger<ReconciliationScanScheduler> _logger;

	/// <summary>
	/// Periodic full reconciliation scan timer.
	/// </summary>
	private readonly Timer _periodicScanTimer;

	/// <summary>
	/// Counts consecutive periodic-scan ticks that skipped because the engine was not idle.
	/// </summary>
	private int _consecutiveScanSkips;

	/// <summary>
	/// Whether this instance has been disposed.
	/// </summary>
	private bool _disposed;

	/// <summary>
	/// Last journal idle state, cached from the subscription. Volatile: the subscription
	/// fires on watcher threads, reads happen on timer threads.
	/// </summary>
	private volatile bool _lastJournalIdle = true;

	/// <summary>
	/// Initializes a new instance of the <see cref="ReconciliationScanScheduler"/> class.
	/// </summary>
	/// <param name="specialDirsHandler">Specialized folders handler service.</param>
	/// <param name="fileOperationWrapper">File operation wrapper service.</param>
	/// <param name="journalInfo">Core journal info service.</param>
	/// <param name="nodeOperations">Node operations service.</param>
	/// <param name="orchestrator">Orchestrator service.</param>
	/// <param name="permissionCache">Journal permission cache service.</param>
	/// <param name="journalWatcher">File journal watcher service.</param>
	/// <param name="exceptionHandler">Exception handler service.</param>
	/// <param name="logger">Logger service.</param>
	public ReconciliationScanScheduler(
		ISpecialDirsHandler specialDirsHandler,
		IFileOperationWrapper fileOperationWrapper,
		IRalveRiaJournalInfo journalInfo,
		IRalveRiaJournalNodeOperations nodeOperations,
		ISyncEngineOrchestrator orchestrator,
		IJournalPermissionCache permissionCache,
		IFileJournalWatcher journalWatcher,
		IExceptionHandler<IReconciliationScanScheduler> exceptionHandler,
		ILogger<ReconciliationScanScheduler> logger)
	{
		_specialDirsHandler = specialDirsHandler;
		_fileOperationWrapper = fileOperationWrapper;
		_journalInfo = journalInfo;
		_nodeOperations = nodeOperations;
		_orchestrator = orchestrator;
		_permissionCache = permissionCache;
		_journalWatcher = journalWatcher;
		_exceptionHandler = exceptionHandler;
		_logger = logger;

		// The subscription is never disposed; it lives as long as the watcher's IsIdle stream.
		_journalWatcher.IsIdle.Subscribe(isIdle => _lastJournalIdle = isIdle);
		// Created stopped; StartPeriodic sets both due time and period.
		_periodicScanTimer = new Timer(OnPeriodicScan, null, Timeout.Infinite, Timeout.Infinite);
	}

	/// <inheritdoc />
	public void StartPeriodic()
	{
		// The first tick comes a full interval after start, not immediately.
		_periodicScanTimer.Change(dueTime: PeriodicScanInterval, period: PeriodicScanInterval);
	}

	/// <inheritdoc />
	public void StopPeriodic()
	{
		_periodicScanTimer.Change(Timeout.Infinite, Timeout.Infinite);
	}

	/// <inheritdoc />
	public async Task RefreshPermissionsAndScan()
	{
		// Permissions are refreshed first so the scan sees current access rights.
		await _permissionCache.InvalidateAndRefresh().ConfigureAwait(false);
		await TriggerFullScan().ConfigureAwait(false);
	}

	/// <inheritdoc />
	public async Task TriggerFullScan()
	{
		// The 30-second budget covers the refresh and node lookup; the enqueued scan itself runs
		// outside it.
		using var cts = new CancellationTokenSource(FullScanTimeout);
		try
		{
			await TriggerFullScanCore(cts.Token).ConfigureAwait(false);
		}
		catch (OperationCanceledException)
		{
			// A timed-out or failed scan is only logged; nothing here schedules a retry, so the
			// next periodic tick is the only retry.
			_logger.LogWarning(
				"Full scan timed out after {Timeout}s — will retry on next periodic scan",
				FullScanTimeout.TotalSeconds);
		}
		catch (Exception ex)
		{
			// Best-effort: retry on the next periodic tick.
			_logger.LogWarning(ex, "Full scan failed — will retry on next periodic scan");
		}
	}

	/// <summary>
	/// Refreshes journal state and enqueues the full reconciliation scan. Runs under the
	/// <see cref="FullScanTimeout"/> budget set by <see cref="TriggerFullScan"/>.
	/// </summary>
	private async Task TriggerFullScanCore(CancellationToken ct)
	{
		// Local state is refreshed before the root lookup so the scan starts from current journal
		// data.
		await _nodeOperations.ForceRefreshLocalState(ct).ConfigureAwait(false);

		var myFilesId = _fileOperationWrapper.GetFileId(_specialDirsHandler.MyFilesDir);
		var rootNodeId = _journalInfo.RootJournalId;

		// Look up node by root node ID
		var rootNode = await _nodeOperations.FindNodeRaw(rootNodeId, rootNodeId).WaitAsync(ct).ConfigureAwait(false);

		// With no root node the tick enqueues nothing and completes without error.
		if (rootNode is not null)
		{
			_orchestrator.RequestSpecificOperation(
				new DirectoryScanInput
				{
					FileId = myFilesId,
					ParentOperationId = null,
					DirectoryNode = rootNode,
				});
		}
	}

	/// <summary>
	/// Timer callback for periodic full reconciliation scans.
	/// </summary>
	/// <param name="state">Timer state (unused).</param>
	private async void OnPeriodicScan(object? state)
	{
		try
		{
			await RunPeriodicScanTick().ConfigureAwait(false);
		}
		catch (Exception ex)
		{
			// A throw here would otherwise reach the async-void callback and terminate the process.
			_exceptionHandler.HandleAsError(ex, "Error leaked through to the periodic scan timer");
		}
	}

	/// <summary>
	/// One periodic-scan tick: defer while the engine is busy, but force the scan after
	/// <see cref="MaxScanSkips"/> consecutive busy ticks.
	/// </summary>
	internal async Task RunPeriodicScanTick()
	{
		// With MaxScanSkips of 4, four busy ticks are skipped and the fifth forces the scan, so at
		// most 75 minutes pass between scans at the 15-minute interval.
		if (!IsEngineIdle())
		{
			if (_consecutiveScanSkips < MaxScanSkips)
			{
				_consecutiveScanSkips++;
				_logger.LogInformation(
					"Periodic scan skipped — engine busy (skip {Skips}/{Max})",
					_consecutiveScanSkips,
					MaxScanSkips);
				return;
			}

			_logger.LogInformation(
				"Periodic scan forced after {Skips} consecutive busy ticks",
				_consecutiveScanSkips);
		}

		// Reset on every scan, forced or idle, so the skip budget counts only consecutive busy
		// ticks.
		_consecutiveScanSkips = 0;
		await RefreshPermissionsAndScan().ConfigureAwait(false);
	}

	/// <summary>
	/// True when a periodic scan will not contend with in-flight work.
	/// </summary>
	private bool IsEngineIdle()
	{
		// Idle = zero sync-handlers in flight AND (no watcher to consult OR watcher idle).
		return _orchestrator.ActiveCount == 0 && (!_journalWatcher.IsRunning || _lastJournalIdle);
	}

	/// <inheritdoc/>
	public void Dispose()
	{
		if (_disposed)
		{
			return;
		}

		_disposed = true;
		// Stopping before disposing keeps an already queued callback from being rescheduled.
		_periodicScanTimer.Change(Timeout.Infinite, Timeout.Infinite);
		_periodicScanTimer.Dispose();
	}
}
