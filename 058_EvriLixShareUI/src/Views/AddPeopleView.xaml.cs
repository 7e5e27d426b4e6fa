using System.Windows.Controls;

namespace EvriLix.ShareUI.Views;

public partial class AddPeopleView : UserControl
{
    public AddPeopleView()
    {
        InitializeComponent();
    }
}
