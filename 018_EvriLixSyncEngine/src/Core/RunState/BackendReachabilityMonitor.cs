using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Core;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared;
using EvriLix.SyncEngine.Contracts;
using R3;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.SyncEngine.Core.RunState;

/// <summary>
/// Core's <see cref="IBackendReachabilityMonitor"/>: online AND awake, with a probe
/// confirming reachability after every later positive edge.
/// </summary>
internal sealed class BackendReachabilityMonitor : IBackendReachabilityMonitor
{
	/// <summary>
	/// First re-verification probe runs this long after a positive guess, doubling up to
	/// <see cref="MaxProbeInterval"/>.
	/// </summary>
	private static readonly TimeSpan InitialProbeDelay = TimeSpan.FromSeconds(5);

	/// <summary>
	/// Re-verification cap: never wait longer than this between probes.
	/// </summary>
	private static readonly TimeSpan MaxProbeInterval = TimeSpan.FromSeconds(30);

	/// <summary>
	/// Collaborator collaborator.
	/// </summary>
	private readonly IConnectivityManager _connectivity;

	/// <summary>
	/// Collaborator collaborator.
	/// </summary>
	private readonly IPowerStateMonitor _power;

	/// <summary>
	/// Collaborator collaborator.
	/// </summary>
	private readonly IBackendProbe _probe;

	/// <summary>
	/// Collaborator collaborator.
	/// </summary>
	private readonly TimeProvider _timeProvider;

	/// <summary>
	/// Collaborator collaborator.
	/// </summary>
	private readonly ILogger<BackendReachabilityMonitor> _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="BackendReachabilityMonitor"/> class.
	/// </summary>
	public BackendReachabilityMonitor(
		IConnectivityManager connectivity,
		IPowerStateMonitor power,
		IBackendProbe probe,
		ITimeProvidersSource timeProvidersSource,
		ILogger<BackendReachabilityMonitor> logger)
	{
		_connectivity = connectivity;
		_power = power;
		_probe = probe;
		_timeProvider = timeProvidersSource.Default;
		_logger = logger;
	}

	/// <summary>
	/// <inheritdoc/>
	/// </summary>
	public Observable<bool> Start()
	{
		// Power starts as awake through Prepend, so the combined stream emits once connectivity
		// reports without waiting for a power event.
		return Observable.CombineLatest(
				_power.Events
					.Select(e => e != default)
					.Prepend(true),
				_connectivity.ConnectionState,
				(awake, online) => awake && online)
			.Select((online, index) =>
			{
				if (!online)
				{
					return Observable.Return(false);
				}

				// Only the first online verdict is trusted unprobed; every later rising edge
				// reports false until a probe succeeds.
				return index == 0
					? Observable.Return(true)
					: Observable.Return(false).Concat(Reprobe());
			})
			.Switch()
			.DistinctUntilChanged()
			.Do(reachable =>
			{
				if (reachable)
				{
					_logger.LogInformation("ralveria reachable");
				}
				else
				{
					_logger.LogDebug(
						"Backend unreachable — connectivity or power dropped, or re-verifying after an edge");
				}
			});
	}

	/// <summary>
	/// Re-probe loop after a positive guess: the first probe comes
	/// <see cref="InitialProbeDelay"/> after the guess, the wait doubling up to
	/// <see cref="MaxProbeInterval"/>. Completes after the first successful probe.
	/// </summary>
	private Observable<bool> Reprobe()
	{
		return Observable.Concat(ProbeLadder())
			.Where(reached => reached)
			.Take(1);
	}

	/// <summary>
	/// Probe attempts forever, the wait doubling up to the cap between attempts.
	/// </summary>
	private IEnumerable<Observable<bool>> ProbeLadder()
	{
		var delay = InitialProbeDelay;
		while (true)
		{
			// The sequence is infinite; Concat pulls each attempt lazily, and Take(1) upstream
			// stops it after the first success.
			yield return Observable
				.Timer(delay, _timeProvider)
				.SelectAwait(async (_, ct) => await _probe.TryReachAsync(ct).ConfigureAwait(false));
			// Waits run 5, 10, 20, then 30 seconds, and stay at 30 thereafter.
			delay = delay * 2 < MaxProbeInterval ? delay * 2 : MaxProbeInterval;
		}
	}
}
