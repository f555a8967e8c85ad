/*
 * Client twin of ConfigServiceHost: a channel factory whose endpoint (address, binding and binding
 * configuration) is read from a separate configuration file instead of the application's own config.
 * The client endpoint whose contract names T is used. ClientContainer creates one per proxy and
 * closes and disposes it on Release.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace Pelrovan.Common.Communication
{
    public class ClientChannel<T> : ChannelFactory<T>
    {
        private string _configFileName;
        private bool _closed;

        public ClientChannel(string configPath) : base(typeof(T))
        {
            _configFileName = Path.GetFullPath(configPath);
            InitializeEndpoint((string)null, null);
        }

        /// <summary>
        /// ClientContainer closes a channel and then disposes it; Mono runs OnClose again for a
        /// factory that is already closed, which throws, so the second close does nothing.
        /// </summary>
        protected override void OnClose(TimeSpan timeout)
        {
            if (!_closed)
            {
                _closed = true;
                base.OnClose(timeout);
            }
        }

        /// <summary>
        /// Loads the client endpoint for the contract of T from the configuration file.
        /// </summary>
        protected override void ApplyConfiguration(string configurationName)
        {
            ServiceModelSectionGroup serviceModel = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenMappedExeConfiguration
                (new ExeConfigurationFileMap() { ExeConfigFilename = _configFileName }, ConfigurationUserLevel.None));

            ChannelEndpointElement selected = serviceModel.Client.Endpoints.Cast<ChannelEndpointElement>()
                .Where(e => e.Contract == Endpoint.Contract.ConfigurationName).FirstOrDefault();

            if (selected == null)
            {
                throw new InvalidOperationException(string.Format("No client endpoint for contract '{0}' in '{1}'.",
                    Endpoint.Contract.ConfigurationName, _configFileName));
            }

            BindingCollectionElement bindings = serviceModel.Bindings[selected.Binding];
            Endpoint.Binding = (Binding)Activator.CreateInstance(bindings.BindingType);

            IBindingConfigurationElement bindingConfiguration = bindings.ConfiguredBindings
                .Where(b => b.Name == selected.BindingConfiguration).FirstOrDefault();
            if (bindingConfiguration != null)
            {
                bindingConfiguration.ApplyConfiguration(Endpoint.Binding);
            }

            Endpoint.Address = new EndpointAddress(selected.Address);
        }
    }
}
