/*
 * Code-behind that only loads the dialog container layout from XAML.
 */
using System.Windows.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class LockerDialogContainerView : UserControl
    {
        public LockerDialogContainerView()
        {
            InitializeComponent();
        }
    }
}
