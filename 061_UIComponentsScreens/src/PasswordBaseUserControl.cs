using System;
using System.Security;
using System.Windows.Controls;
using System.Windows.Input;
using EvriLix.Resources;

namespace UIComponents.Screens {
	/// <summary>
	/// Base of the password screens: the host reads the entered passwords when Submitted is raised
	/// (Enter in a password box), calls OnIncorrectPassword when they are refused and Reset to
	/// start over. Error holds the message for the last refusal.
	/// </summary>
	public abstract class PasswordBaseUserControl : UserControl {
		public event EventHandler Submitted;

		public abstract SecureString Password { get; }

		/// <summary>
		/// Null on screens that ask for the password once.
		/// </summary>
		public virtual SecureString ConfirmedPassword => null;

		public string Error { get; set; }

		public abstract void Reset();

		public virtual void OnIncorrectPassword() {
			Error = Translations.WrongMasterKeyError;
		}

		protected void KeyPressed(object sender, KeyEventArgs e) {
			if (e.Key == Key.Enter) {
				Submitted?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
