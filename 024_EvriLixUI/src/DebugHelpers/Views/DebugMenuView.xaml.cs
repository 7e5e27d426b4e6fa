/*
 * Window shell; InitializeComponent loads the markup, and DebugMenu-style services set its
 * DataContext.
 */
using System.Windows;

namespace EvriLix.UI.DebugHelpers.Views;

public partial class DebugMenuView : Window
{
    public DebugMenuView()
    {
        InitializeComponent();
    }
}
