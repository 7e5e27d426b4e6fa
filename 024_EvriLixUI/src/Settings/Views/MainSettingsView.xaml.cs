using System.Windows.Controls;

namespace EvriLix.UI.Settings.Views;

/// <summary>
/// Interaction logic for MainSettingsView.xaml.
/// </summary>
public partial class MainSettingsView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML layout that hosts the settings tabs.
    /// </summary>
    public MainSettingsView()
    {
        InitializeComponent();
    }
}
