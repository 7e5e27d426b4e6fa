/*
 * Runs a three-step master-key reset dialog tracked by VisibleTabIndex. Tab 0 checks the recovery
 * key, tab 1 takes and validates a new master key, and tab 2 follows a successful key-pair update.
 * The recovery key is read again from RecoveryKey at submit, so it must stay unchanged between
 * steps. Strength is recomputed on each edit and cached for validation. ResetState disposes and
 * replaces both secure strings so the dialog can be reused.
 */
using System.ComponentModel.DataAnnotations;
using System.Security;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared;
using EvriLix.UI.Contracts;
using EvriLix.UI.Core;
using EvriLix.UI.Enums;
using EvriLix.UI.Models;
using EvriLix.UI.Services;

using Melranex.SecureData;

namespace EvriLix.UI.Dialogs.ViewModels;

public partial class ResetMasterKeyDialogViewModel : BaseViewModel
{
    private readonly IMasterKeyValidator _masterKeyValidator;
    private readonly IUpdateKeyPairChain _updateKeyPairChain;
    private readonly IUserKeyPairManager _keyPairManager;

    /// <summary>
    /// Cached strength from the last edit, passed to the validator. It starts as undefined and too
    /// short, so a submit before any edit is judged against that.
    /// </summary>
    private PasswordStrengthResult _passwordStrengthResult = new PasswordStrengthResult(PasswordStrength.Undefined, PasswordTrait.TooShort);

    [ObservableProperty]
    private int _visibleTabIndex;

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
    private bool _isLoading;

    [ObservableProperty]
    private PasswordStrength _masterKeyStrength;

    public ResetMasterKeyDialogViewModel(IUserKeyPairManager keyPairManager, IMasterKeyValidator masterKeyValidator, IUpdateKeyPairChain updateKeyPairChain)
    {
        _keyPairManager = keyPairManager;
        _masterKeyValidator = masterKeyValidator;
        _updateKeyPairChain = updateKeyPairChain;
    }

    [RelayCommand]
    private async Task ConfirmRecoveryKey()
    {
        // Converts the recovery key from its user-facing format, then wraps it with current-user
        // protection for verification on a worker thread.
        var secureRecoveryKeyUnfriendly = RecoveryKeyHelper.GetRecoveryKeyInUnfriendlyFormat(RecoveryKey);

        using var secureRecoveryKey = SecureValue.Create(secureRecoveryKeyUnfriendly, System.Security.Cryptography.DataProtectionScope.CurrentUser);

        var recoveryKeyVerificationSuccess = await Task.Run(() => _keyPairManager.VerifyRecoveryKey(secureRecoveryKey));

        if (!recoveryKeyVerificationSuccess)
        {
            RecoveryKeyError = Translations.WrongRecoveryKeyError;
            return;
        }

        // Only a verified recovery key moves on to the new-master-key tab.
        VisibleTabIndex = 1;
    }

    [RelayCommand]
    private async Task SubmitNewMasterKey(CancellationToken cancellationToken)
    {
        IsLoading = true;
        using var unmanagedSecureString = new UnmanagedSecureString(NewMasterKey);

        // Validation uses the strength cached by OnMasterPasswordChanged instead of recomputing
        // it, so it reflects the last edit.
        var strengthValidationResult = await _masterKeyValidator.ValidateMasterPassword(unmanagedSecureString, _passwordStrengthResult);

        if (strengthValidationResult != ValidationResult.Success)
        {
            NewMasterKeyError = strengthValidationResult.ErrorMessage!;
            IsLoading = false;
            return;
        }

        try
        {
            // Both secrets are wrapped again inside the worker and disposed when the lambda exits.
            // The command's cancellation token is passed to the update call.
            await Task.Run(() =>
            {
                using var recoveryKey = SecureValue.Create(RecoveryKeyHelper.GetRecoveryKeyInUnfriendlyFormat(RecoveryKey), System.Security.Cryptography.DataProtectionScope.CurrentUser);
                using var masterKey = SecureValue.Create(NewMasterKey, System.Security.Cryptography.DataProtectionScope.CurrentUser);

                return _updateKeyPairChain.UpdateKeyPair(recoveryKey, masterKey, cancellationToken);
            }, cancellationToken);

            // Tab 2 is reached only if the update did not throw. A failure keeps the current tab
            // and shows a generic error instead.
            VisibleTabIndex = 2;
        }
        catch
        {
            ProcessingError = Translations.GenericErrorText;
        }

        IsLoading = false;
    }

    [RelayCommand]
    private void OnMasterPasswordChanged()
    {
        try
        {
            using var ums = new UnmanagedSecureString(NewMasterKey);

            // Recomputed on every change so the strength indicator and the cached result used at
            // submit stay in step.
            _passwordStrengthResult = PasswordStrengthResolver.ResolvePasswordStrength(ums);

            MasterKeyStrength = _passwordStrengthResult.PasswordStrength;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Disposes the old secure strings before replacing them, so a reopened dialog starts at tab 0
    /// with no stale input or errors.
    /// </summary>
    public void ResetState()
    {
        RecoveryKey.Dispose();
        NewMasterKey.Dispose();

        VisibleTabIndex = 0;
        NewMasterKeyError = string.Empty;
        RecoveryKeyError = string.Empty;

        RecoveryKey = new();
        NewMasterKey = new();
        ProcessingError = string.Empty;
        IsLoading = false;
        MasterKeyStrength = PasswordStrength.Undefined;
    }
}
