/*
 * Code-behind for a master-key reset window that forwards secure password input to its view model,
 * which it takes from DataContext. Cancel resets the view model's state before closing the window.
 * Each input change replaces the stored secure string and clears that field's error.
 */
using System.Windows;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Controls;
using Melranex.SecureData;

namespace EvriLix.UI;

public partial class ResetMasterKeyDialogView : Window
{
    /// <summary>
    /// The cast runs on every access and throws if DataContext is not this view model type.
    /// </summary>
    private ResetMasterKeyDialogViewModel _viewModel =>
        (ResetMasterKeyDialogViewModel)DataContext;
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
        // The secure string is passed through directly; editing clears any stale validation error and
        // resolves the new strength.
        _viewModel.NewMasterKey = ((PasswordInput)sender).SecurePassword;
        _viewModel.NewMasterKeyError = string.Empty;
        _viewModel.MasterPasswordChangedCommand.Execute(null);
    }

    private void OnRecoveryKeyChanged(object sender, RoutedEventArgs e)
    {
        // Unlike the new-password handler, this handler runs no command after storing the recovery
        // key.
        _viewModel.RecoveryKey = ((PasswordInput)sender).SecurePassword;
        _viewModel.RecoveryKeyError = string.Empty;
    }
}
