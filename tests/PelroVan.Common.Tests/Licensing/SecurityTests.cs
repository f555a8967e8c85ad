using System;
using System.Configuration;
using System.Security;
using System.Security.Authentication;
using Pelrovan.Common.Security.Authentication;
using Pelrovan.Common.Security.Configuration;
using Xunit;

namespace PelroVan.Common.Tests.Licensing
{
    /// <summary>
    /// L49, L50, L51: authentication service, security configuration section, SecureString conversions.
    /// </summary>
    public class SecurityTests
    {
        private sealed class AcceptingProvider : IAuthenticationProvider
        {
            public void Authenticate(string userName, string password)
            {
                if (password != "right")
                {
                    throw new AuthenticationException(userName);
                }
            }
        }

        [Fact]
        public void Active_directory_authentication_fails_where_no_domain_answers()
        {
            AuthenticationService service = new AuthenticationService(typeof(ActiveDirectoryAuthenticationProvider));

            Assert.False(service.Authenticate(@"NODOMAIN\user", "password"));
        }

        [Fact]
        public void Authentication_issues_one_token_per_user_only_after_success()
        {
            AuthenticationService service = new AuthenticationService(new AcceptingProvider());

            Assert.False(service.Authenticate("Anna", "wrong"));
            Assert.ThrowsAny<Exception>(() => service.GetSecurityTokenForAuthenticatedUser("Anna"));
            Assert.True(service.Authenticate("Anna", "right"));
            string token = service.GetSecurityTokenForAuthenticatedUser("ANNA");
            Assert.True(service.Authenticate("anna", "right"));
            Assert.Equal(token, service.GetSecurityTokenForAuthenticatedUser("anna"));
        }

        [Fact]
        public void Authentication_service_rejects_a_type_that_is_no_provider()
        {
            Assert.Throws<ArgumentException>(() => new AuthenticationService(typeof(string)));
            Assert.Throws<ArgumentNullException>(() => new AuthenticationService((IAuthenticationProvider)null));
        }

        [Fact]
        public void Security_section_is_read_from_the_configuration()
        {
            SecurityConfigurationSection section = (SecurityConfigurationSection)ConfigurationManager.GetSection("pelrovanSecurity");
            SignatureSection signature = (SignatureSection)ConfigurationManager.GetSection("pelrovanSignature");

            Assert.Equal(EncryptionMode.Certificate, section.EncryptionMode);
            Assert.NotNull(section.EncryptionKey);
            Assert.Equal(EncryptionMode.EncryptionKey, new SecurityConfigurationSection().EncryptionMode);
            Assert.Equal("<RSAKeyValue><Modulus>AQAB</Modulus></RSAKeyValue>", signature.Signature.RSAKeyValue);
        }

        [Fact]
        public void Secure_string_round_trip_is_read_only()
        {
            SecureString secure = "p@ss wörd".ToSecureString();

            Assert.Equal("p@ss wörd", secure.ToInsecureString());
            Assert.True(secure.IsReadOnly());
            Assert.Throws<ArgumentNullException>(() => ((SecureString)null).ToInsecureString());
        }
    }

    /// <summary>
    /// Holds a SignatureElement, which no library section does, so that the test config can carry one.
    /// </summary>
    public class SignatureSection : ConfigurationSection
    {
        [ConfigurationProperty("signature")]
        public SignatureElement Signature
        {
            get { return (SignatureElement)this["signature"]; }
        }
    }
}
