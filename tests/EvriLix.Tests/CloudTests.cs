using System;
using System.Collections.Generic;
using System.Linq;
using EvriLix.Cloud.Helpers;
using EvriLix.Cloud.RalveRia.Data.Converters;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Cloud.Service;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Events.Cloud;
using MediatR;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 049: the sync core's results as the error helper makes them from the core's errors. (The locker delete's retries
/// wait on Constants, whose Windows folder paths do not initialize on Linux.)
/// </summary>
public class CloudTests
{
    [Fact]
    public void The_core_reports_success_by_giving_no_error_and_failure_with_its_code()
    {
        var helper = new RalveRiaErrorHelper();

        Assert.True(helper.ConvertToRalveRiaResult(null).Success);
        var failed = helper.ConvertToRalveRiaResult(new ralveria_bridge.ErrorInfo(102020, "checksum"));
        Assert.False(failed.Success);
        Assert.Equal(102020, failed.Error.Code);
        Assert.True(helper.IsChecksumError(failed.Error.Code));
    }

    [Fact]
    public void A_lockers_contents_become_the_cloud_file_list_and_one_failed_file_fails_the_sync_result()
    {
        var converter = new RalveRiaDataConverter(new RalveRiaErrorHelper());
        var offloaded = new RalveRiaFileInfo { Id = Guid.NewGuid(), Path = "a.txt", FileStatus = FileStatus.Offloaded };
        var failed = new RalveRiaFileInfo { Path = "b.txt", FileStatus = FileStatus.Failed,
            Error = new RalveRiaError { Category = RalveRiaErrorCategory.External, Code = 1100001, Details = "refused" } };

        var result = converter.ConvertSyncResultToLegacyFormat(
            new RalveRiaCloudContentsResult { Success = false, Files = new[] { offloaded, failed } }, "L");

        Assert.False(result.Success);
        Assert.Equal(new[] { offloaded.Id.ToString(), null }, result.Value.Files.Select(f => f.Id));
        Assert.Equal(offloaded.Id.ToString(), ((EvriLix.Core.Communication.Models.NLCloudOffloadedItem)Assert.Single(result.Value.Offloads)).Id);
        Assert.Equal((ErrorCategoryEnum?)ErrorCategoryEnum.Api, result.Value.ErrorCategory);
        Assert.Equal((1100001, "refused"), (result.Value.Files[1].Error.Code, result.Value.Files[1].Error.Message));

        // Back in the core's form the error keeps its category; the code is not carried back.
        var back = converter.ConvertLegacySyncResultToCloudContentsResult(result.Value);
        Assert.Equal(RalveRiaErrorCategory.External, back.Error.Category);
        Assert.Equal(Guid.Empty, back.Files[1].Id);
    }

    [Fact]
    public void A_lockers_status_follows_its_files_and_folders_do_not_count()
    {
        LockerStatus StatusOf(bool success, params (CloudItemType Type, FileStatus File, SyncStatus Sync)[] files) =>
            new StatusConvertHelper().GetLockerStatus(new RalveRiaCloudContentsResult
            {
                Success = success,
                Files = files.Select(f => new RalveRiaFileInfo { Type = f.Type, FileStatus = f.File, SyncStatus = f.Sync }).ToArray()
            });

        Assert.Equal(LockerStatus.Error, StatusOf(false));
        Assert.Equal(LockerStatus.Synced, StatusOf(true, (CloudItemType.Directory, FileStatus.Failed, SyncStatus.Pushing)));
        Assert.Equal(LockerStatus.HyperSynced, StatusOf(true, (CloudItemType.File, FileStatus.Encrypted, SyncStatus.Pushing)));
        Assert.Equal(LockerStatus.Mixed, StatusOf(true, (CloudItemType.File, FileStatus.Encrypted, SyncStatus.Operational), (CloudItemType.File, FileStatus.Synced, SyncStatus.Offloaded)));
        Assert.Equal(LockerStatus.Uploading, StatusOf(true, (CloudItemType.File, FileStatus.Synced, SyncStatus.Pushing), (CloudItemType.File, FileStatus.Synced, SyncStatus.Operational)));
        Assert.Equal(LockerStatus.Error, StatusOf(true, (CloudItemType.File, FileStatus.Failed, SyncStatus.Uploaded)));
    }

    [Fact]
    public async System.Threading.Tasks.Task A_cloud_locker_whose_path_is_too_long_is_not_made_local_and_its_name_is_reported()
    {
        var published = new List<object>();
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var service = new LockerDownloadCloudService(Fake<EvriLix.Core.Contracts.ILockerService>(),
            Fake<EvriLix.Data.Contracts.IConnectivityClient>(new Dictionary<string, object> { ["IsInternetConnectionAvailable"] = System.Threading.Tasks.Task.FromResult(true) }),
            Fake<EvriLix.Data.Contracts.IErrorMessageService>(), Fake<EvriLix.Core.Keys.IItemKeyService>(), Fake<ITrayLockerManager>(),
            SysTrayTests.Recorder.For<IMediator>(published), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>());
        var name = new string('n', 260);

        var result = await service.DownloadLocker(new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\L\" + name, DateTime.Now, 1, 3, default(AclEnum)));

        Assert.False(result.Success);
        Assert.Equal(name, Assert.IsType<InvalidLockerNameLengthFound>(Assert.Single(published)).LockerName);
    }

    [Fact]
    public void Trash_bin_files_older_than_the_retention_period_are_deleted_for_good_without_notice()
    {
        var parentId = Guid.NewGuid();
        var expired = new RalveRiaTreeMetadataNodeInfo { Id = Guid.NewGuid(), DeletionDate = DateTime.Now.AddDays(-31) };
        var recent = new RalveRiaTreeMetadataNodeInfo { Id = Guid.NewGuid(), DeletionDate = DateTime.Now.AddDays(-1) };
        var published = new List<object>();
        AutoDeleteService ServiceFor(int retentionDays) => new AutoDeleteService(
            SysTrayTests.Recorder.For<ICurrentUser>(new List<object>(), new Dictionary<string, object> { ["get_User"] = new User { TrashBinRetentionPeriod = retentionDays } }),
            SysTrayTests.Recorder.For<IMediator>(published));

        ServiceFor(30).CheckForAutoDeletion(new[] { expired, recent }, parentId);

        var deletion = Assert.IsType<FilesHardDeleteRequired>(Assert.Single(published));
        Assert.False(deletion.NotifyUser);
        var request = Assert.Single(deletion.FilesToHardDelete);
        Assert.Equal((expired.Id, parentId), (request.FileId, request.ParentId));

        // A retention period of 0 keeps every file.
        published.Clear();
        ServiceFor(0).CheckForAutoDeletion(new[] { expired }, parentId);
        Assert.Empty(published);
    }

    [Fact]
    public void The_sync_tools_reply_is_read_by_its_type_name_and_an_unknown_name_reads_as_Unknown()
    {
        var reply = Newtonsoft.Json.JsonConvert.DeserializeObject<EvriLix.Cloud.NLSync.DataContracts.NLCloudResponse>(
            "{\"type\":\"syncResult\",\"success\":false,\"errorMessage\":\"x\"}");
        Assert.Equal(EvriLix.Cloud.Enums.NLCloudResponseType.SyncResult, reply.Type);
        Assert.False(reply.Success);

        var unknown = Newtonsoft.Json.JsonConvert.DeserializeObject<EvriLix.Cloud.NLSync.DataContracts.NLCloudResponse>("{\"type\":\"later\"}");
        Assert.Equal(EvriLix.Cloud.Enums.NLCloudResponseType.Unknown, unknown.Type);
    }

    [Fact]
    public void The_tray_shows_the_most_urgent_state_of_the_cloud_lockers()
    {
        Locker Cloud(LockerStatus status) => new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\L", DateTime.Now, 1, 3, default(AclEnum)) { SyncStatus = status };
        LockerStatus Aggregated(params Locker[] lockers) => AggregatedStatusHelper.GetAggregatedSyncStatus(lockers).Status;
        var local = new Locker(Guid.NewGuid(), LockerType.Local, @"C:\M", DateTime.Now, 1, 3, default(AclEnum)) { SyncStatus = LockerStatus.Offline };

        Assert.Equal(LockerStatus.Offline, Aggregated(Cloud(LockerStatus.Syncing), Cloud(LockerStatus.Offline)));
        // A sync error shows only while nothing syncs; it is the tray icon's Warning.
        Assert.Equal(LockerStatus.Warning, Aggregated(Cloud(LockerStatus.Error), Cloud(LockerStatus.Synced)));
        Assert.Equal(LockerStatus.Syncing, Aggregated(Cloud(LockerStatus.Error), Cloud(LockerStatus.Syncing)));
        // Local lockers don't count: no cloud lockers is up to date.
        Assert.Equal(LockerStatus.Synced, Aggregated(local, null));
        Assert.Equal(LockerStatus.NoStatus, Aggregated(Cloud(LockerStatus.Synced), Cloud(LockerStatus.Pending)));
    }

    [Fact]
    public async System.Threading.Tasks.Task A_queued_legacy_locker_migration_runs_through_the_tray_cloud_service_which_reports_the_legacy_sync()
    {
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\L", DateTime.Now, 1, 2, default(AclEnum));
        var migrated = new List<Locker>();
        var facade = Fake<EvriLix.Cloud.RalveRia.INLCoreTemporaryFacadeService>(new Dictionary<string, object>
            { ["MigrateV2Locker"] = System.Threading.Tasks.Task.FromResult(EvriLix.Core.Functional.Result.Fail("refused")) });
        var taskManager = new EvriLix.Core.Functional.TaskManager();
        var cloudService = new CloudSystrayService(Fake<EvriLix.Core.Contracts.IMessageGrpcService>(), Fake<IMediator>(),
            new LockerMigrationCloudService(facade, Fake<EvriLix.Logging.Interfaces.IMelranexLogger>()),
            Fake<EvriLix.Cloud.RalveRia.Interfaces.INLCoreInitializer>(), taskManager, Fake<ITrayLockerManager>(),
            Fake<EvriLix.Cloud.Queue.Commands.Abstract.ILockerDeleteCommandHandler>(), Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.ICreateLockerHandler>(),
            Fake<EvriLix.Core.Keys.IItemKeyService>(), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>());
        var legacySync = new System.Threading.Tasks.TaskCompletionSource<bool>();
        cloudService.LegacyLockerSyncCompleted += (s, success) => legacySync.TrySetResult(success);
        var queue = new EvriLix.Cloud.Queue.Services.CloudQueueService(
            Fake<ITrayLockerManager>(new Dictionary<string, object> { ["get_Lockers"] = new[] { locker } }),
            Fake<EvriLix.Cloud.Contracts.IConnectivityService>(new Dictionary<string, object> { ["CheckConnection"] = System.Threading.Tasks.Task.FromResult(true) }),
            cloudService, Fake<IMediator>(), cloudService, taskManager, null, Fake<EvriLix.Logging.Interfaces.IMelranexLogger>());
        var callback = new System.Threading.Tasks.TaskCompletionSource<EvriLix.Core.Functional.Result<Locker>>();

        await new CloudQueueHandler(queue).Handle(new EvriLix.Core.Messages.QueueMigrateLegacyLocker(locker, r => callback.TrySetResult(r)), default);

        // The core refused the migration: the legacy sync is reported failed and the callback gets the core's error.
        Assert.False(await legacySync.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        var result = await callback.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((false, "refused"), (result.Success, result.Error));
    }

    [Fact]
    public async System.Threading.Tasks.Task An_item_queued_while_a_cancelled_run_ends_runs_once_that_run_is_over()
    {
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var queue = new EvriLix.Cloud.Queue.Services.CloudQueueService(Fake<ITrayLockerManager>(),
            Fake<EvriLix.Cloud.Contracts.IConnectivityService>(new Dictionary<string, object> { ["CheckConnection"] = System.Threading.Tasks.Task.FromResult(true) }),
            Fake<EvriLix.Cloud.Contracts.ICloudRunService>(), Fake<IMediator>(), Fake<EvriLix.Core.Contracts.ICloudService>(),
            new EvriLix.Core.Functional.TaskManager(), null, Fake<EvriLix.Logging.Interfaces.IMelranexLogger>());
        var started = new System.Threading.Tasks.TaskCompletionSource();
        var release = new System.Threading.Tasks.TaskCompletionSource();
        var second = new System.Threading.Tasks.TaskCompletionSource();

        await queue.AddAction(EvriLix.Cloud.Queue.Enums.ItemPriority.Low, Guid.NewGuid(), async _ => { started.SetResult(); await release.Task; }, EvriLix.Cloud.Enums.EventEnum.Sync);
        await started.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await queue.Handle(new EvriLix.Cloud.Messages.InternetConnectionLost(), default);
        await queue.AddAction(EvriLix.Cloud.Queue.Enums.ItemPriority.Low, Guid.NewGuid(), _ => { second.SetResult(); return System.Threading.Tasks.Task.CompletedTask; }, EvriLix.Cloud.Enums.EventEnum.Sync);
        release.SetResult();

        await second.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>The tray's cloud queue as its container joins it: CloudQueueHandler, CloudQueueService and CloudSystrayService
    /// over the tray's locker list, which holds one cloud locker.</summary>
    private static (CloudQueueHandler Handler, EvriLix.SysTray.Lockers.TrayLockerManager Lockers, Locker Locker) TrayCloudQueue(Dictionary<string, object> returns)
    {
        returns["CheckConnection"] = System.Threading.Tasks.Task.FromResult(true);
        returns["GetLocalLockers"] = new List<Locker>();
        T Fake<T>() where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var lockers = new EvriLix.SysTray.Lockers.TrayLockerManager(Fake<EvriLix.SysTray.Lockers.Interfaces.ILockerShareStatusManager>(),
            Fake<EvriLix.Core.Contracts.IUserSettingsManager>(), Fake<EvriLix.Core.Contracts.IMainAppLockerManagerGrpcService>(), Fake<IMediator>(),
            Fake<EvriLix.FileSystem.Mounter.Helpers.ILockerRenameHelper>(), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>());
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, "/cloud/a", DateTime.Now, 1, 3, default(AclEnum));
        lockers.AddLocker(locker);
        var taskManager = new EvriLix.Core.Functional.TaskManager();
        var cloudService = new CloudSystrayService(Fake<EvriLix.Core.Contracts.IMessageGrpcService>(), Fake<IMediator>(),
            Fake<EvriLix.Cloud.Contracts.ILockerMigrationCloudService>(), Fake<EvriLix.Cloud.RalveRia.Interfaces.INLCoreInitializer>(), taskManager, lockers,
            Fake<EvriLix.Cloud.Queue.Commands.Abstract.ILockerDeleteCommandHandler>(), Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.ICreateLockerHandler>(),
            Fake<EvriLix.Core.Keys.IItemKeyService>(), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>());
        var queue = new EvriLix.Cloud.Queue.Services.CloudQueueService(lockers, Fake<EvriLix.Cloud.Contracts.IConnectivityService>(),
            cloudService, Fake<IMediator>(), cloudService, taskManager, null, Fake<EvriLix.Logging.Interfaces.IMelranexLogger>());
        return (new CloudQueueHandler(queue), lockers, locker);
    }

    [Fact]
    public async System.Threading.Tasks.Task A_cloud_locker_made_local_has_its_cloud_copy_deleted_and_its_status_and_callback_get_the_outcome()
    {
        var (handler, lockers, locker) = TrayCloudQueue(new() { ["DeleteLocker"] = System.Threading.Tasks.Task.FromResult(EvriLix.Core.Functional.Result.Ok()) });
        var callback = new System.Threading.Tasks.TaskCompletionSource<EvriLix.Core.Functional.Result<Locker>>();

        await handler.Handle(new EvriLix.Core.Messages.QueueConvertLocker(locker, r => callback.TrySetResult(r)), default);

        var result = await callback.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((true, locker), (result.Success, result.Value));
        Assert.Equal(LockerStatus.UpToDate, lockers.FindLocker(locker.LockerId).SyncStatus);
    }

    [Fact]
    public async System.Threading.Tasks.Task Offline_a_queued_lockers_job_is_dropped_and_the_locker_leaves_syncing()
    {
        var returns = new Dictionary<string, object>();
        var (handler, lockers, locker) = TrayCloudQueue(returns);
        returns["CheckConnection"] = System.Threading.Tasks.Task.FromResult(false);
        var callback = new System.Threading.Tasks.TaskCompletionSource<EvriLix.Core.Functional.Result<Locker>>();

        await handler.Handle(new EvriLix.Core.Messages.QueueConvertLocker(locker, r => callback.TrySetResult(r)), default);

        Assert.False((await callback.Task.WaitAsync(TimeSpan.FromSeconds(10))).Success);
        Assert.Equal(LockerStatus.NotSynced, lockers.FindLocker(locker.LockerId).SyncStatus);
    }

    [Fact]
    public async System.Threading.Tasks.Task The_cloud_copy_of_a_locker_made_cloud_is_created_from_its_keys_and_a_refusal_reaches_the_callback()
    {
        var (handler, lockers, locker) = TrayCloudQueue(new()
        {
            ["GetItem"] = System.Threading.Tasks.Task.FromResult(EvriLix.Core.Functional.Result.Ok(new EvriLix.Data.Config.ItemContainerKeys { Keys = new EvriLix.Data.Config.ContainerKeys() })),
            ["CreateCloudLocker"] = System.Threading.Tasks.Task.FromResult(new RalveRiaCreateLockerResult { Success = false, Error = new RalveRiaError { Details = "quota" } })
        });
        var callback = new System.Threading.Tasks.TaskCompletionSource<EvriLix.Core.Functional.Result<Locker>>();

        await handler.Handle(new EvriLix.Core.Messages.QueueCreateCloudLocker(locker, r => callback.TrySetResult(r)), default);

        var result = await callback.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((false, "Failed create locker: quota"), (result.Success, result.Error));
        Assert.Equal(LockerStatus.Error, lockers.FindLocker(locker.LockerId).SyncStatus);
    }

    [Fact]
    public async System.Threading.Tasks.Task A_lock_resets_the_core_user_data()
    {
        var factoryCalls = new List<object>();
        T Fake<T>() where T : class => SysTrayTests.Recorder.For<T>(new List<object>());
        var initializer = new EvriLix.Cloud.RalveRia.Services.RalveRiaInitializer(
            SysTrayTests.Recorder.For<EvriLix.Cloud.RalveRia.Contracts.INLCoreInstanceFactory>(factoryCalls),
            Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreLoggerInitializer>(), Fake<EvriLix.Data.Contracts.Auth.IAuthenticationTokenStorage>(),
            Fake<EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainLockService>(), Fake<ICurrentUser>(), Fake<EvriLix.Core.Keys.IItemKeyService>(),
            Fake<EvriLix.Api.ITokenHandler>(), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>(),
            Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreErrorReporter>());

        await new EvriLix.Cloud.RalveRia.Services.RalveRiaInitializerMessageHandler(initializer)
            .Handle(new EvriLix.Data.Tray.MediatorMessages.RalveRiaInitializeAccountMessage(), default);

        Assert.Equal(new object[] { "ResetUserData" }, factoryCalls);
    }

    [Fact]
    public async System.Threading.Tasks.Task A_sign_out_resets_the_core_user_data()
    {
        var factoryCalls = new List<object>();
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var user = new CurrentUser(Fake<EvriLix.Core.Contracts.IUserSettingsManager>());
        await user.SetUser(new User { Id = 7 });
        var initializer = new EvriLix.Cloud.RalveRia.Services.RalveRiaInitializer(
            SysTrayTests.Recorder.For<EvriLix.Cloud.RalveRia.Contracts.INLCoreInstanceFactory>(factoryCalls, new Dictionary<string, object>
                { ["CreateWithAccountSession"] = System.Threading.Tasks.Task.FromResult<EvriLix.Cloud.RalveRia.Contracts.IAuthenticatedRalveRiaInstance>(null) }),
            Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreLoggerInitializer>(new Dictionary<string, object> { ["GetLogger"] = Fake<Melranex.Common.Logging.Interfaces.ILogService>() }),
            Fake<EvriLix.Data.Contracts.Auth.IAuthenticationTokenStorage>(new Dictionary<string, object> { ["GetAuthenticationTokens"] = new EvriLix.Core.Authentication.AuthenticationTokens("t", "r") }),
            Fake<EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainLockService>(), user, Fake<EvriLix.Core.Keys.IItemKeyService>(),
            Fake<EvriLix.Api.ITokenHandler>(), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>(),
            Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreErrorReporter>());
        await initializer.InitializeAuthenticated();

        await user.SetUser(null);

        Assert.Equal(new object[] { "ResetUserData" }, factoryCalls);
    }

    [Fact]
    public async System.Threading.Tasks.Task Every_outage_after_a_restored_connection_is_published_again()
    {
        var published = new List<object>();
        var answers = new Dictionary<string, object> { ["IsInternetConnectionAvailable"] = System.Threading.Tasks.Task.FromResult(false) };
        var service = new ConnectivityService(SysTrayTests.Recorder.For<IMediator>(published),
            SysTrayTests.Recorder.For<EvriLix.Data.Contracts.IConnectivityClient>(new List<object>(), answers),
            SysTrayTests.Recorder.For<EvriLix.Logging.Interfaces.IMelranexLogger>(new List<object>()));

        await service.CheckConnection(true);
        answers["IsInternetConnectionAvailable"] = System.Threading.Tasks.Task.FromResult(true);
        await service.CheckConnection(true);
        answers["IsInternetConnectionAvailable"] = System.Threading.Tasks.Task.FromResult(false);
        await service.CheckConnection(true);
        service.DisposeTimer();

        Assert.Equal(2, published.OfType<EvriLix.Cloud.Messages.InternetConnectionLost>().Count());
    }

    /// <summary>Offline, the queue drops the sync unrun and its callback gets the failure.</summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async System.Threading.Tasks.Task A_locker_sync_with_a_callback_runs_through_the_cloud_queue_and_its_callback_gets_the_locker(bool online)
    {
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\L", DateTime.Now, 1, 3, default(AclEnum));
        var lockers = Fake<ITrayLockerManager>(new Dictionary<string, object> { ["FindLocker"] = locker });
        var queue = new EvriLix.Cloud.Queue.Services.CloudQueueService(lockers,
            Fake<EvriLix.Cloud.Contracts.IConnectivityService>(new Dictionary<string, object> { ["CheckConnection"] = System.Threading.Tasks.Task.FromResult(online) }),
            Fake<EvriLix.Cloud.Contracts.ICloudRunService>(), Fake<IMediator>(), Fake<EvriLix.Core.Contracts.ICloudService>(),
            new EvriLix.Core.Functional.TaskManager(), null, Fake<EvriLix.Logging.Interfaces.IMelranexLogger>());
        var manager = new RalveRiaManager(queue, lockers, Fake<EvriLix.Core.Migration.ILockerMigrationService>(), Fake<IMediator>(),
            Fake<EvriLix.Logging.Interfaces.IMelranexLogger>(), Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreErrorReporter>(),
            Fake<EvriLix.Cloud.Queue.Commands.Abstract.ILockerSyncCommandHandler>(new Dictionary<string, object>
                { ["SyncLockerContents"] = System.Threading.Tasks.Task.FromResult(new RalveRiaSyncResult()) }),
            Fake<EvriLix.Cloud.Queue.Commands.Abstract.IOnloadFilesCommandHandler>(), Fake<EvriLix.Cloud.Queue.Commands.Abstract.IOffloadFilesCommandHandler>(),
            Fake<EvriLix.Cloud.Queue.Commands.Abstract.ILockerCloudRenameCommandHandler>(), Fake<EvriLix.Core.Contracts.IMessageGrpcService>(),
            Fake<EvriLix.Cloud.Queue.Commands.Abstract.ILockerDeleteCommandHandler>(), Fake<EvriLix.Cloud.Contracts.INLCoreQuotaService>(),
            Fake<EvriLix.Core.Contracts.IQuotaGrpcService>(), Fake<EvriLix.Analytics.Interfaces.MooseContext.Application.CurrentState.IMooseAppCurrentStateContextSetter>(),
            Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.IFixLockerChecksumHandler>());
        var callback = new System.Threading.Tasks.TaskCompletionSource<EvriLix.Core.Functional.Result<Locker>>();

        await manager.Handle(new EvriLix.Core.Messages.QueueSyncLockerWithCallback(locker, r => callback.TrySetResult(r)), default);

        var result = await callback.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((online, online ? locker : null), (result.Success, result.Value));
    }

    [Fact]
    public async System.Threading.Tasks.Task A_synced_lockers_files_go_to_the_file_index_and_the_app_hears_every_result()
    {
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\L", DateTime.Now, 1, 3, default(AclEnum));
        var file = new RalveRiaFileInfo { Path = "a.txt", Type = CloudItemType.File, FileStatus = FileStatus.Synced, SyncStatus = SyncStatus.Operational };
        var mounted = new EvriLix.Core.Models.CloudOperationMountResponse(
            Fake<EvriLix.Data.Contracts.ILockerContainer>(new Dictionary<string, object> { ["CanStartCloudSync"] = true }),
            Fake<EvriLix.Data.Contracts.IFileCloudOperation>(new Dictionary<string, object> { ["get_Id"] = Guid.NewGuid() }), true);
        var published = new List<object>();
        var app = new List<object>();
        EvriLix.Cloud.Queue.Commands.LockerSyncCommandHandler HandlerFor(RalveRiaSyncResult coreResult) => new(
            Fake<EvriLix.Cloud.Contracts.IStatusUpdateCloudService>(),
            Fake<ITrayLockerManager>(new Dictionary<string, object> { ["FindLocker"] = locker }),
            Fake<EvriLix.Core.Contracts.ICloudOperationMounterService>(new Dictionary<string, object>
                { ["MountForCloudSync"] = System.Threading.Tasks.Task.FromResult(EvriLix.Core.Functional.Result.Ok(mounted)) }),
            Fake<EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainManager>(new Dictionary<string, object> { ["IsKeyChainSecretSet"] = false }),
            Fake<EvriLix.Cloud.Contracts.IConnectivityService>(), Fake<EvriLix.Core.Topics.Sync.ISyncEventsService>(),
            SysTrayTests.Recorder.For<EvriLix.Data.Contracts.IClientCloudGrpcService>(app), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>(),
            Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.ISyncLockerHandler>(new Dictionary<string, object> { ["SyncLockerContents"] = System.Threading.Tasks.Task.FromResult(coreResult) }),
            Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.IReadOnlyLockerHandler>(), Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.ILockerContentsHandler>(),
            Fake<EvriLix.Cloud.RalveRia.Data.Converters.Interfaces.IRalveRiaDataConverter>(), SysTrayTests.Recorder.For<IMediator>(published),
            Fake<EvriLix.Core.Contracts.IUserSettingsManager>(), Fake<EvriLix.Cloud.RalveRia.Utils.Interfaces.INLCoreErrorHelper>(),
            new StatusConvertHelper(), Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreErrorReporter>());

        var synced = await HandlerFor(new RalveRiaSyncResult { Files = new[] { file } }).SyncLockerContents(locker.LockerId);

        Assert.True(synced.Success);
        var contents = Assert.IsType<LockerContentsAvailable>(Assert.Single(published));
        Assert.Equal((locker, file), (contents.Locker, Assert.Single(contents.Files)));
        Assert.Equal(new object[] { "UpdateLockerSyncStatus" }, app);

        // A failed sync gives the index nothing, and the app still hears of it.
        published.Clear();
        var failed = await HandlerFor(new RalveRiaSyncResult { Success = false, Error = new RalveRiaError { Details = "x" }, Files = new RalveRiaFileInfo[0] }).SyncLockerContents(locker.LockerId);

        Assert.False(failed.Success);
        Assert.Empty(published);
        Assert.Equal(2, app.Count);
    }

    [Fact]
    public async System.Threading.Tasks.Task A_locker_mounted_for_sync_that_cannot_start_cloud_sync_is_unmounted_again()
    {
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\L", DateTime.Now, 1, 3, default(AclEnum));
        var mounted = new EvriLix.Core.Models.CloudOperationMountResponse(
            Fake<EvriLix.Data.Contracts.ILockerContainer>(new Dictionary<string, object> { ["CanStartCloudSync"] = false }),
            Fake<EvriLix.Data.Contracts.IFileCloudOperation>(new Dictionary<string, object> { ["get_Id"] = Guid.NewGuid() }), true);
        var mounter = new List<object>();
        var handler = new EvriLix.Cloud.Queue.Commands.LockerSyncCommandHandler(
            Fake<EvriLix.Cloud.Contracts.IStatusUpdateCloudService>(), Fake<ITrayLockerManager>(new Dictionary<string, object> { ["FindLocker"] = locker }),
            SysTrayTests.Recorder.For<EvriLix.Core.Contracts.ICloudOperationMounterService>(mounter, new Dictionary<string, object>
                { ["MountForCloudSync"] = System.Threading.Tasks.Task.FromResult(EvriLix.Core.Functional.Result.Ok(mounted)) }),
            Fake<EvriLix.Data.Tray.Contracts.KeyChain.IKeyChainManager>(), Fake<EvriLix.Cloud.Contracts.IConnectivityService>(),
            Fake<EvriLix.Core.Topics.Sync.ISyncEventsService>(), Fake<EvriLix.Data.Contracts.IClientCloudGrpcService>(), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>(),
            Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.ISyncLockerHandler>(), Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.IReadOnlyLockerHandler>(),
            Fake<EvriLix.Cloud.RalveRia.Handlers.Abstract.ILockerContentsHandler>(), Fake<EvriLix.Cloud.RalveRia.Data.Converters.Interfaces.IRalveRiaDataConverter>(),
            Fake<IMediator>(), Fake<EvriLix.Core.Contracts.IUserSettingsManager>(), Fake<EvriLix.Cloud.RalveRia.Utils.Interfaces.INLCoreErrorHelper>(),
            new StatusConvertHelper(), Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreErrorReporter>());

        var result = await handler.SyncLockerContents(locker.LockerId);

        Assert.False(result.Success);
        Assert.Equal(new object[] { "UnmountCloud" }, mounter);
    }

    [Fact]
    public async System.Threading.Tasks.Task A_checksum_fix_that_gives_no_failed_node_list_succeeds()
    {
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var core = Fake<EvriLix.Cloud.RalveRia.Contracts.IUnlockedRalveRiaInstance>(new Dictionary<string, object>
            { ["FixChecksumForLocker"] = new ralveria_bridge.RestoreNodesRes(new List<string> { "n1" }, null, null) });
        var handler = new EvriLix.Cloud.RalveRia.Handlers.FixLockerChecksumHandler(
            Fake<EvriLix.Cloud.RalveRia.Interfaces.INLCoreInitializer>(new Dictionary<string, object> { ["get_UnlockedInstance"] = core }),
            Fake<EvriLix.Logging.Interfaces.IMelranexLogger>(), Fake<EvriLix.Cloud.RalveRia.Utils.Interfaces.INLCoreErrorHelper>(),
            Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreErrorReporter>());

        var result = await handler.FixLockerChecksum(Guid.NewGuid());

        Assert.True(result.Success);
    }

    [Fact]
    public async System.Threading.Tasks.Task A_soft_deleted_listing_whose_error_has_code_0_succeeds_with_its_files()
    {
        T Fake<T>(Dictionary<string, object> returns = null) where T : class => SysTrayTests.Recorder.For<T>(new List<object>(), returns);
        var node = new ralveria_bridge.TreeMetadataNodeInfo(Guid.NewGuid(), "a.txt", null, true, 3, default);
        var core = Fake<EvriLix.Cloud.RalveRia.Contracts.IUnlockedRalveRiaInstance>(new Dictionary<string, object>
            { ["LockerListSoftDeletedFiles"] = new ralveria_bridge.TreeMetadataNodeInfoList(new List<ralveria_bridge.TreeMetadataNodeInfo> { node }, new ralveria_bridge.ErrorInfo(0, "")) });
        var handler = new EvriLix.Cloud.RalveRia.Handlers.LockerListSoftDeletedFilesHandler(
            Fake<EvriLix.Cloud.RalveRia.Interfaces.INLCoreInitializer>(new Dictionary<string, object> { ["get_UnlockedInstance"] = core }),
            new RalveRiaErrorHelper(), Fake<EvriLix.Logging.Interfaces.IMelranexLogger>(), Fake<EvriLix.Cloud.RalveRia.Contracts.INLCoreErrorReporter>());

        var result = await handler.LockerListSoftDeletedFiles(new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\L", DateTime.Now, 1, 2, default(AclEnum)), "", true);

        Assert.True(result.Success);
        Assert.Equal(node.Id, Assert.Single(result.FileNodesInfos).Id);
    }

    [Fact]
    public async System.Threading.Tasks.Task The_older_migration_handler_hands_its_locker_to_the_sync_client_and_returns_what_it_answers()
    {
        var locker = new Locker(Guid.NewGuid(), LockerType.Cloud, @"C:\L", DateTime.Now, 1, 2, default(AclEnum));
        var client = SysTrayTests.Recorder.For<EvriLix.Cloud.NLSync.Interfaces.INLSyncClientManager>(new List<object>(), new Dictionary<string, object>
            { ["MigrateLegacyLocker"] = System.Threading.Tasks.Task.FromResult(EvriLix.Core.Functional.Result.Fail("offline")) });

        var result = await new EvriLix.Cloud.Handlers.LockerVersionMigrationHandler(null, client).Run(locker);

        Assert.False(result.Success);
        Assert.Equal("offline", result.Error);
    }
}
