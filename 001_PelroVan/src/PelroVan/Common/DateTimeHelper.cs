/*
 * Date arithmetic behind System.DateTimeExtensions. Start and end of year, month and week are dates
 * (midnight of the first or last day); the end of a day is its last tick. Weeks follow the current
 * culture unless told otherwise. Dates between two dates are listed day by day, both ends included.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Pelrovan.Common
{
    public static class DateTimeHelper
    {
        public static DateTime GetStartOfYear(int year)
        {
            return new DateTime(year, 1, 1);
        }

        public static DateTime GetEndOfYear(int year)
        {
            return new DateTime(year, 12, 31);
        }

        public static DateTime GetStartOfMonth(int month, int year)
        {
            return new DateTime(year, month, 1);
        }

        public static DateTime GetEndOfMonth(int month, int year)
        {
            return new DateTime(year, month, DateTime.DaysInMonth(year, month));
        }

        public static DateTime GetStartOfWeek(DateTime date)
        {
            DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            return date.Date.AddDays(-((7 + date.DayOfWeek - firstDay) % 7));
        }

        public static DateTime GetEndOfWeek(DateTime date)
        {
            return GetStartOfWeek(date).AddDays(6);
        }

        public static DateTime GetStartOfDay(DateTime date)
        {
            return date.Date;
        }

        public static DateTime GetEndOfDay(DateTime date)
        {
            return date.Date.AddDays(1).AddTicks(-1);
        }

        public static int GetWeekOfYear(DateTime date)
        {
            return GetWeekOfYear(date, CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
        }

        public static int GetWeekOfYear(DateTime date, DayOfWeek firstDayOfWeek)
        {
            return GetWeekOfYear(date, CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule, firstDayOfWeek);
        }

        public static int GetWeekOfYear(DateTime date, CalendarWeekRule calendarWeekRule, DayOfWeek firstDayOfWeek)
        {
            return CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(date, calendarWeekRule, firstDayOfWeek);
        }

        /// <summary>
        /// Whole years from the first date to the second; negative when the second is earlier.
        /// </summary>
        public static int GetYearsBetweenDates(DateTime from, DateTime to)
        {
            int years = to.Year - from.Year;
            if (years > 0 && to < from.AddYears(years))
                years--;
            else if (years < 0 && to > from.AddYears(years))
                years++;
            return years;
        }

        /// <summary>
        /// Whole years plus the part of the year that follows them.
        /// </summary>
        public static double GetTotalYearsBetweenDates(DateTime from, DateTime to)
        {
            int years = GetYearsBetweenDates(from, to);
            DateTime anchor = from.AddYears(years);
            DateTime next = anchor.AddYears(to < from ? -1 : 1);
            return years + (to - anchor).TotalDays / Math.Abs((next - anchor).TotalDays);
        }

        /// <summary>
        /// Months from the earlier date to the later one, a part month counted as a whole one.
        /// </summary>
        public static int GetMonthsBetweenDates(DateTime from, DateTime to)
        {
            int months = (to.Year - from.Year) * 12 + to.Month - from.Month;
            if (from.AddMonths(months) < to)
                months++;
            return months;
        }

        public static int GetDaysBetweenDates(DateTime from, DateTime to)
        {
            return (to.Date - from.Date).Days;
        }

        public static bool IsWeekend(DateTime date)
        {
            return date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday;
        }

        public static bool IsCurrentMonthAndYear(DateTime date)
        {
            return IsMonthAndYearEqual(date, DateTime.Now);
        }

        public static bool IsMonthAndYearEqual(DateTime first, DateTime second)
        {
            return first.Month == second.Month && first.Year == second.Year;
        }

        public static List<DateTime> GetDatesBetweenDates(DateTime from, DateTime to)
        {
            List<DateTime> dates = new List<DateTime>();
            for (DateTime day = from.Date; day <= to.Date; day = day.AddDays(1))
                dates.Add(day);
            return dates;
        }

        public static List<DateTime> GetDatesBetweenDates(DateTime from, DateTime to, DayOfWeek dayOfWeek)
        {
            return GetDatesBetweenDates(from, to).FindAll(day => day.DayOfWeek == dayOfWeek);
        }
    }
}
