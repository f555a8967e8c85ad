/*
 * Wraps the product activation service proxy so callers can log in, activate or deactivate a
 * product, and log out. The constructor decides once where the proxy connects. It uses a named
 * endpoint from the application configuration when the ILASEnabled setting parses as true, and
 * otherwise the web service address with a WSHttpBinding built in code. EndSession logs out and
 * then closes the proxy, while Close only closes it.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using Pelrovan.Common.Properties;
using System.Linq;

namespace Pelrovan.Common.Licensing.WebServices
{
    public class ProductActivationServiceClient
    {
        /// <summary>
        /// Created once in the constructor and never replaced. Since a closed WCF client cannot be
        /// reopened, this wrapper cannot be reused after Close or EndSession.
        /// </summary>
        private ProductActivationServiceProxy m_proxy;

        public CommunicationState State
        {
            get
            {
                return m_proxy.State;
            }
        }

        public ProductActivationServiceClient()
        {
            // Check properties of application settings configuration to determine if we should connect to the
            // license server or the local ILAS license manager.
            if (ConfigurationManager.AppSettings.AllKeys.Any(c => string.Equals("ILASEnabled", c, StringComparison.OrdinalIgnoreCase)))
            {
                bool ilasEnabled;
                // The key match is case-insensitive and bool.TryParse ignores case, so "TRUE"
                // selects the local endpoint. A missing key, an unparsable value such as "yes", or
                // "false" all lead to the web service.
                if (bool.TryParse(ConfigurationManager.AppSettings["ILASEnabled"], out ilasEnabled) && ilasEnabled)
                    CreateILASProxy();
                else
                    CreateWebServiceProxy();
            }
            else
                CreateWebServiceProxy();
        }

        private void CreateWebServiceProxy()
        {
            // Security is off and reliable sessions are on. Every open, close, send and receive
            // timeout is two minutes, and message size and string content are allowed up to
            // int.MaxValue, so large responses are not rejected by quotas.
            WSHttpBinding binding = new WSHttpBinding(SecurityMode.None, true)
            {
                Name = "WSHttpBinding_IProductActivationService",       // This name must be same as from S3License.Service' app.config
                CloseTimeout = new TimeSpan(0, 2, 0),       // default 1 minute
                OpenTimeout = new TimeSpan(0, 2, 0),        // default 1 minute
                ReceiveTimeout = new TimeSpan(0, 2, 0),
                SendTimeout = new TimeSpan(0, 2, 0),        // default 1 minute
                BypassProxyOnLocal = false,
                TransactionFlow = false,
                HostNameComparisonMode = HostNameComparisonMode.StrongWildcard,
                MaxBufferPoolSize = int.MaxValue,
                MaxReceivedMessageSize = int.MaxValue,
                MessageEncoding = WSMessageEncoding.Text,   // must be same as the License service
                TextEncoding = System.Text.Encoding.Unicode,
                UseDefaultWebProxy = true,
                AllowCookies = false,
            };

            // Enable reliable session
            binding.ReliableSession.Enabled = true;
            binding.ReliableSession.Ordered = true;                         // must be same as License service
            binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 30, 0);     // must be same as License service

            //  Modify the default reader quotes to avoid server exceptions upon unusualy large quotes
            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;

            // The address comes from the UriResources resource, so pointing at another server
            // means changing that resource, not the application configuration.
            EndpointAddress endpointAddress = new EndpointAddress(UriResources.ProductActivationServiceWebAddress);

            m_proxy = new ProductActivationServiceProxy(binding, endpointAddress);
        }

        private void CreateILASProxy()
        {
            // The binding and address on this path come entirely from the application
            // configuration entry with this name; ClientBase throws during construction if no such
            // endpoint is configured.
            m_proxy = new ProductActivationServiceProxy("ILASActivationService.EndpointConfiguration");
        }

        public LicenseAuthenticationStatus StartSession(string userId, string password)
        {
            return m_proxy.Login(userId, password);
        }

        /// <summary>
        /// ClientBase opens the channel on first use, so the proxy connects here even if
        /// StartSession was never called; the raw response is converted before it reaches the
        /// caller.
        /// </summary>
        public ProductActivationResult ActivateProduct(string productId, Guid activationIdentifier)
        {
            var response = m_proxy.ActivateProduct(productId, activationIdentifier);

            return ProductActivationResult.FromProductActivationResponse(response);
        }

        public ProductActivationResult DeactivateProduct(string productId, Guid activationIdentifier)
        {
            var response = m_proxy.DeactivateProduct(productId, activationIdentifier);

            return ProductActivationResult.FromProductActivationResponse(response);
        }

        /// <summary>
        /// Logout runs before Close. If Logout throws, Close is skipped and the proxy stays in
        /// whatever state the failure left it.
        /// </summary>
        public void EndSession()
        {
            m_proxy.Logout();
            m_proxy.Close();
        }

        public void Close()
        {
            m_proxy.Close();
        }
    }
}
