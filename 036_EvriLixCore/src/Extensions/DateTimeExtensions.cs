/*
 * Converts between DateTime values and Unix timestamps in seconds or milliseconds, and checks
 * whether a time lies far enough in the past to count as expired. The two seconds-based
 * conversions never return a time before the Unix epoch.
 */
using EvriLix.Data.Defaults;
using System;

namespace EvriLix.Core.Extensions
{
    public static class DateTimeExtensions
    {
        public static long ToUnixTimestamp(this DateTime dateTime)
        {
            // Times before the epoch are raised to it, so the result is never negative.
            if (dateTime < Constants.UNIX_EPOCH)
            {
                dateTime = Constants.UNIX_EPOCH;
            }

            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }

        public static long ToUnixTimeInMilliseconds(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
        }

        public static DateTime ToUtcDateTimeFromUnixTimeInMilliseconds(this long timestamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime;
        }

        public static DateTime ToDateTime(this long timestamp)
        {
            // The timestamp is read as UTC and converted to local time before the epoch floor is
            // applied.
            var dateTime = DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;

            if (dateTime < Constants.UNIX_EPOCH)
            {
                dateTime = Constants.UNIX_EPOCH;
            }

            return dateTime;
        }

        public static bool IsExpired(this DateTime value)
        {
            return IsExpired(value, Constants.FILE_WATCHER_CACHE_EXPIRATION);
        }

        public static bool IsExpired(this DateTime value, int expiration)
        {
            // A value counts as expired once the milliseconds elapsed since it reach expiration,
            // so with a non-negative expiration a future value is not expired.
            return (DateTime.Now - value).TotalMilliseconds >= expiration;
        }

        public static string ToVeryShortDateString(this DateTime? date)
        {
            // A null date gives null rather than an empty string.
            return date?.ToString("yyyy-MM");
        }
    }
}
