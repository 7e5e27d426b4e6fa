/*
 * Asks for the current master password before the keychain is unlocked for a new recovery key. An
 * InitResetRecoveryKeyMessage leads to Show, which sets the navigator's return target to None and
 * activates this screen. The base Continue checks that the password is not empty, then
 * ContinueWithPassword requires internet and sends the password bytes to the keychain service.
 * Each activation also records a master password entry event with the auth events service.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Helpers;
using EvriLix.Core.Topics.Auth;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums.ScreenNavigation;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.ScreenNavigation;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Onboarding.Recovery.Messages;
using Melranex.SecureData;

namespace EvriLix.Onboarding.MasterPassword.ViewModels
{
	public class EnterMpToResetRecoveryKeyViewModel : EnterMasterPasswordBaseViewModel
		, IHandle<InitResetRecoveryKeyMessage>
	{
		private readonly IMessageDialogService _messageDialogService;
		private readonly IConnectivityClient _connectivityClient;
		private readonly IKeychainTrayGrpcService _keychainTrayGrpcService;
		private readonly IAuthEventsService _authEventsService;
		private readonly IEventAggregator _eventAggregator;

		public EnterMpToResetRecoveryKeyViewModel
		(
			IMessageDialogService messageDialogService,
			IConnectivityClient connectivityClient,
			IKeychainTrayGrpcService keychainTrayGrpcService,
			IAuthEventsService authEventsService,
			IEventAggregator eventAggregator
		)
		{
			_messageDialogService = messageDialogService;
			_connectivityClient = connectivityClient;
			_keychainTrayGrpcService = keychainTrayGrpcService;
			_authEventsService = authEventsService;
			_eventAggregator = eventAggregator;
		}

		public async Task Show()
		{
			// The return target is replaced before activation, so this screen does not keep a
			// target left by an earlier screen.
			await _eventAggregator.PublishOnUIThreadAsync(new SetScreenNavigatorActionsMessage(ReturnScreenType.None));
			await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
		}

		protected override Task OnActivateAsync(CancellationToken cancellationToken)
		{
			_authEventsService.MasterPasswordEntryScreen();

			return base.OnActivateAsync(cancellationToken);
		}

		protected override async Task ContinueWithPassword(SecureString password)
		{
			// Offline, the user gets a warning and no unlock is tried; Error stays empty from
			// Continue.
			if (!await _connectivityClient.IsInternetConnectionAvailable())
			{
				_messageDialogService.ShowWarningMessage(Strings.ResetOperationRequiresInternet, string.Empty);
				return;
			}

			using var securePassword = SecureValue.Create(
				password,
				DataProtectionScope.CurrentUser
			);
			using var securePasswordBytes = securePassword.GetSecureByteArray();

			var result = await _keychainTrayGrpcService.UnlockKeyChainForNewRecoveryKey(securePasswordBytes.Buffer);

			if (!result.Success)
			{
				// A failure without text is shown as WrongPassword, so a blank service error reads
				// as a wrong password.
				Error = !string.IsNullOrWhiteSpace(result.Error)
					? result.Error
					: Strings.WrongPassword;
			}
		}

		protected override bool IsPasswordValid(SecureString password)
		{
			// Same emptiness-only check as the unlock screen.
			var result = PasswordValidationHelper.IsPasswordEmpty(password);

			if (!result.Success)
			{
				Error = result.Error;
			}

			return result.Success;
		}

		public Task HandleAsync
		(
			InitResetRecoveryKeyMessage message,
			CancellationToken cancellationToken
		)
		{
			return Show();
		}
	}
}
