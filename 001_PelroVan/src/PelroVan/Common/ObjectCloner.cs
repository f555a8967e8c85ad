/*
 * Deep-copies an object by writing it to an in-memory stream with BinaryFormatter and reading it
 * back, so the copy shares no serialized objects with the source.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Pelrovan.Common
{
    public static class ObjectCloner
    {
        public static T DeepClone<T>(T itemToClone)
        {
            // Only the declared type T is checked; any member in the object graph that is not
            // serializable still makes Serialize throw.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable", "itemToClone");
            }
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter(null,
                    new StreamingContext(StreamingContextStates.Clone));
                formatter.Serialize(ms, itemToClone);
                // Rewinds to the start, because Serialize leaves the position at the end, where
                // Deserialize would find nothing to read.
                ms.Seek(0, SeekOrigin.Begin);
                return (T) formatter.Deserialize(ms);
            }
        }
    }
}
