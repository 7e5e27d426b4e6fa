using EvriLix.UIControls.Windows;

namespace EvriLix.Cloud.Views
{
    /// <summary>
    /// Interaction logic for DownloadFilesView.xaml
    /// </summary>
    public partial class DownloadFilesView
    {
        /// <summary>
        /// The checkbox name binds by convention to DownloadInstantlyNextTime on the view model.
        /// </summary>
        public DownloadFilesView()
        {
            InitializeComponent();
        }
    }
}
