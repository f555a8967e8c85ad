/*
 * Turns any exception into a readable multi-line report by handing it to ExceptionStringBuilder.
 * The report holds the message, loader exceptions, Data entries and the whole inner-exception
 * chain.
 */
using System;
using Pelrovan.Extensions.System;

namespace System
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Returns Exception's message and any inner exception message, separated by environment new line.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string BuildExceptionString(this Exception ex)
        {
            return BuildExceptionString(ex, false);
        }

        /// <summary>
        /// Returns Exception's message and any inner exception message, separated by environment new line.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="includeStackTrace"></param>
        /// <returns></returns>
        public static string BuildExceptionString(this Exception ex, bool includeStackTrace)
        {
            // Because ex is typed as Exception, the builder's general overload is chosen. That
            // overload checks the run-time type and sends SqlException instances to the SQL
            // format, so callers still get server and procedure details through this method.
            return ExceptionStringBuilder.BuildExceptionString(ex, includeStackTrace);
        }
    }
}
