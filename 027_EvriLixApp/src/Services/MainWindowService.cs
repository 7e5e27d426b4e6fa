/*
 * Owns the WPF main window together with its tray icon and tray context menu, and reacts to
 * MediatR notifications. A left click on the tray icon toggles the window, and a right click opens
 * a menu that can toggle the window or exit. Show, hide and close are routed through the main
 * thread scheduler. The window hides itself when it loses focus unless the logout dialog is
 * visible, and that dialog follows the window's visibility. App state changes update the tray
 * tooltip and icon.
 */
#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Data;
using Application = System.Windows.Forms.Application;
using Clipboard = System.Windows.Forms.Clipboard;
using MessageBox = System.Windows.Forms.MessageBox;
using EvriLix.Shared.Data.Enums;
using EvriLix.UI.MainScreen.Views;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.Shared.Events.Reactive;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;
using EvriLix.Shared.Core.UI;
using EvriLix.Shared.Contracts.Updater;
using EvriLix.App.TrayIcon;
using System.Windows.Forms.Integration;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.FileTreeModule.Services;
using EvriLix.Shared.Contracts.Exceptions;
using System.Windows;
using EvriLix.Shared.Core.WindowsAPI;
using EvriLix.Shared.Contracts.Analytics;
using EvriLix.FileSystem.Services;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.App.Services;

