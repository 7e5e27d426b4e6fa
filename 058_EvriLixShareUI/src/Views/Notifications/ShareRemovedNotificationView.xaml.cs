/*
 * WPF user control with no code beyond loading the visual tree declared in XAML.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class ShareRemovedNotificationView : UserControl
    {
        public ShareRemovedNotificationView()
        {
            InitializeComponent();
        }
    }
}
