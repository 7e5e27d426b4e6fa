using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Dispatch;
using EvriLix.SyncEngine.Core.RunState;
using EvriLix.SyncEngine.Core.Services;
using EvriLix.SyncEngine.Models;
using EvriLix.SyncEngine.Operations.Local.Callbacks;
using EvriLix.SyncEngine.Operations.Remote;
using Microsoft.Extensions.Logging.Abstractions;
using R3;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 018: the sync engine's pause holds, the hydration failure back-off and the dispatcher's lanes.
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

    private static QueuedOperationRequest Request(long fileId) => new() { Operation = null!, FileId = new FileId(fileId) };

    private static AddNodeInput Add(long length) => new()
    {
        FileId = null, FullPath = "C:\\locker\\a", NodeDestination = null!, Usn = default,
        FileSystemEntry = new FileSystemEntry { Name = "a", Attributes = FileAttributesEx.Archive, Length = length, FileId = default, ReparsePointTag = 0 },
    };

    [Fact]
    public async Task OperationDispatcher_RunsRemoteDeletesFirstThenSmallestFirst_AndLeavesCallbacksToTheCaller()
    {
        var started = new List<FileId?>();
        var allStarted = new TaskCompletionSource();
        var dispatcher = new OperationDispatcher(NullLogger<OperationDispatcher>.Instance,
            SyncEngineDecisionTests.Recorder.For<IExceptionHandler<OperationDispatcher>>(new()), maxRemote: 1);
        dispatcher.Start(request =>
        {
            lock (started)
            {
                started.Add(request.FileId);
                if (started.Count == 3) allStarted.TrySetResult();
            }
            return Task.CompletedTask;
        });
        dispatcher.Pause();

        Assert.False(dispatcher.TryEnqueue(new DeleteCallbackInput { CallbackData = null! }, Request(9)));
        Assert.True(dispatcher.TryEnqueue(Add(500), Request(1)));
        Assert.True(dispatcher.TryEnqueue(Add(10), Request(2)));
        Assert.True(dispatcher.TryEnqueue(new DeleteNodeInput { NodeReferenceToDelete = new NodeReference(Guid.NewGuid(), 1), NodeId = Guid.NewGuid(), Path = "a" }, Request(3)));
        dispatcher.Resume();

        await allStarted.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await dispatcher.StopAsync();
        Assert.Equal(new FileId?[] { new FileId(3), new FileId(2), new FileId(1) }, started);
    }

    [Fact]
    public async Task OperationDispatcher_StoppedWhilePaused_LaunchesNoQueuedOperation()
    {
        var launched = new TaskCompletionSource();
        var dispatcher = new OperationDispatcher(NullLogger<OperationDispatcher>.Instance,
            SyncEngineDecisionTests.Recorder.For<IExceptionHandler<OperationDispatcher>>(new()));
        dispatcher.Start(_ =>
        {
            launched.TrySetResult();
            return Task.CompletedTask;
        });
        dispatcher.Pause();
        Assert.True(dispatcher.TryEnqueue(Add(10), Request(1)));
        // The enqueue wakes the loop, which then waits at the pause gate.
        await Task.Delay(200);

        await dispatcher.StopAsync();

        Assert.NotSame(launched.Task, await Task.WhenAny(launched.Task, Task.Delay(500)));
    }
}
