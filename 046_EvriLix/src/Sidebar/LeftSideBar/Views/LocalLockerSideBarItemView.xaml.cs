/*
 * Code-behind for a local locker's row. When the row loads, the popup is closed and handlers are
 * attached. A click on the attention icon opens the popup. The close button or a loss of focus
 * closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EvriLix.Sidebar.LeftSideBar.Views
{
    public partial class LocalLockerSideBarItemView : UserControl
    {
        public LocalLockerSideBarItemView()
        {
            InitializeComponent();
            Loaded += OnComponentLoaded;
        }

        private void OnComponentLoaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            HookEvents();
        }

        private void Initialize()
        {
            // Makes sure the popup starts closed whenever the row loads.
            PopupContainer.IsOpen = false;
        }
       
        private void HookEvents()
        {
            AttentionIcon.MouseDown += AttentionIconOnPreviewMouseDown;
            CloseButton.PreviewMouseDown += CloseButtonOnPreviewMouseDown;
            PopupContainer.LostFocus += PopupContainerOnLostFocus;
        }

        private void PopupContainerOnLostFocus(object sender, RoutedEventArgs e)
        {
            PopupContainer.IsOpen = false;
        }

        private void CloseButtonOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PopupContainer.IsOpen = false;
        }

        private void AttentionIconOnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            PopupContainer.IsOpen = true;
            // Marks the click handled so it stops routing up to parent elements.
            e.Handled = true;
        }
    }
}
