using System.Windows;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Extensions;
using IExceptionHandler = EvriLix.Shared.Contracts.IExceptionHandler;
using Application = System.Windows.Application;

namespace EvriLix.App
{
	internal sealed class MainWindowService : IDisposable,
		IMainWindowService,
		EvriLix.Shared.Contracts.UI.IMainWindowService,
		INotificationHandler<CloseApplicationMessage>,
		INotificationHandler<ShowMainWindowMessage>,
		INotificationHandler<ShowLogoutConfirmationDialog>,
		INotificationHandler<ApplicationStateChanged>,
		INotificationHandler<LogoutChainStartedMessage>
	{
		private Window? _activeModal;
		private bool _windowInitialized;
		private readonly MainWindow _mainWindow;
		private readonly NotifyIconWrapper _notifyIcon;
		private readonly TrayIconContextMenuView _contextMenuView;
		private readonly IAnalyticsService _analyticsService;
		private readonly IDebugMenu _debugMenu;
		private readonly LogOutConfirmationDialogViewModel _logoutConfirmationViewModel;
		private readonly IExceptionHandler<MainWindowService> _exceptionHandler;

		public MainWindowService(MainWindow mainWindow,
								 LogOutConfirmationDialogViewModel logoutConfirmationViewModel,
								 IExceptionHandler<MainWindowService> exceptionHandler,
								 IAnalyticsService analyticsService,
								 IDebugMenu debugMenu,
								 ILogger<NotifyIconWrapper> notifyIconLogger)
		{
			_logoutConfirmationViewModel = logoutConfirmationViewModel;
			_exceptionHandler = exceptionHandler;
			_mainWindow = mainWindow;
			_analyticsService = analyticsService;
			_debugMenu = debugMenu;
			_notifyIcon = new NotifyIconWrapper(notifyIconLogger)
			{
				OnLeftClicked = ToggleShowWindow,
				OnRightClicked = ShowTrayIconContextMenu
			};

			_mainWindow.IsVisibleChanged += MainWindowVisibilityChanged;
			_contextMenuView = new(GetTrayIconContextMenuItems());
		}

		private (Action, string)[] GetTrayIconContextMenuItems()
		{
			return new (Action, string)[]
			{
				(ToggleShowWindow, Translations.OpenEvriLixLabel),
#if DEBUG
				(DebugMenu, "DebugMenu"),
#endif
				(System.Windows.Forms.Application.Exit, Translations.QuitLabel)
			};
		}

		public void DebugMenu()
		{
			try
			{
				_debugMenu.Show();
			}
			catch (Exception exception)
			{
				_exceptionHandler.HandleAsWarning(exception, "Failed to show debug menu.");
			}
		}

		private void MainWindowVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (_activeModal == null)
			{
				return;
			}
			try
			{
				_activeModal.Visibility = _mainWindow.Visibility;
			}
			catch (Exception)
			{
				//Do nothing
			}
		}

		public void InitializeWindow()
		{
			if (_windowInitialized)
			{
				return;
			}

			_windowInitialized = true;
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(_mainWindow);
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(_contextMenuView);
				_mainWindow.InitializeComponent();
				_mainWindow.Deactivated += MainWindowOnDeactivated;
			});
			_analyticsService.SendEvent(AnalyticsEvent.DeviceRegistration);
		}

		private void MainWindowOnDeactivated(object? sender, EventArgs e)
		{
			if (_activeModal?.IsVisible == true)
			{
				return;
			}
			HideWindow();
		}

		public void ShowWindow()
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				_mainWindow.AlignToPosition();
				_mainWindow.Show();
				if (!_mainWindow.Activate())
				{
					ForceActivate();
				}
			});
		}

		public void ForceActivate()
		{
			SystemCommands.MinimizeWindow(_mainWindow);
			SystemCommands.RestoreWindow(_mainWindow);
		}

		public void HideWindow()
		{
			System.Windows.Input.FocusManager.SetFocusedElement(_mainWindow, null);
			System.Windows.Input.Keyboard.ClearFocus();
			_mainWindow.Hide();
		}

		public void ToggleShowWindow()
		{
			if (_mainWindow.IsVisible)
			{
				System.Windows.Application.Current.Dispatcher.Invoke(HideWindow);
			}
			else
			{
				ShowWindow();
			}
		}

		public void CloseWindow()
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() => _mainWindow.Close());
		}

		public void ShowTrayIconContextMenu()
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				_contextMenuView.Show();
				_contextMenuView.Activate();
				_contextMenuView.ShowContextMenu();
			});
		}

		public void Dispose()
		{
			_notifyIcon.Dispose();
		}

		public Task Handle(ShowMainWindowMessage notification, CancellationToken cancellationToken)
		{
			try
			{
				ShowWindow();
			}
			catch (Exception exception)
			{
				_exceptionHandler.HandleAsWarning(exception, "Error during showing of main window");
			}

			return Task.CompletedTask;
		}

		public Task Handle(ShowLogoutConfirmationDialog notification, CancellationToken cancellationToken)
		{
			_logoutConfirmationViewModel.Initialize(notification.LogoutFromAllDevices);
			System.Windows.Application.Current.Dispatcher.Invoke(() =>
			{
				_activeModal = new LogOutConfirmationDialogView
				{
					DataContext = _logoutConfirmationViewModel,
					Owner = _mainWindow
				};
				System.Windows.Forms.Integration.ElementHost.EnableModelessKeyboardInterop(_activeModal);
				_activeModal.Show();
			});
			return Task.CompletedTask;
		}

		public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
		{
			var toolTip = $"EvriLix{Environment.NewLine}{notification.NewState.ToDescription()}";
			_notifyIcon.SetToolTip(toolTip);
			_notifyIcon.ChangeTrayIcon(notification.NewState);
			return Task.CompletedTask;
		}

		public Task Handle(LogoutChainStartedMessage notification, CancellationToken cancellationToken)
		{
			System.Windows.Application.Current.Dispatcher.Invoke(() => _activeModal?.Close());
			return Task.CompletedTask;
		}

		public Task Handle(CloseApplicationMessage notification, CancellationToken cancellationToken)
		{
			System.Windows.Forms.Application.Exit();

			return Task.CompletedTask;
		}
	}
}
