/*
 * Code-behind for the search info view; it only loads its markup.
 */
using System.Windows.Controls;

namespace EvriLix.Sidebar.SearchInfo.Views
{
    public partial class SearchInfoView : UserControl
    {
        public SearchInfoView()
        {
            InitializeComponent();
        }
    }
}
