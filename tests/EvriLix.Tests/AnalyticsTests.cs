using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Analytics;
using EvriLix.Analytics.Services.AnalyticsUtility;
using EvriLix.Api.Contracts;
using EvriLix.Api.Interface;
using EvriLix.Core.Contracts;
using EvriLix.Core.UserSession;
using EvriLix.Logging.Interfaces;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 016: an analytics event as the API service builds and posts it.
/// </summary>
public class AnalyticsTests
{
    private sealed class Handler(HttpStatusCode status) : HttpMessageHandler
    {
        public readonly List<(Uri Uri, string Body)> Requests = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add((request.RequestUri, await request.Content!.ReadAsStringAsync(cancellationToken)));
            return new HttpResponseMessage(status) { Content = new StringContent("{}") };
        }
    }

    private static AnalyticsApiService Api(Handler handler) =>
        new(new AnalyticsHttpClient(handler) { BaseAddress = new Uri("http://localhost/") },
            new BackendHttpClient(handler) { BaseAddress = new Uri("http://localhost/") });

    private static UserProperties Properties() => new()
    {
        ApplicationVersion = new StringObject { Value = "1.2.3" },
        Platform = new StringObject { Value = "windows" },
        GeoId = new StringObject { Value = "Undefined" },
        IsAuthenticated = new StringObject { Value = "False" },
    };

    [Fact]
    public async Task SendAnalyticsEvent_PostsOneEventWithItsClientIdNameAndParameters()
    {
        var handler = new Handler(HttpStatusCode.NoContent);
        var clientId = Guid.NewGuid();

        await Api(handler).SendAnalyticsEvent(AnalyticsEvent.ScreenView, new Dictionary<string, object> { ["screen"] = "main" }, Properties(), clientId);

        var (uri, body) = Assert.Single(handler.Requests);
        Assert.Equal("/mp/collect", uri.AbsolutePath);
        Assert.Contains("measurement_id=", uri.Query);
        using var json = JsonDocument.Parse(body);
        Assert.Equal(clientId, json.RootElement.GetProperty("client_id").GetGuid());
        Assert.True(json.RootElement.GetProperty("non_personalized_ads").GetBoolean());
        Assert.Equal("windows", json.RootElement.GetProperty("user_properties").GetProperty("platform").GetProperty("value").GetString());
        var sent = Assert.Single(json.RootElement.GetProperty("events").EnumerateArray());
        Assert.Equal((int)AnalyticsEvent.ScreenView, sent.GetProperty("name").GetInt32());
        Assert.Equal("main", sent.GetProperty("params").GetProperty("screen").GetString());
    }

    [Fact]
    public async Task SendAnalyticsEvent_ThrowsWhenTheServiceRefusesTheEvent()
    {
        var handler = new Handler(HttpStatusCode.BadRequest);

        await Assert.ThrowsAnyAsync<Exception>(() => Api(handler).SendAnalyticsEvent(AnalyticsEvent.AppOpen, new Dictionary<string, object>(), Properties(), Guid.Empty));
    }

    [Fact]
    public void MountFailure_ReportsOnlyALocalLockerThatFailedForAnUnknownReason()
    {
        var fired = new List<string>();
        EventHandler<EvriLix.Core.Analytics.AnalyticsEvent> listen = (_, e) => { if (e.Category == "Locker") fired.Add(e.Action); };
        EvriLix.Core.Analytics.AnalyticsTriggers.EventFired += listen;
        try
        {
            var service = new EvriLix.Analytics.Services.LockerMountAnalyticsService();
            service.MountFailure(isCloudLocker: true, EvriLix.Core.LockerConfig.ContainerAccessFailReason.Unknown);
            service.MountFailure(isCloudLocker: false, EvriLix.Core.LockerConfig.ContainerAccessFailReason.NotAMember);
            service.MountFailure(isCloudLocker: false, EvriLix.Core.LockerConfig.ContainerAccessFailReason.Unknown);
        }
        finally
        {
            EvriLix.Core.Analytics.AnalyticsTriggers.EventFired -= listen;
        }

        Assert.Equal(new[] { "LockerStartFailOpen" }, fired);
    }

    [Fact]
    public async Task ContactSupportFromLockerLoadFail_FiresTheOpenLockerEventWithTheSupportLabel()
    {
        var fired = new List<EvriLix.Core.Analytics.AnalyticsEvent>();
        EventHandler<EvriLix.Core.Analytics.AnalyticsEvent> listen = (_, e) => { if (e.Category == "UserJourney") fired.Add(e); };
        EvriLix.Core.Analytics.AnalyticsTriggers.EventFired += listen;
        try
        {
            await new EvriLix.Analytics.Services.Topics.UserJourney.UserJourneyEventsService().ContactSupportFromLockerLoadFail();
        }
        finally
        {
            EvriLix.Core.Analytics.AnalyticsTriggers.EventFired -= listen;
        }

        var sent = Assert.Single(fired);
        Assert.Equal(("OpenLocker", "OpenLockerFailedSupportClicked"), (sent.Action, sent.Label));
    }

    public class Recorder : DispatchProxy
    {
        public string Service;
        public List<string> Calls;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add(Service + "." + targetMethod.Name);
            return Task.CompletedTask;
        }
    }

    private static T Recording<T>(List<string> calls)
    {
        var proxy = DispatchProxy.Create<T, Recorder>();
        ((Recorder)(object)proxy).Service = typeof(T).Name;
        ((Recorder)(object)proxy).Calls = calls;
        return proxy;
    }

    [Fact]
    public async Task RecoveryKeyEvents_AreAuthEventsOnceAKeyChainIsSet_AndOnboardingEventsBefore()
    {
        var calls = new List<string>();
        var wrapper = new EvriLix.Analytics.Services.Wrappers.RecoveryKeyEventsWrapper(
            Recording<EvriLix.Core.Topics.Auth.IAuthEventsService>(calls),
            Recording<EvriLix.Core.Topics.UserOnboarding.IUserOnboardingEventsService>(calls));

        await wrapper.SendRecoveryKeyScreenToAnalytics(isKeyChainSet: true);
        await wrapper.SendRecoveryKeyCopyToAnalytics(isKeyChainSet: false);

        Assert.Equal(new[] { "IAuthEventsService.RecoveryKeyScreen", "IUserOnboardingEventsService.RecoveryKeyCopy" }, calls);
    }

    private sealed class Client : IAnalyticsClient
    {
        public readonly List<List<KeyValuePair<string, string>>> Posted = new();

        public Task PostEventToAnalyticsProxy(List<KeyValuePair<string, string>> eventData)
        {
            Posted.Add(eventData);
            return Task.CompletedTask;
        }

        public Task PostEventToIterableProxy(StringContent eventData) => Task.CompletedTask;

        public int PostEventToMooseAnalytics(string contentType, string userAgent, string body) => 0;
    }

    private static AnalyticsManager Manager(Client client, bool shareStats)
    {
        var currentUser = new CurrentUser(SysTrayTests.Recorder.For<IUserSettingsManager>(new List<object>()));
        currentUser.SetUser(new EvriLix.Core.UserSession.User { Id = 42 });
        return new AnalyticsManager(
            SysTrayTests.Recorder.For<IApiClient>(new List<object>(), new() { ["GetCountryCode"] = Task.FromResult("DE") }),
            SysTrayTests.Recorder.For<IUserSettingsManager>(new List<object>(), new() { ["GetShareStats"] = shareStats }),
            new AnalyticsDataGenerator(currentUser), client, SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>()));
    }

    [Fact]
    public async Task AnEventTheCodeFires_IsSentByTheManagerWithTheFieldsTheCodeSet()
    {
        var fired = new List<EvriLix.Core.Analytics.AnalyticsEvent>();
        EventHandler<EvriLix.Core.Analytics.AnalyticsEvent> listen = (_, e) => { if (e.Category == "UserJourney") fired.Add(e); };
        EvriLix.Core.Analytics.AnalyticsTriggers.EventFired += listen;
        try
        {
            await new EvriLix.Analytics.Services.Topics.UserJourney.UserJourneyEventsService().ContactSupportFromLockerLoadFail();
        }
        finally
        {
            EvriLix.Core.Analytics.AnalyticsTriggers.EventFired -= listen;
        }
        var client = new Client();

        await Manager(client, shareStats: true).TriggerEvent(Assert.Single(fired));

        var sent = Assert.Single(client.Posted).ToDictionary(p => p.Key, p => p.Value);
        Assert.Equal(("event", "UserJourney", "OpenLocker", "OpenLockerFailedSupportClicked", "DE"), (sent["t"], sent["ec"], sent["ea"], sent["el"], sent["geoid"]));
        Assert.True(Guid.TryParse(sent["cid"], out _));
        Assert.False(sent.ContainsKey("ev") || sent.ContainsKey("cd2"));
    }

    [Fact]
    public async Task TriggerEvent_SendsNothingWhileTheUserDoesNotShareStats()
    {
        var client = new Client();

        await Manager(client, shareStats: false).TriggerEvent(new EvriLix.Core.Analytics.AnalyticsEvent("Locker", "LockerStartFailOpen", ""));

        Assert.Empty(client.Posted);
    }

    [Fact]
    public async Task UserProperties_ThreeCallersBeforeTheCountryIsKnown_AllGetIt()
    {
        var country = new TaskCompletionSource<IpInsightsResponse>();
        var provider = new AnalyticsUserPropertiesProvider(
            SysTrayTests.Recorder.For<EvriLix.Shared.Contracts.ICurrentUserProvider>(new List<object>()),
            SysTrayTests.Recorder.For<EvriLix.Shared.Contracts.IExceptionHandler<AnalyticsUserPropertiesProvider>>(new List<object>()),
            SysTrayTests.Recorder.For<IAnalyticsApiService>(new List<object>(), new() { ["GetCountryCode"] = country.Task }),
            SysTrayTests.Recorder.For<EvriLix.Shared.Contracts.IRuntimeInformation>(new List<object>(), new() { ["IsRC"] = false }),
            Microsoft.Extensions.Logging.Abstractions.NullLogger<AnalyticsUserPropertiesProvider>.Instance);

        var calls = new[] { provider.GetUserProperties(), provider.GetUserProperties(), provider.GetUserProperties() };
        country.SetResult(new IpInsightsResponse { CountryCode = "DE" });

        var all = await Task.WhenAll(calls).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.All(all, p => Assert.Equal("DE", p.GeoId.Value));
    }

    private static async Task<List<EvriLix.Core.Analytics.AnalyticsEvent>> Fired(string category, Func<Task> act)
    {
        var fired = new List<EvriLix.Core.Analytics.AnalyticsEvent>();
        EventHandler<EvriLix.Core.Analytics.AnalyticsEvent> listen = (_, e) => { if (e.Category == category) fired.Add(e); };
        EvriLix.Core.Analytics.AnalyticsTriggers.EventFired += listen;
        try
        {
            await act();
        }
        finally
        {
            EvriLix.Core.Analytics.AnalyticsTriggers.EventFired -= listen;
        }
        return fired;
    }

    [Fact]
    public async Task TopicServicesFromTheModule_FireTheirEventsWithTheFieldsTheCodeSets()
    {
        var builder = new Autofac.ContainerBuilder();
        Autofac.ModuleRegistrationExtensions.RegisterModule<AnalyticsModule>(builder);
        using var container = builder.Build();
        T Get<T>() => Autofac.ResolutionExtensions.Resolve<T>(container);

        var lifecycle = await Fired("Locker", async () =>
        {
            await Get<EvriLix.Core.Topics.AppLifecycle.IAppLifecycleEventsService>().OpenApp(EvriLix.Data.Enums.LockerSource.SystrayMenu);
            await Get<EvriLix.Core.Topics.AppLifecycle.IAppLifecycleEventsService>().ApplicationCloseClient();
        });
        var settings = await Fired("ManageSettings", () => Get<EvriLix.Core.Topics.AccountSettings.IAccountSettingsEventsService>().AutoLockEnabled(300));
        var feedback = await Fired("Feedback", () => Get<EvriLix.Core.Topics.Feedback.IFeedbackEventsService>().SendFeedbackSuccess(3, 5));
        var invite = await Fired("BusinessInvite", () => Get<EvriLix.Core.Topics.BusinessInvite.IBusinessInviteEventsService>().InvitationDeclineScreenCanceled());
        var plan = await Fired("Subscription", () => Get<EvriLix.Core.Topics.Subscription.ISubscriptionEventsService>().SaveUserSubscriptionStatus(EvriLix.Data.Enums.UserPlan.Premium));
        var onboarding = await Fired("UserOnboarding", () => Get<EvriLix.Core.Topics.UserOnboarding.IUserOnboardingEventsService>().OnboardingPopupDisplayed("addFiles", isFromWelcomeScreen: false));

        Assert.Equal(new[] { ("OpenApp", "False", (ulong?)null), ("QuitApp", "True", 1UL) }, lifecycle.Select(e => (e.Action, e.Label, e.Value)));
        Assert.Equal(("AutoLockAction", "On", (ulong?)300), settings.Select(e => (e.Action, e.Label, e.Value)).Single());
        Assert.Equal(("SendFeedbackSuccess", "3", (ulong?)5), feedback.Select(e => (e.Action, e.Label, e.Value)).Single());
        Assert.Equal(("DeclineInvitation", "Cancel"), invite.Select(e => (e.Action, e.Label)).Single());
        Assert.Equal(("SubscriptionStatus", "Premium"), plan.Select(e => (e.Action, e.Label)).Single());
        Assert.Equal(("OnboardingPopupDisplayed", "OnboardingStandard", "addFiles"), onboarding.Select(e => (e.Action, e.Label, e.Cd2)).Single());
    }

    [Fact]
    public async Task LockerFileShareMigrationAndDirivEventsFromTheModule_GoToTheTrackerOfTheLockersType()
    {
        var builder = new Autofac.ContainerBuilder();
        Autofac.ModuleRegistrationExtensions.RegisterModule<AnalyticsModule>(builder);
        var none = new List<object>();
        Autofac.RegistrationExtensions.RegisterInstance(builder, SysTrayTests.Recorder.For<IUserSettingsManager>(none, new() { ["GetShareStats"] = false }));
        Autofac.RegistrationExtensions.RegisterInstance(builder, SysTrayTests.Recorder.For<EvriLix.Analytics.Interfaces.IFileAnalyticsService>(none));
        Autofac.RegistrationExtensions.RegisterInstance(builder, SysTrayTests.Recorder.For<IMelranexLogger>(none));
        using var container = builder.Build();
        T Get<T>() => Autofac.ResolutionExtensions.Resolve<T>(container);
        EvriLix.Data.Lockers.Locker Locker(EvriLix.Data.Lockers.LockerType type) =>
            new(Guid.NewGuid(), type, @"C:\lockers\a", DateTime.UtcNow, 1, 3, EvriLix.Data.Enums.AclEnum.Owner);

        var local = await Fired("Local", () => Get<EvriLix.Core.Wrappers.ILockerEventsWrapper>().SendLockerDeleteSuccessToAnalytics(Locker(EvriLix.Data.Lockers.LockerType.Local)));
        var cloud = await Fired("FileSystem", () => Get<EvriLix.Core.Wrappers.ILockerEventsWrapper>().SendLockerDeleteSuccessToAnalytics(Locker(EvriLix.Data.Lockers.LockerType.Cloud)));
        var folder = await Fired("LockerFolderViewTap", () => Get<EvriLix.Core.Wrappers.IFileEventsWrapper>().SendCreateFolderSuccessToAnalytics(Locker(EvriLix.Data.Lockers.LockerType.Local)));
        var share = await Fired("Sharing", () => Get<EvriLix.Core.Topics.LockerShare.ILockerShareEventsService>().SendValidationResult(EvriLix.Data.Enums.ShareValidationType.Duplicated));
        var migration = await Fired("V1Migration", async () =>
        {
            await Get<EvriLix.Core.Topics.LockerMigration.ILockerMigrationEventsService>().SuccessfulV1Delete();
            await Get<EvriLix.Core.Topics.LockerMigration.ILockerMigrationEventsService>().SendLockersOutdatedV1();
        });
        var diriv = await Fired("Locker", () => Get<EvriLix.Core.Topics.Diriv.IDirivEventsService>().LockerDirivFixStart());
        var signup = await Fired("Signup", () => Get<EvriLix.Core.Topics.UserOnboarding.IUserOnboardingLockerEventsService>().CreateLockerAttempt(EvriLix.Data.Enums.LockerSource.CreatedFromOnboarding));

        Assert.Equal("DeleteLockerSuccess", Assert.Single(local).Action);
        Assert.Equal("DeleteLockerSuccess", Assert.Single(cloud).Action);
        Assert.Equal("LockerCreateNewFolderSuccess", Assert.Single(folder).Action);
        Assert.Equal(("ShareInviteUserClicked", "ManageShareDuplicatedEmail"), share.Select(e => (e.Action, e.Label)).Single());
        Assert.Equal("LockersOutdatedV1", Assert.Single(migration).Action);
        Assert.Equal("DirivServiceStart", Assert.Single(diriv).Action);
        Assert.Equal(("CreateLockerAttempt", "createFromOnboarding"), signup.Select(e => (e.Action, e.Label)).Single());
        Assert.Empty(none);
    }

    [Fact]
    public async Task FileCategories_ComeFromTheRemoteConfig_AndAnExtensionItDoesNotListIsOther()
    {
        var files = new FileAnalyticsService(new EvriLix.Core.Settings.ExtensionsCategoriesService(SysTrayTests.Recorder.For<FeatureConfig.Abstractions.IFeatureConfig>(
            new List<object>(), new() { ["GetValue"] = Task.FromResult("{\"docs\":[\"pdf\"]}") })));

        Assert.Equal(("docs", "other"), (await files.GetFileCategory(".PDF"), await files.GetFileCategory(".xyz")));
    }

    [Fact]
    public async Task TheTrayAnswersTheAppsAnalyticsCalls_AFileCategoryFromTheRemoteConfig_AViewModeAsAnEvent()
    {
        var config = SysTrayTests.Recorder.For<FeatureConfig.Abstractions.IFeatureConfig>(new List<object>(), new() { ["GetValue"] = Task.FromResult("{\"docs\":[\"pdf\"]}") });
        var tray = new EvriLix.Analytics.Services.AnalyticsTrayGrpcService(
            new GoogleAnalyticsService(new EvriLix.Core.Settings.FirebaseConfigManager(config), SysTrayTests.Recorder.For<EvriLix.Core.Analytics.Moose.IMooseAnalyticsManager>(new List<object>())),
            SysTrayTests.Recorder.For<EvriLix.Core.Analytics.IAnalyticsManager>(new List<object>()));

        Assert.Equal(("docs", "other"), (tray.GetFileCategory(".PDF"), tray.GetFileCategory(".xyz")));
        var fired = await Fired("Local", () => tray.FireViewModeAnalytics(false, EvriLix.Data.Enums.ViewEnum.LargeIcons));
        Assert.Equal(("ViewModeSelection", "largeIcons"), fired.Select(e => (e.Action, e.Label)).Single());
    }

    [Fact]
    public async Task OnboardingPopupEventsOfTheScreens_CarryWhetherTheWelcomeScreenStartedTheOnboarding()
    {
        var wrapper = new EvriLix.AnalyticsUI.Services.UserOnboardingEventsServiceWrapper(new EvriLix.Analytics.Services.Topics.UserOnboarding.UserOnboardingEventsService());

        var fired = await Fired("UserOnboarding", async () =>
        {
            await wrapper.OnboardingPopupActionDone("Upload");
            await wrapper.WelcomeScreenOnboardingStarted();
            await wrapper.OnboardingShareActionDone();
        });

        Assert.Equal(new[] { ("OnboardingStandard", "Upload"), ("IntroScreen", "shareLockers") },
            fired.Where(e => e.Action == "OnboardingPopupActionDone").Select(e => (e.Label, e.Cd2)));
    }

    [Fact]
    public async Task EventsTheTopicServicesDoNotTrack_AreNotHandedOn()
    {
        var forceUpdate = await Fired("ForceUpdate", () => new EvriLix.Analytics.Services.Topics.ForceUpdate.ForceUpdateEventsService().StartScreen());
        var shareViaLink = await Fired("FileSharing", async () =>
        {
            var service = new EvriLix.Analytics.Services.Topics.LockerShare.ShareFileViaLinkEventsService();
            await service.SendGenerateLinkButton();
            await service.SendManageShareCopyContextMenu();
        });

        Assert.Empty(forceUpdate);
        Assert.Equal(("ShareFileViaLinkOpenTabFromAction", "ContextMenu"), shareViaLink.Select(e => (e.Action, e.Label)).Single());
    }

    public class MooseRecorder : DispatchProxy
    {
        public readonly List<string> Calls = new();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add($"{targetMethod.Name}({string.Join(", ", args)})");
            return Activator.CreateInstance(targetMethod.ReturnType);
        }
    }

    [Fact]
    public async Task AFailedUnlock_IsTrackedWithTheMainAppFlag_AndReportedAsAUserInterruptOrAnAppFailure()
    {
        var moose = DispatchProxy.Create<EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.Auth.IMooseAuthEventsService, MooseRecorder>();
        var service = new EvriLix.Analytics.Services.Topics.Auth.AuthEventsService(moose);

        var fired = await Fired("UserManage", async () =>
        {
            await service.FailedMasterPassUnlockUser(isMainApp: true);
            await service.FailedMasterPassUnlockApp();
        });

        Assert.Equal(("MasterPassUnlockFail", "Invalid Password", (ulong?)1), fired.Select(e => (e.Action, e.Label, e.Value)).Single());
        Assert.Equal(new[]
        {
            "Unlock(DalnerioEventStatusFailureDueToUserInterrupt, DalnerioEventTriggerUser)",
            "Unlock(DalnerioEventStatusFailureDueToRuntimeException, DalnerioEventTriggerUser)",
        }, ((MooseRecorder)(object)moose).Calls);
    }

    [Fact]
    public async Task FailedAndSyncedFiles_AreFiredPerErrorCodeAndWithTheirCounts_AndSentToTheCloudSyncQualityService()
    {
        var moose = DispatchProxy.Create<EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.CloudSync.IMooseCloudSyncEventsService, MooseRecorder>();
        var service = new EvriLix.Analytics.Services.Topics.Sync.SyncEventsService(moose, SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>()));
        var locker = new EvriLix.Data.Lockers.Locker(Guid.NewGuid(), EvriLix.Data.Lockers.LockerType.Cloud, "", DateTime.UtcNow, 1, 3, EvriLix.Data.Enums.AclEnum.Owner);
        EvriLix.Data.Models.Cloud.RalveRiaFileInfo File(EvriLix.Data.Enums.DirectionEnum direction, int code) =>
            new() { Direction = direction, Error = new EvriLix.Data.Models.Cloud.RalveRiaError { Code = code } };
        var files = new[] { File(EvriLix.Data.Enums.DirectionEnum.Upload, 5), File(EvriLix.Data.Enums.DirectionEnum.Upload, 5), File(EvriLix.Data.Enums.DirectionEnum.Download, 7) };

        var fired = await Fired("Sync", async () =>
        {
            await service.SyncFileFail(files, locker);
            await service.SyncLockerSuccess(new EvriLix.Data.Models.Cloud.RalveRiaSyncResult { Files = files }, locker);
        });

        Assert.Equal(new[] { ("SyncFileFail", "5", (int?)2, (ulong?)null), ("SyncFileFail", "7", 1, null), ("SyncLockerSuccess", null, 2, 1UL) },
            fired.Select(e => (e.Action, e.Label, e.Cm1, e.Value)));
        Assert.Equal(new[] { "CloudSyncUpstream(DalnerioEventStatusFailureDueToRuntimeException, DalnerioEventTriggerApp, 2, 3",
            "CloudSyncDownstream(DalnerioEventStatusFailureDueToRuntimeException, DalnerioEventTriggerApp, 1, 3",
            "CloudSyncUpstream(DalnerioEventStatusSuccess, DalnerioEventTriggerApp, 0, 3", "CloudSyncDownstream(DalnerioEventStatusSuccess, DalnerioEventTriggerApp, 0, 3" },
            ((MooseRecorder)(object)moose).Calls.Select(c => string.Join(",", c.Split(',').Take(4))));
    }
}
