/*
 * Warning window code-behind that loads its XAML and closes when the got-it button is clicked.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class ForbiddenReconciledActionsWarningView : Window
{
    public ForbiddenReconciledActionsWarningView()
    {
        InitializeComponent();
    }

    private void GotItButtonClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
