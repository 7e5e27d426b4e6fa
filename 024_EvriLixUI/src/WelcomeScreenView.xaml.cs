/*
 * Runs the WelcomeScreenViewModel's Loaded command when the view loads; any other DataContext type
 * makes the cast throw.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EvriLix.UI;

public partial class WelcomeScreenView: UserControl
{
    public WelcomeScreenView()
    {
        InitializeComponent();
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        ((WelcomeScreenViewModel)DataContext).LoadedCommand.Execute(null);
    }
}
