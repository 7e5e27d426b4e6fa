using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using EvriLix.Authentication;
using EvriLix.Encryption;
using EvriLix.Shared;
using EvriLix.Shared.Services.ApiClient.Handlers;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using Melranex.SecureData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 035: the user's key pair: created under the master password and the recovery key, it unlocks with the master
/// password and refuses a wrong one, and a changed master password (through the recovery key) unlocks it afterwards.
/// </summary>
public class AuthenticationTests
{
    private sealed class SignedInUser(UserSubscriptionType subscription = UserSubscriptionType.Freemium) : ICurrentUserProvider, EvriLix.Shared.Contracts.Users.ICurrentUserProvider
    {
        public User User { get; } = new()
        {
            Id = 1,
            CreatedAt = DateTimeOffset.UnixEpoch,
            UpdatedAt = DateTimeOffset.UnixEpoch,
            Salt = RandomNumberGenerator.GetBytes(16),
            Uuid = Guid.NewGuid(),
            Email = "user@example.com",
            CloudUri = "https://example.com",
            Subscription = new UserSubscription { Type = subscription, TerminatesAt = null, CanBeUpgraded = true },
        };
    }

    private sealed class IdentityApi : IKeyPairApiService
    {
        public VaultIdentityRequest Created;

        public Task<VaultIdentityResponse[]> GetUserIdentitiesSilent(CancellationToken token = default) => throw new NotSupportedException();

        public Task<VaultIdentityResponse[]> CreateUserIdentity(VaultIdentityRequest identity, CancellationToken token = default)
        {
            Created = identity;
            return Task.FromResult(Array.Empty<VaultIdentityResponse>());
        }

        public Task UpdateUserIdentity(VaultIdentityUpdateRequest identity, DateTimeOffset dateOffset, CancellationToken token = default) => Task.CompletedTask;
    }

    private sealed class ServerTime : IServerTimeService
    {
        public bool IsTimeInSync => true;

        public DateTimeOffset GetServerTime() => DateTimeOffset.UtcNow;

        public Task InitializeServerTime() => Task.CompletedTask;
    }

    private static SecureValue Secret(string text) => SecureValue.CreateAndDisposeSource(Encoding.UTF8.GetBytes(text));

