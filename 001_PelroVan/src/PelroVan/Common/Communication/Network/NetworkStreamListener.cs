using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Pelrovan.Common.Communication.Network
{
    /// <summary>
    /// This object is for listening to network streams
    /// </summary>
    public class NetworkStreamListener : NetworkStreamerBase, IDisposable
    {
        private TcpListener m_listener;
        private Thread m_thread;

        private bool m_disposed = false;

        /// <summary>
        /// Event raised when a complete data stream has been received
        /// </summary>
        public event EventHandler<DataStreamReceivedEventArgs> DataReceived;

        /// <summary>
        /// Used to create the network streamer to listen on the given port
        /// </summary>
        /// <param name="port">The listener's port address.</param>
        public NetworkStreamListener(int port)
        {
            m_listener = new TcpListener(Dns.GetHostAddresses(Dns.GetHostName())[0],port);
            m_listener.Start();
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
                if (disposing && m_listener != null)
                {

                    try
                    {
                        m_listener.Stop();
                    }
                    catch {}
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Starts the network stream listener.
        /// </summary>
        public void Start()
        {
            m_thread = new Thread(StartListen);

            m_thread.Start();
        }

        /// <summary>
        /// Stops the network stream listener
        /// </summary>
        public void Stop()
        {
            m_listener.Stop();
        }

        private void StartListen()
        {
            while(true)
            {
                Socket socket = null;

                try
                {
                    socket = m_listener.AcceptSocket();

                    using (NetworkStream ns = new NetworkStream(socket))
                    {
                        //see what the file data is going to be
                        if (ReadStreamMessage(ns) == StreamProtocolConstants.PrepareStream)
                        {
                            //write we are ready
                            byte[] data = GetMessageBytes(StreamProtocolConstants.ReadyMessage);

                            ns.Write(data, 0, data.Length);

                            //read the network type of the file
                            ContentTypeStringBuilder contentStringBuilder = new ContentTypeStringBuilder(ReadStreamMessage(ns));

                            //we are ready to receive more buffer
                            data = GetMessageBytes(StreamProtocolConstants.OkMessage);
                            ns.Write(data, 0, data.Length);

                            //now read the byte array of the file being sent
                            byte[] fileBytes = ReadStreamBytes(ns);

                            //if there is data let us notiy any listeners
                            if (DataReceived != null) {

                                DataReceived(this, new DataStreamReceivedEventArgs(fileBytes, contentStringBuilder.ContentTypeString));
                            }

                            ns.Write(data, 0, data.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // Only a failed accept (the listener was stopped) ends the loop; a failure with
                    // one client ends just that client's exchange.
                    if (socket == null)
                    {
                        break;
                    }
                }
                finally
                {
                    if (socket != null) {

                        try
                        {
                            socket.Close();
                        }
                        catch{}
                    }
                }
            }
        }
    }
}
