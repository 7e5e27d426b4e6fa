using System.Windows;
using System.Windows.Markup;

namespace EvriLix.UI.Settings.Views;

/// <summary>
/// Interaction logic for SupportToolsView.xaml.
/// </summary>
public partial class SupportToolsView : Window
{
    /// <summary>
    /// InitializeComponent loads the XAML layout for the support tools window.
    /// </summary>
    public SupportToolsView()
    {
        this.InitializeComponent();
    }
}
