/*
 * The log entry that StandardLogBranch.Log appends; it is written to the standard message log
 * table.
 */
using System;
using System.Runtime.Serialization;

namespace Pelrovan.Common.Logging
{
    [Serializable]
    [DataContract]
    [LogTable(LogTableNames.StandardMessageLogTableName)]
    public class StandardLogEntry : LogEntry
    {
        public StandardLogEntry()
        {
        }

        public StandardLogEntry(String messageCode, String message, LogType logType, String details, String technical)
            : base(messageCode, message, logType, details, technical)
        {
        }
    }
}
