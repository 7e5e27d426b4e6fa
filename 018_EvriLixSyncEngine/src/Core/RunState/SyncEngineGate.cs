/*
 * Derives the engine's run state from three streams: power, backend reachability and held pause
 * reasons. Each combination becomes a PauseReason set, and repeated equal states are dropped.
 */
using EvriLix.SyncEngine.Contracts;
using R3;

namespace EvriLix.SyncEngine.Core.RunState;

/// <summary>
/// The desired-run-state aggregate. Power, reachability and the held-pause set are
/// CombineLatest-ed; the power stream is seeded with an awake baseline.
/// </summary>
internal sealed class SyncEngineGate : ISyncEngineGate
{
    private readonly IPowerStateMonitor _power;
    private readonly IBackendReachabilityMonitor _reachability;
    private readonly IPauseController _holds;

    public SyncEngineGate(
        IPowerStateMonitor power,
        IBackendReachabilityMonitor reachability,
        IPauseController holds)
    {
        _power = power;
        _reachability = reachability;
        _holds = holds;
    }

    public Observable<EngineRunState> Start()
    {
        var reachable = _reachability.Start();

        // Prepend(true) assumes the machine is awake at start; otherwise CombineLatest would emit
        // nothing until the first power event.
        var awake = _power.Events
            .Select(static e => e != PowerEvent.Suspending)
            .Prepend(true);

        return Observable.CombineLatest(awake, reachable, _holds.Holds, Project).DistinctUntilChanged();
    }

    private static EngineRunState Project(bool awake, bool reachable, PauseReason holds)
    {
        // E.g. awake=false, reachable=true, holds=ManualPause gives ManualPause|Suspended; all
        // three favourable with no holds gives None.
        var paused = holds;
        if (!awake) paused |= PauseReason.Suspended;
        if (!reachable) paused |= PauseReason.AwaitingConnectivity;

        return new EngineRunState(paused);
    }
}
