/*
 * Window code-behind that only loads its XAML via InitializeComponent.
 */
using System.Windows;

namespace EvriLix.UI.DebugHelpers.Views;

public partial class DelayOperationsView : Window
{
    public DelayOperationsView()
    {
        InitializeComponent();
    }
}
