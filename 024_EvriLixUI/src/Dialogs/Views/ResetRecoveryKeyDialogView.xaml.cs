/*
 * Code-behind for a recovery-key reset window that ties the view model's lifecycle to the window.
 * OnInitialize runs once content first renders, and OnClose runs after the window has closed.
 * Typing in the password input pushes the master key into the view model and clears its error.
 */
using System.Windows;
using EvriLix.UI.Core.Controls;
using EvriLix.UI.Dialogs.ViewModels;

namespace EvriLix.UI.Dialogs.Views;

public partial class ResetRecoveryKeyDialogView : Window
{
    private ResetRecoveryKeyDialogViewModel _viewModel => (ResetRecoveryKeyDialogViewModel) DataContext;

    public ResetRecoveryKeyDialogView()
    {
        InitializeComponent();
    }

    protected override void OnContentRendered(EventArgs e)
    {
        base.OnContentRendered(e);
        _viewModel.OnInitialize();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        // This runs however the window closes, whether through Cancel or otherwise, so close-time
        // work belongs here and not in CancelClicked.
        _viewModel.OnClose();
    }

    private void CancelClicked(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        _viewModel.MasterKey = ((PasswordInput)sender).SecurePassword;
        _viewModel.MasterKeyError = string.Empty;
    }
}
