using System;
using System.Configuration;
using System.ServiceModel;
using Pelrovan.Common.Properties;
using PelroVan.Common.Licensing;
using System.Linq;

namespace Pelrovan.Common.Licensing.WebServices
{
    public class LicenseServiceClient
    {
        private LicenseServiceProxy m_proxy;                                //  The WCF proxy for the S3 License Server

        #region Properties

        public CommunicationState State
        {
            get { return m_proxy.State; }
        }

        public bool ChannelOpen
        {
            get { return m_proxy.State == CommunicationState.Opened; }
        }

        #endregion Properties

        #region Constructors

        public LicenseServiceClient()
        {
            //  Use the default connect timeout
            Create(new TimeSpan(0, 1, 0));     //  1 minute
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public LicenseServiceClient(TimeSpan connectTimeout)
        {
            Create(connectTimeout);
        }

        private void Create(TimeSpan connectTimeout)
        {
            // Check properties of application settings configuration to determine if we should connect to the
            // license server or the local ILAS license manager.
            if (ConfigurationManager.AppSettings.AllKeys.Any(c => string.Equals("ILASEnabled", c, StringComparison.OrdinalIgnoreCase)))
            {
                bool ilasEnabled;
                if (bool.TryParse(ConfigurationManager.AppSettings["ILASEnabled"], out ilasEnabled) && ilasEnabled)
                    CreateILASProxy();
                else
                    CreateWebServiceProxy(connectTimeout);
            }
            else
                CreateWebServiceProxy(connectTimeout);
        }

        private void CreateILASProxy()
        {
            m_proxy = new LicenseServiceProxy("ILASLicenseService.EndpointConfiguration");
        }

        private void CreateWebServiceProxy(TimeSpan connectTimeout)
        {
            //  Create a WSHttpBinding for the ILicenseService endpoint
            WSHttpBinding binding = new WSHttpBinding(SecurityMode.None, true)
            {
                Name = "WSHttpBinding_ILicenseService",       // This name must be same as from S3License.Service' app.config
                CloseTimeout = new TimeSpan(0, 1, 0),       // default 1 minute
                OpenTimeout = connectTimeout,
                ReceiveTimeout = new TimeSpan(0, 2, 0),
                SendTimeout = new TimeSpan(0, 2, 0),        // default 1 min
                BypassProxyOnLocal = false,
                TransactionFlow = false,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                MessageEncoding = WSMessageEncoding.Text,   // must be same as the License service
                TextEncoding = System.Text.Encoding.Unicode,
                UseDefaultWebProxy = true,
                AllowCookies = false
            };

            //  Modify the default reader quotes to avoid server exceptions upon unusualy large quotes
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;

            // Enable reliable session
            binding.ReliableSession.Enabled = true;
            binding.ReliableSession.Ordered = true;                         // must be same as License service
            binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 30, 0);     // must be same as License service

            //  Create an endpoint address
            EndpointAddress endpointAddress = new EndpointAddress(UriResources.LicenseServiceWebAddress);

            //  Create the proxy
            m_proxy = new LicenseServiceProxy(binding, endpointAddress);
        }

        #endregion Constructors

        #region ILicenseService Members

        public LicenseAuthenticationStatus StartSession(string userId, string password)
        {
            return m_proxy.Login(userId, password);
        }

        public PelroVanLicense GetPelroVanLicense()
        {
            return m_proxy.GetPelroVanLicense();
        }

        public PelroVanLicense ForceGetPelroVanLicense(string userId, string forceGetPassword)
        {
            return m_proxy.ForceGetPelroVanLicense(userId, forceGetPassword);
        }

        public void EndSession()
        {
            m_proxy.Logout();
            m_proxy.Close();
        }

        public void Close()
        {
            m_proxy.Close();
        }

        #endregion ILicenseService Members

    }
}
