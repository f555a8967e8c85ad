using System;
using System.Net;
using System.Net.Sockets;

namespace Pelrovan.Common.Communication.Network
{
    /// <summary>
    /// This object is used to create a network client to send packages to a stream listener
    /// </summary>
    public class NetworkStreamClient : NetworkStreamerBase, IDisposable
    {
        private TcpClient m_client;
        private IPEndPoint m_remoteEndPoint;
        private int m_clientPort;
        private static string m_namespaceName = "PelroVan.NetService.Network";
        private static string m_className = "NetworkStreamClient";

        private bool m_disposed = false;

        /// <summary>
        /// Used to create a TCP client network streamer
        /// </summary>
        /// <param name="clientPort">The client's TCP port.</param>
        public NetworkStreamClient(int clientPort)
        {
            m_clientPort = clientPort;
            m_client = new TcpClient(new IPEndPoint(Dns.GetHostAddresses(Dns.GetHostName())[0], clientPort));
        }

        /// <summary>
        /// Used to create a TCP client network streamer for sending data to a specific streamer host
        /// </summary>
        /// <param name="clientPort">The client's port number</param>
        /// <param name="remoteHostName">The host name of the remote host</param>
        /// <param name="remotePort">The remote party's port number</param>
        public NetworkStreamClient(int clientPort, string remoteHostName, int remotePort)
            : this(clientPort) {
            IPAddress[] remoteAddresses = Dns.GetHostAddresses(remoteHostName);

            if (remoteAddresses.Length < 1) {

                throw new ArgumentException(string.Format("Could not find an IP Address for the host {0}", remoteHostName), "remoteHostName");
            }

            m_remoteEndPoint = new IPEndPoint(remoteAddresses[0], remotePort);
        }

