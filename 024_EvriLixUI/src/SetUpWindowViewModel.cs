/*
 * Drives the set-up window that creates a new user's key pair. Rendering the window generates a
 * recovery key and its readable form, and each password change re-rates the master password's
 * strength. Finishing validates the password, makes the user save the recovery key as a PDF, and
 * only then creates the key pair on a background thread from the recovery key and a protected copy
 * of the password. Closing clears the shown errors, zeroes the pinned readable key and disposes
 * the recovery key. ContentRendered must therefore run before either FinishSetUp or Closed.
 */
using System.Security;
using Microsoft.Win32;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Utility;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using Melranex.SecureData;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EvriLix.UI
{
    public partial class SetUpWindowViewModel : BaseViewModel
    {
        private readonly IMasterKeyValidator _masterKeyValidator;
        private readonly ICreateKeyPairChain _createKeyPairChain;

        private readonly IAnalyticsService _analyticsService;
        private readonly IRecoveryKeyGenerator _recoveryKeyGenerator;
        private readonly ICurrentUserProvider _currentUserProvider;
        private readonly IPdfGenerator _pdfGenerator;
        private readonly IExceptionHandler<SetUpWindowViewModel> _exceptionHandler;
        private readonly IProcessStartService _processStartService;

        public SecureString MasterKey { get; set; } = new();

        /// <summary>
        /// Starts as Undefined/TooShort, so finishing before any typing hands the validator a
        /// too-short rating.
        /// </summary>
        private PasswordStrengthResult _passwordStrengthResult = new(PasswordStrength.Undefined, PasswordTrait.TooShort);

        private SecureValue? _recoveryKey;
        [ObservableProperty] private string _friendlyRecoveryKey = string.Empty;
        /// <summary>
        /// Handle from the helper; Closed overwrites its pinned address with zeros before freeing
        /// it.
        /// </summary>
        private GCHandle _recoveryKeyHandle;

        public SetUpWindowViewModel(
            IAnalyticsService analyticsService,
            IRecoveryKeyGenerator recoveryKeyGenerator,
            ICurrentUserProvider currentUserProvider,
            IPdfGenerator pdfGenerator,
            IExceptionHandler<SetUpWindowViewModel> exceptionHandler,
            IMasterKeyValidator masterKeyValidator,
            IProcessStartService processStartService,
            ICreateKeyPairChain createKeyPairChain)
        {
            _processStartService = processStartService;
            _pdfGenerator = pdfGenerator;
            _currentUserProvider = currentUserProvider;
            _analyticsService = analyticsService;
            _recoveryKeyGenerator = recoveryKeyGenerator;
            _exceptionHandler = exceptionHandler;
            _masterKeyValidator = masterKeyValidator;
            _createKeyPairChain = createKeyPairChain;
        }

        [RelayCommand]
        private void ContentRendered()
        {
            // A new key is generated each time a window renders, because WelcomeScreenViewModel
            // reuses this one view model for every window it opens.
            _recoveryKey = _recoveryKeyGenerator.Generate();
            (FriendlyRecoveryKey, _recoveryKeyHandle) = RecoveryKeyHelper.GetRecoveryKeyInFriendlyFormat(_recoveryKey);
            _analyticsService.SendEvent(
                AnalyticsEvent.View,
                new AnalyticsScreen() { Screen = ScreenName.SetUp });
        }

        [RelayCommand]
        private void Closed()
        {
            ResetState();
            // Writes FriendlyRecoveryKey.Length * 2 zero bytes at the pinned address, e.g. 48
            // bytes for a 24-character key.
            for (var i = 0; i < FriendlyRecoveryKey.Length * 2; i++)
            {
                Marshal.WriteByte(_recoveryKeyHandle.AddrOfPinnedObject(), i, 0);
            }
            // Unpinning only after the overwrite keeps the address valid for the whole loop.
            _recoveryKeyHandle.Free();

            _recoveryKey?.Dispose();
        }

        [ObservableProperty] private string _passwordErrorText = string.Empty;

        [RelayCommand]
        private void PasswordChanged(SecureString password)
        {
            // Keeps the window's SecurePassword itself; FinishSetUp later reads it to validate and
            // protect the key.
            MasterKey = password;
            PasswordErrorText = string.Empty;

            // Any exception from resolving is swallowed, which leaves the previous strength result
            // and MasterKeyStrength in place.
            try
            {
                using UnmanagedSecureString spasswordToResolve = new(MasterKey);
                _passwordStrengthResult = PasswordStrengthResolver.ResolvePasswordStrength(spasswordToResolve);
                MasterKeyStrength = _passwordStrengthResult.PasswordStrength;
            }
            catch (Exception)
            {
            }
        }

        [ObservableProperty] private bool _isLoading;
        [ObservableProperty] private string _processingError = string.Empty;

        [RelayCommand]
        private async Task FinishSetUp(CancellationToken cancellationToken)
        {
            // Clears the errors and the shown strength, but _passwordStrengthResult is kept and
            // passed to the validator.
            ResetState();
            IsLoading = true;

            try
            {
                using UnmanagedSecureString unmanagedMasterKey = new(MasterKey);

                ValidationResult validationResult =
                    await _masterKeyValidator.ValidateMasterPassword(unmanagedMasterKey, _passwordStrengthResult);

                // On rejection the message goes to PasswordErrorText, and the finally block still
                // clears IsLoading.
                if (validationResult != ValidationResult.Success)
                {
                    PasswordErrorText = validationResult.ErrorMessage;
                    return;
                }

                // The key pair is created only after the recovery key PDF is saved; a cancelled
                // dialog ends silently, while a failed write sets ProcessingError.
                if (!ExportToPdf())
                {
                    return;
                }

                // The scope passed is DataProtectionScope.CurrentUser; the value is disposed when
                // the try block exits, after CreateKeyPair completes.
                using var secureKey = SecureValue.Create(MasterKey, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                // Runs key creation on the thread pool; a cancellation surfaces as an exception
                // that the catch below handles.
                await Task.Run(() => _createKeyPairChain.CreateKeyPair(_recoveryKey, secureKey, cancellationToken), cancellationToken);
            }
            catch (Exception e)
            {
                // Any exception reaching here shows the generic text and is reported through the
                // exception handler.
                ProcessingError = Translations.GenericErrorText;
                _exceptionHandler.HandleAsError(e, "Failed to create the keypair for a new user.", true);
            }
            finally
            {
                IsLoading = false;
            }
        }

        [ObservableProperty] private PasswordStrength _masterKeyStrength;

        [RelayCommand]
        private void TermsOfService()
        {
            _processStartService.StartProcess("https://account.example/legal/terms-of-service/");
        }

        [RelayCommand]
        private void PrivacyPolicy()
        {
            _processStartService.StartProcess("https://account.example/legal/privacy-policy/");
        }

        private bool ExportToPdf()
        {
            var saveFileDialog = new SaveFileDialog
            {
                FileName = "EvriLix Recovery Key",
                DefaultExt = ".pdf",
                Filter = "PDF File|*.pdf"
            };
            // ShowDialog returns null or false when the user cancels, and that returns false
            // without setting an error.
            if (saveFileDialog.ShowDialog() != true)
            {
                return false;
            }
            try
            {
                // Email is null when no current user is set.
                _pdfGenerator.GenerateRecoveryKeyPdf(FriendlyRecoveryKey, _currentUserProvider.User?.Email, saveFileDialog.FileName);
            }
            catch
            {
                ProcessingError = Translations.GenericErrorText;
                return false;
            }

            return true;
        }

        private void ResetState()
        {
            PasswordErrorText = string.Empty;
            ProcessingError = string.Empty;
            MasterKeyStrength = PasswordStrength.Undefined;
        }
    }
}
