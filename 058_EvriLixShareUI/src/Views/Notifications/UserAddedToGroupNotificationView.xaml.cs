/*
 * WPF user control code-behind; the XAML supplies all content and layout.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class UserAddedToGroupNotificationView : UserControl
    {
        public UserAddedToGroupNotificationView()
        {
            // Must run in the constructor so named elements exist before the control is used.
            InitializeComponent();
        }
    }
}
