using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Data.Tray.MediatorModels;
using EvriLix.Infrastructure.MediatorConfig;
using MediatR;
using Xunit;

namespace EvriLix.Tests;

public class InfrastructureTests
{
    public class Posted : MediatorNotification
    {
        public string Text { get; set; }
    }

    public class Recording : INotificationHandler<Posted>
    {
        public readonly ConcurrentBag<string> Seen = new();

        public Task Handle(Posted notification, CancellationToken cancellationToken)
        {
            Seen.Add(notification.Text);
            return Task.CompletedTask;
        }
    }

    public class Failing : INotificationHandler<Posted>
    {
        public Task Handle(Posted notification, CancellationToken cancellationToken) => throw new InvalidOperationException(notification.Text);
    }

    private static IContainer Build(params Type[] handlers)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<MediatorModule>();
        foreach (var handler in handlers)
        {
            builder.RegisterType(handler).AsSelf().As<INotificationHandler<Posted>>().SingleInstance();
        }

        return builder.Build();
    }

    [Fact]
    public async Task ANotificationPublishedThroughTheMediatorReachesItsHandler()
    {
        using var container = Build(typeof(Recording));
        await container.Resolve<IMediator>().Publish(new Posted { Text = "hello", PublishStrategy = PublishStrategy.ParallelWhenAll });
        Assert.Equal(new[] { "hello" }, container.Resolve<Recording>().Seen);
    }

    [Fact]
    public async Task WhenAllHandlersFailTheirErrorsComeBackAsOneFlatAggregate()
    {
        using var container = Build(typeof(Failing), typeof(Recording));
        var mediator = container.Resolve<IMediator>();

        await Assert.ThrowsAsync<InvalidOperationException>(() => mediator.Publish(new Posted { Text = "one", PublishStrategy = PublishStrategy.ParallelWhenAll }));
        Assert.Equal(new[] { "one" }, container.Resolve<Recording>().Seen);

        using var twoFailing = Build(typeof(Failing), typeof(Failing));
        var error = await Record.ExceptionAsync(() => twoFailing.Resolve<IMediator>().Publish(new Posted { Text = "two", PublishStrategy = PublishStrategy.ParallelWhenAll }));
        Assert.All(Assert.IsType<AggregateException>(error).InnerExceptions, e => Assert.IsType<InvalidOperationException>(e));
    }
}
