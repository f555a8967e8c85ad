using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Pelrovan.Common;

namespace System
{
	/// <summary>
	/// Provides static methods for time-related computational logic
	/// </summary>
	public static class DateTimeExtensions
	{
        /// <summary>
        /// Return string of type 'Friday, 12 July 1974 13:36'
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ToDateTimeLongString(this DateTime date)
        {
            return string.Format("{0}, {1}", date.ToLongDateString(), date.ToLongTimeString());
        }

        /// <summary>
        /// Return string of type '12-07-1974 13:36'
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string ToShortDateTimeString(this DateTime date)
        {
            return string.Format("{0}, {1}", date.ToShortDateString(), date.ToShortTimeString());
        }

        /// <summary>
        /// Returns the name of the month for this date in current culture
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static string MonthName(this DateTime date)
        {
            return DateTimeFormatInfo.CurrentInfo.GetMonthName(date.Month);
        }

        /// <summary>
        /// Returns the name of the day for this date in current culture
        /// </summary>
        /// <returns></returns>
        public static string DayName(this DateTime date)
        {
            return DateTimeFormatInfo.CurrentInfo.GetDayName(date.DayOfWeek);
        }
        
        /// <summary>
        /// Returns a DateTime containing the first day of the year
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime StartOfYear(this DateTime date)
        {
            return DateTimeHelper.GetStartOfYear(date.Year);
        }

        /// <summary>
        /// Returns a DateTime containing the last day of the year
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime EndOfYear(this DateTime date)
        {
            return DateTimeHelper.GetEndOfYear(date.Year);
        }

         /// <summary>
		/// Returns the number of years between the two dates
		/// </summary>
		/// <param name="date">The date to be on the right above</param>
		/// <returns></returns>
		public static int GetYearsBetweenDate(this DateTime thisdate, DateTime date)
		{
            return DateTimeHelper.GetYearsBetweenDates(thisdate, date);
        }
        
        /// <summary>
        /// Returns the total number of years between this Date to the one specified
        /// </summary>
        /// <param name="thisdate">Object calling the function</param>
        /// <param name="date">Other party</param>
        /// <returns></returns>
        public static double GetTotalYearsBetweenDates(this DateTime thisdate, DateTime date)
        {
            return DateTimeHelper.GetTotalYearsBetweenDates(thisdate, date);
        }

        /// <summary>
        /// Returns a DateTime containing the first day of the month
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime StartOfMonth(this DateTime date)
		{
            return DateTimeHelper.GetStartOfMonth(date.Month, date.Year);
        }

        /// <summary>
        /// Returns a DateTime containing the last day of the month
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime EndOfMonth(this DateTime date)
		{
            return DateTimeHelper.GetEndOfMonth(date.Month, date.Year);
        }

        /// <summary>
        /// Returns the number of months in rounded count (in other words, including partly months)
        /// Works both backwards and forwards
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static int GetMonthsBetweenDates(this DateTime thisdate, DateTime date)
        {
            if (thisdate > date)
                return DateTimeHelper.GetMonthsBetweenDates(date, thisdate);

            return DateTimeHelper.GetMonthsBetweenDates(thisdate, date);
        }

		/// <summary>
		/// Returns a DateTime containing the first day of the week. 
		/// The first day of the week is dependent on current locale.
		/// </summary>
		/// <returns></returns>
		public static DateTime StartOfWeek(this DateTime date)
		{
            return DateTimeHelper.GetStartOfWeek(date);
        }

		/// <summary>
		/// Returns a <see cref="DateTime"/> containing the last day of the week. 
		/// The last day of the week is dependent on current locale.
		/// </summary>
		/// <param name="date">The date.</param>
		/// <returns></returns>
		public static DateTime EndOfWeek(this DateTime date)
		{
            return DateTimeHelper.GetEndOfWeek(date);
        }

        /// <summary>
        /// Gets the week of year for specified date by using current culture info
        /// </summary>
        public static int GetWeek(this DateTime date)
        {
            return DateTimeHelper.GetWeekOfYear(date);
        }

        /// <summary>
        /// Gets the week of year for specified date by using specified first day of week
        /// </summary>
        public static int GetWeek(this DateTime date, DayOfWeek firstDayOfWeek)
        {
            return DateTimeHelper.GetWeekOfYear(date, firstDayOfWeek);
        }

