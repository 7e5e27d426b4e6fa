/*
 * Models one cell of the calendar grid: a fixed date, flags for selection, today and membership in
 * the shown month, plus a selection command shared by every cell. CalendarDropdownItemViewModel
 * pairs a display label with an integer for the month and year dropdowns.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class CalendarDayViewModel : BaseViewModel
{
    public DateTime Date { get; }

    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isToday;

    [ObservableProperty]
    private bool _isCurrentMonth;

    public string DayNumber => Date.Day.ToString();

    public System.Windows.Input.ICommand SelectCommand { get; }

    public CalendarDayViewModel(DateTime date, bool isCurrentMonth, System.Windows.Input.ICommand selectCommand)
    {
        Date = date;
        IsCurrentMonth = isCurrentMonth;
        SelectCommand = selectCommand;
        // IsToday is computed only here, so it reflects the day on which the grid was last
        // rebuilt.
        IsToday = Date.Date == DateTime.Today;
    }
}

public class CalendarDropdownItemViewModel(string displayName, int value)
{
    public string DisplayName { get; } = displayName;
    public string? Description { get; }
    public System.Windows.Media.ImageSource? CustomIconResourceKey { get; }
    public int Value { get; } = value;
}
