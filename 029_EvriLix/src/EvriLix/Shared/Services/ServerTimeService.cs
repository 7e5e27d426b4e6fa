/*
 * Estimates the offset between the server clock and the local clock and applies it when server
 * time is read. InitializeServerTime measures the offset up to three times through the API service
 * and stores the latest measurement in _delta, which GetServerTime and IsTimeInSync read. Until a
 * measurement succeeds, _delta holds TimeSpan.MaxValue and server time equals local UTC time. The
 * allowed drift is chosen once, in the constructor, from the app mode.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.ApiServices;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Models.Miscellaneous.Responses;
using EvriLix.Shared.Services.AppSettings;

namespace EvriLix.Shared.Services;

[ExcludeFromCodeCoverage(Justification = "Basically glue-code")]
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
    /// TimeSpan.MaxValue marks "not measured yet". Its total seconds far exceed either tolerance,
    /// so IsTimeInSync stays false until a measurement is stored.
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
        // V4 and Simulator modes allow 60 seconds of drift; every other mode allows 5.
        _clockOffsetToleranceSeconds = AppModeReader.GetAppMode() switch
        {
            AppRuntimeMode.V4 or AppRuntimeMode.Simulator => V4ClockOffsetToleranceSeconds,
            _ => DefaultClockOffsetToleranceSeconds,
        };
    }

    public bool IsTimeInSync => Math.Abs(_delta.TotalSeconds) <= _clockOffsetToleranceSeconds;

    public DateTimeOffset GetServerTime()
    {
        // Local time is returned unchanged both when the drift is within tolerance and before any
        // measurement. With a 60-second tolerance, a delta of 30 s returns local time, while a
        // delta of 90 s returns local time plus 90 s.
        if (IsTimeInSync || _delta == TimeSpan.MaxValue)
        {
            return _timeProvider.GetUtcNow();
        }

        return _timeProvider.GetUtcNow() + _delta;
    }

    public async Task InitializeServerTime()
    {
        // A failed request moves straight to the next attempt without waiting. Only a measured
        // delta above tolerance waits 5 seconds, and never after the last attempt. If every
        // attempt fails, _delta keeps its previous value. The closing warning is also logged when
        // the last measured delta was still too high.
        for (var attempt = 1; attempt <= MaxAttempts; attempt++)
        {
            var result = await TryMeasureServerDeltaAsync(attempt);
            if (result is not null)
            {
                _delta = result.Value.Delta;

                if (IsTimeInSync)
                {
                    _logger.LogInformation(
                        "Server time is in sync with the local time on attempt {Attempt}. Estimated latency: {LatencyMs}",
                        attempt,
                        result.Value.Latency.TotalMilliseconds);

                    return;
                }

                _logger.LogInformation("Server time delta too high on attempt {Attempt}: {Delta}.", attempt, result.Value.Delta);

                if (attempt < MaxAttempts)
                {
                    await _retryDelay.Wait(RetryDelayOnDeltaTooHigh);
                }
            }
        }

        _logger.LogWarning("Unable to determine server time after {Attempts} attempts.", MaxAttempts);
    }

    private async Task<(TimeSpan Delta, TimeSpan Latency)?> TryMeasureServerDeltaAsync(int attempt)
    {
        try
        {
            var start = _timeProvider.GetTimestamp();
            ServerTimeResponse response = await _miscellaneousApiService.GetServerTime(CancellationToken.None);
            TimeSpan elapsed = _timeProvider.GetElapsedTime(start);
            DateTimeOffset utcNow = _timeProvider.GetUtcNow();

            // Half the round trip is taken as one-way latency, so the server stamp is compared
            // with the local time at that midpoint (now minus latency). For example, a 200 ms
            // round trip gives a latency of 100 ms. If the server reports T + 5 s and the local
            // clock reads T + 100 ms on return, the delta is (T + 5 s) − T = 5 s.
            TimeSpan latency = TimeSpan.FromMilliseconds(elapsed.TotalMilliseconds / 2);
            TimeSpan delta = GetDateFromNanoseconds(response.TimeNanoseconds) - (utcNow - latency);

            return (delta, latency);
        }
        catch (Exception e)
        {
            _logger.LogInformation(e, "Failed to retrieve server time on attempt {Attempt}.", attempt);
            return null;
        }
    }

    private DateTimeOffset GetDateFromNanoseconds(long nanoseconds)
    {
        // One tick is 100 ns, so dividing by 100 converts the Unix-epoch nanosecond count to ticks
        // and drops any remainder; for example, 1,550 ns becomes 15 ticks.
        return DateTimeOffset.UnixEpoch.AddTicks(nanoseconds / 100);
    }
}
