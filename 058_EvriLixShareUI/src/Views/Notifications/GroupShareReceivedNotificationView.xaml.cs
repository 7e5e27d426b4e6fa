/*
 * WPF user control code-behind with no logic of its own; its layout and content come from the
 * paired XAML.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class GroupShareReceivedNotificationView : UserControl
    {
        public GroupShareReceivedNotificationView()
        {
            InitializeComponent();
        }
    }
}
