/*
 * Gives the Header element keyboard focus in the Loaded handler, because focusing earlier, in the
 * constructor, would happen before the element is in the tree.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.ForcedUpdate.Views;

/// <summary>
/// Interaction logic for ForcedUpdateSystemRebootView.xaml
/// </summary>
public partial class ForcedUpdateSystemRebootView : UserControl
{
    public ForcedUpdateSystemRebootView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        Header.Focus();
    }
}
