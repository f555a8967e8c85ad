/*
 * Checks the date extensions for month, year, day and week bounds, for counts of months, years and
 * days between two dates, and for the SQL date range. Inline dates are parsed with the invariant
 * culture so the strings read the same on any machine. The week tests run their asserts inside
 * InCulture, which sets the thread culture and restores it afterwards, so the expected week start
 * follows the named culture and not the machine's.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

namespace PelroVan.Common.Tests.Core
{
    public class DateTimeTests
    {
        // A caller's month report: the month's bounds and the months a contract runs.
        [Fact]
        public void MonthBoundsAndMonthsBetween()
        {
            // The month and year bounds come back at midnight, so the 10:30 time is dropped.
            // February ends on the 29th because 2024 is a leap year.
            var date = new DateTime(2024, 2, 14, 10, 30, 0);
            Assert.Equal(new DateTime(2024, 2, 1), date.StartOfMonth());
            Assert.Equal(new DateTime(2024, 2, 29), date.EndOfMonth());
            Assert.Equal(new DateTime(2024, 1, 1), date.StartOfYear());
            Assert.Equal(new DateTime(2024, 12, 31), date.EndOfYear());
            // From 14 February to 20 May is three whole months plus six days, and the part month
            // raises the count to 4.
            Assert.Equal(4, date.GetMonthsBetweenDates(new DateTime(2024, 5, 20)));
        }

        /// <summary>
        /// 15 Jan to 10 Mar falls five days short of two months and still gives 2, while one day
        /// past two months gives 3. Swapping the dates gives a positive count, not a negative one,
        /// and equal dates give 0.
        /// </summary>
        [Theory]
        [InlineData("2024-01-15", "2024-03-15", 2)]   // whole months
        [InlineData("2024-01-15", "2024-03-10", 2)]   // a part month counts as one
        [InlineData("2024-01-15", "2024-03-16", 3)]
        [InlineData("2024-03-10", "2024-01-15", 2)]   // backwards
        [InlineData("2024-01-31", "2024-02-29", 1)]   // end of a short month
        [InlineData("2024-05-05", "2024-05-05", 0)]
        public void MonthsBetweenCountsPartMonths(string from, string to, int months)
        {
            Assert.Equal(months, DateTime.Parse(from, CultureInfo.InvariantCulture)
                .GetMonthsBetweenDates(DateTime.Parse(to, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Only whole years count, and the sign follows the argument order: 15 Jun 2024 back to 16
        /// Jun 2000 is one day short of 24 years, so the result is -23. From 29 Feb 2000 to 28 Feb
        /// 2001 counts as a full year.
        /// </summary>
        [Theory]
        [InlineData("2000-06-15", "2024-06-14", 23)]  // birthday not reached yet
        [InlineData("2000-06-15", "2024-06-15", 24)]
        [InlineData("2000-02-29", "2001-02-28", 1)]   // leap day
        [InlineData("2024-06-15", "2000-06-16", -23)]
        public void YearsBetweenAreWholeYears(string from, string to, int years)
        {
            Assert.Equal(years, DateTime.Parse(from, CultureInfo.InvariantCulture)
                .GetYearsBetweenDate(DateTime.Parse(to, CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void TotalYearsAddThePartYear()
        {
            // The third argument is the number of decimal places compared. 1 Jan 2023 to 2 Jul
            // 2024 is one year plus 183 days, which rounds to 1.5, and the reversed half year
            // gives a negative fraction.
            Assert.Equal(10.0, new DateTime(2000, 1, 1).GetTotalYearsBetweenDates(new DateTime(2010, 1, 1)), 9);
            Assert.Equal(1.5, new DateTime(2023, 1, 1).GetTotalYearsBetweenDates(new DateTime(2024, 7, 2)), 2);
            Assert.Equal(-0.5, new DateTime(2023, 7, 2).GetTotalYearsBetweenDates(new DateTime(2023, 1, 1)), 2);
        }

        [Fact]
        public void DaysAreCountedByDateAndInterestDaysInclusive()
        {
            // The span is only 26 hours, yet GetDaysBetweenDates gives 3 because it counts
            // calendar dates (3rd to 6th). Interest days count both end dates, which gives 4.
            var from = new DateTime(2009, 2, 3, 23, 0, 0);
            var to = new DateTime(2009, 2, 6, 1, 0, 0);
            Assert.Equal(3, from.GetDaysBetweenDates(to));
            Assert.Equal(4, from.GetInterestDaysBetweenDates(to));
            Assert.Equal(366, new DateTime(2024, 5, 1).GetNumberOfDaysInYear());
            Assert.Equal(365, new DateTime(2023, 5, 1).GetNumberOfDaysInYear());
        }

        [Fact]
        public void DateRangesIncludeBothEnds()
        {
            // The range runs from the date of the 18:00 value through 31 December, both ends
            // included, and every entry is at midnight.
            var days = new DateTime(2024, 12, 29, 18, 0, 0).GetRemainingDatesOfYear();
            Assert.Equal(new[] { new DateTime(2024, 12, 29), new DateTime(2024, 12, 30), new DateTime(2024, 12, 31) }, days);

            // With a weekday filter, only the Mondays from 2 December on are kept. ConvertAll
            // shows the result is a List<DateTime>.
            var mondays = new DateTime(2024, 12, 2).GetRemainingDatesOfYear(DayOfWeek.Monday);
            Assert.Equal(new[] { 2, 9, 16, 23, 30 }, mondays.ConvertAll(d => d.Day));

            // On the same calendar day an end hour earlier than the start still yields that one
            // date, so the comparison is by date. An end a whole day before the start yields
            // nothing.
            Assert.Single(new DateTime(2024, 3, 1, 8, 0, 0).GetDatesBetween(new DateTime(2024, 3, 1, 7, 0, 0)));
            Assert.Empty(new DateTime(2024, 3, 2).GetDatesBetween(new DateTime(2024, 3, 1)));
        }

        [Fact]
        public void DayBounds()
        {
            // 9 March 2024 is a Saturday, and two days later is a Monday. EndOfDay is one tick
            // before the next midnight, not midnight itself.
            var date = new DateTime(2024, 3, 9, 13, 14, 15);
            Assert.Equal(new DateTime(2024, 3, 9), date.StartOfDay());
            Assert.Equal(new DateTime(2024, 3, 10).AddTicks(-1), date.EndOfDay());
            Assert.True(date.IsWeekend());
            Assert.False(date.AddDays(2).IsWeekend());
            // This assert reads the system clock, so it checks against whatever month the test
            // runs in.
            Assert.True(DateTime.Now.IsCurrentMonthAndYear());
            Assert.False(date.IsMonthAndYearEqual(date.AddYears(1)));
        }

        [Theory]
        [InlineData("de-DE", "2024-03-10", "2024-03-04", "2024-03-10")]   // Sunday: week began Monday
        [InlineData("en-US", "2024-03-10", "2024-03-10", "2024-03-16")]   // Sunday starts the week
        [InlineData("de-DE", "2024-01-01", "2024-01-01", "2024-01-07")]
        [InlineData("en-US", "2025-01-01", "2024-12-29", "2025-01-04")]   // week crosses the year
        public void WeekFollowsTheCulture(string culture, string date, string start, string end)
        {
            // In de-DE weeks start on Monday, so Sunday 10 March ends the week of 4–10 March. In
            // en-US the same Sunday opens 10–16 March. New Year's Day 2025 is a Wednesday, so its
            // en-US week reaches back to Sunday 29 December 2024.
            InCulture(culture, () =>
            {
                var d = DateTime.Parse(date, CultureInfo.InvariantCulture);
                Assert.Equal(DateTime.Parse(start, CultureInfo.InvariantCulture), d.StartOfWeek());
                Assert.Equal(DateTime.Parse(end, CultureInfo.InvariantCulture), d.EndOfWeek());
            });
        }

        [Fact]
        public void WeekNumbers()
        {
            InCulture("de-DE", () =>
            {
                // de-DE: weeks start Monday, first four-day week
                Assert.Equal(53, new DateTime(2021, 1, 1).GetWeek());
                // Under the FirstDay rule the week holding 1 January is week 1 however short it
                // is. Under the de-DE default, Friday 1 January 2021 falls in week 53 of 2020.
                Assert.Equal(1, new DateTime(2021, 1, 1).GetWeek(DayOfWeek.Monday, CalendarWeekRule.FirstDay));
                // 1 January 2023 is a Sunday, so with Sunday as the first day, Sunday 8 January
                // opens week 2.
                Assert.Equal(2, new DateTime(2023, 1, 8).GetWeek(DayOfWeek.Sunday));
            });
        }

        [Fact]
        public void SqlDateBounds()
        {
            // 1 January 1753 is the earliest value SQL Server's datetime accepts. Earlier dates
            // are clamped to it, or turned into null by the OrNull form, and a null input counts
            // as valid.
            Assert.Equal(new DateTime(1753, 1, 1), new DateTime(1700, 5, 5).ToValidSqlDateTime());
            Assert.Null(new DateTime(1700, 5, 5).ToValidSqlDateTimeOrNull());
            Assert.True(((DateTime?)null).IsValidSqlDateTimeOrNull());
        }

        /// <summary>
        /// Sets the thread culture to the named one for the action's duration. The finally block
        /// restores the saved culture even when an assert throws, so later tests on the same thread
        /// are not left in the wrong culture.
        /// </summary>
        internal static void InCulture(string name, Action action)
        {
            var saved = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = saved; }
        }
    }
}
