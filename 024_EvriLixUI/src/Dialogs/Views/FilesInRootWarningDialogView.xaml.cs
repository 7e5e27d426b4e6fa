/*
 * Code-behind for a warning window whose only logic is closing the window when its button is
 * clicked.
 */
using System.Windows;

namespace EvriLix.UI.Dialogs.Views;

public partial class FilesInRootWarningDialogView : Window
{
    public FilesInRootWarningDialogView()
    {
        InitializeComponent();
    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
