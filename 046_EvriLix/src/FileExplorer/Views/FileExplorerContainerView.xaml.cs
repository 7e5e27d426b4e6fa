/*
 * Code-behind for the explorer container view that only loads its markup.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace EvriLix.FileExplorer.Views
{
    public partial class FileExplorerContainerView : UserControl
    {
        public FileExplorerContainerView()
        {
            InitializeComponent();
        }
    }
}
