/*
 * Maps the app's sort direction onto ListSortDirection, sending every value other than Descending
 * to Ascending.
 */
using System.ComponentModel;
using EvriLix.Data.Enums;

namespace EvriLix.Core.Extensions
{
    public static class SortingExtensions
    {
        public static ListSortDirection ToDataGridSortEnum(this SortDirection value)
        {
            return value == SortDirection.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending;
        }
    }
}
