using System.Windows.Controls;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for SharingInvitationsListView.xaml
/// </summary>
public partial class SharingInvitationsListView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behavior lives in bindings.
    /// </summary>
    public SharingInvitationsListView()
    {
        InitializeComponent();
    }
}
