/*
 * Contract of the application metadata service reached through ApplicationMetadataProxy.
 */
using System.ServiceModel;
using Pelrovan.Common.Diagnostics;

namespace Pelrovan.Common.Communication.Metadata
{
    [ServiceContract]
    public interface IApplicationMetadataService
    {
        [OperationContract]
        ApplicationInstanceInfo GetInstanceInfo();

        [OperationContract]
        string GetMetadata();

        /// <summary>
        /// WCF needs a distinct operation name for the overload.
        /// </summary>
        [OperationContract(Name = "GetMetadataByQuery")]
        string GetMetadata(string xmlMetadataQuery);
    }
}
