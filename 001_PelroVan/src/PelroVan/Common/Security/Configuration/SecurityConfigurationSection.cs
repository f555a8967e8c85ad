/*
 * Defines a configuration section that selects an encryption mode, defaulting to EncryptionKey,
 * and carries an encryption-key element and a certificate element. Each property reads and writes
 * the section's indexed store under its configured name.
 */
using System.ServiceModel.Configuration;
using System.Configuration;

namespace Pelrovan.Common.Security.Configuration
{
    public class SecurityConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("encryptionMode", DefaultValue = EncryptionMode.EncryptionKey)]
        public EncryptionMode EncryptionMode
        {
            get { return (EncryptionMode)this["encryptionMode"]; }
            set { this["encryptionMode"] = value; }
        }

        [ConfigurationProperty("encryptionKey")]
        public EncryptionKeyElement EncryptionKey
        {
            get { return ((EncryptionKeyElement)(this["encryptionKey"])); }
            set { this["encryptionKey"] = value; }
        }

        [ConfigurationProperty("certificate")]
        public X509RecipientCertificateServiceElement Certificate
        {
            get { return ((X509RecipientCertificateServiceElement)(this["certificate"])); }
            set { this["certificate"] = value; }
        }
    }
}
