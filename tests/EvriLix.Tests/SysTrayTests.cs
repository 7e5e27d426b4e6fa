using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Lockers.Interfaces;
using EvriLix.SysTray.Utils;
using MediatR;
using Xunit;

namespace EvriLix.Tests;

public class SysTrayTests
{
    /// <summary>Records each call by name (and a published notification by itself) into a shared list.</summary>
    public class Recorder : DispatchProxy
    {
        public List<object> Calls;

        public static T For<T>(List<object> calls) where T : class
        {
            var proxy = Create<T, Recorder>();
            ((Recorder)(object)proxy).Calls = calls;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Calls.Add(method.Name == "Publish" ? args[0] : method.Name);
            return method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
        }
    }

    private sealed class LocalLockers : ILocalLockerManager
    {
        public List<object> Calls;
        public bool SuppressLockersSave { get; set; }
        public void LoadLocalLockers() => Calls.Add($"local, save suppressed: {SuppressLockersSave}");
    }

    private sealed class CloudLockers : ICloudLockerManager
    {
        public List<object> Calls;
        public Exception Failure;
        public Task LoadCloudLockers()
        {
            Calls.Add("cloud");
            return Failure == null ? Task.CompletedTask : Task.FromException(Failure);
        }
    }

    private static (LockersLoadService Service, LocalLockers Local, CloudLockers Cloud, List<object> Calls) NewLoadService()
    {
        var calls = new List<object>();
        var local = new LocalLockers { Calls = calls };
        var cloud = new CloudLockers { Calls = calls };
        var service = new LockersLoadService(cloud, local, Recorder.For<ITrayLockerManager>(calls),
            Recorder.For<IMediator>(calls), Recorder.For<IMelranexLogger>(new List<object>()));
        return (service, local, cloud, calls);
    }

    [Fact]
    public async Task LockersLoadLocalThenCloudThenRefreshTheTray()
    {
        var (service, local, _, calls) = NewLoadService();

        await service.LoadLockers();

        Assert.Equal(new object[] { "local, save suppressed: True", "cloud", nameof(ITrayLockerManager.RefreshLockers) }, calls.GetRange(0, 3));
        Assert.IsType<LockersLoaded>(calls[3]);
        Assert.True(service.AreLockersLoaded);
        Assert.False(local.SuppressLockersSave);

        await service.Handle(new AccessTokenDeletedMessage(), CancellationToken.None);
        Assert.False(service.AreLockersLoaded);
    }

    [Fact]
    public async Task AFailedLoadIsPublishedAndLeavesTheLockersUnloaded()
    {
        var (service, local, cloud, calls) = NewLoadService();
        cloud.Failure = new InvalidOperationException("offline");

        await service.LoadLockers();

        Assert.IsType<LockerLoadFailed>(calls[^1]);
        Assert.DoesNotContain(nameof(ITrayLockerManager.RefreshLockers), calls);
        Assert.False(service.AreLockersLoaded);
        Assert.False(local.SuppressLockersSave);
    }
}
