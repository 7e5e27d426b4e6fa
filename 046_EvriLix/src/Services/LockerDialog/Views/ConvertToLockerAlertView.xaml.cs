/*
 * Code-behind for the convert-to-locker alert window; it only loads its XAML.
 */
using EvriLix.UIControls.Styles.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class ConvertToLockerAlertView : LockerDialogWindow
    {
        public ConvertToLockerAlertView()
        {
            InitializeComponent();
        }
    }
}
