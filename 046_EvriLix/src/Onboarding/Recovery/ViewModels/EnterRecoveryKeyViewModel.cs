/*
 * Takes a recovery key as bytes and checks it with the keychain service. On success it publishes
 * RecoveryKeyValidatedSuccessufllyMessage, which the create view model handles by switching to
 * reset mode. The screen is shown when a recovery request arrives, and it then asks for the master
 * password entry screen to close. Every activation and deactivation wipes the key bytes and clears
 * the error, so a key does not carry over between visits.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Authentication;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.Auth;
using EvriLix.Data.Client.Enums.ScreenNavigation;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Messages.ScreenNavigation;
using EvriLix.Onboarding.MasterPassword.Messages;
using EvriLix.Onboarding.Recovery.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Onboarding.Recovery.ViewModels
{
	[AppScope(Scope.Main)]
	public class EnterRecoveryKeyViewModel : Screen,
		IHandle<MasterPasswordRecoveryRequestedMessage>
	{
		/// <summary>
		/// Key bytes bound from the view; Clear wipes this array itself before dropping the
		/// reference.
		/// </summary>
		private byte[] _recoveryKey;
		private bool _isBusy;
		private string _error;

		private readonly IEventAggregator _eventAggregator;
		private readonly ICloudApp _cloudApp;
		private readonly IAuthEventsService _authEventsService;
		private readonly IKeychainTrayGrpcService _keychainTrayGrpcService;

		public EnterRecoveryKeyViewModel	(
										IEventAggregator eventAggregator,
										ICloudApp cloudApp,
										IAuthEventsService authEventsService,
										IKeychainTrayGrpcService keychainTrayGrpcService
									)
		{
			_eventAggregator = eventAggregator;
			_cloudApp = cloudApp;
			_authEventsService = authEventsService;
			_keychainTrayGrpcService = keychainTrayGrpcService;
		}

		public byte[] RecoveryKey
		{
			get => _recoveryKey;
			set => Set(ref _recoveryKey, value);
		}

		public bool IsBusy
		{
			get => _isBusy;

			set
			{
				Set(ref _isBusy, value);
				NotifyOfPropertyChange(() => _isBusy);
			}
		}

		public string Error
		{
			get => _error;
			set => Set(ref _error, value);
		}

		public async Task Show()
		{
			await _eventAggregator.PublishOnUIThreadAsync(new ActivateScreenMessage(this));
			// Activation is published before the close request, so this screen is activated before
			// the entry view model is asked to close.
			await _eventAggregator.PublishOnUIThreadAsync(new CloseEnterMpViewModelMessage());
		}

		public async Task Continue()
		{
			IsBusy = true;

			try
			{
				var result = await _keychainTrayGrpcService.ValidateRecoveryKey(RecoveryKey);

				// On failure the screen stays and may show an error; only a successful check
				// publishes the validated message.
				if (!result.Success)
				{
					ShowErrorIfExists(result);
					return;
				}

				await _eventAggregator.PublishOnUIThreadAsync(new RecoveryKeyValidatedSuccessufllyMessage());
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Shows a error label in the UI if the <see cref="Result.Error"/> is not empty or
		/// the <see cref="Result.ErrorCode"/> is not <see cref="default"/>
		/// </summary>
		/// <param name="result"></param>
		private	void ShowErrorIfExists
		(
			Result result
		)
		{
			// A non-default code wins and is shown as "Error Code " plus the code and the text,
			// even if the text is empty. With the default code and blank text, Error keeps its
			// previous value, since Continue does not clear it.
			if (result.ErrorCode != default)
			{
				Error = $"Error Code {result.ErrorCode} {result.Error}";
			}
			else if (!string.IsNullOrWhiteSpace(result.Error))
			{
				Error = result.Error;
			}
		}

		protected override async Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
		{
			_authEventsService.EnterRecoveryKeyScreen();

			// Sets the back action to master password entry and wipes old input before the base
			// activation runs.
			await _eventAggregator.PublishOnUIThreadAsync(new SetScreenNavigatorActionsMessage(ReturnScreenType.MasterPasswordEntry));
			Clear();

			await base.OnActivateAsync(cancellationToken);
		}

		protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
		{
			Clear();

			return base.OnDeactivateAsync(close, cancellationToken);
		}

		private void Clear()
		{
			if (RecoveryKey != null)
			{
				// The array is passed to SecureByteArray.Zero before the property is set to null,
				// so the bytes are handled before the reference goes.
				Melranex.SecureData.SecureByteArray.Zero(RecoveryKey);
			}

			RecoveryKey = null;
			Error = string.Empty;
		}

		/// <summary>
		/// A recovery request from the entry screen shows this screen.
		/// </summary>
		public Task HandleAsync(MasterPasswordRecoveryRequestedMessage message, CancellationToken cancellationToken) => Show();
	}
}
