/*
 * Collects a new master password and its confirmation, checks that they agree, and hands the
 * password bytes to the keychain service to either create or reset the master password.
 * ShowOnCreate and ShowOnReset pick the service call and the fallback error text, then ask for
 * this screen to be activated; a validated recovery key message leads into the reset path. The
 * base Continue runs IsPasswordValid first and then ContinueWithPassword, which needs an internet
 * connection. One of the Show methods must run before Continue, since ContinueWithPassword calls
 * the callback they set.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;
using EvriLix.Core;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.Topics.AccountManagement;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.ScreenNavigation;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Onboarding.Recovery.Messages;
using EvriLix.SystemBase.Utils;
using Melranex.SecureData;

namespace EvriLix.Onboarding.MasterPassword.ViewModels
{
	/// <summary>
	/// VM for both the create and reset master password view.
	/// </summary>
	[AppScope(Scope.Main)]
	public class CreateMasterPasswordViewModel : EnterMasterPasswordBaseViewModel,
		IHandle<RecoveryKeyValidatedSuccessufllyMessage>
	{
		/// <summary>
		/// SecureString from the confirmation box, replaced by OnPasswordConfirmationChanged and
		/// compared with the main password in IsPasswordValid; null until that box first changes.
		/// </summary>
		private SecureString _passwordConfirmation;

		private readonly IConnectivityClient _connectivityClient;
		private readonly IMessageDialogService _messageDialogService;


		private readonly IAccountManagementEventsService _accountManagementEventsService;
		private readonly IEventAggregator _eventAggregator;

		private readonly IKeychainTrayGrpcService _keychainTrayGrpcService;

		/// <summary>
		/// Service call chosen by ShowOnCreate or ShowOnReset; ContinueWithPassword invokes it, so
		/// it has to be set before the user continues.
		/// </summary>
		private Func<byte[], Task<Result>> _passwordEnteredCallback;
		/// <summary>
		/// Fallback text shown when the chosen call fails without error text of its own; always set
		/// together with the callback.
		/// </summary>
		private string _defaultError;

		/// <summary>
		/// VM for both the create and reset master password view.
		/// </summary>
		public CreateMasterPasswordViewModel
		(
			IConnectivityClient connectivityClient,
			IMessageDialogService messageDialogService,
			IAccountManagementEventsService accountManagementEventsService,
			IEventAggregator eventAggregator,
			IKeychainTrayGrpcService keychainTrayGrpcService
		)
		{
			_connectivityClient = connectivityClient;
			_messageDialogService = messageDialogService;
			_accountManagementEventsService = accountManagementEventsService;
			_eventAggregator = eventAggregator;
			_keychainTrayGrpcService = keychainTrayGrpcService;
		}

		/// <summary>
		/// This will create create the new master password
		/// </summary>
		/// <returns></returns>
		public async Task ShowOnCreate()
		{
			_accountManagementEventsService.MasterPasswordCreateScreen();

			_passwordEnteredCallback = CreateMasterPassword;
			_defaultError = Strings.FailedToCreateMP;

			// The mode is fixed before publishing, so the callback and fallback text are already
			// in place once the screen is activated.
			await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
		}

		private Task<Result> CreateMasterPassword(byte[] passwordBuffer)
		{
			return _keychainTrayGrpcService.CreateMasterPassword(passwordBuffer);
		}

		/// <summary>
		/// This will reset to a new master password
		/// </summary>
		/// <returns></returns>
		public async Task ShowOnReset()
		{
			_accountManagementEventsService.MasterPasswordCreateScreen();

			_passwordEnteredCallback = ResetMasterPassword;
			_defaultError = Strings.FailedToChangeMP;

			await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
		}

		private Task<Result> ResetMasterPassword(byte[] passwordBuffer)
		{
			return _keychainTrayGrpcService.ResetMasterPassword(passwordBuffer);
		}

		protected override async Task ContinueWithPassword(SecureString password)
		{
			// Create and reset are both refused while offline: the user gets a warning dialog, and
			// Error stays empty because Continue cleared it.
			if (!await _connectivityClient.IsInternetConnectionAvailable())
			{
				_messageDialogService.ShowWarningMessage(Strings.ResetOperationRequiresInternet, string.Empty);
				return;
			}

			// The SecureString becomes a protected value scoped to the current Windows user and
			// then a byte array; both are disposed when the method ends, after the awaited service
			// call.
			using var securePassword = SecureValue.Create(
				password,
				DataProtectionScope.CurrentUser
			);
			using var securePasswordBytes = securePassword.GetSecureByteArray();

			Result result = await _passwordEnteredCallback(securePasswordBytes.Buffer);

			if (!result.Success)
			{
				// A failure with blank text falls back to the mode's default, e.g.
				// FailedToCreateMP after ShowOnCreate; a success leaves Error empty.
				Error = !string.IsNullOrWhiteSpace(result.Error) ? result.Error : _defaultError;
			}
		}

		protected override bool IsPasswordValid(SecureString password)
		{
			// The helper compares the password with the confirmation; on failure its text becomes
			// Error and Continue stops before ContinueWithPassword.
			var isPasswordValidResult = PasswordValidationHelper.IsPasswordValid(
				password,
				_passwordConfirmation
			);

			if (!isPasswordValidResult.Success)
			{
				Error = isPasswordValidResult.Error;
			}

			return isPasswordValidResult.Success;
		}

		/// <summary>
		/// Sets the SecureString of confirmation password field
		/// </summary>
		/// <param name="source">PasswordBox of confirmation password field</param>
		public void OnPasswordConfirmationChanged(PasswordBox source)
		{
			_passwordConfirmation = source.SecurePassword;
		}

		/// <summary>
		/// A validated recovery key puts this screen into reset mode, so the next password goes to
		/// ResetMasterPassword.
		/// </summary>
		public Task HandleAsync(RecoveryKeyValidatedSuccessufllyMessage message, CancellationToken cancellationToken)
		{
			return ShowOnReset();
		}
	}
}
