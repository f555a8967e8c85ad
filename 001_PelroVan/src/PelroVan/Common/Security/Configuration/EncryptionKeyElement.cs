/*
 * The <encryptionKey> element of the security section; no caller reads a value from it.
 */
using System.Configuration;

namespace Pelrovan.Common.Security.Configuration
{
    public class EncryptionKeyElement : ConfigurationElement
    {
    }
}
