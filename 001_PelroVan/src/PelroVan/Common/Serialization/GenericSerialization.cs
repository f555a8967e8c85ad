/*
 * XmlSerializer round trips to strings and files. Serializing works from the object's run-time type,
 * so an abstract base such as SerializableClass<T> can hand itself in; reading uses T.
 */
using System.IO;
using System.Xml.Serialization;

namespace Pelrovan.Common.Serialization
{
    public static class GenericSerialization<T>
    {
        public static string Serialize(T obj)
        {
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T Deserialize(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        public static void SerializeToFile(T obj, string filePath)
        {
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
            }
        }

        public static T DeserializeFromFile(string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
