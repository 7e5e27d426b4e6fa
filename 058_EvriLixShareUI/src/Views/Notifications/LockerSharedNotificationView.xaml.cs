using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class LockerSharedNotificationView : UserControl
    {
        public LockerSharedNotificationView()
        {
            // Loads the XAML; x:Name values must match bound property names.
            InitializeComponent();
        }
    }
}
