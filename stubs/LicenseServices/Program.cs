/*
 * Starts the refusing stand-ins of the licence, activation and usage-statistics web services on
 * loopback and keeps them open until stopped. Licence and activation listen on net.tcp (security
 * None), where a client with ILASEnabled=true and ILAS endpoints in its config reaches them; usage
 * statistics listens on the address the library's UriResources name.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using Pelrovan.Common.Licensing.WebServices;

namespace Stubs.LicenseServices
{
    public static class Program
    {
        public const string LicenseServiceAddress = "net.tcp://127.0.0.1:47302/LicenseService";
        public const string ProductActivationServiceAddress = "net.tcp://127.0.0.1:47303/ProductActivationService";
        public const string ProductUsageStatisticsServiceAddress = "http://localhost:47301/ProductUsageStatisticsService";

        public static void Main()
        {
            Open();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Opens the three stand-ins; close the returned hosts to stop them.
        /// </summary>
        public static ServiceHost[] Open()
        {
            return new[]
            {
                Open(typeof(RefusingLicenseService), typeof(ILicenseService), new NetTcpBinding(SecurityMode.None), LicenseServiceAddress),
                Open(typeof(RefusingProductActivationService), typeof(IProductActivation), new NetTcpBinding(SecurityMode.None), ProductActivationServiceAddress),
                Open(typeof(RefusingProductUsageStatisticsService), typeof(IProductUsageStatisticsService), new WSHttpBinding(SecurityMode.None, true) { TextEncoding = Encoding.Unicode }, ProductUsageStatisticsServiceAddress)
            };
        }

        private static ServiceHost Open(Type service, Type contract, Binding binding, string address)
        {
            ServiceHost host = new ServiceHost(service);
            host.AddServiceEndpoint(contract, binding, address);
            host.Open();
            Console.WriteLine("{0} refuses on {1}", service.Name, address);
            return host;
        }
    }
}
