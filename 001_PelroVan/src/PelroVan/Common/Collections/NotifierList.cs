/*
 * A list that raises ListChanged whenever an item is added, removed, replaced or the list is cleared.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Pelrovan.Common.Collections
{
    public class NotifierList<T> : Collection<T>
    {
        /// <summary>
        /// Handlers run after the base collection has changed, so they see the new contents.
        /// ListChangedEventArgs carries the change type and the index involved.
        /// </summary>
        public event ListChangedEventHandler ListChanged;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            // Add reaches here with the index equal to the old Count; on an insert, the items
            // after the index have moved up by one.
            OnListChanged(ListChangedType.ItemAdded, index);
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            OnListChanged(ListChangedType.ItemChanged, index);
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            // The index is where the removed item used to be and no longer names it.
            OnListChanged(ListChangedType.ItemDeleted, index);
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            // A reset carries -1 because no single position applies.
            OnListChanged(ListChangedType.Reset, -1);
        }

        protected virtual void OnListChanged(ListChangedType type, int index)
        {
            // Copying the delegate into a local before the null check keeps a handler that another
            // thread removes in between from causing a null call.
            ListChangedEventHandler handler = ListChanged;
            if (handler != null)
            {
                handler(this, new ListChangedEventArgs(type, index));
            }
        }
    }
}
