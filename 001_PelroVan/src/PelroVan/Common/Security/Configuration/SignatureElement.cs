/*
 * Defines a configuration element whose RSAKeyValue comes from the element's inner XML rather than
 * from an attribute. The overridden DeserializeElement stores the ReadInnerXml text verbatim.
 */
using System.Configuration;
using System.Xml;

namespace Pelrovan.Common.Security.Configuration
{
    public class SignatureElement : ConfigurationElement
    {
        [ConfigurationProperty("RSAKeyValue", IsRequired=true)]
        public string RSAKeyValue
        {
            get { return (string)this["RSAKeyValue"]; }
            set { this["RSAKeyValue"] = value; }
        }

        protected override void DeserializeElement(System.Xml.XmlReader reader, bool serializeCollectionKey)
        {
            string s = reader.ReadInnerXml();
            this.RSAKeyValue = s;
        }
    }
}
