/*
 * Session-based license service: Login starts the session, license reads run inside it, and a
 * one-way Logout ends it.
 */
using System.Net.Security;
using PelroVan.Common.Licensing;
using System.ServiceModel;

namespace Pelrovan.Common.Licensing.WebServices
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface ILicenseService
    {
        [OperationContract(ProtectionLevel = ProtectionLevel.None)]
        LicenseAuthenticationStatus Login(string userId, string password);

        /// <summary>
        /// IsInitiating false means WCF rejects this call unless Login has already opened the
        /// session.
        /// </summary>
        [OperationContract(IsInitiating = false)]
        PelroVanLicense GetPelroVanLicense();

        [OperationContract(IsInitiating = false, IsTerminating = false)]
        PelroVanLicense ForceGetPelroVanLicense(string userId, string forceGetPassword);

        [OperationContract(IsOneWay = true, IsTerminating = true)]
        void Logout();
    }
}
