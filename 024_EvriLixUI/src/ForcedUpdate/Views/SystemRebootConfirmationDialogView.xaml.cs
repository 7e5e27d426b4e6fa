/*
 * Code-behind for the reboot confirmation window. CancelClicked only closes the window without
 * calling the view model, so no restart is requested.
 */
using System.Windows;

namespace EvriLix.UI.ForcedUpdate.Views;

/// <summary>
/// Interaction logic for SystemRebootConfirmationDialogView.xaml
/// </summary>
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
