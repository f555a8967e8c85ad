/*
 * Account type codes as stored in the directory's sAMAccountType attribute; the leading hex digit
 * of each value marks the category (group, alias, account, application group) and the last digit a
 * variant within it.
 */
namespace Pelrovan.Common.DirectoryServices
{
    /// <summary>
    /// Not marked Flags, and the values are not bit-disjoint, so match a raw attribute value by
    /// equality: 0x30000001 is SAM_MACHINE_ACCOUNT and must not be read as SAM_NORMAL_USER_ACCOUNT
    /// plus a bit. SAM_ACCOUNT_TYPE_MAX equals int.MaxValue, the top of the enum's int range.
    /// </summary>
    public enum sAMAccountTypes
    {
        /// <summary>
        /// Corresponds to ADS_SAM_GROUP_OBJECT value. 0x10000000.
        /// </summary>
        SAM_GROUP_OBJECT = 0x10000000,
        /// <summary>
        /// Corresponds to ADS_SAM_NON_SECURITY_GROUP_OBJECT value. 0x10000001.
        /// </summary>
        SAM_NON_SECURITY_GROUP_OBJECT = 0x10000001, 
        /// <summary>
        /// Corresponds to ADS_SAM_ALIAS_OBJECT value. 0x20000000.
        /// </summary>
        SAM_ALIAS_OBJECT = 0x20000000, 
        /// <summary>
        /// Corresponds to ADS_SAM_NON_SECURITY_ALIAS_OBJECT value. 0x20000001.
        /// </summary>
        SAM_NON_SECURITY_ALIAS_OBJECT = 0x20000001, 
        /// <summary>
        /// Corresponds to ADS_SAM_NORMAL_USER_ACCOUNT value. 0x30000000.
        /// </summary>
        SAM_NORMAL_USER_ACCOUNT = 0x30000000, 
        /// <summary>
        /// Corresponds to ADS_SAM_MACHINE_ACCOUNT value. 0x30000001.
        /// </summary>
        SAM_MACHINE_ACCOUNT = 0x30000001, 
        /// <summary>
        /// Corresponds to ADS_SAM_TRUST_ACCOUNT value. 0x30000002.
        /// </summary>
        SAM_TRUST_ACCOUNT = 0x30000002, 
        /// <summary>
        /// Corresponds to ADS_SAM_APP_BASIC_GROUP value. 0x40000000
        /// </summary>
        SAM_APP_BASIC_GROUP = 0x40000000, 
        /// <summary>
        /// Corresponds to ADS_SAM_APP_QUERY_GROUP value. 0x40000001
        /// </summary>
        SAM_APP_QUERY_GROUP = 0x40000001, 
        /// <summary>
        /// Corresponds to ADS_SAM_ACCOUNT_TYPE_MAX value. 0x7fffffff. 
        /// </summary>
        SAM_ACCOUNT_TYPE_MAX = 0x7fffffff 
    }
}
