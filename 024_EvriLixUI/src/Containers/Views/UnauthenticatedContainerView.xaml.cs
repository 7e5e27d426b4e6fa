/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace EvriLix.UI.Containers.Views;

public partial class UnauthenticatedContainerView : UserControl
{
    public UnauthenticatedContainerView()
    {
        InitializeComponent();
    }
}
