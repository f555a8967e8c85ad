/*
 * Stores two independently settable values of any types and shows only the second one as its text.
 */
namespace Pelrovan.Common
{
    /// <summary>
    /// Generic class MetadataPair
    /// this class stores two values and allows access through two
    /// properties, with full intellisense support.
    /// </summary>
    ///
    public class MetadataPair<T, U> 
    {
        private T m_tItem;
        private U m_uItem;

        /// <summary>
        /// First item of pair.
        /// </summary>
        public T TItem
        {
            get { return m_tItem; }
            set { m_tItem = value; }
        }
    
        /// <summary>
        /// Second item of pair.
        /// </summary>
        public U UItem
        {
            get { return m_uItem; }
            set { m_uItem = value; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MetadataPair()
        {
        }

        /// <summary>
        /// The values of the two members can be set through parameters.
        /// </summary>
        public MetadataPair(T tItem, U uItem)
        {
            m_tItem  = tItem;
            m_uItem  = uItem;
        }

        /// <summary>
        /// Called to get the contents of the pair.
        /// </summary>
        /// <returns>A string that represents the second item of the pair.</returns>
        public override string ToString() 
        {
            // For a non-nullable value type U this test is always true. For a reference or
            // nullable U, a missing value gives an empty string instead of a
            // NullReferenceException. TItem never appears in the text.
            if (m_uItem != null)
				return m_uItem.ToString();
            return(string.Empty);
        }
    }
}
