/*
 * Turns cloud filter callbacks, remote journal change notifications and local journal watcher
 * batches into operation inputs, all routed through RequestSpecificOperation. That method filters
 * each input for pause, spinning, retry nudging and deduplication before queueing a request on the
 * dispatcher, or on the thread pool when the dispatcher refuses it. The dispatcher calls back into
 * ProcessOperationRequest, which runs the operation under a token linked to the lifetime and pause
 * sources, then releases deduplication keys, requests reruns and routes RetryLater outcomes to the
 * retry queue. A pending counter guarded by _idleLock drives both the idle task behind
 * WaitForIdleAsync and the SyncInProgress application state. Init must run first, and remote and
 * journal change notifications are ignored until StartAcceptingEvents or
 * ResetOperationCancellation sets _isRunning.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Encryption;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.Logging;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Contracts.Sharing;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.Shared.Contracts.V4;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;
using Autofac;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Models;
using EvriLix.SyncEngine.Core.Dispatch;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.RunState;
using EvriLix.SyncEngine.Operations.Local;
using EvriLix.SyncEngine.Operations.Local.Callbacks;
using ObservableCollections;
using R3;
using DeleteCallbackInput = EvriLix.SyncEngine.Operations.Local.Callbacks.DeleteCallbackInput;
using ICallbacksSource = EvriLix.Shared.Contracts.ICallbacksSource;
using IActivityLog = EvriLix.Shared.Contracts.IActivityLog;
using IApplicationStateManager = EvriLix.Shared.Contracts.IApplicationStateManager;
using IDebugDelayService = EvriLix.Shared.Contracts.IDebugDelayService;
using IDehydrationGuard = EvriLix.Shared.Contracts.IDehydrationGuard;
using IFileJournalWatcher = EvriLix.Shared.Contracts.IFileJournalWatcher;
using IRalveRiaChangesSource = EvriLix.Shared.Contracts.IRalveRiaChangesSource;
using IRalveRiaJournalInfo = EvriLix.Shared.Contracts.IRalveRiaJournalInfo;
using ISyncBarrier = EvriLix.Shared.Contracts.SyncEngine.ISyncBarrier;
using SyncBarrierPoint = EvriLix.Shared.Contracts.SyncEngine.SyncBarrierPoint;
using DebugDelayPoint = EvriLix.Shared.Contracts.DebugDelayPoint;
using ISyncRootPathProvider = EvriLix.Shared.Contracts.ISyncRootPathProvider;

namespace EvriLix.SyncEngine.Core
{
    /// <summary>
    /// Acts as the IOperationRequestor handed to the journal classifier and the retry queue, so
    /// work they produce re-enters through RequestSpecificOperation with the same filters and
    /// pending accounting.
    /// </summary>
    internal class SyncEngineOrchestrator : ISyncEngineOrchestrator, IOperationRequestor
    {
        private readonly ICallbacksSource _callbacksSource;
        private readonly IFileJournalWatcher _journalWatcher;
        private readonly ISyncRootPathProvider _pathProvider;
        private readonly IOperationFactory _operationFactory;
        private readonly IRalveRiaChangesSource _ralveRiaChanges;
        private readonly OperationDeduplicator _deduplicator;
        private readonly RetryQueue _retryQueue;
        private readonly OperationSpinDetector _spinDetector;
        private readonly IDehydrationGuard _dehydrationGuard;
        private readonly ICloudFilterApiV4 _cfApi;
        private readonly IApplicationStateManager _appStateManager;
        private readonly IExceptionHandler<SyncEngineOrchestrator> _exceptionHandler;
        private readonly IPathHashConverter _pathHashConverter;
        private readonly IActivityLog _activityLog;
        private readonly ILogger<SyncEngineOrchestrator> _logger;
        private readonly ISyncBarrier _syncBarrier;
        private readonly IDebugDelayService _debugDelayService;
        private readonly JournalEventClassifier _journalClassifier;
        private readonly IRalveRiaJournalInfo _journalInfo;
        private readonly IOperationDispatcher _dispatcher;
        private readonly IOperationDebugSink _debugSink;

        /// <summary>
        /// Guards _pendingOperations and the swap of _idleTcs so that a waiter never picks up a
        /// signal that has already been replaced.
        /// </summary>
        private readonly Lock _idleLock;
        /// <summary>
        /// Pushed true on the 0→1 pending transition and false on 1→0; it starts false, so
        /// subscribing in Init reports SyncInProgress as off once.
        /// </summary>
        private readonly BehaviorSubject<bool> _hasActiveOperations;
        /// <summary>
        /// Only published here; whatever pauses the engine in response subscribes from outside.
        /// </summary>
        private readonly Subject<PauseReason> _pauseRequested;
        /// <summary>
        /// Raised once per queued request and once per journal batch; lowered when a request
        /// finishes, when it is discarded by CancelInFlightOperations, or when the batch handler
        /// returns.
        /// </summary>
        private int _pendingOperations;
        /// <summary>
        /// Completed whenever the count is zero; a fresh, incomplete instance replaces it on
        /// leaving idle, so tasks handed out earlier stay completed.
        /// </summary>
        private TaskCompletionSource _idleTcs;

        private readonly CancellationTokenSource _orchestratorCts = new();
        /// <summary>
        /// Cancelled by CancelInFlightOperations and replaced by ResetOperationCancellation; while
        /// it is cancelled, RequestSpecificOperation drops every input that does not need a
        /// callback acknowledgement.
        /// </summary>
        private CancellationTokenSource _pauseCts;
        /// <summary>
        /// Volatile because it is written by pause and resume calls and read on whatever threads
        /// the change observables fire on.
        /// </summary>
        private volatile bool _isRunning;

        public SyncEngineOrchestrator(
            ICallbacksSource callbacksSource,
            IFileJournalWatcher journalWatcher,
            ISyncRootPathProvider pathProvider,
            IOperationFactory operationFactory,
            IRalveRiaChangesSource ralveRiaChanges,
            IDehydrationGuard dehydrationGuard,
            ICloudFilterApiV4 cfApi,
            IApplicationStateManager appStateManager,
            ISyncBarrier syncBarrier,
            IDebugDelayService debugDelayService,
            IOperationDispatcher dispatcher,
            OperationDeduplicator deduplicator,
            RetryQueue retryQueue,
            OperationSpinDetector spinDetector,
            JournalEventClassifier journalClassifier,
            IRalveRiaJournalInfo journalInfo,
            IExceptionHandler<SyncEngineOrchestrator> exceptionHandler,
            IPathHashConverter pathHashConverter,
            IActivityLog activityLog,
            IOperationDebugSink debugSink,
            ILogger<SyncEngineOrchestrator> logger)
        {
            _debugSink = debugSink;
            _callbacksSource = callbacksSource;
            _journalWatcher = journalWatcher;
            _pathProvider = pathProvider;
            _operationFactory = operationFactory;
            _ralveRiaChanges = ralveRiaChanges;
            _deduplicator = deduplicator;
            _retryQueue = retryQueue;
            _spinDetector = spinDetector;
            _dehydrationGuard = dehydrationGuard;
            _cfApi = cfApi;
            _appStateManager = appStateManager;
            _exceptionHandler = exceptionHandler;
            _pathHashConverter = pathHashConverter;
            _activityLog = activityLog;
            _logger = logger;
            _syncBarrier = syncBarrier;
            _debugDelayService = debugDelayService;
            _journalClassifier = journalClassifier;
            _journalInfo = journalInfo;
            _dispatcher = dispatcher;

            _idleLock = new Lock();
            _hasActiveOperations = new BehaviorSubject<bool>(false);
            _pauseRequested = new Subject<PauseReason>();
            // Starts completed so WaitForIdleAsync returns at once before any work has been
            // requested.
            _idleTcs = CreateCompletedIdleTcs();
            _pauseCts = new CancellationTokenSource();
        }

        private static TaskCompletionSource CreateCompletedIdleTcs()
        {
            // Asynchronous continuations keep idle awaiters from resuming inline inside _idleLock
            // when DecrementPending completes this source.
            var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            tcs.SetResult();
            return tcs;
        }

        /// <summary>
        /// Read without the lock, so it is only a snapshot of the counter.
        /// </summary>
        public int ActiveCount => _pendingOperations;

        /// <summary>
        /// Passes through to the retry queue, which decides what counts as imminent for the given
        /// threshold.
        /// </summary>
        public bool HasImminentRetries(TimeSpan threshold) => _retryQueue.HasImminentRetries(threshold);

        public Observable<PauseReason> PauseRequested => _pauseRequested;

        public void Init()
        {
            // The dispatcher is given ProcessOperationRequest as its handler before any
            // subscription below can produce requests.
            _dispatcher.Start(ProcessOperationRequest);

            _callbacksSource.DeleteSource.Subscribe(HandleDeleteCallback);
            _callbacksSource.DeleteCompletionSource.Subscribe(HandleDeleteCompletionCallback);
            _callbacksSource.RenameSource.Subscribe(HandleRenameCallback);
            _callbacksSource.RenameCompletionSource.Subscribe(HandleRenameCompletionCallback);
            _callbacksSource.FetchDataSource.Subscribe(HandleFetchDataCallback);
            _callbacksSource.ValidateDataSource.Subscribe(HandleValidateDataCallback);
            _callbacksSource.CancelFetchDataSubject.Subscribe(HandleCancelFetchDataCallback);
            // Dehydration is answered inside the async handler rather than through an operation,
            // and failures of the pipeline go to the exception handler.
            _callbacksSource.DehydrateSubject
                .SelectAwait(HandleDehydrateSubject)
                .SubscribeHandled(_exceptionHandler);

            // Updates for the shared root journal are filtered out; every other changed journal
            // becomes a journal change notification, which RequestSpecificOperation keeps to one
            // pending request per journal.
            _ralveRiaChanges.UpdatedItemObservable
                .Where(_ => _isRunning)
                .Where(notification => notification.ChangedJournal != _journalInfo.SharedRootJournalId)
                .Subscribe(notification => RequestSpecificOperation(new JournalChangeNotificationInput { JournalId = notification.ChangedJournal }));
            
            // Access changes are not filtered by journal, so a change on the shared root journal
            // still triggers a notification here.
            _ralveRiaChanges.AccessChangedObservable
                .Where(_ => _isRunning)
                .Subscribe(notification => RequestSpecificOperation(new JournalChangeNotificationInput { JournalId = notification.ChangedJournal }));

            _journalWatcher.Changes
                .Where(_ => _isRunning)
                .Subscribe(batch =>
                    {
                        // Publish so WaitForIdleAsync consumers block until the journal
                        // batch has been fully processed — otherwise callers may observe
                        // idle between the watcher fire and the drain finishing.
                        IncrementPending();
                        try
                        {
                            // The classifier requests operations through this instance while the
                            // batch's own count is still held. For example, two requests raise the
                            // count 1→2→3, and the finally lowers it to 2, so it never touches
                            // zero between the batch and its work.
                            _journalClassifier.ProcessJournalBatch(batch, this);
                        }
                        finally
                        {
                            DecrementPending();
                        }
                    }
                );

            // DistinctUntilChanged collapses repeated values, so the application state changes
            // only when the engine truly switches between idle and busy.
            _hasActiveOperations
                .DistinctUntilChanged()
                .SelectAwait(async (inProgress, ct) =>
                {
                    await _appStateManager.ChangeSyncState(SyncState.SyncInProgress, inProgress).ConfigureAwait(false);
                })
                .SubscribeHandled(_exceptionHandler);
        }

        /// <summary>
        /// Taking the lock returns whichever idle source is current; the token cancels only this
        /// wait, not the engine's work.
        /// </summary>
        public Task WaitForIdleAsync(CancellationToken ct)
        {
            lock (_idleLock)
                return _idleTcs.Task.WaitAsync(ct);
        }

        /// <summary>
        /// Asks the dehydration guard whether the node may be dehydrated. A rejection answers the
        /// callback with an error and then reverts the placeholder, an approval answers with no
        /// error, and any exception along the way becomes the callback's error response.
        /// </summary>
        private async ValueTask HandleDehydrateSubject(CallbackData data, CancellationToken ct)
        {
            _activityLog.LogCallback(ActivityCallbackType.Dehydrate, data.FileId, data.ProcessInfo?.ImagePath);

            try
            {
                var allowed = await _dehydrationGuard.CanDehydrate(data.Identity.NodeId, data.Identity.JournalId).ConfigureAwait(false);
                if (!allowed)
                {
                    _logger.LogWarning("Dehydration guard rejected dehydration for `{File}`, FileId={FileId}", _pathHashConverter.GetHashedPath(data.Path), data.FileId);
                    data.RespondToCallback(new InvalidOperationException("Dehydration guard rejected"));
                    // The handle asks for no access and shares read, write and delete; backup
                    // semantics let the same open work for directories as well as files.
                    using var handle = _pathProvider.OpenHandle(data.FileId, DesiredAccess.None,
                        FileShare.Read | FileShare.Write | FileShare.Delete, backupSemantics: true);
                    _cfApi.RevertPlaceholder(handle);
                }
                else
                {
                    // The cast selects the exception overload, where null means the callback is
                    // acknowledged as successful.
                    data.RespondToCallback((Exception?)null);
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Dehydration check failed for `{File}`, rejecting, FileId={FileId}", _pathHashConverter.GetHashedPath(data.Path), data.FileId);
                data.RespondToCallback(ex);
            }
        }

        /// <summary>
        /// Runs one dispatched request and applies its outcome. The finally lowers the pending
        /// count even when the operation throws, which keeps idle detection from stalling; a throw
        /// also skips the unregister and retry steps below.
        /// </summary>
        private async Task ProcessOperationRequest(QueuedOperationRequest request)
        {
            _debugSink.RecordStarted(request, request.Operation);
            try
            {
                var result = await ProcessOperationWithResult(request).ConfigureAwait(false);
                // Test hooks placed between the operation finishing and its deduplication key
                // being released, so timing around that window can be controlled.
                await _syncBarrier.CheckAsync(SyncBarrierPoint.BeforeDeduplicatorUnregister).ConfigureAwait(false);
                await _debugDelayService.DelayAsync(DebugDelayPoint.AfterOperationCompleted).ConfigureAwait(false);

                if (request.FileId is { } fileId)
                {
                    // Unregister uses the same shared type as registration and also receives the
                    // outcome; a true return triggers one reconcile-from-local for the same
                    // FileId.
                    var removed = _deduplicator.Unregister(fileId, GetDeduplicationType(request.Operation), result.Outcome);
                    if (removed)
                    {
                        _logger.LogTrace("[DEDUP] Re-reconciliation triggered for `{FileId}`", fileId);
                        RequestSpecificOperation(new ReconcileFromLocalInput { FileId = fileId, Reason = "Dedup re-reconciliation" });
                    }
                }

                // Releases the node key that RequestSpecificOperation registered for remote
                // reconciles; the parent id is cleared so the rerun stands on its own.
                if (request.Operation.OperationInput is ReconcileFromRemoteInput remoteInput &&
                    _deduplicator.UnregisterNode(new RemoteNodeKey(remoteInput.Node.Reference.JournalId, remoteInput.Node.NodeId)))
                {
                    // A request deferred to this operation while it ran gets one rerun.
                    RequestSpecificOperation(remoteInput with { ParentOperationId = null, Reason = "Node holder re-reconciliation" });
                }

                // Releases the per-journal key; a true return means a notification arrived
                // meanwhile, so the journal is processed once more.
                if (request.Operation.OperationInput is JournalChangeNotificationInput journalInput &&
                    _deduplicator.UnregisterJournal(journalInput.JournalId))
                {
                    _logger.LogTrace("[JOURNAL-DEDUP] Rerun triggered for `{JournalId}`", journalInput.JournalId);
                    RequestSpecificOperation(new JournalChangeNotificationInput { JournalId = journalInput.JournalId });
                }

                // Only a RetryLater outcome with a FileId is queued. When the queue refuses (over
                // its limit) the item is just logged, and every other outcome for a FileId clears
                // that file's retry tracking.
                if (result.Outcome == OperationOutcome.RetryLater && request.FileId is { } fileIdToRetry)
                {
                    _logger.LogTrace("[RETRY] Queuing retry for `{FileId}`: {Reason}", fileIdToRetry, result.Reason);
                    var queued = _retryQueue.Enqueue(fileIdToRetry, this, result.RetryAfter);
                    if (!queued)
                    {
                        _logger.LogWarning("[RETRY] Limit exceeded for `{FileId}`: {Reason}", fileIdToRetry, result.Reason);
                    }
                }
                else if (request.FileId is { } resolvedFileId)
                {
                    _retryQueue.MarkResolved(resolvedFileId);
                }
            }
            finally
            {
                DecrementPending();
            }
        }

        private async Task<OperationResult> ProcessOperationWithResult(QueuedOperationRequest request)
        {
            // Either engine-wide cancellation or a pause stops the operation. _pauseCts is read at
            // start, so operations started after a reset use the new source, and the linked source
            // is disposed once the operation ends.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(_orchestratorCts.Token, _pauseCts.Token);
            return await request.Operation.Start(linked.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Order matters here. Clearing _isRunning stops change intake, pausing the dispatcher
        /// keeps queued items from starting, and cancelling the pause token stops running ones.
        /// Discarded requests were counted but will never reach ProcessOperationRequest, so the
        /// count is lowered once per discard. For example, 3 running and 5 queued give 8 pending,
        /// and after clearing it is 3, reaching idle as the running three finish.
        /// </summary>
        public void CancelInFlightOperations()
        {
            _logger.LogInformation("Cancelling in-flight operations for pause");
            _isRunning = false;

            _dispatcher.Pause();

            // Signal running operations to stop
            _pauseCts.Cancel();

            var discarded = _dispatcher.ClearQueues();

            _retryQueue.Clear();
            _deduplicator.Clear();
            _spinDetector.Clear();

            for (var i = 0; i < discarded; i++)
                DecrementPending();

            _debugSink.ClearWaiting();

            _logger.LogInformation(
                "Cleared {Discarded} queued operations, retry queue, and deduplicator",
                discarded);
        }

        /// <summary>
        /// Only sets the flag; it neither resumes the dispatcher nor replaces a cancelled pause
        /// source.
        /// </summary>
        public void StartAcceptingEvents()
        {
            _isRunning = true;
            _logger.LogInformation("Orchestrator now accepting change notifications");
        }

        /// <summary>
        /// The fresh pause source is in place before intake and the dispatcher resume, so new
        /// requests are not dropped by the cancelled-token check in RequestSpecificOperation.
        /// </summary>
        public void ResetOperationCancellation()
        {
            _pauseCts.Dispose();
            _pauseCts = new CancellationTokenSource();
            _isRunning = true;
            _dispatcher.Resume();
        }

        /// <summary>
        /// Only logs and publishes the reason to subscribers; nothing is cancelled here.
        /// </summary>
        public void RequestPause(PauseReason reason)
        {
            _logger.LogWarning("Pause requested by operation: {Reason}", reason);
            _pauseRequested.OnNext(reason);
        }

        /// <summary>
        /// Swaps the idle signal from completed back to pending once activity starts.
        /// </summary>
        private void IncrementPending()
        {
            lock (_idleLock)
            {
                // The 0→1 transition opens a new idle source, so WaitForIdleAsync callers from now
                // on wait for this burst of work.
                if (++_pendingOperations == 1)
                {
                    _logger.LogInformation("[IDLE] Engine left idle");
                    _idleTcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                    _hasActiveOperations.OnNext(true);
                }
            }
        }

        private void DecrementPending()
        {
            lock (_idleLock)
            {
                // The 1→0 transition completes the current source; TrySetResult does not throw on
                // a source that is already completed.
                if (--_pendingOperations == 0)
                {
                    _logger.LogInformation("[IDLE] Engine reached idle");
                    _idleTcs.TrySetResult();
                    _hasActiveOperations.OnNext(false);
                }
            }
        }

        /// <summary>
        /// <see cref="ReconcileBaseOperation{TInput}"/> subclasses share one identity
        /// under their common generic base instead of being keyed per-subclass — see
        /// <see cref="OperationDeduplicator"/>.
        /// </summary>
        private static Type GetDeduplicationType(StartableOperation operation) =>
            operation is ReconcileFromLocalOperation or ReconcileFromRemoteOperation
                ? typeof(ReconcileBaseOperation<>)
                : operation.GetType();

        /// <summary>
        /// Delegates to the deduplicator, which decides whether another reconcile for this FileId
        /// would be redundant.
        /// </summary>
        public bool TrySuppressRedundantReconcile(FileId fileId) =>
            _deduplicator.TrySuppressRedundantReconcile(fileId);

        /// <summary>
        /// A true return means the request was deferred to the operation already holding the node;
        /// ProcessOperationRequest reruns it once when that holder finishes.
        /// </summary>
        public bool TryDeferToNodeHolder(RemoteNodeKey nodeKey) =>
            _deduplicator.TryDeferToNodeHolder(nodeKey);

        /// <summary>
        /// Filters run in a fixed order: pause drop, spin guard, retry nudge, journal dedup,
        /// per-FileId dedup, then node dedup. Only inputs that pass every filter are counted as
        /// pending and queued.
        /// </summary>
        public void RequestSpecificOperation<TInput>(TInput input, Guid? parentOperationId = null)
            where TInput : OperationInput
        {
            // An existing ParentOperationId is kept when no parent is supplied.
            if (parentOperationId is not null)
                input.ParentOperationId = parentOperationId;

            _logger.LogTrace("[DISPATCH] Requesting {Type} {Input}", typeof(TInput).Name, input);

            // New work submitted while a pause is in flight is dropped.
            // Callback acks must still run so callbacks are not left unanswered.
            if (_pauseCts.IsCancellationRequested && input is not IAckRequiredInput)
            {
                _logger.LogTrace("[DISPATCH] Dropping {Type} — pause in flight", typeof(TInput).Name);
                return;
            }

            // Spin guard: if this FileId keeps looping through dispatch, drop the new op
            // and route it to the retry queue instead. When the retry queue is also at
            // its limit, report a hard error so the failure is visible.
            if (input.FileId is { } spinCheckId
                && input is not CallbackHydrateInput
                && input is not IAckRequiredInput
                && _spinDetector.Track(spinCheckId))
            {
                // The FileId is queued without a delay hint; only when the queue also refuses is
                // the spin reported as an error.
                if (!_retryQueue.Enqueue(spinCheckId, this))
                {
                    _exceptionHandler.HandleAsError(new OperationSpinException(
                            $"`{spinCheckId}` tripped spin detector AND exceeded RetryQueue max — " +
                            "abandoning further retries for this FileId."));
                }
                // A spin-guarded input is never counted as pending, so it does not hold the engine
                // out of idle.
                return;
            }

            // If the same FileId is currently waiting in the retry queue, nudge it.
            if (input.FileId is { } nudgeId)
                _retryQueue.TryNudge(nudgeId);

            // Registered before the operation is built; a journal already pending is skipped, and
            // ProcessOperationRequest requests one rerun when it unregisters.
            if (input is JournalChangeNotificationInput journalInput && !_deduplicator.TryRegisterJournal(journalInput.JournalId))
                return; // Already pending — skip

            // The operation is built before the FileId check because the deduplication key depends
            // on its concrete type; if the check fails, the operation is discarded without
            // starting.
            var operation = _operationFactory.CreateOperation(input);

            // CallbackHydrateInput (FETCH_DATA) always bypasses deduplication.
            if (input is not CallbackHydrateInput && input.FileId is { } fileId)
            {
                // Both reconcile directions share one key, so a local and a remote reconcile for
                // the same FileId cannot both be pending.
                if (!_deduplicator.TryRegister(fileId, GetDeduplicationType(operation)))
                {
                    // For callbacks, answer the unacked callback so it doesn't stall Windows
                    if (input is IAckRequiredInput callbackInput)
                    {
                        _logger.LogTrace(
                            "[DEDUP] Rejecting deduped {Type} callback for `{FileId}`",
                            typeof(TInput).Name,
                            fileId);

                        // A duplicate delete is answered with an error, while other duplicate
                        // callbacks are acknowledged as succeeded.
                        Exception? rejectionReason = input is DeleteCallbackInput
                            ? new InvalidOperationException("Operation already in progress")
                            : null;

                        callbackInput.CallbackDataToAck.RespondToCallback(rejectionReason);
                    }

                    return; // Already pending
                }
            }

            // Node registration happens after the FileId registration, so a remote reconcile must
            // pass both checks to be queued.
            if (input is ReconcileFromRemoteInput remoteInput &&
                !_deduplicator.TryRegisterNode(new RemoteNodeKey(remoteInput.Node.Reference.JournalId, remoteInput.Node.NodeId)))
                return; // Already pending — skip

            var request = new QueuedOperationRequest
            {
                FileId = input.FileId,
                Operation = operation
            };

            // Counted before enqueueing, so the handler's decrement can never run ahead of this
            // increment.
            IncrementPending();

            _debugSink.RecordRequested(request);

            // Try to enqueue to dispatcher.
            // If dispatcher rejects, fall back to the thread pool.
            var enqueued = _dispatcher.TryEnqueue(input, request);

            if (!enqueued)
            {
                // The fallback runs the request outside the dispatcher and is not awaited; its
                // finally still lowers the pending count.
                Task.Run(() => ProcessOperationRequest(request));
            }
        }

        /// <summary>
        /// Undelete notifications are acknowledged at once and start no operation; every other
        /// delete becomes a DeleteCallbackInput, which must be answered.
        /// </summary>
        private void HandleDeleteCallback(CallbackData<DeleteCallbackParameters> data)
        {
            _activityLog.LogCallback(ActivityCallbackType.Delete, data.FileId, data.ProcessInfo?.ImagePath, (int)data.Parameters.Flags);

            if (data.Parameters.Flags.HasFlag(DeleteCallbackParameters.DeleteFlags.Undelete))
            {
                data.RespondToCallback();
                _logger.LogDebug("CB_ACK IS_UNDELETE for `{FileId}`", data.FileId);
                return;
            }

            RequestSpecificOperation(new DeleteCallbackInput
            {
                FileId = data.FileId,
                CallbackData = data
            });
        }

        private void HandleDeleteCompletionCallback(CallbackData data)
        {
            _activityLog.LogCallback(ActivityCallbackType.DeleteCompletion, data.FileId, data.ProcessInfo?.ImagePath);

            RequestSpecificOperation(new DeleteCompletedCallbackInput
            {
                FileId = data.FileId,
                CallbackData = data
            });
        }

        private void HandleRenameCallback(CallbackData<RenameCallbackParameters> data)
        {
            // Both paths are logged before the operation is requested, so the log keeps the order
            // callbacks arrived in.
            _activityLog.LogRename(data.FileId, data.Path.ToString(), data.Parameters.TargetPath.ToString(), data.Parameters.Flags, data.ProcessInfo?.ImagePath);

            RequestSpecificOperation(new RenameCallbackInput
            {
                CallbackData = data,
                FileId = data.FileId
            });
        }

        /// <summary>
        /// Logged with the source from the parameters and the destination as the callback path, the
        /// reverse of the rename callback.
        /// </summary>
        private void HandleRenameCompletionCallback(CallbackData<RenameCompletionCallbackParameters> data)
        {
            _activityLog.LogRenameCompletion(data.FileId, data.Parameters.SourcePath.ToString(), data.Path.ToString(), data.ProcessInfo?.ImagePath);

            RequestSpecificOperation(new RenameCompletedCallbackInput()
            {
                CallbackData = data,
                FileId = data.FileId
            });
        }

        /// <summary>
        /// Fetch requests become CallbackHydrateInput, which skips both the spin guard and
        /// per-FileId deduplication.
        /// </summary>
        private void HandleFetchDataCallback(CallbackData<FetchDataCallbackParameters> data)
        {
            _activityLog.LogCallback(ActivityCallbackType.FetchData, data.FileId, data.ProcessInfo?.ImagePath);

            RequestSpecificOperation(new CallbackHydrateInput
            {
                FileId = data.FileId,
                CallbackData = data
            });
        }

        private void HandleValidateDataCallback(CallbackData<ValidateDataCallbackParameters> data)
        {
            _activityLog.LogCallback(ActivityCallbackType.ValidateData, data.FileId, data.ProcessInfo?.ImagePath);

            RequestSpecificOperation(new ValidateDataInput
            {
                FileId = data.FileId,
                CallbackData = data
            });
        }

        /// <summary>
        /// Only recorded and logged; no operation is requested or cancelled here.
        /// </summary>
        private void HandleCancelFetchDataCallback(CallbackData data)
        {
            _activityLog.LogCallback(ActivityCallbackType.CancelFetchData, data.FileId, data.ProcessInfo?.ImagePath);
            _logger.LogInformation("Fetch cancelled by requesting process for `{Path}`, FileId={FileId}", _pathHashConverter.GetHashedPath(data.Path), data.FileId);
        }
    }
}
