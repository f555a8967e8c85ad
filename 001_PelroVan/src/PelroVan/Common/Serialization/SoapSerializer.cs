/*
 * SoapFormatter round trip through a string: the formatter writes and reads UTF-8, and the text
 * passes through the given encoding.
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
                return encoding.GetString(Encoding.Convert(Encoding.UTF8, encoding, stream.ToArray()));
            }
        }

        public T Deserialize(string xml, Encoding encoding)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.Convert(encoding, Encoding.UTF8, encoding.GetBytes(xml))))
            {
                return (T)new SoapFormatter().Deserialize(stream);
            }
        }
    }
}
