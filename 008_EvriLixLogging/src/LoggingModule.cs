/*
 * Autofac module that wires up logging and error reporting. It registers the activity database,
 * log merger, log reader and Bugsnag client. It registers the report processors that shape Bugsnag
 * reports and an NLog-backed Microsoft logger factory. Runtime information and path hashing are
 * added only when no earlier module registered them, so this module works both with and without
 * SharedModule. The nested V3, V4 and Migration subclasses add nothing of their own, so each one
 * loads exactly these registrations.
 */
using System.Threading.Channels;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Bugsnag;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.Shared.Contracts;
using Environment = System.Environment;

namespace EvriLix.Logging;

public class LoggingModule : Module {
    protected override void Load(ContainerBuilder builder) {
        base.Load(builder);
        // The App's SharedModule registers these before this module; the tray and the hosted UI have no SharedModule.
        builder.RegisterType<EvriLix.Shared.RuntimeInformation>().As<IRuntimeInformation>().SingleInstance().IfNotRegistered(typeof(IRuntimeInformation));
        builder.RegisterType<EvriLix.Shared.PathHashConverter>().As<IPathHashConverter>().SingleInstance().IfNotRegistered(typeof(IPathHashConverter));
        // One shared ActivityDatabase instance answers for both IActivityLog interfaces, so both
        // kinds of caller see the same log.
        builder.RegisterType<ActivityDatabase>().As<IActivityLog>().As<EvriLix.Shared.Contracts.Logging.IActivityLog>().SingleInstance();
        builder.RegisterType<LogMerger.LogMerger>().As<ILogMerger>().SingleInstance();
        builder.RegisterType<LogCleanupService>().SingleInstance();

        builder.RegisterType<BugsnagErrorLogger>().As<IBugsnagErrorLogger>().SingleInstance();
        builder.RegisterType<LogReader>().As<ILogReader>().SingleInstance();
        builder.RegisterType<BugsnagClientCore>().As<IBugsnagClientCore>().SingleInstance();
        builder.RegisterType<LoggerScopeContext>().As<ILoggerScopeContext>().SingleInstance();
        // The older parts take their logger by injection as well as from the initializer: the same one.
        builder.RegisterInstance(MelranexLoggerInitializer.GetInstance()).As<IMelranexLogger>();
        // AutoActivate builds the reader as soon as the container is built rather than on first
        // resolve. AsImplementedInterfaces exposes it under every interface it implements.
        builder.RegisterType<CurrentUserReader>().AsImplementedInterfaces().SingleInstance().AutoActivate();

        builder.RegisterType<CrashDumpReporter>().As<ICrashDumpReporter>().SingleInstance();
        RegisterReportProcessors(builder);

        // Copies the service collection's logging registrations into Autofac, so ILogger<T>
        // resolves to loggers that write through NLog.
        builder.Populate(GetLoggingServiceCollection());

        // Registered after Populate, so this ILoggerFactory registration is the one Autofac
        // resolves. ExternallyOwned keeps the container from disposing it.
        builder.RegisterType<LoggerFactory>()
            .As<ILoggerFactory>()
            .SingleInstance()
            .ExternallyOwned();
    }

    /// <summary>
    /// Each processor is registered under IBugsnagReportProcessor, so resolving a collection of
    /// that interface yields all of them. Autofac keeps their registration order.
    /// </summary>
    private static void RegisterReportProcessors(ContainerBuilder builder) {
        builder.RegisterType<AppRuntimeModeProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        // CallstackFilter is exposed under all of its interfaces rather than only
        // IBugsnagReportProcessor.
        builder.RegisterType<CallstackFilter>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<HttpErrorBodyProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<IsShutdownProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<ThrottleSkipProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<NetworkConnectivityProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<ObfuscationProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<RecentLogLinesProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<ReportGrouping>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<ResourceProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<UserProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<CrashDumpReportProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
        builder.RegisterType<UpdaterStateProcessor>().As<IBugsnagReportProcessor>().SingleInstance();
    }

    private static ServiceCollection GetLoggingServiceCollection() {
        var serviceCollection = new ServiceCollection();

        // AddNLog routes the Microsoft logging abstractions to NLog's configuration.
        serviceCollection.AddLogging(loggingBuilder => loggingBuilder.AddNLog()).BuildServiceProvider();

        return serviceCollection;
    }

    public class V3 : LoggingModule;

    public class V4 : LoggingModule;

    public class Migration : LoggingModule;
}
