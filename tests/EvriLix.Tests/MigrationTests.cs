using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using EvriLix.Cloud.Enum;
using EvriLix.Cloud.Models;
using EvriLix.Core.Functional;
using EvriLix.Core.Messages;
using EvriLix.Core.Migration;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Migration.Services;
using Xunit;

namespace EvriLix.Tests;

public class MigrationTests
{
    public class Lockers : DispatchProxy
    {
        public Locker[] All;

        protected override object Invoke(MethodInfo method, object[] args) => method.Name == "get_Lockers" ? All : null;
    }

    private sealed class Window : ILockerMigrationUiService
    {
        public readonly TaskCompletionSource<(Locker[], LockersMigrationType)> Shown = new();
        public Task ShowMigrationWindow(Locker[] lockersToMigrate, LockersMigrationType lockersMigrationType)
        {
            Shown.SetResult((lockersToMigrate, lockersMigrationType));
            return Task.CompletedTask;
        }
        public Task HandleMigrationStarted() => Task.CompletedTask;
        public Task HandleMigrationFinished(bool success) => Task.CompletedTask;
        public Task HandleSingleLockerMigrationStarted(Guid lockerId) => Task.CompletedTask;
        public Task HandleSingleLockerMigrationFinished(Guid lockerId) => Task.CompletedTask;
        public readonly List<int> Progress = new();
        public Task UpdateSingleLockerMigrationProgress(Guid lockerId, int progress) { Progress.Add(progress); return Task.CompletedTask; }
    }

    public class Answering : DispatchProxy
    {
        public Func<object[], object> Answer;

        public static T For<T>(Func<object[], object> answer) where T : class
        {
            var proxy = Create<T, Answering>();
            ((Answering)(object)proxy).Answer = answer;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args) => Answer(args);
    }

    private sealed class Migration(bool running) : ILockerMigrationService
    {
        public readonly List<Locker[]> Started = new();
        public bool IsMigrationRunning() => running;
        public Task MigrateLockers(Locker[] lockersToMigrate) { Started.Add(lockersToMigrate); return Task.CompletedTask; }
    }

    private static Locker Make(LockerType type, int cryptoVersion) =>
        new(Guid.NewGuid(), type, "/l", DateTime.UtcNow, 1, cryptoVersion, default);

    private static MigrationStartService Start(Window window, Migration migration, params Locker[] lockers)
    {
        var manager = DispatchProxy.Create<ITrayLockerManager, Lockers>();
        ((Lockers)(object)manager).All = lockers;
        return new MigrationStartService(manager, window, migration);
    }

    [Theory]
    [InlineData(1, 2, LockersMigrationType.AllLocked)]
    [InlineData(1, 1, LockersMigrationType.V1Locked)]
    [InlineData(2, 2, LockersMigrationType.V2Locked)]
    public async Task OlderCloudLockersOpenTheMigrationWindowWithTheirType(int first, int second, LockersMigrationType expected)
    {
        var window = new Window();
        var migration = new Migration(false);
        var v1 = Make(LockerType.Cloud, first);
        var v2 = Make(LockerType.Cloud, second);

        Start(window, migration, v1, v2, Make(LockerType.Cloud, 3), Make(LockerType.Local, 3)).CheckLockersAndAskUser();

        var (shown, type) = await window.Shown.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(new[] { v1, v2 }, shown);
        Assert.Equal(expected, type);
        // The window's start button starts the migration, not the prompt.
        Assert.Empty(migration.Started);
    }

    /// <summary>A v1 locker's migration: its download's progress, as the sync client manager hands it on from the core's sync,
    /// fills the first 60% of the bar; the remote delete, both version updates and the reconcile move it on to 100.</summary>
    [Fact]
    public async Task AV1LockersDownloadProgressReachesTheWindowThroughTheSyncClientManager()
    {
        var locker = Make(LockerType.Cloud, 1);
        var manager = new EvriLix.Cloud.NLSync.NLSyncClientManager(Answering.For<EvriLix.Cloud.RalveRia.INLCoreTemporaryFacadeService>(args =>
        {
            ((Action<EvriLix.Cloud.RalveRia.Data.RalveRiaLockerSyncStatusReportUnit>)args[1])(new(locker.LockerId, 50,
                new EvriLix.Cloud.RalveRia.Data.RalveRiaSyncFileStatusReportUnit { Path = "a.txt", FileSize = 1, ProgressPercent = 100 }));
            return Task.FromResult(Result.Ok(new EvriLix.Core.Communication.Models.NLCloudSyncResult()));
        }));
        var mediator = Answering.For<MediatR.IMediator>(args =>
        {
            switch (args[0])
            {
                case QueueSyncLockerWithCallback sync: return manager.SyncFolder(null, sync.Locker).ContinueWith(_ => sync.Callback(Result.Ok(sync.Locker)));
                case QueueConvertLocker convert: convert.Callback(Result.Ok(convert.Locker)); break;
                case QueueReconcile reconcile: reconcile.Callback(Result.Ok()); break;
            }
            return Task.CompletedTask;
        });
        var configuration = SysTrayTests.Recorder.For<EvriLix.Infrastructure.Configuration.Interfaces.IConfigurationManager>(new List<object>(),
            new Dictionary<string, object> { ["UpdateCryptoVersion"] = Task.FromResult(Result.Ok()) });
        var window = new Window();

        await new LockerV1MigrationService(configuration, manager, window, mediator).MigrateV1Locker(locker);

        Assert.Equal(new[] { 30, 70, 80, 90, 100 }, window.Progress);
    }

