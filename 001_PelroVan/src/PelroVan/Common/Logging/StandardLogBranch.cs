/*
 * A concrete log branch that builds its child branches with the BranchCreator factory instead of
 * new T(). Each child goes through ItemBuildUp, and in LogBranch that adds the child to Content.
 * Log wraps its arguments in a StandardLogEntry and appends it the same way. SetAsCurrentScope
 * makes this branch the one GetCurrent<StandardLogBranch> returns until the scope is disposed.
 */
using System;

namespace Pelrovan.Common.Logging
{
    [LogTable(LogTableNames.StandardMessageLogTableName)]
    public class StandardLogBranch : LogBranch
    {
        /// <summary>
        /// Must be set before any Branch overload of this class is called. Its result is cast to T,
        /// so it must return a T; a null result throws once it is used.
        /// </summary>
        public Func<Object> BranchCreator { get; set; }

        private Boolean _isExpanded;

        public Boolean IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // PropertyChanged is raised only when the value actually changes, so assigning the
                // same value again raises nothing.
                if (value != this._isExpanded)
                {
                    this._isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public StandardLogBranch()
        {
        }

        public StandardLogBranch(String messageCode, String message)
            : this()
        {
            this.Message = message;
            this.MessageCode = messageCode;
        }

        protected override void ItemBuildUp(LogObjectBase item)
        {
            base.ItemBuildUp(item);
        }

        public virtual T Branch<T>() where T : LogBranchBase, new()
        {
            // The argument is ignored and null is passed only to fit Branch<T, U>, which then runs
            // ItemBuildUp to attach the child.
            return Branch<T, Object>(arg => (T)BranchCreator(), null);
        }
        
        public override T Branch<T>(String message)
        {
            // The base overload creates the child with new T(); this one uses BranchCreator and
            // then sets only the message.
            return Branch<T, Object>(arg =>
            {
                T branch = (T)BranchCreator();
                
                branch.Message = message;
                
                return branch;
            },
            null);
        }

        public override T Branch<T>(String messageCode, String message)
        {
            return Branch<T, Object>(arg =>
            {
                T branch = (T)BranchCreator();
                branch.MessageCode = messageCode;
                branch.Message = message;

                return branch;
            },
            null);
        }

        public StandardLogEntry Log(String messageCode, String message, LogType logType)
        {
            return Log(messageCode, message, logType, null, null);
        }

        public StandardLogEntry Log(String messageCode, String message, LogType logType, String details)
        {
            return Log(messageCode, message, logType, details, null);
        }

        public StandardLogEntry Log(String messageCode, String message, LogType logType, String details, String technical)
        {
            // The entry is added straight to Content, without ItemBuildUp. The collection's add
            // callback in LogBranch still stamps the parent id, synchronization context and
            // context action on it.
            return AddToLog(new StandardLogEntry(messageCode, message, logType, details, technical));
        }

        protected virtual T AddToLog<T>(T item) where T : LogObjectBase
        {
            Content.Add(item);

            return item;
        }

        public static T GetCurrent<T>()
            where T : LogBranchBase
        {
            // Returns null when no scope for exactly T is active. A branch entered as
            // StandardLogBranch is not found by GetCurrent of a subclass type.
            return LogBranchScope<T>.CurrentLogBranch;
        }

        public virtual LogBranchScope<StandardLogBranch> SetAsCurrentScope()
        {
            // The scope is typed as StandardLogBranch whatever the runtime type is. Dispose the
            // returned object, for example with using, to end it.
            return new LogBranchScope<StandardLogBranch>(this);
        }
    }
}
