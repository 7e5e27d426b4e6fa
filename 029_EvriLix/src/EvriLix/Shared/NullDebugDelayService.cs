using EvriLix.Shared.Contracts;
using R3;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared;

internal sealed class NullDebugDelayService : IDebugDelayService
{
    public Task DelayAsync(DebugDelayPoint point, CancellationToken ct = default) => Task.CompletedTask;
    public void Delay(DebugDelayPoint point, CancellationToken ct = default) { }
    public TimeSpan GetDelay(DebugDelayPoint point) => TimeSpan.Zero;
    public void SetDelay(DebugDelayPoint point, TimeSpan duration) { }
    public void ClearAll() { }
    public Observable<DebugDelayEvent> DelayEvents => Observable.Empty<DebugDelayEvent>();
}
