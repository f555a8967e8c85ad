/*
 * Converts a loosely typed value to a requested target type, and falls back to a default instead
 * of throwing when it cannot. ConvertValueOrDefaultImpl picks a branch by comparing the target
 * with each supported type and its nullable form, then hands most cases to
 * ConvertToValueOrNullable together with a type-specific parser. That helper returns default(T)
 * for a non-nullable target and null for a nullable one whenever the value is null or the parser
 * fails, so a failed parse never throws. Most parsers turn the value into text and parse it with
 * the given format provider; the floating-point parsers convert other floating-point inputs
 * numerically instead.
 */
using System;
using System.Windows.Media.Animation;
using System.Globalization;

namespace Pelrovan.Common
{
    public static class ValueConverterHelper
    {
        public static Object ConvertValueOrDefault(Object value, Type targetType, IFormatProvider formatProvider)
        {
            return (ConvertValueOrDefaultImpl(value, targetType, formatProvider));
        }

        public static Object ConvertValueOrDefault(Object value, Type targetType)
        {
            // Uses the current culture, so the same text can parse differently from machine to
            // machine. For example, 1,5 is one and a half under de-DE but fifteen under en-US,
            // because NumberStyles.Any allows thousands separators.
            return (ConvertValueOrDefault(value, targetType, CultureInfo.CurrentCulture));
        }

        private static Object ConvertValueOrDefaultImpl(Object value, Type targetType, IFormatProvider formatProvider)
        {
            if (targetType == null)
            {
                // With no target type, the value passes through unchanged.
                return (value);
            }

            // A boxed nullable reports its underlying type. So an int value of 5 returns here for
            // an int target but takes the parse path for int?, where 5 is formatted as text and
            // parsed back.
            if (value != null && value.GetType() == targetType)
            {
                return (value);
            }

            // Object

            if (targetType == typeof(object))
            {
                return (value);
            }

            // Decimal

            if (targetType == typeof(decimal))
            {
                return (ConvertToDecimal(value, formatProvider, false));
            }
            else if (targetType == typeof(decimal?))
            {
                return (ConvertToDecimal(value, formatProvider, true));
            }

            // Double

            if (targetType == typeof(double))
            {
                return (ConvertToDouble(value, formatProvider, false));
            }
            else if (targetType == typeof(double?))
            {
                return (ConvertToDouble(value, formatProvider, true));
            }

            // String

            if (targetType == typeof(string))
            {
                if (value == null)
                {
                    // For string targets, null stays null rather than becoming empty.
                    return (null);
                }

                // Formats with the provider, so a double 1.5 under de-DE becomes 1,5.
                return (Convert.ToString(value, formatProvider));
            }

            // DateTime

            if (targetType == typeof(DateTime))
            {
                return (ConvertToDateTime(value, formatProvider, false));
            }
            else if (targetType == typeof(DateTime?))
            {
                return (ConvertToDateTime(value, formatProvider, true));
            }

            // Boolean

            if (targetType == typeof(bool))
            {
                return (ConvertToBooleanOrDefault(value, false));
            }
            else if (targetType == typeof(bool?))
            {
                return (ConvertToBooleanOrDefault(value, true));
            }

            // Int16

            if (targetType == typeof(Int16))
            {
                return (ConvertToInt16OrDefault(value, formatProvider, false));
            }
            else if (targetType == typeof(Int16?))
            {
                return (ConvertToInt16OrDefault(value, formatProvider, true));
            }

            // Int32

            if (targetType == typeof(Int32))
            {
                return (ConvertToInt32OrDefault(value, formatProvider, false));
            }
            else if (targetType == typeof(Int32?))
            {
                return (ConvertToInt32OrDefault(value, formatProvider, true));
            }

            // Int64

            if (targetType == typeof(long))
            {
                return (ConvertToInt64OrDefault(value, formatProvider, false));
            }
            else if (targetType == typeof(long?))
            {
                return (ConvertToInt64OrDefault(value, formatProvider, true));
            }

            // Char

            if (targetType == typeof(char))
            {
                // char has no nullable branch, and ConvertToCharOrDefault returns null rather than
                // a char when the value is null or is not a single character.
                return (ConvertToCharOrDefault(value));
            }

            // Single

            if (targetType == typeof(Single))
            {
                return (ConvertToFloatOrDefault(value, formatProvider, false));
            }
            else if (targetType == typeof(Single?))
            {
                return (ConvertToFloatOrDefault(value, formatProvider, true));
            }

            // TimeSpan

            if (targetType == typeof(TimeSpan))
            {
                return (ConvertToTimespanOrZero(value, formatProvider, false));
            }
            else if (targetType == typeof(TimeSpan?))
            {
                return (ConvertToTimespanOrZero(value, formatProvider, true));
            }

            // UInt16

            if (targetType == typeof(UInt16))
            {
                return (ConvertToUInt16OrDefault(value, formatProvider, false));
            }
            else if (targetType == typeof(UInt16?))
            {
                return (ConvertToUInt16OrDefault(value, formatProvider, true));
            }

            // UInt32

            if (targetType == typeof(UInt32))
            {
                return (ConvertToUInt32OrDefault(value, formatProvider, false));
            }
            else if (targetType == typeof(UInt32?))
            {
                return (ConvertToUInt32OrDefault(value, formatProvider, true));
            }

            // UInt64

            if (targetType == typeof(UInt64))
            {
                return (ConvertToUInt64OrDefault(value, formatProvider, false));
            }
            else if (targetType == typeof(UInt64?))
            {
                return (ConvertToUInt64OrDefault(value, formatProvider, true));
            }
            // Byte

            if (targetType == typeof(Byte))
            {
                // byte? is not listed, so a byte? target reaches the final return null.
                return (ConvertToByteOrDefault(value));
            }

            // DBNull

            if (targetType == typeof(DBNull))
            {
                // Any input, including null or a number, yields DBNull.Value.
                return (DBNull.Value);
            }

            // Guid

            if (targetType == typeof(Guid))
            {
                return (ConvertToGuidOrDefault(value, false));
            }
            else if (targetType == typeof(Guid?))
            {
                return (ConvertToGuidOrDefault(value, true));
            }

            // Unlisted targets such as sbyte, DateTimeOffset or an enum return null, unless the
            // value already had exactly that type and was returned earlier.
            return (null);
        }

