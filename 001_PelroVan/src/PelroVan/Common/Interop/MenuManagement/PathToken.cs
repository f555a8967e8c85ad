/*
 * Describes one step of a menu path: the text of the menu item to find at that level, and whether
 * MenuManager creates it when missing or throws because it must already exist.
 */
namespace Pelrovan.Common.Interop.MenuManagement
{
    public class PathToken
    {
        private string m_text;
        private PathTokenParseStrategy m_parseStrategy;

        public string Text
        {
            get
            {
                return m_text;
            }

            set
            {
                m_text = value;
            }
        }

        public PathTokenParseStrategy ParseStrategy
        {
            get
            {
                return m_parseStrategy;
            }
            set
            {
                m_parseStrategy = value;
            }
        }

        public PathToken(string text, PathTokenParseStrategy parseStrategy)
        {
            m_text = text;
            m_parseStrategy = parseStrategy;
        }

        /// <summary>
        /// Defaults to CreateOnNotFound, so a missing item at this step gets created.
        /// </summary>
        public PathToken(string text)
            : this(text, PathTokenParseStrategy.CreateOnNotFound)
        {
        }
    }
}
