using EvriLix.UIControls.Windows;

namespace EvriLix.Cloud.Views
{
    /// <summary>
    /// Interaction logic for SyncFailedView.xaml
    /// </summary>
    public partial class SyncFailedView
    {
        /// <summary>
        /// A dialog window with no extra code-behind logic.
        /// </summary>
        public SyncFailedView()
        {
            InitializeComponent();
        }
    }
}
