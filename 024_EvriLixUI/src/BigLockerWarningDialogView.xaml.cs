/*
 * Code-behind for a warning window whose got-it button handler closes the window.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class BigLockerWarningDialogView : Window
{
    public BigLockerWarningDialogView()
    {
        InitializeComponent();
    }

    private void GotItButtonClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
