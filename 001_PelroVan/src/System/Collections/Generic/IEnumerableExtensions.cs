/*
 * LINQ-style sequence helpers for finding duplicates, running actions, projecting, filtering with
 * custom match functions, natural ordering and removing duplicates by key. ForAll runs at once.
 * The others are deferred and do their work only when their result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;

namespace System.Collections.Generic
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Returns duplicates based on the properties defined by a comparer function.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TKey"></typeparam>
        /// <param name="collection"></param>
        /// <param name="comparer"></param>
        /// <returns></returns>
        public static IEnumerable<TKey> Duplicates<T, TKey>(this IEnumerable<T> collection, Func<T, TKey> comparer)
        {
            // Groups by key and keeps keys seen more than once, in order of first appearance; e.g.
            // ["a", "b", "a", "a"] keyed by themselves give ["a"] once, not once per repeat.
            return from c in collection.GroupBy(comparer)
                   where c.Count() > 1
                   select c.Key;
        }

        /// <summary>
        /// Performs the specified action (usually an Action{T} lambda) on each element of the IEnumerable{T} sequence.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sequence"></param>
        /// <param name="action"></param>
        public static void ForAll<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (var e in sequence)
            {
                // Runs eagerly, in sequence order; an exception thrown by the action stops the
                // loop at that element.
                action(e);
            }
        }

        public static IEnumerable<TTo> ConvertTo<TFrom, TTo>(this IEnumerable<TFrom> sequence, Func<TFrom, TTo> func)
        {
            foreach (var e in sequence)
            {
                yield return func(e);
            }
        }

        /// <summary>
        /// second is re-enumerated for every item of sequence, so it must be readable repeatedly.
        /// Items with no match in second are kept in their original order.
        /// </summary>
        public static IEnumerable<T> Except<T, U>(this IEnumerable<T> sequence, IEnumerable<U> second, Func<T, U, bool> comparer)
        {
            foreach (var firstSeqItem in sequence)
            {
                bool exists = false;
                foreach (var secondSeqItem in second)
                {
                    if (comparer(firstSeqItem, secondSeqItem))
                    {
                        exists = true;
                        break;
                    }
                }

                if (!exists)
                {
                    yield return firstSeqItem;
                }
            }
        }

        /// <summary>
        /// Yields an item once for every match in second, so [1] against [1, 1] with equality gives
        /// [1, 1]; items with no match are dropped.
        /// </summary>
        public static IEnumerable<T> Intersect<T, U>(this IEnumerable<T> sequence, IEnumerable<U> second, Func<T, U, bool> comparer)
        {
            foreach (T item in sequence)
            {
                foreach (U secondItem in second)
                {
                    if (comparer(item, secondItem))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Same behaviour as the overload above, restricted to one element type for both sequences.
        /// </summary>
        public static IEnumerable<T> Intersect<T>(this IEnumerable<T> sequence, IEnumerable<T> second, Func<T, T, bool> comparer)
        {
            foreach (T item in sequence)
            {
                foreach (T secondItem in second)
                {
                    if (comparer(item, secondItem))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Orders the sequence by the string returned from the getter, with spaces removed,
        /// comparing embedded runs of digits by their numeric value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="getter"></param>
        /// <returns></returns>
        public static IEnumerable<T> NaturalOrderBy<T>(this IEnumerable<T> items, Func<T, string> getter)
        {
            // Digit runs become BigInteger, of any length, so that they compare by value; other
            // pieces stay strings.
            Func<string, object> maybeToBigInteger = str =>
            {
                BigInteger i;
                if (BigInteger.TryParse(str, out i))
                    return i;
                return str;
            };

            // Spaces are removed first. Regex.Split with a capturing group then keeps each digit
            // run as its own piece: "file 10b" becomes "file10b" and then ["file", 10, "b"], while
            // "file2" becomes ["file", 2, ""].
            Func<T, IEnumerable<object>> projection = t =>
                Regex.Split(getter(t).Replace(" ", ""), "([0-9]+)")
                .Select(maybeToBigInteger);

            // EnumerableComparer compares the pieces position by position, so "file2" sorts before
            // "file10" because 2 < 10, where plain string order would put "file10" first.
            return items.OrderBy(projection, new EnumerableComparer<object>());
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source,
            Func<TSource, TKey> keySelector)
        {
            // Keeps the first element seen for each key, since HashSet.Add returns false for a key
            // already recorded; e.g. people keyed by city keep only the first person from each
            // city.
            HashSet<TKey> knownKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (knownKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }
    }
}
