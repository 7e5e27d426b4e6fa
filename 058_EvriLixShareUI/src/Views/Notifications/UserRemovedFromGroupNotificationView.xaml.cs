/*
 * WPF user control with no added logic; the constructor only loads its XAML definition.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class UserRemovedFromGroupNotificationView : UserControl
    {
        public UserRemovedFromGroupNotificationView()
        {
            InitializeComponent();
        }
    }
}
