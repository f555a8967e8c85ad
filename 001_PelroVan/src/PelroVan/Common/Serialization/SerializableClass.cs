using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Pelrovan.Common.Serialization;
using System.Xml;

namespace PelroVan.Common.Serialization
{
	/// <summary>
	/// Base class for Serializable classes
	/// </summary>
	[Serializable()]
	public abstract class SerializableClass<T>
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public SerializableClass()
		{
		}

		/// <summary>
		/// Serialize object to XML
		/// </summary>
		/// <returns>XML String</returns>
		public string XmlSerialize()
		{
			return GenericSerialization<SerializableClass<T>>.Serialize(this);
		}

		/// <summary>
		/// DeSerialize XML into object
		/// </summary>
		/// <param name="xml">XML String</param>
		/// <returns>Object</returns>
		public static T XmlDeserialize(string xml)
		{
			return GenericSerialization<T>.Deserialize(xml);
		}

        /// <summary>
        /// DeSerialize XML into object
        /// </summary>
        /// <param name="filePath">XML File path</param>
        /// <returns>Object</returns>
        public static T XmlDeserializeFromFile(string filePath)
        {
            return GenericSerialization<T>.DeserializeFromFile(filePath);
        }

        /// <summary>
        /// Serialize object to XML file
        /// </summary>
        /// <param name="filePath">XML File path</param>
        public void XmlSerializeToFile(string filePath)
        {
            GenericSerialization<SerializableClass<T>>.SerializeToFile(this, filePath);
        }

		/// <summary>
		/// Serialize object to SOAP-XML
		/// </summary>
		/// <returns>XML String</returns>
		public string SoapSerialize(Encoding encodingType)
		{
			SoapSerializer<SerializableClass<T>> soapSerializer = new SoapSerializer<SerializableClass<T>>();
			return soapSerializer.Serialize(this, encodingType);
		}

		/// <summary>
		/// DeSerialize SOAP-XML into object
		/// </summary>
		/// <param name="xml">XML String</param>
		/// <returns>Object</returns>
		public static T SoapDeserialize(string xml, Encoding encodingType)
		{
			SoapSerializer<T> soapSerializer = new SoapSerializer<T>();
			return soapSerializer.Deserialize(xml, encodingType);
		}

		/// <summary>
		/// Serialize Binary
		/// </summary>
		public byte[] BinarySerializeToByte()
		{
			BinarySerializer<SerializableClass<T>> binarySerializer = new BinarySerializer<SerializableClass<T>>();
			return binarySerializer.ToByte(this);
		}

		/// <summary>
		/// Deserialize Binary
		/// </summary>
		public static T BinaryDeserialize(byte[] bytes)
		{
			BinarySerializer<T> binarySerializer = new BinarySerializer<T>();
			return binarySerializer.DeserializeFromByte(bytes);
			
		}

		public void BinarySerializeToFile(string filePath)
		{
			BinarySerializer<SerializableClass<T>> binarySerializer = new BinarySerializer<SerializableClass<T>>();
			binarySerializer.ToFile(this, filePath);
		}

		public static T BinaryDeserializeFromFile(string filePath)
		{
			BinarySerializer<T> binarySerializer = new BinarySerializer<T>();
			return binarySerializer.DeserializeFromFile(filePath);
		}

		/// <summary>
		/// Serializes object to file using DataContractSerializer
		/// </summary>
		/// <param name="filePath"></param>
        /// <param name="knownTypes"></param>
		public void SerializeContractToFile(string filePath, List<Type> knownTypes)
		{
		  using (FileStream writer = new FileStream(filePath, FileMode.Create))
		  {
              DataContractSerializer serializer = new DataContractSerializer(typeof(SerializableClass<T>), knownTypes);
              serializer.WriteObject(writer, this);
          }
		}

        /// <summary>
		/// Serializes object to a stream using DataContractSerializer
        /// </summary>
        /// <param name="stream"></param>
		/// <param name="knownTypes"></param>
        public void SerializeContractToStream(Stream stream, List<Type> knownTypes)
        {
                DataContractSerializer serializer = new DataContractSerializer(typeof(SerializableClass<T>), knownTypes);
                serializer.WriteObject(stream, this);
        }

        /// <summary>
        /// Serializes object to string format
        /// </summary>
        public string SerializeContractToString(List<Type> knownTypes)
        {
            using (MemoryStream serializerStream = new MemoryStream())
            {
                  DataContractSerializer serializer = new DataContractSerializer(typeof(SerializableClass<T>), knownTypes);
                  serializer.WriteObject(serializerStream, this);

                byte[] buffer = new byte[1024];
                Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();
                char[] chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(buffer.Length)];
                StringBuilder sbOut = new StringBuilder();
                int amtRead = 0;

                serializerStream.Position = 0;
                do
                {
                    amtRead = serializerStream.Read(buffer, 0, buffer.Length);
                    sbOut.Append(chars, 0, decoder.GetChars(buffer, 0, amtRead, chars, 0));


                } while (serializerStream.Position < serializerStream.Length);

                return sbOut.ToString();
            }
        }


        public static T DeserializeContractFromFile(string filePath, List<Type> knownTypes)
        {
            // Deserialize the object
            using (FileStream reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlDictionaryReader xreader = XmlDictionaryReader.CreateTextReader(reader, new XmlDictionaryReaderQuotas());
                DataContractSerializer serializer = new DataContractSerializer(typeof(SerializableClass<T>), knownTypes);
                T res = (T)serializer.ReadObject(xreader, false);
                xreader.Close();
                return res;
            }
        }
	}
}
