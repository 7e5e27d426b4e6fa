/*
 * Hosts the tray app's lifetime: the constructor loads settings and certificates, builds the
 * Autofac container and resolves the services the tray needs. InitializeMainMenu has to be called
 * after construction; it builds the menu window and the notify icon, and it routes sync status
 * events into icon updates. The notify icon is static and is shared with the static ShowMessage,
 * which falls back to a message box until an icon exists. Exit is raised by the initializer and
 * tears everything down in a fixed order, ending with Application.Exit.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.Registry;
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.AppLifecycle;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Helpers;
using EvriLix.Data.Languages;
using EvriLix.Logging;
using EvriLix.Infrastructure.CrashReporting.Interfaces;
using EvriLix.Shared.Contracts;
using EvriLix.SysTray.Enums;
using EvriLix.SysTray.IoC;
using EvriLix.SysTray.Properties;
using EvriLix.SysTray.Services.Communication;
using EvriLix.SysTray.Services.Message;
using UIComponents.Windows;

namespace EvriLix.SysTray
{
    // Inside the namespace, so that they win over the namespaces EvriLix.Application/.MessageBox/.Resources.
    using Application = System.Windows.Forms.Application;
    using MessageBox = System.Windows.Forms.MessageBox;
    using Resources = EvriLix.SysTray.Properties.Resources;

    public class SystrayApplicationContext : ApplicationContext
    {
        private const int TOAST_TIMEOUT = 3000;

        /// <summary>
        /// Static so ShowMessage can reach it without an instance; it stays null until
        /// IntializeNotifyIcon runs.
        /// </summary>
        private static NotifyIcon _notifyIcon;
        private readonly SysTrayInitializer _sysTrayInitializer;
        private readonly IAppLifecycleEventsService _appLifecycleEventsService;
        private SystrayMainWindow _systrayMenuWindow;
        private TrayIpcServices _ipcServices;
        private IBugsnagCrashReporter _bugsnagCrashReporter;
        private IBugsnagErrorLogger _bugsnagErrorLogger;

        private readonly MelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public SystrayApplicationContext()
        {
            // Set before LoadGlobalSettings so that the load already sees this process as the
            // non-main app.
            SettingsManager.IsMainApp = false;
            SettingsManager.LoadGlobalSettings();

            CertificateHelper.LoadCertificatesFromAssembly(EvriLix.Core.Functional.ApplicationSettings.EntryAssembly);
            // The container must exist before any GetInstance call below.
            AutofacInitializer.Initialize();

            // Messages are routed to ShowMessage only when the resolved service is the concrete
            // MessageService; any other implementation is left unhooked.
            if (AutofacInitializer.GetInstance<IErrorMessageService>() is MessageService messageService)
            {
                messageService.ShowMessage += (_, args) =>
                {
                    ShowMessage(args.MessageStr, args.TitleStr, args.MessageEnum);
                };
            }
            _appLifecycleEventsService = AutofacInitializer.GetInstance<IAppLifecycleEventsService>();
            _sysTrayInitializer = AutofacInitializer.GetInstance<SysTrayInitializer>();
            _sysTrayInitializer.Initialize();
            // The handler is attached after Initialize has returned, so an exit raised during
            // Initialize would not reach Exit.
            _sysTrayInitializer.ExitApplication += (s, e) =>
            {
                // Exit is async and runs as a task, so its window work has to go through the main
                // thread dispatcher.
                TaskRunner.Run(Exit);
            };
            AutofacInitializer.GetInstance<CommunicationService>().Initialize();
            _ipcServices = AutofacInitializer.GetInstance<TrayIpcServices>(); 

            EnableCrashReporting();
        }

        /// <summary>
        /// The icon is created before the SyncStatusUpdated handler is attached, so UpdateIcon
        /// always has an icon to change.
        /// </summary>
        public void InitializeMainMenu()
        {
            InitializeContextMenu();
            IntializeNotifyIcon();

            _sysTrayInitializer.SyncStatusUpdated += (s, e) =>
            {
                UpdateIcon(e);
            };
        }

        private void IntializeNotifyIcon()
        {
            // A previous icon is unhooked and disposed first, so clicks never reach a stale icon
            // and only one icon shows in the tray.
            if (_notifyIcon != null)
            {
                _notifyIcon.MouseClick -= OnMouseClick;
                _notifyIcon.Dispose();
            }

            _notifyIcon = new NotifyIcon();
            // Shows the up-to-date state until the first sync status event arrives.
            UpdateIcon(LockerStatus.UpToDate);
            _notifyIcon.MouseClick += OnMouseClick;
            _notifyIcon.Visible = true;
        }

        private void InitializeContextMenu()
        {
            // Any earlier menu window is unhooked and closed before being replaced, mirroring the
            // icon handling.
            if (_systrayMenuWindow != null)
            {
                _systrayMenuWindow.ForgotPasswordRequest -= OnForgotPasswordRequest;
                _systrayMenuWindow.Close();
            }

            _systrayMenuWindow = new SystrayMainWindow(_sysTrayInitializer.OnPasswordEnteredAsync);

            _systrayMenuWindow.ForgotPasswordRequest += OnForgotPasswordRequest;

            // Lets the WPF window receive keyboard input, such as password typing, while the
            // WinForms message loop runs.
            ElementHost.EnableModelessKeyboardInterop(_systrayMenuWindow);

            var menuInfo = _sysTrayInitializer.GetMenuInfo();

            _systrayMenuWindow.InitializeContextMenu(menuInfo);
        }

        /// <summary>
        /// Menu info is fetched fresh on every open, so the menu reflects the current state rather
        /// than the state at startup.
        /// </summary>
        private void ShowMenu()
        {
            _systrayMenuWindow.Activate();
            _systrayMenuWindow.ShowMenu(_sysTrayInitializer.GetMenuInfo());
        }

        /// <summary>
        /// A right click opens the menu and a left click opens the main app; other buttons do
        /// nothing. Errors are logged and not rethrown out of the event handler.
        /// </summary>
        private void OnMouseClick(object sender, MouseEventArgs args)
        {
            try
            {
                if (args.Button == MouseButtons.Right)
                {
                    ShowMenu();
                }
                else if (args.Button == MouseButtons.Left)
                {
                    _sysTrayInitializer.OpenMainApp(sender, args);
                }
            }
            catch (Exception exception)
            {
                _logger.Error("Exception thrown when showing systray menu", exception);
            }
        }

        /// <summary>
        /// This is an async void event handler, so the catch is the only place where a failed reset
        /// can be handled.
        /// </summary>
        private async void OnForgotPasswordRequest(object sender, EventArgs e)
        {
            try
            {
                await _sysTrayInitializer.ResetMasterPassword(sender, e);
            }
            catch (Exception ex)
            {
                _logger.Error("Reset master password failed", ex);
            }
        }

        /// <summary>
        /// Teardown order: lifecycle close is announced first, then the icon is hidden and the
        /// window closed, then owned objects are disposed, and the container is disposed last
        /// because those objects were resolved from it.
        /// </summary>
        private async Task Exit()
        {
            await _appLifecycleEventsService.ApplicationCloseSysTray();

            if (_notifyIcon != null)
            {
                _notifyIcon.Visible = false;
                _notifyIcon.Icon = null;
            }

            if (_systrayMenuWindow != null)
            {
                // The window belongs to the main thread, while Exit may run elsewhere, so the
                // close is marshalled through the dispatcher.
                TrayApp.MainThreadDispatcher.Invoke(_systrayMenuWindow.TryClose);
            }

            _ipcServices?.Dispose();
            _ipcServices = null;

            _notifyIcon?.Dispose();
            _sysTrayInitializer?.Dispose();
            AutofacInitializer.DisposeContainer();

            Application.Exit();
        }

        /// <summary>
        /// Does nothing before the icon exists. The theme is read on every call, so a theme change
        /// shows at the next status update.
        /// </summary>
        private void UpdateIcon(LockerStatus status)
        {
            if (_notifyIcon == null)
            {
                return;
            }

            if (RegistryService.IsLightTheme())
            {
                UpdateTrayIconLightTheme(_notifyIcon, status);
            }
            else
            {
                UpdateTrayIconDarkTheme(_notifyIcon, status);
            }
        }

        /// <summary>
        /// Any status not matched, UpToDate included, falls to the up-to-date icon. The tooltip
        /// puts the title and the status on two lines.
        /// </summary>
        private static void UpdateTrayIconLightTheme(NotifyIcon notifyIcon, LockerStatus status)
        {
            switch (status)
            {
                case LockerStatus.Syncing:
                    notifyIcon.Icon = Resources.SyncingLight;
                    notifyIcon.Text = $"{Strings.EvriLixTitle}\n{Strings.Syncing}";
                    break;

                case LockerStatus.NotConnectedToInternet:
                    notifyIcon.Icon = Resources.OfflineLight;
                    notifyIcon.Text = $"{Strings.EvriLixTitle}\n{Strings.NotConnectedToInternet}";
                    break;

                case LockerStatus.Warning:
                    notifyIcon.Icon = Resources.WarningLight;
                    notifyIcon.Text = $"{Strings.EvriLixTitle}\n{Strings.Warning}";
                    break;

                default:
                    notifyIcon.Icon = Resources.UpToDateLight;
                    notifyIcon.Text = $"{Strings.EvriLixTitle}\n{Strings.UpToDate}";
                    break;
            }
        }

        private static void UpdateTrayIconDarkTheme(NotifyIcon notifyIcon, LockerStatus status)
        {
            switch (status)
            {
                case LockerStatus.Syncing:
                    notifyIcon.Icon = Resources.SyncingDark;
                    notifyIcon.Text = $"{Strings.EvriLixTitle}\n{Strings.Syncing}";
                    break;

                case LockerStatus.NotConnectedToInternet:
                    notifyIcon.Icon = Resources.OfflineDark;
                    notifyIcon.Text = $"{Strings.EvriLixTitle}\n{Strings.NotConnectedToInternet}";
                    break;

                case LockerStatus.Warning:
                    notifyIcon.Icon = Resources.WarningDark;
                    notifyIcon.Text = $"{Strings.EvriLixTitle}\n{Strings.Warning}";
                    break;

                default:
                    notifyIcon.Icon = Resources.UpToDateDark;
                    notifyIcon.Text = $"{Strings.EvriLixTitle}\n{Strings.UpToDate}";
                    break;
            }
        }

        /// <summary>
        /// With an icon present, the message shows as a balloon tip with a 3000 ms timeout, using
        /// the icon mapped from the message type; otherwise it shows as a modal message box.
        /// </summary>
        public static void ShowMessage(string text, string title = "", MessageEnum type = MessageEnum.Info)
        {
            if (_notifyIcon != null)
            {
                _notifyIcon.ShowBalloonTip(TOAST_TIMEOUT, title, text, type.GetToolTipIcon());
            }
            else
            {
                MessageBox.Show(text, title, MessageBoxButtons.OK, type.GetMessageBoxIcon());
            }
        }

        private void EnableCrashReporting()
        {
            _bugsnagCrashReporter = AutofacInitializer.GetInstance<IBugsnagCrashReporter>();
            _bugsnagCrashReporter.Register();
            // A process-wide static event, so this handler sees unobserved exceptions from every
            // task.
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            _bugsnagErrorLogger = AutofacInitializer.GetInstance<IBugsnagErrorLogger>();
        }

        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Returns early if another handler has already observed the exception, so it is not
            // reported twice.
            if (e.Observed)
            {
                return;
            }

            _bugsnagErrorLogger?.Warning(e.Exception);
            // Marks the exception as observed so the runtime treats it as handled after it has
            // been logged.
            e.SetObserved();
        }
    }
}
