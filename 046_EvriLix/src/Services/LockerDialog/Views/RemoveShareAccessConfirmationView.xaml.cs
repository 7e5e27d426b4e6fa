/*
 * Code-behind that only loads the share-access removal confirmation layout from XAML.
 */
using System.Windows.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class RemoveShareAccessConfirmationView : UserControl
    {
        public RemoveShareAccessConfirmationView()
        {
            InitializeComponent();
        }
    }
}