        private static Object ConvertToByteOrDefault(Object value)
        {
            if (value == null)
            {
                return ((byte)0);
            }

            Byte result;

            // Parses with the current culture's integer rules and ignores the format provider;
            // out-of-range text such as 300 or -1 fails and yields 0.
            if (Byte.TryParse(value.ToString(), out result))
            {
                return (result);
            }
            else
            {
                return ((byte)0);
            }
        }

        private static Object ConvertToUInt64OrDefault(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<UInt64>(value, nullable, UInt64Parser, formatProvider);
        }

        private static Boolean UInt64Parser(Object value, IFormatProvider formatProvider, out UInt64 result)
        {
            // NumberStyles.Any allows signs, currency symbols, thousands separators, parentheses
            // and exponents as the provider defines them, so 1,000 parses to 1000 under en-US; the
            // other integer parsers use the same style.
            return UInt64.TryParse(value.ToString(), NumberStyles.Any, formatProvider, out result);
        }

        private static Object ConvertToUInt32OrDefault(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<UInt32>(value, nullable, UInt32Parser, formatProvider);
        }

        private static Boolean UInt32Parser(Object value, IFormatProvider formatProvider, out UInt32 result)
        {
            return UInt32.TryParse(value.ToString(), NumberStyles.Any, formatProvider, out result);
        }

        private static Object ConvertToUInt16OrDefault(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<UInt16>(value, nullable, UInt16Parser, formatProvider);
        }

