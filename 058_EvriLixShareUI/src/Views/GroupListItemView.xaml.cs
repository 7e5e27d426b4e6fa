using System.Windows.Controls;

namespace EvriLix.ShareUI.Views;

public partial class GroupListItemView : UserControl
{
    public GroupListItemView()
    {
        InitializeComponent();
    }
}
