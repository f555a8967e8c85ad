/*
 * Stand-in for the licence web service (ILicenseService). It always refuses: it knows no licence,
 * so Login answers LicenseNotFound and every licence request fails with a fault.
 */
using System;
using System.ServiceModel;
using Pelrovan.Common.Licensing;
using Pelrovan.Common.Licensing.WebServices;
using PelroVan.Common.Licensing;

namespace Stubs.LicenseServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class RefusingLicenseService : ILicenseService
    {
        public LicenseAuthenticationStatus Login(string userId, string password)
        {
            Refused.Log("Login", userId);
            return LicenseAuthenticationStatus.LicenseNotFound;
        }

        public PelroVanLicense GetPelroVanLicense()
        {
            throw Refused.Fault("GetPelroVanLicense", null);
        }

        public PelroVanLicense ForceGetPelroVanLicense(string userId, string forceGetPassword)
        {
            throw Refused.Fault("ForceGetPelroVanLicense", userId);
        }

        public void Logout()
        {
        }
    }
}
