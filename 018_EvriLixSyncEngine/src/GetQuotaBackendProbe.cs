using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.SyncEngine;

// The probe IS the authenticated GetQuota call, not a health endpoint: success means the
// backend answered a real request, and any failure counts as unreachable.
internal sealed class GetQuotaBackendProbe : IBackendProbe
{
    // Bounds ONE probe, not the whole wait. The back-off schedule in the monitor decides
    // when the next one runs; this only decides how long to believe in the current one.
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(10);

    private readonly IRalveRiaSessionManager _sessionManager;
    private readonly ILogger<GetQuotaBackendProbe> _logger;

    public GetQuotaBackendProbe(IRalveRiaSessionManager sessionManager, ILogger<GetQuotaBackendProbe> logger)
    {
        _sessionManager = sessionManager;
        _logger = logger;
    }

    public async ValueTask<bool> TryReachAsync(CancellationToken ct)
    {
        // Linked, so the caller's token still cancels the probe, while the timeout bounds
        // only this one.
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // With ten seconds per probe and at most thirty seconds between probes, a hung request
        // cannot stall the schedule for more than ten seconds.
        cts.CancelAfter(ProbeTimeout);
        try
        {
            await _sessionManager.GetQuota(cts.Token).ConfigureAwait(false);
            // Any completed GetQuota counts as reached; its result is not examined.
            return true;
        }
        catch (Exception ex)
        {
            // Cancellation by the caller also lands here and reads as unreachable; under Switch a
            // cancelled probe's result is dropped anyway.
            _logger.LogDebug(ex, "ralveria reachability probe did not succeed");
            return false;
        }
    }
}
