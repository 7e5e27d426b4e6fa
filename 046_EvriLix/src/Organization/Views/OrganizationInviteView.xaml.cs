/*
 * WPF user control whose constructor loads its XAML-defined content through InitializeComponent.
 */
namespace EvriLix.Organization.Views {

    public partial class OrganizationInviteView : System.Windows.Controls.UserControl {

        public OrganizationInviteView() {
            InitializeComponent();
        }
    }
}
