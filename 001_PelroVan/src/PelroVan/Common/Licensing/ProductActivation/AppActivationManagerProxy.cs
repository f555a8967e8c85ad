/*
 * Client-side WCF proxy for the activation manager contract. Each operation forwards its arguments
 * unchanged to the channel that ClientBase builds, either from a named endpoint configuration or
 * from an explicit binding and address, and returns whatever the remote side returns.
 * ApplicationActivationService implements the same contract on the service side.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Pelrovan.Common.Licensing.ProductActivation
{
    public class AppActivationManagerProxy : ClientBase<IAppActivationManagerService>, IAppActivationManagerService
    {
        public AppActivationManagerProxy()
        {
        }

        public AppActivationManagerProxy(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        public AppActivationManagerProxy(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public AppActivationManagerProxy(string endpointConfigurationName, EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public AppActivationManagerProxy(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public ProductActivationStatus GetStatus()
        {
            return Channel.GetStatus();
        }

        public Guid GetActivationIdentifier()
        {
            return Channel.GetActivationIdentifier();
        }

        public void Deactivate()
        {
            Channel.Deactivate();
        }

        /// <summary>
        /// The key and identifier pass through unchanged, so any checking of them is left to the
        /// service implementation behind the channel.
        /// </summary>
        public ProductActivationStatus Activate(string key, Guid activationIdentifier)
        {
            return Channel.Activate(key, activationIdentifier);
        }
    }
}
