/*
 * Code-behind for the read-only locker warning, a LockerDialogWindow; it only loads its XAML.
 */
using System.Windows.Controls;
using EvriLix.UIControls.Styles.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class ReadonlyLockerWarningView : LockerDialogWindow
    {
        public ReadonlyLockerWarningView()
        {
            InitializeComponent();
        }
    }
}
