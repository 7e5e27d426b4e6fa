using Caliburn.Micro;
using EvriLix.Data.Models;

namespace EvriLix.FileExplorer.ViewModels
{
    /// <summary>
    /// One entry of the columns menu: a default column, checked while the grid shows it.
    /// </summary>
    public class ColumnMenuItemViewModel : PropertyChangedBase
    {
        private bool _isChecked;

        public ColumnMenuItemViewModel(Column column)
        {
            ColumnName = column.ColumnName;
            ColumnSource = column.ColumnSource;
        }

        public string ColumnName { get; }

        public string ColumnSource { get; }

        public bool IsChecked
        {
            get => _isChecked;
            set => Set(ref _isChecked, value);
        }
    }
}
