/*
 * Guard helpers that callers run before using a value. Each returns quietly when its check passes
 * and otherwise throws ArgumentNullException, ArgumentException, InvalidCastException or a plain
 * Exception, depending on the check. ExceptionContextInvocation calls NotNull on every delegate
 * before invoking it.
 */
using System;

namespace Pelrovan.Common
{
    public static class Safe
    {
        /// <summary>
        /// Throws with no parameter name and no custom text.
        /// </summary>
        public static void NotNull(Object value)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException(); ;
            }
        }

        public static void NotNull(Object value, string objectName)
        {
            if (value == null)
            {
                var msg = string.Format("The object reference for '{0}' has not been set to an instance of an object",
                    objectName);
                throw new System.ArgumentNullException(msg); ;
            }
        }

        public static void ArgumentNotNull(object argument, string argumentName)
        {
            if (argument == null)
            {
                string exceptionMessage = string.Format("The argument,'{0}', can not be null", argumentName);
                throw new System.ArgumentNullException(argumentName, exceptionMessage);
            }
        }

        public static void ArgumentNotNull(object argument, string argumentName, string exceptionText)
        {
            if (argument == null)
            {
                // Whitespace-only exceptionText counts as missing, so the message then ends right
                // after "can not be null."
                if (!string.IsNullOrWhiteSpace(exceptionText))
                    throw new System.ArgumentNullException(argumentName, string.Format("The argument,'{0}', can not be null. {1}", argumentName, exceptionText));
                else
                    throw new System.ArgumentNullException(argumentName, string.Format("The argument,'{0}', can not be null.", argumentName));

            }
        }

        /// <summary>
        /// Throws a plain Exception rather than ArgumentNullException, so a catch for
        /// ArgumentException will not catch it.
        /// </summary>
        public static void ThrowIfNull(object argument, string exceptionMessage)
        {
            if (argument == null)
            {
                throw new System.Exception(exceptionMessage);
            }
        }

        // Use for strings and other classes requiring a value for the object,  this differs from Not null that 
        // only indicates whether or not the value has been initialized.
        public static void ArgumentNotNullOrEmptyString(string argument, string argumentName)
        {
            ArgumentNotNull(argument, argumentName);
            // Length is read only after ArgumentNotNull has already thrown for null. Whitespace
            // such as a single space passes, because only length 0 is rejected.
            if (argument.Length == 0)
            {
                string exceptionMessage = string.Format("The argument ,'{0}', can not have a length of 0.", argumentName);
                throw new System.ArgumentException(exceptionMessage, argumentName);
            }
        }

        public static void NotDefaultValue<TType>(Object value, string objectName)
        {
            if (typeof(TType).IsValueType)
            {
                // For a value type this produces its zeroed default. Example:
                // NotDefaultValue<int>(0, "count") throws and 5 passes; a boxed long 0 never
                // equals the int default, so it passes.
                var def = Activator.CreateInstance<TType>();
                if (def.Equals(value))
                {
                    var msg = string.Format("The value of the object '{0}' is the default value of the type of the object", objectName);
                    throw new ArgumentException(msg);
                }
            }
            else
            {
                // For reference types the default is null, so the null check takes the place of
                // the default comparison.
                NotNull(value, objectName);
            }
        }

        public static void ArgumentNotNullAndOfType(object value, Type requiredType)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
           

            // The value's type must be requiredType or derive directly from it.
            if (!value.GetType().Equals(requiredType) && !value.GetType().BaseType.Equals(requiredType))
            {
                // Only one level of inheritance counts: with requiredType Exception, an
                // ArgumentException passes but an ArgumentNullException, two levels down, throws.
                // An interface type never matches.
                throw new InvalidCastException(string.Format("Could not cast object of type {0} to an object of type {1}", value.GetType().FullName, requiredType.FullName));
            }
        }
    }
}
