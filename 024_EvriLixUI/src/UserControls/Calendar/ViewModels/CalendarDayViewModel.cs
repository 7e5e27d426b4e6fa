/*
 * One cell of the calendar grid: its date and day number, flags for today, selection and
 * membership in the shown month, and the shared command a click runs.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvriLix.UI.UserControls.Calendar.ViewModels;

public partial class CalendarDayViewModel(DateTime date, bool isCurrentMonth, ICommand selectCommand) : EvriLix.UI.Core.BaseViewModel
{
    [ObservableProperty]
    private bool _isSelected;

    [ObservableProperty]
    private bool _isToday = date.Date == DateTime.Today;

    [ObservableProperty]
    private bool _isCurrentMonth = isCurrentMonth;

    public DateTime Date { get; } = date;

    public string DayNumber => this.Date.Day.ToString();

    public ICommand SelectCommand { get; } = selectCommand;
}
