using System.Windows;
using System.Windows.Controls;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Views
{
    public partial class CommandBarView : UserControl
    {
        public CommandBarView()
        {
            InitializeComponent();
            Loaded += HookEvents;
        }

        /// <summary>
        /// Subscribes once to the view model request, then unhooks so reloads add no duplicates.
        /// </summary>
        private void HookEvents(object sender, RoutedEventArgs e)
        {
            ((CommandBarViewModel)DataContext).FocusSearchField += (s, ev) =>
            {
                FocusSearchField();
            };

            Loaded -= HookEvents;
        }

        /// <summary>
        /// The Focus result is discarded; a failed focus is ignored.
        /// </summary>
        public void FocusSearchField()
        {
            _ = SearchCriteriaTextBox.Focus();
        }

        /// <summary>
        /// A picked path item opens its folder; the pick is cleared so the same item can be picked again.
        /// </summary>
        private void PathItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PathItems.SelectedItem is { } item)
            {
                PathItems.SelectedItem = null;
                ((CommandBarViewModel)DataContext).OpenBreadCrumbPath(item);
            }
        }
    }
}
