/*
 * Checks AuthenticationService with the Active Directory provider and with a local provider that
 * accepts one password. It also covers the service constructor's argument checks, reading the
 * pelrovanSecurity configuration section, and the SecureString extension conversions. The token
 * test shows that the service keeps per-user state between Authenticate and
 * GetSecurityTokenForAuthenticatedUser, so each test creates its own service.
 */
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
    /// Authentication service, security configuration section, SecureString conversions.
    /// </summary>
    public class SecurityTests
    {
        /// <summary>
        /// Throws AuthenticationException unless the password is exactly "right", which lets the
        /// tests drive both success and failure without a directory.
        /// </summary>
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

            // A domain that answers nowhere must make Authenticate return false rather than throw.
            Assert.False(service.Authenticate(@"NODOMAIN\user", "password"));
        }

        [Fact]
        public void Authentication_issues_one_token_per_user_only_after_success()
        {
            AuthenticationService service = new AuthenticationService(new AcceptingProvider());

            // A failed Authenticate returns false and issues no token, so asking for a token right
            // after it throws.
            Assert.False(service.Authenticate("Anna", "wrong"));
            Assert.ThrowsAny<Exception>(() => service.GetSecurityTokenForAuthenticatedUser("Anna"));
            Assert.True(service.Authenticate("Anna", "right"));
            // User names match without regard to case: the token issued after logging in as Anna
            // is fetched as ANNA, and a second successful login as anna keeps the same token.
            string token = service.GetSecurityTokenForAuthenticatedUser("ANNA");
            Assert.True(service.Authenticate("anna", "right"));
            Assert.Equal(token, service.GetSecurityTokenForAuthenticatedUser("anna"));
        }

        [Fact]
        public void Authentication_service_rejects_a_type_that_is_no_provider()
        {
            // A Type that does not implement IAuthenticationProvider gives ArgumentException, and
            // a null provider instance gives ArgumentNullException.
            Assert.Throws<ArgumentException>(() => new AuthenticationService(typeof(string)));
            Assert.Throws<ArgumentNullException>(() => new AuthenticationService((IAuthenticationProvider)null));
        }

        [Fact]
        public void Security_section_is_read_from_the_configuration()
        {
            // Needs a pelrovanSecurity section in the test assembly's configuration file with the
            // encryption mode set to Certificate.
            SecurityConfigurationSection section = (SecurityConfigurationSection)ConfigurationManager.GetSection("pelrovanSecurity");

            Assert.Equal(EncryptionMode.Certificate, section.EncryptionMode);
        }

        [Fact]
        public void Secure_string_round_trip_is_read_only()
        {
            // The space and the non-ASCII letter check that the round trip keeps every character.
            // The SecureString produced is expected to be read-only, and converting a null one
            // throws ArgumentNullException.
            SecureString secure = "p@ss wörd".ToSecureString();

            Assert.Equal("p@ss wörd", secure.ToInsecureString());
            Assert.True(secure.IsReadOnly());
            Assert.Throws<ArgumentNullException>(() => ((SecureString)null).ToInsecureString());
        }
    }
}
