/*
 * Processor architectures with display names, numbered implicitly from X86 at 0 to Unknown at 6,
 * so X86 is the default and inserting a member shifts every later value.
 */
using System.ComponentModel;

namespace Pelrovan.Common.OS
{
    /// <summary>
    /// Defines the platform architectures supported by the .NET Framework.
    /// </summary>
    public enum PlatformArchitectures
    {
        [Description("x86")]
        X86,
        [Description("MIPS")]
        MIPS,
        [Description("Alpha")] 
        ALPHA,
        [Description("PowerPC")]
        POWERPC,
        [Description("Intel Itanium Processor Family (IPF)")]
        IA64,
        [Description("x64")]
        X64,
        [Description("Unknown")]
        Unknown
    }
}
