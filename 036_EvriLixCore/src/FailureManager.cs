/*
 * Tracks three failure flags, for initialization, jobs and reconciliation, and sets the Error sync
 * state to their OR. The flags are updated from the reconciliation progress stream, the
 * failed-jobs count and the init-chain finished notification. Each update is followed by a
 * re-evaluation. A filtered view of all jobs disables reconciliations when a failed job carries a
 * failure that should stop them. RetryLastFailed re-enables them and retries a single failed area.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;

namespace EvriLix.Core;

public class FailureManager : IFailureManager,
    INotificationHandler<InitChainFinishedMessage>
{
    private readonly IMediator _mediator;
    private readonly IApplicationStateManager _appStateManager;
    private readonly IReconciliationService _reconciliationService;
    private readonly IReconcileInitiator _reconcileInitiator;
    private readonly IInitChain _initChain;
    private readonly IExceptionHandler<FailureManager> _exceptionHandler;
    private readonly ILogger<FailureManager> _logger;
    /// <summary>
    /// Each flag holds the outcome of the latest event of its kind. It is changed only by those
    /// events, never by a retry.
    /// </summary>
    private bool _initializationFailed;
    private bool _jobsFailed;
    private bool _reconciliationFailed;

    public FailureManager(
        IMediator mediator,
        IApplicationStateManager appStateManager,
        IReconciliationService reconciliationService,
        IReconciliationProgressSource reconciliationProgressSource,
        IJobsReader jobsReader,
        IInitChain initChain,
        IReconcileInitiator reconcileInitiator,
        IExceptionHandler<FailureManager> exceptionHandler,
        ILogger<FailureManager> logger)
    {
        _mediator = mediator;
        _exceptionHandler = exceptionHandler;
        _appStateManager = appStateManager;
        _reconciliationService = reconciliationService;
        _reconcileInitiator = reconcileInitiator;
        _initChain = initChain;
        _logger = logger;

        // Progress entries whose End is still DateTimeOffset.MaxValue are skipped. Every other
        // entry sets the flag from IsSuccessful.
        reconciliationProgressSource.ReconciliationProgressObservable
            .Where(p => p.End != DateTimeOffset.MaxValue)
            .Do(p => { _reconciliationFailed = !p.IsSuccessful; })
            .SelectAwait(async (_, ct) => await EvaluateErrorState(ct)).SubscribeHandled(exceptionHandler);

        // Reduced to whether any job has failed, so the state is re-evaluated only when that
        // answer flips. For example, going from 0 to 2 failures triggers it, but 2 to 3 does not.
        jobsReader.FailedJobs.ObserveCountChanged().Select(count => count > 0)
            .DistinctUntilChanged()
            .Do(anyFailedJob => { _jobsFailed = anyFailedJob; })
            .SelectAwait(async (_, ct) => await EvaluateErrorState(ct)).SubscribeHandled(exceptionHandler);

        var failedJobsView = jobsReader.Jobs.CreateView(info => info);
        // A job matches only when it has failed and its failure is one of the kinds that
        // ShouldStopReconciliations accepts.
        failedJobsView.AttachFilter(info =>
            info.Status == JobStatus.Failed && ShouldStopReconciliations(info.Failure));

        // Fires on every count change that leaves at least one matching job. Reconciliations then
        // stay disabled until RetryLastFailed enables them.
        failedJobsView.ObserveCountChanged().Where(count => count > 0).Do(_ =>
        {
            reconcileInitiator.Disable();
        }).SubscribeHandled(exceptionHandler);
    }

    /// <summary>
    /// Unwraps one level of FileTreeUpdateException, then accepts a tree-update timeout, a
    /// tree-update size limit, quota exceeded, or an HTTP 429 response. Anything else, including
    /// null, returns false.
    /// </summary>
    private bool ShouldStopReconciliations(System.Exception? ex)
    {
        if (ex is FileTreeUpdateException)
        {
            ex = ex.InnerException;
        }

        if (ex is TreeUpdateExceededTimeoutException or TreeUpdateExceededSizeException or QuotaExceededExceptionV3
            || (ex is HttpRequestException { StatusCode: HttpStatusCode.TooManyRequests }))
        {
            return true;
        }

        return false;
    }

    public async Task RetryLastFailed(CancellationToken cancellationToken)
    {
        try
        {
            // Enabled before any retry, even when no flag is set.
            _reconcileInitiator.Enable();

            // Only the first failed area in this order is retried. If initialization and jobs both
            // failed, only initialization runs.
            if (_initializationFailed)
            {
                _logger.LogInformation("Retrying initialization");
                await _initChain.Init(cancellationToken);
            }
            else if (_jobsFailed)
            {
                _logger.LogInformation("Retrying failed jobs");
                await _mediator.Publish(new RetryFailedJobsMessage(), cancellationToken);
            }
            else if (_reconciliationFailed)
            {
                _logger.LogInformation("Retrying reconciliation");
                await _reconciliationService.TriggerScan();
            }
        }
        catch (System.Exception ex)
        {
            // Failures are passed to the exception handler as errors, not thrown to the caller.
            _exceptionHandler.HandleAsError(ex, "Retry of last failure failed");
        }
    }

    /// <summary>
    /// Sets Error on when any of the three flags is set and off otherwise, so clearing one flag
    /// keeps the error while another is still set.
    /// </summary>
    private async ValueTask EvaluateErrorState(CancellationToken ct)
    {
        if (_initializationFailed || _jobsFailed || _reconciliationFailed)
        {
            await _appStateManager.ChangeSyncState(SyncState.Error, true);
        }
        else
        {
            await _appStateManager.ChangeSyncState(SyncState.Error, false);
        }
    }

    public async Task Handle(InitChainFinishedMessage notification, CancellationToken cancellationToken)
    {
        // A failed init sets the flag and a successful one clears it, followed by the same
        // re-evaluation.
        _initializationFailed = !notification.IsSuccessful;
        await EvaluateErrorState(cancellationToken);
    }
}
