/*
 * Directory object kinds as bit flags, so Computer | User gives 3; each Description holds the
 * lowercase class name.
 */
using System;
using Pelrovan.Common.Helpers;
using System.ComponentModel;

namespace Pelrovan.Common.DirectoryServices
{
    [Flags]
    public enum ObjectClass
    {
        None = 0,
        [Description("computer")]
        Computer = 0x1,
        [Description("user")]
        User = 0x2,
        [Description("group")]
        Group = 0x4     
    }
}
