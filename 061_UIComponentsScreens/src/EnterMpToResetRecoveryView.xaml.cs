/*
 * Supplies the master password from one password box, and empties that box after a wrong entry or
 * a reset.
 */
using System.Security;

namespace UIComponents.Screens {
	public partial class EnterMpToResetRecoveryView : PasswordBaseUserControl {
		public override SecureString Password => PwMaster.SecurePassword;

		public EnterMpToResetRecoveryView() {
			InitializeComponent();
		}

		public override void OnIncorrectPassword() {
			base.OnIncorrectPassword();

			// Runs after the base handling, so the rejected text is wiped and the user retypes
			// from an empty box.
			PwMaster.Clear();
		}

		public override void Reset() {
			PwMaster.Clear();

			Error = null;
		}
	}
}
