namespace Pelrovan.Common.Licensing.WebServices
{
    static class EndpointConfigurationNames
    {
        public const string LicenseService = "WSHttpBinding_ILicenseService";
        public const string ProductActivation = "WSHttpBinding_IProductActivation";
    }
}
