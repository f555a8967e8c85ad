/*
 * Wraps an IAuthenticationProvider and hands out a security token per user. A successful
 * Authenticate stores a new GUID string under the upper-cased user name unless one already exists,
 * and GetSecurityTokenForAuthenticatedUser returns that stored string. Both calls lock the same
 * object, so access to the token dictionary is serialized. Current is a static slot that callers
 * fill with a shared instance.
 */
using System;
using System.Collections.Generic;

namespace Pelrovan.Common.Security.Authentication
{
    public class AuthenticationService
    {
        private IAuthenticationProvider _authenticationProvider;
        private Dictionary<string, string> _securityTokens;

        public static AuthenticationService Current
        {
            get { return _current; }
            set { _current = value; }
        }
        
        private static AuthenticationService _current = null;

        private object _lockObject = new object();
        private AuthenticationService()
        {
            this._securityTokens = new Dictionary<string, string>();
        }

        /// <summary>
        /// Activator.CreateInstance needs the type to have a public parameterless constructor, in
        /// addition to implementing the interface.
        /// </summary>
        public AuthenticationService(Type authenticationProvider)
            : this()
        {
            if (!(typeof(IAuthenticationProvider).IsAssignableFrom(authenticationProvider)))
            {
                throw new ArgumentException(String.Format("The type passed as authenticationProvider does not implement the interface {0}", typeof(IAuthenticationProvider).FullName), "authenticationProvider");
            }
            this._authenticationProvider = (IAuthenticationProvider)(Activator.CreateInstance(authenticationProvider));
        }

        public AuthenticationService(IAuthenticationProvider authenticationProvider)
            : this()
        {
            if (authenticationProvider == null)
            {
                throw new ArgumentNullException("authenticationProvider", "AuthenticationProvider cannot be null");
            }
            this._authenticationProvider = authenticationProvider;
        }

        public bool Authenticate(string userName, string password)
        {
            lock (this._lockObject)
            {           
                // The invariant upper-case key makes "Admin" and "ADMIN" share one token. A null
                // userName throws here, before the provider is called.
                string key = userName.ToUpperInvariant();

                try
                {
                    this._authenticationProvider.Authenticate(userName, password);
                }
                catch (Exception)
                {                    
                    // Any exception from the provider, including argument errors, is reported as
                    // false.
                    return false;
                }
                // A token is created only on the first successful login and is reused afterwards;
                // nothing here removes it.
                if (!this._securityTokens.ContainsKey(key))
                {
                    this._securityTokens.Add(key, Guid.NewGuid().ToString());
                }
                return true;
            }
        }

        public string GetSecurityTokenForAuthenticatedUser(string userName)
        {
            lock (this._lockObject)
            {
                // Throws KeyNotFoundException for a user who has never authenticated successfully
                // through this instance.
                return this._securityTokens[userName.ToUpperInvariant()];
            }
        }

    }
}
