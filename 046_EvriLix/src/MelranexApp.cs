/*
 * Runs the process from start to finish. The constructor shows the splash and sets TLS, culture
 * and application settings. Main records ActiveInstance, starts the logger, gRPC setup and screen
 * bounds, checks write access to Documents, then calls Run. Run either passes a deep link on or
 * uses ApplicationProxy to become the running instance or forward its arguments, then checks the
 * tray app, builds App and the bootstrapper, and runs the WPF loop. As IApplication it counts
 * AppReady and CheckForUpdates subscribers and relays updater callbacks as events. Exit codes are
 * 0, -1 without write access, and -2 on failure.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Melranex.Common.Classes;
using Melranex.Common.Interfaces;
using Melranex.Common.Remoting;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Application;
using EvriLix.Application.DeepLink;
using EvriLix.Application.SingleInstance;
using EvriLix.Application.Utils;
using EvriLix.Core.Extensions;
using EvriLix.Core.gRPC;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Logging;
using EvriLix.Services;
using EvriLix.Splash;
using EvriLix.SystemBase;
using IO = EvriLix.SystemBase.IO;

namespace EvriLix {
  public class MelranexApp : SingletonMarshalByRefObject, IApplication {
    /// <summary>
    /// These counters change only through the explicit IApplication accessors below. Subscribing
    /// through the public AppReady event directly does not count toward IsHosted.
    /// </summary>
    private int _appReadySubscriberCount = 0;
    private int _checkForUpdatesSubscriberCount = 0;
    private const AppType CurrentAppType = AppType.Desktop;

    private App _app;
    private AppBootstrapper _bootstrapper;
    private MelranexLogger _logger;

    public string AppName { get; }
    public Version AppVersion { get; private set; }

    public event EventHandler<AppReadyEventArgs> AppReady;
    event EventHandler<AppReadyEventArgs> IApplication.AppReady {
      add {
        _appReadySubscriberCount++;
        AppReady += value;
      }
      remove {
        _appReadySubscriberCount--;
        AppReady -= value;
      }
    }

    /// <summary>
    /// This event is private, so handlers can be added only through IApplication, which keeps
    /// UpdateServiceAvailable in line with the subscriber count.
    /// </summary>
    private event EventHandler<CheckForUpdatesEventArgs> CheckForUpdates;
    event EventHandler<CheckForUpdatesEventArgs> IApplication.CheckForUpdates {
      add {
        _checkForUpdatesSubscriberCount++;
        CheckForUpdates += value;
      }
      remove {
        _checkForUpdatesSubscriberCount--;
        CheckForUpdates -= value;
      }
    }

    public event EventHandler RequestRestart;

    #region Properties

    /// <summary>
    /// Set at the start of Main and cleared in its finally block, so App.InvokeRunningInstance can
    /// find it only while Main is running.
    /// </summary>
    public static MelranexApp ActiveInstance { get; private set; }
    public bool IsHosted => _appReadySubscriberCount > 0;
    public bool UpdateServiceAvailable => _checkForUpdatesSubscriberCount > 0;

    #endregion

    #region Events

    public event EventHandler<UpdateEventArgs> FoundUpdates;
    public event EventHandler FoundNoUpdates;
    public event EventHandler InstalledUpdates;
    public event EventHandler UpdateRebootRequested;
    public event EventHandler<UpdateInfo> UpdateRequestedAppShutdown;
    public event EventHandler UpdateWasCancelled;

    #endregion

    #region Event Handlers

    /// <summary>
    /// The handler removes itself, so the splash is hidden only once, on the first idle after the
    /// dispatcher starts.
    /// </summary>
    private void OnMainThreadIdle(object sender, EventArgs e) {
      ComponentDispatcher.ThreadIdle -= OnMainThreadIdle;
      HideSplash();
    }

    /// <summary>
    /// Returns true only for Running, and every other status makes Run stop. TooNew asks the host
    /// to restart. NotRunning tries to open the tray app with the same arguments but still returns
    /// false, so this process exits in both cases.
    /// </summary>
    private bool EnsureCorrectVersionTrayAppIsRunning(string[] args) {
      var result = TrayApplicationControlHelper.CheckOnTrayApp();

      switch (result) {
        case TrayAppStatus.Running:
          return true;

        case TrayAppStatus.IncorrectVersion:
          _logger?.Error("TrayApp version is too old!");

          System.Windows.MessageBox.Show(
            Errors.TrayApplicationVersionTooOldError,
            Errors.TrayApplicationVersionTooOldErrorTitle,
            MessageBoxButton.OK,
            MessageBoxImage.Error
          );

          return false;

        case TrayAppStatus.TooNew:
          _logger?.Warning("TrayApp version is too new! Attempting to restart self.");

          DoRequestRestart();

          return false;

        case TrayAppStatus.NotRunning:
        default:
          _logger?.Error("TrayApp version is not present!");

          var started = TrayApplicationControlHelper.OpenTrayApp(args);

          if (!started) {
            System.Windows.MessageBox.Show(
              Errors.TrayApplicationNotRunningError,
              Errors.TrayApplicationNotRunningErrorTitle,
              MessageBoxButton.OK,
              MessageBoxImage.Error
            );
          }

          return false;
      }
    }

    #endregion

    public MelranexApp() {
      // The splash appears here, before Main runs, so it covers the rest of startup.
      ShowSplash();
      InitializeCLR();
      AppName = GetAppName();
      AppVersion = ApplicationSettings.AssemblyVersion;
    }

    public int Main(string[] args) {
      // Startup JIT profiling is stored under the app data folder as "Startup.Profile".
      ProfileOptimization.SetProfileRoot(PathConstants.AppDataPath);
      ProfileOptimization.StartProfile("Startup.Profile");

      ActiveInstance = this;

      InitializeLogger();

      TaskRunner.Run(SetupGrpc);

      InitializeScreenSettings();

      try {
        // The Documents check runs before any UI is built; without write access Main returns -1.
        if (!PathExtensions.HasWritePermissionOnDir(PathConstants.DefaultCloudLockerPath)) {
          System.Windows.MessageBox.Show(
            "EvriLix doesn't have a permission to create folders in Documents, which is required for the application to work.",
            Strings.Error,
            MessageBoxButton.OK,
            MessageBoxImage.Error
          );

          _logger.Error("EvriLix has no write access to Documents.");
          return -1;
        }

        Run(args);
      } catch (ReflectionTypeLoadException ex) {
        _logger.Fatal(
          ex,
          "Unhandled type load error for types " +
          $"{string.Join(", ", ex.Types?.Select(t => $"`{t?.Name ?? "<null>"}`") ?? Array.Empty<string>())}"
        );

        foreach (var le in ex.LoaderExceptions) {
          _logger.Fatal(le, "Inner LoaderException");
        }

        System.Windows.MessageBox.Show(
          $@"An unexpected error has forced EvriLix to close. {ex.Message}",
          Strings.Error,
          MessageBoxButton.OK,
          MessageBoxImage.Error
        );

        return -2;
      } catch (Exception e) {
        _logger.Fatal(e, "An unhandled exception occurred");

        System.Windows.MessageBox.Show(
          $@"An unexpected error has forced EvriLix to close. {e.Message}",
          Strings.Error,
          MessageBoxButton.OK,
          MessageBoxImage.Error
        );

        return -2;
      } catch {
        System.Windows.MessageBox.Show(@"An unknown error has forced EvriLix to close.", Strings.Error,
          MessageBoxButton.OK, MessageBoxImage.Error);

        return -2;
      } finally {
        _logger.FlushOnExit();
        HideSplash();
        ActiveInstance = null;
      }

      // Also reached when Run returns early, for example after forwarding to a running instance or
      // after a tray-app failure.
      return 0;
    }

    public int Terminate() => 0;

    public void UpdateDownloaded(UpdateEventArgs updateEventArgs) {
      // We don't need to do anything here
    }

    public void UpdateFound(UpdateEventArgs e) {
      _logger?.Info($"A new update has been found: {e.UpdateInfo?.Version}");

      FoundUpdates?.Invoke(this, e);
    }

    public void NoUpdatesFound() => FoundNoUpdates?.Invoke(this, EventArgs.Empty);

    public void UpdateInstalled() => InstalledUpdates?.Invoke(this, EventArgs.Empty);

    public void UpdateRequiresReboot() => UpdateRebootRequested?.Invoke(this, EventArgs.Empty);

    public void UpdateCancelled() => UpdateWasCancelled?.Invoke(this, EventArgs.Empty);

    public void UpdateRequiresAppShutdown(UpdateInfo e) => UpdateRequestedAppShutdown?.Invoke(this, e);

    public async Task InvokeRunningInstance(string[] args) {
      // _bootstrapper stays null until Run builds it, so forwarded arguments that arrive before
      // then are dropped.
      if (_bootstrapper != null) {
        var launchArguments = LaunchArguments.Process(args);

        await _bootstrapper.ProcessRemoteInvocation(launchArguments);
      }
    }

    public void DoAppReady(string updateChannel = null) {
      // A null or whitespace channel becomes "default". The check delay and the interval are then
      // passed as whole seconds, with fractions truncated by the int cast.
      if (string.IsNullOrWhiteSpace(updateChannel)) {
        // We don't need to know the exact channel here, as it won't be
        // logical for Locker, so let's agree on some default one.
        updateChannel = "default";
      }

      var e = new AppReadyEventArgs(
        (int)Constants.UpdaterInitialCheckDelay.TotalSeconds,
        (int)Constants.UpdaterDelayBetweenChecks.TotalSeconds,
        "https://updates.example/apps/windows/meta/EvriLix/latest/update.xml",
        updateChannel
      ) {
        Certification = new Certification {
          CertificateName = "example signer ltd.",
          CertificateThumbprint = "6c8460c71705a019f5f78af957a57e55d564fb3a",
          IssuerOid = "2.5.4.15",
        },
      };
      FireAppReady(e);
    }

    public void DoCheckForUpdates() {
      FireCheckForUpdates(new CheckForUpdatesEventArgs(""));
    }

    public void DoRequestRestart() {
      FireRequestRestart(EventArgs.Empty);
    }

    public void ShowSplash() {
      if (!CheckMutex()) {
        // The splash appears only when no mutex exists with the identifier that Run also passes to
        // CreateOrInvoke.
        MelranexSplash.Show();
      }
    }

    public void HideSplash() => MelranexSplash.Hide();

    public static string GetAppName() {
      // The simple name is the text before the first comma of the assembly's full name, for
      // example "EvriLix" from "EvriLix, Version=…".
      var entryAssemblySplit = ApplicationSettings.EntryAssembly.FullName.Split(',');
      return entryAssemblySplit.Length < 1 ? "EvriLix" : entryAssemblySplit[0];
    }

    private void Run(string[] args) {
      _logger.Info($"Running application with args: {args.Join(" ")}");

      var launchArguments = LaunchArguments.Process(args);
      // A DeepLink launch hands its arguments to DeepLinkClient and returns without creating any
      // UI.
      if (launchArguments.Command == LaunchCommand.DeepLink) {
        _logger.Info("Application started through deep link");
        var deepLinkClient = new DeepLinkClient();
        deepLinkClient.HandleDeepLink(args);
        return;
      }

      // The using declaration disposes the proxy only when Run returns, which is after _app.Run
      // ends, so the proxy lives for the whole UI session.
      using var proxy = new ApplicationProxy();
      // False means an existing instance received these arguments, so this process ends.
      if (!proxy.CreateOrInvoke("{981996C5-E50D-4A9B-817B-E368932B3C4A}", args)) {
        _logger.Info("Running instance of application detected, exiting");
        return;
      }
      // The fatal-exception logger is attached only once this process is the primary instance.
      AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

      if (!EnsureCorrectVersionTrayAppIsRunning(args)) {
        return;
      }

      _logger.Info("Initializing application");
      // App is created and its markup loaded before the bootstrapper, because the bootstrapper
      // casts its Application to App in OnStartup.
      _app = new App();
      ApplicationEventsLogging.Configure(_app);
      _app.InitializeComponent();

      _bootstrapper = new AppBootstrapper(proxy, launchArguments);
      _bootstrapper.Initialize();

      ComponentDispatcher.ThreadIdle += OnMainThreadIdle;

      _logger.Info("App initialization finished, starting");
      // Blocks until the WPF application exits.
      _app.Run();
    }

    private void InitializeLogger() {
      _logger = MelranexLoggerInitializer.GetInstance();
      GrpcLogger.Setup(_logger);
    }

    private void SetupGrpc() {
      IpcOptions.Instance.PipesPattern = "evrilix-*.*";
    }

    private void InitializeScreenSettings() {
      TaskRunner.Run(ScreenSettingsLoader.LoadWindowBounds);
    }

    /// <summary>
    /// Uses the same identifier that Run passes to ApplicationProxy.CreateOrInvoke.
    /// </summary>
    private bool CheckMutex() => Mutex.TryOpenExisting("{981996C5-E50D-4A9B-817B-E368932B3C4A}", out _);

    private void InitializeCLR() {
      // Limits ServicePointManager connections to TLS 1.2 and 1.3.
      ServicePointManager.SecurityProtocol
        = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
      // Sets the invariant UI culture on the current thread and as the default for new threads.
      CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

      var processPath = System.Windows.Forms.Application.ExecutablePath;
      var processDirectory = IO.GetDirectoryName(processPath);

      var assembly = Assembly.GetEntryAssembly();
      // GetEntryAssembly can return null when the process is not started from a managed
      // executable. The fallback uses the assembly that contains MelranexApp and its folder, and
      // it sets ResourceAssembly so WPF loads resources from that assembly.
      if (!(assembly is null)) {
        ApplicationSettings.Initialize(assembly, processPath, processDirectory, CurrentAppType);
        return;
      }

      try {
        var locationAssembly = Assembly.GetAssembly(typeof(MelranexApp));
        processDirectory = IO.GetDirectoryName(locationAssembly.Location);
        ApplicationSettings.Initialize(locationAssembly, processPath, processDirectory, CurrentAppType);

        System.Windows.Application.ResourceAssembly = locationAssembly;
      } catch (Exception) {
        throw;
      }
    }

    #region Invocations

    // Emit CheckForUpdates event
    private void FireCheckForUpdates(CheckForUpdatesEventArgs e) => CheckForUpdates?.Invoke(this, e);

    // Emit AppReady event
    private void FireAppReady(AppReadyEventArgs e) => AppReady?.Invoke(this, e);

    // Emit RequestRestart event
    private void FireRequestRestart(EventArgs e) => RequestRestart?.Invoke(this, e);

    #endregion

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
      // A non-Exception ExceptionObject becomes null through the as cast.
      _logger?.Fatal(e.ExceptionObject as Exception);
    }
  }
}
