using EvriLix.Data.Enums;

namespace EvriLix.Data.Models
{
    /// <summary>
    /// A column of the file explorer's list: its header, the item property it shows and the one it
    /// sorts by, its widths, whether the user may remove it, and its sort order.
    /// </summary>
    public class Column
    {
        public string ColumnName { get; set; }
        public string ColumnSource { get; set; }
        public string SortSource { get; set; }
        public double Width { get; set; }
        public double MinWidth { get; set; }
        public bool IsRemovable { get; set; } = true;
        public SortDirection Sorting { get; set; }
    }
}
