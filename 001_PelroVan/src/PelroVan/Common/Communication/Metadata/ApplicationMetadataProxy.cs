using System.Net.Security;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Pelrovan.Common.Diagnostics;

namespace Pelrovan.Common.Communication.Metadata
{
    /// <summary>
    /// This class was auto-generated for the Application Metadata Service.  It represents
    /// the contract for the service and implements the Channel interface for the Application Metadata Service.
    /// You can use the property Channel to access the configured channel for this service.
    /// </summary>
    /// <remarks>
    /// This class was auto-generated and should not be overwritten by end user code.
    /// </remarks>
    public class ApplicationMetadataProxy : ClientBase<IApplicationMetadataService>, IApplicationMetadataService
    {
        /// <summary>
        /// Initializes a new instance of the ApplicationMetadataProxy class
        /// </summary>
        public ApplicationMetadataProxy()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationMetadataProxy class
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration name</param>
        public ApplicationMetadataProxy(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationMetadataProxy class
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration name</param>
        /// <param name="remoteAddress">Remote service</param>
        public ApplicationMetadataProxy(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationMetadataProxy class
        /// </summary>
        /// <param name="endpointConfigurationName">Configuration name</param>
        /// <param name="remoteAddress">Remote service</param>
        public ApplicationMetadataProxy(string endpointConfigurationName, EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ApplicationMetadataProxy class
        /// </summary>
        /// <param name="binding">Service binding</param>
        /// <param name="remoteAddress">Remote service</param>
        public ApplicationMetadataProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Gets the data for the application instance
        /// </summary>
        /// <returns>Application instance information</returns>
        public ApplicationInstanceInfo GetInstanceInfo()
        {
            return this.Channel.GetInstanceInfo();
        }

        /// <summary>
        /// Gets the meta data that is associated with the application's X-Definitions
        /// </summary>
        /// <returns>Meta data xml document.</returns>
        public string GetMetadata()
        {
            return this.Channel.GetMetadata();
        }

        /// <summary>
        /// Gets the meta data that is associated with the application's X-Definitions
        /// and returns the data as xml snippets based on the given query string
        /// </summary>
        /// <param name="xmlMetadataQuery">Query to search for meta data.</param>
        /// <returns>
        /// Meta data xml document as defined by the query.
        /// </returns>
        public string GetMetadata(string xmlMetadataQuery)
        {
            return this.Channel.GetMetadata(xmlMetadataQuery);
        }

    }
}
