/*
 * Builds the multi-line text reports behind both BuildExceptionString extension families. The
 * general entry writes the message, an optional stack trace, any loader exceptions of a
 * ReflectionTypeLoadException, Data entries as "key : value" lines, then each inner exception,
 * outermost first. SqlException instances go to a separate format headed by server, provider,
 * procedure and error number. BuildSubExceptionString formats one chain member at a time under a
 * label and recurses only into loader exceptions.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;

namespace Pelrovan.Extensions.System
{
    internal static class ExceptionStringBuilder
    {
        public static string BuildExceptionString(Exception exception, bool includeStackTrace)
        {
            // Checked before the null test; a null reference is never a SqlException, so null
            // still reaches the empty-string return below.
            if (exception is SqlException)
            {
                return BuildExceptionString(
                    (SqlException)exception, includeStackTrace
                );
            }
            if (exception == null)
            {
                return string.Empty;
            }

            StringBuilder result = new StringBuilder(exception.Message);
            // Every section starts on a new line. For example, message "Boom" with inner "Disk
            // full" gives "Boom", then "Inner Exception:", then "Disk full", then an empty line.
            result.AppendLine();

            if (includeStackTrace)
            {
                result.AppendLine(exception.StackTrace);
            }

            if (exception is ReflectionTypeLoadException)
            {
                var reflectionException = (ReflectionTypeLoadException)exception;
                if (reflectionException.LoaderExceptions != null)
                {
                    for (int i = 0; i < reflectionException.LoaderExceptions.Length; i++)
                    {
                        result.AppendLine(
                            BuildSubExceptionString(reflectionException.LoaderExceptions[i], includeStackTrace, "Loader Exception:")
                        );
                    }
                }
            }

            if (exception.Data != null && exception.Data.Count > 0)
            {
                result.AppendLine();
                // Only DictionaryEntry items are printed; enumerating an IDictionary yields these,
                // and keys and values are formatted with ToString.
                foreach (object obj in exception.Data)
                {
                    if (obj is DictionaryEntry)
                    {
                        DictionaryEntry entry = (DictionaryEntry)obj;
                        result.AppendFormatLine("{0} : {1}", entry.Key, entry.Value);
                    }
                }
                result.AppendLine();
            }

            // The chain is walked in a loop and each level is formatted on its own, so a
            // three-level chain gives two labelled blocks after the top message. The exception
            // variable is reused as the loop cursor.
            while (exception.InnerException != null)
            {
                result.AppendLine(
                    BuildSubExceptionString(exception.InnerException, includeStackTrace, "Inner Exception:")
                );

                exception = exception.InnerException;
            }

            return result.ToString();
        }

        public static string BuildExceptionString(SqlException exception, bool includeStackTrace)
        {
            if (exception == null)
            {
                return string.Empty;
            }

            // The SQL header replaces the plain message section; the do-while runs at least once
            // because the inner exception was checked just above.
            StringBuilder result = BuildSqlExceptionMessage(exception);

            if (exception.InnerException != null)
            {
                Exception currentException = exception.InnerException;

                do
                {
                    result.AppendLine(
                        BuildSubExceptionString(currentException, includeStackTrace, "Inner Exception:")
                    );

                    currentException = currentException.InnerException;
                }
                while (currentException != null);
            }

            return result.ToString();
        }

        private static StringBuilder BuildSqlExceptionMessage(SqlException exception)
        {
            // Optional lines are written only when non-empty, and Source appears under the label
            // Provider. The line "Error Code:" followed by SqlException.Number is always written.
            StringBuilder result = new StringBuilder(exception.Message);
            result.AppendLine();

            if (!string.IsNullOrEmpty(exception.Server))
            {
                result.AppendFormatLine("Server: {0}", exception.Server);
            }

            if (!string.IsNullOrEmpty(exception.Source))
            {
                result.AppendFormatLine("Provider: {0}", exception.Source);
            }

            if (!string.IsNullOrEmpty(exception.Procedure))
            {
                result.AppendFormatLine("Procedure: {0}", exception.Procedure);
            }

            result.AppendFormat("Error Code: {0}" + Environment.NewLine, exception.Number);

            return result;
        }

        private static string BuildSubExceptionString(Exception subException, bool includeStackTrace, string label)
        {
            // A SqlException anywhere in the chain gets the SQL header without the label, and
            // its stack trace follows a blank line.
            if (subException is SqlException)
            {
                StringBuilder builder = BuildSqlExceptionMessage((SqlException)subException);
                if (includeStackTrace)
                {
                    builder.AppendLine();
                    builder.AppendLine(subException.StackTrace);
                }

                return builder.ToString();
            }

            StringBuilder result = new StringBuilder(label);
            result.AppendLine();
            result.AppendLine(subException.Message);

            // Loader exceptions are formatted recursively with this same routine, so a
            // SqlException among them also gets the SQL header.
            if (subException is ReflectionTypeLoadException)
            {
                var reflectionException = (ReflectionTypeLoadException)subException;
                if (reflectionException.LoaderExceptions != null)
                {
                    for (int i = 0; i < reflectionException.LoaderExceptions.Length; i++)
                    {
                        result.AppendLine(
                            BuildSubExceptionString(reflectionException.LoaderExceptions[i], includeStackTrace, "Loader Exception:")
                        );
                    }
                }
            }

            if (subException.Data != null && subException.Data.Count > 0)
            {
                result.AppendLine();
                foreach (object obj in subException.Data)
                {
                    if (obj is DictionaryEntry)
                    {
                        DictionaryEntry entry = (DictionaryEntry)obj;
                        result.AppendFormatLine("{0} : {1}", entry.Key, entry.Value);
                    }
                }
                result.AppendLine();
            }

            // The stack trace comes last here, after the Data block, whereas the top-level report
            // puts it right after the message.
            if (includeStackTrace)
            {
                result.AppendLine(subException.StackTrace);
            }

            return result.ToString();
        }
    }
}
