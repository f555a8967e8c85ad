/*
 * Stand-in for the product activation web service (IProductActivation). It always refuses: Login
 * answers LicenseNotFound, and activation or deactivation answers ProductNotLicensed with no key.
 */
using System;
using System.ServiceModel;
using NetServicesV52;
using Pelrovan.Common.Licensing;
using Pelrovan.Common.Licensing.WebServices;

namespace Stubs.LicenseServices
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class RefusingProductActivationService : IProductActivation
    {
        public LicenseAuthenticationStatus Login(string userId, string password)
        {
            Refused.Log("Login", userId);
            return LicenseAuthenticationStatus.LicenseNotFound;
        }

        public ProductActivationResponse ActivateProduct(string productId, Guid activationIdentifier)
        {
            return Refuse("ActivateProduct", productId);
        }

        public ProductActivationResponse DeactivateProduct(string productId, Guid activationIdentifier)
        {
            return Refuse("DeactivateProduct", productId);
        }

        public void Logout()
        {
        }

        private static ProductActivationResponse Refuse(string operation, string productId)
        {
            Refused.Log(operation, productId);
            return new ProductActivationResponse
            {
                ActivationKey = null,
                Message = Refused.Message,
                Status = ProductActivationStatus.ProductNotLicensed
            };
        }
    }
}
