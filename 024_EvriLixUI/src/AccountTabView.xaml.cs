/*
 * Code-behind whose OnLoaded runs LoadedCommand; DataContext must be an AccountTabViewModel, or
 * the cast throws.
 */
using System.Windows.Controls;

namespace EvriLix.UI;

public partial class AccountTabView : UserControl
{
    public AccountTabView()
    {
        InitializeComponent();
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        ((AccountTabViewModel)DataContext).LoadedCommand.Execute(null);
    }
}
