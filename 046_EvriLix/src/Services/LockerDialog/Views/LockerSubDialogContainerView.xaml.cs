/*
 * Code-behind that only loads the sub-dialog container layout from XAML.
 */
using System.Windows.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class LockerSubDialogContainerView : UserControl
    {
        public LockerSubDialogContainerView()
        {
            InitializeComponent();
        }
    }
}
