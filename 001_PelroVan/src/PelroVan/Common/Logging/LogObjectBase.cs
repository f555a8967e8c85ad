/*
 * Common base for log entries and branches. It holds the loggable fields, tagged with LogColumn,
 * and tracks which of them changed since the pending-updates dictionary was last cleared. Every
 * object gets a new id made of "entry_" plus a GUID. A LogContext injects LogContextAction and a
 * SynchronizationContext, and SubmitChanges then marks the object as an update and passes it back
 * to that action to be written. The context, the action and event subscribers are not serialized
 * and are cleared on Dispose.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Collections.Generic;
using Pelrovan.Common;
using System.Runtime.Serialization;

namespace Pelrovan.Common.Logging
{
    public delegate void OnValidationErrorEventHandler(String paramName, Object paramValue, String message);

    [Serializable]
    [DataContract]
    public abstract class LogObjectBase : MarshalByRefObject, ICloneable, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Lock object for the Message setter. It is not serialized, so it is recreated on
        /// deserialization.
        /// </summary>
        [NonSerialized]
        private Object _synchRoot = new Object(); 
        [NonSerialized]
        private SynchronizationContext _synchronizationContext;
        [NonSerialized]
        private Action<LogObjectBase> _logContextAction;
        
        #region iVariables
        private String _parentId;
        private String _message;
        private String _messageCode;
        private String _id;
        private LogType _logType;
        private String _logItemType;
        private DateTime _lastChanged;
        private Dictionary<String, Object> _updatedValues;
        private Boolean _disposed = false;
        #endregion

        public SynchronizationContext SynchronizationContext
        {
            get
            {
                return _synchronizationContext;
            }
            // There is no equality check: every assignment, even of the same context, runs the
            // OnSynchronizationContextChanged hook.
            set
            {
                _synchronizationContext = value;
                OnSynchronizationContextChanged(_synchronizationContext);
            }
        }

        /// <summary>
        /// Replaceable so several objects can share one lock; only the Message setter takes it
        /// here.
        /// </summary>
        public Object SynchRoot
        {
            get
            {
                return _synchRoot;
            }
            set
            {
                _synchRoot = value;
            }
        }

        public Action<LogObjectBase> LogContextAction
        {
            get
            {
                return _logContextAction;
            }
            set
            {
                _logContextAction = value;
            }
        }
        #region Public methods
        /// <summary>
        /// Gets or sets a globally unique identifier (GUID) that identifies the parent item.
        /// </summary>
        [LogColumn("[ParentId]")]
        [DataMember(IsRequired = true, Name = "ParentId")]
        public String ParentId
        {
            get
            {
                return _parentId;
            }
            // Unlike Message, changes to ParentId and Id are neither recorded as updates nor
            // announced through PropertyChanged.
            set
            {
                if (_parentId != value)
                {
                    _parentId = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value that contains the text message.
        /// </summary>
        [LogColumn("[Message]")]
        [DataMember(IsRequired = true, Name = "Message")]
        public String Message
        {
            get
            {
                return _message;
            }
            set
            {
                // Message is the only setter that locks, which makes its compare, record and
                // notify steps one unit for other Message writers using the same SynchRoot.
                lock (_synchRoot)
                {
                    if (_message != value)
                    {
                        _message = value;
                        SetUpdatedValue("Message", value);
                        OnPropertyChanged("Message");
                    }
                }
            }
        }

        [LogColumn("[MessageCode]")]
        [DataMember(IsRequired = true, Name = "MessageCode")]
        public String MessageCode
        {
            get
            {
                return _messageCode;
            }
            set
            {
                // The change is recorded as an update but raises no PropertyChanged.
                if (_messageCode != value)
                {
                    _messageCode = value;
                    SetUpdatedValue("MessageCode", value);
                }
            }
        }

        [LogColumn("[Id]", true)]
        [DataMember(IsRequired = true, Name = "Id")]
        public String Id
        {
            get 
            {
                return _id;
            }
            set 
            {
                if (_id != value)
                {
                    _id = value;
                }
            }
        }

        [LogColumn("[LogType]")]
        [DataMember(IsRequired = true, Name = "LogType")]
        public LogType LogType
        {
            get
            {
                return _logType;
            }
            // Besides recording the update, a change sets IsLogTypeChangedSinceLastWrite; nothing
            // in this class clears that flag.
            set
            {
                if (value != _logType)
                {
                    _logType = value;
                    IsLogTypeChangedSinceLastWrite = true;
                    SetUpdatedValue("LogType", value);
                    OnPropertyChanged("LogType");
                }
            }
        }

        [LogColumn("[LogItemType]")]
        public String LogItemType
        {
            get 
            {
                return _logItemType;
            }
            // Only derived classes set this; LogEntry assigns the entry constant in its
            // constructor.
            protected set 
            {
                _logItemType = value;
            }
        }

        /// <summary>
        /// The only property here whose column attribute carries a ValueExpression.
        /// </summary>
        [LogColumn("[LastChanged]", ValueExpression = "(getdate())")]
        public DateTime LastChanged
        {
            get
            {
                return _lastChanged;
            }
            protected set
            {
                _lastChanged = value;
            }
        }

        /// <summary>
        /// IsUpdate is set by SubmitChanges before the object is passed to LogContextAction.
        /// </summary>
        internal Boolean IsUpdate { get; set; }
        internal Boolean IsLogTypeChangedSinceLastWrite { set; get; }
        #endregion
        #region Public events
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region Constructors / Destructor
        /// <summary>
        /// Initializes a new instance of the LogObject base type
        /// </summary>
        protected LogObjectBase() : this(null, null) { }
        /// <summary>
        /// Initializes a new instance of the LogObject base type with the specified message
        /// </summary>
        protected LogObjectBase(String message) : this(null, message) { }
        /// <summary>
        /// Initializes a new instance of the LogObject base type with the specified message and unique message code
        /// </summary>
        protected LogObjectBase(String messageCode, String message)
            : this(messageCode, message, LogType.Information)
        { }

        /// <summary>
        /// Initializes the object
        /// </summary>
        /// <param name="messageCode">The unique message code</param>
        /// <param name="message">The message logged to database</param>
        /// <param name="logType">The type of message</param>
        protected LogObjectBase(String messageCode, String message, LogType logType)
        {
            // The fields are assigned directly, bypassing the setters, so the initial message,
            // code and type are not recorded as updates and raise no PropertyChanged.
            _updatedValues = new Dictionary<String, Object>();
            _message = message;
            _messageCode = messageCode;
            _logType = logType;
            Id = CreateId();
        }

        /// <summary>
        /// The dictionary keeps only the latest value per property name: setting Message twice
        /// leaves one "Message" key holding the second value.
        /// </summary>
        protected void SetUpdatedValue(String key, Object value)
        {
            _updatedValues[key] = value;
        }

        internal void ClearUpdatedValues()
        {
            _updatedValues.Clear();
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so a caller that edits or clears it changes
        /// this object's pending updates.
        /// </summary>
        internal Dictionary<String, Object> GetUpdatedValues()
        {
            return _updatedValues;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only drops references to the context action, event subscribers and context; the
        /// _disposed flag turns any later call into a no-op.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                        LogContextAction = null;
                        this.PropertyChanged = null;
                        _synchronizationContext = null;
                _disposed = true;
            }
        }

        ~LogObjectBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Deserialization runs no constructor or field initializer, so the non-serialized lock
        /// would be null and the updates dictionary missing. Both are rebuilt here before the
        /// derived hook runs.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializingInner(StreamingContext streamingContext)
        {
            _synchRoot = new Object();
            _updatedValues = new Dictionary<String, Object>();
            OnDeserializing(streamingContext);
        }

        protected virtual void OnDeserializing(StreamingContext streamingContext)
        { }

        [OnDeserialized]
        private void OnDeserializedInner(StreamingContext streamingContext)
        {
            OnDeserialized(streamingContext);
        }

        protected virtual void OnDeserialized(StreamingContext streamingContext)
        { }

        protected virtual void OnSynchronizationContextChanged(SynchronizationContext synchronizationContext)
        { }

        /// <summary>
        /// Does nothing until a LogContext has attached its action. After that it sets IsUpdate and
        /// passes the object to the context's writer again.
        /// </summary>
        public void SubmitChanges()
        {
            if (LogContextAction != null)
            {
                IsUpdate = true;
                LogContextAction.Invoke(this);
            }
        }

        /// <summary>
        /// The result is "entry_" followed by the GUID's default string form, hyphenated lowercase
        /// hex, so every object gets a distinct id.
        /// </summary>
        private static String CreateId()
        {
            return "entry_" + Guid.NewGuid().ToString();
        }

        public Object Clone()
        {
            return ObjectCloner.DeepClone<LogObjectBase>(this);
        }
        #endregion
    }   
}
