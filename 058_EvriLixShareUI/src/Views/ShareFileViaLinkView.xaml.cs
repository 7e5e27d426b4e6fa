using System.Windows.Controls;

namespace EvriLix.ShareUI.Views;

public partial class ShareFileViaLinkView : UserControl
{
    public ShareFileViaLinkView()
    {
        InitializeComponent();
    }
}
