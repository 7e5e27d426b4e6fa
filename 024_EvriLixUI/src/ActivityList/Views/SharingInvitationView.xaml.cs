/*
 * Code-behind that only loads the control's XAML-defined layout when constructed.
 */
using System.Windows.Controls;

namespace EvriLix.UI.ActivityList.Views;

public partial class SharingInvitationView : UserControl
{
    public SharingInvitationView()
    {
        InitializeComponent();
    }
}
