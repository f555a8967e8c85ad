/*
 * Result of activating, deactivating or querying a product, each value with a user-facing
 * Description. Activated is the zero value, so it is what an unassigned status field holds; set
 * the field explicitly.
 */
using System.ComponentModel;

namespace Pelrovan.Common.Licensing
{
    public enum ProductActivationStatus
    {
        [Description("The Product was activated.")]
        Activated,
        [Description("The maximum number of allowed instances has already been reached.")]
        MaximumNumberReached,
        [Description("The Product was deactivated.")]
        Deactivated,
        [Description("The Product is not licensed.")]
        ProductNotLicensed,
        [Description("The Product has been activated, but the activation file has an invalid format.")]
        ActivationFileInvalid,
        [Description("The Product has not been activated")]
        NotActivated,
        [Description("An unspecified event occurred.")]
        Unspecified
    }
}
