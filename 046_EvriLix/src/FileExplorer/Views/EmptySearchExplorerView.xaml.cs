/*
 * Code-behind for the empty search results view that only loads its markup.
 */
using System.Windows.Controls;

namespace EvriLix.FileExplorer.Views
{
    public partial class EmptySearchExplorerView : UserControl
    {
        public EmptySearchExplorerView()
        {
            InitializeComponent();
        }
    }
}
