using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.SysTray.Services;
using EvriLix.SysTray.Services.Communication;
using Newtonsoft.Json;
using Xunit;

namespace EvriLix.Tests;

public class CommunicationTests
{
    /// <summary>One process's side: hosts one channel, sends over the other.</summary>
    private class Side : CommunicationServiceBase
    {
        private readonly string _host;
        private readonly string _client;
        public Func<ProxyMessage, string> Answer = message => new JsonResponse().ToJson();

        public Side(string host, string client)
        {
            _host = host;
            _client = client;
        }

        protected override string HostChannelName => _host;
        protected override string ClientChannelName => _client;
        protected override bool IsSingleCallSession => false;
        protected override Task<string> OnHostInvoked(ProxyMessage message) => Task.FromResult(Answer(message));

        public Task<Result<T>> Send<T>(ProxyMessage message) where T : JsonResponse => SendClientMessageWithResponse<T>(message);
        public bool OtherSideActive => IsClientChannelActive();
    }

    private static (Side app, Side tray) StartBoth()
    {
        var id = Guid.NewGuid().ToString("N");
        var app = new Side("evrilix-app-" + id, "evrilix-tray-" + id);
        var tray = new Side("evrilix-tray-" + id, "evrilix-app-" + id);
        app.Initialize();
        tray.Initialize();
        return (app, tray);
    }

