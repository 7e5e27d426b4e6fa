/*
 * Code-behind for a master-key reset window. As the user types in either password input, it copies
 * that input's secure value into the view model and clears the matching error. Cancel resets the
 * view-model state before closing.
 */
using System.Windows;
using EvriLix.UI.Core.Controls;
using EvriLix.UI.Dialogs.ViewModels;

namespace EvriLix.UI.Dialogs.Views;

public partial class ResetMasterKeyDialogView : Window
{
    /// <summary>
    /// DataContext is cast again on every access, so it must already be a
    /// ResetMasterKeyDialogViewModel before any handler runs.
    /// </summary>
    private ResetMasterKeyDialogViewModel _viewModel => (ResetMasterKeyDialogViewModel) DataContext;

    public ResetMasterKeyDialogView()
    {
        InitializeComponent();
    }

    private void CancelClicked(object sender, RoutedEventArgs e)
    {
        _viewModel.ResetState();
        Close();
    }
    
    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        _viewModel.NewMasterKey = ((PasswordInput)sender).SecurePassword;
        _viewModel.NewMasterKeyError = string.Empty;
    }

    private void OnRecoveryKeyChanged(object sender, RoutedEventArgs e)
    {
        _viewModel.RecoveryKey = ((PasswordInput)sender).SecurePassword;
        _viewModel.RecoveryKeyError = string.Empty;
    }
}
