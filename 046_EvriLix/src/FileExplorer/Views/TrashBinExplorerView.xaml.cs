/*
 * Trash bin view that clears the grid selection on a click outside it. It also hands each new
 * selection to the view model as a TrashBinItem array.
 */
using System.Linq;
using System.Windows.Controls;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Views
{
    public partial class TrashBinExplorerView : UserControl
    {
        public TrashBinExplorerView()
        {
            InitializeComponent();
        }

        private void ClickOutsideTrashBinGrid(object sender, System.Windows.Input.MouseButtonEventArgs e) => AllItemsGrid.UnselectAll();

        private void AllItemsGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = DataContext as TrashBinExplorerViewModel;
            // A new array is built on every change, so the view model gets a snapshot rather than
            // the grid's live list.
            var listOfItems = AllItemsGrid.SelectedItems.Cast<TrashBinItem>().ToArray();
            viewModel.SelectedItems = listOfItems;
        }
    }
}
