using System;
using System.Management;
using System.Net;

namespace Pelrovan.Common.Diagnostics {
    /// <summary>
    /// <see cref="ApplicationInstanceInfo"/> handles the running instance class informations.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute(Name = "ApplicationInstanceInfo")]
    public class ApplicationInstanceInfo {
        private IPAddress[] m_ipAddresses;
        private string m_hostName;
        private string m_machineName;
        private string m_sqlServerInstance;
        private string _databaseName;
        private string m_version;
        private string _serviceName;

        /// <summary>
        /// Gets or sets a list of IP addresses.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "IPAddresses")]
        public IPAddress[] IPAddresses {
            get { return m_ipAddresses; }
            set { m_ipAddresses = value; }
        }
        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "HostName")]
        public string HostName {
            get { return m_hostName; }
            set { m_hostName = value; }
        }
        /// <summary>
        /// Gets or sets the machine name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "MachineName")]
        public string MachineName {
            get { return m_machineName; }
            set { m_machineName = value; }
        }
        /// <summary>
        /// Gets or sets the SQL Server instance.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "SqlServerInstance")]
        public string SqlServerInstance {
            get { return m_sqlServerInstance; }
            set { m_sqlServerInstance = value; }
        }
        /// <summary>
        /// Gets or sets the database.
        /// </summary>    
        [System.Runtime.Serialization.DataMemberAttribute(Name = "DatabaseName")]
        public string Database {
            get { return _databaseName; }
            set { _databaseName = value; }
        }
        /// <summary>
        /// Gets or sets the version.
        /// </summary>    
        [System.Runtime.Serialization.DataMemberAttribute(Name = "Version")]
        public string Version {
            get { return m_version; }
            set { m_version = value; }
        }

        /// <summary>
        /// Gets or sets an application user name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "UserName")]
        public string UserName{get;set;}

        /// <summary>
        /// Gets or sets a service name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Name = "ServiceName")]
        public string ServiceName {
            get { return _serviceName; }
            set { _serviceName = value; }
        }
    }
}