        private static Boolean UInt16Parser(Object value, IFormatProvider formatProvider, out UInt16 result)
        {
            return UInt16.TryParse(value.ToString(), NumberStyles.Any, formatProvider, out result);
        }

        private static Object ConvertToGuidOrDefault(Object value, bool nullable)
        {
            // No provider is passed because Guid.TryParse does not depend on culture; it accepts
            // the hyphenated, braced, parenthesised and plain 32-digit forms.
            return ConvertToValueOrNullable<Guid>(value, nullable, GuidParser, null);
        }

        private static Boolean GuidParser(Object value, IFormatProvider formatProvider, out Guid result)
        {
            return Guid.TryParse(value.ToString(), out result);
        }

        private static Object ConvertToTimespanOrZero(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<TimeSpan>(value, nullable, TimeSpanParser, formatProvider);
        }

        private static Boolean TimeSpanParser(Object value, IFormatProvider formatProvider, out TimeSpan result)
        {
            // Culture-aware parse in the days.hours:minutes:seconds layout, so 01:30:00 gives
            // ninety minutes and 2.04:00:00 gives two days and four hours.
            return TimeSpan.TryParse(value.ToString(), formatProvider, out result);
        }

        private static Object ConvertToFloatOrDefault(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<float>(value, nullable, SingleParser, formatProvider);
        }

        private static Boolean SingleParser(Object value, IFormatProvider formatProvider, out float result)
        {
            if (value == null)
            {
                result = 0f;
                return (false);
            }

            Type valueType = value.GetType();

            // decimal and double inputs are converted numerically rather than through text. A
            // double beyond the float range becomes infinity instead of failing.
            if (valueType == typeof(decimal) || valueType == typeof(decimal?) ||
                valueType == typeof(double) || valueType == typeof(double?))
            {
                result = Convert.ToSingle(value, formatProvider);
                return (true);
            }

            return Single.TryParse(Convert.ToString(value, formatProvider), NumberStyles.Any, formatProvider, out result);
        }

        private static Object ConvertToCharOrDefault(Object value)
        {
            if (value == null)
            {
                return (null);
            }

            Char result;

            // Char.TryParse succeeds only for text of exactly one character, so A gives 'A' while
            // AB gives null.
            if (Char.TryParse(value.ToString(), out result))
            {
                return (result);
            }
            else
            {
                return (null);
            }
        }

        private static Object ConvertToInt64OrDefault(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<Int64>(value, nullable, Int64Parser, formatProvider);
        }

        private static bool Int64Parser(Object value, IFormatProvider formatProvider, out Int64 result)
        {
            return Int64.TryParse(value.ToString(), NumberStyles.Any, formatProvider, out result);
        }

        private static object ConvertToInt32OrDefault(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<Int32>(value, nullable, Int32Parser, formatProvider);
        }

        private static bool Int32Parser(Object value, IFormatProvider formatProvider, out Int32 result)
        {
            // Text with a non-zero fractional part, such as 2.5, fails, and the caller falls back
            // to 0 or null.
            return Int32.TryParse(value.ToString(), NumberStyles.Any, formatProvider, out result);
        }

        private static object ConvertToInt16OrDefault(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<Int16>(value, nullable, Int16Parser, formatProvider);
        }

        private static bool Int16Parser(Object value, IFormatProvider formatProvider, out Int16 result)
        {
            return Int16.TryParse(value.ToString(), NumberStyles.Any, formatProvider, out result);
        }

        private static object ConvertToBooleanOrDefault(Object value, bool nullable)
        {
            return ConvertToValueOrNullable<bool>(value, nullable, BooleanParser, null);
        }

        private static Boolean BooleanParser(Object value, IFormatProvider formatProvider, out bool result)
        {
            // Boolean.TryParse accepts true or false in any letter case, with surrounding white
            // space, but not 1, 0, yes or no; those fall back to false or null.
            return Boolean.TryParse(value.ToString(), out result);
        }

