/*
 * Sets up the WPF and Caliburn Micro application on top of an Autofac container. The constructor
 * resolves the window manager, lifecycle service and logger, then hooks crash reporting and the
 * exception handlers. OnStartup links the ApplicationProxy to the App so later launches can
 * forward their arguments, starts the window manager with the initial arguments, then resolves the
 * IPC services that OnExit disposes. Forwarded arguments go through ProcessRemoteInvocation, and
 * Configure installs the Caliburn logger, a key-trigger parser and a view-location rule.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Caliburn.Micro;
using Microsoft.Xaml.Behaviors;
using EvriLix.Application;
using EvriLix.Application.Interfaces;
using EvriLix.Application.Logging;
using EvriLix.Application.SingleInstance;
using EvriLix.Core.Extensions;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.AppLifecycle;
using EvriLix.Data.Enums;
using EvriLix.Ioc;
using EvriLix.Infrastructure.CrashReporting.Interfaces;
using EvriLix.Shared.Contracts;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.Communication;

namespace EvriLix {
  public class AppBootstrapper: AutofacBootstrapper {
    private readonly IMelranexLogger _logger;
    private readonly IApplicationWindowManager _lockerWindowManager;
    private readonly ApplicationProxy _applicationProxy;
    private readonly IAppLifecycleEventsService _appLifecycleEventsService;

    private IBugsnagCrashReporter _bugsnagReporter;
    private IBugsnagErrorLogger _bugsnagLogger;

    private LaunchArguments _launchArguments;
    private AppIpcServices _ipcServices;

    /// <summary>
    /// Services are resolved from Container here, before MelranexApp calls Initialize, so these
    /// registrations must already be available when the object is built.
    /// </summary>
    public AppBootstrapper(ApplicationProxy applicationProxy, LaunchArguments launchArguments) {
      _applicationProxy = applicationProxy;
      _launchArguments = launchArguments;

      _lockerWindowManager = Container.Resolve<IApplicationWindowManager>();
      _appLifecycleEventsService = Container.Resolve<IAppLifecycleEventsService>();
      _logger = Container.Resolve<IMelranexLogger>();

      // Crash reporting runs first so that _bugsnagLogger is assigned before any handler attached
      // below can fire; the handlers also use null-conditionals in case it is still missing.
      EnableCrashReporting();
      AttachUnobservedTaskExceptionHandler();
      AttachCaliburnActionExceptionHandler();
    }

    public async Task LaunchApp(LaunchArguments launchArguments) {
      await _lockerWindowManager.StartApp(launchArguments);
    }

    /// <summary>
    /// Reached through MelranexApp.InvokeRunningInstance with arguments forwarded from another
    /// launch. Invalid arguments go to the error state, DeepLinkReceived only refreshes the MFA
    /// status, and every other command goes to the window manager.
    /// </summary>
    public Task ProcessRemoteInvocation(LaunchArguments launchArguments) {
      if (!launchArguments.IsValid)
        return _lockerWindowManager.HandleErrorState(launchArguments);

      return launchArguments.Command == LaunchCommand.DeepLinkReceived
        ? HandleDeepLinkArguments()
        : _lockerWindowManager.ExecuteCommand(launchArguments);
    }

    protected override async void OnStartup(object sender, StartupEventArgs e) {
      base.OnStartup(sender, e);
      // The cast holds because MelranexApp.Run creates an App instance before it builds this
      // bootstrapper.
      _applicationProxy.ListenForInvoke((App)Application);

      _appLifecycleEventsService.OpenApp(_launchArguments.Source);
      await LaunchApp(_launchArguments);

      // After the first launch the startup arguments are replaced with a fresh instance, so the
      // stored startup command is no longer held here.
      _launchArguments = new LaunchArguments();
      SettingsManager.LoadGlobalSettings();
      // The IPC services are resolved only after launch. OnExit disposes them through a
      // null-conditional because the app can exit before this line runs.
      _ipcServices = Container.Resolve<AppIpcServices>();
    }

    protected override void OnExit(object sender, EventArgs e) {
      _ipcServices?.Dispose();
      _ipcServices = null;
      base.OnExit(sender, e);
    }

    protected override void Configure() {
      base.Configure();
      SetupCaliburnLogger();
      EnableKeyTriggerAttaching();
      SetupNamespaceMapping();
    }

    private void SetupNamespaceMapping() {
      var viewNamespaceMappingPattern = RegExHelper.NamespaceToRegEx("ViewModels.");
      var namePattern = RegExHelper.GetNamespaceCaptureGroup("nsbefore") + viewNamespaceMappingPattern;
      var replacement = $"Views.${{nsbefore}}";
      ViewLocator.AddTypeMapping(namePattern, null, replacement, "View");
    }

    private async Task HandleDeepLinkArguments() {
      await _lockerWindowManager.UpdateMfaStatus();
    }

    private void EnableCrashReporting() {
      _bugsnagReporter = Container.Resolve<IBugsnagCrashReporter>();
      _bugsnagReporter.Register();
      _bugsnagLogger = Container.Resolve<IBugsnagErrorLogger>();
    }

    private void AttachCaliburnActionExceptionHandler() {
      Coroutine.Completed += OnCaliburnCoroutineCompleted;
    }

    private void AttachUnobservedTaskExceptionHandler() {
      System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    /// <summary>
    /// Already handled exceptions are skipped. Handled is not set here, so reporting does not
    /// change how the exception is then treated.
    /// </summary>
    protected override void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
      if (e.Handled) {
        return;
      }
      _logger?.Error($"Unhandled application exception: {e.Exception}");
      _bugsnagLogger?.Unhandled(e.Exception);
    }

    /// <summary>
    /// After the exception is logged and sent as a warning, SetObserved marks it as observed for
    /// the runtime.
    /// </summary>
    private void OnUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e) {
      if (e.Observed)
        return;

      _logger?.Error($"An unobserved Task exception has been caught: {e.Exception}");
      _bugsnagLogger?.Warning(e.Exception);
      e.SetObserved();
    }

    /// <summary>
    /// Completed fires for every Caliburn coroutine; only the ones that end with an error are
    /// reported.
    /// </summary>
    private void OnCaliburnCoroutineCompleted(object sender, ResultCompletionEventArgs e) {
      if (e.Error == null)
        return;
      _logger?.Error($"An unhandled exception in Caliburn Micro coroutine has been caught: {e.Error}");
      _bugsnagLogger?.Warning(e.Error);
    }

    private void EnableKeyTriggerAttaching() {
      var defaultCreateTrigger = Parser.CreateTrigger;

      // Example: "[Key Enter]" loses its brackets to become "Key Enter", splits on whitespace into
      // ["Key", "Enter"], and yields a KeyTrigger for Key.Enter. The parse ignores case, so
      // "enter" also works. Other texts such as "[Event Click]" go to the default parser
      // unchanged.
      Parser.CreateTrigger = (target, triggerText) => {
        if (triggerText == null) {
          return defaultCreateTrigger(target, null);
        }

        var triggerDetail = triggerText
          .Replace("[", string.Empty)
          .Replace("]", string.Empty)
          .Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);

        if (triggerDetail[0] == "Key") {
          return new KeyTrigger { Key = (System.Windows.Input.Key)Enum.Parse(typeof(System.Windows.Input.Key), triggerDetail[1], true) };
        }

        return defaultCreateTrigger(target, triggerText);
      };
    }

    private void SetupCaliburnLogger() {
      // Every Caliburn log request gets a UiActionsLogger that wraps the logger resolved in the
      // constructor.
      LogManager.GetLog = _ => {
        return new UiActionsLogger(_logger);
      };
    }
  }
}
