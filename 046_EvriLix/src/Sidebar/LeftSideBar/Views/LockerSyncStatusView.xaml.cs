/*
 * Code-behind for the sync status view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace EvriLix.Sidebar.LeftSideBar.Views
{
    public partial class LockerSyncStatusView : UserControl
    {
        public LockerSyncStatusView()
        {
            this.InitializeComponent();
        }
    }
}
