/*
 * Names the two sources a configuration setting can come from: an environment variable or a
 * special folder.
 */
using System;
using System.Linq;

namespace Pelrovan.Common.Configuration
{
    /// <summary>
    /// Provides indicates if config params are from Environment variable
    /// or via the SpecialFolder type.
    /// </summary>
    public enum ConfigType
    {
        EnvironmentVariable,
        SpecialFolder
    }
}
