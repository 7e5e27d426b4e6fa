/*
 * Drives a three-step dialog that replaces the user's recovery key, moving through tab indexes 0,
 * 1 and 2. OnInitialize generates a new key and keeps both the key object and a pinned copy of its
 * friendly text. ConfirmMasterKey checks the entered master key before moving to tab 1. Once the
 * disclaimer is accepted, UpdateRecoveryKey hands the new key and the master key to the key-pair
 * manager and moves to tab 2, and ExportToPdf can write the friendly text to a chosen file.
 * OnClose calls ResetState, which zeroes the pinned text and disposes the secrets so the next
 * opening starts fresh.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Win32;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts;
using EvriLix.UI.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared;
using Melranex.SecureData;

namespace EvriLix.UI.Dialogs.ViewModels;

public partial class ResetRecoveryKeyDialogViewModel : BaseViewModel
{
    /// <summary>
    /// Set by GenerateRecoveryKey; UpdateRecoveryKey relies on it being non-null, so OnInitialize
    /// must run first.
    /// </summary>
    private SecureValue? _recoveryKey;
    /// <summary>
    /// Pins the friendly key text in memory, so ResetState can overwrite its characters at a fixed
    /// address before freeing the handle.
    /// </summary>
    private GCHandle _recoveryKeyHandle;

    public SecureString MasterKey { get; set; } = new();

    [ObservableProperty] private string _friendlyRecoveryKey = string.Empty;
    [ObservableProperty] private string _masterKeyError = string.Empty;
    [ObservableProperty] private string _processingError = string.Empty;

    [ObservableProperty] private bool _acceptedDisclaimer;
    [ObservableProperty] private bool _checkboxError;
    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private int _selectedTab;

    private readonly IUserKeyPairManager _keyPairManager;
    private readonly IRecoveryKeyGenerator _recoveryKeyGenerator;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IPdfGenerator _pdfGenerator;

    public ResetRecoveryKeyDialogViewModel(
        IRecoveryKeyGenerator recoveryKeyGenerator,
        IUserKeyPairManager keyPairManager,
        ICurrentUserProvider currentUserProvider,
        IPdfGenerator pdfGenerator)
    {
        _pdfGenerator = pdfGenerator;
        _currentUserProvider = currentUserProvider;
        _recoveryKeyGenerator = recoveryKeyGenerator;
        _keyPairManager = keyPairManager;
    }

    public void OnInitialize() => GenerateRecoveryKey();
    public void OnClose() => ResetState();

    /// <summary>
    /// Any change to the checkbox hides the disclaimer error raised by UpdateRecoveryKey.
    /// </summary>
    partial void OnAcceptedDisclaimerChanged(bool value) => CheckboxError = false;

    [RelayCommand]
    private async Task UpdateRecoveryKey()
    {
        // Without the accepted disclaimer nothing is sent, and only the checkbox error is flagged.
        if (!AcceptedDisclaimer)
        {
            CheckboxError = true;
            return;
        }

        IsLoading = true;

        try
        {
            using var secureMasterKey = SecureValue.Create(MasterKey, DataProtectionScope.CurrentUser);
            // Runs off the UI thread; secureMasterKey stays alive until the await completes
            // because its using scope ends after it.
            await Task.Run(() => _keyPairManager.UpdateRecoveryKey(_recoveryKey!, secureMasterKey));
        }
        catch
        {
            ProcessingError = Translations.GenericErrorText;
            // Returning here skips the move to tab 2, while the finally block still clears
            // IsLoading.
            return;
        }
        finally
        {
            IsLoading = false;
        }

        SelectedTab = 2;
    }

    [RelayCommand]
    private async Task ConfirmMasterKey()
    {
        // An empty field is rejected here without calling the verifier.
        if (MasterKey.Length == 0)
        {
            MasterKeyError = Translations.RequiredFieldError;
            return;
        }

        using var secureKey = SecureValue.Create(MasterKey, DataProtectionScope.CurrentUser);
        var result = await Task.Run(() => _keyPairManager.VerifyMasterKey(secureKey));

        if (!result)
        {
            MasterKeyError = Translations.WrongMasterKeyError;
            return;
        }

        SelectedTab = 1;
    }

    [RelayCommand]
    private void ExportToPdf()
    {
        var dialog = new SaveFileDialog()
        {
            FileName = "EvriLix Recovery Key",
            DefaultExt = ".pdf",
            Filter = "PDF File|*.pdf"
        };

        // ShowDialog returns null or false when cancelled, so only an explicit true writes the
        // file.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The email is passed as null when no user is signed in.
            _pdfGenerator.GenerateRecoveryKeyPdf(FriendlyRecoveryKey, _currentUserProvider.User?.Email, dialog.FileName);
        }
        catch
        {
            ProcessingError = Translations.GenericErrorText;
        }
    }

    public void ResetState()
    {
        // Strings are UTF-16 with two bytes per char, so a 24-character key means 24 * 2 = 48
        // bytes are zeroed. This must run before the handle is freed and before
        // FriendlyRecoveryKey is cleared below, since the loop length comes from it.
        for (var i = 0; i < FriendlyRecoveryKey.Length * 2; i++)
        {
            Marshal.WriteByte(_recoveryKeyHandle.AddrOfPinnedObject(), i, 0);
        }

        _recoveryKey?.Dispose();
        _recoveryKeyHandle.Free();

        // MasterKey is disposed and replaced, so a reopened dialog starts with an empty key.
        MasterKey.Dispose();
        MasterKey = new SecureString();

        SelectedTab = 0;

        FriendlyRecoveryKey = string.Empty;
        MasterKeyError = string.Empty;
        ProcessingError = string.Empty;

        AcceptedDisclaimer = false;
        CheckboxError = false;

        IsLoading = false;
    }
    
    private void GenerateRecoveryKey()
    {
        _recoveryKey = _recoveryKeyGenerator.Generate();
        (string keyText, var keyHandle) = RecoveryKeyHelper.GetRecoveryKeyInFriendlyFormat(_recoveryKey);
        FriendlyRecoveryKey = keyText;
        _recoveryKeyHandle = keyHandle;
    }
}
