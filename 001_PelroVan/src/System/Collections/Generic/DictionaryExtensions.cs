/*
 * Adds a dictionary entry only when its key is new, so an existing value is never overwritten and
 * a duplicate key does not throw as Dictionary.Add would.
 */
using System;
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds a value to the Dictionary<TKey, TValue> instance if the Key does not already exists.
        /// </summary>
        /// <typeparam name="TKey"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="instance"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns>True if the value was added; otherwise, returns false.</returns>
        public static bool AddIfNotExist<TKey, TValue>(this Dictionary<TKey, TValue> instance, TKey key, TValue value)
        {
            if (instance == null)
            {
                throw new NullReferenceException("Object not set to an instance of an object");
            }

            // A null key throws ArgumentNullException from ContainsKey. An existing key leaves its
            // value untouched and the method returns false.
            if (!instance.ContainsKey(key))
            {
                instance.Add(key, value);
                return true;
            }

            return false;
        }
    }
}
