/*
 * Window whose code-behind only calls InitializeComponent to load its XAML.
 */
using System.Windows;

namespace EvriLix.UI.DebugHelpers.Views;

public partial class FaultInjectionView : Window
{
    public FaultInjectionView()
    {
        InitializeComponent();
    }
}
