using System.Windows.Controls;

namespace EvriLix.ShareUI.Views;

public partial class EmailListItemView : UserControl
{
    public EmailListItemView()
    {
        InitializeComponent();
    }
}
