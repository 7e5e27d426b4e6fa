/*
 * Code-behind for the login view: it loads its markup and attaches a Loaded handler that removes
 * itself the first time it runs.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Onboarding.Login.Views
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
            Loaded += HookEvents;
        }

        private void HookEvents(object sender, RoutedEventArgs args)
        {
            Loaded -= HookEvents;
        }
    }
}
