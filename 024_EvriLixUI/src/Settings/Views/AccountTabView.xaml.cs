/*
 * Code-behind for the account tab view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace EvriLix.UI.Settings.Views;

public partial class AccountTabView : UserControl
{
    public AccountTabView()
    {
        InitializeComponent();
    }
}
