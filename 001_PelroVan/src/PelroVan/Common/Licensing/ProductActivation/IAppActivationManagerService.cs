/*
 * WCF contract for this installation's product activation: read the status and the activation
 * identifier, activate with a key and identifier, or deactivate.
 */
using System;
using System.ServiceModel;
using Pelrovan.Common.Licensing;

namespace Pelrovan.Common.Licensing.ProductActivation
{
 /// <summary>
 /// Published as AppActivationManagerService in its own namespace; clients must use both to bind to
 /// it.
 /// </summary>
 [ServiceContract(Namespace = "http://services.vendor.example/Internal/AppActivationManagerService/200901"
   , Name = "AppActivationManagerService")]
 public interface IAppActivationManagerService
 {        
  [OperationContract(Action = "http://services.vendor.example/Internal/AppActivationManagerService/200901/GetStatus")]
  ProductActivationStatus GetStatus();

  [OperationContract(Action = "http://services.vendor.example/Internal/AppActivationManagerService/200901/GetActivationIdentifier")]
  Guid GetActivationIdentifier();

  [OperationContract(Action = "http://services.vendor.example/Internal/AppActivationManagerService/200901/Deactivate")]
  void Deactivate();

  /// <summary>
  /// The result is a ProductActivationStatus, so outcomes such as MaximumNumberReached or
  /// ActivationFileInvalid come back as values to inspect.
  /// </summary>
  [OperationContract(Action = "http://services.vendor.example/Internal/AppActivationManagerService/200901/Activate")]
  ProductActivationStatus Activate(string key, Guid activationIdentifier);
 }
}
