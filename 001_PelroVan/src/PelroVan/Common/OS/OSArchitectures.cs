/*
 * Operating system word size with display text; b32 is 0 and so the default, and Unknown follows
 * at 2.
 */
using System.ComponentModel;
using Pelrovan.Common.Helpers;

namespace Pelrovan.Common.OS
{
    /// <summary>
    /// Defines the OS architectures supported by .NET Framework.
    /// </summary>
    public enum OSArchitectures
    {
        [Description("32 bit")]
        b32 = 0,
        [Description("64 bit")]
        b64 = 1,
        [Description("Unknown")]
        Unknown
    }
}
