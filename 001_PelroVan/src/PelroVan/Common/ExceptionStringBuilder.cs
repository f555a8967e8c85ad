/*
 * Formats a PelroVanException as text: its PelroVanMessage, the CLR message, a
 * Namespace.ClassName.MethodName location and the stack trace on separate lines. A null exception
 * gives an empty string. PelroVanException.ToString returns this text, so this method reads only
 * properties and never calls ToString.
 */
using System;
using System.Text;

namespace Pelrovan.Common
{
    public static class ExceptionStringBuilder
    {
        public static string BuildExceptionString(PelroVanException exception)
        {
            if (exception == null) return string.Empty;

            var sb = new StringBuilder(exception.PelroVanMessage);
            sb.AppendLine();
            sb.AppendLine(exception.Message);

            sb.AppendFormat("Error occurred at :{0}.{1}.{2}" + Environment.NewLine, exception.Namespace,
                exception.ClassName, exception.MethodName);
            sb.AppendLine();
            sb.AppendLine("Stack Trace:");
            sb.Append(exception.StackTrace);

            return sb.ToString();
        }
    }
}
