/*
 * List-style search helpers over a WPF ItemCollection, which is not generic. Each item is cast to
 * T as it is enumerated, and null items are skipped before the predicate runs, so the predicate
 * never sees null.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public static class ItemCollectionExtensions
    {
        /// <summary>
        /// The Find extension method is the same as List{T}.Find
        /// <para>
        /// The predicate for this extension method cannot be same as that of List{T},
        /// since the items do not have to be of type T in ItemCollection.
        /// </para>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public static T Find<T>(this ItemCollection collection, Predicate<T> predicate)
        {
            // The foreach cast throws InvalidCastException at the first item that is not a T, so
            // the collection must hold only T items or nulls.
            foreach (T item in collection)
            {
                if (item != null && predicate(item))
                {
                    return item;
                }
            }

            // No match gives default(T), which is null for reference types.
            return default(T);
        }

        /// <summary>
        /// The FindAll extension method is the same as List{T}.FindAll
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static IEnumerable<T> FindAll<T>(this ItemCollection collection, Predicate<T> predicate)
        {
            // Lazy: the collection is read, and its items cast, only when the result is
            // enumerated, so changes made to it before then are seen.
            foreach (T item in collection)
            {
                if (item != null && predicate(item))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// The Exists extension method is the same as List{T}.Exists
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="collection"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static bool Exists<T>(this ItemCollection collection, Predicate<T> predicate)
        {
            // Stops at the first match, like Find, but reports only whether one exists.
            foreach (T item in collection)
            {
                if (item != null && predicate(item))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
