/*
 * Keeps items that carry a Guid in a private list and adds lookup, replacement and removal by that
 * Guid on top of the usual collection operations. Every Guid operation goes through the Guid
 * indexer's getter, which scans the list and returns the first item whose Guid matches, or
 * default(T) when none does. Add does not check Guids, so when two items share one, the Guid
 * members only ever see the earlier. Select and FindAll return new collections holding the
 * matching items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pelrovan.Common;

namespace Pelrovan.Common.Collections
{
    [Serializable]
    public class GuidIdentifiableCollection<T> : ICollection<T>
        where T : IGuidIdentifiable
    {
        /// <summary>
        /// The single store behind every member; list order is insertion order until one of the
        /// Sort overloads reorders it.
        /// </summary>
        private List<T> m_lstCollection = new List<T>();

        public T this[int index]
        {
            get { return m_lstCollection[index]; }
        }

        public T this[Guid guid]
        {
            // A linear search; with no match, Find yields default(T), which is null for reference
            // types.
            get { return m_lstCollection.Find(
                           delegate(T itemToSearch)
                           {
                               return itemToSearch.Guid.Equals(guid);
                           }
                       ); }
            // Replaces an item only when one with that Guid already exists; with no match the
            // assignment is silently dropped and nothing is added.
            set {
                    T existingValue = this[guid];
                    // An item equal to default(T), possible when T is a value type, is treated as
                    // absent.
                    if (existingValue != null && ! existingValue.Equals(default(T)))
                    {
                        // IndexOf compares with Equals, so it can land on an earlier item that is
                        // equal to the match even though its Guid differs.
                        int index = m_lstCollection.IndexOf(existingValue);
                        if (index >= 0)
                            m_lstCollection[index] = value;
                    }
                }
        }

        /// <summary>
        /// Removes only the first item with the Guid and returns false when none has it.
        /// </summary>
        public bool Remove(System.Guid guid)
        {
            T objectToRemove = this[guid];
            if (objectToRemove != null && !objectToRemove.Equals(default(T)))
                return m_lstCollection.Remove(objectToRemove);
            return false;
        }

        public void Sort(){
            // Uses the default comparer, so T must implement IComparable; otherwise List.Sort
            // throws InvalidOperationException.
            m_lstCollection.Sort();
        }

        public void Sort(IComparer<T> comparer){
            m_lstCollection.Sort(comparer);
        }

        public void Sort(System.Comparison<T> comparison)
        {
            m_lstCollection.Sort(comparison);
        }

        public GuidIdentifiableCollection<T> Select(string propertyName, object propertyValue)
        {
            // Checked up front so a wrong name fails with ArgumentException before any item is
            // read.
            if (typeof(T).GetProperty(propertyName) == null)
                throw new ArgumentException(string.Format("The Object to query does not contain a Property with name {0}", propertyName), propertyName);

            GuidIdentifiableCollection<T> collTmp = new GuidIdentifiableCollection<T>();
            foreach (var objItem in m_lstCollection)
            {
                // object.Equals compares boxed values by value and lets a null propertyValue match
                // items whose property is null.
                if (object.Equals(typeof(T).InvokeMember(propertyName, BindingFlags.GetProperty, null, objItem, null), propertyValue))
                    collTmp.Add(objItem);
            }
            
            return collTmp;
            
        }

        #region ICollection<T> Members

        #region List helpers

        public void Add(T item)
        {
            m_lstCollection.Add(item);
        }

        public void Clear()
        {
            m_lstCollection.Clear();
        }

        public bool Contains(T item)
        {
            return m_lstCollection.Contains(item);
        }

        public bool Contains(Guid guid)
        {
            T objToSearch = this[guid];
            // Same absence rule as the Guid indexer: a default(T) result counts as not found.
            if (objToSearch != null && !objToSearch.Equals(default(T)))
                return true;
            return false;
        }

        public bool Exists(Predicate<T> predicate)
        {
            return m_lstCollection.Exists(predicate);
        }

        public T Find(Predicate<T> predicate)
        {
            return m_lstCollection.Find(predicate);
        }

        public void RemoveAll(Predicate<T> predicate)
        {
            m_lstCollection.RemoveAll(predicate);
        }

        public void RemoveAt(int index)
        {
            m_lstCollection.RemoveAt(index);
        }

        public bool TrueForAll(Predicate<T> match)
        {
            return m_lstCollection.TrueForAll(match);
        }

        public void ForEach(Action<T> action)
        {
            m_lstCollection.ForEach(action);
        }

        public GuidIdentifiableCollection<T> FindAll(Predicate<T> predicate)
        {
            GuidIdentifiableCollection<T> collTmp = new GuidIdentifiableCollection<T>();
            // The matches keep their list order in the returned collection.
            List<T> lstResult = m_lstCollection.FindAll(predicate);
            foreach (T item in lstResult)
            {
                collTmp.Add(item);
            }

            return collTmp;
            
        }

        #endregion

        public void CopyTo(T[] array, int arrayIndex)
        {
            m_lstCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_lstCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            return m_lstCollection.Remove(item);
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            // The list's enumerator throws InvalidOperationException if the collection is changed
            // while it is in use.
            return m_lstCollection.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_lstCollection.GetEnumerator();
        }

        #endregion
    }
}
