/*
 * Public WCF client for the usage statistics contract. ProductUsageStatisticsServiceClient opens
 * it, sends one report and closes it on each call. Both overloads end in the same three-argument
 * channel call.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Serialization;

namespace Pelrovan.Common.Licensing.WebServices
{
    public class ProductUsageStatisticsServiceProxy : ClientBase<IProductUsageStatisticsService>, IProductUsageStatisticsService
    {
        public ProductUsageStatisticsServiceProxy()
        { }

        public ProductUsageStatisticsServiceProxy(string endpointConfigurationName)
            : base(endpointConfigurationName)
        { }

        public ProductUsageStatisticsServiceProxy(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        public ProductUsageStatisticsServiceProxy(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        public ProductUsageStatisticsServiceProxy(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        { }

        public void Report(string productId, string licenseUserId)
        {
            // The two-argument report is sent as the three-argument operation with null data, so
            // the service receives it as a report that carries no usage data.
            Channel.Report(productId, licenseUserId, null);
        }

        public void Report(string productId, string licenseUserId, string data)
        {
            Channel.Report(productId, licenseUserId, data);
        }
    }
}
