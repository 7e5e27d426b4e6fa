/*
 * Once the control has loaded, keyboard focus moves to the Header element, so the screen starts at
 * its heading.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.FailureScreen.Views;

public partial class DateTimeOutOfSyncView : UserControl
{
    public DateTimeOutOfSyncView()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Header.Focus();
    }
}
