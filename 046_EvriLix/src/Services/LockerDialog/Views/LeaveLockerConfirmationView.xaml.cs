/*
 * Code-behind that only loads the leave-locker confirmation layout from XAML.
 */
using System.Windows.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class LeaveLockerConfirmationView : UserControl
    {
        public LeaveLockerConfirmationView()
        {
            InitializeComponent();
        }
    }
}
