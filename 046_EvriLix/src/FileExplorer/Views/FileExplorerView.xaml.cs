/*
 * Keeps the file explorer grid in step with the view model's Columns. It maintains the custom sort
 * on the SortedItems collection view, the grid header sort arrows, the column-menu check marks and
 * the column widths. On load it hooks view model events once and reapplies the current sort every
 * time. ReorderList resets sorting on every other column inside TaskRunner.Run, then UpdateSorting
 * marshals to the dispatcher when needed to apply the sort. Record drags are limited to a move
 * effect with append drop position.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.FileExplorer.Comparators;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Views
{
    /// <summary>
    ///     Interaction logic for FileExplorerView.xaml.
    /// </summary>
    public partial class FileExplorerView : UserControl
    {
        public FileExplorerView()
        {
            InitializeComponent();
            // HookEvents removes itself on first run, so view model events are subscribed only
            // once, while FileExplorerReloaded stays attached and runs on every load.
            Loaded += HookEvents;
            Loaded += FileExplorerReloaded;
        }

        private void View_StartRecordDrag(object sender, StartRecordDragEventArgs e)
        {
            e.AllowedEffects = DragDropEffects.Move;
            e.Handled = true;
        }

        private void View_DragRecordOver(object sender, DragRecordOverEventArgs e)
        {
            e.DropPosition = DropPosition.Append;
            e.Handled = true;
        }

        private void View_DropRecord(object sender, DropRecordEventArgs e)
        {
            e.Handled = true;
        }

        private void HookEvents(object sender, RoutedEventArgs args)
        {
            Loaded -= HookEvents;
            // Requires DataContext to already be a FileExplorerViewModel when Loaded fires.
            var viewModel = (FileExplorerViewModel) DataContext;
            viewModel.UpdateOrdering += ReorderList;
            viewModel.DataTableUpdated += (_, _) => OnDataTableUpdated();
        }

        private void FileExplorerReloaded(object sender, RoutedEventArgs args)
        {
            var viewModel = (FileExplorerViewModel) DataContext;

            // Without columns there is nothing to sort, so the reload stops here.
            if (viewModel.Columns is null)
                return;

            viewModel.ReorderDataTable();

            // Takes the first column that has a direction. If none has one, null is passed on, and
            // ReorderList resets every column to None and applies no sort.
            var sortedColumn = GetColumns().FirstOrDefault(c => c.Sorting != SortDirection.None);

            ReorderList(sortedColumn);
        }

        private void ReorderList(Column column)
        {
            var listOfColumns = GetColumns();

            // Works on the snapshot taken by GetColumns before the task runs.
            TaskRunner.Run(() =>
            {
                listOfColumns
                    .Where(c => c.ColumnName != column?.ColumnName)
                    .ForEach(c => c.Sorting = SortDirection.None);

                // ColumnName is compared as text through ToString. A null column matches nothing,
                // so the method ends after the reset.
                var columnToSort = listOfColumns.FirstOrDefault(c => c.ColumnName.ToString().Equals(column?.ColumnName));
                if (columnToSort is null)
                    return;

                columnToSort.Sorting = column.Sorting;

                UpdateSorting(column, columnToSort);
            });
        }

        private void UpdateSorting(Column column, Column columnToSort)
        {
            try
            {
                // May be reached off the UI thread from ReorderList's task, so it re-invokes
                // itself synchronously on the dispatcher before touching the collection view or
                // grid.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() => UpdateSorting(column, columnToSort));
                    return;
                }

                // Assigning a new ColumnSort to CustomSort makes the list view re-sort the items
                // bound through the SortedItems resource.
                var collection = (CollectionViewSource) Resources["SortedItems"];
                ((ListCollectionView) collection.View).CustomSort = new ColumnSort(column);

                UpdateDataGridSorting(columnToSort);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void UpdateDataGridSorting(Column sortedColumn)
        {
            try
            {
                // All header arrows are cleared first so that at most one column shows a
                // direction. The matching column is found by comparing header text with
                // ColumnName.
                dataGrid.Columns.ForEach(c => c.SortDirection = null);

                var columnToUpdate = dataGrid.Columns.FirstOrDefault(c =>
                    c.Header.ToString().Equals(sortedColumn.ColumnName));

                if (columnToUpdate != null)
                    columnToUpdate.SortDirection = sortedColumn.Sorting.ToDataGridSortEnum();
            }
            catch (Exception)
            {
            }
        }

        private void OnDataTableUpdated()
        {
            var columns = GetColumns();

            // A menu entry is checked when any current column shares its ColumnSource.
            foreach (var column in ((FileExplorerViewModel) DataContext).ColumnMenuItems)
                column.IsChecked = columns.Any(c => c.ColumnSource == column.ColumnSource);

            foreach (var column in columns)
            {
                var columnToResize =
                    dataGrid.Columns.FirstOrDefault(c => c.Header.ToString().Equals(column.ColumnName));

                // Uses break, not continue, so the first column without a matching grid header
                // stops resizing for all later ones. For example, with columns A, B and C where B
                // has no header, only A is resized.
                if (columnToResize is null)
                    break;

                columnToResize.Width = column.Width;
                columnToResize.MinWidth = column.MinWidth;
            }
        }

        private void SyncScrollWithHeader(object sender, ScrollChangedEventArgs e)
        {
            // Keeps the separate header scroll viewer horizontally aligned with the grid content.
            headerScroll.ScrollToHorizontalOffset(e.HorizontalOffset);
        }

        private System.Collections.ObjectModel.ObservableCollection<Column> GetColumns()
        {
            // Returns a new collection that is empty when DataContext or its Columns is null, so
            // callers can enumerate without null checks.
            var result = new System.Collections.ObjectModel.ObservableCollection<Column>();

            var columns = ((FileExplorerViewModel) DataContext)?.Columns;
            if (columns is not null)
                result.AddRange(columns);

            return result;
        }
    }
}
