/*
 * Backs the modal dialog that asks the user to re-enter the master password, reporting the outcome
 * through ContinueAction, which a caller sets before showing it. The view pushes the box's
 * SecurePassword on each change. Continue checks that the password is not empty, wraps it in a
 * SecureValue scoped to the current user, and sends its bytes to the tray over gRPC for
 * validation. On success it invokes ContinueAction with that Result and closes. A wrong password
 * only sets Error and keeps the dialog open, while Close or an exception reports a failed Result.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Forms;
using Caliburn.Micro;
using Melranex.SecureData;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Languages;
using EvriLix.UICommon.Interfaces;
using EvriLix.UICommon.ViewModels.Modals;

namespace EvriLix.AuthenticationUI.ViewModels
{
    public class ConfirmMasterPasswordViewModel : ModalDialogScreen
    {
        /// <summary>
        /// Invoked at most once per showing and then set to null, so a caller must assign it again
        /// before each showing or no result is delivered.
        /// </summary>
        public Action<Result> ContinueAction { get; set; }
        public override DialogType DialogType => DialogType.ConfirmAccountPassword;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                Set(ref _isBusy, value);
            }
        }

        private readonly IAuthenticationTrayGrpcService _authenticationTrayGrpcService;

        private SecureString _password;
        private string _error = string.Empty;
        private bool _isBusy;

        public ConfirmMasterPasswordViewModel(
            IAuthenticationTrayGrpcService authenticationTrayGrpcService,
            IDialogService dialogService)
            : base(dialogService)
        {
            _authenticationTrayGrpcService = authenticationTrayGrpcService;
        }

        #region Properties

        public bool HasError => !string.IsNullOrEmpty(Error);

        public string Error
        {
            get => _error;
            set
            {
                _error = value;
                // HasError is derived from Error, so both change notifications are raised
                // together.
                NotifyOfPropertyChange(() => Error);
                NotifyOfPropertyChange(() => HasError);
            }
        }

        #endregion

        #region Actions

        public void OnPasswordChanged(PasswordBox source)
        {
            // Only this handler updates _password; Continue reads whatever value was last pushed
            // here.
            _password = source.SecurePassword;
        }

        protected override Task OnActivateAsync(CancellationToken cancellationToken)
        {
            // Clears an error left over from a previous showing, since the container reuses this
            // single view model instance.
            Error = string.Empty;
            base.OnActivateAsync(cancellationToken);
            return Task.CompletedTask;
        }

        public async Task Continue()
        {
            IsBusy = true;

            try
            {
                // An empty password sets Error from the helper and returns early; the finally
                // block still resets IsBusy.
                if (!IsPasswordValid())
                {
                    return;
                }

                Result validatePasswordResult;
                // The using blocks dispose the wrapped password and its byte array as soon as the
                // validation call returns.
                using (var securePassword = SecureValue.Create(_password, DataProtectionScope.CurrentUser))
                using (var securePasswordBytes = securePassword.GetSecureByteArray(true))
                {
                    validatePasswordResult = await _authenticationTrayGrpcService.ValidateMasterPassword(securePasswordBytes.Buffer);
                }

                if (!validatePasswordResult.Success)
                {
                    // The dialog stays open for a retry and ContinueAction is not invoked.
                    Error = Strings.InvalidPasswordLong;
                    return;
                }

                await ContinueWithResult(validatePasswordResult);
            }
            catch (Exception)
            {
                // Any exception, including one from the gRPC call, goes through Close, which
                // reports a failed Result to ContinueAction.
                await Fail(Strings.UnknownErrorTryAgain);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            // This reports failure with an empty message whenever the dialog closes outside the
            // success path. After ContinueWithResult has run, ContinueAction is null and nothing
            // is invoked.
            ContinueAction?.Invoke(Result.Fail(""));
            ContinueAction = null;

            await base.Close(dialogResult);
        }

        private Task ContinueWithResult(Result result)
        {
            ContinueAction?.Invoke(result);
            ContinueAction = null;
            Error = string.Empty;

            // Calls base.Close directly so the Close override above does not report a second,
            // failing result.
            return base.Close(DialogResult.None);
        }

        private Task Fail(string error)
        {
            Error = error;
            // Error is set before closing, so it remains until the next activation clears it.
            return Close();
        }

        private bool IsPasswordValid()
        {
            var isPasswordEmptyResult = PasswordValidationHelper.IsPasswordEmpty(_password);

            if (!isPasswordEmptyResult.Success)
            {
                Error = isPasswordEmptyResult.Error;
            }
            return isPasswordEmptyResult.Success;
        }
        #endregion
    }
}
