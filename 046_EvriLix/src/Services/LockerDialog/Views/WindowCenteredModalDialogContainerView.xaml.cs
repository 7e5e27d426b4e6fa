/*
 * Code-behind that only loads the window-centred modal container layout from XAML.
 */
using System.Windows.Controls;

namespace EvriLix.Services.LockerDialog.Views
{
    public partial class WindowCenteredModalDialogContainerView : UserControl
    {
        public WindowCenteredModalDialogContainerView()
        {
            InitializeComponent();
        }
    }
}
