/*
 * Focus goes to Header on Loaded, because elements built by InitializeComponent can only take
 * focus once loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.FailureScreen.Views;

public partial class OldLockersErrorView : UserControl
{
    public OldLockersErrorView()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Header.Focus();
    }
}
