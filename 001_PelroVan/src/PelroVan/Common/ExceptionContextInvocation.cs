/*
 * Runs a caller's delegate so that every failure leaves as a PelroVanException. A
 * PelroVanException, including any subclass, is rethrown untouched; any other exception is
 * wrapped, with the original kept as InnerException. The overloads differ only in what they put
 * into the wrapper. The bare ones build a message from a fixed header plus the original message.
 * The ones given namespace, class and method names fill those location fields, keep the original
 * message as Message, and put a header plus BuildExceptionString text into PelroVanMessage.
 */
using System;

namespace Pelrovan.Common
{
    /// <summary>
    /// This class wraps delegate invocation for void and return type methods to maintain
    /// consistent exception handling. A PelroVanException thrown by the delegate is rethrown
    /// as is; any other exception is wrapped in a new PelroVanException.
    /// </summary>
    public static class ExceptionContextInvocation
    {
        /// <summary>
        /// Invokes the delegate and returns its result. A PelroVanException is rethrown,
        /// any other exception is wrapped in a PelroVanException.
        /// An example of calling code would be:
        /// try
        /// {
        ///   ExceptionContextInvocation.InvokeReturnTypeDelegate(delegate{return DataManager.LoadData;});
        /// }
        /// catch(PelroVanException  pbex)
        /// {
        ///     // you can log the exception or perform some other action, the exception is 
        ///     // already wrapped.
        /// }
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="del"></param>
        /// <returns></returns>
        public static T InvokeReturnTypeDelegate<T>(ReturnTypeDelegate<T> del)
        {
            // Checked before the try, so a null delegate raises ArgumentNullException without
            // being wrapped.
            Safe.NotNull(del);
            try
            {
                return del();
            }
            catch (PelroVanException)
            {
                // A bare throw keeps the original stack trace; without this clause the general
                // catch below would wrap a PelroVanException inside another one.
                throw;
            }
            catch (Exception e)
            {
                // No location fields are set here, so Namespace, ClassName and MethodName stay
                // null, and Message holds the header followed by the original message.
                throw new PelroVanException("An error occurred!" + Environment.NewLine + e.Message, e);
            }
        }

        public static T InvokeReturnTypeDelegate<T>(ReturnTypeDelegate<T> del,
            string namespaceName, string className, string methodName)
        {
            Safe.NotNull(del);
            try
            {
                return del();
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Example: a delegate throwing InvalidOperationException("bad") with methodName
                // Load gives Message bad and a PelroVanMessage that starts "An error occurred in
                // method Load;", then a line break and the BuildExceptionString text.
                string msg = string.Format("An error occurred in method {0};", methodName) +
                                 Environment.NewLine + e.BuildExceptionString();
                throw new PelroVanException(namespaceName, className, methodName, msg, e.Message, e);
            }
        }

        public static T InvokeReturnTypeDelegate<T>(ReturnTypeDelegate<T> del,
            string namespaceName, string className, string methodName, string onExceptionText)
        {
            Safe.NotNull(del);
            try
            {
                return del();
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception e)
            {
                // The caller's text replaces the fixed header; everything else matches the
                // overload above.
                string msg = onExceptionText + Environment.NewLine + e.BuildExceptionString();
                throw new PelroVanException(namespaceName, className, methodName, msg, e.Message, e);
            }
        }

        // Void return type -- format's same as above sans the return type method
        public static void InvokeVoidDelegate(VoidMethodInvoker del)
        {
            // The same null check before the try as in the returning overloads, so a null delegate
            // is never wrapped.
            Safe.NotNull(del);
            try
            {
                del();
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new PelroVanException("An error occurred!" + Environment.NewLine + e.Message, e);
            }
        }

        public static void InvokeVoidDelegate(VoidMethodInvoker del, string namespaceName,
            string className, string methodName)
        {
            Safe.NotNull(del);
            try
            {
                del();
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Builds the same layout as the returning overload that takes a method name.
                string msg = string.Format("An error occurred in method {0};", methodName) +
                             Environment.NewLine + e.BuildExceptionString();
                throw new PelroVanException(namespaceName, className, methodName, msg, e.Message, e);
            }
        }

        public static void InvokeVoidDelegate(VoidMethodInvoker del, string namespaceName,
            string className, string methodName, string onExceptionText)
        {
            Safe.NotNull(del);
            try
            {
                del();
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception e)
            {
                string msg = onExceptionText + Environment.NewLine + e.BuildExceptionString();
                throw new PelroVanException(namespaceName, className, methodName, msg, e.Message, e);
            }
        }
    }
}
