/*
 * Runs a reconciliation scan on a timer while the user's key pair is unlocked, and lets callers
 * pause the timer-driven scans. The Where filter and Reconcile share an enabled flag, a skip
 * counter and a failure counter. While disabled, the timer keeps ticking and counting skips, and
 * repeated scan failures turn it off.
 */
using Microsoft.Extensions.Logging;

using EvriLix.Shared;
using EvriLix.Shared.Contracts;

using R3;

namespace EvriLix.JobsModule;

internal sealed class ReconcileInitiator(
    ITimeProvidersSource timeProviderSource,
    IReconciliationService reconciliationService,
    IUserKeyPairManager userKeyPairManager,
    ILogger<ReconcileInitiator> logger,
    IExceptionHandler<ReconcileInitiator> exceptionHandler)
    : IDisposable, IReconcileInitiator
{
    private readonly SerialDisposable _subscription = new();
    private bool _isEnabled = true;
    private int _skippedReconciliations;
    private int _failedCount;

    public void Start()
    {
        // Assigning to the SerialDisposable disposes any timer that an earlier Start call set up.
        _subscription.Disposable = Observable
            .Interval(JobConstants.RECONCILIATION_INTERVAL, timeProviderSource.Default)
            .Where(_ =>
            {
                if (!_isEnabled)
                {
                    _skippedReconciliations++;
                }

                // After 18 disabled ticks, whether caused by Disable or by failures, scans resume
                // on their own. _failedCount is not reset here, so the next failure after that
                // disables scanning again.
                if (_skippedReconciliations >= 18)
                {
                    _isEnabled = true;
                    _skippedReconciliations = 0;
                }

                return _isEnabled;
            })
            .SelectAwait(Reconcile)
            .SubscribeHandled(exceptionHandler);
    }

    public void Disable()
    {
        _isEnabled = false;
        _skippedReconciliations = 0;
    }

    public void Enable()
    {
        _failedCount = 0;
        _skippedReconciliations = 0;
        _isEnabled = true;
    }

    private async ValueTask Reconcile(CancellationToken ct)
    {
        if (!userKeyPairManager.IsKeyPairUnlocked())
        {
            return;
        }
        logger.LogInformation("Reconciliation requested by the timer.");

        try
        {
            await reconciliationService.TriggerScan();
        }
        catch (Exception e)
        {
            _failedCount++;
            if (_failedCount > 3)
            {
                _isEnabled = false;
            }

            exceptionHandler.HandleAsError(e, "Reconciliation triggered by timer failed");
        }
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }
}
