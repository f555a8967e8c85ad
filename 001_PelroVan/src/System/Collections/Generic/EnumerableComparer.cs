/*
 * Compares two sequences element by element, in lexicographic order, using a supplied or default
 * element comparer; NaturalOrderBy uses it to order split-up strings.
 */
using System.Collections.Generic;

namespace System.Collections.Generic
{
    public class EnumerableComparer<T> : IComparer<IEnumerable<T>>
    {
        private IComparer<T> comp;

        public EnumerableComparer()
        {
            comp = Comparer<T>.Default;
        }

        public EnumerableComparer(IComparer<T> comparer)
        {
            comp = comparer;
        }

        /// <summary>
        /// The first unequal pair decides, and a sequence that runs out first is smaller, so [1, 2]
        /// &lt; [1, 2, 3] and [1, 3] &gt; [1, 2, 9]. Both enumerators are disposed afterwards.
        /// </summary>
        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            using (IEnumerator<T> e1 = x.GetEnumerator())
            using (IEnumerator<T> e2 = y.GetEnumerator())
            {
                while (true)
                {
                    bool xHasItem = e1.MoveNext();
                    bool yHasItem = e2.MoveNext();
                    if (!(xHasItem || yHasItem))
                        return 0;
                    if (!xHasItem)
                        return -1;
                    if (!yHasItem)
                        return 1;
                    var compResult = comp.Compare(e1.Current, e2.Current);
                    if (compResult != 0)
                        return compResult;
                }
            }
        }
    }
}
