using System;
using System.Globalization;

namespace Velleza.Util
{
    /// <summary>
    /// Date labels for chat rows. Dates come in UTC and are shown in the device's time zone.
    /// </summary>
    public static class Format
    {
        static DateTime Local(string utcDate)
        {
            return DateTime.Parse(utcDate, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal);
        }

        /// <summary>
        /// The day the date falls on, counted back from today: the locale's "today", "yesterday",
        /// or "daysAgo" with the number of days as %%0.
        /// </summary>
        public static string DaysAgo(string utcDate)
        {
            int days = (DateTime.Today - Local(utcDate).Date).Days;
            return days <= 0 ? Locale.get("today") : days == 1 ? Locale.get("yesterday") : Locale.get("daysAgo", days);
        }

        /// <summary>
        /// Local time of day as "HH:mm".
        /// </summary>
        public static string HourMin(string utcDate)
        {
            return Local(utcDate).ToString("HH:mm", CultureInfo.InvariantCulture);
        }
    }
}
