using System;

namespace BiblePlus.Utils
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Convert a UTC timestamp to a DateTime instance.
        /// </summary>
        public static DateTime FromLong(long utcTimestamp)
        {
            // Seconds since the Unix epoch, as a UTC DateTime; 86400 gives 2 January 1970, and
            // negative values give dates before 1970.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                + TimeSpan.FromSeconds(utcTimestamp);
        }
    }
}
