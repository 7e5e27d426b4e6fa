/*
 * WPF user control whose constructor only loads the visual tree from its XAML file.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class UserGroupAccessGrantedNotificationView : UserControl
    {
        public UserGroupAccessGrantedNotificationView()
        {
            InitializeComponent();
        }
    }
}
