using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PelroVan.Common.Licensing;

namespace Pelrovan.Common.Licensing
{
    /// <summary>
    /// A License gateway proxy class to the managed client version of the
    /// license manager
    /// </summary>
    public class AppLicenseManagerProxy : ClientBase<IAppLicenseManagerService>, IAppLicenseManagerService
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public AppLicenseManagerProxy()
        {
        }

        /// <summary>
        /// Constructor accepting endpoint configuration name
        /// </summary>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration</param>
        public AppLicenseManagerProxy(string endpointConfigurationName) :
            base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Constructor accepting endpoint configuration name and remote address
        /// </summary>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration</param>
        /// <param name="remoteAddress">The address of the remote service</param>
        public AppLicenseManagerProxy(string endpointConfigurationName, string remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Constructor accepting endpoint configuration name and endpoint address
        /// </summary>
        /// <param name="endpointConfigurationName">Name of the endpoint configuration</param>
        /// <param name="remoteAddress">The endpoint address</param>
        public AppLicenseManagerProxy(string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Constructor accepting remote binding and end point address
        /// </summary>
        /// <param name="binding">The binding to use</param>
        /// <param name="remoteAddress">The end point address</param>
        public AppLicenseManagerProxy(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(binding, remoteAddress)
        {
        }

        #endregion

        #region IAppLicenseManager Members

        /// <summary>
        /// Gets a collection of LicenseUserId strings
        /// </summary>
        /// <returns></returns>
        public List<string> GetLicenseUserIdList()
        {
            return Channel.GetLicenseUserIdList();
        }

        /// <summary>
        /// Gets all the licenses
        /// </summary>
        /// <returns></returns>
        public List<PelroVanLicense> GetLicenses()
        {
            return Channel.GetLicenses();
        }

        /// <summary>
        /// Gets the active licenses user Id
        /// </summary>
        /// <returns></returns>
        public string GetActiveLicenseUserId()
        {
            return Channel.GetActiveLicenseUserId();
        }

        /// <summary>
        /// Gets the currently active license
        /// </summary>
        /// <returns></returns>
        public PelroVanLicense GetActiveLicense()
        {
            return Channel.GetActiveLicense();
        }

        /// <summary>
        /// Updates a License
        /// </summary>
        /// <remarks>
        /// If the license encountered is the currently active license, then the 
        /// License will be updated - and the current active license will be updated as well.
        /// </remarks>
        /// <param name="license">A License object</param>
        public void UpdateLicense(PelroVanLicense license)
        {
            Channel.UpdateLicense(license);
        }

        /// <summary>
        /// Adds a Pelrovan License to the License Manager
        /// </summary>
        /// <param name="licenseToAdd"></param>
        public void AddLicense(PelroVanLicense licenseToAdd)
        {
            Channel.AddLicense(licenseToAdd);
        }

        /// <summary>
        /// Removes a License from the License manager
        /// </summary>
        /// <remarks>
        /// Ideally removal of a valid Pelrovan License should not be allowed
        /// </remarks>
        /// <param name="licenseUserId">The Id of the license</param>
        public void RemoveLicense(string licenseUserId)
        {
            Channel.RemoveLicense(licenseUserId);
        }

        /// <summary>
        /// Sets the active license
        /// </summary>
        /// <param name="licenseUserId">The license UserId</param>
        public void SetActiveLicense(string licenseUserId)
        {
            Channel.SetActiveLicense(licenseUserId);
        }

        /// <summary>
        /// Checks to see whether a License with a specified license id exists
        /// </summary>
        /// <param name="licenseUserId">The user id of the license</param>
        /// <returns>True is license exits, false if not</returns>
        public bool LicenseExists(string licenseUserId)
        {
            return Channel.LicenseExists(licenseUserId);
        }

        #endregion
    }
}
