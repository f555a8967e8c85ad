/*
 * Strongly typed access to UriResources.resx: the web service addresses, all on this machine.
 */
using System.Resources;

namespace Pelrovan.Common.Properties
{
    internal static class UriResources
    {
        /// <summary>
        /// The manager is built from this class's type, so it finds the resources embedded under
        /// the class's full name. It is created once, on first use of the class.
        /// </summary>
        private static readonly ResourceManager m_resourceManager = new ResourceManager(typeof(UriResources));

        /// <summary>
        /// Each getter looks the string up anew on every read; a name with no entry returns null
        /// rather than throwing.
        /// </summary>
        internal static string LicenseServiceWebAddress
        {
            get { return m_resourceManager.GetString("LicenseServiceWebAddress"); }
        }

        internal static string ProductActivationServiceWebAddress
        {
            get { return m_resourceManager.GetString("ProductActivationServiceWebAddress"); }
        }

        internal static string ProductUsageStatisticsServiceAddress
        {
            get { return m_resourceManager.GetString("ProductUsageStatisticsServiceAddress"); }
        }
    }
}
