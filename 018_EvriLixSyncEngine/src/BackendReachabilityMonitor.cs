using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using R3;

namespace EvriLix.SyncEngine;

// Decides whether ralveria is reachable. Three inputs feed the decision:
//   - power:        the OS reports suspend/resume (push, no polling)
//   - connectivity: the OS reports interface changes (push, no polling)
//   - HTTP:         only an actual request proves the route, which is why it is the input
//                   that needs probing at all
// So the HTTP probe runs only on an edge of the other two — re-verification, never discovery.
internal sealed class BackendReachabilityMonitor : IBackendReachabilityMonitor
{
    // The first probe after an edge waits this long before asking. This is not polling:
    // there is no idle clock, and the wait dies with the edge that started it. It
    // lets the burst of transitions around a wake settle before the first probe.
    private static readonly TimeSpan InitialProbeDelay = TimeSpan.FromSeconds(5);

    // Cap at thirty seconds rather than giving up. Backing off harder would bound the
    // request volume but also bound how long we report Paused after the network returns.
    private static readonly TimeSpan MaxProbeInterval = TimeSpan.FromSeconds(30);

    private readonly IConnectivityManager _connectivity;
    private readonly IPowerStateMonitor _power;
    private readonly IBackendProbe _probe;
    private readonly System.TimeProvider _timeProvider;
    private readonly ILogger<BackendReachabilityMonitor> _logger;

    public BackendReachabilityMonitor(
        IConnectivityManager connectivity,
        IPowerStateMonitor power,
        IBackendProbe probe,
        ITimeProvidersSource timeProvidersSource,
        ILogger<BackendReachabilityMonitor> logger
    )
    {
        _connectivity = connectivity;
        _power = power;
        _probe = probe;
        _timeProvider = timeProvidersSource.Default;
        _logger = logger;
    }

    /// <summary>
    /// Prepend(true) makes power count as awake before the first OS event, so CombineLatest can
    /// emit on the first connectivity value alone. DistinctUntilChanged hides the false emitted
    /// when one edge replaces another whose probes had not yet succeeded.
    /// </summary>
    public Observable<bool> Start() =>
        // Switch drops the probes of a superseded edge, so only the latest edge is probed.
        Observable.CombineLatest(
            _power.Events.Select(e => e != PowerEvent.Suspending).Prepend(true),
            _connectivity.ConnectionState,
            static (awake, online) => awake && online
        )
        .Select((online, index) =>
        {
            // Offline or suspending cancels any running probe through Switch and reports false at
            // once.
            if (!online)
                return Observable.Return(false);

            // The first combined value is the startup state. It is trusted without a probe,
            // so the first operations after startup are not held back.
            if (index == 0)
                return Observable.Return(true);

            // Any later arrival reports unreachable at once, then probes with back-off
            // until one probe succeeds.
            return Observable.Return(false).Concat(ProbeUntilReached());
        })
        .Switch()
        .DistinctUntilChanged()
        .Do(reachable =>
        {
            if (reachable)
                _logger.LogInformation("ralveria reachable");
            else
                _logger.LogDebug("Backend unreachable — connectivity or power dropped, or re-verifying after an edge");
        });

    // Runs the probes one after another and completes with the first one that succeeds.
    private Observable<bool> ProbeUntilReached() =>
        Observable.Concat(BackOff()).Where(reached => reached).Take(1);

    // An endless schedule of probes, each after a delay that doubles up to the cap.
    private IEnumerable<Observable<bool>> BackOff()
    {
        var delay = InitialProbeDelay;
        while (true)
        {
            // Each probe waits on the injected time provider, so tests can advance the back-off
            // without real delays.
            yield return Observable.Timer(delay, _timeProvider).SelectAwait(
                async (_, ct) => await _probe.TryReachAsync(ct).ConfigureAwait(false),
                AwaitOperation.Sequential
            );

            // Doubles from five seconds: 5, 10, 20, then 30 on every later probe, since 40 exceeds
            // the cap.
            delay = delay * 2 < MaxProbeInterval ? delay * 2 : MaxProbeInterval;
        }
    }
}
