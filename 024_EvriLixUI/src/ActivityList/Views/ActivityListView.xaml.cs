/*
 * Code-behind that shows the separator line only after the list has scrolled down from the top,
 * and hides it again at offset zero.
 */
using System.Windows.Controls;
using EvriLix.UI.Core.Extensions;
using EvriLix.UI.UserControls;

namespace EvriLix.UI.ActivityList.Views;

public partial class ActivityListView : UserControl
{
    public ActivityListView()
    {
        InitializeComponent();
    }

    private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        if (SeparatorLine == null) return;
        
        SeparatorLine.Visibility = e.VerticalOffset > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    }
}
