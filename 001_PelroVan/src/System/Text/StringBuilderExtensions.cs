/*
 * StringBuilder helpers for formatted lines and substring search. AppendFormatLine appends the
 * formatted text, then a newline, and returns the builder for chaining. All IndexOf overloads
 * funnel into IndexOfImpl, which compares character by character without converting the builder to
 * a string. CharsEqual applies the case rule of the chosen comparison.
 */
using System;
using System.Text;

namespace System.Text
{
    public static class StringBuilderExtensions
    {
        public static StringBuilder AppendFormatLine(this StringBuilder instance, string format, params object[] args)
        {
            // Checked explicitly because an extension method can be called on a null reference
            // without the runtime stopping it.
            if (instance == null)
            {
                throw new ArgumentNullException("instance", "StringBuilder not set to an instance of an object");
            }

            instance.AppendFormat(format, args);
            return instance.AppendLine();
        }

        public static StringBuilder AppendFormatLine(this StringBuilder instance, IFormatProvider formatProvider, String format, params object[] args)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance", "StringBuilder not set to an instance of an object");
            }

            instance.AppendFormat(formatProvider, format, args);
            return instance.AppendLine();
        }

        /// <summary>
        /// Reports the zero-based index of the first occurrence of the specified string in this instance.
        /// </summary>
        /// <param name="token">The string to seek.</param>
        /// <returns>The zero-based index position of this if that string is found, or -1 if it is not.</returns>
        public static int IndexOf(this StringBuilder instance, string token)
        {
            // Ordinal search over the whole builder, so searching a builder holding "abc" for "B"
            // gives -1.
            return IndexOfImpl(instance, token, 0, instance.Length, StringComparison.Ordinal);
        }

        /// <summary>
        /// Reports the zero-based index of the first occurrence of the specified string in this instance.
        /// </summary>
        /// <param name="token">The string to seek.</param>
        /// <param name="comparisonType">Sets the comparision type</param>
        /// <returns>The zero-based index position of this if that string is found, or -1 if it is not.</returns>
        public static int IndexOf(this StringBuilder instance, string token, StringComparison comparisonType)
        {
            return IndexOfImpl(instance, token, 0, instance.Length, comparisonType);
        }

        /// <summary>
        /// Reports the zero-based index of the first occurrence in this instance of any character in a specified array of Unicode characters.
        /// </summary>
        /// <param name="token">The string to seek.</param>
        /// <param name="startIndex">Sets the first seach position index in the StringBuilder.</param>
        /// <param name="comparisonType">Sets the comparision type</param>
        /// <returns>The zero-based index position of this if that string is found, or -1 if it is not.</returns>
        public static int IndexOf(this StringBuilder instance, string token, int startIndex, StringComparison comparisonType)
        {
            // count is the remaining length: a builder of length 10 with startIndex 4 tries start
            // positions 4 to 9.
            return IndexOfImpl(instance, token, startIndex, instance.Length - startIndex, comparisonType);
        }


        /// <summary>
        /// Reports the zero-based index of the first occurrence in this instance of any character in a specified array of Unicode characters.
        /// </summary>
        /// <param name="token">The string to seek.</param>
        /// <param name="startIndex">Sets the first seach position index in the StringBuilder.</param>
        /// <param name="count">Sets the number of character positions to examine</param>
        /// <param name="comparisonType">Sets the comparision type</param>
        /// <returns>The zero-based index position of this if that string is found, or -1 if it is not.</returns>
        public static int IndexOf(this StringBuilder instance, string token, int startIndex, int count, StringComparison comparisonType)
        {
            return IndexOfImpl(instance, token, startIndex, count, comparisonType);
        }

        /// <summary>
        /// Tries every start position from startIndex to startIndex + count - 1; the inner loop
        /// advances while characters match and the builder has characters left. For example,
        /// builder "abcab", token "ab", startIndex 1, count 4: position 1 stops at 'b', position 2
        /// at 'c', and position 3 matches both, so it returns 3. count limits only where a match
        /// may start, so a match may run past startIndex + count.
        /// </summary>
        private static int IndexOfImpl(StringBuilder sb, string token, int startIndex, int count, StringComparison comparisonType)
        {
            if (sb == null)
            {
                throw new NullReferenceException("Object not set to an instance of an object, StringBuilder");
            }

            if (token == null)
            {
                // A null token is searched as empty, which matches at startIndex whenever count is
                // positive and yields -1 when count is zero.
                token = String.Empty;
            }

            var currPos = startIndex;
            var endPos = startIndex + count;

            for (; currPos < endPos; currPos++)
            {
                int i = 0;
                // Empty loop body: all the work is in the condition, and i ends at the number of
                // leading characters that matched.
                for (; i < token.Length && (currPos + i) < sb.Length && CharsEqual(sb[currPos + i], token[i], comparisonType); i++) ;

                // Only a full-length run counts; a partial match cut off by the builder's end
                // leaves i short and moves on.
                if (i == token.Length)
                {
                    return currPos;
                }
            }

            return -1;
        }

        /// <summary>
        /// Case is folded one character at a time. Comparison types without IgnoreCase, including
        /// CurrentCulture and InvariantCulture, compare exact UTF-16 code units.
        /// </summary>
        private static bool CharsEqual(char a, char b, StringComparison comparisonType)
        {
            switch (comparisonType)
            {
                case StringComparison.CurrentCultureIgnoreCase:
                case StringComparison.OrdinalIgnoreCase:
                    // Characters already lower case are left as they are; all others go through
                    // char.ToLower with the current culture, so 'A' and 'a' compare equal.
                    if (!char.IsLower(a))
                    {
                        a = char.ToLower(a);
                    }
                    if (!char.IsLower(b))
                    {
                        b = char.ToLower(b);
                    }
                    break;

                case StringComparison.InvariantCultureIgnoreCase:
                    if (!char.IsLower(a))
                    {
                        // Same folding as above, but with invariant casing rules, so the result
                        // does not depend on the thread's culture.
                        a = char.ToLowerInvariant(a);
                    }
                    if (!char.IsLower(b))
                    {
                        b = char.ToLowerInvariant(b);
                    }
                    break;
            }

            return (a == b);
        }
    }
}
