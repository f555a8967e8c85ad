/*
 * A log branch that holds its children in a collection whose two callbacks attach and detach them.
 * Attaching gives a child this branch's Id as ParentId, its synchronization context and its
 * context action, and then runs that action on it. Every child built through ItemBuildUp and every
 * item passed to Log lands in this collection. Changes to the synchronization context are
 * forwarded to the collection.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace Pelrovan.Common.Logging
{
    [Serializable]
    [DataContract]
    public abstract class LogBranch : LogBranchBase
    {
        private LogEntityCollection<LogObjectBase> _content;

        public LogEntityCollection<LogObjectBase> Content
        {
            get { return _content; }
        }

        protected LogBranch()
        {
            ContentCollectionInitialization();
        }

        protected LogBranch(String heading)
            : this()
        {
            this.Message = heading;
            LogItemType = LogItemTypes.LogItemType_Branch;
        }

        private void ContentCollectionInitialization()
        {
            // The first callback hands the child this branch's context and Id, then invokes the
            // context action on the child if there is one. The second clears the context and
            // action, detaching the child.
            _content = new LogEntityCollection<LogObjectBase>(
                (c) =>
                {
                    c.SynchronizationContext = this.SynchronizationContext;
                    c.LogContextAction = LogContextAction;
                    c.ParentId = Id;
                    if(LogContextAction != null)
                        LogContextAction(c);
                },
                (c) =>
                {
                    c.SynchronizationContext = null;
                    c.LogContextAction = null;
                },
                this.SynchronizationContext);
        }

        protected override void OnDeserialized(StreamingContext streamingContext)
        {
            base.OnDeserialized(streamingContext);
            // Serializers do not run constructors, so the collection and its callbacks are rebuilt
            // here as a new, empty collection.
            ContentCollectionInitialization();
        }

        protected override void ItemBuildUp(LogObjectBase item)
        {
            base.ItemBuildUp(item);

            // This is how every Branch overload ends up storing the child in Content.
            AddToLog(item);
        }

        
        public virtual T Log<T>(T logItem) where T : LogObjectBase
        {
            return AddToLog(logItem);
        }
               
        protected T AddToLog<T>(T logItem) where T : LogObjectBase
        {
            _content.Add(logItem);

            return logItem;
        }

        protected override void OnSynchronizationContextChanged(System.Threading.SynchronizationContext synchronizationContext)
        {
            base.OnSynchronizationContextChanged(synchronizationContext);

            // Skips forwarding while _content is still unset.
            if (_content != null)
                _content.SynchronizationContext = synchronizationContext;
        }
    }
}
