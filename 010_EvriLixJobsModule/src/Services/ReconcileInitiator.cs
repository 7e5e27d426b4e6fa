/*
 * Runs reconciliation scans on a timer with a simple back-off. Start ticks at
 * RECONCILIATION_INTERVAL on the default time provider. A filter decides per tick whether to run,
 * and Reconcile triggers a scan only while the user key pair is unlocked. Failures, Disable and
 * Enable change the enabled flag and the skip counter that the filter reads.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared;
using R3;
using JobConstants = EvriLix.JobsModule.Constants.JobConstants;

namespace EvriLix.JobsModule.Services;

internal sealed class ReconcileInitiator(
    ITimeProvidersSource timeProviderSource,
    IReconciliationService reconciliationService,
    IUserKeyPairManager userKeyPairManager,
    ILogger<ReconcileInitiator> logger,
    IExceptionHandler<ReconcileInitiator> exceptionHandler) : IDisposable, IReconcileInitiator
{
    private readonly IExceptionHandler<ReconcileInitiator> _exceptionHandler = exceptionHandler;

    private readonly ILogger<ReconcileInitiator> _logger = logger;
    private readonly IReconciliationService _reconciliationService = reconciliationService;
    private readonly IUserKeyPairManager _userKeyPairManager = userKeyPairManager;
    /// <summary>
    /// Counts failed scans since the last Enable; a successful scan does not reset it.
    /// </summary>
    private int _failedCount;
    private bool _isEnabled = true;
    private int _skippedReconciliations;
    private readonly ITimeProvidersSource _timeProviderSource = timeProviderSource;
    private readonly SerialDisposable _subscription = new();

    public void Start()
    {
        // Assigning to the SerialDisposable disposes any earlier subscription, so calling Start
        // again leaves one timer running.
        _subscription.Disposable = Observable.Interval(JobConstants.RECONCILIATION_INTERVAL, _timeProviderSource.Default)
            .Where(_ =>
            {
                if (!_isEnabled)
                {
                    _skippedReconciliations++;
                }

                // While disabled, each tick adds one skip. With 17 skipped ticks nothing runs, and
                // the 18th tick re-enables and runs. This also ends a manual Disable, and
                // _failedCount stays set, so after more than three failures the next failure
                // disables again.
                if (_skippedReconciliations >= 18)
                {
                    _isEnabled = true;
                    _skippedReconciliations = 0;
                }

                return _isEnabled;
            })
            .SelectAwait(Reconcile)
            .SubscribeHandled(_exceptionHandler);
    }

    /// <summary>
    /// Resets the skip counter so the back-off starts from zero.
    /// </summary>
    public void Disable()
    {
        _isEnabled = false;
        _skippedReconciliations = 0;
    }

    /// <summary>
    /// Unlike the automatic re-enable, this also clears the failure count.
    /// </summary>
    public void Enable()
    {
        _failedCount = 0;
        _skippedReconciliations = 0;
        _isEnabled = true;
    }

    private async ValueTask Reconcile(CancellationToken ct)
    {
        // With a locked key pair, the tick does nothing and counts as neither success nor failure.
        if (!_userKeyPairManager.IsKeyPairUnlocked())
        {
            return;
        }

        _logger.LogInformation("Reconciliation requested by the timer.");

        try
        {
            await _reconciliationService.TriggerScan();
        }
        catch (Exception e)
        {
            _failedCount++;
            // The fourth accumulated failure disables the timer-driven scans.
            if (_failedCount > 3)
            {
                _isEnabled = false;
            }

            _exceptionHandler.HandleAsError(e, "Reconciliation triggered by timer failed");
        }
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }
}
