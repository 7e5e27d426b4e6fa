/*
 * Code-behind that focuses the Header element when the control raises Loaded, after its named
 * parts exist.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.FailureScreen.Views;

public partial class InvalidUserView : UserControl
{
    public InvalidUserView()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Header.Focus();
    }
}
