/*
 * Builds, fills, searches and empties an ObservableCollection<T> using only its public members.
 * Every change goes through Add or RemoveAt, so each raises its own CollectionChanged notification
 * rather than one Reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Collections.ObjectModel
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> sequence)
        {
            if (sequence == null)
            {
                throw new ArgumentNullException("sequence");
            }

            // The constructor copies the sequence's items into a new collection, so later changes
            // to the source are not seen.
            return new ObservableCollection<T>(sequence);
        }

        /// <summary>
        /// Adds the elements of the specified collection to the end of the ObservableCollection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <param name="collection"></param>
        public static void AddRange<T>(this ObservableCollection<T> instance, IEnumerable<T> collection)
        {
            // Each Add raises its own CollectionChanged and PropertyChanged events, so adding 100
            // items notifies bound views 100 times; a null collection throws when enumerated.
            foreach (var i in collection)
                instance.Add(i);
        }

        /// <summary>
        /// Searches for an element that matches the conditions defined by the specified predicate, 
        /// and returns the zero-based index of the first occurrence within the entire ObservableCollection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="instance"></param>
        /// <param name="match"></param>
        /// <returns></returns>
        public static int FindIndex<T>(this ObservableCollection<T> instance, Predicate<T> predicate)
        {
            // The result stays -1 when nothing matches or the collection is empty; e.g. items [5,
            // 8, 8] with predicate x == 8 give 1, the first match.
            int result = -1;

            int index = 0;
            foreach (var item in instance)
            {
                if (predicate(item))
                {
                    result = index;
                    break;
                }

                index++;
            }

            return result;
        }

        ///  <summary>
        ///  Clears the collection instance and forces the ObservableCollection to raise its CollectionChanged event by calling the RemoveAt function.
        ///  <para>
        /// This method is essential whereby each of the collection items are bound to a UI component for e.g. in a DataGrid control which uses an EntityCollection of <paramref name="entity"/>.
        /// In such a scenario is the ObservableCollection{entity} loadidng or reloading a collection of data or entities into the ObservableCollection{entity}'s <paramref name="instance"/>. As a result
        /// of loading or reloading of entites into the collection, the CollectionChanged event is raised which the CollectionView intercepts and forces the DataGrid to refresh itself, invoking the
        /// virtual methods OnItemsSourceChanged and OnItemsChanged.
        /// </para>
        ///  </summary>
        ///  <typeparam name="T"></typeparam>
        ///  <param name="instance"></param>
        public static void ClearAndRaiseCollectionChangedEvents<T>(this ObservableCollection<T> instance)
        {
            // Removes from the last index down to 0 so no remaining item shifts and each Remove
            // notification carries the index the item had; e.g. with 3 items, indexes 2, 1 and 0
            // are removed in turn. Unlike Clear, which raises a single Reset, listeners receive
            // one Remove per item.
            for (int i = instance.Count - 1; i >= 0; i--)
            {
                instance.RemoveAt(i);
            }
        }
    }
}
