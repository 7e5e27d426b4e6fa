using System.Windows.Controls;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for ViewInBrowserTabView.xaml
/// </summary>
public partial class ViewInBrowserTabView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behavior lives in bindings.
    /// </summary>
    public ViewInBrowserTabView()
    {
        InitializeComponent();
    }
}
