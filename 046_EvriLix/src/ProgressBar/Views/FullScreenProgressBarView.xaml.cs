/*
 * Code-behind for the full-screen progress view; it only loads its XAML markup at construction.
 */
using System.Windows.Controls;

namespace EvriLix.ProgressBar.Views
{
    /// <summary>
    /// Interaction logic for FullScreenProgressBarView.xaml
    /// </summary>
    public partial class FullScreenProgressBarView : UserControl
    {
        public FullScreenProgressBarView()
        {
            InitializeComponent();
        }
    }
}
