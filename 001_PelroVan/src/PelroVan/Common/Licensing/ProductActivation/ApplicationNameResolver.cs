/*
 * Names the application of a product for its registry key (Software\Pelrovan\<name>\<version>).
 * A product id names its application; no other mapping is known.
 */
namespace Pelrovan.Common.Licensing.ProductActivation
{
    public static class ApplicationNameResolver
    {
        public static string GetApplicationName(string productId)
        {
            return productId;
        }
    }
}
