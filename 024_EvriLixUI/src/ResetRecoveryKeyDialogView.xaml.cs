/*
 * Recovery-key reset dialog window that forwards its lifecycle to the view model. It calls
 * OnInitialize after the first render and OnClose after closing, and it copies each password edit
 * into MasterKey.
 */
using System.Windows;

namespace EvriLix.UI;

public partial class ResetRecoveryKeyDialogView {
    private ResetRecoveryKeyDialogViewModel _viewModel {
        get => (ResetRecoveryKeyDialogViewModel)DataContext;
    }

    public ResetRecoveryKeyDialogView() {
        InitializeComponent();
    }

    protected override void OnContentRendered(EventArgs e) {
        base.OnContentRendered(e);

        _viewModel.OnInitialize();
    }

    protected override void OnClosed(EventArgs e) {
        base.OnClosed(e);

        _viewModel.OnClose();
    }

    private void CancelClicked(object sender, RoutedEventArgs e) {
        this.Close();
    }

    /// <summary>
    /// Clears MasterKeyError so an earlier error disappears once the user types again.
    /// </summary>
    private void OnPasswordChanged(object sender, RoutedEventArgs e) {
        _viewModel.MasterKey = ((UI.Core.Controls.PasswordInput)sender).SecurePassword;
        _viewModel.MasterKeyError = string.Empty;
    }
}
