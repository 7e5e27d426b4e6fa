/*
 * Code-behind for the manage-access view, which closes itself when CloseClicked fires.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class ManageAccessView
{
    public ManageAccessView() => InitializeComponent();

    private void CloseClicked(object sender, RoutedEventArgs e) => Close();
}
