/*
 * SoapFormatter round trip through a string in the given encoding.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;

namespace Pelrovan.Common.Serialization
{
    public class SoapSerializer<T>
    {
        public string Serialize(T obj, Encoding encoding)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new SoapFormatter().Serialize(stream, obj);
                return encoding.GetString(stream.ToArray());
            }
        }

        public T Deserialize(string xml, Encoding encoding)
        {
            using (MemoryStream stream = new MemoryStream(encoding.GetBytes(xml)))
            {
                return (T)new SoapFormatter().Deserialize(stream);
            }
        }
    }
}
