/*
 * Code-behind that only loads the tab's XAML-defined layout when constructed.
 */
using System.Windows.Controls;

namespace EvriLix.UI.ActivityList.Views.Tabs;

public partial class ProfileTabView : UserControl
{
    public ProfileTabView()
    {
        InitializeComponent();
    }
}
