/*
 * Code-behind that only loads the remove-from-sidebar confirmation layout from XAML.
 */
using System.Windows.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class RemoveFromSideBarConfirmationView : UserControl
    {
        public RemoveFromSideBarConfirmationView()
        {
            InitializeComponent();
        }
    }
}
