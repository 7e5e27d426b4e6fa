/*
 * Drives the unlock screen. The user unlocks the keychain with the master password or with Windows
 * Hello, starts recovery, logs out, or opens help links. Password unlocking goes through the base
 * Continue, which only checks that the password is not empty before its bytes reach the keychain
 * service. Windows Hello availability is loaded when the view loads and after authentication, and
 * it is taken directly from login-option changes. Incoming messages update the shown email, raise
 * the unlock animation event, or start the forgot-password flow.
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
using EvriLix.Core.Settings;
using EvriLix.Core.Topics.AccountManagement;
using EvriLix.Core.Topics.Auth;
using EvriLix.Data.Client.Enums.ScreenNavigation;
using EvriLix.Data.Client.Messages;
using EvriLix.Onboarding.MasterPassword.Messages;
using EvriLix.Data.Client.Messages.ScreenNavigation;
using EvriLix.Data.Languages;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Onboarding.Recovery.Messages;
using EvriLix.Settings.Messages;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;
using Melranex.SecureData;
using Screen = Caliburn.Micro.Screen;

namespace EvriLix.Onboarding.MasterPassword.ViewModels
{
	/// <summary>
	/// This VM will be used for the first enter for EvriLix and should be changed
	/// in the future for some kind of "entry point" VM.
	/// </summary>
	[AppScope(Scope.Main)]
	public class EnterMasterPasswordViewModel : EnterMasterPasswordBaseViewModel
		, IHandle<NotifyOfUserEmailChangedMessage>
		, IHandle<StartUnlockAnimationMessage>
		, IHandle<ForgotMasterPassMessage>
		, IHandle<LoginOptionsChangedMessage>
		, IHandle<UserAuthenticatedMessage>
	{
		private readonly IMelranexLogger _logger;
		private readonly IEventAggregator _eventAggregator;
		private readonly ILinkOpener _linkOpener;
		private readonly IAccountManagementEventsService _accountManagementEventsService;
		private readonly IBiometricAuthenticationGrpcService _biometricAuthenticationGrpcService;
		private readonly IKeychainTrayGrpcService _keychainTrayGrpcService;

		/// <summary>
		/// Reentry guard for Unlock; it is reset in a finally block, so it is true only while
		/// StartUnlockAnimation handlers run.
		/// </summary>
		private bool _unlockStarted;
		private string _accountEmail;

		private bool _isWindowsHelloEnabled;

		public string AccountEmail
		{
			get => _accountEmail;
			set => Set(ref _accountEmail, value);
		}

		public bool IsWindowsHelloEnabled
		{
			get => _isWindowsHelloEnabled;
			set => Set(ref _isWindowsHelloEnabled, value);
		}

		/// <summary>
		/// Computed on every read from the Version format string and the version reported by
		/// SettingsManager.
		/// </summary>
		public string AppVersion => string.Format(Strings.Version, SettingsManager.GetAppVersion());

		/// <summary>
		/// This event will show a transitions animation in the view
		/// after unlocking the app
		/// </summary>
		public event EventHandler StartUnlockAnimation;

		/// <summary>
		/// This VM will be used for the first enter for EvriLix and should be changed
		/// in the future for some kind of "entry point" VM.
		/// </summary>
		public EnterMasterPasswordViewModel
		(
			IEventAggregator eventAggregator
			, ILinkOpener linkOpener
			, IAccountManagementEventsService accountManagementEventsService
			, IBiometricAuthenticationGrpcService biometricAuthenticationGrpcService
			, IKeychainTrayGrpcService keychainTrayGrpcService
			, IMelranexLogger logger
		)
		{
			_eventAggregator = eventAggregator;
			_linkOpener = linkOpener;
			_accountManagementEventsService = accountManagementEventsService;
			_biometricAuthenticationGrpcService = biometricAuthenticationGrpcService;
			_keychainTrayGrpcService = keychainTrayGrpcService;
			_logger = logger;
		}

		protected override async Task ContinueWithPassword
		(
			SecureString password
		)
		{
			_logger.Info("Trying to unlock the app using the EvriLix Key.");

			// The SecureString is turned into a user-scoped protected value and then bytes; both
			// are disposed when the method returns, after the unlock call completes.
			using var securePassword = SecureValue.Create
			(
					password,
					DataProtectionScope.CurrentUser
			);
			using var securePasswordBytes = securePassword.GetSecureByteArray();

			var unlockingResult = await _keychainTrayGrpcService.UnlockKeyChain(securePasswordBytes.Buffer);

			// A failed unlock without text leaves Error empty, as Continue cleared it; a
			// successful unlock changes nothing here.
			if (!unlockingResult.Success && !string.IsNullOrEmpty(unlockingResult.Error))
			{
				Error = unlockingResult.Error;
			}
		}

		protected override bool IsPasswordValid(SecureString password)
		{
			// Only emptiness is checked here; no confirmation is compared, unlike when a password
			// is created.
			var result = PasswordValidationHelper.IsPasswordEmpty(password);

			if (!result.Success)
			{
				Error = result.Error;
			}

			return result.Success;
		}

		/// <summary>
		/// Skips IsPasswordValid and handles IsBusy itself, clearing the previous error before the
		/// request.
		/// </summary>
		public async Task ContinueWithWindowsHello()
		{
			_logger.Info("Trying to unlock the app using Windows Hello.");

			IsBusy = true;
			try
			{
				Error = string.Empty;

				var result = await _biometricAuthenticationGrpcService.LoginWithWindowsHello();

				if (!result.Success && !string.IsNullOrEmpty(result.Error))
				{
					Error = result.Error;
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		private async Task LoadWindowsHelloEnabledStatus()
		{
			IsWindowsHelloEnabled = await _biometricAuthenticationGrpcService.IsWindowsHelloEnabled();
		}

		protected override void OnViewLoaded(object view)
		{
			// The status load is handed to TaskRunner and not awaited here, so the base handler
			// runs at once and the flag keeps its prior value until the service answers.
			TaskRunner.Run(LoadWindowsHelloEnabledStatus);
			base.OnViewLoaded(view);
		}

		#region Links

		public void ShowHelpCenter()
		{
			_linkOpener.ShowHelpCenter();
		}

		public void ShowTos()
		{
			_linkOpener.ShowTermsOfService();
		}

		public void ShowPolicy()
		{
			_linkOpener.ShowPrivacyPolicy();
		}

		#endregion

		public void VisibilityChanged(bool	isVisible)
		{
			// Hiding the view clears a stale error; becoming visible keeps whatever is there.
			if (!isVisible)
			{
				Error = string.Empty;
			}
		}

		/// <summary>
		/// Starts the unlocking animation
		/// </summary>
		private void Unlock()
		{
			try
			{
				// A handler that calls back into Unlock during the invoke returns here instead of
				// raising the event again.
				if (_unlockStarted)
				{
					return;
				}

				_unlockStarted = true;

				StartUnlockAnimation?.Invoke(this, EventArgs.Empty);
			}
			finally
			{
				_unlockStarted = false;
			}
		}

		public async Task ForgotPassword()
		{
			_accountManagementEventsService.ForgotMasterPasswordClick();

			// Recovery is requested first, then the navigator's return target is set to this entry
			// screen, and only then is this screen closed.
			await _eventAggregator.PublishOnUIThreadAsync(new MasterPasswordRecoveryRequestedMessage());
			await _eventAggregator.PublishOnUIThreadAsync(new SetScreenNavigatorActionsMessage(ReturnScreenType.MasterPasswordEntry));

			await Close();
		}

		public async Task LogOut()
		{
			await _eventAggregator.PublishOnUIThreadAsync(new LogoutRequestedMessage());
		}

		public async Task Show()
		{
			await _eventAggregator.PublishOnUIThreadAsync(new ShowEnterMasterPasswordScreenMessage());
		}

		public Task Close()
		{
			Error = string.Empty;

			// Error is cleared before publishing; the close itself is left to the handler of
			// CloseEnterMpViewModelMessage.
			return _eventAggregator.PublishOnUIThreadAsync(new CloseEnterMpViewModelMessage());
		}

		public Task HandleAsync(NotifyOfUserEmailChangedMessage message, CancellationToken cancellationToken)
		{
			AccountEmail = message.AccountEmail;

			return Task.CompletedTask;
		}

		public Task HandleAsync(StartUnlockAnimationMessage message, CancellationToken cancellationToken)
		{
			// Raises the animation event synchronously, then reports completion.
			Unlock();

			return Task.CompletedTask;
		}

		public Task HandleAsync(ForgotMasterPassMessage message, CancellationToken cancellationToken)
		{
			return ForgotPassword();
		}

		public Task HandleAsync(LoginOptionsChangedMessage message, CancellationToken cancellationToken)
		{
			// Takes the flag straight from the message, without asking the biometric service
			// again.
			IsWindowsHelloEnabled = message.WindowsHelloEnabled;
			return Task.CompletedTask;
		}

		public Task HandleAsync(UserAuthenticatedMessage message, CancellationToken cancellationToken)
		{
			// Re-reads the flag from the service and awaits it, unlike the load started in
			// OnViewLoaded.
			return LoadWindowsHelloEnabledStatus();
		}
	}
}
