/*
 * Drives the calendar by keeping the shown month, the selected date, the month and year lists, and
 * the grid of day cells. UpdateViewDate is the one path that moves the view: it syncs both
 * dropdowns and rebuilds Days. Navigation commands, dropdown changes and picking a day in a
 * neighbouring month all lead into it. A selection inside the shown month only re-marks the
 * existing cells.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EvriLix.UI.UserControls.Calendar.ViewModels;

public partial class CalendarViewModel : EvriLix.UI.Core.BaseViewModel
{
    private DateTime _currentViewDate = DateTime.Today;

    [ObservableProperty]
    private DateTime _selectedDate;

    [ObservableProperty]
    private CalendarDropdownItemViewModel _selectedMonth;

    [ObservableProperty]
    private CalendarDropdownItemViewModel _selectedYear;

    public ObservableCollection<CalendarDayViewModel> Days { get; } = [];

    public List<CalendarDropdownItemViewModel> Months { get; }
    public List<CalendarDropdownItemViewModel> Years { get; private set; }

    public ICommand PrevMonthCommand { get; }
    public ICommand NextMonthCommand { get; }
    public ICommand SelectDayCommand { get; }

    public CalendarViewModel()
    {
        // MonthNames carries a 13th, empty entry for 12-month calendars. Filtering it out before
        // Select makes the index run 0–11, giving values 1–12.
        this.Months = System.Globalization.DateTimeFormatInfo.CurrentInfo.MonthNames.Where<string>((Func<string, bool>) (m => !string.IsNullOrEmpty(m))).Select<string, CalendarDropdownItemViewModel>((Func<string, int, CalendarDropdownItemViewModel>) ((name, index) => new CalendarDropdownItemViewModel(name, index + 1))).ToList<CalendarDropdownItemViewModel>();
        var year = DateTime.Today.Year;
        // Starts with the current year and the next four, e.g. year Y gives Y to Y+4; any other
        // year is added when UpdateViewDate needs it.
        this.Years = Enumerable.Range(year, 5).Select(y => new CalendarDropdownItemViewModel(y.ToString(), y)).ToList();
        this.OnPropertyChanged("Months");
        this.OnPropertyChanged("Years");
        this.PrevMonthCommand = new RelayCommand((Action) (() => this.UpdateViewDate(this._currentViewDate.AddMonths(-1))));
        this.NextMonthCommand = new RelayCommand((Action) (() => this.UpdateViewDate(this._currentViewDate.AddMonths(1))));
        this.SelectDayCommand = new RelayCommand<CalendarDayViewModel>(this.SelectDay);
        this.UpdateViewDate(this._currentViewDate);
    }

    private void UpdateViewDate(DateTime newDate)
    {
        this._currentViewDate = newDate;
        var targetMonth = this.Months.FirstOrDefault<CalendarDropdownItemViewModel>((Func<CalendarDropdownItemViewModel, bool>) (m => m.Value == this._currentViewDate.Month));
        // Assigning a different item raises OnSelectedMonthChanged, which re-enters this method.
        // The nested call reads the already updated _currentViewDate, settles on the same items,
        // and this call then goes on.
        this.SelectedMonth = targetMonth;
        var targetYear = this.Years.FirstOrDefault<CalendarDropdownItemViewModel>((Func<CalendarDropdownItemViewModel, bool>) (y => y.Value == this._currentViewDate.Year));
        // A year outside the list, e.g. reached by navigating back before the first year, is added
        // and the list re-sorted. A new list is then assigned with a change notification so bound
        // dropdowns refresh.
        if (targetYear == null)
        {
            targetYear = new CalendarDropdownItemViewModel(this._currentViewDate.Year.ToString(), this._currentViewDate.Year);
            this.Years = new List<CalendarDropdownItemViewModel>(this.Years) { targetYear };
            this.Years.Sort((Comparison<CalendarDropdownItemViewModel>) ((a, b) => a.Value.CompareTo(b.Value)));
            this.OnPropertyChanged("Years");
        }
        this.SelectedYear = targetYear;
        this.GenerateDays();
    }

    private void GenerateDays()
    {
        this.Days.Clear();
        var firstDayOfMonth = new DateTime(this._currentViewDate.Year, this._currentViewDate.Month, 1);
        var daysInMonth = DateTime.DaysInMonth(this._currentViewDate.Year, this._currentViewDate.Month);
        // Turns DayOfWeek (Sunday is 0) into a Monday-first offset: Monday gives 0 and Sunday
        // gives 6, so the grid starts on the Monday on or before day 1.
        var dayOffset = ((int) firstDayOfMonth.DayOfWeek + 6) % 7;
        var startDate = firstDayOfMonth.AddDays((double) -dayOffset);
        // The grid has five rows unless the month runs past 35 cells. A 31-day month starting on
        // Sunday has offset 6 and needs 37 cells, so it gets six rows (42 cells).
        var totalCells = (dayOffset + daysInMonth > 35 ? 6 : 5) * 7;
        for (var index = 0; index < totalCells; ++index)
        {
            var cellDate = startDate.AddDays((double) index);
            var isCurrentMonth = cellDate.Month == this._currentViewDate.Month;
            var day = new CalendarDayViewModel(cellDate, isCurrentMonth, this.SelectDayCommand)
            {
                IsSelected = cellDate.Date == this.SelectedDate.Date
            };
            this.Days.Add(day);
        }
    }

    private void SelectDay(CalendarDayViewModel day)
    {
        if (day == null)
            return;
        this.SelectedDate = day.Date;
        // Picking a day from a neighbouring month switches the view to that month, and the rebuilt
        // grid marks the day as selected.
        if (day.IsCurrentMonth)
            return;
        this.UpdateViewDate(new DateTime(day.Date.Year, day.Date.Month, 1));
    }

    private void UpdateSelectedVisuals()
    {
        foreach (var day in this.Days)
        {
            day.IsSelected = day.Date == this.SelectedDate.Date;
        }
    }

    /// <summary>
    /// The toolkit calls this only when the value changes. It re-marks the existing cells instead
    /// of rebuilding them.
    /// </summary>
    partial void OnSelectedDateChanged(DateTime value) => this.UpdateSelectedVisuals();

    partial void OnSelectedMonthChanged(CalendarDropdownItemViewModel value)
    {
        if (value == null)
            return;
        // Day 1 keeps the new date valid whatever day _currentViewDate carries.
        this.UpdateViewDate(new DateTime(this._currentViewDate.Year, value.Value, 1));
    }

    partial void OnSelectedYearChanged(CalendarDropdownItemViewModel value)
    {
        if (value == null)
            return;
        this.UpdateViewDate(new DateTime(value.Value, this._currentViewDate.Month, 1));
    }
}
