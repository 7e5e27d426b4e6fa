using System.Windows.Controls;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for UnauthenticatedContainerView.xaml
/// </summary>
public partial class UnauthenticatedContainerView : UserControl
{
    /// <summary>
    /// All behaviour comes from bindings to the view model.
    /// </summary>
    public UnauthenticatedContainerView()
    {
        InitializeComponent();
    }
}
