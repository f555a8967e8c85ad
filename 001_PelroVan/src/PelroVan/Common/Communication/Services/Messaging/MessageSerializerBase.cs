/*
 * Provides the shared pieces for reading and writing monitoring messages as XML. The format has a
 * MexPackage root carrying a Schema attribute, MexMetadata/MexInfo headers with Type and Code, and
 * MexMessageContent elements tagged by TypeReference and CodeReference. Derived classes implement
 * Deserialize and use the protected helpers to build documents and to read typed attribute values.
 * Missing, empty or "null" attributes read back as null, 0 or DateTime.MinValue, which matches
 * CreateXmlAttribute writing "null" for null values.
 */
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using System;

namespace Pelrovan.Common.Communication.Services.Messaging
{
    /// <summary>
    /// Abstract class for implementing serialization of data 
    /// comming from monitoring client based on a markup language
    /// </summary>
    public abstract class MessageSerializerBase : IMexFormatSerializer
    {
        #region Fields
        private SynchronizationContext _synchronizationContext;
        #endregion

        #region Public Properties
        public SynchronizationContext SynchronizationContext
        {
            get { return _synchronizationContext; }
            set { _synchronizationContext = value; }
        }
        #endregion

        #region Constructor(s)
        protected MessageSerializerBase() { }
        #endregion

        #region Implementation of IMexFormatSerializer

        public abstract void Deserialize(string message);

        #endregion

        #region Protected Methods
        /// <summary>
        /// Searches every descendant of the package element, not only its direct children, and
        /// yields matches lazily in document order. Both references are compared ignoring case, so
        /// a TypeReference of "Alarm" matches a requested "ALARM".
        /// </summary>
        protected virtual IEnumerable<XmlElement> GetMexMessageContentElements(string typeReference, string codeReference, XmlElement mexPackageElement)
        {
            XmlNodeList mexMessageContentNodeList = mexPackageElement.GetElementsByTagName("MexMessageContent");

            for (int i = 0; i < mexMessageContentNodeList.Count; i++)
            {
                XmlElement mexMessageContent = mexMessageContentNodeList[i] as XmlElement;

                if (mexMessageContent != null)
                {
                    string typeReferenceValue = mexMessageContent.GetAttribute("TypeReference");

                    string codeReferenceValue = mexMessageContent.GetAttribute("CodeReference");

                    if (string.Equals(typeReferenceValue, typeReference, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(codeReferenceValue, codeReference, StringComparison.OrdinalIgnoreCase))
                    {
                        yield return mexMessageContent;
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for a missing, empty or "null" attribute and also for any text int.TryParse
        /// rejects. So "42" gives 42, while "4.2" or "abc" give 0, and callers cannot tell a real
        /// zero from a bad value.
        /// </summary>
        protected virtual int GetIntAttributeValue(string attributeName, XmlElement element)
        {
            if (IsAttributeValueNullValue(attributeName, element))
            {
                return 0;
            }

            if (!element.HasAttribute(attributeName))
            {
                return 0;
            }

            string value = element.GetAttribute(attributeName);

            int intValue = 0;
            int.TryParse(value, out intValue);

            return intValue;
        }

        /// <summary>
        /// Returns null rather than an empty string for a missing or empty attribute, and also for
        /// one whose text is "null" in any case.
        /// </summary>
        protected virtual string GetStringAttributeValue(string attributeName, XmlElement element)
        {
            if (IsAttributeValueNullValue(attributeName, element))
            {
                return null;
            }

            if (!element.HasAttribute(attributeName))
            {
                return null;
            }

            return element.GetAttribute(attributeName);
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture, so the same text can parse differently on
        /// different machines; text it cannot parse yields DateTime.MinValue, the same as a missing
        /// value.
        /// </summary>
        protected virtual DateTime GetDateTimeAttributeValue(string attributeName, XmlElement element)
        {
            if (IsAttributeValueNullValue(attributeName, element))
            {
                return DateTime.MinValue;
            }

            if (!element.HasAttribute(attributeName))
            {
                return DateTime.MinValue;
            }

            DateTime dateVal;
            DateTime.TryParse(element.GetAttribute(attributeName), out dateVal);

            return dateVal;
        }

        /// <summary>
        /// GetAttribute returns an empty string for a missing attribute, so absence, emptiness and
        /// the text "null" in any letter case are all treated alike.
        /// </summary>
        private bool IsAttributeValueNullValue(string attributeName, XmlElement element)
        {
            string value = element.GetAttribute(attributeName);

            if (string.IsNullOrEmpty(value))
            {
                return true;
            }

            if (value.Equals("null", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates the mxl package body
        /// </summary>
        /// <returns>Xml document representing an emitted body</returns>
        protected virtual XmlDocument CreatePackageBody(string emitSchema)
        {
            XmlDocument body = new XmlDocument();

            // emitSchema goes into the markup unescaped, so it must not contain a double quote, <
            // or &, or LoadXml throws XmlException; a null schema gives an empty Schema attribute.
            body.LoadXml(
                string.Format("<?xml version=\"1.0\" encoding=\"utf-8\" ?>" +
                "<MexPackage Schema=\"{0}\"></MexPackage>", emitSchema));

            return body;
        }

        /// <summary>
        /// Creates the Xml element header.
        /// </summary>
        /// <param name="doc">The doc.</param>
        /// <param name="emitType">Type of the emit.</param>
        /// <param name="emitCode">The emit code.</param>
        /// <returns>An Xml element representing the Header of a package element.</returns>
        protected virtual XmlElement CreateMexMetadataElement(XmlDocument doc, string emitType, string emitCode)
        {
            // The returned element is created by doc but not attached to it; the caller must
            // append it.
            XmlElement mexMetadataElement = doc.CreateElement("MexMetadata");

            XmlElement mexInfoElement = doc.CreateElement("MexInfo");

            XmlAttribute typeAttrib = doc.CreateAttribute("Type");
            typeAttrib.Value = emitType;

            XmlAttribute codeAttrib = doc.CreateAttribute("Code");
            codeAttrib.Value = emitCode;

            mexInfoElement.Attributes.Append(typeAttrib);
            mexInfoElement.Attributes.Append(codeAttrib);

            mexMetadataElement.AppendChild(mexInfoElement);

            return mexMetadataElement;
        }

        /// <summary>
        /// Like the metadata element, this content element is returned detached and without
        /// children, and callers append it themselves. Its TypeReference and CodeReference are the
        /// values GetMexMessageContentElements matches on when reading.
        /// </summary>
        protected virtual XmlElement CreateMexPackageContentBody(XmlDocument doc, string typeRef, string codeRef)
        {
            XmlAttribute typeRefAttrib = doc.CreateAttribute("TypeReference");
            typeRefAttrib.Value = typeRef;

            XmlAttribute codeRefAttrib = doc.CreateAttribute("CodeReference");
            codeRefAttrib.Value = codeRef;

            XmlElement contentElement = doc.CreateElement("MexMessageContent");
            contentElement.Attributes.Append(typeRefAttrib);
            contentElement.Attributes.Append(codeRefAttrib);

            return contentElement;
        }

        protected virtual XmlAttribute CreateXmlAttribute(string name, string value, XmlDocument doc)
        {
            XmlAttribute attrib = doc.CreateAttribute(name);
            // Null is written as the literal text "null" so that the Get*AttributeValue readers
            // map it back to null, 0 or MinValue; a genuine string value "null" therefore also
            // reads back as null.
            attrib.Value = value == null ? "null" : value;

            return attrib;
        }
        #endregion
    }
}
