/*
 * Reads and writes a content-type string made of Name=Value; pairs and exposes its ContentType and
 * ContentName entries as properties. Setting ContentTypeString marks both cached values stale, and
 * each getter re-parses the string once and caches the result until the string is replaced again.
 * Setting a property updates both the cache and the underlying string, so ToString and
 * ContentTypeString reflect the change. Failures other than PelroVanException are wrapped in a
 * PelroVanException that names this class and the failing method.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Pelrovan.Common.Communication.Network
{    
    internal class ContentTypeStringBuilder
    {
        private static string m_namespaceName = "PelroVan.NetService.Network";
        private static string m_className = "ContentTypeStringBuilder";

        private string m_contentType;
        /// <summary>
        /// True when m_contentType may no longer match m_contentTypeString and must be read again
        /// on the next get.
        /// </summary>
        private bool m_runContentTypePropCheck;

        private string m_contentName;
        private bool m_runContentNamePropCheck;

        private string m_contentTypeString;

        /// <summary>
        /// Gets or sets the Content Type.
        /// </summary>
        public string ContentType
        {
            get
            {
                if (m_runContentTypePropCheck)
                {
                    // When the string has no ContentType entry, this caches an empty string, not
                    // null.
                    m_contentType = GetPropertyValue("ContentType");
                }

                m_runContentTypePropCheck = false;
                return m_contentType;
            }
            set
            {
                m_contentType = value;
                UpdatePropertyValue("ContentType", value);
                // The flag is cleared because the value just written into the string is already
                // the cached one.
                m_runContentTypePropCheck = false;
            }
        }

        /// <summary>
        /// Gets or sets the Content Name.
        /// </summary>
        public string ContentName
        {
            get
            {          
                if (m_runContentNamePropCheck)
                {
                    m_contentName = GetPropertyValue("ContentName");
                }

                m_runContentNamePropCheck = false;

                return m_contentName;
            }
            set
            {
                m_contentName = value;
                UpdatePropertyValue("ContentName", value);
                m_runContentNamePropCheck = false;
            }
        }

        /// <summary>
        /// Gets or sets the ContentType string.
        /// </summary>
        public string ContentTypeString
        {
            get
            {
                return m_contentTypeString;
            }
            set
            {
                m_contentTypeString = value;
                m_runContentNamePropCheck = true;
                m_runContentTypePropCheck = true;
            }
        }

        /// <summary>
        /// The constructor class for ContentTypeStringBuilder.
        /// </summary>
        /// <param name="contentTypeString"></param>
        internal ContentTypeStringBuilder(string contentTypeString)
            : this()
        {
            // this() has already set both check flags, so the first property read parses the given
            // string.
            m_contentTypeString = contentTypeString;
        }

        internal ContentTypeStringBuilder()
        {
            m_contentTypeString = string.Empty;
            m_runContentTypePropCheck = true;
            m_runContentNamePropCheck = true;
        }

        /// <summary>
        /// ToString() definition.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return m_contentTypeString;
        }

        /// <summary>
        /// Finds the name anywhere in the string, ignoring case, then takes the text after the next
        /// '=' up to the next ';' or to the end. For "ContentType=File;ContentName=a.txt;",
        /// ContentType is found at 0, ';' at 16 and '=' at 11, so the substring from 12 with length
        /// 4 gives "File". An empty string or an absent name gives an empty string.
        /// </summary>
        private string GetPropertyValue(string property)
        {
            try
            {
                if (string.IsNullOrEmpty(m_contentTypeString) == true)
                {
                    return string.Empty;
                }

                int propStartIndex = m_contentTypeString.IndexOf(property, StringComparison.InvariantCultureIgnoreCase);

                if (propStartIndex > -1)
                {
                    int propEndIndex = m_contentTypeString.IndexOf(";", propStartIndex);

                    string returnValue = string.Empty;
                    if (propEndIndex > -1)
                    {
                        int valueStartIndex = m_contentTypeString.IndexOf("=", propStartIndex) + 1;
                        returnValue = m_contentTypeString.Substring(valueStartIndex, propEndIndex - valueStartIndex);
                    }
                    else
                    {
                        int valueStartIndex = m_contentTypeString.IndexOf("=", propStartIndex) + 1;
                        returnValue = m_contentTypeString.Substring(valueStartIndex, m_contentTypeString.Length - valueStartIndex);
                    }

                    return returnValue;
                }

                return string.Empty;
            }
            catch (PelroVanException pbe)
            {
                throw pbe;
            }
            catch (Exception e)
            {
                string errMessage = string.Format("Unable to get the value of the Property {0}", property);
                PelroVanException pbe = new PelroVanException(m_namespaceName, m_className,
                    "GetPropertyValue", errMessage, e.Message, e);
                throw pbe;
            }
        }

        /// <summary>
        /// Rewrites the entry for the name in place or adds one. With an empty string the result is
        /// "Name=Value;". If the name exists and a ';' follows it, the text from the name up to
        /// that ';' is replaced. For example, setting ContentType to License in
        /// "ContentType=File;ContentName=a;" removes 16 characters and inserts
        /// "ContentType=License", giving "ContentType=License;ContentName=a;". If the name is the
        /// last entry without a ';', the text from the name to the end becomes "Name=Value;". If the
        /// name is absent, "Name=Value;" is appended, after a ';' if the string does not end in one.
        /// </summary>
        private void UpdatePropertyValue(string property, string value)
        {
            try
            {
                if (string.IsNullOrEmpty(m_contentTypeString) == true)
                {
                    m_contentTypeString = string.Format("{0}={1};", property, value);
                }
                else
                {
                    int nameStartIndex = m_contentTypeString.IndexOf(property, StringComparison.InvariantCultureIgnoreCase);

                    if (nameStartIndex > -1)
                    {
                        int nameEndIndex = m_contentTypeString.IndexOf(";", nameStartIndex);

                        if (nameEndIndex > -1)
                        {
                            StringBuilder sb;
                            sb = new StringBuilder(m_contentTypeString);
                            sb.Remove(nameStartIndex, nameEndIndex - nameStartIndex);                            
                            sb.Insert(nameStartIndex, string.Format("{0}={1}", property, value));

                            m_contentTypeString = sb.ToString();                            
                        }
                        else
                        {
                            m_contentTypeString = m_contentTypeString.Substring(0, nameStartIndex) + string.Format("{0}={1};", property, value);
                        }
                    }
                    else
                    {
                        m_contentTypeString = m_contentTypeString + (m_contentTypeString.EndsWith(";") ? "" : ";") + string.Format("{0}={1};", property, value);
                    }
                }
            }
            catch (PelroVanException pbe)
            {
                throw pbe;
            }
            catch (Exception e)
            {
                // The message carries both the property and the attempted value, and the original
                // exception is kept as the inner exception.
                string errMessage = string.Format("Unable to update the property value {0} for the property {1}", value, property);
                PelroVanException pbe = new PelroVanException(m_namespaceName, m_className,
                    "UpdatePropertyValue", errMessage, e.Message, e);
                throw pbe;
            }
           
        }
    }
}
