using System.Windows.Controls;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for OpenFilesTabView.xaml
/// </summary>
public partial class OpenFilesTabView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behavior lives in bindings.
    /// </summary>
    public OpenFilesTabView()
    {
        InitializeComponent();
    }
}
