/*
 * Creates client proxies for service contracts from configuration files and keeps each proxy
 * paired with the ClientChannel that made it, so that the channel can be closed later.
 * ResolveClient builds a ClientChannel for the given or default config path, asks it for a proxy
 * and records the pair. Release and Dispose look up the channel, close it through reflection and
 * dispose it if it implements IDisposable. A proxy must be handed back to the same container that
 * created it, because only that container holds its channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Pelrovan.Common.Communication
{
    public sealed class ClientContainer : IDisposable
    {
        private string _proxyConfigPath;
        private bool _disposed;

        /// <summary>
        /// Changing this affects only later calls to the parameterless ResolveClient; proxies
        /// already created keep the channels they were built with.
        /// </summary>
        public string ProxyConfigPath
        {
            get { return _proxyConfigPath; }
            set { _proxyConfigPath = value; }
        }

        /// <summary>
        /// A dictionary contains the instances of the services created by this container
        /// </summary>
        private Dictionary<object, object> _serviceChannels = new Dictionary<object, object>(new ReferenceComparer());

        /// <summary>
        /// Keys proxies by reference: under Mono a WCF proxy forwards Equals to its channel and so
        /// is not Equal to itself.
        /// </summary>
        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="proxyConfigPath">The path to the configuration file.</param>
        public ClientContainer(string proxyConfigPath)
        {
            _proxyConfigPath = proxyConfigPath;
        }

        /// <summary>
        /// Close the service and release all the services
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_serviceChannels != null)
                    {
                        // release managed resources.                        
                        foreach (var clientChannel in _serviceChannels)
                        {
                            // The dictionary stores channels as object, so Close is looked up by
                            // name as a public instance method and invoked through reflection
                            // instead of by a typed call.
                            clientChannel.Value.GetType().InvokeMember("Close",
                            BindingFlags.Public | BindingFlags.InvokeMethod |
                               BindingFlags.Instance, null, clientChannel.Value, null);

                            // Disposal comes after Close so the channel is shut down first; a
                            // channel that is not IDisposable is only closed.
                            var disposableChannelFactory = clientChannel.Value as IDisposable;
                            if (disposableChannelFactory != null)
                            {
                                disposableChannelFactory.Dispose();
                            }
                        }

                        // Once the dictionary is cleared, a later Release finds no entry and does
                        // nothing.
                        _serviceChannels.Clear();
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Creates a proxy from a given configuration
        /// and connect to the service described by the proxy automatically.
        /// </summary>
        /// <typeparam name="T">Type of the service contract</typeparam>
        /// <param name="configPath">The path to the configuration file containing the proxy type and proxy name.</param>
        /// <returns>A service channel</returns>
        public T ResolveClient<T>(string configPath)
        {
            return ResolveService<T>(configPath);
        }

        /// <summary>
        /// Creates a proxy from a given configuration and connect to the service described by the proxy automatically.
        /// </summary>
        /// <typeparam name="T">Type of the service contract</typeparam>
        /// <returns>A service channel</returns>
        public T ResolveClient<T>()
        {
            return ResolveService<T>(_proxyConfigPath);
        }

        /// <summary>
        /// Each call makes a new ClientChannel and a new proxy; the proxy object is the key, so
        /// Release needs this exact reference.
        /// </summary>
        private T ResolveService<T>(string configPath)
        {
            ClientChannel<T> clientChannel = new ClientChannel<T>(configPath);

            T proxy = clientChannel.CreateChannel();

            // Dictionary.Add throws ArgumentException if an equal key is already present.
            _serviceChannels.Add(proxy, clientChannel);

            return proxy;
        }

        /// <summary>
        /// Release a given service. The services should be first required from the same instance of the
        /// container. The container closes and disposes the channel of the service.
        /// </summary>
        /// <param name="service">The service to release.</param>
        public void Release(object service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("service", "Cannot release the service");
            }

            // Both sides are typed object, so == compares references; a different proxy to the
            // same service does not match.
            var instance = _serviceChannels.Keys.Where(c => c == service).FirstOrDefault();

            // A proxy that is unknown or already released is ignored without error.
            if (instance != null)
            {
                var clientChannel = _serviceChannels[instance];

                clientChannel.GetType().InvokeMember("Close",
                                                    BindingFlags.Public | BindingFlags.InvokeMethod |
                                                       BindingFlags.Instance, null, clientChannel, null);


                var disposableChannelFactory = clientChannel as IDisposable;
                if (disposableChannelFactory != null)
                {
                    disposableChannelFactory.Dispose();
                }

                // With the entry removed, releasing the same proxy again does nothing.
                _serviceChannels.Remove(instance);
            }
        }
    }
}
