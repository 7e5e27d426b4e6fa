/*
 * Sets, reads and clears a delay duration for each DebugDelayPoint, waits it out synchronously or
 * asynchronously, and publishes DebugDelayEvent notifications.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IDebugDelayService
{
    Task DelayAsync(DebugDelayPoint point, CancellationToken ct = default);
    void Delay(DebugDelayPoint point, CancellationToken ct = default);
    TimeSpan GetDelay(DebugDelayPoint point);
    void SetDelay(DebugDelayPoint point, TimeSpan duration);
    void ClearAll();
    Observable<DebugDelayEvent> DelayEvents { get; }
}
