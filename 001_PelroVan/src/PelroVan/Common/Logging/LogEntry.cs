/*
 * Abstract log entry that adds Details and Technical text to the common log fields and marks
 * itself with the entry item-type constant. Each setter acts only on a real change: it records the
 * new value among the pending updates and raises PropertyChanged.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;


namespace Pelrovan.Common.Logging
{
    [Serializable]
    [DataContract]
    public abstract class LogEntry : LogObjectBase
    {
        private String _details;
        private String _technical;

        #region Public methods
        [LogColumn("[Details]")]
        [DataMember(IsRequired = true, Name = "Details")]
        public String Details
        {
            get
            {
                return _details;
            }
            set
            {
                // Assigning the same value is ignored, so it neither marks the field as updated
                // nor notifies listeners.
                if (_details != value)
                {
                    _details = value;
                    SetUpdatedValue("Details", value);
                    OnPropertyChanged("Details");
                }
            }
        }

        [LogColumn("[Technical]")]
        [DataMember(IsRequired = true, Name = "Technical")]
        public String Technical
        {
            get
            {
                return _technical;
            }
            set
            {
                if (_technical != value)
                {
                    _technical = value;
                    SetUpdatedValue("Technical", value);
                    OnPropertyChanged("Technical");
                }
            }
        }
        #endregion

        #region Constructors
        public LogEntry()
            : this(null, LogType.Information)
        {

        }

        public LogEntry(String message, LogType logType)
            : this(null, message, logType, null)
        {

        }

        public LogEntry(String messageCode, String message, LogType logType, String details)
            : this(messageCode, message, logType, details, null)
        {

        }

        /// <summary>
        /// All constructors end here. The fields are set directly, so values given at construction
        /// are not recorded as updates. For example, the parameterless constructor yields a null
        /// code, message, details and technical text with LogType.Information.
        /// </summary>
        public LogEntry(String messageCode, String message, LogType logType, String details, String technical)
            : base(messageCode, message, logType)
        {
            _details = details;
            _technical = technical;
            LogItemType = LogItemTypes.LogItemType_Entry;
        }
        #endregion
    }
}
