/*
 * Code-behind for the login screen; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class LoginScreenView : UserControl
{
    public LoginScreenView()
    {
        InitializeComponent();
    }
}
