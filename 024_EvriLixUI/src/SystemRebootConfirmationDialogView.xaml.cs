/*
 * Confirmation dialog window for a system restart; its Cancel handler closes the window.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class SystemRebootConfirmationDialogView : Window
{
    public SystemRebootConfirmationDialogView()
    {
        InitializeComponent();
    }

    private void CancelClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
