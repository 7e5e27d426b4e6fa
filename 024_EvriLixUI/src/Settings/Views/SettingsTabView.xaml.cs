using System.Windows.Controls;

namespace EvriLix.UI.Settings.Views;

/// <summary>
/// Interaction logic for SettingsTabView.xaml.
/// </summary>
public partial class SettingsTabView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML-defined layout and bindings for this tab.
    /// </summary>
    public SettingsTabView()
    {
        InitializeComponent();
    }
}
