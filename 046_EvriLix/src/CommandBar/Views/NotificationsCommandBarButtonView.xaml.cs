/*
 * Code-behind that closes the notifications drop-down when the user clicks outside it. Once
 * loaded, it captures the mouse for its subtree whenever NotificationsPanel becomes visible. An
 * outside click, or a loss of capture while the panel is visible, calls the view model's OnClick,
 * which toggles the drop-down shut.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriLix.CommandBar.Views
{
    public partial class NotificationsCommandBarButtonView : UserControl
    {
        public NotificationsCommandBarButtonView()
        {
            InitializeComponent();

            Loaded += OnComponentLoaded;
        }

        private void OnComponentLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed first so that later Loaded events cannot attach these handlers again.
            Loaded -= OnComponentLoaded;
            NotificationsPanel.IsVisibleChanged += NotificationsPanel_IsVisibleChanged;
            Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, OnOutsideClick);
        }

        protected override void OnIsMouseCapturedChanged(DependencyPropertyChangedEventArgs e)
        {
            // Capture can be taken away by another element; if the panel is still open, calling
            // OnClick closes it.
            if (Mouse.Captured == null && NotificationsPanel.Visibility == Visibility.Visible)
            {
                ((ViewModels.NotificationsCommandBarButtonViewModel)DataContext).OnClick();
            }

            base.OnIsMouseCapturedChanged(e);
        }

        private void NotificationsPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                return;
            }

            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void OnOutsideClick(object sender, MouseButtonEventArgs e)
        {
            ((ViewModels.NotificationsCommandBarButtonViewModel)DataContext).OnClick();
            ReleaseMouseCapture();
        }
    }
}
