/*
 * Detects static classes, which the runtime marks as both abstract and sealed.
 */
using System;

namespace System
{
    public static class TypeExtensions
    {
        public static bool IsStatic(this Type type)
        {
            return type.IsAbstract && type.IsSealed;
        }
    }
}
