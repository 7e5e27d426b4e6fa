/*
 * Mirrors the main window's WindowState into a dependency property on the header bar so XAML can
 * bind to it. On initialization it copies the current state and subscribes to the window's
 * StateChanged event, which refreshes the property on each change.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Shell {
    using Application = System.Windows.Application;

    public partial class HeaderBarView : UserControl {
        public static readonly DependencyProperty WindowStateProperty = DependencyProperty.Register("WindowState", typeof(WindowState), typeof(HeaderBarView), new PropertyMetadata(WindowState.Normal));

        public HeaderBarView() {
            Initialized += OnInitialized;
            InitializeComponent();
        }

        public WindowState WindowState {
            get => (WindowState)GetValue(WindowStateProperty);
            set => SetValue(WindowStateProperty, value);
        }

        void OnInitialized(object sender, System.EventArgs e) {
            // With no main window yet, the property keeps its registered default of Normal and
            // later state changes are not tracked.
            if (Application.Current.MainWindow == null) {
                return;
            }

            WindowState = Application.Current.MainWindow.WindowState;
            Application.Current.MainWindow.StateChanged += MainWindowOnStateChanged;
        }

        private void MainWindowOnStateChanged(object sender, System.EventArgs e) {
            if (Application.Current.MainWindow == null) {
                return;
            }

            WindowState = Application.Current.MainWindow.WindowState;
        }
    }
}
