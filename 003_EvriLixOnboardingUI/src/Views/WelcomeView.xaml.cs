namespace EvriLix.OnboardingUI.Views
{
    public partial class WelcomeView
    {
        /// <summary>
        /// The welcome dialog's window, with no code-behind logic.
        /// </summary>
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
