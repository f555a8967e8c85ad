/*
 * Logging interface with one family of overloads per entry kind: errors, warnings, status, trace
 * and completion status. Each family offers a short form and a form naming the source as
 * namespace, class and method, and most also take a LogLevel.
 */
using System;

namespace Pelrovan.Common.Logging
{
    public interface ILogTraceMessages
    {
        void LogError(string nameSpace, string className, string methodName, string message);
        void LogError(string nameSpace, string className, string methodName, string message, Exception ex);
        void LogError(PelroVanException ex);
        void LogWarning(string nameSpace, string className, string methodName, string message);
        void LogWarning(string header, string message);
        void LogWarning(LogLevel level, string nameSpace, string className, string methodName, string message);
        void LogWarning(LogLevel level, string header, string message);
        void LogStatus(string nameSpace, string className, string methodName, string message);
        void LogStatus(string message);
        void LogStatus(LogLevel level, string nameSpace, string className, string methodName, string message);
        void LogStatus(LogLevel level, string message);


        void LogTraceMessage(string nameSpace, string className, string methodName, string message);
        void LogTraceMessage(string message);
        void LogTraceMessage(LogLevel level, string nameSpace, string className, string methodName, string message);
        void LogTraceMessage(LogLevel level, string message);
        /// <summary>
        /// Trace output nests: call LogTraceUnindent once for each LogTraceIndent, for example in a
        /// finally block, so that later trace lines return to the right depth.
        /// </summary>
        void LogTraceIndent();
        void LogTraceUnindent();

        /// <summary>
        /// Completion status overloads carry an ok flag for success or failure; the message-only
        /// form leaves that flag to the implementation.
        /// </summary>
        void LogCompletionStatus( string message);
        void LogCompletionStatus(string message, bool ok);
        void LogCompletionStatus(LogLevel level, string message, bool ok);
    }
}
