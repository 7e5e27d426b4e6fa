/*
 * Code-behind for the sidebar container view; the constructor only loads its markup.
 */
using System.Windows.Controls;

namespace EvriLix.Sidebar.SideBarContainer.Views
{
    public partial class SideBarContainerView : UserControl
    {
        public SideBarContainerView()
        {
            InitializeComponent();
        }
    }
}
