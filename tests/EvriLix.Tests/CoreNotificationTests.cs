using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using EvriLix.Core;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using Xunit;

namespace EvriLix.Tests;

public class CoreNotificationTests
{
    public class NoHandler : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
    }

    private sealed class SystemTime : ITimeProvidersSource
    {
        public TimeProvider Default => TimeProvider.System;
        public TimeProvider Dispatcher => TimeProvider.System;
    }

    private static (NotificationBatcher, List<NotificationBatch>) Create()
    {
        var batcher = new NotificationBatcher(new SystemTime(), DispatchProxy.Create<IExceptionHandler<NotificationBatcher>, NoHandler>());
        var batches = new List<NotificationBatch>();
        batcher.Batches.Subscribe(batch => { lock (batches) batches.Add(batch); });
        return (batcher, batches);
    }

    [Fact]
    public void Batcher_SendsTheEventsOfAWindowAsOneBatch()
    {
        var (batcher, batches) = Create();
        var policy = NotificationPolicy.Default with { Window = TimeSpan.FromSeconds(1) };

        batcher.Add(new FileSyncBlockedNotificationEvent(), policy);
        batcher.Add(new FileSyncBlockedNotificationEvent(), policy);
        Assert.Empty(batches);

        Assert.True(SpinWait.SpinUntil(() => { lock (batches) return batches.Count == 1; }, 5000));
        Assert.Equal(2, batches[0].Events.Count);
        Assert.Equal(NotificationCategory.FileSyncBlocked, batches[0].Category);
    }

    [Fact]
    public void Batcher_SendsAFullBatchAtOnce_AndDropsACategoryThatIsCleared()
    {
        var (batcher, batches) = Create();
        var full = NotificationPolicy.Default with { MaxBatchSize = 2, Window = TimeSpan.FromMilliseconds(100) };

        batcher.Add(new FileSyncBlockedNotificationEvent(), full);
        batcher.Add(new FileSyncBlockedNotificationEvent(), full);
        Assert.Single(batches);

        batcher.Add(new FileSyncBlockedNotificationEvent(), full);
        batcher.Clear(NotificationCategory.Sync);
        Thread.Sleep(400);
        Assert.Single(batches);
    }
}
