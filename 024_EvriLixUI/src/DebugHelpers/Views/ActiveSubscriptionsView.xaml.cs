using System.Windows;

namespace EvriLix.UI.DebugHelpers.Views
{
    /// <summary>
    /// Interaction logic for ActiveSubscriptionsView.xaml
    /// </summary>
    public partial class ActiveSubscriptionsView : Window
    {
        public ActiveSubscriptionsView()
        {
            InitializeComponent();
        }
    }
}
