/*
 * Code-behind for a failure screen that moves keyboard focus to its Header element once the
 * control has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.FailureScreen.Views;

public partial class CertificateExpiredView : UserControl
{
    public CertificateExpiredView()
    {
        InitializeComponent();

        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Header.Focus();
    }
}
