/*
 * Drives the first-run set-up dialog. ContentRendered generates a recovery key and shows it in
 * friendly form, and PasswordChanged grades each new master password. FinishSetUp then validates
 * the password, makes the user save the recovery key as a PDF, and builds the key pair off the UI
 * thread. Closed wipes and releases the recovery key, so ContentRendered must run before both
 * FinishSetUp and Closed.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Resources.LanguageTranslations;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Analytics;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.UI.Contracts;
using EvriLix.UI.Core;
using EvriLix.UI.Enums;
using EvriLix.UI.Models;
using EvriLix.UI.Services;
using Melranex.SecureData;

namespace EvriLix.UI.WelcomeScreen.ViewModels;

public partial class SetUpWindowViewModel : BaseViewModel
{
    #region Fields

    [ObservableProperty] private bool _isLoading;
    [ObservableProperty] private PasswordStrength _masterKeyStrength;

    private readonly IMasterKeyValidator _masterKeyValidator;
    private readonly ICreateKeyPairChain _createKeyPairChain;
    private readonly IAnalyticsService _analyticsService;
    private readonly IRecoveryKeyGenerator _recoveryKeyGenerator;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IPdfGenerator _pdfGenerator;
    private readonly IExceptionHandler<SetUpWindowViewModel> _exceptionHandler;
    /// <summary>
    /// Starts as Undefined and TooShort, so finishing set-up before any password is typed is
    /// validated as a too-short password.
    /// </summary>
    private PasswordStrengthResult _passwordStrengthResult = new(PasswordStrength.Undefined, PasswordTrait.TooShort);
    [ObservableProperty] private string _friendlyRecoveryKey = string.Empty;
    [ObservableProperty] private string _passwordErrorText = string.Empty;
    [ObservableProperty] private string _processingError = string.Empty;
    /// <summary>
    /// Replaced on every PasswordChanged call and read by FinishSetUp.
    /// </summary>
    public SecureString MasterKey { get; set; } = new();
    private SecureValue? _recoveryKey;
    /// <summary>
    /// Filled by ContentRendered together with _recoveryKey, and zeroed and freed in Closed.
    /// </summary>
    private GCHandle _recoveryKeyHandle;

    #endregion

    public SetUpWindowViewModel(
        IAnalyticsService analyticsService,
        IRecoveryKeyGenerator recoveryKeyGenerator,
        ICurrentUserProvider currentUserProvider,
        IPdfGenerator pdfGenerator,
        IExceptionHandler<SetUpWindowViewModel> exceptionHandler,
        IMasterKeyValidator masterKeyValidator,
        ICreateKeyPairChain createKeyPairChain)
    {
        _pdfGenerator = pdfGenerator;
        _currentUserProvider = currentUserProvider;
        _analyticsService = analyticsService;
        _recoveryKeyGenerator = recoveryKeyGenerator;
        _exceptionHandler = exceptionHandler;
        _masterKeyValidator = masterKeyValidator;
        _createKeyPairChain = createKeyPairChain;
    }

    #region Public Commands

    [RelayCommand]
    private void ContentRendered()
    {
        // A new key is generated each time the window's content is rendered.
        _recoveryKey = _recoveryKeyGenerator.Generate();
        (FriendlyRecoveryKey, _recoveryKeyHandle) = RecoveryKeyHelper.GetRecoveryKeyInFriendlyFormat(_recoveryKey);

        _analyticsService.SendEvent(AnalyticsEvent.ScreenView, new AnalyticsScreen { Screen = ScreenName.Onboarding });
    }

    [RelayCommand]
    private void Closed()
    {
        // Also puts MasterKeyStrength back to Undefined, so a reopened dialog does not show the
        // old grade.
        ResetState();

        // Writes two zero bytes per char of the friendly key, for example 80 bytes for a 40-char
        // key, starting at the pinned address; this must happen before Free, after which that
        // address is no longer pinned.
        for (int i = 0; i < FriendlyRecoveryKey.Length * 2; i++)
        {
            Marshal.WriteByte(_recoveryKeyHandle.AddrOfPinnedObject(), i, 0);
        }
        // GCHandle.Free throws InvalidOperationException on a handle that was never allocated, so
        // this relies on ContentRendered having run.
        _recoveryKeyHandle.Free();
        _recoveryKey?.Dispose();
    }

    [RelayCommand]
    private void PasswordChanged(SecureString password)
    {
        MasterKey = password;
        PasswordErrorText = string.Empty;

        // Any exception is swallowed, which leaves _passwordStrengthResult and MasterKeyStrength
        // at their previous values.
        try
        {
            // The unmanaged copy is disposed as soon as the strength has been resolved.
            using var secureString = new UnmanagedSecureString(MasterKey);

            _passwordStrengthResult = PasswordStrengthResolver.ResolvePasswordStrength(secureString);
            MasterKeyStrength = _passwordStrengthResult.PasswordStrength;
        }
        catch (Exception)
        {
        }
    }

    [RelayCommand]
    private async Task FinishSetUp(CancellationToken cancellationToken)
    {
        // ResetState clears only the shown strength; _passwordStrengthResult from the last
        // PasswordChanged is kept for validation.
        ResetState();
        IsLoading = true;
        try
        {
            using var secureString = new UnmanagedSecureString(MasterKey);

            var validationResult = await _masterKeyValidator.ValidateMasterPassword(secureString, _passwordStrengthResult);

            // On failure the message is shown and the method returns; the finally block still
            // clears IsLoading.
            if (validationResult != ValidationResult.Success)
            {
                PasswordErrorText = validationResult.ErrorMessage;
                return;
            }

            // A cancelled save dialog or a failed PDF stops set-up before any key pair exists, so
            // the recovery key is always saved first.
            if (!ExportToPdf()) return;

            // Disposed when the method exits, after key pair creation finishes or throws.
            using var secureKey = SecureValue.Create(MasterKey, DataProtectionScope.CurrentUser);

            // Runs on the thread pool so the dialog stays responsive; _recoveryKey is assumed set
            // by ContentRendered.
            await Task.Run(() => _createKeyPairChain.CreateKeyPair(_recoveryKey!, secureKey, cancellationToken), cancellationToken);
        }
        catch (Exception exception)
        {
            // Every failure, including cancellation, shows the same generic text and is logged as
            // an error.
            ProcessingError = Translations.GenericErrorText;
            _exceptionHandler.HandleAsError(exception, "Failed to create the keypair for a new user.");
        }
        finally
        {
            IsLoading = false;
        }
    }
    #endregion

    /// <summary>
    /// UseShellExecute opens the address in the user's default browser.
    /// </summary>
    [RelayCommand]
    private static void TermsOfService() => Process.Start(new ProcessStartInfo("https://account.example/legal/terms-of-service/") { UseShellExecute = true });

    [RelayCommand]
    private static void PrivacyPolicy() => Process.Start(new ProcessStartInfo("https://account.example/legal/privacy-policy/") { UseShellExecute = true });

    /// <summary>
    /// Returns true only when the user picked a file and the PDF was written; a cancelled dialog or
    /// a generator error returns false.
    /// </summary>
    private bool ExportToPdf()
    {
        var recoveryKeyExportFileDialog = new Microsoft.Win32.SaveFileDialog
        {
            FileName = "EvriLix Recovery Key",
            DefaultExt = ".pdf",
            Filter = "PDF File|*.pdf"
        };

        var isChoiceCompleted = recoveryKeyExportFileDialog.ShowDialog();
        // ShowDialog returns a nullable bool, so both false and null count as a cancel.
        if (isChoiceCompleted != true) return false;

        try
        {
            // The email is null when no user is signed in.
            _pdfGenerator.GenerateRecoveryKeyPdf(FriendlyRecoveryKey, _currentUserProvider.User?.Email,
                recoveryKeyExportFileDialog.FileName);
            return true;
        }
        catch
        {
            ProcessingError = Translations.GenericErrorText;
            return false;
        }
    }

    private void ResetState()
    {
        PasswordErrorText = string.Empty;
        ProcessingError = string.Empty;
        MasterKeyStrength = PasswordStrength.Undefined;
    }
}
