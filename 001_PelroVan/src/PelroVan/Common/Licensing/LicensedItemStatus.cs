using System.ComponentModel;

namespace Pelrovan.Common.Licensing
{
    /// <summary>
    /// Indicates the result of validating a specified licensed item.
    /// </summary>
    public enum LicensedItemStatus
    {
        /// <summary>
        /// Indicates that the specified item is licensed.
        /// </summary>
        [Description("The specified item is Licensed")]
        Licensed = 0,
        /// <summary>
        /// Indicates that the specified item is licensed insofar
        /// as the product is licensed, but the maximum number of defined devices or instances has been
        /// reached. For Features or DataSource*'s, the specified Module is licensed bu the maximum
        /// number has been reached.
        /// </summary>
        [Description("The specified item is Licensed, but the maximum number of allowed instances has been" +
            " reached")]
        MaximumNumberReached,
        /// <summary>
        /// Indicates that the specified item is not licensed. It MAY or MAY NOT
        /// be the case that the License is invalid.
        /// </summary>
        [Description("The specified item is not Licensed")]
        NotLicensed
    }
}
