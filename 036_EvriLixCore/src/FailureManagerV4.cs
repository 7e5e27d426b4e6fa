/*
 * Turns the failure flags of the init and reconciliation operations into the application's failed
 * sync state, and handles manual retries. Both operations hold a current flag, so the combined
 * stream emits once on subscription and again on every change, and each emission is awaited one at
 * a time. For example, a failed init with healthy reconciliation gives true. RetryLastFailed reads
 * the init flag to decide whether to re-run the init chain.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Core;

/// <summary>
/// Combines the failure state of initialization and reconciliation into the application's
/// sync state, and on a manual refresh clears finished jobs and re-runs a failed init chain.
/// </summary>
internal class FailureManagerV4 : IFailureManager
{
    /// <summary>
    /// Kept after construction because RetryLastFailed reads its current IsFailed, while the
    /// reconciliation operation is only needed for the subscription.
    /// </summary>
    private readonly InitChainObservableOperation _initChainObservableOperation;
    private readonly IInitChain _initChain;
    private readonly IJobClearer _jobClearer;
    private readonly IExceptionHandler<FailureManagerV4> _exceptionHandler;
    private readonly ILogger<FailureManagerV4> _logger;

    public FailureManagerV4(InitChainObservableOperation initChainObservableOperation,
        ReconciliationObservableOperation reconciliationObservableOperation,
        IInitChain initChain,
        IJobClearer jobClearer,
        IExceptionHandler<FailureManagerV4> exceptionHandler,
        IApplicationStateManager applicationStateManager,
        ILogger<FailureManagerV4> logger)
    {
        _initChainObservableOperation = initChainObservableOperation;
        _initChain = initChain;
        _jobClearer = jobClearer;
        _exceptionHandler = exceptionHandler;
        _logger = logger;

        // The sync state reports a failure while any of the operations has failed.
        Observable.CombineLatest(new ObservableOperation[] { initChainObservableOperation, reconciliationObservableOperation }
                .Select(o => o.FailureObservable))
            .SelectAwait(async (failures, ct) =>
                    await applicationStateManager.ChangeSyncState(SyncState.Failed, failures.Any(failed => failed)),
                AwaitOperation.Sequential, false, false, -1)
            .SubscribeHandled(exceptionHandler);
    }

    public async Task RetryLastFailed(CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation(
                "Manual refresh in error state — clearing failed activity (initFailed={InitFailed})",
                _initChainObservableOperation.IsFailed);

            // Runs before any re-init and regardless of the init state, so finished jobs are
            // cleared even when only reconciliation failed.
            _jobClearer.ClearFinished();

            if (_initChainObservableOperation.IsFailed)
                await _initChain.Init(cancellationToken);
        }
        catch (System.Exception e)
        {
            // Errors from clearing or re-init are reported here rather than rethrown, so the
            // caller's task completes normally.
            _exceptionHandler.HandleAsError(e, "Manual refresh failed", true);
        }
    }
}
