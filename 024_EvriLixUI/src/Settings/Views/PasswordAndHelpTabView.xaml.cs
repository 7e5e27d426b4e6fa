/*
 * Code-behind for the password and help tab; it only loads the XAML markup.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace EvriLix.UI.Settings.Views;

public partial class PasswordAndHelpTabView : UserControl
{
    public PasswordAndHelpTabView()
    {
        InitializeComponent();
    }
}
