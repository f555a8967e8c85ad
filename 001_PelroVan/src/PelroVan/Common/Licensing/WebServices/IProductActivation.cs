/*
 * Session-based product activation service: Login opens the session, ActivateProduct or
 * DeactivateProduct run within it, and a one-way Logout closes it. Both product calls name the
 * product by id and the installation by a Guid.
 */
using System;
using System.ServiceModel;
using NetServicesV52;

namespace Pelrovan.Common.Licensing.WebServices
{
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IProductActivation
    {
        [OperationContract(Action = "http://tempuri.org/IProductActivation/Login", ReplyAction = "http://tempuri.org/IProductActivation/LoginResponse")]
        LicenseAuthenticationStatus Login(string userId, string password);

        /// <summary>
        /// Not initiating, so WCF refuses it before Login; the Action and ReplyAction strings must
        /// match the service exactly.
        /// </summary>
        [OperationContract(IsInitiating = false, Action = "http://tempuri.org/IProductActivation/ActivateProduct", ReplyAction = "http://tempuri.org/IProductActivation/ActivateProductResponse")]
        ProductActivationResponse ActivateProduct(string productId, Guid activationIdentifier);

        [OperationContract(IsInitiating = false, Action = "http://tempuri.org/IProductActivation/DeactivateProduct", ReplyAction = "http://tempuri.org/IProductActivation/DeactivateProductResponse")]
        ProductActivationResponse DeactivateProduct(string productId, Guid activationIdentifier);

        /// <summary>
        /// One-way and terminating: no reply or fault comes back, and the session ends, so later
        /// calls on this channel fail.
        /// </summary>
        [OperationContract(IsOneWay = true, IsTerminating = true, Action = "http://tempuri.org/IProductActivation/Logout")]
        void Logout();
    }
}
