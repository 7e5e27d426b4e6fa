/*
 * Autofac registrations for the file-system layer. The base Load registers the services every
 * variant shares, and V3, V4 and Migration each call it first and then add their own set.
 * AutoActivate makes the container create that singleton when it is built, so watchers and
 * handlers start their subscriptions without anyone resolving them.
 */
using Autofac;
using EvriLix.Shared.Contracts;
namespace EvriLix.FileSystem;
public class FileSystemModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        // One singleton is exposed under two interfaces, so the watcher and the attribute-change
        // source are the same object.
        builder.RegisterType<FileSystemAttributeChangeWatcher>()
            .As<IFileSystemChangeWatcher>()
            .As<IFileAttributeChangeSource>()
            .SingleInstance()
            .AutoActivate();
        builder.RegisterType<FileTraverser>().As<IFileTraverser>().SingleInstance();
        builder.RegisterType<ZoneIdentifierWriter>().As<IZoneIdentifierWriter>().SingleInstance();
        builder.RegisterType<NoOpJournalDebugger>().As<IJournalDebugger>().SingleInstance();
    }
    public class V3 : FileSystemModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<PlaceholdersPinner>()
                .As<IPlaceholdersPinner>()
                .SingleInstance();
            builder.RegisterType<PlaceholdersUnpinner>()
                .As<IPlaceholdersUnpinner>()
                .SingleInstance();
            // Activated when the container is built, so its subscription to attribute changes
            // exists from startup even though nothing resolves it.
            builder.RegisterType<FileHydrationHandler>()
                .As<IFileHydrationHandler>()
                .SingleInstance()
                .AutoActivate();
            // Registered only as its own type here, unlike in Migration, which also exposes it as
            // IFilePinStateHandler.
            builder.RegisterType<FilePinStateHandler>()
                .SingleInstance()
                .AutoActivate();
            // A second IFileSystemChangeWatcher registration after the base one. Autofac hands the
            // later one to a single-service resolve, while IEnumerable resolution gets both.
            builder.RegisterType<FileSystemChangeWatcher>()
                .As<IFileSystemChangeWatcher>()
                .As<IFileSystemChangeSource>()
                .SingleInstance()
                .AutoActivate();
            builder.RegisterType<FileSystemChangesAggregator>()
                .AsImplementedInterfaces()
                .SingleInstance()
                .AutoActivate();
            // The filters have no SingleInstance, so each dependent gets its own instance.
            // AsImplementedInterfaces exposes them as IFileChangeFilter.
            builder.RegisterType<FileInRootFilter>().AsImplementedInterfaces();
            builder.RegisterType<IgnoredContentFilter>().AsImplementedInterfaces();
            builder.RegisterType<InvalidPathFilter>().AsImplementedInterfaces();
            builder.RegisterType<FileSystemExporter>().As<IFileSystemExporter>().SingleInstance();
        }
    }
    public class V4 : FileSystemModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<SpecialDirsHandler>().As<ISpecialDirsHandler>().As<EvriLix.Shared.Contracts.FileSystem.ISpecialDirsHandler>().SingleInstance();
            // FileIdCache is created on first resolve, not at build, since this registration has
            // no AutoActivate.
            builder.RegisterType<FileIdCache>().As<IFileIdCache>().SingleInstance();
            builder.RegisterType<FileJournalWatcher>().As<IFileJournalWatcher>().SingleInstance();
            builder.RegisterType<JournalEntriesTracer>().As<IJournalEntriesTracer>().As<EvriLix.Shared.Contracts.FileSystem.IJournalEntriesTracer>().SingleInstance();
            builder.RegisterType<JournalFileIdLookup>().As<IJournalFileIdLookup>().SingleInstance();
            builder.RegisterType<FileSystemExporterV4>().As<IFileSystemExporter>().SingleInstance();
        }
    }
    public class Migration : FileSystemModule
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<FileSystemChangeWatcher>()
                .As<IFileSystemChangeWatcher>()
                .As<IFileSystemChangeSource>()
                .SingleInstance()
                .AutoActivate();
            builder.RegisterType<FilePinStateHandler>().As<IFilePinStateHandler>().SingleInstance().AutoActivate();
            builder.RegisterType<SpecialDirsHandler>().As<ISpecialDirsHandler>().As<EvriLix.Shared.Contracts.FileSystem.ISpecialDirsHandler>().SingleInstance();
        }
    }
}
