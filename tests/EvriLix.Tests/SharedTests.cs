using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using MediatR;
using R3;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace EvriLix.Tests;

public class SharedTests
{
    public class Ping : CustomPublisherNotification
    {
        public string Text { get; init; }
    }

    public class Seen
    {
        public ConcurrentBag<string> Items { get; } = new();
    }

    public class FirstHandler(Seen seen) : INotificationHandler<Ping>
    {
        public Task Handle(Ping notification, CancellationToken cancellationToken)
        {
            seen.Items.Add("first:" + notification.Text);
            return Task.CompletedTask;
        }
    }

    public class FailingHandler(Seen seen) : INotificationHandler<Ping>
    {
        public Task Handle(Ping notification, CancellationToken cancellationToken)
        {
            seen.Items.Add("failing:" + notification.Text);
            throw new InvalidOperationException("handler failed");
        }
    }

    private static IContainer Build(params Type[] handlers)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<SharedModule.V4>();
        // The program's logging module hands out the loggers.
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
        builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
        builder.RegisterType<Seen>().SingleInstance();
        foreach (var handler in handlers)
        {
            builder.RegisterType(handler).As<INotificationHandler<Ping>>();
        }

        return builder.Build();
    }

    [Fact]
    public async Task Mediator_PublishesToEveryHandlerWithTheNotificationsStrategy()
    {
        using var container = Build(typeof(FirstHandler), typeof(FailingHandler));
        var mediator = container.Resolve<IMediator>();

        var ex = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            mediator.Publish(new Ping { PublishStrategy = PublishStrategy.ParallelWhenAll, Text = "a" }));

        Assert.Equal("handler failed", ex.Message);
        // WhenAll: the failing handler does not stop the other one.
        Assert.Equal(new[] { "failing:a", "first:a" }, container.Resolve<Seen>().Items.OrderBy(x => x));
    }

    [Fact]
    public async Task Mediator_UnknownStrategyThrows()
    {
        using var container = Build(typeof(FirstHandler));
        var mediator = container.Resolve<IMediator>();

        await Assert.ThrowsAsync<ArgumentException>(() =>
            mediator.Publish(new Ping { PublishStrategy = (PublishStrategy)99, Text = "b" }));
        Assert.Empty(container.Resolve<Seen>().Items);
    }

    [Fact]
    public async Task Mediator_DropsPublishesOnceItsScopeIsEnding()
    {
        using var container = Build(typeof(FirstHandler));
        var scope = container.BeginLifetimeScope();
        var mediator = scope.Resolve<IMediator>();

        await mediator.Publish(new Ping { PublishStrategy = PublishStrategy.AsyncWhenAll, Text = "before" });
        scope.Dispose();
        await mediator.Publish(new Ping { PublishStrategy = PublishStrategy.AsyncWhenAll, Text = "after" });

        Assert.Equal(new[] { "first:before" }, container.Resolve<Seen>().Items);
    }

    private sealed class SystemTime : EvriLix.Shared.Contracts.ITimeProvidersSource
    {
        public TimeProvider Default => TimeProvider.System;
        public TimeProvider Dispatcher => TimeProvider.System;
    }

    [Fact]
    public void ServerTime_BeforeAnyMeasurement_IsTheLocalClock()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<SharedModule.V4>();
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
        builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
        // The app module registers the clocks beside SharedModule.
        builder.RegisterInstance(new SystemTime()).As<EvriLix.Shared.Contracts.ITimeProvidersSource>();
        builder.RegisterInstance(System.Reflection.DispatchProxy.Create<EvriLix.Shared.Contracts.ApiServices.IMiscellaneousApiService, CloudFilterTests.NoHandler>());
        using var container = builder.Build();
        var before = DateTimeOffset.UtcNow;

        // Nothing measured yet (or every attempt failed): the item services still need a time.
        var time = container.Resolve<EvriLix.Shared.Contracts.IServerTimeService>().GetServerTime();

        Assert.InRange(time, before, DateTimeOffset.UtcNow);
    }

    [Fact]
    public async Task ApplicationState_ASyncChangeAfterLogoutStarted_KeepsLoggedOut()
    {
        using var container = Build();
        var mediator = container.Resolve<IMediator>();
        var states = container.Resolve<EvriLix.Shared.Contracts.IApplicationStateManager>();
        await mediator.Publish(new UserKeyPairUnlockedMessage());

        await mediator.Publish(new LogoutChainStartedMessage());
        // A job stopping during the teardown reports its change.
        await states.ChangeSyncState(SyncState.JobsInProgress, false);

        Assert.Equal(AppState.LoggedOut, states.CurrentState);
    }

    private sealed class FailingSettingsStore : EvriLix.Shared.Contracts.AppSettings.IAppSettingsStore
    {
        public Task<ApplicationSettings> GetSettings() => Task.FromResult(new ApplicationSettings());
        public Task SaveAppSettings(ApplicationSettings applicationSettings) => throw new System.IO.IOException("disk full");
        public event Action<ApplicationSettings> SettingsFileChanged { add { } remove { } }
    }

    [Fact]
    public async Task AppSettings_WhenTheFirstSaveFails_StillReportsLoaded()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<SharedModule.V4>();
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
        builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
        builder.RegisterGeneric((_, types) => System.Reflection.DispatchProxy.Create(
                typeof(EvriLix.Shared.Contracts.IExceptionHandler<>).MakeGenericType(types), typeof(CloudFilterTests.NoHandler)))
            .As(typeof(EvriLix.Shared.Contracts.IExceptionHandler<>));
        builder.RegisterType<FailingSettingsStore>().As<EvriLix.Shared.Contracts.AppSettings.IAppSettingsStore>().SingleInstance();
        using var container = builder.Build();
        var manager = container.Resolve<EvriLix.Shared.Contracts.AppSettings.IAppSettingsManager>();
        var loaded = false;
        using var subscription = manager.AppSettingsLoaded.Subscribe(_ => loaded = true);

        await container.Resolve<EvriLix.Shared.Contracts.IAppSettingsLoader>().InitializeSettings();

        Assert.True(loaded);
    }

    [Fact]
    public void BufferByBoundaryOrCount_WhenTheBoundaryCompletes_EmitsTheHeldItems()
    {
        var source = new Subject<int>();
        var boundary = new Subject<bool>();
        var batches = new System.Collections.Generic.List<int[]>();
        using var subscription = source.BufferByBoundaryOrCount(boundary, 10).Subscribe(batches.Add);

        source.OnNext(1);
        source.OnNext(2);
        boundary.OnCompleted();

        Assert.Equal(new[] { 1, 2 }, Assert.Single(batches));
    }

    [Fact]
    public void BufferUniqueByBoundaryOrCount_WhenTheBoundaryCompletes_EmitsTheHeldItems()
    {
        var source = new Subject<int>();
        var boundary = new Subject<bool>();
        var batches = new System.Collections.Generic.List<int[]>();
        using var subscription = source.BufferUniqueByBoundaryOrCount(boundary, 10, System.Collections.Generic.EqualityComparer<int>.Default).Subscribe(batches.Add);

        source.OnNext(1);
        source.OnNext(1);
        boundary.OnCompleted();

        Assert.Equal(new[] { 1 }, Assert.Single(batches));
    }

    [Fact]
    public async Task AccumulateUniqueWhileProcessing_WhenABatchFailsAfterTheSourceCompleted_ProcessesTheRestAndCompletes()
    {
        var source = new Subject<int>();
        var failing = new TaskCompletionSource<int>();
        var results = new System.Collections.Generic.List<int>();
        var completed = new TaskCompletionSource();
        using var subscription = source
            .AccumulateUniqueWhileProcessing(batch => batch[0] == 1 ? failing.Task : Task.FromResult(batch[0]))
            .Subscribe(results.Add, _ => { }, _ => completed.TrySetResult());

        source.OnNext(1);
        source.OnNext(2);
        source.OnCompleted();
        failing.SetException(new InvalidOperationException("batch failed"));

        await completed.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(new[] { 2 }, results);
    }

    [Fact]
    public void PdfGenerator_WritesTheRecoveryKeyPdf()
    {
        var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".pdf");

        new PdfGenerator().GenerateRecoveryKeyPdf("ABCD-EFGH-IJKL", "user@example.org", path);

        var bytes = System.IO.File.ReadAllBytes(path);
        System.IO.File.Delete(path);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
    }
}
