/*
 * Turns MQTT item-update notifications into reconciliation scans. Bursts of updates are debounced
 * and handled on the default time provider, and each surviving event awaits TriggerScan. Disposing
 * the invoker ends the subscription.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.FileTreeModule;
internal class ReconciliationInvoker : IDisposable
{
    /// <summary>
    /// A scan starts only after a full second passes with no new update. For example, updates at
    /// 0s, 0.5s and 0.9s cause one scan at about 1.9s.
    /// </summary>
    private readonly TimeSpan _mqttMessageThrottleDuration = TimeSpan.FromSeconds(1);

    private readonly ILogger<ReconciliationInvoker>     _logger;
    private readonly IReconciliationService             _reconciliationService;
    private readonly IExceptionHandler<ReconciliationInvoker> _exceptionHandler;
    private readonly IDisposable                             _disposable;

    public ReconciliationInvoker(ITimeProvidersSource timeProviderSource, ILogger<ReconciliationInvoker> logger, IMqttItemUpdateSource mqttItemUpdateSource,
                                 IReconciliationService reconciliationService, IExceptionHandler<ReconciliationInvoker> exceptionHandler)
    {
        _logger                = logger;
        _reconciliationService = reconciliationService;
        _exceptionHandler      = exceptionHandler;

        _disposable = mqttItemUpdateSource.UpdatedItemObservable
            .Debounce(_mqttMessageThrottleDuration, timeProviderSource.Default)
            .ObserveOn(timeProviderSource.Default)
            .SelectAwait((_, ct) => TriggerScanFromMqtt(ct))
            .SubscribeHandled(_exceptionHandler);
    }

    private async ValueTask TriggerScanFromMqtt(CancellationToken ct)
    {
        try
        {
            _logger.LogInformation($"Reconciliation requested by MQTT message.");
            // Scan failures are caught here and passed to the exception handler as errors, so they
            // are not thrown into the observable pipeline.
            await _reconciliationService.TriggerScan();
        }
        catch (Exception ex)
        {
            _exceptionHandler.HandleAsError(ex, "Reconciliation failed during MQTT update", true);
        }
    }

    /// <summary>
    /// After disposal, MQTT updates no longer trigger scans.
    /// </summary>
    public void Dispose() => _disposable.Dispose();
}
