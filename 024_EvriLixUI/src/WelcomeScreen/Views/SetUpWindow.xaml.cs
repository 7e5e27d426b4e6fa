/*
 * Code-behind for the modal set-up window; WelcomeScreenViewModel creates it and sets its
 * DataContext.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace EvriLix.UI.WelcomeScreen.Views;

[SuppressMessage("Performance", "CA1812: Unused internal parameters.")]
public partial class SetUpWindow : Window
{
    public SetUpWindow()
    {
        InitializeComponent();
    }
}