        /// <summary>
        /// Gets the week of year for specified date by using specified first day of week
        /// and calendar week rule
        /// </summary>
        public static int GetWeek(this DateTime date, DayOfWeek firstDayOfWeek, CalendarWeekRule calendarWeekRule)
        {
            return DateTimeHelper.GetWeekOfYear(date, calendarWeekRule, firstDayOfWeek);
        }

        /// <summary>
        /// Returns a DateTime containing the start of the day.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime StartOfDay(this DateTime date)
        {
            return DateTimeHelper.GetStartOfDay(date);
        }

        /// <summary>
        /// Returns a DateTime containing the end of the day.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        public static DateTime EndOfDay(this DateTime date)
        {
            return DateTimeHelper.GetEndOfDay(date);
        }

        /// <summary>
        /// Returns the number of days between the two dates
        /// </summary>
        /// <param name="date">The date to be on the right above</param>
        /// <returns></returns>
        public static int GetDaysBetweenDates(this DateTime thisDate, DateTime date)
        {
            return DateTimeHelper.GetDaysBetweenDates(thisDate, date);
        }

        /// <summary>
        /// Returns the number of interest days between the two dates
        /// Interest days are counted inclusively from first date to second date
        /// So the days between '{03-02-2009}' and '{06-02-2009}' are equal to 3 days
        /// The interest days are for this reason 4 days.
        /// </summary>
        /// <param name="thisDate"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static int GetInterestDaysBetweenDates(this DateTime thisDate, DateTime date)
        {
            return thisDate.GetDaysBetweenDates(date) + 1;
        }

        public static int GetNumberOfDaysInYear(this DateTime thisDate)
        {
            return new DateTime(thisDate.Year, 1, 1).GetDaysBetweenDates(new DateTime(thisDate.Year, 12, 31)) + 1;
        }

        /// <summary>
        /// Returns true if the dates day of week is sunday or saturday
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool IsWeekend(this DateTime date)
        {
            return DateTimeHelper.IsWeekend(date);
        }

        public static bool IsCurrentMonthAndYear(this DateTime date)
        {
            return DateTimeHelper.IsCurrentMonthAndYear(date);
        }
        
        public static bool IsMonthAndYearEqual(this DateTime thisDate, DateTime date)
        {
            return DateTimeHelper.IsMonthAndYearEqual(thisDate, date);
        }

        /// <summary>
        /// Returns a list of days between this date to the end of year, both inclusive
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static List<DateTime> GetRemainingDatesOfYear(this DateTime date)
        {
            return DateTimeHelper.GetDatesBetweenDates(date, EndOfYear(date));
        }

        /// <summary>
        /// Returns list of days between this date to the end of year, both inclusive,
        /// falling on the given day of week
        /// </summary>
        /// <param name="date"></param>
        /// <param name="dayOfWeek"></param>
        /// <returns></returns>
        public static List<DateTime> GetRemainingDatesOfYear(this DateTime date, DayOfWeek dayOfWeek)
        {
            return DateTimeHelper.GetDatesBetweenDates(date, EndOfYear(date), dayOfWeek);
        }

        /// <summary>
        /// Returns a list of days between this date to the first date specified by the input parameter,
        /// both inclusive
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static List<DateTime> GetDatesBetween(this DateTime thisDate, DateTime date)
        {
            return DateTimeHelper.GetDatesBetweenDates(thisDate, date);
        }

        /// <summary>
        /// Returns true if the datetime can be used against a SQL database.
        /// SQL dates are only reliable from year 1753 and later
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static bool IsValidSqlDateTime(this DateTime dateTime)
        {
            return dateTime.Year >= 1753;
        }

        public static bool IsValidSqlDateTimeOrNull(this DateTime? dateTime)
        {
            if (!dateTime.HasValue)
               return true;

            return dateTime.Value.Year >= 1753;
        }

        public static DateTime? ToValidSqlDateTimeOrNull(this DateTime? thisDate)
        {
            if (!thisDate.HasValue)
                return thisDate;
            else
                return ToValidSqlDateTime(thisDate.Value);
        }

        public static DateTime? ToValidSqlDateTimeOrNull(this DateTime dateTime)
        {
            if (!IsValidSqlDateTime(dateTime))
                return null;

            return dateTime;
        }

        public static DateTime ToValidSqlDateTime(this DateTime dateTime)
        {
            if (dateTime.Year < 1753)
                return new DateTime(1753,1,1);

            return dateTime;
        }
    }
}
