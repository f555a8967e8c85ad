/*
 * Parses text into nullable numbers, flags and dates, returning null instead of throwing when the
 * text does not parse. Also holds small string comparison and fallback helpers.
 */
using System;
using System.Globalization;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// TryParse uses the current culture; a null, empty or out-of-range string such as
        /// "3000000000" yields null rather than 0.
        /// </summary>
        public static Nullable<int> ToInt(this string value)
        {
            int x = 0;
            return int.TryParse(value, out x) ? x : default(Nullable<int>);
        }

        public static Nullable<long> ToInt64(this string value)
        {
            long x = 0;
            return long.TryParse(value, out x) ? x : default(Nullable<long>);
        }

        public static Nullable<bool> ToBool(this string value)
        {
            bool x = false;
            // bool.TryParse accepts only "True" or "False" in any letter case, with surrounding
            // whitespace allowed, so "1" or "yes" yield null.
            return bool.TryParse(value, out x) ? x : default(Nullable<bool>);
        }

        public static Nullable<double> ToDouble(this string value)
        {
            double x = 0;
            return double.TryParse(value, out x) ? x : default(Nullable<double>);
        }

        public static Nullable<double> ToDouble(this string value, NumberStyles numberStyle, IFormatProvider provider)
        {
            double x = 0;
            // The caller fixes the style and culture, e.g. NumberStyles.Float with
            // CultureInfo.InvariantCulture, so "1.5" parses the same on every machine.
            return double.TryParse(value, numberStyle, provider, out x) ? x : default(Nullable<double>);
        }

        public static Nullable<DateTime> ToDateTime(this string value)
        {
            DateTime x = DateTime.MinValue;
            // The initial MinValue is overwritten by TryParse; failure is reported as null, never
            // as MinValue.
            return DateTime.TryParse(value, out x) ? x : default(Nullable<DateTime>);
        }

        public static Nullable<DateTime> ToDateTime(this string value, IFormatProvider provider, DateTimeStyles styles)
        {
            DateTime x = DateTime.MinValue;
            return DateTime.TryParse(value, provider, styles, out x) ? x : default(Nullable<DateTime>);
        }

        /// <summary>
        /// Mimics the String.IsNullOrEmpty BCL function.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(this string value)
        {
            return value == null || value.Length == 0;
        }

        /// <summary>
        /// Returns true if the value equals any of the values provided.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="comparisonType"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static bool EqualsAny(this String value, StringComparison comparisonType, params string[] values)
        {
            // Stops at the first match; a null value matches a null entry in values, and an empty
            // values array gives false.
            for (var i = 0; i < values.Length; i++)
            {
                if (String.Equals(value, values[i], comparisonType))
                {
                    return true;
                }
            }

            return false;
        }

        public static string Coalesce(this string s1, string s2)
        {
            // Whitespace-only text counts as missing, so "  ".Coalesce("x") returns "x" even
            // though IsNullOrEmpty would treat "  " as present.
            if (!string.IsNullOrWhiteSpace(s1)) return s1;
            return s2;
        }
    }
}
