using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace Pelrovan.Common.Communication.Network
{
    /// <summary>
    /// Base implementation for basic network communication
    /// </summary>
    public abstract class NetworkStreamerBase
    {
        /// <summary>
        /// Gets the network message bytes.
        /// </summary>
        /// <param name="message">The message to convert to bytes.</param>
        /// <returns>An array of bytes</returns>
        protected virtual byte[] GetMessageBytes(string message)
        {
            return Encoding.UTF8.GetBytes(message);
        }

        /// <summary>
        /// Reads the string from the network stream.
        /// </summary>
        /// <param name="ns">The ns.</param>
        /// <returns></returns>
        protected virtual string ReadStreamMessage(NetworkStream ns)
        {
            if (!ns.CanRead)
            {
                throw new System.IO.IOException("The current NetworkStream does not support reading");
            }

            byte[] buffer = new byte[1024];

            StringBuilder messageBuilder = new StringBuilder();

            // The decoder keeps a character split between two reads until its last bytes arrive.
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[buffer.Length];

            int numRead = 0;

            do
            {
                numRead = ns.Read(buffer, 0, buffer.Length);

                messageBuilder.Append(chars, 0, decoder.GetChars(buffer, 0, numRead, chars, 0));
            }
            while (ns.DataAvailable);

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Reads the stream bytes.
        /// </summary>
        /// <param name="ns">The current network stream object to read from</param>
        /// <returns>A byte array representing the data written to the network stream</returns>
        protected virtual byte[] ReadStreamBytes(NetworkStream ns)
        {
            if (!ns.CanRead)
            {
                throw new System.IO.IOException("The current NetworkStream does not support reading");
            }

            byte[] buffer = new byte[1024];

            List<byte> listBytes = new List<byte>();

            do
            {
                int numRead = ns.Read(buffer, 0, buffer.Length);

                listBytes.AddRange(new ArraySegment<byte>(buffer, 0, numRead));
            }
            while (ns.DataAvailable);

            return listBytes.ToArray();
        }
    }
}
