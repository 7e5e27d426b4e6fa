/*
 * Tracks three failure flags (initialization, failed jobs and finished reconciliation runs) and
 * pushes their combined state to the application state manager whenever one of them changes.
 * Reconciliation progress and the failed-jobs count update their flags from subscriptions made in
 * the constructor, while initialization results arrive through the MediatR notification handler. A
 * separate filtered view of all jobs disables the reconcile initiator when a failure of a
 * reconciliation-breaking kind appears. RetryLastFailed re-enables the initiator and reruns only
 * the highest-priority failed stage.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using ObservableCollections;
using R3;

namespace EvriLix.Core.Services;

public class FailureManager :
    IFailureManager,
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
    /// Separate subscriptions and the notification handler each write one of these flags, and
    /// EvaluateErrorState reads all three together. Each flag keeps its last value until its own
    /// source reports again.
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

        // Progress items whose End is DateTimeOffset.MaxValue are skipped, so only items with a
        // real end time set the reconciliation flag. The flag is written before EvaluateErrorState
        // reads it.
        reconciliationProgressSource
            .ReconciliationProgressObservable
            .Where(p => p.End != DateTimeOffset.MaxValue)
            .Do(p => _reconciliationFailed = !p.IsSuccessful)
            .SelectAwait(EvaluateErrorState)
            .SubscribeHandled(exceptionHandler);

        // DistinctUntilChanged limits re-evaluation to a switch between no failed jobs and some
        // failed jobs, so a count going from 2 to 3 produces nothing.
        jobsReader.FailedJobs
            .ObserveCountChanged()
            .Select(count => count > 0)
            .DistinctUntilChanged()
            .Do(anyFailedJob => _jobsFailed = anyFailedJob)
            .SelectAwait(EvaluateErrorState)
            .SubscribeHandled(exceptionHandler);

        var derivedFailedList = jobsReader.Jobs.CreateView(info => info);

        derivedFailedList.AttachFilter(info =>
            info.Status is JobStatus.Failed
            && ShouldStopReconciliations(info.Failure));

        // Disable is called on every count change while the count is above zero, so going from 1
        // to 2 matching jobs calls it again. Within this class, Enable is called only in
        // RetryLastFailed.
        derivedFailedList.ObserveCountChanged()
            .Where(count => count > 0)
            .Do(_ => reconcileInitiator.Disable())
            .SubscribeHandled(exceptionHandler);
    }

    private bool ShouldStopReconciliations(Exception? ex)
    {
        // Only one level of wrapping is removed. If the wrapper has no inner exception, ex becomes
        // null and the method returns false. Of the HTTP errors, only status 429 counts.
        if (ex is FileTreeUpdateException)
        {
            // in some cases these errors are coming wrapped in FileTreeUpdateException, need to unwrap it
            ex = ex.InnerException;
        }

        // Reconciliation may break after these errors
        return ex is TreeUpdateExceededTimeoutException
            or TreeUpdateExceededSizeException
            or QuotaExceededExceptionV3
            or HttpRequestException
            {
                StatusCode: HttpStatusCode.TooManyRequests
            };
    }

    public async Task RetryLastFailed(CancellationToken cancellationToken)
    {
        try
        {
            // Enable runs first, even when no flag is set. The branches are exclusive and checked
            // in priority order: with both jobs and reconciliation failed, only the failed jobs
            // are retried.
            _reconcileInitiator.Enable();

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
        catch (Exception e)
        {
            // A failure during the retry is reported through the exception handler and is not
            // rethrown to the caller.
            _exceptionHandler.HandleAsError(e, "Retry of last failure failed");
        }
    }

    private async ValueTask EvaluateErrorState(CancellationToken ct)
    {
        // Any single flag being set passes isOffline true, and all three clear passes false. For
        // example, init ok, jobs failed and reconciliation ok gives true.
        if (_initializationFailed || _jobsFailed || _reconciliationFailed)
        {
            await _appStateManager.ChangeSyncState(SyncState.Error, isOffline: true);
        }
        else
        {
            await _appStateManager.ChangeSyncState(SyncState.Error, isOffline: false);
        }
    }

    public async Task Handle(InitChainFinishedMessage notification, CancellationToken cancellationToken)
    {
        _initializationFailed = !notification.IsSuccessful;

        // We need to explicitly call it here, because initialization may finish AFTER reconcilation, resulting in deadlock during Error State evaluation
        await EvaluateErrorState(cancellationToken);
    }
}
