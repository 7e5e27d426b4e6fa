/*
 * Minimal WPF code-behind: the constructor only loads the XAML that defines this control.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class UserAccessExpiredNotificationView : UserControl
    {
        public UserAccessExpiredNotificationView()
        {
            InitializeComponent();
        }
    }
}
