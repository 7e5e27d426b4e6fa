/*
 * Toggles a separator line from the list's scroll position.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for ActivityListView.xaml
/// </summary>
public partial class ActivityListView : UserControl
{
    public ActivityListView()
    {
        InitializeComponent();
    }

    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // Returns early while the named SeparatorLine element is not set, so scroll events raised
        // before it exists change nothing.
        if (SeparatorLine is null)
        {
            return;
        }

        // Any offset above zero, such as 0.5, shows the line, and only an offset of exactly zero
        // collapses it.
        if (e.VerticalOffset > 0)
        {
            SeparatorLine.Visibility = Visibility.Visible;
        }
        else
        {
            SeparatorLine.Visibility = Visibility.Collapsed;
        }
    }
}
