/*
 * Code-behind for a XAML view that loads its markup and closes itself when CloseClicked is raised.
 */
using System.Windows;

namespace EvriLix.UI.Sharing.Views;

public partial class ManageAccessView
{
    public ManageAccessView()
    {
        InitializeComponent();
    }

    private void CloseClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
