using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Data.Config;
using EvriLix.Data.Tray.MediatorModels;
using EvriLix.Infrastructure.Configuration;
using EvriLix.Logging.Interfaces;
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

    [Fact]
    public void ALockerConfigWrittenToItsFolderReadsBackUnderTheFileFormatNames()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var storage = new LocalConfigurationStorage(SyncEngineDecisionTests.Recorder.For<IMelranexLogger>(new List<(string, object[])>()));
        var config = new Config(Guid.NewGuid(), [1, 2], [3], 3, 2);

        Assert.True(storage.Write(folder, config).Success);
        var read = storage.Read(folder);

        Assert.True(read.Success);
        Assert.Equal(config.GUID, read.Value.GUID);
        Assert.Equal(new byte[] { 1, 2 }, read.Value.EncryptionPublicKey);
        Assert.Equal(new byte[] { 3 }, read.Value.SigningPublicKey);
        Assert.Equal((3, 2), (read.Value.ConfigVersion, read.Value.CryptoConfigVersion));
        var json = File.ReadAllText(Path.Combine(folder, "_locker.config"));
        Assert.Contains("ContainerEncryptionPublicKey", json);
        Assert.Contains("ContainerConfigVersion", json);
        Assert.False(storage.Read(Directory.CreateTempSubdirectory().FullName).Success);
    }
}
