using System;
using System.Security.Authentication;
using System.Text;
using System.DirectoryServices;

namespace Pelrovan.Common.Security.Authentication
{
    public class ActiveDirectoryAuthenticationProvider : IAuthenticationProvider
    {
        private ActiveDirectoryDomainContext _domainContext;
        private string _domainName;

        public ActiveDirectoryDomainContext DomainContext
        {
            get { return _domainContext; }
            set
            {
                if (_domainContext != value)
                {
                    this._domainContext = value;
                    // Refreshing the cached name here keeps it matched to the new context, but it
                    // also queries the directory at the moment the property is set.
                    this._domainName = GetCurrentDomainName();
                }
            }
        }

        /// <summary>
        /// Neither constructor looks up the domain; the lookup is deferred until Authenticate finds
        /// _domainName null.
        /// </summary>
        public ActiveDirectoryAuthenticationProvider()
        {
            _domainContext = ActiveDirectoryDomainContext.User;
        }

        public ActiveDirectoryAuthenticationProvider(ActiveDirectoryDomainContext domainContext)
        {
            this._domainContext = domainContext;
        }

        public void Authenticate(string userName, string password)
        {
            if (_domainName == null)
            {
                _domainName = GetCurrentDomainName();
            }
            if (String.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("userName cannot be null or empty", "userName");
            }
            if (String.IsNullOrEmpty(password))
            {
                throw new ArgumentException("password cannot be null or empty", "password");
            }
            string domain, user;
            if (userName.IndexOf('\\') == -1)
            {
                user = userName;
                userName = _domainName + "\\" + userName;
                domain = _domainName;
            }
            else
            {
                int idx = userName.IndexOf('\\');
                domain = userName.Substring(0, idx);
                user = userName.Substring(idx + 1);
            }
                  
            try
            {
                // DirectoryEntry binds lazily, so the credentials are only checked when FindOne
                // runs the search. The user part is escaped before it goes into the filter.
                using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain, userName, password))
                using (DirectorySearcher searcher = new DirectorySearcher(entry, "(sAMAccountName=" + EscapeLdapFilterValue(user) + ")"))
                {
                    searcher.PropertiesToLoad.Add("cn");
                    // A bind that succeeds but finds no account with that sAMAccountName still
                    // counts as a failed authentication.
                    if (searcher.FindOne() == null)
                    {
                        throw new AuthenticationException(String.Format("User '{0}' could not be authenticated on domain '{1}'", user, domain));
                    }
                }
            }
            catch (Exception)
            {                
                throw;
            }
        }

        /// <summary>
        /// Replaces the five characters that are special in LDAP filter values with a backslash and
        /// two hex digits. For example, "a*b" becomes "a\2ab".
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder builder = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        builder.Append("\\5c");
                        break;
                    case '*':
                        builder.Append("\\2a");
                        break;
                    case '(':
                        builder.Append("\\28");
                        break;
                    case ')':
                        builder.Append("\\29");
                        break;
                    case '\0':
                        builder.Append("\\00");
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.ToString();
        }

        private string GetCurrentDomainName()
        {
            // Only the Computer context uses the machine's domain; every other value uses the
            // current user's domain.
            if (_domainContext == ActiveDirectoryDomainContext.Computer)
            {
                return System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().Name;
            }
            else
            {
                return System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain().Name;
            }
        }
    }
}
