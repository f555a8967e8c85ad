/*
 * Internal WCF client for the license service contract. Every operation passes its arguments
 * straight to the ClientBase channel and returns the remote result. LicenseServiceClient creates
 * it either from the named endpoint configuration for the local manager or from a binding and
 * address built in code.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using PelroVan.Common.Licensing;

namespace Pelrovan.Common.Licensing.WebServices
{
    internal class LicenseServiceProxy : ClientBase<ILicenseService>, ILicenseService
    {
        internal LicenseServiceProxy()
        { }

        internal LicenseServiceProxy(string endpointConfigurationName)
            : base(endpointConfigurationName)
        { }

        internal LicenseServiceProxy(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        internal LicenseServiceProxy(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        internal LicenseServiceProxy(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        { }

        public LicenseAuthenticationStatus Login(string userId, string password)
        {
            return Channel.Login(userId, password);
        }

        public PelroVanLicense GetPelroVanLicense()
        {
            return Channel.GetPelroVanLicense();
        }

        public PelroVanLicense ForceGetPelroVanLicense(string userId, string forceGetPassword)
        {
            return Channel.ForceGetPelroVanLicense(userId, forceGetPassword);
        }

        /// <summary>
        /// Only sends the logout. Closing the channel is left to the caller, as
        /// LicenseServiceClient.EndSession does right after this call.
        /// </summary>
        public void Logout()
        {
            Channel.Logout();
        }
    }
}