internal sealed class MainWindowService :
  IDisposable,
  IMainWindowService,
  INotificationHandler<CloseApplicationMessage>,
  INotificationHandler<ShowMainWindowMessage>,
  INotificationHandler<ShowLogoutConfirmationDialog>,
  INotificationHandler<ApplicationStateChanged>,
  INotificationHandler<UserUnauthenticatedMessage>
{
  /// <summary>
  /// This view model is reused for every logout dialog; Initialize loads the latest request into it
  /// before each new view is created.
  /// </summary>
  private readonly LogOutConfirmationDialogViewModel _logoutConfirmationViewModel;
  /// <summary>
  /// Holds the most recently shown logout dialog, or null before any has been shown; the focus and
  /// visibility handlers below depend on it.
  /// </summary>
  private Window? _activeModal;
  private readonly MainWindow _mainWindow;
  private readonly IUpdaterServiceClient _updaterServiceClient;
  private readonly IMainThreadScheduler _mainThreadScheduler;
  private readonly NotifyIconWrapper _notifyIcon;
  private readonly TrayIconContextMenuView _contextMenuView;
  private readonly ISyncRootManager _syncRootManager;
  private readonly FileTreeExporter _fileTreeExporter;
  private readonly IAnalyticsService _analyticsService;
  private readonly FileSystemExporter _fileSystemExporter;
  private readonly IExceptionHandler<MainWindowService> _exceptionHandler;

  public MainWindowService(
    MainWindow mainWindow,
    IUpdaterServiceClient updaterServiceClient,
    IMainThreadScheduler mainThreadScheduler,
    ISyncRootManager syncRootManager,
    FileTreeExporter fileTreeExporter,
    FileSystemExporter fileSystemExporter,
    LogOutConfirmationDialogViewModel logoutConfirmationViewModel,
    IExceptionHandler<MainWindowService> exceptionHandler,
    IAnalyticsService analyticsService
  )
  {
    _logoutConfirmationViewModel = logoutConfirmationViewModel;
    _exceptionHandler = exceptionHandler;
    _fileSystemExporter = fileSystemExporter;
    _fileTreeExporter = fileTreeExporter;
    _syncRootManager = syncRootManager;
    _mainWindow = mainWindow;
    _updaterServiceClient = updaterServiceClient;
    _mainThreadScheduler = mainThreadScheduler;
    _analyticsService = analyticsService;
    // The tray icon becomes visible as soon as the wrapper is created.
    _notifyIcon = new NotifyIconWrapper(){
      OnLeftClicked = ToggleShowWindow,
      OnRightClicked = ShowTrayIconContextMenu
    };

    _mainWindow.IsVisibleChanged += MainWindowVisibilityChanged;
    _contextMenuView = new TrayIconContextMenuView(
      GetTrayIconContextMenuItems());
  }

  /// <summary>
  /// Each menu entry pairs a click action with its label: "open" toggles the window and "quit"
  /// calls the WinForms Application.Exit.
  /// </summary>
  private (Action onClicked, string content)[] GetTrayIconContextMenuItems()
  {
    return new (Action onClicked, string content)[]
    {
      (ToggleShowWindow, Translations.OpenEvriLixLabel),
      (Application.Exit, Translations.QuitLabel),
    };
  }

  private async void CheckForUpdates()
  {
    try
    {
      await _updaterServiceClient.CheckForUpdates();
    }
    catch (Exception e)
    {
      _exceptionHandler.HandleAsWarning(e, "Failed to manually check for update.");
    }
  }

  /// <summary>
  /// Keeps the logout dialog hidden or shown together with the main window; any exception raised
  /// while setting its visibility is swallowed.
  /// </summary>
  private void MainWindowVisibilityChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
  {
    if (_activeModal is null)
      return;

    try
    {
      _activeModal.Visibility = _mainWindow.Visibility;
    }
    catch (Exception)
    {
      // ignore
    }
  }

  private void ExportSyncRoot()
  {
    Clipboard.SetText(_fileSystemExporter.ExportSyncRoot());
  }

  private void ExportFileTree()
  {
    Clipboard.SetText(_fileTreeExporter.Export());
  }

  private void UnregisterSyncRoots()
  {
    _syncRootManager.UnregisterAll();
    MessageBox.Show("Sync roots were unregistered.");
  }

  public void InitializeWindow()
  {
    // Window setup runs on the dispatcher thread. Modeless keyboard interop lets this WPF window
    // receive keyboard input alongside WinForms.
    _mainThreadScheduler.Invoke(() =>
    {
      ElementHost.EnableModelessKeyboardInterop(_mainWindow);
      _mainWindow.InitializeComponent();
      _mainWindow.Deactivated += MainWindowOnDeactivated;
    });

    // The start event is sent after the dispatcher work has returned.
    _analyticsService.SendEvent(AnalyticsEvent.ClientStarted);
  }

  /// <summary>
  /// Losing focus hides the window, except while the logout dialog is visible, so moving focus into
  /// that dialog does not hide its owner.
  /// </summary>
  private void MainWindowOnDeactivated(object? sender, EventArgs e)
  {
    if (_activeModal?.IsVisible ?? false)
      return;

    HideWindow();
  }

  public void ShowWindow()
  {
    // Runs synchronously on the dispatcher; when Activate returns false, the window is minimized
    // and restored to bring it forward.
    _mainThreadScheduler.Invoke(() =>
    {
      _mainWindow.Show();

      // if main window cannot activate, force minimize and restore window
      if (!_mainWindow.Activate())
        ForceActivate();
    });
  }

  public void ForceActivate()
  {
    // force minimize and restore window
    SystemCommands.MinimizeWindow(_mainWindow);
    SystemCommands.RestoreWindow(_mainWindow);
  }

  /// <summary>
  /// HideWindow does no marshalling of its own: ToggleShowWindow routes it through the scheduler,
  /// and the Deactivated handler calls it from the window's own event.
  /// </summary>
  public void HideWindow()
  {
    _mainWindow.Hide();
  }

  public void ToggleShowWindow()
  {
    // IsVisible is read on the calling thread, before the show or hide is dispatched.
    if (_mainWindow.IsVisible)
      _mainThreadScheduler.Invoke(HideWindow);
    else
      ShowWindow();
  }

  public void CloseWindow()
  {
    _mainThreadScheduler.Invoke(() => _mainWindow.Close());
  }

  public void ShowTrayIconContextMenu()
  {
    _contextMenuView.Show();
    _contextMenuView.Activate();
    _contextMenuView.ShowContextMenu();
  }

  public void Dispose()
  {
    _notifyIcon.Dispose();
  }

  public Task Handle(ShowMainWindowMessage notification, CancellationToken cancellationToken)
  {
    // Failures are logged as warnings, so the notification still completes normally.
    try
    {
      ShowWindow();
    }
    catch (Exception e)
    {
      _exceptionHandler.HandleAsWarning(e, "Error during showing of main window");
    }

    return Task.CompletedTask;
  }

  public Task Handle(ShowLogoutConfirmationDialog notification, CancellationToken cancellationToken)
  {
    _logoutConfirmationViewModel.Initialize(notification.LogoutFromAllDevices);
    // Each request creates a new dialog owned by the main window and replaces the reference to any
    // earlier one. It opens modeless via Show, so this handler returns immediately.
    _activeModal = new LogOutConfirmationDialogView()
    {
      DataContext = _logoutConfirmationViewModel,
      Owner = _mainWindow,
    };

    _activeModal.Show();

    return Task.CompletedTask;
  }

  public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
  {
    // The tooltip is "EvriLix" and the state's description on a second line; the tray image is
    // swapped to match the same state.
    var tooltip = $"EvriLix\r\n{notification.NewState.ToDescription()}";
    _notifyIcon.SetToolTip(tooltip);
    _notifyIcon.ChangeTrayIcon(notification.NewState);

    return Task.CompletedTask;
  }

  public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
  {
    // Logging out closes the open logout dialog, if there is one.
    _activeModal?.Close();
    return Task.CompletedTask;
  }

  public Task Handle(CloseApplicationMessage notification, CancellationToken cancellationToken)
  {
    // Exits through the WinForms Application, the same call used by the tray menu's quit entry.
    Application.Exit();
    return Task.CompletedTask;
  }
}
