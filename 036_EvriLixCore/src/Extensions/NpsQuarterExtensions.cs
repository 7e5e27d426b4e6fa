/*
 * Computes quarter start dates from a date. Each method first drops the time and steps back Day -
 * 1 days to the first of the month. It then moves by whole months, using Month % 3, so the result
 * always lands on 1 March, 1 June, 1 September or 1 December.
 */
using System;

namespace EvriLix.Core.Extensions
{
    public static class NpsQuarterExtensions
    {
        public static DateTime GetUpcomingQuarter(this DateTime startDate)
        {
            var firstDateOfStartMonth = startDate.Date;
            firstDateOfStartMonth = firstDateOfStartMonth.Subtract(TimeSpan.FromDays(startDate.Day - 1));

            // Example: 15 May gives 3 - 5 % 3 = 1 month, so 1 June. Any March date gives 3 months,
            // so 1 June rather than 1 March. December moves into March of the next year.
            return firstDateOfStartMonth.AddMonths(3 - startDate.Month % 3);
        }

        public static DateTime GetQuarterAfterUpcoming(this DateTime startDate)
        {
            var firstDateOfStartMonth = startDate.Date;
            firstDateOfStartMonth = firstDateOfStartMonth.Subtract(TimeSpan.FromDays(startDate.Day - 1));

            // Example: 10 April gives 6 - 1 = 5 months, so 1 September, which is one quarter after
            // the upcoming 1 June.
            return firstDateOfStartMonth.AddMonths(6 - startDate.Month % 3);
        }

        public static DateTime GetCurrentQuarter(this DateTime startDate)
        {
            var firstDateOfStartMonth = startDate.Date;
            firstDateOfStartMonth = firstDateOfStartMonth.Subtract(TimeSpan.FromDays(startDate.Day - 1));

            // Unary minus binds before %, and C# keeps the dividend's sign. January gives -1 % 3 =
            // -1, so 1 December of the previous year. May gives -2, so 1 March.
            return firstDateOfStartMonth.AddMonths(-startDate.Month % 3);
        }
    }
}
