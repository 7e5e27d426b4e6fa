/*
 * Moves keyboard focus to the container grid once the control loads, and again whenever the view
 * model raises FocusingExplorer.
 */
using System.Windows.Controls;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Views
{
    public partial class EmptyFileExplorerView : UserControl
    {
        public EmptyFileExplorerView()
        {
            InitializeComponent();

            // Deferred to Loaded because DataContext must already be a BaseFileExplorerViewModel
            // for the cast.
            Loaded += HookEvents;
        }

        private void HookEvents(object sender, System.Windows.RoutedEventArgs ags)
        {
            ((BaseFileExplorerViewModel) DataContext).FocusingExplorer += (s, e) => FocusMainGrid();

            FocusMainGrid();
        }

        private void FocusMainGrid()
        {
            // The event may fire off the UI thread, so the call re-runs synchronously on the
            // dispatcher thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(FocusMainGrid);
                return;
            }

            containerGrid.Focus();
        }
    }
}
