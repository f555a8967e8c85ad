/*
 * Stand-in for the product usage statistics web service (IProductUsageStatisticsService). It
 * always refuses: every report fails with a fault and nothing is stored.
 */
using System.ServiceModel;
using Pelrovan.Common.Licensing.WebServices;

namespace Stubs.LicenseServices
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class RefusingProductUsageStatisticsService : IProductUsageStatisticsService
    {
        public void Report(string productId, string licenseUserId, string data)
        {
            throw Refused.Fault("Report", productId);
        }
    }
}
