using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class InvitedNotificationView : UserControl
    {
        public InvitedNotificationView()
        {
            // Loads the XAML; x:Name values must match bound property names.
            InitializeComponent();
        }
    }
}
