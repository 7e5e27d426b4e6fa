/*
 * Estimates how far the local clock is from the server clock and reports whether that offset is
 * within tolerance. InitializeServerTime must run first. Until it stores a delta, _delta stays at
 * TimeSpan.MaxValue, so IsTimeInSync is false and GetServerTime returns plain local time. Up to
 * three measurements are made. A failed request goes straight to the next attempt, while an
 * out-of-tolerance delta waits five seconds through IRetryDelay first. The tolerance is fixed at
 * construction: 60 seconds in V4 modes and 5 seconds otherwise.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Services;

namespace EvriLix.Shared;

internal class ServerTimeService : IServerTimeService
{
    internal const int V4ClockOffsetToleranceSeconds = 60;
    internal const int DefaultClockOffsetToleranceSeconds = 5;

    internal const int MaxAttempts = 3;

    internal static readonly TimeSpan RetryDelayOnDeltaTooHigh = TimeSpan.FromSeconds(5);

    private readonly int _clockOffsetToleranceSeconds;

    private readonly IMiscellaneousApiService _miscellaneousApiService;
    private readonly TimeProvider _timeProvider;
    private readonly IRetryDelay _retryDelay;
    private readonly ILogger<ServerTimeService> _logger;

    /// <summary>
    /// MaxValue is the not-yet-measured marker. Its TotalSeconds is far beyond any tolerance, so
    /// IsTimeInSync reads false until a measurement replaces it.
    /// </summary>
    private TimeSpan _delta = TimeSpan.MaxValue;

    public ServerTimeService(
        IMiscellaneousApiService miscellaneousApiService,
        ITimeProvidersSource timeProvidersSource,
        IRetryDelay retryDelay,
        ILogger<ServerTimeService> logger)
    {
        _miscellaneousApiService = miscellaneousApiService;
        _timeProvider = timeProvidersSource.Default;
        _retryDelay = retryDelay;
        _logger = logger;
        var appMode = AppModeReader.GetAppMode();
        _clockOffsetToleranceSeconds = appMode switch
        {
            AppRuntimeMode.V4Installer or AppRuntimeMode.V4MainApp => V4ClockOffsetToleranceSeconds,
            _ => DefaultClockOffsetToleranceSeconds,
        };
    }

    /// <summary>
    /// For example, a delta of -3 s is in sync under the 5 s tolerance, while a delta of 61 s is
    /// out of sync even in V4 modes.
    /// </summary>
    public bool IsTimeInSync => Math.Abs(_delta.TotalSeconds) <= _clockOffsetToleranceSeconds;

    public DateTimeOffset GetServerTime()
    {
        // Within tolerance, or before any measurement, the local clock is used as is; outside
        // it the last delta is added.
        if (IsTimeInSync || _delta == TimeSpan.MaxValue)
        {
            return _timeProvider.GetUtcNow();
        }

        return _timeProvider.GetUtcNow() + _delta;
    }

    public async Task InitializeServerTime()
    {
        for (var attempt = 1; attempt <= MaxAttempts; attempt++)
        {
            var measurement = await TryMeasureServerDeltaAsync(attempt);
            if (measurement.HasValue)
            {
                // The delta is stored even when it is out of tolerance. If every attempt stays too
                // far off, GetServerTime keeps correcting by the last measured delta.
                _delta = measurement.Value.Delta;
                if (IsTimeInSync)
                {
                    _logger.LogInformation("Server time is in sync with the local time on attempt {Attempt}. Estimated latency: {LatencyMs}", attempt, measurement.Value.Latency.TotalMilliseconds);
                    return;
                }

                _logger.LogInformation("Server time delta too high on attempt {Attempt}: {Delta}.", attempt, measurement.Value.Delta);
                if (attempt < MaxAttempts)
                {
                    await _retryDelay.Wait(RetryDelayOnDeltaTooHigh);
                    continue;
                }

                break;
            }
        }

        _logger.LogWarning("Unable to determine server time after {Attempts} attempts.", MaxAttempts);
    }

    private async Task<(TimeSpan Delta, TimeSpan Latency)?> TryMeasureServerDeltaAsync(int attempt)
    {
        try
        {
            // The monotonic timestamp measures the round trip, so a wall-clock change during the
            // request does not distort the latency.
            var requestStart = _timeProvider.GetTimestamp();
            ServerTimeResponse response = await _miscellaneousApiService.GetServerTime(CancellationToken.None);
            var latency = _timeProvider.GetElapsedTime(requestStart);
            var localTime = _timeProvider.GetUtcNow();

            // Half the round trip is taken as the one-way latency, which assumes the server
            // stamped its time midway through.
            var estimatedLatency = TimeSpan.FromMilliseconds(latency.TotalMilliseconds / 2.0);
            // For example, the server reports 10:00:05.000, local time after the response is
            // 10:00:00.400, and the round trip is 400 ms. The estimate is then 200 ms, and the
            // delta is 10:00:05.000 minus 10:00:00.200, which is +4.8 s, meaning the server is
            // ahead.
            var delta = GetDateFromNanoseconds(response.TimeNanoseconds) - (localTime - estimatedLatency);
            return (delta, estimatedLatency);
        }
        catch (Exception exception)
        {
            // Any exception becomes null, which the loop treats as a failed attempt and retries
            // without delay.
            _logger.LogInformation(exception, "Failed to retrieve server time on attempt {Attempt}.", attempt);
            return null;
        }
    }

    private DateTimeOffset GetDateFromNanoseconds(long nanoseconds)
    {
        // A tick is 100 ns, so dividing converts the value and drops any sub-tick remainder. For
        // example, 1,000,000,000 ns becomes 10,000,000 ticks, which is one second after the Unix
        // epoch.
        return DateTimeOffset.UnixEpoch.AddTicks(nanoseconds / 100);
    }
}
