using System.Windows.Controls;

namespace EvriLix.UI;

public partial class AccountTabView : UserControl
{
    public AccountTabView()
    {
        // Loads the XAML-defined account tab layout.
        InitializeComponent();
    }
}
