/*
 * Code-behind that only loads this user control's XAML markup.
 */
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class SharingInvitationView : UserControl
{
    public SharingInvitationView()
    {
        InitializeComponent();
    }
}
