/*
 * Bit flags for log entry kinds; each kind has its own bit, so kinds combine and are tested with
 * bitwise AND: Warning | Error is 12 and All is 15. No member is zero, so a default value matches
 * no named kind.
 */
using System;

namespace Pelrovan.Common.Logging
{
    /// <summary>
    /// These bits differ from CommitOptions, where 2 means errors and not trace, so converting
    /// between the two needs a mapping, not a cast.
    /// </summary>
    [Flags]
    public enum LogType
    {
        /// <summary>
        /// Represents all log entries  conveying any kind of status information, 
        /// that is any log entry except exceptions and messages stating that a data error has occured.
        /// </summary>
        Information = 1,

        /// <summary>
        /// Represents all log entries that trace the progress of program execution.
        /// </summary>
        Trace = 2,

        /// <summary>
        /// Represents all log entries that indicates warnings.
        /// </summary>
        Warning = 4,

        /// <summary>
        /// Represents all log entries that indicate errors.
        /// </summary>
        Error = 8,

        /// <summary>
        /// Represents all log entries.
        /// </summary>
        All = (Information | Trace | Warning | Error)
    }
}