    [Fact]
    public async Task AMigrationEndsEvenWhenTheWindowCantBeToldItFinished()
    {
        var window = SysTrayTests.Recorder.For<ILockerMigrationUiService>(new List<object>(),
            new Dictionary<string, object> { ["HandleMigrationFinished"] = Task.FromException(new InvalidOperationException()) });
        var service = new LockerMigrationService(null, null, window);

        await Assert.ThrowsAsync<InvalidOperationException>(() => service.MigrateLockers(Array.Empty<Locker>()));
        Assert.False(service.IsMigrationRunning());
    }

    [Fact]
    public async Task NoWindowWhileAMigrationRunsOrWithNoOlderCloudLocker()
    {
        var window = new Window();
        Start(window, new Migration(true), Make(LockerType.Cloud, 1)).CheckLockersAndAskUser();
        Start(window, new Migration(false), Make(LockerType.Cloud, 3), Make(LockerType.Local, 1)).CheckLockersAndAskUser();

        await Task.Delay(200);
        Assert.False(window.Shown.Task.IsCompleted);
    }

    [Fact]
    public async Task TheFirstLockerUpdateAfterTheMasterPasswordAsksAboutOlderLockers()
    {
        var window = new Window();
        var manager = new EvriLix.Migration.ProcessManagers.UnlockProcessManager(Start(window, new Migration(false), Make(LockerType.Cloud, 1)),
            SyncEngineDecisionTests.Recorder.For<EvriLix.FeatureToggle.Interfaces.IEvriLixFeatureConfig>(new List<(string, object[])>()));

        await manager.Handle(new LockersUpdated(Array.Empty<LockerWithErrors>()), default);
        await Task.Delay(200);
        Assert.False(window.Shown.Task.IsCompleted);

        await manager.Handle(new EvriLix.Data.Tray.Events.MasterPasswordEntered(), default);
        await manager.Handle(new LockersUpdated(Array.Empty<LockerWithErrors>()), default);
        var (_, type) = await window.Shown.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(LockersMigrationType.V1Locked, type);
    }

    [Fact]
    public void WhileALockerMigrates_OnlyTheMigrationsOwnQueueItemsRun()
    {
        var answers = new Dictionary<string, object> { ["IsMigrationRunning"] = false };
        var validator = new MigrationQueueItemValidator(SysTrayTests.Recorder.For<ILockerMigrationService>(new List<object>(), answers));

        Assert.True(validator.IsValid(new QueueItem { Origin = ItemOrigin.Default }));
        answers["IsMigrationRunning"] = true;
        Assert.False(validator.IsValid(new QueueItem { Origin = ItemOrigin.Default }));
        Assert.True(validator.IsValid(new QueueItem { Origin = ItemOrigin.Migration }));
    }

    /// <summary>The sign-in chain's legacy-keys step: a key chain older than 1.2.0 has the app show its legacy-keys screen and
    /// stops the chain; a current one passes once checked, until sign-out.</summary>
    [Fact]
    public async Task LegacyKeysStep_AnOlderKeyChainShowsTheLegacyKeysScreen_ACurrentOnePassesUntilSignOut()
    {
        var calls = new List<object>();
        var keyChain = new EvriLix.Data.Tray.Models.UserKeyChain { Version = "1.1.9" };
        var service = new LegacyKeysService(SysTrayTests.Recorder.For<EvriLix.Api.Contracts.IApiClient>(calls),
            SysTrayTests.Recorder.For<EvriLix.Core.Keys.IItemKeyService>(calls, new() { ["ItemsOfTypeExist"] = Task.FromResult(true) }),
            SysTrayTests.Recorder.For<EvriLix.Logging.Interfaces.IMelranexLogger>(new List<object>()),
            SysTrayTests.Recorder.For<EvriLix.Data.Contracts.Auth.IAuthScreenActivatorGrpcService>(calls),
            SysTrayTests.Recorder.For<EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState.IMooseAppCurrentStateContextSetter>(calls),
            SysTrayTests.Recorder.For<MediatR.IMediator>(calls),
            SysTrayTests.Recorder.For<EvriLix.Data.Tray.Contracts.Grpc.IGrpcRequestTrayWrapper>(calls));
        var step = new EvriLix.Migration.Services.AuthChainHandlers.LegacyKeysChainHandler(service,
            SysTrayTests.Recorder.For<EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainManager>(new List<object>(), new() { ["get_KeyChain"] = keyChain }));

        Assert.False(step.Handle());
        Assert.Equal(new object[] { "RunInBackground" }, calls);
        Assert.False(step.Handle());

        keyChain.Version = "1.10.0";
        step.Handle();
        Assert.True(step.Handle());

        await service.Handle(new EvriLix.Data.Tray.Events.UserUnauthenticatedMessage(), default);
        Assert.False(service.AreLegacyKeysMigrated);
    }
}
