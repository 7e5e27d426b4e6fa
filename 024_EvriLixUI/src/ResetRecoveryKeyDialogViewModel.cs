/*
 * Drives a dialog that replaces the user's recovery key. OnInitialize generates a new key and
 * keeps both its secure form and a readable form whose memory is held by a GCHandle.
 * ConfirmMasterKey verifies the master key off the UI thread before showing the new key. Once the
 * disclaimer is accepted, UpdateRecoveryKey stores the generated key using that master key, and
 * ExportToPdf can save the readable key together with the user's email. OnClose calls ResetState,
 * which overwrites the readable key's memory before freeing its handle.
 */
namespace EvriLix.UI;

using System.Runtime.InteropServices;
using System.Security;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.UI.Core;
using Melranex.SecureData;

public partial class ResetRecoveryKeyDialogViewModel : BaseViewModel
{
    private readonly IUserKeyPairManager _keyPairManager;
    private readonly IRecoveryKeyGenerator _recoveryKeyGenerator;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IPdfGenerator _pdfGenerator;

    /// <summary>
    /// Set by GenerateRecoveryKey and used by UpdateRecoveryKey without a null check, so
    /// OnInitialize must run before the update command.
    /// </summary>
    private SecureValue? _recoveryKey;
    /// <summary>
    /// Handle that comes back alongside the readable key. ResetState writes through its pinned
    /// address and then frees it, so GenerateRecoveryKey must have set it first.
    /// </summary>
    private GCHandle _recoveryKeyHandle;

    [ObservableProperty]
    private string _friendlyRecoveryKey = string.Empty;

    [ObservableProperty]
    private string _masterKeyError = string.Empty;

    [ObservableProperty]
    private string _processingError = string.Empty;

    [ObservableProperty]
    private bool _acceptedDisclaimer;

    [ObservableProperty]
    private bool _checkboxError;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private int _selectedTab;

    public SecureString MasterKey { get; set; } = new();

    public ResetRecoveryKeyDialogViewModel(
        IRecoveryKeyGenerator recoveryKeyGenerator,
        IUserKeyPairManager keyPairManager,
        ICurrentUserProvider currentUserProvider,
        IPdfGenerator pdfGenerator)
    {
        this._pdfGenerator = pdfGenerator;
        this._currentUserProvider = currentUserProvider;
        this._recoveryKeyGenerator = recoveryKeyGenerator;
        this._keyPairManager = keyPairManager;
    }

    public void OnInitialize()
    {
        this.GenerateRecoveryKey();
    }

    public void OnClose()
    {
        this.ResetState();
    }

    [RelayCommand]
    private async Task UpdateRecoveryKey()
    {
        // Nothing is stored without the accepted disclaimer. The checkbox error stays set until
        // OnAcceptedDisclaimerChanged clears it.
        if (!this.AcceptedDisclaimer)
        {
            this.CheckboxError = true;
            return;
        }

        this.IsLoading = true;

        try
        {
            using var secureMasterKey = SecureValue.Create(this.MasterKey);
            await Task.Run(() => this._keyPairManager.UpdateRecoveryKey(this._recoveryKey!, secureMasterKey));
        }
        catch
        {
            this.ProcessingError = Translations.GenericErrorText;
            // Returning here skips the success tab, while the finally block still clears
            // IsLoading.
            return;
        }
        finally
        {
            this.IsLoading = false;
        }

        this.SelectedTab = ResetRecoveryKeyDialogTabIndexes.Success;
    }

    [RelayCommand]
    private async Task ConfirmMasterKey()
    {
        // An empty key is rejected here before any background verification is started.
        if (this.MasterKey.Length == 0)
        {
            this.MasterKeyError = Translations.RequiredFieldError;
            return;
        }

        using var secureKey = SecureValue.Create(this.MasterKey);
        var isValid = await Task.Run(() => this._keyPairManager.VerifyMasterKey(secureKey));

        if (!isValid)
        {
            this.MasterKeyError = Translations.WrongMasterKeyError;
            return;
        }

        this.SelectedTab = ResetRecoveryKeyDialogTabIndexes.NewRecoveryKey;
    }

    [RelayCommand]
    private void ExportToPdf()
    {
        var dialog = new SaveFileDialog
        {
            FileName = "EvriLix Recovery Key",
            DefaultExt = ".pdf",
            Filter = "PDF File|*.pdf",
        };
        // ShowDialog returns a nullable bool, so both false and null abort the export.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            this._pdfGenerator.GenerateRecoveryKeyPdf(
                this.FriendlyRecoveryKey,
                this._currentUserProvider.User?.Email,
                dialog.FileName);
        }
        catch
        {
            this.ProcessingError = Translations.GenericErrorText;
        }
    }

    public void ResetState()
    {
        var currentLength = 0;
        // Strings hold UTF-16 chars of two bytes each, so a 10-character key zeroes 20 bytes at
        // the pinned address. The length is read before FriendlyRecoveryKey is emptied below;
        // emptying it first would make the loop overwrite nothing.
        while (currentLength < this.FriendlyRecoveryKey.Length * 2)
        {
            Marshal.WriteByte(this._recoveryKeyHandle.AddrOfPinnedObject(), currentLength++, 0);
        }

        this._recoveryKey?.Dispose();
        // Freeing the handle must follow the wipe above, because the wipe writes through the
        // handle's pinned address.
        this._recoveryKeyHandle.Free();
        this.MasterKey.Dispose();
        this.MasterKey = new SecureString();
        this.SelectedTab = ResetRecoveryKeyDialogTabIndexes.MasterKeyInput;
        this.FriendlyRecoveryKey = string.Empty;
        this.MasterKeyError = string.Empty;
        this.ProcessingError = string.Empty;
        this.AcceptedDisclaimer = false;
        this.CheckboxError = false;
        this.IsLoading = false;
    }

    /// <summary>
    /// This is the hook generated for the observable property, so toggling the disclaimer either
    /// way clears the checkbox error.
    /// </summary>
    partial void OnAcceptedDisclaimerChanged(bool value)
    {
        this.CheckboxError = false;
    }

    private void GenerateRecoveryKey()
    {
        this._recoveryKey = this._recoveryKeyGenerator.Generate();
        // The helper returns the readable string together with a handle over its memory, which
        // ResetState later uses to overwrite that string.
        var recoveryKeySourceAndHandle = RecoveryKeyHelper.GetRecoveryKeyInFriendlyFormat(this._recoveryKey);
        this.FriendlyRecoveryKey = recoveryKeySourceAndHandle.Item1;
        this._recoveryKeyHandle = recoveryKeySourceAndHandle.Item2;
    }
}
