/*
 * Orders explorer rows for one column. Container items go ahead of other items, then the column's
 * named property is read by reflection and compared, with the name as tie-breaker. A descending
 * column negates the whole result, including the container order.
 */
using System;
using EvriLix.Core.Comparators;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Comparators
{
    public class ColumnSort : AlphaNumericComparer
    {
        private readonly string _propertyToSort;
        private readonly SortDirection _direction;

        public ColumnSort(Column column)
        {
            _propertyToSort = column.SortSource;
            _direction = column.Sorting;
        }

        public override int Compare(object x, object y)
        {
            return CompareItems((FileExplorerItem)x, (FileExplorerItem)y);
        }

        public int CompareItems(FileExplorerItem firstItem, FileExplorerItem secondItem)
        {
            var direction = DoCompare(firstItem, secondItem);

            return _direction != SortDirection.Descending ? direction : -direction;
        }

        private int DoCompare(FileExplorerItem firstItem, FileExplorerItem secondItem)
        {
            if (!firstItem.Item.IsContainer && secondItem.Item.IsContainer)
            {
                return 1;
            }

            if (firstItem.Item.IsContainer && !secondItem.Item.IsContainer)
            {
                return -1;
            }

            // A property that is missing or null reads as DateTime.MinValue, so such a row sorts
            // as the earliest date.
            var value1 = firstItem.GetType().GetProperty(_propertyToSort)?.GetValue(firstItem) ?? DateTime.MinValue;
            var value2 = secondItem.GetType().GetProperty(_propertyToSort)?.GetValue(secondItem) ?? DateTime.MinValue;

            // Only the first value's type picks the path: DateTime comparison, or alphanumeric
            // comparison.
            var dateComparison = value1 is DateTime time ? DateTime.Compare(time, (DateTime)value2) : base.Compare(value1, value2);

            return dateComparison != 0 ? dateComparison : base.Compare(firstItem.Name, secondItem.Name);
        }
    }
}
