/*
 * Internal WCF client for the IProductActivation contract from NetServicesV52. Each method
 * forwards to the ClientBase channel and returns the raw response. ProductActivationServiceClient
 * builds it from either a named endpoint configuration or a binding and address built in code, and
 * converts the responses it returns.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using NetServicesV52;

namespace Pelrovan.Common.Licensing.WebServices
{
    internal class ProductActivationServiceProxy : ClientBase<IProductActivation>, IProductActivation
    {
        internal ProductActivationServiceProxy()
        { }

        internal ProductActivationServiceProxy(string endpointConfigurationName)
            : base(endpointConfigurationName)
        { }

        internal ProductActivationServiceProxy(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        internal ProductActivationServiceProxy(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        internal ProductActivationServiceProxy(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        { }

        public LicenseAuthenticationStatus Login(string userId, string password)
        {
            return Channel.Login(userId, password);
        }

        public ProductActivationResponse ActivateProduct(string productId, Guid activationIdentifier)
        {
            return Channel.ActivateProduct(productId, activationIdentifier);
        }

        /// <summary>
        /// Deactivation takes the same product and activation identifier as activation and returns
        /// the same response type, so ProductActivationResult converts both the same way.
        /// </summary>
        public ProductActivationResponse DeactivateProduct(string productId, Guid activationIdentifier)
        {
            return Channel.DeactivateProduct(productId, activationIdentifier);
        }

        public void Logout()
        {
            Channel.Logout();
        }
    }
}
