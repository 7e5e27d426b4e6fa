/*
 * Code-behind for the welcome screen view; its constructor only loads the XAML markup that defines
 * the layout.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.WelcomeScreen.Views;

[SuppressMessage("Performance", "CA1812: Unused internal parameters.")]
public partial class WelcomeScreenView : UserControl
{
    public WelcomeScreenView()
    {
        InitializeComponent();
    }
}
