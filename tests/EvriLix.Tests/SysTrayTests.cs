using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.SysTray.Lockers.EventHandlers;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Lockers.Interfaces;
using EvriLix.SysTray.Utils;
using EvriLix.SysTray.Services.Update;
using EvriLix.SysTray.Services.Update.Clients;
using EvriLix.SysTray.Services.Update.ServiceController;
using EvriLix.Data.Contracts;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Data.Update.Models;
using EvriLix.Data.Update.Enums;
using Melranex.Communication.UpdateService.Data.Enums;
using Melranex.Communication.UpdateService.Data.Json;
using MediatR;
using Xunit;

namespace EvriLix.Tests;

public class SysTrayTests
{
    /// <summary>Records each call by name (and a published notification by itself) into a shared list.</summary>
    public class Recorder : DispatchProxy
    {
        public List<object> Calls;
        /// <summary>What a member answers instead of null, by its name (a property's getter is get_Name).</summary>
        public Dictionary<string, object> Returns;

        public static T For<T>(List<object> calls, Dictionary<string, object> returns = null) where T : class
        {
            var proxy = Create<T, Recorder>();
            ((Recorder)(object)proxy).Calls = calls;
            ((Recorder)(object)proxy).Returns = returns;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (Returns != null && Returns.TryGetValue(method.Name, out var answer)) return answer;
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

    /// <summary>A reconcile (the V1 migration's last step) reloads the lockers and tells its callback the reload's outcome.</summary>
    [Fact]
    public async Task AReconcileReloadsTheLockersAndTellsItsCallbackTheOutcome()
    {
        var (service, _, cloud, calls) = NewLoadService();
        cloud.Failure = new InvalidOperationException("offline");
        Result reported = null;

        await service.Handle(new EvriLix.Core.Messages.QueueReconcile(r => reported = r), CancellationToken.None);

        Assert.Equal(new object[] { "local, save suppressed: True", "cloud" }, calls.GetRange(0, 2));
        Assert.Equal((false, "offline"), (reported.Success, reported.Error));
    }

    [Fact]
    public async Task ALockerDeletedInTheCloudIsUnmountedMarkedDeletingThenDeleted()
    {
        var calls = new List<object>();
        var lockerService = Recorder.For<ILockerService>(calls, new Dictionary<string, object>
        {
            ["get_UnmountLockerAndMountNext"] = (Func<Locker, Task<Result>>)(l => { calls.Add("unmount " + l.Path); return Task.FromResult(Result.Ok()); }),
            ["get_DeleteLocker"] = (Func<Locker, bool, Task<bool>>)((l, all) => { calls.Add($"delete {l.Path}, everywhere: {all}"); return Task.FromResult(true); }),
        });
        var handler = new LockerDeletedHandler(Recorder.For<ITrayLockerManager>(calls), lockerService);

        // An item id that names no locker here (FindLocker answers null) deletes nothing.
        await handler.Handle(new ItemDeleteEventReceived(Guid.NewGuid()), CancellationToken.None);
        Assert.Equal(new object[] { nameof(ITrayLockerManager.FindLocker) }, calls);

        calls.Clear();
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\Lockers\Taxes", DateTime.Now, 1, 3, default(AclEnum));
        await handler.Handle(new LockerDeleteInstructionReceived(locker), CancellationToken.None);
        Assert.Equal(new object[] { "unmount " + locker.Path, nameof(ITrayLockerManager.UpdateLockerSyncStatus), $"delete {locker.Path}, everywhere: True" }, calls);
    }

    [Fact]
    public async Task AnUpdateCheckWithNoUpdateServiceToReachFailsAndTellsTheUserOnce()
    {
        var shown = new List<object>();
        // No update service pipe is found, and starting the service fails (say, elevation was declined).
        var controller = Recorder.For<IMelranexUpdateServiceController>(new List<object>(), new Dictionary<string, object>
        {
            [nameof(IMelranexUpdateServiceController.ControlUpdateService)] = Task.FromException<bool>(new InvalidOperationException("The service could not be started.")),
        });
        var client = new MelranexUpdateServiceClient(Recorder.For<IErrorMessageService>(shown), controller,
            Recorder.For<IUpdateMessagingGrpcService>(new List<object>()), Recorder.For<EvriLix.Core.Contracts.IFeatureToggleService>(new List<object>()),
            Recorder.For<IForceUpdateClientGrpcService>(new List<object>()), Recorder.For<IMainAppInfoService>(new List<object>()),
            Recorder.For<EvriLix.Shared.Contracts.IBugsnagErrorLogger>(new List<object>()), Recorder.For<IMelranexLogger>(new List<object>()));
        var manager = new UpdateServiceManager(client, Recorder.For<IErrorMessageService>(shown), Recorder.For<IMelranexLogger>(new List<object>()));

        var result = await manager.CheckForUpdates(new CheckForUpdatesArgs(isManualCheck: true));

        Assert.False(result.Success);
        Assert.Equal(new object[] { nameof(IErrorMessageService.ShowErrorMessage) }, shown);
    }

    /// <summary>The user's answer to an update that the service found goes back to the service as its own download choice.</summary>
    [Theory]
    [InlineData(UpdateAction.Download, DownloadAction.DownloadWithProgressDialog)]
    [InlineData(UpdateAction.Cancel, DownloadAction.DoNotDownload)]
    [InlineData(UpdateAction.PostponeUntilRestart, DownloadAction.DownloadSilently)]
    public async Task AnUpdateFoundIsDownloadedAsTheUserAnswered(UpdateAction answer, DownloadAction expected)
    {
        var client = new MelranexUpdateServiceClient(Recorder.For<IErrorMessageService>(new List<object>()), Recorder.For<IMelranexUpdateServiceController>(new List<object>()),
            Recorder.For<IUpdateMessagingGrpcService>(new List<object>(), new() { ["AppUpdatesFound"] = Task.FromResult(answer) }),
            Recorder.For<EvriLix.Core.Contracts.IFeatureToggleService>(new List<object>(), new() { ["IsForceUpdateEnabled"] = Task.FromResult(false) }),
            Recorder.For<IForceUpdateClientGrpcService>(new List<object>()), Recorder.For<IMainAppInfoService>(new List<object>(), new() { ["IsAppRunning"] = true }),
            Recorder.For<EvriLix.Shared.Contracts.IBugsnagErrorLogger>(new List<object>()), Recorder.For<IMelranexLogger>(new List<object>()));
        var found = new UpdateFoundMessage { Version = "2.0" };

        // The service's callback, as InitializeSession hands it to the product's server.
        await (Task)typeof(MelranexUpdateServiceClient).GetMethod("OnUpdatesFound", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(client, new object[] { found });

        Assert.Equal(expected, found.DownloadAction);
    }

    [Fact]
    public async Task TheUpdaterLauncherIsNotRunWhenItIsNotSignedByThePublisher()
    {
        // The launcher built here carries no signature, so the elevated start is refused before any process runs.
        Assert.False(await new MelranexUpdateServiceController().ControlUpdateService(EvriLix.SysTray.Services.Update.Enums.UpdateServiceAction.Start));
    }

    /// <summary>The tray's locker list: a sync error reaches the status event with its code once (the same status again is dropped),
    /// and a local locker moved to a new path is told to the app and renamed in the user's settings.</summary>
    [Fact]
    public async Task TrayLockers_ASyncErrorIsPublishedOnce_AndAMovedLocalLockerIsRenamedInTheSettings()
    {
        var calls = new List<object>();
        Locker Local() => new(Guid.Parse("6f1c2a44-1b9e-4f51-9c59-5b8a3f7e2d10"), LockerType.Local, "/lockers/a", DateTime.UtcNow, 1, 2, default);
        var stored = new List<Locker> { Local() };
        var lockers = new EvriLix.SysTray.Lockers.TrayLockerManager(Recorder.For<ILockerShareStatusManager>(calls),
            Recorder.For<IUserSettingsManager>(calls, new() { ["GetLocalLockers"] = stored }),
            Recorder.For<IMainAppLockerManagerGrpcService>(calls), Recorder.For<IMediator>(calls),
            Recorder.For<EvriLix.FileSystem.Mounter.Helpers.ILockerRenameHelper>(calls), Recorder.For<IMelranexLogger>(calls));
        var statuses = new List<EvriLix.Data.Lockers.Events.LockerSyncStatusEventArgs>();
        lockers.LockerSyncStatusChanged += (_, e) => statuses.Add(e);
        var locker = Local();
        lockers.AddLocker(locker);

        var error = new EvriLix.Data.Models.Cloud.CloudError { ErrorCode = SyncErrorCode.tooLarge };
        lockers.UpdateLockerSyncStatus(locker, LockerStatus.Error, error);
        lockers.UpdateLockerSyncStatus(locker, LockerStatus.Error, error);
        Assert.Equal(SyncErrorCode.tooLarge, Assert.Single(statuses).ErrorCode);
        Assert.Equal(LockerStatus.Error, lockers.FindLocker(locker.LockerId).SyncStatus);

        await lockers.MoveLocker(locker, "/lockers/b.locker");
        Assert.Equal("/lockers/b.locker", lockers.FindLocker(locker.LockerId).Path);
        Assert.Equal("/lockers/b.locker", stored[0].Path);
        Assert.Contains("NotifyLockerPathChanged", calls);
        Assert.Contains("SetLocalLockers", calls);
    }

    /// <summary>Moving a locker that the tray does not hold (say, removed meanwhile) is passed over.</summary>
    [Fact]
    public async Task TrayLockers_MovingALockerThatIsNotHeld_IsPassedOver()
    {
        var calls = new List<object>();
        var lockers = new EvriLix.SysTray.Lockers.TrayLockerManager(Recorder.For<ILockerShareStatusManager>(calls),
            Recorder.For<IUserSettingsManager>(calls), Recorder.For<IMainAppLockerManagerGrpcService>(calls), Recorder.For<IMediator>(calls),
            Recorder.For<EvriLix.FileSystem.Mounter.Helpers.ILockerRenameHelper>(calls), Recorder.For<IMelranexLogger>(calls));

        await lockers.MoveLocker(new Locker(Guid.NewGuid(), LockerType.Local, "/lockers/a", DateTime.UtcNow, 1, 2, default), "/lockers/b.locker");

        Assert.Empty(calls);
    }

    /// <summary>A cloud locker's own key alone does not make it shared; a second live key does.</summary>
    [Fact]
    public void ACloudLockerWithOnlyItsOwnKeyIsNotShared()
    {
        var locker = new EvriLix.Core.Lockers.ManagedLocker(Guid.NewGuid(), Guid.Empty, LockerType.Cloud, "/cloud/a.locker", DateTime.UtcNow, 1, 3, null, AclEnum.Owner);
        var own = new EvriLix.Data.Models.Vault.Keys.VaultSharableItemKey { ItemAcls = new[] { AclEnum.Owner } };
        var item = new EvriLix.Data.Models.Vault.VaultSharableItem { ActiveItemKey = own, Keys = new[] { own } };
        var shares = new EvriLix.SysTray.Lockers.LockerShareStatusManager();

        shares.UpdateLockerShareStatus(locker, item);
        Assert.False(locker.IsShared);

        item.Keys = new[] { own, new EvriLix.Data.Models.Vault.Keys.VaultSharableItemKey { Email = "friend@mail.com" } };
        shares.UpdateLockerShareStatus(locker, item);
        Assert.True(locker.IsShared);
    }

    /// <summary>A sign-in link is taken once: a sign-up action gives SignUp, else sign-in; the same exchange token again is
    /// refused, and an error status is refused with its code's description.</summary>
    [Fact]
    public void DeepLink_IsTakenOnce_AndAnErrorStatusIsRefusedWithItsDescription()
    {
        var links = new EvriLix.SysTray.Services.DeepLink.DeepLinkService();

        var signIn = links.ParseAndValidateDeepLinkArgs(new[] { "evrilix://auth?status=done&exchange_token=t1" });
        Assert.Equal(LoginType.SignIn, signIn.Value.LoginType);
        Assert.Equal("t1", signIn.Value.ExchangeToken);
        Assert.False(links.ParseAndValidateDeepLinkArgs(new[] { "evrilix://auth?status=done&exchange_token=t1" }).Success);
        Assert.Equal(LoginType.SignUp, links.ParseAndValidateDeepLinkArgs(new[] { "evrilix://auth?status=done&action=signup&exchange_token=t2" }).Value.LoginType);

        var failed = links.ParseAndValidateDeepLinkArgs(new[] { "evrilix://auth?status=error&code=2045" });
        Assert.False(failed.Success);
        Assert.Equal(EvriLix.Core.Extensions.EnumExtensions.ToDescription(LoginErrorEnum.FailedAttempt), failed.Error);
    }

    /// <summary>A query parameter without a value (no '=') is passed over: the link signs in with its token.</summary>
    [Fact]
    public void DeepLink_WithAValuelessParameter_StillSignsIn()
    {
        var signIn = new EvriLix.SysTray.Services.DeepLink.DeepLinkService()
            .ParseAndValidateDeepLinkArgs(new[] { "evrilix://auth?status=done&exchange_token=t1&remember" });

        Assert.True(signIn.Success);
        Assert.Equal("t1", signIn.Value.ExchangeToken);
    }

    /// <summary>A link that is no URI at all is refused with a failed result rather than an exception.</summary>
    [Fact]
    public void DeepLink_ThatIsNoUri_IsRefused()
    {
        Assert.False(new EvriLix.SysTray.Services.DeepLink.DeepLinkService().ParseAndValidateDeepLinkArgs(new[] { "evrilix auth" }).Success);
    }

    private sealed class DeepLinkSignIn : Melranex.Authentication.Interfaces.IAuthenticatorService
    {
        public List<object> Calls;
        public Task AttemptAutoLoginWithFallbackToLoginScreen() => Task.CompletedTask;
        public Task<Result> RegisterPostDeepLink(string exchangeToken) { Calls.Add($"register {exchangeToken}"); return Task.FromResult(Result.Fail("refused")); }
        public Task<Result> LoginPostDeepLink(string exchangeToken) { Calls.Add($"login {exchangeToken}"); return Task.FromResult(Result.Ok()); }
    }

    private sealed class DeepLinkApp : EvriLix.Data.Contracts.DeepLink.IDeepLinkClientGrpcService
    {
        public List<object> Calls;
        public Task NotifyDeepLinkFailure(string errorMessage) { Calls.Add($"failure: {errorMessage}"); return Task.CompletedTask; }
        public Task AuthenticationRequestReceivedWithDeepLink() { Calls.Add("received"); return Task.CompletedTask; }
    }

    /// <summary>A link that the app hands on: a valid one signs in with its exchange token (a sign-up link registers); a refused
    /// sign-in or an invalid link is reported to the app as a failure.</summary>
    [Fact]
    public async Task DeepLinkHandedOn_SignsIn_AndReportsFailures()
    {
        var calls = new List<object>();
        var service = new EvriLix.SysTray.Services.DeepLink.DeepLinkTrayGrpcService(
            new EvriLix.SysTray.Services.DeepLink.DeepLinkService(), new DeepLinkSignIn { Calls = calls }, new DeepLinkApp { Calls = calls });

        await service.HandleDeepLink(new[] { "evrilix://auth?status=done&exchange_token=t1" });
        await service.HandleDeepLink(new[] { "evrilix://auth?status=done&action=signup&exchange_token=t2" });
        await service.HandleDeepLink(new[] { "evrilix://auth?status=done" });

        Assert.Equal(new object[] { "received", "login t1", "received", "register t2", "failure: refused", "failure: " }, calls);
    }
}