    private class Conversion : ILockerConversionService
    {
        public Task ConvertLocker(EvriLix.Data.Lockers.Locker lockerToConvert, string destination, CommunicationService communicationService)
        {
            communicationService.LockerTypeConversionProgress(new ConversionProgressRequest(destination.Length));
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task TheTrayAnswersTheAppAndReportsAConversionBack()
    {
        var tray = new CommunicationService(new Lazy<ILockerConversionService>(() => new Conversion()), null, null, null, null);
        var app = new Side("EvriLix-app-communication-channel", "EvriLix-systray-communication-channel");
        var received = new TaskCompletionSource<ProxyMessage>();
        app.Answer = message => { received.TrySetResult(message); return new JsonResponse().ToJson(); };
        tray.Initialize();
        app.Initialize();
        using (tray)
        using (app)
        {
            Assert.True(tray.CheckAppRunning());
            var version = await app.Send<VersionResponse>(new ProxyMessage(SystrayMessageTypeEnum.GetSystrayVersion, null));
            Assert.True(version.Success);
            Assert.Equal(ApplicationSettings.AssemblyVersion, version.Value.ResponseValue);

            var convert = await app.Send<JsonResponse>(new ProxyMessage(SystrayMessageTypeEnum.ConvertLocker, new ConvertLockerRequest(null, "D:/x")));
            Assert.True(convert.Success);
            var progress = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal((int)AppMessageTypeEnum.ConversionProgressUpdate, progress.MessageType);
            Assert.Equal(4, JsonConvert.DeserializeObject<ConversionProgressRequest>(progress.Content).Progress);

            var unserved = await app.Send<JsonResponse>(new ProxyMessage(SystrayMessageTypeEnum.RemoveFromRecents));
            Assert.Equal((int)ErrorCode.MethodNotImplemented, unserved.ErrorCode);
        }
    }

    /// <summary>Opening a locker in the app mounts it in the tray, which answers the mount's outcome; a locker's config is
    /// restored through the tray's locker creator.</summary>
    [Fact]
    public async Task TheTrayMountsALockerAndRestoresALockerConfigForTheApp()
    {
        var calls = new System.Collections.Generic.List<object>();
        var mounter = SysTrayTests.Recorder.For<EvriLix.Core.Contracts.FileSystem.IMounterHelper>(calls, new()
            { ["MountLocker"] = Task.FromResult(EvriLix.Data.Enums.LockerLoadResult.KeyChainLocked) });
        var creator = SysTrayTests.Recorder.For<EvriLix.FileSystem.Shared.LockerCreation.ILockerContainerCreator>(calls, new()
            { ["Restore"] = Task.FromResult(Result.Ok(new LockerCreateResult("/lockers/a", "/mnt/a", null))) });
        var tray = new CommunicationService(null, null, null, new Lazy<EvriLix.Core.Contracts.FileSystem.IMounterHelper>(mounter),
            new Lazy<EvriLix.FileSystem.Shared.LockerCreation.ILockerContainerCreator>(creator));
        var app = new Side("EvriLix-app-communication-channel", "EvriLix-systray-communication-channel");
        tray.Initialize();
        app.Initialize();
        using (tray)
        using (app)
        {
            var load = await app.Send<TryLoadLockerResult>(new ProxyMessage(SystrayMessageTypeEnum.TryLoadLocker, "/lockers/a"));
            Assert.Equal(EvriLix.Data.Enums.LockerLoadResult.KeyChainLocked, load.Value.LoadResult);

            var locker = new EvriLix.Data.Lockers.Locker(Guid.NewGuid(), EvriLix.Data.Lockers.LockerType.Local, "/lockers/a", DateTime.Now, 1, 3, default);
            var restore = await app.Send<LockerCreateResult>(new ProxyMessage(SystrayMessageTypeEnum.RestoreLockerConfig,
                new LockerConfigRestoreRequest(locker, locker.LockerId, true)));
            Assert.Equal((true, "/mnt/a"), (restore.Success, restore.Value.DecryptedPath));
        }
    }

    /// <summary>A local locker made cloud is reported to the app once its cloud copy's creation has run: a refused creation
    /// is reported as a failed conversion.</summary>
    [Fact]
    public async Task ALockerMadeCloudIsReportedFromItsCloudCopysCreation()
    {
        var calls = new System.Collections.Generic.List<object>();
        T Fake<T>(System.Collections.Generic.Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(calls, returns);
        var conversion = new LockerConversionService(Fake<EvriLix.Core.Contracts.FileSystem.IMounterHelper>(new()
            { ["ForceUnmount"] = Task.FromResult(true), ["MountLocker"] = Task.FromResult(EvriLix.Data.Enums.LockerLoadResult.Success) }),
            Fake<EvriLix.SysTray.Repositories.ILockerConversionRepository>(), Fake<EvriLix.Infrastructure.Configuration.Interfaces.IConfigurationManager>(new()
            { ["UpdateCryptoVersion"] = Task.FromResult(Result.Ok()) }), Fake<EvriLix.Data.Lockers.ITrayLockerManager>(), Fake<MediatR.IMediator>());
        var tray = new CommunicationService(null, null, null, null, null);
        var app = new Side("EvriLix-app-communication-channel", "EvriLix-systray-communication-channel");
        var failed = new TaskCompletionSource<ProxyMessage>();
        app.Answer = message => { if (message.MessageType == (int)AppMessageTypeEnum.OperationFailed) failed.TrySetResult(message); return new JsonResponse().ToJson(); };
        tray.Initialize();
        app.Initialize();
        using (tray)
        using (app)
        {
            var locker = new EvriLix.Data.Lockers.Locker(Guid.NewGuid(), EvriLix.Data.Lockers.LockerType.Local, "/lockers/a", DateTime.Now, 1, 3, default);
            await conversion.ConvertLocker(locker, "/cloud/a", tray);

            var create = Assert.Single(calls.OfType<EvriLix.Core.Messages.QueueCreateCloudLocker>());
            create.Callback(Result.Fail<EvriLix.Data.Lockers.Locker>("quota"));
            Assert.Equal(EvriLix.Data.Languages.Strings.ConvertLockerFailedTryAgain, (await failed.Task.WaitAsync(TimeSpan.FromSeconds(10))).Content);
        }
    }

    private class FailingMove : EvriLix.SysTray.Repositories.ILockerConversionRepository
    {
        public void ConvertLocker(string source, string destination, bool convertToCloud, Action<ConversionProgressRequest> progress) =>
            throw new System.IO.IOException("disk full");
    }

    /// <summary>A move that fails leaves the files at the source, so the locker keeps its source path.</summary>
    [Fact]
    public async Task AFailedMoveLeavesTheLockerAtItsSource()
    {
        var calls = new System.Collections.Generic.List<object>();
        T Fake<T>(System.Collections.Generic.Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(calls, returns);
        var conversion = new LockerConversionService(Fake<EvriLix.Core.Contracts.FileSystem.IMounterHelper>(new()
            { ["ForceUnmount"] = Task.FromResult(true), ["MountLocker"] = Task.FromResult(EvriLix.Data.Enums.LockerLoadResult.Success) }),
            new FailingMove(), Fake<EvriLix.Infrastructure.Configuration.Interfaces.IConfigurationManager>(), Fake<EvriLix.Data.Lockers.ITrayLockerManager>(), Fake<MediatR.IMediator>());
        var locker = new EvriLix.Data.Lockers.Locker(Guid.NewGuid(), EvriLix.Data.Lockers.LockerType.Local, "/lockers/a.locker", DateTime.Now, 1, 3, default);

        await conversion.ConvertLocker(locker, "/cloud/a.locker", new CommunicationService(null, null, null, null, null));

        Assert.Equal("/lockers/a.locker", locker.Path);
    }

    [Fact]
    public async Task AFailingHandlerOrAnAbsentProcessGivesAFailedResult()
    {
        var (app, tray) = StartBoth();
        using (app)
        {
            app.Answer = _ => throw new InvalidOperationException("broken");
            var failed = await tray.Send<BooleanResponse>(new ProxyMessage(AppMessageTypeEnum.HasItemsFromLocker, "x"));
            Assert.False(failed.Success);
            Assert.Equal((int)ErrorCode.UnhandledException, failed.ErrorCode);
            Assert.Equal("broken", failed.Error);

            tray.Shutdown();
            Assert.False((await app.Send<JsonResponse>(new ProxyMessage(SystrayMessageTypeEnum.GetVersion))).Success);
        }
    }
}
