using System;
using System.Linq;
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
using EvriLix.Infrastructure.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.EventArgs;
using EvriLix.Infrastructure.NotificationCenter.Handlers;
using EvriLix.Infrastructure.NotificationCenter.History;
using EvriLix.Api.Contracts;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Contracts.Organizations;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Models;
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

    public class Plain : INotification
    {
    }

    public class FailingPlain : INotificationHandler<Plain>
    {
        public Task Handle(Plain notification, CancellationToken cancellationToken) => throw new InvalidOperationException("plain");
    }

    [Fact]
    public async Task APlainNotificationsHandlerFailureReachesThePublisher()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<MediatorModule>();
        builder.RegisterType<FailingPlain>().As<INotificationHandler<Plain>>();
        using var container = builder.Build();

        await Assert.ThrowsAsync<InvalidOperationException>(() => container.Resolve<IMediator>().Publish(new Plain()));
    }

    public class Granted : IRequestHandler<LockerAccessGranted>
    {
        public readonly ConcurrentBag<Guid> Lockers = new();

        public Task Handle(LockerAccessGranted request, CancellationToken cancellationToken)
        {
            Lockers.Add(request.LockerId);
            return Task.CompletedTask;
        }
    }

    private sealed class Broker : EvriLix.Infrastructure.MqttClient.Contracts.IMqttClient
    {
        public event EventHandler<MqttMessageReceivedEventArgs> MqttMessageReceived;
        public readonly ConcurrentBag<string> Published = new();
        public bool IsConnected => true;
        public Task ConnectAsync(MqttBrokerResult brokerInfo, string appUserId, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task DisconnectAsync() => Task.CompletedTask;
        public Task PublishAsync(string topic, object message) { Published.Add(topic); return Task.CompletedTask; }
        public void SetSubscribeTopics(string[] topics) { }
        public void SetReconnectHandler(Func<Task> reconnectHandler) { }
        public void Dispose() { }
        public void Receive(string payload) => MqttMessageReceived?.Invoke(this, new MqttMessageReceivedEventArgs("item_share", payload));
    }

    private sealed class SignedIn : ICurrentUser
    {
        public User User { get; } = new() { Id = 7 };
        public bool IsAuthenticated => true;
        public event EventHandler UserChanged;
        public event EventHandler UserUpdated;
        public Task SetUser(User user) => Task.CompletedTask;
        public void SetUserPlan(UserPlan userPlan) { }
        public void Clear(bool isUnauthenticated = true) { }
    }

    [Fact]
    public async Task AnMqttBrokerThatDoesNotAnswerIsLoggedNotThrownAndAPublishThenFails()
    {
        var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var calls = new List<(string, object[])>();
        using var client = new EvriLix.Infrastructure.MqttClient.MqttClient(SyncEngineDecisionTests.Recorder.For<IMelranexLogger>(calls));
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20));

        await client.ConnectAsync(new MqttBrokerResult { Endpoint = new Uri($"mqtts://localhost:{port}"), UserName = "u", Password = "p" }, "app-user", cts.Token);

        Assert.False(client.IsConnected);
        Assert.Contains(calls, c => c.Item1 == "Error" && (string)c.Item2[0] == "MQTT: fail on connect");
        await Assert.ThrowsAnyAsync<Exception>(() => client.PublishAsync("topic", new { a = 1 }));
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task ANotificationCenterEventForThisAppUserReachesTheHandlerThatItsTypeNames()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<MediatorModule>();
        builder.RegisterType<Granted>().AsSelf().As<IRequestHandler<LockerAccessGranted>>().SingleInstance();
        builder.RegisterType<ItemCreateNotificationHandler>().As<IItemCreateNotificationHandler>();
        using var container = builder.Build();
        var broker = new Broker();
        var user = new SignedIn();
        var logger = SyncEngineDecisionTests.Recorder.For<IMelranexLogger>(new List<(string, object[])>());
        var client = new NotificationCenterClient(broker, new NotificationCenterHistory(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"), logger),
            user, SyncEngineDecisionTests.Recorder.For<IApiClient>(new List<(string, object[])>()), container, logger);
        await client.OnUserChanged();
        var locker = Guid.NewGuid();
        string Message(string target) => "{\"message\":{\"data\":{\"event\":{\"type\":\"item_create\",\"attributes\":{\"item_id\":\"" + locker +
            "\"}},\"metadata\":{\"message_id\":\"m1\",\"target_uid\":\"" + target + "\"}}}}";

        broker.Receive(Message("someone-else"));
        Assert.Empty(container.Resolve<Granted>().Lockers);

        broker.Receive(Message(UniqueMachineUserIdGenerator.GetUniqueAppUserId(user.User)));
        Assert.Equal(new[] { locker }, container.Resolve<Granted>().Lockers);
        Assert.Equal(new[] { "ack", "delivered" }, broker.Published.OrderBy(t => t));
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

    private sealed class Groups(params Guid[] ids) : IOrganizationGroupsManager
    {
        public VaultGroupItem[] UserGroups { get; } = ids.Select(id => new VaultGroupItem { Id = id }).ToArray();
        public Task<EvriLix.Core.Functional.Result> FetchUserGroups() => throw new NotImplementedException();
        public EvriLix.Data.Models.Organization.OrganizationGroup[] GetModifiedGroups() => throw new NotImplementedException();
    }

    [Fact]
    public async Task AnItemUpdateOfOneOfTheUsersGroupsIsPublishedAsAGroupUpdateAndAnyOtherItemAsAnItemUpdate()
    {
        var calls = new List<(string, object[])>();
        var group = Guid.NewGuid();
        var item = Guid.NewGuid();
        var handler = new ItemUpdateNotificationHandler(SyncEngineDecisionTests.Recorder.For<IMediator>(calls), new Groups(group));
        Event Update(Guid id) => new() { Attributes = new Attributes { ItemId = id } };

        await handler.ProcessEvent(Update(Guid.Empty));
        Assert.Empty(calls);

        await handler.ProcessEvent(Update(group));
        await handler.ProcessEvent(Update(item));
        Assert.Equal(group, Assert.IsType<GroupItemUpdated>(calls[0].Item2[0]).GroupId);
        Assert.Equal(item, Assert.IsType<ItemUpdateEventReceived>(calls[1].Item2[0]).UpdatedItemId);
        Assert.Equal(2, calls.Count);
    }

    /// <summary>The first read of a stored value loads the vault's option item, applies it to the user's settings, saves them and tells the app.</summary>
    [Fact]
    public async Task SettingsUpdater_FirstRead_AppliesTheVaultValuesToTheUserSettings()
    {
        var settings = new EvriLix.Data.UserSettings(7) { AutoLockTimeoutMinutes = 5 };
        var calls = new List<object>();
        var currentUser = new CurrentUser(SysTrayTests.Recorder.For<EvriLix.Core.Contracts.IUserSettingsManager>(new List<object>()));
        currentUser.SetUser(new User { Id = 7, Uuid = Guid.NewGuid() });
        var stored = new[] { new StorageValue { Key = "share_stats", Value = "true" }, new StorageValue { Key = "auto_lock_timeout_minutes", Value = "15" } };
        var updater = new EvriLix.Infrastructure.Settings.SettingsUpdater(currentUser,
            SysTrayTests.Recorder.For<EvriLix.Core.Keys.IItemKeyService>(calls, new() { ["GetOptionItem"] = Task.FromResult(EvriLix.Core.Functional.Result.Ok(stored)) }),
            SysTrayTests.Recorder.For<EvriLix.Core.Keys.IKeyMigrationStatusService>(calls, new() { ["get_IsMigrating"] = false }),
            SysTrayTests.Recorder.For<EvriLix.Core.Contracts.IUserSettingsManager>(calls, new() { ["GetUserSettings"] = settings }),
            new EvriLix.Infrastructure.Settings.StorageValueManager(SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>())),
            SysTrayTests.Recorder.For<EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainManager>(calls),
            SysTrayTests.Recorder.For<IMelranexLogger>(calls));

        var value = await updater.GetStorageValue("share_stats");

        Assert.Equal("true", value.Value.Value);
        Assert.True(settings.ShareStats);
        Assert.Equal(15, settings.AutoLockTimeoutMinutes);
        Assert.Equal(new object[] { "add_OptionItemUpdated", "Save", "UserSettingsRetrieved" }, calls);
    }

    /// <summary>UserKeyService's remote key chain is the first active identity this client can read; with only an identity of a newer major version it is the legacy key chain, marked legacy.</summary>
    [Fact]
    public async Task ApiUserKeys_ActiveKeyChain_IsTheFirstReadableIdentity_ElseTheLegacyKeyChain()
    {
        EvriLix.Infrastructure.Api.Contracts.VaultIdentity Identity(string version) =>
            new() { Id = Guid.NewGuid(), Keys = new[] { new EvriLix.Infrastructure.Api.Contracts.IdentityKey { Id = Guid.NewGuid(), Version = version } } };
        var legacy = new EvriLix.Infrastructure.Api.Contracts.ApiKeyChain(Guid.NewGuid(), null, null, null, "XChaCha20-Poly1305-IETF", true, DateTime.Now, "1.1.0");
        var answers = new Dictionary<string, object>
        {
            ["GetUserIdentities"] = Task.FromResult(new[] { Identity("2.0.0"), Identity("1.2.0") }),
            ["GetUserActiveKeyChains"] = Task.FromResult(new[] { legacy }),
        };
        var keys = new EvriLix.Infrastructure.Keys.ApiUserKeyService(SysTrayTests.Recorder.For<EvriLix.Infrastructure.Contracts.IInfraApiClient>(new List<object>(), answers));

        var active = await keys.GetActive(default);
        Assert.Equal("1.2.0", active.Value.Version);
        Assert.False(active.Value.IsLegacy);

        answers["GetUserIdentities"] = Task.FromResult(new[] { Identity("2.0.0") });
        var fallback = await keys.GetActive(default);
        Assert.Same(legacy, fallback.Value);
        Assert.True(fallback.Value.IsLegacy);
    }

    /// <summary>A rejected keychain password PATCH throws, so the caller learns that the server kept the old keychain.</summary>
    [Fact]
    public async Task InfraApi_ARejectedPasswordUpdate_Throws()
    {
        var tokens = SysTrayTests.Recorder.For<EvriLix.Api.ITokenHandler>(new List<object>(), new()
        {
            ["GetClient"] = new System.Net.Http.HttpClient(new Rejecting()) { BaseAddress = new Uri("https://api.example/") },
        });
        var client = new EvriLix.Infrastructure.InfraApiClient(tokens, SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>()));

        await Assert.ThrowsAsync<System.Net.Http.HttpRequestException>(() =>
            client.UpdateUserPassword(new EvriLix.Data.Tray.Models.UserKeyChain { Guid = Guid.NewGuid() }, default));
    }

    private sealed class Rejecting : System.Net.Http.HttpMessageHandler
    {
        protected override Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new System.Net.Http.HttpResponseMessage(System.Net.HttpStatusCode.BadRequest) { Content = new System.Net.Http.StringContent("{}") });
    }

    /// <summary>When the API cannot fetch an item, the throwing lookup throws rather than answering null, which callers read as access removed.</summary>
    [Fact]
    public async Task ItemKeys_AFailedFetch_ThrowsFromTheThrowingLookup()
    {
        var api = SysTrayTests.Recorder.For<IApiClient>(new List<object>(), new()
        {
            ["GetItemById"] = Task.FromResult(EvriLix.Core.Functional.Result.Fail<VaultSharableItem>("offline")),
        });
        var items = new EvriLix.Infrastructure.Keys.ItemKeyService(null, api, null, null, null, null, null,
            SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>()));

        await Assert.ThrowsAsync<EvriLix.Api.ApiException>(() => items.GetApiItemOrThrow(Guid.NewGuid()));
    }

    /// <summary>An item's value is sealed with its own volume key (which only the item's key pair opens), and the value and editor
    /// signatures cover the Base64 text that the API is sent.</summary>
    [Fact]
    public void ItemValue_IsSealedWithItsVolumeKey_AndSignedOverItsBase64Text()
    {
        var user = Sodium.PublicKeyAuth.GenerateKeyPair();
        var chain = new EvriLix.Data.UnlockedKeyChain(new EvriLix.Data.Tray.Models.UserKeyChain { PublicKey = user.PublicKey },
            Melranex.SecureData.SecureValue.Create(user.PrivateKey));

        using var model = new EvriLix.Infrastructure.Keys.EncryptedItemValueManager().GetEncryptedValue(new { share_stats = true }, chain, chain);

        var base64 = Convert.ToBase64String(model.EncryptedValue);
        Assert.True(Sodium.PublicKeyAuth.VerifyDetached(model.ValueSignature, System.Text.Encoding.UTF8.GetBytes(base64), model.KeyPair.PublicKey));
        Assert.True(Sodium.PublicKeyAuth.VerifyDetached(model.EditorSignature, System.Text.Encoding.UTF8.GetBytes(base64), user.PublicKey));
        var value = EvriLix.Core.Functional.Cryptography.MySodium.SecretDecrypt(new EvriLix.Data.EncryptedData(model.EncryptedValue), model.VolumeKey.Buffer);
        Assert.Equal("{\"share_stats\":true}", System.Text.Encoding.UTF8.GetString(value));
    }

    private static (ConfigurationManager Manager, ItemContainerKeys Item, List<object> Calls) NewConfigurationManager(EvriLix.Core.Functional.Result upload)
    {
        var calls = new List<object>();
        var item = new ItemContainerKeys { ConfigVersion = "2.0.0" };
        var items = SysTrayTests.Recorder.For<EvriLix.Core.Keys.IItemKeyService>(calls, new Dictionary<string, object>
        {
            ["GetItem"] = Task.FromResult(EvriLix.Core.Functional.Result.Ok(item)),
            ["UpdateItem"] = Task.FromResult(upload),
        });
        var manager = new ConfigurationManager(SysTrayTests.Recorder.For<EvriLix.Core.LockerConfig.ILocalConfigurationStorage>(calls),
            SysTrayTests.Recorder.For<IApiClient>(calls), SysTrayTests.Recorder.For<ICurrentUser>(calls), items,
            SysTrayTests.Recorder.For<EvriLix.Data.Lockers.ITrayLockerManager>(calls),
            SysTrayTests.Recorder.For<EvriLix.Infrastructure.Configuration.Interfaces.IConfigDataDecryptor>(calls),
            SysTrayTests.Recorder.For<IMelranexLogger>(new List<object>()));
        return (manager, item, calls);
    }

    [Fact]
    public async Task ACryptoVersionUpdateRaisesTheServerItemThenReplacesTheTraysLocker()
    {
        var (manager, item, calls) = NewConfigurationManager(EvriLix.Core.Functional.Result.Ok());
        var locker = new EvriLix.Data.Lockers.Locker(Guid.NewGuid(), EvriLix.Data.Lockers.LockerType.Cloud, @"C:\L", DateTime.Now, 1, 2, default(AclEnum));

        Assert.True((await manager.UpdateCryptoVersion(locker)).Success);

        Assert.Equal("3.0.0", item.ConfigVersion);
        Assert.Equal(new object[] { "UpdateLocker", "RemoveLocker", "AddLocker" }, calls);
    }

    [Fact]
    public async Task AFailedUploadLeavesTheTraysLockerAsItWas()
    {
        var (manager, _, calls) = NewConfigurationManager(EvriLix.Core.Functional.Result.Fail("offline"));
        var locker = new EvriLix.Data.Lockers.Locker(Guid.NewGuid(), EvriLix.Data.Lockers.LockerType.Cloud, @"C:\L", DateTime.Now, 1, 2, default(AclEnum));

        Assert.Equal("offline", (await manager.UpdateCryptoVersion(locker)).Error);
        Assert.Empty(calls);
    }

    /// <summary>Without the service account's key a star rating and an NPS score (after the user's organisation lookup) both fail, logged and not thrown.</summary>
    [Fact]
    public async Task FeedbackToFirestore_WithoutServiceAccountKey_FailsAndLogs()
    {
        var calls = new List<object>();
        var currentUser = new CurrentUser(SysTrayTests.Recorder.For<EvriLix.Core.Contracts.IUserSettingsManager>(new List<object>()));
        var organizations = SysTrayTests.Recorder.For<EvriLix.Core.Contracts.IOrganizationInfoGrpcService>(calls,
            new() { ["GetOrganizationInfo"] = Task.FromResult<EvriLix.Data.Models.Organization.OrganizationInfo>(null) });
        var feedback = new EvriLix.Infrastructure.Feedback.FeedbackToFirestore(SysTrayTests.Recorder.For<IMelranexLogger>(calls), organizations, currentUser);

        var sent = await feedback.SubmitFeedback(5, "fine");
        var nps = await feedback.SubmitNps(9, null);

        Assert.False(sent.Success);
        Assert.False(nps.Success);
        Assert.NotEmpty(nps.Error);
        Assert.Equal(new object[] { "Error", "Error" }, calls);
    }
}
