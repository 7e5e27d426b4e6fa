using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class InvitedFirstTimeNotificationView : UserControl
    {
        public InvitedFirstTimeNotificationView()
        {
            // Loads the XAML; x:Name values must match bound property names.
            InitializeComponent();
        }
    }
}
