/*
 * Non-extension helpers that build XML elements and attributes and read their values as typed
 * data. The readers go through the Value<T> and ValueOrDefault<T> extensions, so they share the
 * same conversion rules and the "x:Null" marker that CreateAttribute writes for null content.
 */
using System;
using System.Xml.Linq;

namespace System.Xml.Linq
{
    /// <summary>
    /// Helper functions for creating various element types within the XML as strongly typed objects.
    /// </summary>
    public static class XAttributeHelper
    {
		public static XAttribute CreateAttribute(string attributeName, object content)
		{
			if (content == null)
			{
				// Writes the marker string that the typed readers map back to null, so a null
				// saved here reads back as null for reference and nullable types.
				return new XAttribute(attributeName, "x:Null");
			}

			return new XAttribute(attributeName, content);
		}

        public static T GetAttributeValue<T>(XElement owner, string attributeName)
        {
            var attribute = owner.Attribute(attributeName);
            if (attribute == null)
            {
                // A missing attribute is reported by its name before any conversion is tried.
                throw new NullReferenceException(
                    string.Format("An attribute with the name '{0}' could not be found.", attributeName)
                );
            }

            return attribute.Value<T>();
        }
    }

    /// <summary>
    /// Helper functions for creating various element types within the XML as strongly typed objects.
    /// </summary>
    public static class XElementHelper
    {
        public static XElement CreateElement(string elementName, object content)
        {
            if (content == null)
            {
                // Null content gives an empty element, which ValueOrDefault reads as default(T).
                return new XElement(elementName);
            }

            return new XElement(elementName, content);
        }

        public static XElement CreateElement(string elementName, string content)
        {
            if (content == null)
            {
                return new XElement(elementName);
            }

            // String content is wrapped in CDATA so markup characters stay as text.
            return new XElement(elementName, new XCData(content));
        }

        public static T GetElementValue<T>(XElement owner, string elementName)
        {
            var element = owner.Element(elementName);
            if (element == null)
            {
                throw new NullReferenceException(
                    string.Format("An element with the name '{0}' could not be found.", elementName)
                );
            }

            return element.Value<T>();
        }

        public static T GetElementValueOrDefault<T>(XElement owner, string elementName)
        {
            // A missing element gives null from Element, which ValueOrDefault turns into
            // default(T) instead of throwing.
            return owner.Element(elementName).ValueOrDefault<T>();
        }
    }
}
