/*
 * Shared flow for screens that take a master password from a PasswordBox. OnPasswordChanged keeps
 * the box's SecureString. Continue marks the screen busy, runs the subclass's IsPasswordValid,
 * clears Error and awaits ContinueWithPassword. IsBusy is reset in a finally block, even when
 * validation fails or the call throws. Error is cleared whenever the screen is activated or
 * deactivated.
 */
using System.Security;
using System.Threading.Tasks;
using System.Windows.Controls;
using Caliburn.Micro;

namespace EvriLix.Onboarding.MasterPassword.ViewModels
{
	public abstract class EnterMasterPasswordBaseViewModel : Screen
	{
		public bool MenuActive { get; set; }

		private bool _isBusy;

		public bool IsBusy
		{
			get => _isBusy;
			set => Set(ref _isBusy, value);
		}

		private string _error;

		public string Error
		{
			get => _error;
			set => Set(ref _error, value);
		}

		/// <summary>
		/// Null until the password box first changes, and it is passed to IsPasswordValid as is.
		/// </summary>
		private SecureString _password;

		protected abstract Task ContinueWithPassword(SecureString password);

		protected abstract bool IsPasswordValid(SecureString password);

		public async Task Continue()
		{
			IsBusy = true;

			try
			{
				if (!IsPasswordValid(_password))
				{
					return;
				}

				Error = string.Empty;

				await ContinueWithPassword(_password);
			}
			finally
			{
				IsBusy = false;
			}
		}

		#region Events

		public void OnPasswordChanged(PasswordBox source)
		{
			_password = source.SecurePassword;
		}

		#endregion

		protected override Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
		{
			Error = string.Empty;
			return base.OnActivateAsync(cancellationToken);
		}

		protected override Task OnDeactivateAsync(bool close, System.Threading.CancellationToken cancellationToken)
		{
			Error = string.Empty;
			return base.OnDeactivateAsync(close, cancellationToken);
		}
	}
}
