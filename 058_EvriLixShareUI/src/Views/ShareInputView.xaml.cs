using System.Windows.Controls;

namespace EvriLix.ShareUI.Views;

public partial class ShareInputView : UserControl
{
    public ShareInputView()
    {
        InitializeComponent();
    }
}
