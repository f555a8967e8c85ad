/*
 * WCF contract for a license store that holds several licenses keyed by license user id, one of
 * which is the active one. Callers list ids or whole licenses, add, update or remove a license,
 * check that one exists, and choose or read the active license.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using PelroVan.Common.Licensing;

namespace Pelrovan.Common.Licensing
{
 /// <summary>
 /// The Name setting publishes the contract as LicenseManagerService rather than the interface
 /// name, so clients must bind to that name in this namespace.
 /// </summary>
 [ServiceContract(Namespace = "http://services.vendor.example/Internal/AppLicenseManagerService/200901"
  , Name = "LicenseManagerService")]
 public interface IAppLicenseManagerService
 {
  /// <summary>
  /// The Action ends in GetLicenseIdList while the method is GetLicenseUserIdList; client and
  /// service match on the Action string, not the method name.
  /// </summary>
  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/GetLicenseIdList")]
  System.Collections.Generic.List<string> GetLicenseUserIdList();

  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/GetLicenses")]
  System.Collections.Generic.List<PelroVanLicense> GetLicenses();

  /// <summary>
  /// Same here: the Action says GetActiveLicenseId for GetActiveLicenseUserId, so renaming the
  /// method leaves the wire name unchanged.
  /// </summary>
  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/GetActiveLicenseId")]
  string GetActiveLicenseUserId();

  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/GetActiveLicense")]
  PelroVanLicense GetActiveLicense();

  /// <summary>
  /// UpdateLicense and AddLicense take a whole PelroVanLicense, while RemoveLicense,
  /// SetActiveLicense and LicenseExists identify a license only by its user id string.
  /// </summary>
  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/UpdateLicense")]
  void UpdateLicense(PelroVanLicense license);

  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/AddLicense")]
  void AddLicense(PelroVanLicense licenseToAdd);

  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/RemoveLicense")]
  void RemoveLicense(string licenseUserId);

  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/SetActiveLicense")]
  void SetActiveLicense(string licenseUserId);

  [OperationContract(Action = "http://services.vendor.example/Internal/AppLicenseManagerService/200901/LicenseExists")]
  bool LicenseExists(string licenseUserId);
 }
}
