/*
 * Supplies the new master password and its confirmation, read from two password boxes, to the base
 * control.
 */
using System.Security;

namespace UIComponents.Screens {
	public partial class CreateMasterPasswordView : PasswordBaseUserControl {
		public override SecureString Password => PwMaster.SecurePassword;
		public override SecureString ConfirmedPassword => PwConfirmationBox.SecurePassword;

		public CreateMasterPasswordView() {
			InitializeComponent();
		}

		public override void Reset() {
			PwMaster.Clear();
			PwConfirmationBox.Clear();

			// Clears any earlier message, so a reset view shows no error.
			Error = null;
		}
	}
}
