/*
 * Code-behind for the update toast; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace EvriLix.UpdateReleaseNotes.Views
{
    public partial class AppUpdatedToastView
    {
        public AppUpdatedToastView()
        {
            InitializeComponent();
        }
    }
}
