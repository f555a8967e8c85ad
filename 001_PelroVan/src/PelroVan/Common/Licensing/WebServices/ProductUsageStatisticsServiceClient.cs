using Pelrovan.Common.Properties;
using System;
using System.ServiceModel;
using System.Xml;

namespace Pelrovan.Common.Licensing.WebServices
{
    public static class ProductUsageStatisticsServiceClient
    {
        /// <summary>
        /// Reports product activation and usage.
        /// </summary>
        /// <param name="productId">The unique identifier of the calling product</param>
        /// <param name="licenseUserId">The unique license identifier of the owner of the product</param>
        public static void Report(string productId, string licenseUserId)
        {
            var proxy = CreateProxy();

            proxy.Open();
            proxy.Report(productId, licenseUserId);
            proxy.Close();
        }

        /// <summary>
        /// Reports product activation and usage.
        /// </summary>
        /// <param name="productId">The unique identifier of the calling product</param>
        /// <param name="licenseUserId">The unique license identifier of the owner of the product</param>
        /// <param name="data">A string containing data regarding the usage of the product</param>
        public static void Report(string productId, string licenseUserId, string data)
        {
            var proxy = CreateProxy();

            proxy.Open();
            proxy.Report(productId, licenseUserId, data);
            proxy.Close();
        }

        /// <summary>
        /// Reports product activation and usage.
        /// </summary>
        /// <param name="productId">The unique identifier of the calling product</param>
        /// <param name="licenseUserId">The unique license identifier of the owner of the product</param>
        /// <param name="data">A string containing data regarding the usage of the product</param>
        /// <param name="timeout">The timeout value for the http service channel, or null to use ten minutes</param>
        /// <remarks>
        /// The passed <i>data</i> must be well structured Xml, that a server implementation of <see cref="IProductUsageStatisticsService"/>
        /// can process it properly.
        /// </remarks>
        public static void Report(string productId, string licenseUserId, string data, TimeSpan? timeout = null)
        {
            var proxy = CreateProxy(timeout);

            proxy.Open();
            proxy.Report(productId, licenseUserId, data);
            proxy.Close();
        }

        private static ProductUsageStatisticsServiceProxy CreateProxy(TimeSpan? timeout)
        {
            var timeoutValue = timeout ?? new TimeSpan(0, 10, 0);

            WSHttpBinding binding = new WSHttpBinding(SecurityMode.None, true)
            {
                Name = "WSHttpBinding_IProductActivationService",       // This name must be same as from S3License.Service' app.config
                CloseTimeout = new TimeSpan(0, 0, 20),       // default 1 minute
                OpenTimeout = new TimeSpan(0, 0, 20),        // default 1 minute
                ReceiveTimeout = timeoutValue,
                SendTimeout = timeoutValue,        // default 1 minute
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

            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;        // Modify the default reader quotes to avoid server exceptions upon unusualy large quotes
            binding.ReliableSession.Enabled = true;                         // Enable reliable session
            binding.ReliableSession.Ordered = true;                         // must be same as License service
            binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 30, 0);     // must be same as License service

            EndpointAddress endpointAddress = new EndpointAddress(UriResources.ProductUsageStatisticsServiceAddress);

            return new ProductUsageStatisticsServiceProxy(binding, endpointAddress);
        }

        private static ProductUsageStatisticsServiceProxy CreateProxy()
        {
            WSHttpBinding binding = new WSHttpBinding(SecurityMode.None, true)
            {
                Name = "WSHttpBinding_IProductActivationService",       // This name must be same as from S3License.Service' app.config
                CloseTimeout = new TimeSpan(0, 0, 20),       // default 1 minute
                OpenTimeout = new TimeSpan(0, 0, 20),        // default 1 minute
                ReceiveTimeout = new TimeSpan(0, 10, 0),
                SendTimeout = new TimeSpan(0, 10, 0),        // default 1 minute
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

            binding.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;        // Modify the default reader quotes to avoid server exceptions upon unusualy large quotes
            binding.ReliableSession.Enabled = true;                         // Enable reliable session
            binding.ReliableSession.Ordered = true;                         // must be same as License service
            binding.ReliableSession.InactivityTimeout = new TimeSpan(0, 30, 0);     // must be same as License service

            EndpointAddress endpointAddress = new EndpointAddress(UriResources.ProductUsageStatisticsServiceAddress);

            return new ProductUsageStatisticsServiceProxy(binding, endpointAddress);
        }      

    }
}
