using System;
using System.Collections.Generic;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.RunState;
using EvriLix.SyncEngine.Core.Services;
using Microsoft.Extensions.Logging.Abstractions;
using R3;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 018: the sync engine's pause holds and the hydration failure back-off.
/// </summary>
public class SyncEngineTests
{
    private sealed class ManualTime : TimeProvider
    {
        public long Ticks;

        public override long TimestampFrequency => TimeSpan.TicksPerSecond;

        public override long GetTimestamp() => Ticks;
    }

    [Fact]
    public void PauseController_PublishesTheMergedHolds_AndIgnoresReasonsItDoesNotHold()
    {
        var controller = new PauseController();
        var seen = new List<PauseReason>();
        using var subscription = controller.Holds.Subscribe(seen.Add);

        controller.Hold(PauseReason.ManualPause);
        controller.Hold(PauseReason.QuotaExceeded);
        controller.Hold(PauseReason.QuotaExceeded);
        controller.Hold(PauseReason.Suspended);
        controller.Release(PauseReason.ManualPause);

        Assert.Equal(new[]
        {
            PauseReason.None,
            PauseReason.ManualPause,
            PauseReason.ManualPause | PauseReason.QuotaExceeded,
            PauseReason.QuotaExceeded,
        }, seen);
    }

    [Fact]
    public void HydrateFailureThrottle_BacksOffFromTheSecondFailureOfOneSequence()
    {
        var time = new ManualTime();
        var throttle = new HydrateFailureThrottle(time, NullLogger<HydrateFailureThrottle>.Instance);
        var file = new FileId(7);

        throttle.RecordFailure(file, 1);
        Assert.False(throttle.IsThrottled(file, 1));

        throttle.RecordFailure(file, 1);
        Assert.True(throttle.IsThrottled(file, 1));
        Assert.False(throttle.IsThrottled(file, 2));

        time.Ticks += TimeSpan.FromSeconds(61).Ticks;
        Assert.False(throttle.IsThrottled(file, 1));

        throttle.RecordFailure(file, 2);
        Assert.False(throttle.IsThrottled(file, 2));
    }
}
