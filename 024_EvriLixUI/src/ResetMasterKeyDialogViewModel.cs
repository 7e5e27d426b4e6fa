/*
 * Drives a two-tab dialog that resets the master key using a recovery key. ConfirmRecoveryKey
 * checks the entered recovery key off the UI thread and only then moves to the new-key tab.
 * SubmitNewMasterKey validates the new key against the strength result that
 * OnMasterPasswordChanged last computed. It then rebuilds the recovery key from RecoveryKey and
 * passes both keys to the key-pair update chain. ResetState disposes the entered secrets and
 * returns the dialog to its first tab.
 */
namespace EvriLix.UI;

using System.ComponentModel.DataAnnotations;
using System.Security;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Utility;
using EvriLix.UI.Core;
using Melranex.SecureData;

public partial class ResetMasterKeyDialogViewModel : BaseViewModel
{
    private readonly IMasterKeyValidator _masterKeyValidator;
    private readonly IUpdateKeyPairChain _updateKeyPairChain;
    private readonly IUserKeyPairManager _keyPairManager;

    [ObservableProperty]
    private string _recoveryKeyError = string.Empty;

    [ObservableProperty]
    private SecureString _recoveryKey = new();

    [ObservableProperty]
    private string _newMasterKeyError = string.Empty;

    [ObservableProperty]
    private SecureString _newMasterKey = new();

    [ObservableProperty]
    private string _processingError = string.Empty;

    [ObservableProperty]
    private int _visibleTabIndex = 0;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private PasswordStrength _masterKeyStrength = PasswordStrength.Undefined;

    /// <summary>
    /// Kept outside the bindable properties so that SubmitNewMasterKey can pass the latest strength
    /// assessment to the validator. Until OnMasterPasswordChanged first succeeds, it reports an
    /// undefined, too-short key.
    /// </summary>
    private PasswordStrengthResult _passwordStrengthResult = new(PasswordStrength.Undefined, PasswordTrait.TooShort);

    public ResetMasterKeyDialogViewModel(IUserKeyPairManager keyPairManager,
                                         IMasterKeyValidator masterKeyValidator,
                                         IUpdateKeyPairChain updateKeyPairChain)
    {
        this._keyPairManager = keyPairManager;
        this._masterKeyValidator = masterKeyValidator;
        this._updateKeyPairChain = updateKeyPairChain;
    }

    [RelayCommand]
    private async Task ConfirmRecoveryKey()
    {
        // The entered recovery key is converted to raw bytes before wrapping. The wrapped value is
        // disposed when this method ends, so SubmitNewMasterKey converts RecoveryKey again instead
        // of reusing it.
        byte[] recoveryKeyInUnfriendlyFormat = RecoveryKeyHelper.GetRecoveryKeyInUnfriendlyFormat(this.RecoveryKey);
        using var secureRecoveryKey = Melranex.SecureData.SecureValue.Create(recoveryKeyInUnfriendlyFormat);
        // Verification runs on a thread-pool thread to keep the UI responsive, and the tab or
        // error property is set only after it completes.
        var isValid = await Task.Run(() => this._keyPairManager.VerifyRecoveryKey(secureRecoveryKey));
        if (isValid)
        {
            this.VisibleTabIndex = ResetMasterKeyDialogTabIndexes.NewMasterKey;
        }
        else
        {
            this.RecoveryKeyError = Translations.WrongRecoveryKeyError;
        }
    }

    [RelayCommand]
    private async Task SubmitNewMasterKey(CancellationToken cancellationToken)
    {
        this.IsLoading = true;
        using var masterKey = new UnmanagedSecureString(this.NewMasterKey);
        var validationResult = await this._masterKeyValidator.ValidateMasterPassword(masterKey, this._passwordStrengthResult);
        // ValidationResult.Success is null, so any non-null result is a failure and carries the
        // message shown to the user.
        if (validationResult != ValidationResult.Success)
        {
            this.NewMasterKeyError = validationResult!.ErrorMessage!;
            // IsLoading has to be cleared on this early return because the reset at the end of the
            // method is not reached.
            this.IsLoading = false;
            return;
        }

        try
        {
            // The token goes both to Task.Run and to UpdateKeyPair. Cancellation, or any exception
            // from the update, lands in the catch and shows the generic error instead of the
            // success tab.
            await Task.Run(
                  () =>
                  {
                      using var secureRecoveryKey = SecureValue.Create(RecoveryKeyHelper.GetRecoveryKeyInUnfriendlyFormat(this.RecoveryKey));
                      using var secureMasterKey = SecureValue.Create(this.NewMasterKey);
                      return this._updateKeyPairChain.UpdateKeyPair(secureRecoveryKey, secureMasterKey, cancellationToken);
                  },
                  cancellationToken);
            this.VisibleTabIndex = ResetMasterKeyDialogTabIndexes.Success;
        }
        catch
        {
            this.ProcessingError = Translations.GenericErrorText;
        }

        // Reached after both a successful and a failed update, but not after a failed validation,
        // which clears the flag itself.
        this.IsLoading = false;
    }

    [RelayCommand]
    private void OnMasterPasswordChanged()
    {
        // If strength resolution throws, the previously cached result and the displayed strength
        // stay as they were.
        try
        {
            using var managedKey = new UnmanagedSecureString(this.NewMasterKey);
            this._passwordStrengthResult = PasswordStrengthResolver.ResolvePasswordStrength(managedKey);
            this.MasterKeyStrength = this._passwordStrengthResult.PasswordStrength;
        }
        catch (Exception)
        {
            // Ignore
        }
    }

    public void ResetState()
    {
        // Each old SecureString is disposed before a fresh empty one replaces it, so the bound
        // fields start empty and the earlier secrets are not left undisposed.
        this.RecoveryKey.Dispose();
        this.NewMasterKey.Dispose();
        this.VisibleTabIndex = ResetMasterKeyDialogTabIndexes.RecoveryKeyInput;
        this.NewMasterKeyError = string.Empty;
        this.RecoveryKeyError = string.Empty;
        this.RecoveryKey = new SecureString();
        this.NewMasterKey = new SecureString();
        this.ProcessingError = string.Empty;
        this.IsLoading = false;
        this.MasterKeyStrength = PasswordStrength.Undefined;
    }
}
