using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.SyncEngine;

/// <summary>
/// The OS signals, decided once. Power comes straight from
/// <see cref="IPowerStateMonitor"/>; connectivity from
/// <see cref="IBackendReachabilityMonitor"/>.
/// </summary>
internal sealed class SyncEngineGate : ISyncEngineGate {
  private readonly IPowerStateMonitor _power;
  private readonly IBackendReachabilityMonitor _reachability;
  private readonly IPauseController _holds;

  public SyncEngineGate(
    IPowerStateMonitor power,
    IBackendReachabilityMonitor reachability,
    IPauseController holds) {
    _power = power;
    _reachability = reachability;
    _holds = holds;
  }

  public Observable<EngineRunState> Start() {
    // Started here, not at construction, so it does not start as a side
    // effect of DI resolution.
    Observable<bool> reachable = _reachability.Start();

    // `Prepend(true)`: power events only report changes, so the engine assumes
    // the machine is awake until one says otherwise.
    Observable<bool> awake = _power.Events
      .Select(e => e != PowerEvent.Suspend)
      .Prepend(true);

    // CombineLatest emits nothing until all three sources have produced a value, so the run state
    // only appears once reachability and holds have each reported at least once.
    return awake
      .CombineLatest(reachable, _holds.Holds, (isAwake, isReachable, held) => Project(isAwake, isReachable, held))
      .DistinctUntilChanged();
  }

  /// <summary>
  /// Pause reasons are flags, so a user hold, sleep and lost connectivity can all stand at once; no
  /// flags set means the engine may run.
  /// </summary>
  private static EngineRunState Project(bool awake, bool reachable, PauseReason holds) {
    PauseReason reason = holds;
    if (!awake) reason |= PauseReason.Suspended;
    if (!reachable) reason |= PauseReason.AwaitingConnectivity;
    return new EngineRunState(reason);
  }
}
