using System.Windows.Controls;

namespace EvriLix.OnboardingUI.Views.Loading
{
    public partial class LoadingView : UserControl
    {
        public LoadingView()
        {
            InitializeComponent();
        }
    }
}
