/*
 * Dialog window deriving from LockerDialogWindow; its constructor loads the dialog's content from
 * the XAML markup.
 */
namespace EvriLix.Organization.Views {

    public partial class OrganizationInviteDeclineDialogView : EvriLix.UIControls.Styles.Controls.LockerDialogWindow {

        public OrganizationInviteDeclineDialogView() {
            InitializeComponent();
        }
    }
}
