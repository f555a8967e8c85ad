/*
 * Finds servers on the local network by sending a UDP broadcast request and collecting the
 * replies. Start opens a broadcast-enabled socket on an ephemeral port and runs Receive on a
 * background thread. SendDiscoveryMessageRequest clears the server list and sends the request to
 * the configured port. Receive records each replying address once in Servers and raises
 * DiscoveryReply with the host name and payload taken from the reply. Start must be called before
 * sending, because the socket is created there. Stop or Dispose closes the socket, which makes the
 * blocked receive throw and ends the thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Net.NetworkInformation;

namespace Pelrovan.Common.Communication.Network
{
    public class DiscoveryClient : IDisposable
    {
        private Socket m_socket;
        private Thread m_thread;
        /// <summary>
        /// Guards m_servers, which the receive thread adds to while callers clear or read it.
        /// </summary>
        private object m_lockObject = new object();

        private List<IPAddress> m_servers;
        private bool m_stopAfterFirstResponse;

        private int m_serverPort;
        private IPAddress m_broadcastAddress = IPAddress.Broadcast;
        /// <summary>
        /// Starts at 4096 bytes and is doubled by Receive each time a datagram does not fit; the
        /// larger size is kept for later messages.
        /// </summary>
        int _bufferSize = 4096;
        private bool m_disposed;       

        public int BufferSize
        {
            get { return _bufferSize; }
            set { _bufferSize = value; }
        }

        public List<IPAddress> Servers
        {
            get { return m_servers; }
            set { m_servers = value; }
        }

        /// <summary>
        /// Raised on the background receive thread, so handlers that touch UI or other thread-bound
        /// state must marshal the call themselves.
        /// </summary>
        public event EventHandler<DiscoveryDataEventArg> DiscoveryReply;

        public bool HasResponse
        {
            get
            {
                lock (m_lockObject)
                {
                    return m_servers.Count > 0;
                }
            }
        }

        /// <summary>
        /// When true, the receive thread ends after the first accepted reply, and later replies
        /// stay unread although the socket remains open.
        /// </summary>
        public bool StopAfterFirstResponse
        {
            get { return m_stopAfterFirstResponse; }
            set { m_stopAfterFirstResponse = value; }
        }

        /// <summary>
        /// Where a request goes while a network is available: the broadcast address unless set to
        /// another, such as loopback for a server on this machine.
        /// </summary>
        public IPAddress BroadcastAddress
        {
            get { return m_broadcastAddress; }
            set { m_broadcastAddress = value; }
        }

        public int ServerPort
        {
            get { return m_serverPort; }
            set { m_serverPort = value; }
        }

        public DiscoveryClient(int serverPort)
        {
            m_serverPort = serverPort;
            m_servers = new List<IPAddress>();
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
                    if (m_socket != null)
                        m_socket.Close();
                    
                    DiscoveryReply = null;
                }

                m_disposed = true;
            }
        }

        public void Start()
        {
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Broadcast must be enabled on the socket before it can send to IPAddress.Broadcast.
            m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

            //sending does not work if we bind to a local address
            m_socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                        

            // Receive blocks on the socket, so it runs on its own thread; IsBackground lets the
            // process exit without waiting for that thread.
            m_thread = new Thread(Receive);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void Stop()
        {
            // Closing makes the pending ReceiveFrom throw, which ends the receive thread. Calling
            // Stop before Start throws NullReferenceException, because m_socket is still null.
            m_socket.Close();
        }

        public void SendDiscoveryMessageRequest()
        {
            try
            {
                lock (m_lockObject)
                {
                    // Clearing first means HasResponse and Servers report only the servers that
                    // answer this request.
                    m_servers.Clear();
                }

                // Without a usable network the request goes to loopback, so only a server on this
                // machine can answer.
                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    m_socket.SendTo(Encoding.Default.GetBytes(DiscoveryMessageConstants.DiscoveryRequest), new IPEndPoint(m_broadcastAddress, m_serverPort));
                }
                else
                {
                    m_socket.SendTo(Encoding.Default.GetBytes(DiscoveryMessageConstants.DiscoveryRequest), new IPEndPoint(IPAddress.Loopback, m_serverPort));
                }
            }
            catch (Exception)
            {                
                throw;
            }
        }

        private void Receive()
        {
            while (true)
            {
                try
                {
                    // ReceiveFrom fills ep with the sender's endpoint, which identifies the server
                    // when a reply is accepted.
                    EndPoint ep = new IPEndPoint(IPAddress.Any, 0);

                    StringBuilder messageBuilder = new StringBuilder();
                    byte[] messageBytes = new byte[_bufferSize];

                    int bytesReceived = 0;

                    while (true)
                    {
                        try
                        {
                            // When the buffer is smaller than the message, an exception is thrown with the WSAEMSGSIZE error code.
                            // Peeking leaves the datagram queued until it fits; a full buffer (Linux
                            // truncates without an error) counts as too small as well.
                            bytesReceived = m_socket.ReceiveFrom(messageBytes, 0, _bufferSize, SocketFlags.Peek, ref ep);
                            if (bytesReceived == _bufferSize)
                            {
                                throw new SocketException((int)SocketError.MessageSize);
                            }
                            bytesReceived = m_socket.ReceiveFrom(messageBytes, 0, _bufferSize, SocketFlags.None, ref ep);

                            if (bytesReceived > 0)
                            {
                                messageBuilder.Append(Encoding.UTF8.GetString(messageBytes, 0, bytesReceived));
                            }

                            // If we received less than the buffer size, we've got the whole message:
                            if (bytesReceived < _bufferSize)
                            {
                                break;
                            }
                        }
                        catch (SocketException sex)
                        {
                            // A message larger than buffer size:
                            if (sex.ErrorCode == (int)SocketError.MessageSize)
                            {
                                // Double the buffer size
                                _bufferSize *= 2;
                                // For example, a 6000-byte datagram fails with the 4096-byte
                                // buffer, so the size becomes 8192 and the still queued datagram is
                                // read again with a new array.
                                messageBytes = new byte[_bufferSize];
                                
                                //if the buffer size is greater than the receive size we should change it
                                if (_bufferSize > m_socket.ReceiveBufferSize)
                                {
                                    // The socket's own receive buffer is raised as well whenever
                                    // it is smaller than the new array.
                                    m_socket.ReceiveBufferSize = _bufferSize;
                                }
                                
                                // Loop again to get the whole message:

                            }
                            // An actual error has occured:
                            else
                            {
                                // Any other socket error ends only this inner loop; whatever was
                                // gathered so far is still checked as a reply.
                                break;
                            }
                        }
                    }

                    string receivedData = messageBuilder.ToString();

                    // Only data that starts with the DiscoveryReply text, compared ordinally,
                    // counts as a reply. Anything else, including other clients' discovery
                    // requests, is ignored, and the loop waits for the next datagram.
                    if (!string.IsNullOrEmpty(receivedData) && receivedData.StartsWith(DiscoveryMessageConstants.DiscoveryReply, StringComparison.Ordinal))
                    {
                        IPAddress serverAddress = ((IPEndPoint)ep).Address;

                        lock (m_lockObject)
                        {
                            // An address is listed only once, even if the server answers several
                            // times.
                            if (!m_servers.Contains(serverAddress))
                            {
                                m_servers.Add(serverAddress);
                            }
                        }

                        EventHandler<DiscoveryDataEventArg> localCopyRef = DiscoveryReply;
                        if (localCopyRef != null)
                        {
                            string hostName = string.Empty;
                            // The DNS lookup runs for every reply while a handler is attached,
                            // because its aliases go to the handler even when the reply names the
                            // host itself.
                            // An address without a reverse DNS entry keeps its own text as the name.
                            IPHostEntry hostEntry;
                            try
                            {
                                hostEntry = Dns.GetHostEntry(serverAddress);
                            }
                            catch (SocketException)
                            {
                                hostEntry = new IPHostEntry { HostName = serverAddress.ToString(), Aliases = new string[0] };
                            }

                            string payload = string.Empty;

                            // For a reply containing "HostName=SRV1;Payload=abc", the name starts
                            // 9 characters after the match, the length of "HostName=", and ends at
                            // the next ';', giving "SRV1". Without a following ';' the name runs
                            // to the end of the data, and without a HostName entry the DNS name is
                            // used.
                            if (receivedData.IndexOf("HostName=", StringComparison.OrdinalIgnoreCase) > -1)
                            {
                                int? hostNameStartIndex = receivedData.IndexOf("HostName=") + 9;
                                int hostNameEndIndex = receivedData.IndexOf(";", hostNameStartIndex.Value);

                                if (hostNameEndIndex > -1)
                                {
                                    hostName = receivedData.Substring(hostNameStartIndex.Value, (hostNameEndIndex - hostNameStartIndex).Value);
                                }
                                else
                                {
                                    hostName = receivedData.Substring(hostNameStartIndex.Value, (receivedData.Length - hostNameStartIndex).Value);
                                }
                            }
                            else
                            {
                                hostName = hostEntry.HostName;
                            }

                            // The payload is everything after "Payload=" up to the end of the
                            // data, so it may itself contain ';' characters; in the example above
                            // it is "abc". Without the key the payload stays empty.
                            int payloadStart = receivedData.IndexOf("Payload=", StringComparison.OrdinalIgnoreCase);
                            if (payloadStart > -1)
                            {
                                payloadStart += 8;
                                payload = receivedData.Substring(payloadStart, (receivedData.Length - payloadStart));
                            }
                           
                            localCopyRef.Invoke(this, new DiscoveryDataEventArg(serverAddress, hostName, hostEntry.Aliases, payload));
                        }

                        if (m_stopAfterFirstResponse)
                        {
                            break;
                        }
                    }
                }
                catch (SocketException)
                {
                    break;
                }
                catch
                {
                    break;
                }
            }
        }
    }
}