        private static Object ConvertToDateTime(Object value, IFormatProvider formatProvider, bool nullable)
        {
            if (value == null)
            {
                if (nullable)
                {
                    return (value);
                }
                else
                {
                    // The non-nullable fallback is this fixed constructed value, not
                    // DateTime.MinValue or default(DateTime); the same value is returned on a
                    // failed parse below.
                    return (new DateTime(1900, 01, 01));
                }
            }

            DateTime result;

            // RoundtripKind keeps the kind implied by the text: a trailing Z gives a UTC value, an
            // offset gives a local value converted from it, and text with no zone gives
            // Unspecified.
            if (DateTime.TryParse(Convert.ToString(value, formatProvider), formatProvider, DateTimeStyles.RoundtripKind, out result))
            {
                return (result);
            }

            if (nullable)
            {
                return null;
            }

            return new DateTime(1900, 01, 01);
        }

        private static object ConvertToDouble(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<double>(value, nullable, DoubleParser, formatProvider);
        }

        private static Boolean DoubleParser(Object value, IFormatProvider formatProvider, out double result)
        {
            if (value == null)
            {
                result = 0d;
                return (false);
            }

            Type valueType = value.GetType();

            if (valueType == typeof(decimal) || valueType == typeof(decimal?) ||
                valueType == typeof(float) || valueType == typeof(float?))
            {
                // float and decimal inputs convert numerically. A float widens exactly, so 0.1f
                // becomes 0.100000001490116..., not 0.1.
                result = Convert.ToDouble(value, formatProvider);
                return (true);
            }

            // The text is written with the same provider that parses it, so separators the
            // provider writes are read back by it.
            return Double.TryParse(Convert.ToString(value, formatProvider), NumberStyles.Any, formatProvider, out result);
        }

        private static object ConvertToDecimal(Object value, IFormatProvider formatProvider, bool nullable)
        {
            return ConvertToValueOrNullable<decimal>(value, nullable, DecimalParser, formatProvider);
        }

        private static Boolean DecimalParser(Object value, IFormatProvider formatProvider, out decimal result)
        {
            if (value == null)
            {
                // The value goes unused because the parser
                // reports failure and the caller substitutes its own fallback.
                result = 0.0m;
                return (false);
            }

            Type valueType = value.GetType();

            if (valueType == typeof(double) || valueType == typeof(double?) ||
                valueType == typeof(float) || valueType == typeof(float?))
            {
                // Convert.ToDecimal rounds a double to 15 significant digits. A double outside the
                // decimal range, or NaN, makes it throw OverflowException, which counts as a failed
                // parse.
                try
                {
                    result = Convert.ToDecimal(value, formatProvider);
                    return (true);
                }
                catch (OverflowException)
                {
                    result = 0m;
                    return (false);
                }
            }

            return Decimal.TryParse(Convert.ToString(value, formatProvider), NumberStyles.Any, formatProvider, out result);
        }

        /// <summary>
        /// A custom delegate is needed because Func cannot declare an out parameter; the struct
        /// constraint lets the helper box either a T or null.
        /// </summary>
        private delegate bool ParserFunc<T>(Object value, IFormatProvider formatProvider, out T result) where T : struct;

        /// <summary>
        /// Applies the shared fallback rule: a null input or a failed parse gives null when
        /// nullable is true, and default(T) otherwise, such as 0, false or TimeSpan.Zero. Because
        /// null is handled here first, parsers never receive null from this path.
        /// </summary>
        private static object ConvertToValueOrNullable<T>(Object value, bool nullable, ParserFunc<T> parserFunc, IFormatProvider formatProvider) where T : struct
        {
            if (value == null)
            {
                if (nullable)
                {
                    return null;
                }

                return default(T);
            }

            T result;

            if (parserFunc(value, formatProvider, out result))
            {
                return (result);
            }
            else
            {
                // The cast to object gives both branches of the conditional the same type. The
                // result is a boxed default such as 0, never a Nullable wrapper.
                return (nullable) ? null : (object)default(T);
            }
        }
    }
}
