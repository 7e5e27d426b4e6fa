/*
 * Combines the failure flags of the initialization and reconciliation operations into the
 * application's error sync state, and offers a manual retry. The operations hold their flags as
 * behavior subjects that are fed elsewhere. This class only reads them, through the combined
 * stream and through IsFailed when retrying.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Core.Services.V4.ObservableOperations;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared;
using R3;

namespace EvriLix.Core.Services.V4;

internal class FailureManagerV4 : IFailureManager
{
    private readonly InitChainObservableOperation _initChainObservableOperation;
    private readonly IInitChain _initChain;
    private readonly IJobClearer _jobClearer;
    private readonly IExceptionHandler<FailureManagerV4> _exceptionHandler;
    private readonly ILogger<FailureManagerV4> _logger;

    public FailureManagerV4(
        InitChainObservableOperation initChainObservableOperation,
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

        // Both sources start with a current value, so CombineLatest emits right at subscription
        // with both false. After that, any single true, for example init false and reconciliation
        // true, passes true.
        Observable.CombineLatest(new ObservableOperation[] { initChainObservableOperation, reconciliationObservableOperation }.Select(o => o.FailureObservable))
            .SelectAwait(async (l, ct) => await applicationStateManager.ChangeSyncState(SyncState.Error, l.Any(r => r)))
            .SubscribeHandled(exceptionHandler);
    }

    public async Task RetryLastFailed(CancellationToken cancellationToken = default)
    {
        try
        {
            _logger.LogInformation(
                "Manual refresh in error state — clearing failed activity (initFailed={InitFailed})",
                _initChainObservableOperation.IsFailed);

            // Finished jobs are cleared on every retry. Initialization reruns only when its flag
            // is set, and errors go to the exception handler.
            _jobClearer.ClearFinished();

            if (_initChainObservableOperation.IsFailed)
            {
                await _initChain.Init(cancellationToken);
            }
        }
        catch (System.Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Manual refresh failed");
        }
    }
}
