/*
 * Code-behind for an unlock view that passes each password change from a PasswordInput to the key
 * view model reached through the view's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.UI.Core.Controls;
using EvriLix.UI.UnlockScreen.ViewModels;

namespace EvriLix.UI.UnlockScreen.Views;

public partial class UnlockScreenView : UserControl
{
    public UnlockScreenView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// The DataContext is cast on every access, so it must be an UnlockScreenViewModel whenever
    /// this property is read.
    /// </summary>
    public EvriLixKeyViewModel ViewModel => ((UnlockScreenViewModel) this.DataContext).EvriLixKeyViewModel;

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        this.ViewModel.MasterKey = ((PasswordInput) sender).SecurePassword;
    }
}
