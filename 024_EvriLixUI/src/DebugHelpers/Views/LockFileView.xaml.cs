/*
 * Window code-behind; the only work is loading XAML through InitializeComponent.
 */
using System.Windows;

namespace EvriLix.UI.DebugHelpers.Views;

public partial class LockFileView : Window
{
    public LockFileView()
    {
        InitializeComponent();
    }
}
