using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Pelrovan.Common.Communication.Network
{
    /// <summary>
    /// Used to send data to discovery clients. The server will listen for incoming requests.  When a request is received,
    /// it looks for the protocol recognized by this class and invokes the BroadcastReceived event for retrieving the payload
    /// and then sends the payload back to the discovery client.
    /// </summary>
    public class DiscoveryServer : IDisposable
    {
        private Socket m_socket;
        private int m_port;
        private int _bufferSize = 2048;
        private Thread m_thread;

        private static string m_namespaceName = "PelroVan.NetService.Network";
        private static string m_className = "DiscoveryServer";

        private bool m_disposed = false;

        /// <summary>
        /// Event is raised when a discovery client sends a request to this server.
        /// </summary>
        /// <returns>Func&lt;string&gt;.Returns a datagram payload that is sent back to a discovery client.</returns>
        public event Func<string> BroadcastReceived;

        /// <summary>
        /// Intializes the server to listen to the given port
        /// </summary>
        /// <param name="port">The port for this discovery server.</param>
        public DiscoveryServer(int port)
        {
            m_port = port;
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
                if (disposing)
                {
                    BroadcastReceived = null;

                    if (m_socket != null)
                    {
                        m_socket.Close();
                    }
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Gets the port used to listen for discovery messages
        /// </summary>
        public int Port
        {
            get { return m_port; }
        }

        /// <summary>
        /// Gets or sets the Maximum length of data packets that can be received from a client
        /// </summary>
        public int BufferSize
        {
            get { return _bufferSize; }
            set { _bufferSize = value; }
        }

        /// <summary>
        /// Starts the discovery server.  This method starts the receiver
        /// on its listening thread.
        /// </summary>
        public void Start()
        {
            try
            {
                //create new udp client instance
                m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                //bind to all interfaces
                m_socket.Bind(new IPEndPoint(IPAddress.Any, m_port));

                //start the receiving thread
                m_thread = new Thread(Receive);
                m_thread.IsBackground = true;
                m_thread.Start();
            }
            catch (PelroVanException pex)
            {
                EventLog.WriteEntry("PelroVan DiscoveryServer", pex.GetDetailsMessage());

                throw pex;
            }
            catch (Exception ex)
            {
                EventLog.WriteEntry("PelroVan DiscoveryServer", ex.Message + Environment.NewLine + ex.StackTrace);

                string message = "Unable to start the DiscoveryServer";

                throw new PelroVanException(m_namespaceName, m_className, "Start", message, ex.Message, ex);
            }
        }

        /// <summary>
        /// Stops the discovery server receivers.
        /// </summary>
        public void Stop()
        {
            //stop the listener
            m_socket.Close();
        }

        private void Receive()
        {
            while (true)
            {
                try
                {
                    //get the message
                    EndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] buffer = new byte[_bufferSize];

                    //get number of bytes received from message
                    int received = m_socket.ReceiveFrom(buffer, ref endpoint);

                    //see if this was a discovery event
                    if (received > 0 &&
                        Encoding.Default.GetString(buffer, 0, received) == DiscoveryMessageConstants.DiscoveryRequest)
                    {
                        //try to send the reply back
                        try
                        {
                            string payload = GetDataPayload();

                            //build the response
                            string response = string.Format("{0};HostName={1};Payload={2}",
                                                            DiscoveryMessageConstants.DiscoveryReply, Dns.GetHostName(),
                                                            payload ?? string.Empty);

                            m_socket.SendTo(Encoding.Default.GetBytes(response), endpoint);
                        }
                        catch (SocketException)
                        {
                            continue;
                        }
                    }
                }
                catch (SocketException sex)
                {
                    // A client's port closed before its reply (connection reset) or a datagram larger
                    // than the buffer spoils only that receive; other errors, such as a closed socket, end the loop.
                    if (sex.SocketErrorCode == SocketError.ConnectionReset || sex.SocketErrorCode == SocketError.MessageSize)
                    {
                        continue;
                    }

                    break;
                }
            }
        }

        private string GetDataPayload()
        {
            var del = BroadcastReceived;

            if (del != null)
            {
                return del();
            }

            return null;
        }
    }
}
