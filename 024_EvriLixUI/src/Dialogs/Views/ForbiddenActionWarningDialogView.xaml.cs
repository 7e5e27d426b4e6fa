/*
 * Code-behind for a warning window whose only logic is closing the window when its button is
 * clicked.
 */
using System.Windows;

namespace EvriLix.UI.Dialogs.Views;

public partial class ForbiddenActionWarningDialogView : Window
{
    public ForbiddenActionWarningDialogView()
    {
        InitializeComponent();
    }

    private void GotItButtonClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
