/*
 * A thread-safe queue that raises ItemEnqued after an item is enqueued.
 */
using System;
using System.Collections.Generic;

namespace Pelrovan.Common.Collections
{
    public class NotifierQueue<T>
    {
        /// <summary>
        /// The queue is both the storage and the lock object; every access to it goes through
        /// lock(m_queue).
        /// </summary>
        private readonly Queue<T> m_queue = new Queue<T>();

        public event EventHandler<GenericEventArgs<T>> ItemEnqued;

        public int Count
        {
            get { lock (m_queue) { return m_queue.Count; } }
        }

        public void Enqueue(T item)
        {
            lock (m_queue)
            {
                m_queue.Enqueue(item);
            }

            // The event is raised outside the lock, so handlers can call Dequeue or Count without
            // deadlocking. Another thread may already have taken the item, but the event args
            // carry it.
            EventHandler<GenericEventArgs<T>> handler = ItemEnqued;
            if (handler != null)
            {
                handler(this, new GenericEventArgs<T>(item));
            }
        }

        public T Dequeue()
        {
            lock (m_queue)
            {
                // Queue<T>.Dequeue throws InvalidOperationException when the queue is empty.
                return m_queue.Dequeue();
            }
        }
    }
}
