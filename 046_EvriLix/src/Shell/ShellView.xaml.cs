/*
 * Code-behind for the main window. It makes itself the application's main window and restores its
 * saved position and size once the screen settings loader has bounds. When closing, it writes its
 * restore bounds and state to isolated storage. A window-procedure hook brings the window forward
 * when the system close command arrives while it owns other windows. ShowActiveWindow is the entry
 * point for showing the window. The first call that passes its onlyIfActive check also starts the
 * one-time load of the saved bounds.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using DevExpress.Xpf.Core;
using EvriLix.Application.Utils;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.Shell
{
    public partial class ShellView : Window, IShell
    {
        /// <summary>
        /// Win32 message id and command value that WindowProc matches against to detect the system
        /// close command.
        /// </summary>
        private const uint WM_SYSCOMMAND = 0x0112;
        private const uint SC_CLOSE = 0xF060;

        /// <summary>
        /// Set once the saved bounds are applied, so ShowActiveWindow does not load them again on
        /// later calls.
        /// </summary>
        private bool _isSettingsLoaded;

        public bool IsActivated { get; set; }

        public ShellView()
        {
            // Registered at once; OnActivated repeats this each time the window is activated.
            System.Windows.Application.Current.MainWindow = this;
            ClearAutomationEventsHelper.IsEnabled = false;
            InitializeComponent();
            // The HwndSource exists only after the window loads, so the hook is attached then.
            Loaded += HookEvents;
        }

        private void HookEvents(object sender, RoutedEventArgs a)
        {
            (PresentationSource.FromDependencyObject(this) as HwndSource)?.AddHook(WindowProc);
            Closing += (s, e) => SaveWindowSettings();
            // Unsubscribed so that the hook and the Closing handler are added only once.
            Loaded -= HookEvents;
        }

        public void ShowActiveWindow(bool onlyIfActive, bool shouldRestore)
        {
            // With onlyIfActive set, a window whose IsActivated is false is left untouched.
            if (onlyIfActive && !IsActivated)
            {
                return;
            }

            // Exceptions from Show are swallowed so that activation and the settings load still
            // run.
            try
            {
                Show();
            }
            catch
            {
            }

            Activate();

            // Restores only from minimized; a maximized window stays maximized.
            if (shouldRestore && WindowState == WindowState.Minimized)
            {
                SystemCommands.RestoreWindow(this);
            }

            if (!_isSettingsLoaded)
            {
                LoadWindowSettings(null, EventArgs.Empty);
            }
        }

        private void LoadWindowSettings(object sender, EventArgs e)
        {
            // With no bounds yet, the method subscribes itself as the WindowBoundsLoaded handler
            // and retries when the loader raises the event.
            if (ScreenSettingsLoader.WindowBounds.IsEmpty)
            {
                ScreenSettingsLoader.WindowBoundsLoaded += LoadWindowSettings;
                return;
            }

            // Removed once bounds exist, so later WindowBoundsLoaded events do not reapply them.
            ScreenSettingsLoader.WindowBoundsLoaded -= LoadWindowSettings;
            Visibility = Visibility.Visible;
            _isSettingsLoaded = true;
            ShowInTaskbar = true;

            try
            {
                // Non-positive coordinates keep the current position. For example, a saved Left of
                // 0 or -8 leaves Left unchanged, while 120 is applied.
                if (ScreenSettingsLoader.WindowBounds.Left > 0d)
                {
                    Left = ScreenSettingsLoader.WindowBounds.Left;
                }

                if (ScreenSettingsLoader.WindowBounds.Top > 0d)
                {
                    Top = ScreenSettingsLoader.WindowBounds.Top;
                }

                Width = ScreenSettingsLoader.WindowBounds.Width;
                Height = ScreenSettingsLoader.WindowBounds.Height;
                WindowState = ScreenSettingsLoader.State;
            }
            catch (Exception)
            {
            }
        }

        private void SaveWindowSettings()
        {
            // A per-user, per-assembly isolated store.
            IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForAssembly();

            try
            {
                // FileMode.Create overwrites the previous contents.
                using (var stream = new IsolatedStorageFileStream("EvriLixWindowSettings", FileMode.Create, storage))
                using (var writer = new StreamWriter(stream))
                {
                    // RestoreBounds keeps the normal size even when the window is maximized or
                    // minimized. Example: a maximized window with normal bounds 100,50 and size
                    // 800x600 writes "100;50;800;600;2".
                    writer.WriteLine(string.Format("{0};{1};{2};{3};{4}",
                        RestoreBounds.X, RestoreBounds.Y, RestoreBounds.Width, RestoreBounds.Height, (int)WindowState));
                }
            }
            catch (Exception)
            {
            }
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_CanClose(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void CommandBinding_MaximizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void CommandBinding_MinimizeExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CommandBinding_RestoreExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        /// <summary>
        /// Does nothing if DataContext is not a ShellViewModel.
        /// </summary>
        private void CommandBinding_LockExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            (DataContext as ShellViewModel)?.LockButtonClicked();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            System.Windows.Application.Current.MainWindow = this;
        }

        private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Acts only while this window owns other windows. handled stays false, so the close
            // message still passes on.
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == SC_CLOSE && OwnedWindows.Count > 0)
            {
                BringToFront();
            }

            return hwnd;
        }

        public void BringToFront()
        {
            // Topmost is set briefly to raise the window above others and then cleared so it does
            // not stay on top. The call also restores the window if it is minimized.
            Topmost = true;
            ShowActiveWindow(false, true);
            Topmost = false;
        }

        public void Minimize()
        {
            SystemCommands.MinimizeWindow(this);
        }
    }
}
