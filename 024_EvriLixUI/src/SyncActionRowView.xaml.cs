/*
 * Row code-behind that opens a button's context menu on click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EvriLix.Resources;

namespace EvriLix.UI;

public partial class SyncActionRowView : UserControl
{
    public SyncActionRowView() => InitializeComponent();

    private void OnItemMenuClick(object sender, RoutedEventArgs e)
    {
        var button = (FrameworkElement)sender;
        var menu = button.ContextMenu;
        if (menu is null)
            return;

        menu.PlacementTarget = button;
        // A context menu does not inherit the row's data context, so it is copied from the button.
        menu.DataContext = button.DataContext;
        menu.IsOpen = true;
    }
}
