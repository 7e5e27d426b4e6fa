/*
 * Code-behind for the sidebar row view; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace EvriLix.Sidebar.LeftSideBar.Views
{
    public partial class SideBarItemView : UserControl
    {
        public SideBarItemView()
        {
            this.InitializeComponent();
        }
    }
}
