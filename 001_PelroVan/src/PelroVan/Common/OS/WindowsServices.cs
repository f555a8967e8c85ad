using System;
using System.ServiceProcess;

namespace Pelrovan.Common.OS
{
    /// <summary>
    /// Static handler of windows services. Typical usage is to start or stop a windows service, or to list information about a service
    /// </summary>
    public static class WindowsServices
    {

        /// <summary>
        /// Get status of a named service
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <returns>Service status</returns>
        public static ServiceControllerStatus GetServiceStatus(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                return sc.Status;
            }

        }

        /// <summary>
        /// Get status of a named service on a specified computer
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="machineName">Machine name</param>
        /// <returns>Service status</returns>
        public static ServiceControllerStatus GetServiceStatus(string serviceName, string machineName)
        {
            using (ServiceController sc = new ServiceController(serviceName, machineName))
            {
                return sc.Status;
            }
        }

        /// <summary>
        /// Returns true if a named service on a named machine is started. If the service is not started, false will be returned
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="machineName">Machine name</param>
        /// <returns>True if service is running/started</returns>
        public static bool IsServiceStarted(string serviceName, string machineName)
        {
            return (GetServiceStatus(serviceName, machineName) == ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Returns true if a named service on the local computer is started. If the service is not started, false will be returned
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <returns>True if service is running/started</returns>
        public static bool IsServiceStarted(string serviceName)
        {
            return (GetServiceStatus(serviceName) == ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Starts a named service. If the service already is running, no action is performed
        /// </summary>
        /// <param name="serviceName">Service name</param>
        public static void StartService(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start();
                }
            }

        }

        /// <summary>
        /// Returns true if a named service exists on the local machine
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <returns>True if service exists</returns>
        public static bool ServiceExists(string serviceName)
        {
            return _ServiceExists(serviceName, null);
        }

        /// <summary>
        /// Returns true if a named service exists on a specified machine
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="machineName">Machine name</param>
        /// <returns>Service exists</returns>
        public static bool ServiceExists(string serviceName, string machineName)
        {
            return _ServiceExists(serviceName, machineName);
        }

        /// <summary>
        /// Checks if the service exists;
        /// </summary>
        /// <param name="serviceName">Service name</param>
        /// <param name="machineName">Machine name</param>
        /// <returns>True if service exists</returns>
        private static bool _ServiceExists(string serviceName, string machineName)
        {

            try
            {
                using (ServiceController sc = new ServiceController(serviceName))
                {
                    if (!string.IsNullOrEmpty(machineName))
                    {
                        sc.MachineName = machineName;
                    }
                    ServiceControllerStatus x = sc.Status;
                    return true;
                }
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Stops a named service. If the service already is stopped, no action will be performed
        /// </summary>
        /// <param name="serviceName">Service name</param>
        public static void StopService(string serviceName)
        {
            using (ServiceController sc = new ServiceController(serviceName))
            {
                if ((sc.Status != ServiceControllerStatus.Stopped) && (sc.Status != ServiceControllerStatus.StopPending))
                {
                    sc.Stop();
                }
            }

        }

    }

}