    private static (UserKeyPairManager Manager, UserKeyPairUpdateService Update, IdentityApi Api) NewManager()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<EncryptionModule.V4>();
        var sodium = builder.Build().Resolve<ISodium>();
        var user = new SignedInUser();
        var api = new IdentityApi();
        var update = new UserKeyPairUpdateService(user, sodium, api, new ServerTime());
        var manager = new UserKeyPairManager(
            new UserKeyPairCreateService(user, sodium, api),
            update,
            null,
            NullLogger<UserKeyPairManager>.Instance,
            sodium);
        return (manager, update, api);
    }

    private static UserKeyPair Locked(UserKeyPair keyPair) => new(
        keyPair.Id, keyPair.PublicKey, keyPair.EncryptedPrivateKey, keyPair.EncryptedRecoveryKey, keyPair.Salt,
        keyPair.DataEncryptionKeyInfo, keyPair.UpdatedAt, keyPair.Version);

    [Fact]
    public async Task KeyPair_CreatedWithAMasterPassword_UnlocksWithIt_AndRefusesAWrongOne()
    {
        var (manager, _, api) = NewManager();

        await manager.CreateNewKeyPair(Secret("recovery-key"), Secret("master-password"));

        Assert.NotNull(api.Created);
        Assert.True(manager.VerifyMasterKey(Secret("master-password")));
        Assert.False(manager.VerifyMasterKey(Secret("wrong-password")));
        Assert.True(manager.VerifyRecoveryKey(Secret("recovery-key")));
        Assert.False(manager.VerifyRecoveryKey(Secret("master-password")));

        Assert.True(manager.IsKeyPairUnlocked());
        manager.LockKeyPair();
        Assert.ThrowsAny<Exception>(() => manager.UnlockKeyPair(Secret("wrong-password")));
        Assert.False(manager.IsKeyPairUnlocked());
        manager.UnlockKeyPair(Secret("master-password"));
        Assert.True(manager.IsKeyPairUnlocked());
    }

    [Fact]
    public async Task NewMasterPassword_SetThroughTheRecoveryKey_UnlocksTheKeyPair()
    {
        var (manager, update, _) = NewManager();
        await manager.CreateNewKeyPair(Secret("recovery-key"), Secret("master-password"));

        var updated = await update.UpdateMasterKey(Secret("recovery-key"), Secret("new-password"), manager.KeyPair);
        var (reloaded, _, _) = NewManager();
        reloaded.InitializeKeyPair(Locked(updated));

        Assert.False(reloaded.VerifyMasterKey(Secret("master-password")));
        reloaded.UnlockKeyPair(Secret("new-password"));
        Assert.True(reloaded.IsKeyPairUnlocked());
    }

    private sealed class Answer(HttpStatusCode status) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(status));
    }

    [Fact]
    public async Task V3_AnUnauthorizedAnswer_LogsTheUserOutAndAsksForARestart()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<SharedModule.V3>();
        builder.RegisterModule<AuthenticationModule.V3>();
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
        builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
        // What the logout chain clears, recorded in order.
        var calls = new List<object>();
        T Fake<T>() where T : class => SysTrayTests.Recorder.For<T>(calls);
        builder.RegisterInstance(Fake<IUserKeyPairManager>());
        builder.RegisterInstance(Fake<ITokenManager>());
        builder.RegisterInstance(Fake<ICurrentUserManager>());
        builder.RegisterInstance(Fake<ISyncRootRegistrar>());
        builder.RegisterInstance(Fake<IFileTreeVersionManager>());
        builder.RegisterInstance(Fake<IJobClearer>());
        builder.RegisterInstance(Fake<IUserNotificationService>());
        builder.RegisterInstance(Fake<IAppRestarter>());
        builder.RegisterInstance(Fake<IExceptionHandler<LogoutChain>>());
        using var container = builder.Build();
        var handler = container.Resolve<UnauthorizedHandler>();
        handler.InnerHandler = new Answer(HttpStatusCode.Unauthorized);

        using var client = new HttpClient(handler);
        await client.GetAsync("http://localhost/user");

        Assert.Equal(new object[] { "ClearKeyPair", "DeleteTokens", "ClearCurrentUser", "Disconnect", "Cleanup", "ClearFinished", "Suspend", "RequestRestart" }, calls);
    }

    [Fact]
    public async Task V3LoginChecks_RefuseATrialSubscription_AsABusinessUser()
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<AuthenticationModule.V3>();
        var validators = builder.Build().ComponentRegistry
            .RegistrationsFor(new Autofac.Core.TypedService(typeof(IUserValidator)))
            .Select(registration => registration.Activator.LimitType);
        Assert.Contains(typeof(EvriLix.Authentication.Services.UserValidators.BusinessUserValidator), validators);

        Assert.True(await new EvriLix.Authentication.Services.UserValidators.BusinessUserValidator(new SignedInUser()).Validate());
        var trial = new EvriLix.Authentication.Services.UserValidators.BusinessUserValidator(new SignedInUser(UserSubscriptionType.SubscriptionTrial));
        Assert.False(await trial.Validate());
        Assert.Equal(AppState.Business, trial.AssociatedAppState);
    }

    private sealed class States : IApplicationStateManager
    {
        public AppState CurrentState { get; private set; }
        public Task ChangeStateWhenAll(AppState appState) => Task.FromResult(CurrentState = appState);
        public Task ChangeSyncState(SyncState syncState, bool isActive) => Task.CompletedTask;
    }

    /// <summary>
    /// The welcome (set-up) screen answers LoggedInNotUnlocked: a new user without a key pair gets it, a legacy user
    /// whose keys are not migrated yet does not.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task V3SignIn_WithoutAKeyPair_IsTheSetUpState_UnlessLegacyKeysAwaitMigration(bool legacyUser)
    {
        var builder = new ContainerBuilder();
        builder.RegisterModule<AuthenticationModule.V3>();
        builder.RegisterInstance(NullLoggerFactory.Instance).As<ILoggerFactory>();
        builder.RegisterGeneric(typeof(Logger<>)).As(typeof(ILogger<>));
        var calls = new List<object>();
        T Fake<T>(params (string, object)[] returns) where T : class =>
            SysTrayTests.Recorder.For<T>(calls, returns.ToDictionary(r => r.Item1, r => r.Item2));
        builder.RegisterInstance(Fake<ITokenManager>(("RetrieveTokens", (OneOf.OneOf<OneOf.Types.Success, OneOf.Types.NotFound>)new OneOf.Types.Success())));
        builder.RegisterInstance(Fake<ICurrentUserManager>(("LoadUser", Task.FromResult<SuccessOrUnauthorized>(new OneOf.Types.Success()))));
        builder.RegisterInstance(Fake<IUserKeyPairManager>(("LoadKeyPair", Task.FromResult(KeyPairLoadResult.GetNoIdentity())), ("IsKeyPairInitialized", false)));
        builder.RegisterInstance(Fake<ILegacyContainersService>(("LegacyKeychainExists", Task.FromResult(legacyUser))));
        builder.RegisterInstance(Fake<MediatR.IMediator>());
        builder.RegisterInstance(Fake<ILoginChain>());
        builder.RegisterInstance(Fake<IMigrationModeResolver>());
        builder.RegisterInstance(Fake<IKeyValueStorageService>());
        builder.RegisterInstance(Fake<IItemsRepository>());
        builder.RegisterInstance(new SignedInUser()).AsImplementedInterfaces();
        var states = new States();
        builder.RegisterInstance(states).As<IApplicationStateManager>();
        using var container = builder.Build();

        await container.Resolve<IAuthHandler>().Authenticate();

        Assert.Equal(!legacyUser, states.CurrentState == AppState.LoggedInNotUnlocked);
    }
}
