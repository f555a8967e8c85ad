namespace Pelrovan.Common.Interop.MenuManagement
{
    public class PathToken
    {
        private string m_text;
        private PathTokenParseStrategy m_parseStragety;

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
                return m_parseStragety;
            }
            set
            {
                m_parseStragety = value;
            }
        }

        public PathToken(string text, PathTokenParseStrategy parseStrategy)
        {
            m_text = text;
            m_parseStragety = parseStrategy;
        }

        public PathToken(string text)
            : this(text, PathTokenParseStrategy.CreateOnNotFound)
        {
        }
    }
}
