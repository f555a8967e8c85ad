using System.Diagnostics;

namespace Pelrovan.Common.Diagnostics {
    /// <summary>
    /// Provides static methods for interacting with Windows Event Log.
    /// </summary>
    public static class EventLogHelper {
        
        /// <summary>
        /// Creates event source only if the source does not exist.
        /// </summary>
        /// <param name="source">Event source name.</param>
        public static void CreateEventSourceIfNotExists(string source) {
            try {
                if (!EventLog.SourceExists(source)) {
                    EventLog.CreateEventSource(new EventSourceCreationData(source, "Pelrovan"));
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes an event log entry with the error message in the specified source.
        /// </summary>
        /// <param name="source">Event source name.</param>
        /// <param name="message">Message to show in the event log.</param>
        public static void WriteErrorEntry(string source, string message) {
            WriteEntry(source, message, EventLogEntryType.Error);
        }
        /// <summary>
        /// Writes an event log entry with the warning message in the specified source.
        /// </summary>
        /// <param name="source">Event source name.</param>
        /// <param name="message">Message to show in the event log.</param>
        public static void WriteWarningEntry(string source, string message) {
            WriteEntry(source, message, EventLogEntryType.Warning);
        }
        /// <summary>
        /// Writes an event log entry with the information message in the specified source.
        /// </summary>
        /// <param name="source">Event source name.</param>
        /// <param name="message">Message to show in the event log.</param>
        public static void WriteInformationEntry(string source, string message) {
            WriteEntry(source, message, EventLogEntryType.Information);
        }
        /// <summary>
        /// Writes an event log entry with the success audit message in the specified source.
        /// </summary>
        /// <param name="source">Event source name.</param>
        /// <param name="message">Message to show in the event log.</param>
        public static void WriteSuccessAuditEntry(string source, string message) {
            WriteEntry(source, message, EventLogEntryType.SuccessAudit);
        }
        /// <summary>
        /// Writes an event log entry with the failure audit message in the specified source.
        /// </summary>
        /// <param name="source">Event source name.</param>
        /// <param name="message">Message to show in the event log.</param>
        public static void WriteFailureAuditEntry(string source, string message) {
            WriteEntry(source, message, EventLogEntryType.FailureAudit);
        }

        #region Private methods

        private static void WriteEntry(string source, string message, EventLogEntryType entryType) {
            try {
                EventLog.WriteEntry(source, message, entryType);
            }
            catch { }
        }

        #endregion
    }
}
