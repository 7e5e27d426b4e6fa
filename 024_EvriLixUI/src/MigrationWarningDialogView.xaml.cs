using System.Windows;

namespace EvriLix.UI;

public partial class MigrationWarningDialogView : Window
{
    /// <summary>
    /// Warning dialog; its only action closes it.
    /// </summary>
    public MigrationWarningDialogView()
    {
        InitializeComponent();
    }

    private void GotItButtonClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
