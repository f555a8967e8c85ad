/*
 * SqlException-typed entry points that build the SQL report directly: message, server, provider,
 * procedure and error number, then every inner exception. They are chosen over the Exception
 * extensions whenever the static type is SqlException.
 */
using System.Data.SqlClient;
using Pelrovan.Extensions.System;

namespace System.Data.SqlClient
{
    public static class SqlExceptionExtensions
    {
        /// <summary>
        /// Returns SqlException's message and server and procedure names if non empty, and all inner exception messages, separated by environment new line.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string BuildExceptionString(this SqlException ex)
        {
            return BuildExceptionString(ex, false);
        }

        /// <summary>
        /// Returns SqlException's message and server and procedure names if non empty, and all inner exception messages, separated by environment new line.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="includeStackTrace"></param>
        /// <returns></returns>
        public static string BuildExceptionString(this SqlException ex, bool includeStackTrace)
        {
            // Binds to the builder's SqlException overload at compile time, skipping the run-time
            // type check the general overload makes.
            return ExceptionStringBuilder.BuildExceptionString(ex, includeStackTrace);
        }
    }
}
