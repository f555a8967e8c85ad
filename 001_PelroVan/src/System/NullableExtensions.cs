/*
 * Static helpers that collapse nullable values to plain values with fixed fallbacks. They are not
 * extension methods, since their parameters carry no this modifier.
 */
using System;

namespace System
{
    public static class NullableExtensions
    {
        public static bool ToBool(Nullable<Boolean> value)
        {
            // Null counts as false, so only a stored true returns true.
            return value.HasValue && value.Value;
        }

        public static bool ToBool(Nullable<Boolean> value, Boolean defaultIfNull)
        {
            return (value.HasValue) ? value.Value : defaultIfNull;
        }

        public static int ToInt(Nullable<Int32> value)
        {
            return (value.HasValue) ? value.Value : 0;
        }

        public static long ToLong(Nullable<Int64> value)
        {
            return (value.HasValue) ? value.Value : 0;
        }

        public static DateTime ToDateTime(Nullable<DateTime> value)
        {
            // A missing date becomes midnight on 1 January 1900 rather than DateTime.MinValue.
            return (value.HasValue) ? value.Value : new DateTime(1900, 1, 1, 0, 0, 0);
        }
    }
}
