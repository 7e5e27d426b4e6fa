/*
 * Starts and stops the desktop app around one WinForms message loop. Run sets up synchronization
 * and WPF state, builds an Autofac container whose module set depends on the runtime mode read at
 * startup, hooks exception and exit handlers, then blocks in RunMessageLoop. When the loop ends,
 * through a WPF Exit or an exception, a finally block sets the shutdown flag and runs
 * ShutdownAsync on a pool thread for at most ten seconds. Every step shares the container in
 * _container; exception handling and shutdown fall back to a logger outside it when it is missing.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Autofac;
using Microsoft.Extensions.Logging;
using EvriLix.CloudStorage;
using EvriLix.Core;
using EvriLix.FileSystem;
using EvriLix.JobsModule;
using EvriLix.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using EvriLix.VaultManager;
using R3;
using Application = System.Windows.Forms.Application;
using WindowsFormsSynchronizationContext = System.Windows.Forms.WindowsFormsSynchronizationContext;

#pragma warning disable CA1506 // Avoid excessive class coupling
namespace EvriLix.App;

#pragma warning restore CA1506 // Avoid excessive class coupling
internal class DalneRioRunner
{
    /// <summary>
    /// Upper bound on how long ShutDownGracefully waits for ShutdownAsync; past it the wait ends
    /// and only a warning is logged.
    /// </summary>
    private static readonly TimeSpan ShutdownTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Assigned by BuildContainer and null until then, so the exception and exit handlers check it
    /// before use.
    /// </summary>
    private ILifetimeScope? _container;

    public void Run(LaunchInputs args)
    {
        // Falls back to the fixed id when TryResolvePackageAumid returns null.
        AppIdHelper.SetCurrentProcessAppId(
            AppIdHelper.TryResolvePackageAumid("BrareVan.EvriLix", "EvriLix.App")
            ?? "BrareVan.EvriLix");

        // With ThrowException, exceptions on the message loop propagate out of Application.Run
        // into RunMessageLoop's catch instead of going to a ThreadException handler.
        System.Windows.Forms.Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
        // Disables WinForms' SWC to prevent conflicts with SWP's
        WindowsFormsSynchronizationContext.AutoInstall = false;
        // This setter also installs the context as the current thread's SynchronizationContext, so
        // awaits begun on this thread resume through the WPF Dispatcher.
        AsyncOperationManager.SynchronizationContext = new DispatcherSynchronizationContext();
        // App object required in order to keep top layer assemblies (like ModernWpf) synced with colour scheme
        _ = new System.Windows.Application();

        // The container is built first so every later step can resolve services; an exception
        // thrown before RunMessageLoop leaves Run and is caught in Program.RunApp.
        var mode = BuildContainer(args);

        // Routes errors that R3 reports as unhandled into the same HandleException path.
        ObservableSystem.RegisterUnhandledExceptionHandler(HandleException);

        // We don't use R3 tracking, but there seems to be a bug
        // where, when you exit the application,
        // OperationCancelException should be skipped, but it isn't.
        // Until it's fixed (if it's an R3 issue or ours), we can disable this
        // feature, since we don't use R3 tracking anyway at the moment.
        ObservableTracker.EnableTracking = false;
        ObservableTracker.EnableStackTrace = false;

        // Bridges WPF shutdown to the WinForms loop: OnExit calls Application.Exit, which ends
        // Application.Run in RunMessageLoop.
        System.Windows.Application.Current.Exit += OnExit;

        // BuildContainer has assigned _container by this point, so the null-forgiving operator
        // holds.
        _container!.Resolve<IStylesManager>()
            .Init();

        // ExceptionObject need not be an Exception; the as cast then passes null, which
        // HandleException replaces with a NullReferenceException when a handler is available.
        AppDomain.CurrentDomain.UnhandledException += delegate(object _, UnhandledExceptionEventArgs exceptionArgs)
        {
            HandleException(exceptionArgs.ExceptionObject as Exception);
        };

        // Blocks this thread until the message loop ends and shutdown has finished or timed out.
        RunMessageLoop(mode);
    }

    private void OnExit(object o, ExitEventArgs exitEventArgs)
    {
        _container?.Resolve<ILogger<DalneRioRunner>>().LogInformation("Application exit event received, shutting down.");

        System.Windows.Forms.Application.Exit();
    }

    private void RunMessageLoop(AppRuntimeMode mode)
    {
        try
        {
            // If this throws, the catch reports it and the finally still runs, where
            // ShutDownGracefully returns at once on a null container.
            ArgumentNullException.ThrowIfNull(_container, nameof(_container));
            var log = _container.Resolve<ILogger<DalneRioRunner>>();

            LogDeviceInfo(mode);

            // The context's constructor resolves the main window service and starts the startup
            // chain; Run returns when Application.Exit or the context's ExitThread ends the loop.
            System.Windows.Forms.Application.Run(new DalneRiolicationContext(_container));

            log.LogInformation("Application exiting");
        }
        catch (Exception exception)
        {
            HandleException(exception);
        }
        finally
        {
            // Set before shutdown begins, so anything that checks it during ShutdownAsync already
            // sees true.
            AppLifecycleInformation.IsAppShutdownInProgress = true;

            ShutDownGracefully();
        }
    }

    private void LogDeviceInfo(AppRuntimeMode mode)
    {
        // Set as information-level logging messages in the App start for both UI and application background processes
        var log = _container!.Resolve<ILogger<DalneRioRunner>>();

        log.LogInformation("Application starting, version: {AppVersion}. Runtime mode: {Mode}", CoreSettings.Version, mode);
        var timeZone = TimeZoneInfo.Local;
        var offset = timeZone.GetUtcOffset(DateTime.Now);
        // Duration drops the sign so it is written only once: an offset of -5h gives "-05:00",
        // +5h30m gives "+05:30", and zero gives "+00:00".
        var offsetString = (offset < TimeSpan.Zero ? "-" : "+") + offset.Duration().ToString(@"hh\:mm");
        log.LogInformation("Local time zone: '{TimeZoneId}' (UTC{Offset})", timeZone.Id, offsetString);
        log.LogInformation("Device id: {DeviceId}", DeviceIdReader.DeviceId);
    }

    private void ShutDownGracefully()
    {
        if (_container is null) return;

        // Task.Run starts ShutdownAsync on a pool thread with no synchronization context, so its
        // awaits never need this thread, which is blocked in Wait.
        var shutdownTask = Task.Run(ShutdownAsync);
        var completed = shutdownTask.Wait(ShutdownTimeout);

        // On timeout the shutdown task is not cancelled; this method simply returns and leaves it
        // running.
        if (!completed)
        {
            // The container may still be disposing, so the logger comes from LoggerProvider
            // instead of from it.
            var logger = LoggerProvider.CreateLogger<DalneRioRunner>();

            logger.LogWarning(
                "Shutdown did not complete within {Timeout}; exiting anyway.",
                ShutdownTimeout);
        }
    }

    /// <summary>
    /// Steps run in order: shutdown chain, logger manager shutdown, Bugsnag delivery stop, then
    /// container disposal; the first exception ends the sequence and is logged as critical.
    /// </summary>
    private async Task ShutdownAsync()
    {
        var container = _container!;

        try
        {
            // ResolveOptional returns null when no ShutdownChain is registered, and the chain step
            // is then skipped.
            var shutDownChain = container.ResolveOptional<ShutdownChain>();

            if (shutDownChain is not null)
            {
                await shutDownChain.RunAsync().ConfigureAwait(false);
            }

            container.ResolveOptional<IRalveRiaLoggerManager>()?.Shutdown();

            var bugsnagLogger = container.ResolveOptional<IBugsnagErrorLogger>();
            // When the logger is not registered, null == false evaluates to false, so the warning
            // appears only when StopDelivery itself returns false.
            if (bugsnagLogger?.StopDelivery() == false)
            {
                LoggerProvider.CreateLogger<DalneRioRunner>()
                    .LogWarning("Bugsnag delivery pre-cancel failed (internals changed?); shutdown may hang ~5s");
            }

            // Disposed last, so the earlier steps can still resolve services from the container.
            await container.DisposeAsync()
                .ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            LoggerProvider.CreateLogger<DalneRioRunner>()
                .LogCritical(exception, "Unhandled exception during shutdown.");
        }
    }

    /// <summary>
    /// Shared by the R3 handler, the AppDomain handler and RunMessageLoop, and may run before the
    /// container exists.
    /// </summary>
    private void HandleException(Exception? exception)
    {
        // A loader failure anywhere in the cause chain shows the damaged-install message box at
        // most once per process; a null exception yields false.
        var reported = Program.TryReportDamagedInstall(exception);

        IExceptionHandler? exceptionHandler = null;
        // With no container, or no IExceptionHandler registered, exceptionHandler stays null and
        // the else branch logs instead.
        _container?.TryResolve(out exceptionHandler);

        if (exceptionHandler is not null)
        {
            var nonNullException = exception ?? new NullReferenceException("Unhandled application exception was caught, but no exception info was available");

            // A recognised damaged install has already been reported by message box, so it is
            // handled as an error flagged critical rather than through HandleAsCritical.
            if (reported)
            {
                exceptionHandler.HandleAsError(
                    nonNullException,
                    "Fatal application exception on a file that will not load.",
                    critical: true);
            }
            else
            {
                exceptionHandler.HandleAsCritical(
                    nonNullException,
                    "Uncaught fatal application exception. Shutting down.");
            }
        }
        else
        {
            var logger = LoggerProvider.CreateLogger<DalneRioRunner>();

            logger.LogCritical(exception, "Unhandled application exception. Error occured during handling of fatal exception.");
        }
    }

    private AppRuntimeMode BuildContainer(LaunchInputs launchInputs)
    {
        var builder = new ContainerBuilder();
        // The lambda returns the same LaunchInputs object on every resolve.
        builder.Register<LaunchInputs>(_ => launchInputs);

        var mode = AppModeReader.GetAppMode();
        switch (mode)
        {
            case AppRuntimeMode.Version3:
                RegisterModulesForV3(builder);
                break;
            case AppRuntimeMode.Version4:
                RegisterModulesForV4(builder);
                break;
            case AppRuntimeMode.Migration:
                RegisterModulesForMigration(builder);
                break;
            // Unlisted modes fall back to the V3 module set.
            default:
                RegisterModulesForV3(builder);
                break;
        }
        // Building runs every registered module's Load and creates AutoActivate components such as
        // MainThreadScheduler.
        _container = builder.Build();

        return mode;
    }

    /// <summary>
    /// Order matters here: when several modules register the same service, Autofac resolves the one
    /// registered last.
    /// </summary>
    internal static void RegisterModulesForV3(ContainerBuilder builder)
    {
        builder.RegisterModule<AppModule.V3>();
        builder.RegisterModule<CoreModule.V3>();
        builder.RegisterModule<EvriLix.Shared.SharedModule.V3>();
        builder.RegisterModule<EvriLix.Exceptions.ExceptionsModule.V3>();
        builder.RegisterModule<EvriLix.Authentication.AuthenticationModule.V3>();
        builder.RegisterModule<EvriLix.Logging.LoggingModule.V3>();
        builder.RegisterModule<EvriLix.Encryption.EncryptionModule.V3>();
        builder.RegisterModule<EvriLix.UI.UiModule.V3>();
        builder.RegisterModule<EvriLix.CloudFilter.CloudFilterModule.V3>();
        builder.RegisterModule<EvriLix.FileSystem.FileSystemModule.V3>();
        builder.RegisterModule<EvriLix.VaultManager.VaultManagerModule.V3>();
        builder.RegisterModule<EvriLix.FileTreeModule.FileTreeAutofacModule.V3>();
        builder.RegisterModule<EvriLix.CloudStorage.CloudStorageModule.V3>();
        builder.RegisterModule<EvriLix.JobsModule.JobsAutofacModule.V3>();
        builder.RegisterModule<EvriLix.Updater.UpdaterModule.V3>();
        builder.RegisterModule<EvriLix.Analytics.AnalyticsModule.V3>();
        builder.RegisterModule<EvriLix.Thumbnails.ThumbnailsModule.V3>();
        builder.RegisterModule<EvriLix.COM.ComModule.V3>();
        // V3 takes V4Module.MigrationOnly, while V4 and Migration register the full V4Module.
        builder.RegisterModule<EvriLix.V4.V4Module.MigrationOnly>();
        builder.RegisterModule<EvriLix.Sharing.SharingModule.V3>();
        builder.RegisterModule<EvriLix.SyncEngine.SyncEngineModule.V3>();
    }

    internal static void RegisterModulesForV4(ContainerBuilder builder)
    {
        builder.RegisterModule<AppModule.V4>();
        builder.RegisterModule<CoreModule.V4>();
        builder.RegisterModule<EvriLix.Shared.SharedModule.V4>();
        builder.RegisterModule<EvriLix.Exceptions.ExceptionsModule.V4>();
        builder.RegisterModule<EvriLix.Authentication.AuthenticationModule.V4>();
        builder.RegisterModule<EvriLix.Logging.LoggingModule.V4>();
        builder.RegisterModule<EvriLix.Encryption.EncryptionModule.V4>();
        builder.RegisterModule<EvriLix.UI.UiModule.V4>();
        builder.RegisterModule<EvriLix.CloudFilter.CloudFilterModule.V4>();
        builder.RegisterModule<EvriLix.FileSystem.FileSystemModule.V4>();
        builder.RegisterModule<EvriLix.VaultManager.VaultManagerModule.V4>();
        builder.RegisterModule<EvriLix.FileTreeModule.FileTreeAutofacModule.V4>();
        builder.RegisterModule<EvriLix.CloudStorage.CloudStorageModule.V4>();
        builder.RegisterModule<EvriLix.JobsModule.JobsAutofacModule.V4>();
        builder.RegisterModule<EvriLix.Updater.UpdaterModule.V4>();
        builder.RegisterModule<EvriLix.Analytics.AnalyticsModule.V4>();
        builder.RegisterModule<EvriLix.Thumbnails.ThumbnailsModule.V4>();
        builder.RegisterModule<EvriLix.COM.ComModule.V4>();
        builder.RegisterModule<EvriLix.V4.V4Module>();
        builder.RegisterModule<EvriLix.Sharing.SharingModule.V4>();
        builder.RegisterModule<EvriLix.SyncEngine.SyncEngineModule.V4>();
    }

    internal static void RegisterModulesForMigration(ContainerBuilder builder)
    {
        builder.RegisterModule<AppModule.Migration>();
        builder.RegisterModule<CoreModule.Migration>();
        builder.RegisterModule<EvriLix.Shared.SharedModule.Migration>();
        builder.RegisterModule<EvriLix.Exceptions.ExceptionsModule.Migration>();
        builder.RegisterModule<EvriLix.Authentication.AuthenticationModule.Migration>();
        builder.RegisterModule<EvriLix.Logging.LoggingModule.Migration>();
        builder.RegisterModule<EvriLix.Encryption.EncryptionModule.Migration>();
        builder.RegisterModule<EvriLix.UI.UiModule.Migration>();
        builder.RegisterModule<EvriLix.CloudFilter.CloudFilterModule.Migration>();
        builder.RegisterModule<EvriLix.FileSystem.FileSystemModule.Migration>();
        builder.RegisterModule<EvriLix.VaultManager.VaultManagerModule.Migration>();
        builder.RegisterModule<EvriLix.FileTreeModule.FileTreeAutofacModule.Migration>();
        builder.RegisterModule<EvriLix.CloudStorage.CloudStorageModule.Migration>();
        builder.RegisterModule<EvriLix.JobsModule.JobsAutofacModule.Migration>();
        builder.RegisterModule<EvriLix.Updater.UpdaterModule.Migration>();
        builder.RegisterModule<EvriLix.Analytics.AnalyticsModule.Migration>();
        builder.RegisterModule<EvriLix.Thumbnails.ThumbnailsModule.Migration>();
        builder.RegisterModule<EvriLix.V4.V4Module>();
        // Migration registers ComModule after V4Module, while V3 and V4 register it before.
        builder.RegisterModule<EvriLix.COM.ComModule.Migration>();
        builder.RegisterModule<EvriLix.Sharing.SharingModule.Migration>();
        builder.RegisterModule<EvriLix.SyncEngine.SyncEngineModule.Migration>();
    }
}
