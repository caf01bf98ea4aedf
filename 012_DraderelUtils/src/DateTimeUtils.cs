using System;
using System.Collections.Generic;

namespace Draderel.Utils
{
    /// <summary>
    /// Provides helper functions for DateTime types.
    /// </summary>
    public static class DateTimeUtils
    {
        /// <summary>
        /// Return each second between dates.
        /// </summary>
        /// <param name="from">The beginning date and time.</param>
        /// <param name="thru">The ending date and time.</param>
        /// <returns>An enumerator.</returns>
        public static IEnumerable<DateTime> EachSecond(DateTime from, DateTime thru)
        {
            // Iteration starts at midnight of from's date, so any time of day on from is dropped
            // and the first value is always 00:00:00.
            var second = from.Date;

            // Only dates are compared, so every second of thru's whole day is included; 2024-01-01
            // 10:00 to 2024-01-01 10:05 yields 86,400 values, not 301.
            while (second.Date <= thru.Date)
            {
                yield return second;

                second = second.AddSeconds(1);
            }
        }

        /// <summary>
        /// Return each minute between dates.
        /// </summary>
        /// <param name="from">The beginning date and time.</param>
        /// <param name="thru">The ending date and time.</param>
        /// <returns>An enumerator.</returns>
        public static IEnumerable<DateTime> EachMinute(DateTime from, DateTime thru)
        {
            // Starts at midnight of from's date; the time part of from is ignored.
            var minute = from.Date;

            // The whole last day is covered: one day yields 1,440 minutes whatever the times
            // given.
            while (minute.Date <= thru.Date)
            {
                yield return minute;

                minute = minute.AddMinutes(1);
            }
        }

        /// <summary>
        /// Return each hour between dates.
        /// </summary>
        /// <param name="from">The beginning date and time.</param>
        /// <param name="thru">The ending date and time.</param>
        /// <returns>An enumerator.</returns>
        public static IEnumerable<DateTime> EachHour(DateTime from, DateTime thru)
        {
            // Starts at midnight of from's date, not at from's hour.
            var hour = from.Date;

            // Runs through 23:00 on thru's date, so a single day yields 24 hours.
            while (hour.Date <= thru.Date)
            {
                yield return hour;

                hour = hour.AddHours(1);
            }
        }

        /// <summary>
        /// Return each day between dates.
        /// </summary>
        /// <param name="from">The beginning date and time.</param>
        /// <param name="thru">The ending date and time.</param>
        /// <returns>An enumerator.</returns>
        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            // Time parts are dropped on both ends; from later than thru yields nothing.
            var day = from.Date;

            while (day.Date <= thru.Date)
            {
                yield return day;

                day = day.AddDays(1);
            }
        }

        /// <summary>
        /// Return each week between dates.
        /// </summary>
        /// <param name="from">The beginning date and time.</param>
        /// <param name="thru">The ending date and time.</param>
        /// <returns>An enumerator.</returns>
        public static IEnumerable<DateTime> EachWeek(DateTime from, DateTime thru)
        {
            // Steps are counted from from's date, not aligned to a weekday.
            var week = from.Date;

            // The last week returned starts on or before thru's date; e.g. from the 1st to the
            // 10th yields the 1st and the 8th.
            while (week.Date <= thru.Date)
            {
                yield return week;

                week = week.AddDays(7);
            }
        }

        /// <summary>
        /// Return each month between dates.
        /// </summary>
        /// <param name="from">The beginning date and time.</param>
        /// <param name="thru">The ending date and time.</param>
        /// <returns>An enumerator.</returns>
        public static IEnumerable<DateTime> EachMonth(DateTime from, DateTime thru)
        {
            // Months step from from's day of month, so the start day matters for the results
            // below.
            var month = from.Date;

            while (month.Date <= thru.Date)
            {
                yield return month;

                // Always adds to the previous value, so a clamped day stays clamped: Jan 31 gives
                // Feb 28 (or 29), then Mar 28, not Mar 31.
                month = month.AddMonths(1);
            }        
        }

        /// <summary>
        /// Return each year between dates.
        /// </summary>
        /// <param name="from">The beginning date and time.</param>
        /// <param name="thru">The ending date and time.</param>
        /// <returns>An enumerator.</returns>
        public static IEnumerable<DateTime> EachYear(DateTime from, DateTime thru)
        {
            var year = from.Date;

            while (year.Date <= thru.Date)
            {
                yield return year;

                // Feb 29 becomes Feb 28 the next year and stays on the 28th from then on.
                year = year.AddYears(1);
            }
        }

        /// <summary>
        /// Returns the next day of the week, excluding from today.
        /// </summary>
        /// <param name="from">The current day</param>
        /// <param name="dayOfWeek">The day of the week we are looking for.</param>
        /// <returns>The next target day of the week.</returns>
        public static DateTime Next(this DateTime from, DayOfWeek dayOfWeek)
        {
            var start = (int)from.DayOfWeek;

            var target = (int)dayOfWeek;

            // A target equal to today moves a full week ahead, so the result is never from's own
            // date; e.g. Monday asking for Monday gives the next Monday, 7 days on.
            if (target <= start)
                target += 7;

            var date = from.AddDays(target - start);

            // Drops the time of day, returning midnight of the found date.
            return new DateTime(date.Year, date.Month, date.Day);
        }

        /// <summary>
        /// Calculates the first day of the following month.
        /// </summary>
        /// <param name="from">The date and time to be used as the base date.</param>
        /// <returns>The first day of the following month.</returns>
        public static DateTime NextMonth(this DateTime from)
        {
            // AddMonths clamps the day, so from Jan 31 the month is still February and the result
            // is Feb 1.
            return new DateTime(from.AddMonths(1).Year, from.AddMonths(1).Month, 1);
        }

        /// <summary>
        /// Calculates the first day of the following quarter.
        /// </summary>
        /// <param name="from">The date and time to be used as the base date.</param>
        /// <returns>The first day of the following quarter.</returns>
        public static DateTime NextQuarter(this DateTime from)
        {
            // Returns the 1st of the month three months on, not a calendar quarter start; e.g. Feb
            // 15 gives May 1, not Apr 1.
            return new DateTime(from.AddMonths(3).Year, from.AddMonths(3).Month, 1);
        }
    }
}
