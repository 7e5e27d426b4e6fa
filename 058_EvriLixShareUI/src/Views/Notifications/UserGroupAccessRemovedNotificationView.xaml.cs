/*
 * Code-behind for a WPF user control; its XAML defines all of its display.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class UserGroupAccessRemovedNotificationView : UserControl
    {
        public UserGroupAccessRemovedNotificationView()
        {
            // Loads the markup; any bindings or handlers it declares are attached here.
            InitializeComponent();
        }
    }
}
