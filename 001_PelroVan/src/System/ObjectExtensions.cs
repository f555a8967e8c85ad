/*
 * Compares an object's exact run-time type with a given Type, without matching base classes or
 * interfaces.
 */
using System;

namespace System
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// If you need to check instance.GetType().Equals(type)
        /// the compiler insists that it will always be false.
        /// Instead use this extension method which doesn't know the type
        /// so doesn't try to do any compile-time checking.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool TypeEquals(this object instance, Type type)
        {
            // GetType needs an object, so a null instance throws NullReferenceException; a derived
            // instance compared with its base type gives false.
            return instance.GetType().Equals(type);
        }
    }
}
