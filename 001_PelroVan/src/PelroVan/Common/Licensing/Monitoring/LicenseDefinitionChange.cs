/*
 * Bit flags naming what changed in a license definition, e.g. ExpiryDate | LicensedProducts = 6;
 * None is a set bit, not zero.
 */
using System;


namespace Pelrovan.Common.Licensing.Monitoring
{
    [Flags]
    public enum LicenseDefinitionChange
    {
        Undefined = 0,
        None = 0x01,
        ExpiryDate = 0x02,
        LicensedProducts = 0x04
    }
}
