/*
 * Code-behind for a WPF user control; everything shown is defined in its XAML.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class LockerRejectedNotificationView : UserControl
    {
        public LockerRejectedNotificationView()
        {
            // Builds the element tree from the XAML; without this call the control renders empty.
            InitializeComponent();
        }
    }
}
