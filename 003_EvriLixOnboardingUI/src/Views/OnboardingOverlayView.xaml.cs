using System.Windows.Controls;

namespace EvriLix.OnboardingUI.Views
{
    public partial class OnboardingOverlayView : UserControl
    {
        public OnboardingOverlayView()
        {
            InitializeComponent();
        }
    }
}
