using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvriLix.UI.Core;

namespace EvriLix.UI
{
    public partial class CalendarViewModel : BaseViewModel
    {
        // Logic state
        private DateTime _currentViewDate;

        [ObservableProperty]
        private DateTime _selectedDate;

        // Dropdown lists
        public List<CalendarDropdownItemViewModel> Months { get; }
        public List<CalendarDropdownItemViewModel> Years { get; private set; }

        // Dropdown selections
        [ObservableProperty]
        private CalendarDropdownItemViewModel _selectedMonth;

        [ObservableProperty]
        private CalendarDropdownItemViewModel _selectedYear;

        public ObservableCollection<CalendarDayViewModel> Days { get; } = new ObservableCollection<CalendarDayViewModel>();

        public System.Windows.Input.ICommand PrevMonthCommand { get; }
        public System.Windows.Input.ICommand NextMonthCommand { get; }
        public System.Windows.Input.ICommand SelectDayCommand { get; }

        /// <summary>
        /// The view starts on today's month; SelectedDate keeps its default value until a day is
        /// picked, so no cell is marked selected at first.
        /// </summary>
        public CalendarViewModel()
        {
            _currentViewDate = DateTime.Today;

            // Initialize static lists
            Months = DateTimeFormatInfo.CurrentInfo.MonthNames
                .Where(m => !string.IsNullOrEmpty(m))
                .Select((name, index) => new CalendarDropdownItemViewModel(name, index + 1))
                .ToList();

            int currentYear = DateTime.Today.Year;
            // Only the current year and the four after it are offered at first; UpdateViewDate
            // adds any other year the view reaches.
            Years = Enumerable.Range(currentYear, 5)
                .Select(y => new CalendarDropdownItemViewModel(y.ToString(), y))
                .ToList();

            // These notifications go out before the view can have subscribed, so they change
            // nothing for the first binding.
            OnPropertyChanged(nameof(Months));
            OnPropertyChanged(nameof(Years));

            // Commands
            PrevMonthCommand = new RelayCommand(() => UpdateViewDate(_currentViewDate.AddMonths(-1)));
            NextMonthCommand = new RelayCommand(() => UpdateViewDate(_currentViewDate.AddMonths(1)));
            SelectDayCommand = new RelayCommand<CalendarDayViewModel>(SelectDay);

            // Generate initial grid
            UpdateViewDate(_currentViewDate);
        }

        /// <summary>
        /// Updates the current view date and synchronizes the Month/Year dropdown visually.
        /// </summary>
        private void UpdateViewDate(DateTime newDate)
        {
            _currentViewDate = newDate;

            // Sync Month
            var targetMonth = Months.FirstOrDefault(m => m.Value == _currentViewDate.Month);
            // Setting SelectedMonth runs OnSelectedMonthChanged, which calls UpdateViewDate again
            // with the same month; the second pass finds the value already equal and stops, so the
            // grid is built twice at most.
            SelectedMonth = targetMonth;

            // Sync Year (Add if missing for history)
            var targetYear = Years.FirstOrDefault(y => y.Value == _currentViewDate.Year);
            // Paging back before the first listed year, for example from January to December of
            // last year, reaches a year not in the list, so it is added.
            if (targetYear == null)
            {
                targetYear = new CalendarDropdownItemViewModel(_currentViewDate.Year.ToString(), _currentViewDate.Year);
                Years.Add(targetYear);
                // Sorting keeps the years in ascending order whichever end a new year was added
                // at.
                Years.Sort((a, b) => a.Value.CompareTo(b.Value));
                // Years is a plain List, so a new instance is published and the binding only sees
                // the added entry after this notification.
                Years = new List<CalendarDropdownItemViewModel>(Years);
                OnPropertyChanged(nameof(Years));
            }
            // This must come after the year is in the list, or the dropdown could not show it as
            // selected.
            SelectedYear = targetYear;

            GenerateDays();
        }

        /// <summary>
        /// Generates the grid of days (5 or 6 weeks) for the current view month.
        /// </summary>
        private void GenerateDays()
        {
            Days.Clear();

            DateTime firstDayOfMonth = new DateTime(_currentViewDate.Year, _currentViewDate.Month, 1);
            int daysInMonth = DateTime.DaysInMonth(_currentViewDate.Year, _currentViewDate.Month);

            // Monday Start
            // DayOfWeek: Mon=1, Tue=2 ... Sun=0.
            // We want Mon=0, Tue=1 ... Sun=6.
            // Formula: (Day + 6) % 7
            // Mon (1) -> 7 % 7 = 0. Correct.
            // Sun (0) -> 6 % 7 = 6. Correct.
            int dayOffset = ((int)firstDayOfMonth.DayOfWeek + 6) % 7;

            // Calculate start date from the previous month
            DateTime startDate = firstDayOfMonth.AddDays(-dayOffset);

            // Use 35 items if the month fits in 5 rows, otherwise 42 for 6 rows
            int requiredCells = dayOffset + daysInMonth;
            // For example, a 31-day month that starts on a Saturday has an offset of 5 and needs
            // 36 cells, so it gets six rows; a 28-day February that starts on a Monday needs
            // exactly 28 cells and still gets 35, adding a trailing week from March.
            int totalCells = requiredCells > 35 ? 42 : 35;

            for (int i = 0; i < totalCells; i++)
            {
                DateTime cellDate = startDate.AddDays(i);
                // Only the month is compared, which is enough because the grid never spans more
                // than 42 days.
                bool isCurrentMonth = cellDate.Month == _currentViewDate.Month;

                var dayVm = new CalendarDayViewModel(cellDate, isCurrentMonth, SelectDayCommand)
                {
                    IsSelected = cellDate.Date == SelectedDate.Date
                };

                Days.Add(dayVm);
            }
        }

        private void SelectDay(CalendarDayViewModel day)
        {
            if (day == null) return;

            // Set the selected date
            SelectedDate = day.Date;

            // If a day of the previous/next month was clicked, switch the view to that month
            if (!day.IsCurrentMonth)
            {
                // Clicking a grayed day from another month moves the view to that month, and the
                // new grid keeps the selection because SelectedDate is already set.
                UpdateViewDate(new DateTime(day.Date.Year, day.Date.Month, 1));
            }
        }

        private void UpdateSelectedVisuals()
        {
            foreach (var day in Days)
            {
                // Only the date part is compared, so a time of day on either value does not affect
                // the match.
                day.IsSelected = day.Date.Date == SelectedDate.Date;
            }
        }

        // React to changes in SelectedDate
        partial void OnSelectedDateChanged(DateTime value)
        {
            UpdateSelectedVisuals();
        }

        // React to dropdown changes
        partial void OnSelectedMonthChanged(CalendarDropdownItemViewModel value)
        {
            if (value != null)
            {
                // The day is always 1, so moving from a 31st to a shorter month cannot produce an
                // invalid date.
                UpdateViewDate(new DateTime(_currentViewDate.Year, value.Value, 1));
            }
        }

        partial void OnSelectedYearChanged(CalendarDropdownItemViewModel value)
        {
            if (value != null)
            {
                // Day 1 also avoids 29 February turning into a date that does not exist in the
                // chosen year.
                UpdateViewDate(new DateTime(value.Value, _currentViewDate.Month, 1));
            }
        }
    }
}
