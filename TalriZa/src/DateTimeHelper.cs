/*
 * Extension methods for DateTime: a two-second equality test, and formatting helpers that retry
 * with invariant-culture output when the current-culture call throws.
 */
using System;

namespace TalriZa
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// True when the times differ by less than two seconds in either direction. For example,
        /// 10:00:00 and 10:00:01.9 match, but 10:00:00 and 10:00:02 do not.
        /// </summary>
        public static bool IsAlmostEqual(this DateTime a, DateTime b)
        {
            var difference = a - b;

            return Math.Abs(difference.TotalSeconds) < 2; 
        }

        public static string SafeToShortDateString(this DateTime a)
        {
            try
            {
                return a.ToShortDateString();
            }
            catch
            {
                return a.ToString("d", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public static string SafeToShortTimeString(this DateTime a)
        {
            try
            {
                return a.ToShortTimeString();
            }
            catch
            {
                return a.ToString("t", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public static string SafeToString(this DateTime a, string formatter)
        {
            try
            {
                return a.ToString(formatter);
            }
            catch
            {
                // Runs only after the current-culture call has thrown. The invariant retry uses
                // the same format string, so a malformed format can still throw here.
                return a.ToString(formatter, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public static string SafeToString(this DateTime a)
        {
            try
            {
                return a.ToString();
            }
            catch
            {
                return a.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
