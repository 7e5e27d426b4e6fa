/*
 * Window whose code-behind only loads the XAML through InitializeComponent.
 */
using System.Windows;

namespace EvriLix.UI.DebugHelpers.Views;

public partial class LogMergerView : Window
{
    public LogMergerView()
    {
        InitializeComponent();
    }
}
