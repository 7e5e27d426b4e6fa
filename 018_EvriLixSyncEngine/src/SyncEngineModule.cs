using Autofac;
using EvriLix.Shared.Contracts.SyncEngine;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Core;
using EvriLix.SyncEngine.Core.Dispatch;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.RunState;
using EvriLix.SyncEngine.Core.Services;
using EvriLix.SyncEngine.Core.Snapshot;
using EvriLix.SyncEngine.Migration;
using EvriLix.SyncEngine.Operations.Local;
using EvriLix.SyncEngine.Operations.Local.Callbacks;
using EvriLix.SyncEngine.Operations.Remote;
using EvriLix.SyncEngine.Stubs;

namespace EvriLix.SyncEngine;

/// <summary>
/// Registers the sync engine. V3 has no engine of its own: it gets the stand-ins of Stubs/, which
/// complete every call at once. V4 gets the engine's services, Migration the stand-ins and its evaluator.
/// </summary>
public class SyncEngineModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<OperationTracker>().As<IOperationTracker>().As<IOperationDebugSink>().SingleInstance();
        builder.RegisterType<Core.NullSyncBarrier>().As<ISyncBarrier>().SingleInstance();
        builder.RegisterType<NullSyncBarrier>().As<EvriLix.Shared.Contracts.ISyncBarrier>().SingleInstance();
        builder.RegisterType<PauseController>().As<IPauseController>().SingleInstance();
        builder.RegisterType<PowerStateMonitor>().As<IPowerStateMonitor>().SingleInstance();
        builder.RegisterType<GetQuotaBackendProbe>().As<IBackendProbe>().SingleInstance();
        builder.RegisterType<BackendReachabilityMonitor>().As<IBackendReachabilityMonitor>().SingleInstance();
        builder.RegisterType<SyncEngineGate>().As<ISyncEngineGate>().SingleInstance();
        builder.RegisterType<ReconciliationScanScheduler>().As<IReconciliationScanScheduler>().SingleInstance();
        builder.RegisterType<OperationDeduplicator>().AsSelf().SingleInstance();
        builder.RegisterType<OperationSpinDetector>().As<IOperationSpinDetector>().AsSelf().SingleInstance();
        builder.RegisterType<DeleteCoalescer>().AsSelf().SingleInstance();
        builder.RegisterType<RetryQueue>().AsSelf().SingleInstance();
        builder.RegisterType<DuplicateNameCache>().As<IDuplicateNameCache>().SingleInstance();
        builder.RegisterType<HydrateFailureThrottle>().AsSelf().SingleInstance();
        builder.RegisterType<OpenedFiles>().As<IOpenedFiles>().SingleInstance();
        builder.RegisterType<PinScannerService>().AsSelf().SingleInstance();
        builder.RegisterType<SyncEngineManager>().As<ISyncEngineManager>().As<EvriLix.Shared.Contracts.ISyncEngineManager>().SingleInstance();
        builder.RegisterType<OperationDispatcher>().As<IOperationDispatcher>().SingleInstance();
        builder.RegisterType<UnsyncableFileRegistry>().As<EvriLix.Shared.Contracts.IUnsyncableFileRegistry>().As<IUnsyncableFileTracker>().SingleInstance();
        builder.RegisterType<BlockedDeleteRegistry>().As<EvriLix.Shared.Contracts.IBlockedDeleteRegistry>().As<IBlockedDeleteHolder>().SingleInstance();
        builder.RegisterType<DeleteConsentRegistry>().As<EvriLix.Shared.Contracts.IDeleteConsentRegistry>().As<IDeleteConsentHolder>().SingleInstance();
        builder.RegisterType<JournalEventClassifier>().AsSelf().SingleInstance();
        builder.RegisterType<JournalPermissionCache>().As<EvriLix.Shared.Contracts.IJournalPermissionCache>().SingleInstance();
        builder.RegisterType<Core.Services.JournalPermissionCache>().As<EvriLix.Shared.Contracts.V4.IJournalPermissionCache>().SingleInstance();
        builder.RegisterType<BulkPlaceholderCreator>().AsSelf();
        builder.RegisterType<PlaceholderService>().As<IPlaceholderService>().SingleInstance();
        builder.RegisterType<PlaceholderHealer>().As<IPlaceholderHealer>().SingleInstance();
        builder.RegisterType<SnapshotBuilder>().As<ISnapshotBuilder>().AsSelf().SingleInstance();
        builder.RegisterType<FileOperationService>().As<IFileOperationService>().SingleInstance();
        builder.RegisterType<MigrationInSyncEvaluator>().As<EvriLix.Shared.Contracts.Migration.IMigrationInSyncEvaluator>().As<EvriLix.Shared.Contracts.IMigrationInSyncEvaluator>().SingleInstance();
        builder.RegisterType<OperationFactory>().As<IOperationFactory>().SingleInstance();
        builder.RegisterType<HydrateOperation>().AsSelf();
        builder.RegisterType<DehydrateOperation>().AsSelf();
        builder.RegisterType<RenameLocalOperation>().AsSelf();
        builder.RegisterType<JournalChangeNotificationOperation>().AsSelf();
        builder.RegisterType<RenameCallbackOperation>().AsSelf();
        builder.RegisterType<RenameCompletedCallbackOperation>().AsSelf();
        builder.RegisterType<DeleteCallbackOperation>().AsSelf();
        builder.RegisterType<DeleteCompletedCallbackOperation>().AsSelf();
        builder.RegisterType<ValidateDataOperation>().AsSelf();
        builder.RegisterType<AddNodeOperation>().AsSelf();
        builder.RegisterType<DeleteNodeOperation>().AsSelf();
        builder.RegisterType<UpdateNodeOperation>().AsSelf();
        builder.RegisterType<DirectoryScanOperation>().AsSelf();
        builder.RegisterType<ReconcileFromLocalOperation>().AsSelf();
        builder.RegisterType<ReconcileFromRemoteOperation>().AsSelf();
        builder.RegisterType<SyncEngineOrchestrator>().As<ISyncEngineOrchestrator>().As<IOperationRequestor>().SingleInstance();
        builder.RegisterInstance(TimeProvider.System).As<TimeProvider>().IfNotRegistered(typeof(TimeProvider));
    }

    public class V3 : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<StubSyncEngineManager>().As<ISyncEngineManager>().As<EvriLix.Shared.Contracts.ISyncEngineManager>().SingleInstance();
            builder.RegisterType<StubOperationTracker>().As<IOperationTracker>().As<IOperationDebugSink>().SingleInstance();
            // The activity list's rows read both registries; with no engine in V3 nothing reports to them.
            builder.RegisterType<UnsyncableFileRegistry>().As<EvriLix.Shared.Contracts.IUnsyncableFileRegistry>().As<IUnsyncableFileTracker>().SingleInstance();
            builder.RegisterType<BlockedDeleteRegistry>().As<EvriLix.Shared.Contracts.IBlockedDeleteRegistry>().As<IBlockedDeleteHolder>().SingleInstance();
            builder.RegisterInstance(TimeProvider.System).As<TimeProvider>().IfNotRegistered(typeof(TimeProvider));
        }
    }

    public class V4 : SyncEngineModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // V4's jobs module registers no IJobManager: the engine's manager pauses and resumes the work (Migration keeps
            // its MigrationJobManager).
            builder.Register(c => (EvriLix.Shared.Contracts.IJobManager)c.Resolve<EvriLix.Shared.Contracts.ISyncEngineManager>()).SingleInstance();
        }
    }

    /// <summary>
    /// Migration converts the V3 placeholders and then restarts the app; the engine does not run (its file system and jobs
    /// modules register no journal watcher and no V4 job processors), so it gets V3's stand-ins, the null barrier that
    /// the V4 journal operations take, and the in-sync evaluator that the placeholder conversion takes.
    /// </summary>
    public class Migration : V3
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<NullSyncBarrier>().As<EvriLix.Shared.Contracts.ISyncBarrier>().SingleInstance();
            builder.RegisterType<Core.Services.JournalPermissionCache>().As<EvriLix.Shared.Contracts.V4.IJournalPermissionCache>().SingleInstance();
            builder.RegisterType<SnapshotBuilder>().As<ISnapshotBuilder>().AsSelf().SingleInstance();
            builder.RegisterType<MigrationInSyncEvaluator>().As<EvriLix.Shared.Contracts.Migration.IMigrationInSyncEvaluator>().As<EvriLix.Shared.Contracts.IMigrationInSyncEvaluator>().SingleInstance();
        }
    }
}
