/*
 * Code-behind for a warning window whose only button handler closes the window.
 */
using System.Windows;

namespace EvriLix.UI;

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
