/*
 * WPF user control whose constructor builds its layout from the XAML markup via
 * InitializeComponent.
 */
namespace EvriLix.Organization.Views {

    public partial class ContinueAccountCreationOnWebView : System.Windows.Controls.UserControl {

        public ContinueAccountCreationOnWebView() {
            InitializeComponent();
        }
    }
}
