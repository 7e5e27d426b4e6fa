/*
 * Runs one reconciliation pass at a time between the mounted file system and the stored lockers
 * and file tree, turning the differences into file operation requests. TriggerScan loads the
 * lockers and the tree and passes the mounted locker and item paths to the forbidden-move
 * reconciler. It then asks the locker and file reconcilers for requests, publishes them on the
 * result stream and creates missing placeholders. Progress is published as a period whose start,
 * end and success flag change during the pass. A one-slot semaphore and the Reconciling sync state
 * bracket each pass, and a pass that overlaps a running one is dropped, not queued.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.FileTreeModule;

internal class ReconciliationService : IReconciliationService, IReconciliationResultSource, IReconciliationProgressSource
{
    /// <summary>
    /// Single permit guarding TriggerScan; it is taken with a zero timeout, so a second caller
    /// returns at once instead of waiting.
    /// </summary>
    private readonly SemaphoreSlim _reconciliationSemaphore = new(1, 1);

    private readonly IFileTreeReconciler _fileTreeReconciler;
    private readonly ILockerReconciler _lockerReconciler;
    private readonly IJobManager _jobManager;
    private readonly IFileTreeVersionManager _fileTreeVersionManager;
    private readonly IApplicationStateManager _appStateManager;
    private readonly ILogger<ReconciliationService> _logger;
    private readonly IForbiddenMoveActionsReconciler _forbiddenMoveActionsReconciler;
    private readonly IReconcilerPlaceholderCreator _placeholderCreator;
    private readonly ILockersRepository _lockersRepository;
    private readonly IFileTreeManager _fileTreeManager;
    private readonly IMountInfoRetriever _mountInfoRetriever;
    private readonly Subject<FileOperationRequest[]> _resultSubject = new();

    /// <summary>
    /// Before any pass the period has Start and End at MaxValue and is not successful; as a
    /// BehaviorSubject it hands the latest period to each new subscriber straight away.
    /// </summary>
    private readonly BehaviorSubject<ReconciliationPeriod> _periodSubject = new(new ReconciliationPeriod
    {
        Start = DateTimeOffset.MaxValue,
        End = DateTimeOffset.MaxValue,
        IsSuccessful = false
    });

    public ReconciliationService(
        ILockersRepository lockersRepository,
        IFileTreeReconciler fileTreeReconciler,
        ILockerReconciler lockerReconciler,
        IJobManager jobManager,
        IFileTreeVersionManager fileTreeVersionManager,
        IApplicationStateManager appStateManager,
        ILogger<ReconciliationService> logger,
        IReconcilerPlaceholderCreator placeholderCreator,
        IFileTreeManager fileTreeManager,
        IMountInfoRetriever mountInfoRetriever,
        IForbiddenMoveActionsReconciler forbiddenMoveActionsReconciler)
    {
        _lockersRepository = lockersRepository;
        _fileTreeManager = fileTreeManager;
        _mountInfoRetriever = mountInfoRetriever;
        _placeholderCreator = placeholderCreator;
        _logger = logger;
        _appStateManager = appStateManager;
        _jobManager = jobManager;
        _fileTreeVersionManager = fileTreeVersionManager;
        _lockerReconciler = lockerReconciler;
        _fileTreeReconciler = fileTreeReconciler;
        _forbiddenMoveActionsReconciler = forbiddenMoveActionsReconciler;
    }

    public Observable<FileOperationRequest[]> ReconciliationResultObservable => _resultSubject.AsObservable();

    public Observable<ReconciliationPeriod> ReconciliationProgressObservable => _periodSubject.AsObservable();

    public async Task TriggerScan()
    {
        // With a zero timeout WaitAsync returns false at once if a pass holds the permit. This
        // return comes before the try, so the finally does not run and the running pass keeps its
        // permit and sync state.
        if (!await _reconciliationSemaphore.WaitAsync(0))
        {
            _logger.LogInformation("Another reconciliation is in progress, aborting.");
            return;
        }

        var treeLoading = TimeSpan.Zero;
        var forbiddenActions = TimeSpan.Zero;
        var lockerReconciliation = TimeSpan.Zero;
        var fileReconciliation = TimeSpan.Zero;
        var placeholderCreation = TimeSpan.Zero;
        try
        {
            // This return is inside the try, so the finally still clears the Reconciling state,
            // releases the permit and logs every duration as zero.
            if (ShouldCancelReconciliation())
            {
                return;
            }
            else
            {
                _logger.LogInformation("Reconciliation is in progress.");

                await _appStateManager.ChangeSyncState(SyncState.Reconciling, true);

                // The period is reset for the new pass, and End goes back to MaxValue so it stays
                // unset until the pass finishes or fails.
                var period = _periodSubject.Value;
                period.Start = DateTimeOffset.UtcNow;
                period.End = DateTimeOffset.MaxValue;
                period.IsSuccessful = false;
                _periodSubject.OnNext(period);

                var stopwatch = Stopwatch.StartNew();
                stopwatch.Start();

                var lockers = await _lockersRepository.GetLockers(true);

                await _fileTreeManager.LoadTree();

                // Tree loading time covers both the locker fetch and LoadTree.
                treeLoading = stopwatch.Elapsed;
                stopwatch.Restart();

                // File system current status
                var mountInfo = _mountInfoRetriever.GetMountInfo();

                // Forbidden actions reconciliation
                _forbiddenMoveActionsReconciler.Reconcile(mountInfo.LockerPaths.Concat(mountInfo.ItemPaths).ToArray());
                forbiddenActions = stopwatch.Elapsed;

                stopwatch.Restart();

                // Locker reconciliation
                mountInfo = _mountInfoRetriever.GetMountInfo();

                // Mount info is read again after the forbidden-move step so the locker reconciler
                // sees the file system as that step left it.
                var lockerRequests = await _lockerReconciler.GetRequests(mountInfo.LockerPaths.Select(i => i.Path).ToArray());
                lockerReconciliation = stopwatch.Elapsed;

                stopwatch.Restart();

                // File reconciliation
                var (fileRequests, hasChanges) = await _fileTreeReconciler.GetRequests(mountInfo.FileIds);
                fileReconciliation = stopwatch.Elapsed;

                // Locker requests come first, then file requests, and an empty batch is not
                // published.
                var allRequests = lockerRequests.Concat(fileRequests).ToArray();
                if (allRequests.Length > 0)
                {
                    _resultSubject.OnNext(allRequests);
                }

                // Creating placeholders
                await Task.Run(() =>
                {
                    stopwatch.Restart();
                    // Mount info is read a third time, on a thread-pool thread and after the
                    // requests were published, and placeholders are created from the combined
                    // requests and these file ids.
                    mountInfo = _mountInfoRetriever.GetMountInfo();
                    _placeholderCreator.CreateMissingPlaceholders(allRequests, mountInfo.FileIds);
                    placeholderCreation = stopwatch.Elapsed;
                    stopwatch.Reset();
                });

                // Only file requests decide whether the last synced tree versions are saved. For
                // example, 2 locker requests and 0 file requests still save them.
                if (fileRequests.Length == 0)
                {
                    await _fileTreeVersionManager.SaveLastSyncedFileTreeVersions();
                }

                period = _periodSubject.Value;
                period.End = DateTimeOffset.UtcNow;
                // Success follows the file reconciler's hasChanges flag, not the request count, so
                // a pass that published requests is still marked successful when hasChanges is
                // false.
                period.IsSuccessful = !hasChanges;
                _periodSubject.OnNext(period);
            }
        }
        catch (Exception)
        {
            // On failure the period is closed with the current time and marked unsuccessful, and
            // then the exception is rethrown to the caller.
            var period = _periodSubject.Value;
            period.End = DateTimeOffset.UtcNow;
            period.IsSuccessful = false;
            _periodSubject.OnNext(period);

            throw;
        }
        finally
        {
            // Runs on every path once the permit is held, including the cancel return and
            // exceptions, so the Reconciling state is cleared and the next TriggerScan can start.
            await _appStateManager.ChangeSyncState(SyncState.Reconciling, false);

            _reconciliationSemaphore.Release();

            _logger.LogInformation("Reconciliation has ended. Tree loading: {Tree}, Forbidden actions: {Forbidden}, Locker reconciliation: {Locker}, File reconciliation: {File}, Placeholder creation: {Placeholder}",
                treeLoading, forbiddenActions, lockerReconciliation, fileReconciliation, placeholderCreation);
        }
    }

    /// <summary>
    /// Returns true when JobsCount is above zero or the app is paused. Jobs are checked first, so
    /// when both hold only the jobs message is logged.
    /// </summary>
    private bool ShouldCancelReconciliation()
    {
        if (_jobManager.JobsCount > 0)
        {
            _logger.LogInformation("There are jobs running, reconciliation won't start.");
            return true;
        }

        if (_appStateManager.CurrentState == AppState.Paused)
        {
            _logger.LogInformation("The app is paused, reconciliation won't start.");
            return true;
        }

        return false;
    }
}
