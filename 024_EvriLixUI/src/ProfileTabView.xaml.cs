using System.Windows.Controls;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for ProfileTabView.xaml
/// </summary>
public partial class ProfileTabView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behavior lives in bindings.
    /// </summary>
    public ProfileTabView()
    {
        InitializeComponent();
    }
}
