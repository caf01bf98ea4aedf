/*
 * Converts between Unix seconds and DateTime, enumerates calendar days, and checks whether the
 * current time falls inside configured daily time windows. The IsInRange overloads nest from outer
 * to inner: a week array holds one entry per day, a day holds several ranges, and a range is a
 * start/end pair compared against DateTime.Now's time of day. GetNetTimeForZone asks an HTTP time
 * zone service for the local time of a named zone and falls back to the machine's local time on
 * any failure.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Draderel.Utils
{
    /// <summary>
    /// Provides useful methods for time converting (absolute time or timespans)
    /// </summary>
    public static class TimeUtils
    {
        /// <summary>
        /// Converts a Unix Timestamp into a DateTime object
        /// </summary>
        /// <param name="unixTimeStamp"></param>
        /// <returns></returns>
        public static DateTime UnixToDateTime(int unixTimeStamp)
        {
            // Unix timestamp is seconds past epoch
            var dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The result has DateTimeKind.Unspecified even though the epoch is UTC midnight, so
            // callers must know it represents UTC.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp);
            return dtDateTime;
        }

        public static int DateTimeToUnix(DateTime dateTimeStamp)
        {
            var unixStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // Convert.ToInt32 rounds fractional seconds to the nearest whole second, and throws
            // OverflowException for dates outside the int range of seconds.
            return Convert.ToInt32((dateTimeStamp - unixStart).TotalSeconds);
        }

        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime thru) 
        {
            // Both ends are inclusive and times of day are dropped; if from's date is after
            // thru's, nothing is yielded.
            for (var day = from.Date; day.Date <= thru.Date; day = day.AddDays(1))
                yield return day;
        }

        public static bool IsInRange(TimeSpan[][][] rangesOfWeek)
        {
            // A null or empty week, or a week with only empty days, means no restriction, so the
            // result is true.
            if (rangesOfWeek == null || rangesOfWeek.Length == 0)
                return true;

            var everyDayIsEmpty = true;
            foreach (var rangesOfDay in rangesOfWeek)
                if (rangesOfDay != null && rangesOfDay.Length > 0)            
                {
                    everyDayIsEmpty = false;
                    break;
                }
            if (everyDayIsEmpty) return true;
            
            // Shifts DayOfWeek so that Monday maps to 0: Monday is (1+6)%7 = 0 and Sunday is
            // (0+6)%7 = 6.
            var dayIndex = (int)(DateTime.Now.DayOfWeek + 6) % 7;
            // This day is missing while another day is filled, so it counts as closed.
            if (rangesOfWeek[dayIndex] == null)
                return false; // Must be not null if at least one day is filled!
            
            return IsInRange(rangesOfWeek[dayIndex]);
        }

        public static bool IsInRange(TimeSpan[][] rangesOfDay)
        {
            // A day with no ranges is closed, unlike an empty week, which is open.
            if (rangesOfDay == null || rangesOfDay.Length == 0)
                return false;

            var anyRangeInRange = false;
            foreach (var range in rangesOfDay)
                if (IsInRange(range))
                {
                    anyRangeInRange = true;
                    break;
                }

            return anyRangeInRange;
        }

        public static bool IsInRange(TimeSpan[] range)
        {
            // Only the first two elements are read, as start and end; any further elements are
            // ignored.
            if (range == null || range.Length < 2)
                return false;

            return IsInRange(range[0], range[1], DateTime.Now);
        }

        public static bool IsInRange(TimeSpan start, TimeSpan end)
        {
            return IsInRange(start, end, DateTime.Now);
        }

        public static bool IsInRange(TimeSpan start, TimeSpan end, DateTime time)
        {
            var timeSpan = time.TimeOfDay;
            // Start is inclusive and end is exclusive. A range whose start is later than its end
            // matches no time of day.
            return start <= timeSpan && timeSpan < end;
        }

        public static DateTime GetDateTimeFromTimeSpan(TimeSpan span)
        {
            // this time is arbitrary but should not exceed 1 day ;-)
            return new DateTime(2000, 1, 1) + span;
        }

        /// <summary>
        /// uses timezonedb.com to determine the correct time and timezone for a given city
        /// (see: https://timezonedb.com/references/get-time-zone).
        /// </summary>
        /// <param name="zone">the zone/city for which we want the date time (use formats like "Europe/Berlin").</param>
        /// <returns>DateTime for given zone.</returns>
        public static DateTime GetNetTimeForZone(string zone = "Europe/Berlin")
        {
            var apiKey = "YOUR_TIMEZONEDB_API_KEY";
            var timezoneDbUrl = string.Format("http://api.timezonedb.com/v2/get-time-zone?key={0}&format=json&by=zone&zone={1}",
                apiKey, zone);

            var timezonedbDataString = string.Empty;
            try
            {
                // Any request error is swallowed, leaving the string empty and causing the
                // local-time fallback below.
                timezonedbDataString = HttpUtils.Get(timezoneDbUrl, Encoding.UTF8, false);
            }
            catch { }

            if (!TextUtils.HasContent(timezonedbDataString)) return DateTime.Now;
            try
            {
                var timezonedbobj = Newtonsoft.Json.JsonConvert.DeserializeObject<TimeZoneDb>(timezonedbDataString);
                // Status is compared case-insensitively. The formatted field is parsed with the
                // current culture.
                if (timezonedbobj != null && timezonedbobj.status.ToLower().Equals("ok"))
                    return DateTime.Parse(timezonedbobj.formatted);
            }
            catch { }

            return DateTime.Now;
        }
    }

    /// <summary>
    /// Timezone db result (from timezonedb.com query).
    /// </summary>
    class TimeZoneDb
    {
        /// <summary>
        /// Property names mirror the fields of the service's JSON response so Json.NET can fill
        /// them.
        /// </summary>
        public string status { get; set; }
        public string message { get; set; }
        public string countryCode { get; set; }
        public string countryName { get; set; }
        public string zoneName { get; set; }
        public string abbreviation { get; set; }
        public long gmtOffset { get; set; }
        public string dst { get; set; }
        public long dstStart { get; set; }
        public long dstEnd { get; set; }
        public string nextAbbreviation { get; set; }
        public long timestamp { get; set; }
        public string formatted { get; set; }
    }
}
