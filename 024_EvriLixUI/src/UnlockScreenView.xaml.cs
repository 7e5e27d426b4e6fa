/*
 * Code-behind for the unlock screen. It expects an UnlockScreenViewModel as its DataContext,
 * forwards Loaded to that model's command, and hands every password change to the nested key view
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Controls;

namespace EvriLix.UI;

/// <summary>
/// Interaction logic for UnlockScreenView.xaml
/// </summary>
public partial class UnlockScreenView : UserControl
{
    public UnlockScreenView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The cast fails if the DataContext is any other type.
    /// </summary>
    public EvriLixKeyViewModel ViewModel => ((UnlockScreenViewModel)DataContext).EvriLixKeyViewModel;

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        ((UnlockScreenViewModel)DataContext).LoadedCommand.Execute(null);
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        ViewModel.MasterKey = ((PasswordInput)sender).SecurePassword;
        ViewModel.OnPasswordChanged();
    }
}
