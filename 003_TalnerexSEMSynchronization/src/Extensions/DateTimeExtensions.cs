using System;

namespace Talnerex.SEM.Synchronization.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// "u" gives "2024-05-01 13:00:00Z"; replacing the space yields "2024-05-01T13:00:00Z".
        /// </summary>
        public static string ToCrmString(this DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString("u").Replace(' ', 'T');
        }

        /// <summary>
        /// Uses the calendar date the value holds, with no time zone conversion.
        /// </summary>
        public static string ToCrmShortString(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd");
        }
    }
}
