/*
 * Hosts a WCF service whose endpoints and behaviors are read from a separate configuration file
 * rather than from the application's own config. Each Create overload stores the absolute file
 * path and the service name to look up in static fields under a lock, then constructs the host.
 * The base ServiceHost constructor calls ApplyConfiguration, which opens that file, selects the
 * service element with the matching name and loads it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;

namespace Pelrovan.Common.Communication
{
    public class ConfigServiceHost : ServiceHost
    {
        /// <summary>
        /// These are static because ApplyConfiguration runs inside the base constructor, before any
        /// instance field of this class could be set; they hold only the values from the most
        /// recent Create call.
        /// </summary>
        private static string _configFileName;
        private static string _configServiceName;

        public static ConfigServiceHost Create(Type serviceType, string configFile, params Uri[] baseAddresses)
        {
            // The lock keeps another thread's Create from overwriting the two static fields
            // between their assignment and the base constructor reading them.
            lock (_lockObject)
            {
                _configFileName = EnsureAbsolutePath(configFile);
                _configServiceName = serviceType.FullName;

                return new ConfigServiceHost(serviceType, baseAddresses);
            }
        }

        public static ConfigServiceHost Create(object singletonInstance, string configFile, params Uri[] baseAddresses)
        {
            lock (_lockObject)
            {
                _configFileName = EnsureAbsolutePath(configFile);
                _configServiceName = singletonInstance.GetType().FullName;

                return new ConfigServiceHost(singletonInstance, baseAddresses);
            }
        }

        /// <summary>
        /// Use this overload when the service element's name in the file differs from the type's
        /// full name.
        /// </summary>
        public static ConfigServiceHost Create(Type serviceType, string configFile, string configServiceName, params Uri[] baseAddresses)
        {
            lock (_lockObject)
            {
                _configFileName = EnsureAbsolutePath(configFile);
                _configServiceName = configServiceName;

                return new ConfigServiceHost(serviceType, baseAddresses);
            }
        }

        /// <summary>
        /// A relative path such as services.config is resolved by Path.GetFullPath against the
        /// process's current directory, not the executable's folder.
        /// </summary>
        private static string EnsureAbsolutePath(string path)
        {
            if (Path.IsPathRooted(path)) //path is absolute
            {
                return path;
            }
            else
            {
                return Path.GetFullPath(path);
            }
        }

        private ConfigServiceHost(Type serviceType, params Uri[] baseAddresses) : base(serviceType, baseAddresses) { }

        private ConfigServiceHost(object singletonInstance, params Uri[] baseAddresses) : base(singletonInstance, baseAddresses) { }

        /// <summary>
        /// Apply the loaded configuration information onto the ServiceHost.
        /// </summary>
        protected override void ApplyConfiguration()
        {
            List<ServiceElement> serviceConfigs =
                            ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenMappedExeConfiguration
                            (new ExeConfigurationFileMap() { ExeConfigFilename = _configFileName }, ConfigurationUserLevel.None))
               .Services.Services
               .Cast<ServiceElement>().ToList();

            ServiceElement selected = serviceConfigs.Where(s => s.Name == _configServiceName).FirstOrDefault();

            // If no service element has the matching name, nothing from the file is applied.
            if (selected != null)
            {
                LoadConfigurationSection(selected);
            }
        }

        private static object _lockObject = new object();
    }
}