        /// <summary>
        /// Used to create a TCP client network streamer for sending data to a specific streamer host
        /// </summary>
        /// <param name="clientPort">The client's network port address</param>
        /// <param name="remoteAddress">The remote party's network address</param>
        /// <param name="remotePort">The remote party's port number</param>
        public NetworkStreamClient(int clientPort, IPAddress remoteAddress, int remotePort)
            : this(clientPort) {
            m_remoteEndPoint = new IPEndPoint(remoteAddress, remotePort);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing && m_client != null) {

                    try
                    {
                        m_client.Close();
                    }
                    catch {}
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Sends the given file by path to the remote streamer listener.
        /// </summary>
        /// <param name="fileName">The path to the file.</param>
        /// <returns>True if the file is successfully received by the remote streamer listener.</returns>
        public bool SendFile(string fileName)
        {

            return SendFileData(System.IO.File.ReadAllBytes(fileName), m_remoteEndPoint, fileName);
        }

        /// <summary>
        /// Sends the file by fileName to the specified remote party.
        /// </summary>
        /// <param name="fileName">The path to the file.</param>
        /// <param name="remoteAddress">The remote parties network token.</param>
        /// <param name="remotePort">The remote listener's port address.</param>
        /// <returns>True if the file is received by the remote party.</returns>
        public bool SendFile(string fileName, IPAddress remoteAddress, int remotePort)
        {
            return SendFileData(System.IO.File.ReadAllBytes(fileName), new IPEndPoint(remoteAddress, remotePort), fileName);
        }

        /// <summary>
        /// Sends the fileName to the given remote party
        /// </summary>
        /// <param name="fileName">The path to the target file.</param>
        /// <param name="remoteHostName">The remote party's server hostname.</param>
        /// <param name="remotePort">The remote party's port address.</param>
        /// <returns>True if the file is successfully received by the remote party listener.</returns>
        public bool SendFile(string fileName, string remoteHostName, int remotePort)
        {
            IPAddress[] remoteAddresses = Dns.GetHostAddresses(remoteHostName);

            if (remoteAddresses.Length < 1)
            {
                throw new ArgumentException(string.Format("Could not find any IP Addresses for the specified host {0}", remoteHostName),
                    "remoteHostName");
            }

            return SendFileData(System.IO.File.ReadAllBytes(fileName), new IPEndPoint(remoteAddresses[0], remotePort), fileName);
        }

        /// <summary>
        /// Sends the byte array to the specified remote party for a license key exchange.
        /// </summary>
        /// <param name="buffer">The byte array with the content.</param>
        /// <returns>True if the buffer of bytes is received by the remote party.</returns>
        public bool SendLicense(byte[] buffer)
        {
            return SendLicenseData(buffer, m_remoteEndPoint);
        }

        /// <summary>
        /// Sends the byte array of a license key to the remote party
        /// </summary>
        /// <param name="buffer">The byte array container.</param>
        /// <param name="remoteAddress">The remote party network token address.</param>
        /// <param name="remotePort">The remote party port address.</param>
        /// <returns>True if the buffer is received by the remote party.</returns>
        public bool SendLicenseTo(byte[] buffer, IPAddress remoteAddress, int remotePort)
        {
            return SendLicenseData(buffer, new IPEndPoint(remoteAddress, remotePort));
        }

        /// <summary>
        /// Sends the byte buffer to the remote party for license key exchanges.
        /// </summary>
        /// <param name="buffer">The byte container.</param>
        /// <param name="remoteHostName">The remote parties hostname.</param>
        /// <param name="remotePort">The remote parties network port address.</param>
        /// <returns>True if the buffer is received by the remote party.</returns>
        public bool SendLicenseTo(byte[] buffer, string remoteHostName, int remotePort)
        {
            IPAddress[] remoteAddresses = Dns.GetHostAddresses(remoteHostName);

            if (remoteAddresses.Length < 1)
            {
                throw new ArgumentException(string.Format("Could not find any IP Addresses for the specified host {0}", remoteHostName),
                    "remoteHostName");
            }

            return SendLicenseData(buffer, new IPEndPoint(remoteAddresses[0], remotePort));
            
        }

        private bool SendLicenseData(byte[] buffer, IPEndPoint remoteEndPoint)
        {
            try
            {
                var success = false;

                // A TcpClient connects only once and the stream below closes it, so each send binds
                // a new one to this host's first address in the remote's address family.
                m_client.Close();
                m_client = new TcpClient(new IPEndPoint(Array.Find(Dns.GetHostAddresses(Dns.GetHostName()), a => a.AddressFamily == remoteEndPoint.AddressFamily), m_clientPort));
                m_client.Connect(remoteEndPoint);

                using (NetworkStream ns = m_client.GetStream())
                {
                    //define that we are prepared to receive teh stream
                    byte[] data = GetMessageBytes(StreamProtocolConstants.PrepareStream);

                    //write the prepapre network stre
                    ns.Write(data, 0, data.Length);

                    if (ReadStreamMessage(ns) == StreamProtocolConstants.ReadyMessage)
                    {
                        //send the file type and content to the network and wait for a response
                        ContentTypeStringBuilder contentStringBuilder = new ContentTypeStringBuilder();

                        contentStringBuilder.ContentType = StreamProtocolConstants.ContentType_License;

                        data = GetMessageBytes(contentStringBuilder.ContentTypeString);

                        ns.Write(data, 0, data.Length);

                        //read the message to see if the
                        if (ReadStreamMessage(ns) == StreamProtocolConstants.OkMessage)
                        {
                            //send the byte array.
                            ns.Write(buffer, 0, buffer.Length);

                            //read the message to see if the
                            if (ReadStreamMessage(ns) == StreamProtocolConstants.OkMessage)
                            {
                                success = true;
                            }
                        }
                    }
                }

                return success;
            }
            catch (PelroVanException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string message = string.Format("Unable to send the message to the specified remote party {0}", remoteEndPoint.Address.ToString());
                throw new PelroVanException(m_namespaceName, m_className, "SendLicenseData", message, ex.Message, ex);
            }
        }

        /// <summary>
        /// Sends the file using the given byte buffer, designation ip end point and the file name
        /// </summary>
        /// <param name="buffer">The buffer containing the file.</param>
        /// <param name="remoteEndPoint">The remote address end point of the target destination.</param>
        /// <param name="fileName">The file path.</param>
        /// <returns>True if the file designation confirms receipt.</returns>
        private bool SendFileData(byte[] buffer, IPEndPoint remoteEndPoint, string fileName)
        {
            try
            {
                var success = false;

                // A TcpClient connects only once and the stream below closes it, so each send binds
                // a new one to this host's first address in the remote's address family.
                m_client.Close();
                m_client = new TcpClient(new IPEndPoint(Array.Find(Dns.GetHostAddresses(Dns.GetHostName()), a => a.AddressFamily == remoteEndPoint.AddressFamily), m_clientPort));
                m_client.Connect(remoteEndPoint);

                using (NetworkStream ns = m_client.GetStream())
                {
                    //define that we are prepared to receive teh stream
                    byte[] data = GetMessageBytes(StreamProtocolConstants.PrepareStream);

                    //write the prepapre network stre
                    ns.Write(data, 0, data.Length);

                    if (ReadStreamMessage(ns) == StreamProtocolConstants.ReadyMessage)
                    {
                        //send the file type and content to the network and wait for a response
                        ContentTypeStringBuilder contentStringBuilder = new ContentTypeStringBuilder();

                        contentStringBuilder.ContentType = StreamProtocolConstants.ContentType_File;
                        contentStringBuilder.ContentName = fileName;

                        data = GetMessageBytes(contentStringBuilder.ContentTypeString);

                        ns.Write(data, 0, data.Length);

                        //read the message to see if the
                        if (ReadStreamMessage(ns) == StreamProtocolConstants.OkMessage)
                        {
                            //send the byte array.
                            ns.Write(buffer, 0, buffer.Length);

                            //read the message to see if the listener received the file
                            if (ReadStreamMessage(ns) == StreamProtocolConstants.OkMessage)
                            {
                                success = true;
                            }
                        }
                    }
                }

                return success;
            }
            catch (PelroVanException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string message = string.Format("Unable to send the message to the specified remote party {0}", remoteEndPoint.Address.ToString());
                throw new PelroVanException(m_namespaceName, m_className, "SendFileData", message, ex.Message, ex);
            }
        }
    }
}
