using System.Windows.Controls;

namespace EvriLix.OnboardingUI.Views
{
    public partial class EndOnboardingView : UserControl
    {
        public EndOnboardingView()
        {
            InitializeComponent();
        }
    }
}
