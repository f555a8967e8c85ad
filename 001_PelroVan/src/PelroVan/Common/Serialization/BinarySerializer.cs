/*
 * BinaryFormatter round trip through a byte array or a file.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Pelrovan.Common.Serialization
{
    /// <summary>
    /// The class holds no state, so one instance can serve any number of calls; T is used only to
    /// cast what is read back.
    /// </summary>
    public class BinarySerializer<T>
    {
        public byte[] ToByte(T obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The object and everything it references must be marked [Serializable], or
                // Serialize throws SerializationException.
                new BinaryFormatter().Serialize(stream, obj);
                // ToArray copies only the bytes written, not the stream's whole buffer.
                return stream.ToArray();
            }
        }

        public T DeserializeFromByte(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                // The cast throws InvalidCastException when the bytes hold a type other than T.
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }

        public void ToFile(T obj, string filePath)
        {
            // FileMode.Create replaces an existing file, truncating it first.
            using (FileStream stream = new FileStream(filePath, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        public T DeserializeFromFile(string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
