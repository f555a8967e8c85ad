/*
 * Binds one log writer to a collection of branches. Every item added to Branches is written
 * through the writer as soon as the collection reports the addition. Each branch attached or
 * created through this class also gets WriteLogEntry as its LogContextAction, so its later
 * SubmitChanges calls go through the same writer. An optional SynchronizationContext is passed to
 * the collection and to each branch, so collection changes run on that context. Dispose runs the
 * unload callback, if there is one, with the writer and then drops the writer, after which all
 * writes do nothing.
 */
using System;
using System.Threading;
using System.Collections.Specialized;

namespace Pelrovan.Common.Logging
{
    public sealed class LogContext<TWriter, UBranch> : MarshalByRefObject, IDisposable where TWriter : class, ILogWriter where UBranch : LogBranchBase, new()
    {
        #region Private variables
        private TWriter _loggerInstance;
        private Action<TWriter> _onUnload;
        private SynchronizationContext _synchronizationContext;
        private LogEntityCollection<UBranch> _branches;
        private Boolean _disposed;
        #endregion

        #region Public properties
        public SynchronizationContext SynchronizationContext
        {
            get 
            {
                return _synchronizationContext;
            }
            set
            {
                // A new context is forwarded to the branch collection, which in turn pushes it
                // into every branch it holds.
                if (_synchronizationContext != value)
                {
                    _synchronizationContext = value;
                    _branches.SynchronizationContext = _synchronizationContext;
                }
            }
        }
        public LogEntityCollection<UBranch> Branches
        {
            get
            {
                return _branches;
            }
        }
        public TWriter LoggerInstance
        {
            get
            {
                return _loggerInstance;
            }
        }
        #endregion

        #region Constructors
        public LogContext(TWriter loggerInstance)
            : this(loggerInstance, null, null)
        { }

        public LogContext(TWriter loggerInstance, SynchronizationContext synchronizationContext)
            : this(loggerInstance, null, synchronizationContext)
        { }

        public LogContext(TWriter loggerInstance, Action<TWriter> onUnload)
            : this(loggerInstance, onUnload, null)
        { }

        /// <summary>
        /// All other constructors end here. The handler is subscribed before any branch exists, so
        /// no branch added later escapes being written.
        /// </summary>
        public LogContext(TWriter loggerInstance, Action<TWriter> onUnload, SynchronizationContext synchronizationContext)
        {
            _onUnload = onUnload;
            _loggerInstance = loggerInstance;

            _branches = new LogEntityCollection<UBranch>();
            _branches.CollectionChanged += _branches_CollectionChanged;
            _synchronizationContext = synchronizationContext;
            _branches.SynchronizationContext = _synchronizationContext;
        }

        /// <summary>
        /// Only Add notifications write; removals, moves and resets are ignored. As a result a
        /// branch is written once when it is added and again each time it calls SubmitChanges.
        /// </summary>
        void _branches_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                for (Int32 i = 0; i < e.NewItems.Count; i++)
                    WriteLogEntry((LogObjectBase)e.NewItems[i]);
            }
        }
        #endregion

        #region Public methods
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposing is false when this is called from the finalizer, and in that case the unload
        /// callback is skipped. In both paths the writer and callback are dropped and the handler
        /// is detached. The flag makes repeated calls do nothing.
        /// </summary>
        void Dispose(Boolean disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_onUnload != null)
                        _onUnload(_loggerInstance);
                }
                _onUnload = null;
                _loggerInstance = null;
                _branches.CollectionChanged -= _branches_CollectionChanged;
                _disposed = true;
            }
        }

        ~LogContext()
        {
            Dispose(false);
        }

        /// <summary>
        /// The writer is null after Dispose, so writes that arrive later through a branch's
        /// LogContextAction are silently skipped.
        /// </summary>
        private void WriteLogEntry(LogObjectBase logEntity)
        {
            if (_loggerInstance != null)
                _loggerInstance.Write(logEntity);
        }

        public void AttachBranch(UBranch branch)
        {
            BuildUpBranch(branch, false);
        }

        public UBranch CreateBranch()
        {
            UBranch branch = new UBranch();
            return BuildUpBranch(branch, false);
        }

        public UBranch CreateBranch(String heading)
        {
            UBranch branch = new UBranch();  
            branch.Message = heading;
            return BuildUpBranch(branch, false);
        }

        public UBranch CreateBranch(Action<UBranch> branchInit)
        {
            UBranch branch = new UBranch();
            branchInit(branch);
            return BuildUpBranch(branch, false);
        }

        /// <summary>
        /// The factory builds the branch itself, so unlike the other overloads this one does not
        /// use UBranch's parameterless constructor.
        /// </summary>
        public UBranch CreateBranch<WArg>(Func<WArg, UBranch> branchInit, WArg argument)
        {
            UBranch branch = branchInit(argument);
            return BuildUpBranch(branch, false);
        }

        /// <summary>
        /// The action and context are set before Add because Add raises CollectionChanged, which
        /// writes the branch immediately.
        /// </summary>
        private UBranch BuildUpBranch(UBranch branch, Boolean setAsCurrent)
        {
            branch.LogContextAction = WriteLogEntry;
            branch.SynchronizationContext = _synchronizationContext;
            _branches.Add(branch);
            return branch;
        }
        #endregion
    }
}
