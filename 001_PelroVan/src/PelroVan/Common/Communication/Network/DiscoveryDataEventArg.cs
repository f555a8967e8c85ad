/*
 * Carries one discovered server to DiscoveryReply handlers: its address, host name, DNS aliases
 * and the optional payload text from the reply. ToString formats the server for display and adds
 * the SQL Server instance and database that PayloadBuilder reads from the payload.
 */
using System;
using System.Net;
using System.Text;

namespace Pelrovan.Common.Communication.Network
{   
    /// <summary>
    /// Data Object for application specific information during discovery
    /// </summary>
    public class DiscoveryDataEventArg : EventArgs
    {
        private IPAddress _address;
        private string _hostName;
        private string[] _hostAliases;

        
        private string _payload;     

        public IPAddress Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }

        public string[] HostAliases
        {
            get { return _hostAliases; }
            set { _hostAliases = value; }
        }

        public string Payload
        {
            get { return _payload; }
            set { _payload = value; }
        }

        /// <summary>
        /// With this constructor the payload stays null, and ToString then returns only the host
        /// name.
        /// </summary>
        public DiscoveryDataEventArg(IPAddress discoveredAddress, string hostName, string[] hostAliases)
        {
            _address = discoveredAddress;
            _hostName = hostName;
            _hostAliases = hostAliases;
        }

        /// <summary>
        /// Constructor for discovery data containing a payload
        /// </summary>
        /// <param name="discoveredAddress"></param>
        /// <param name="hostName"></param>
        /// <param name="hostAliases"></param>
        /// <param name="payload"></param>
        public DiscoveryDataEventArg(IPAddress discoveredAddress, string hostName, string[] hostAliases, string payload) : this(discoveredAddress, hostName, hostAliases)
        {
            _payload = payload;
        }

        /// <summary>
        /// With host SRV1, instance SQLEXPRESS and database Main, this returns "SRV1
        /// [SQLEXPRESS].[Main]". An empty instance or database part is left out, and if
        /// PayloadBuilder throws, only the host name is returned.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(_payload))
            {
                return _hostName;
            }

            try
            {
                PayloadBuilder payload = new PayloadBuilder(_payload);

                StringBuilder sb = new StringBuilder(_hostName);
                if (!string.IsNullOrEmpty(payload.SqlServerInstance))
                {
                    sb.AppendFormat(" [{0}]", payload.SqlServerInstance);
                }

                if (!string.IsNullOrEmpty(payload.Database))
                {
                    sb.AppendFormat(".[{0}]", payload.Database);
                }

                return sb.ToString();
            }
            catch (Exception)
            {

            }
            return _hostName;
        }
    }
}
