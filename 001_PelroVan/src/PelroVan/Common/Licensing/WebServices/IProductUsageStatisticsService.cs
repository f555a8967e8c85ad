/*
 * Sessionless contract that sends one usage report for a product and a license user, with the
 * report body carried as a single string.
 */
using System;
using System.ServiceModel;

namespace Pelrovan.Common.Licensing.WebServices
{
    [ServiceContract(Name = "IProductUsageStatisticsService", SessionMode = SessionMode.NotAllowed)]
    public interface IProductUsageStatisticsService
    {
        [OperationContract(Action = "http://vendor.example/WebServices/V52/ProductUsageStatisticsService/Report")]
        void Report(string productId, string licenseUserId, string data);
    }
}
