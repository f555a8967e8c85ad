/*
 * List helpers that skip null items and, in AddIfNotExist, items already present by Equals, found
 * by a linear Contains search.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public static class IListExtensions
    {
        public static void AddIfNotNull<T>(this IList<T> list, T instance) where T : class
        {
            if (instance != null)
            {
                list.Add(instance);
            }
        }

        public static void AddIfNotExist<T>(this IList<T> list, T instance) where T : class
        {
            if (instance != null && !list.Contains(instance))
            {
                list.Add(instance);
            }
        }
    }
}
