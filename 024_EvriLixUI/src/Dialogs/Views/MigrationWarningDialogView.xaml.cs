using System.Windows;

namespace EvriLix.UI.Dialogs.Views;

public partial class MigrationWarningDialogView : Window
{
    public MigrationWarningDialogView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The dialog only informs; closing is its sole action.
    /// </summary>
    private void GotItButtonClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
