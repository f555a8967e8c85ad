/*
 * ObservableCollection of log objects that can route every insert, remove, clear and move through
 * a SynchronizationContext and can run callbacks as items come and go. With a context set, the
 * base mutation, and so the CollectionChanged event it raises, runs through a blocking Send, and
 * the callbacks then run on the caller's thread. Setting the context also pushes it into every
 * item the collection holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Pelrovan.Common.Logging
{
    [Serializable]
    public class LogEntityCollection<T> : ObservableCollection<T> where T : LogObjectBase
    {
        /// <summary>
        /// Optional callbacks, where null means no notification. They run after an insert or
        /// removal, for each item before a clear, and once for each item passed to the seeding
        /// constructors.
        /// </summary>
        private Action<T> _onItemAdded;
        private Action<T> _onItemRemoved;
        /// <summary>
        /// True only while MoveItem runs, so that a move is never reported as a removal plus an
        /// addition.
        /// </summary>
        private Boolean _movingItem = false;
        /// <summary>
        /// This field is not serialized, so a deserialized collection starts with no context.
        /// </summary>
        [NonSerialized]
        private SynchronizationContext _synchronizationContext;

        public SynchronizationContext SynchronizationContext 
        {
            get
            {
                return this._synchronizationContext;
            }
            set
            {
                // Only a changed value is propagated, so assigning the same context again leaves
                // the items untouched.
                if (_synchronizationContext != value)
                {
                    _synchronizationContext = value;
                    OnSynchronizationChanged(_synchronizationContext);
                }
            }
        }

        #region Constructors
        public LogEntityCollection()
        {

        }

        public LogEntityCollection(SynchronizationContext synchronizationContext)
        {
            _synchronizationContext = synchronizationContext;
        }

        public LogEntityCollection(Action<T> onItemAdded, Action<T> onItemRemoved)
        {
            _onItemAdded = onItemAdded;
            _onItemRemoved = onItemRemoved;
        }

        public LogEntityCollection(Action<T> onItemAdded, Action<T> onItemRemoved, SynchronizationContext synchronizationContext)
        {
            _onItemAdded = onItemAdded;
            _onItemRemoved = onItemRemoved;
            _synchronizationContext = synchronizationContext;
        }

        /// <summary>
        /// Items passed in here get the added callback once each, in list order, after both
        /// callbacks are stored.
        /// </summary>
        public LogEntityCollection(IEnumerable<T> collection, Action<T> onItemAdded, Action<T> onItemRemoved)
            : base(collection)
        {
            _onItemAdded = onItemAdded;
            _onItemRemoved = onItemRemoved;
            FireItemAddedAction();
        }

        public LogEntityCollection(IEnumerable<T> collection, Action<T> onItemAdded, Action<T> onItemRemoved, SynchronizationContext synchronizationContext)
            : base(collection)
        {
            _onItemAdded = onItemAdded;
            _onItemRemoved = onItemRemoved;
            _synchronizationContext = synchronizationContext;
            FireItemAddedAction();
        }

        public LogEntityCollection(List<T> list, Action<T> onItemAdded, Action<T> onItemRemoved)
            : base(list)
        {
            _onItemAdded = onItemAdded;
            _onItemRemoved = onItemRemoved;
            FireItemAddedAction();
        }

        public LogEntityCollection(List<T> list, Action<T> onItemAdded, Action<T> onItemRemoved, SynchronizationContext synchronizationContext)
            : base(list)
        {
            _onItemAdded = onItemAdded;
            _onItemRemoved = onItemRemoved;
            _synchronizationContext = synchronizationContext;
            FireItemAddedAction();
        }

        private void FireItemAddedAction()
        {
            if(_onItemAdded != null)
            {
                for (Int32 i = 0; i < Items.Count; i++)
                    _onItemAdded(Items[i]);
            }
        }
        #endregion

        #region Public and private methods
        private void OnSynchronizationChanged(SynchronizationContext synchContext)
        {
            for (Int32 i = 0; i < Items.Count; i++)
                Items[i].SynchronizationContext = synchContext;
        }

        /// <summary>
        /// Send blocks until the insertion has run on the context, so the callback below always
        /// sees the item already in the collection.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            try
            {
                if (_synchronizationContext != null)
                    _synchronizationContext.Send(InsertItemEx, new KeyValuePair<Int32, T>(index, item));
                else
                    base.InsertItem(index, item);

                if (!_movingItem && _onItemAdded != null)
                    _onItemAdded(item);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        protected override void RemoveItem(int index)
        {
            // The item is captured before removal because afterwards the index no longer points at
            // it, and the callback must receive the removed item.
            T itemBefore = Items[index];

            if (_synchronizationContext != null)
                _synchronizationContext.Send(RemoveItemEx, index);
            else
                base.RemoveItem(index);

            if (!_movingItem && _onItemRemoved != null)
                _onItemRemoved(itemBefore);
        }

        /// <summary>
        /// The removed callback runs for every item while the items are still present, before the
        /// clear itself.
        /// </summary>
        protected override void ClearItems()
        {
            if (_onItemRemoved != null)
            {
                for (Int32 i = 0; i < Items.Count; i++)
                    _onItemRemoved(Items[i]);
            }

            if (_synchronizationContext != null)
                _synchronizationContext.Send(ClearItemEx, null);
            else
                base.ClearItems();
        }

        /// <summary>
        /// finally resets the flag even if the move throws, so later inserts and removals are
        /// reported again.
        /// </summary>
        protected override void MoveItem(int oldIndex, int newIndex)
        {
            try
            {
                _movingItem = true;

                if (_synchronizationContext != null)
                    _synchronizationContext.Send(MoveItemEx, new KeyValuePair<Int32, Int32>(oldIndex, newIndex));
                else
                    base.MoveItem(oldIndex, newIndex);
            }
            finally
            {
                _movingItem = false;
            }
        }

        /// <summary>
        /// The Ex methods unpack the state object passed through Send and call the base mutation. A
        /// KeyValuePair carries the index and item, or the old and new index, as one argument.
        /// </summary>
        private void InsertItemEx(Object state)
        {
            KeyValuePair<Int32, T> args = (KeyValuePair<Int32, T>)state;
            base.InsertItem(args.Key, args.Value);
        }

        private void RemoveItemEx(Object state)
        {
            base.RemoveItem((Int32)state);
        }

        private void ClearItemEx(Object state)
        {
            base.ClearItems();
        }

        private void MoveItemEx(Object state)
        {
            KeyValuePair<Int32, Int32> args = (KeyValuePair<Int32, Int32>)state;
            base.MoveItem(args.Key, args.Value);
        }
        #endregion
    }
}
