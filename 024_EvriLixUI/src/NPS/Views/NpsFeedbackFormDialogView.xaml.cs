/*
 * Code-behind for a WPF window whose only behaviour is closing itself when its "got it" click
 * handler fires.
 */
using System.Windows;

namespace EvriLix.UI.NPS.Views;

public partial class NpsFeedbackFormDialogView : Window
{
    public NpsFeedbackFormDialogView()
    {
        InitializeComponent();
    }

    private void OnGotItClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
