/*
 * View for an empty folder. Once loaded it focuses its container grid, and it focuses the grid
 * again whenever the view model raises FocusingExplorer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Views
{
    public partial class EmptyFolderExplorerView : UserControl
    {
        public EmptyFolderExplorerView()
        {
            InitializeComponent();
            Loaded += HookEvents;
        }

        private void HookEvents(object sender, RoutedEventArgs ags)
        {
            ((BaseFileExplorerViewModel)DataContext).FocusingExplorer += (s, e) =>
            {
                FocusMainGrid();
            };
            FocusMainGrid();
        }

        private void FocusMainGrid()
        {
            // Off the UI thread, the method re-runs itself synchronously through the dispatcher,
            // since the grid may only be touched there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(FocusMainGrid));
                return;
            }

            containerGrid.Focus();
        }
    }
}
