using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;

namespace Pelrovan.Common.DirectoryServices {
    /// <summary>
    /// Class used for searching in the Active Directory.
    /// </summary>
    public class ActiveDirectorySearcher : DirectorySearcher {
        private ObjectClass m_objectClass = ObjectClass.User | ObjectClass.Group;
        
        private string m_domain;
        private bool m_disposed;

        /// <summary>
        /// Gets or sets a <see cref="ObjectClass"/> value used to indicate which type of object should the search results contain.
        /// </summary>
        public ObjectClass ObjectClass {
            get {
                return this.m_objectClass;
            }
            set {
                this.m_objectClass = value;
                this.SetSearchFilter();
            }
        }
        
        /// <summary>
        /// Gets or sets AD domain.
        /// </summary>
        public string DomainName {
            get {
                return this.m_domain;
            }
            set {
                if (value != this.m_domain) {
                    this.m_domain = value;
                    this.SetSearchRoot();
                }
            }
        }

        /// <summary>
        /// Class constructor. By default it sets AD domain to current and ObjectClass to user and group.
        /// </summary>
        public ActiveDirectorySearcher() {
            this.PageSize = 1000;
            this.DomainName = GetCurrentDomainName();
            this.SetSearchRoot();
        }

        protected override void Dispose(bool disposing) {
            if (!m_disposed) {
                base.Dispose(disposing);
                m_disposed = true;
            }
        }        

        /// <summary>
        /// Gets the current domain name.
        /// </summary>
        /// <returns>A string that represents the current domain name.</returns>
        public static string GetCurrentDomainName() {
            try {
                return Domain.GetCurrentDomain().Name;
            } catch (DirectoryServicesCOMException ) {
                throw;
            }
        }

        /// <summary>
        /// Gets all the domains in current forest.
        /// </summary>
        /// <returns>A list of <see cref="Domain"/>s.</returns>
        public static List<Domain> GetDomains() {
            List<Domain> domains = new List<Domain>();
            Forest forest = Forest.GetCurrentForest();
            for (int i = 0; i < forest.Domains.Count; i++) {
                domains.Add(forest.Domains[i]);
            }
            return domains;
        }

        /// <summary>
        /// Search for specified <b>userId</b>'s account data.
        /// </summary>
        /// <param name="userId">User's name protocol logon name.</param>
        /// <returns>A <see cref="DirectoryItem"/>.</returns>
        public DirectoryItem GetUserData(string userId) {
            this.Filter = "(sAMAccountName=" + EscapeFilterValue(userId) + ")";
            SearchResult foundUser = this.FindOne();
            if (foundUser == null) {
                throw new Exception(string.Format("Could not find AD user info for user '{0}' at '{1}'", userId, this.SearchRoot.Path));
            }
            return CreateDirectoryItem(foundUser, this.m_domain);
        }

        /// <summary>
        /// Searches for an object by SID.
        /// </summary>
        /// <param name="sid">User SID.</param>
        /// <returns>The found <see cref="DirectoryItem"/>, or null if nothing was found.</returns>
        public DirectoryItem FindBySID(string sid) {
            string filter = this.Filter;
            Filter = string.Format("(objectsid={0})", EscapeFilterValue(sid));
            SearchResult result = FindOne();
            this.Filter = filter;
            if (result != null) {
                DirectoryItem user = CreateDirectoryItem(result, m_domain);
                user.SID = sid;
                return user;
            }

            return null;
        }

        /// <summary>
        /// Gets a user's display name.
        /// </summary>
        /// <param name="userName">User name to get display name for.</param>
        /// <returns>A string that represents a user's display name, or null if the user is not found or has none.</returns>
        public string GetUserDisplayName(string userName) {
            SearchResult searchResult = FindByUserName(userName);
            if (searchResult == null) {
                return null;
            }
            var displayName = searchResult.GetDirectoryEntry().Properties["displayName"].Value as string;
            return (displayName);
        }

        /// <summary>
        /// Finds a user by the specified name.
        /// </summary>
        /// <param name="userName">Name of the user to search for.</param>
        /// <returns>First user found which <b>userName</b> matches.</returns>
        public SearchResult FindByUserName(string userName) {
            string filter = this.Filter;

            var pos = userName.IndexOf("\\");
            if (pos == -1) { pos = userName.IndexOf("@"); }
            if(pos != -1) { userName = userName.Substring(pos + 1); }
            this.Filter = string.Format("(sAMAccountName={0})", EscapeFilterValue(userName));
            SearchResult result = FindOne();
            this.Filter = filter;
            return result;
        }
        
        /// <summary>
        /// Performs a search using the given object name as criteria with <see cref="ObjectNameComparisonType.StartsWith"/> comparison type.
        /// </summary>
        /// <param name="objectName">Name of the object to search for.</param>        
        /// <returns>A collection of objects.</returns>
        public SearchResultCollection FindAll(string objectName) {
            return this.FindAll(objectName, ObjectNameComparisonType.StartsWith);
        }
        
        /// <summary>
        /// Gets all users.
        /// </summary>
        /// <returns>A list of user strings.</returns>
        public List<string> GetUsers() {
            return this.GetUserAndGroups("(&(objectCategory=person)(objectClass=user))");
        }

        /// <summary>
        /// Gets all groups.
        /// </summary>
        /// <returns>A list of group strings.</returns>
        public List<string> GetGroups() {
            return this.GetUserAndGroups("(&(objectCategory=Group)(objectClass=group))");
        }

        public List<DirectoryItem> GetUsersAndGroupsData(string filter) {
            return this.GetUsersAndGroupsImpl(filter);
        }

        /// <summary>
        /// Gets the objects matching the given filter as "account name (name)" strings.
        /// </summary>
        /// <returns>A list of strings that represent users and groups.</returns>
        public List<string> GetUserAndGroups(string filter) {
            List<string> returnList = new List<string>();

            returnList.AddRange(this.GetUsersAndGroupsImpl(filter).Select(p => string.Format("{0} ({1})", p.SAMAccountName, p.Name)));

            return returnList;
        }

        /// <summary>
        /// Gets all objects matching the given filter, or the current object class filter when none is given.
        /// </summary>
        /// <param name="filter">Filter to use in the search.</param>
        /// <returns>A list of <see cref="DirectoryItem"/>.</returns>
        private List<DirectoryItem> GetUsersAndGroupsImpl(string filter) {
            List<DirectoryItem> returnList = new List<DirectoryItem>();

            if (!string.IsNullOrWhiteSpace(filter)) {
                this.Filter = filter;
            } else {
                this.Filter = CreateSearchFilter("", ObjectNameComparisonType.StartsWith);
            }

            SearchResultCollection sResultSet = base.FindAll();
            foreach (SearchResult searchResult in sResultSet) {
                DirectoryItem directoryItem = CreateDirectoryItem(searchResult, m_domain);
                returnList.Add(directoryItem);
            }
            sResultSet.Dispose();

            return returnList;
        }

        private static DirectoryItem CreateDirectoryItem(SearchResult searchResult, string defaultDomainName) {
            var domainDescription = GetDomainFriendlyName(defaultDomainName);

            DirectoryItem directoryItem = new DirectoryItem();
            directoryItem.Domain = domainDescription;

            foreach (string propertyName in searchResult.Properties.PropertyNames) {

                ResultPropertyValueCollection propertyValue = searchResult.Properties[propertyName];
                if (propertyValue.Count > 0) {
                    if (string.Equals(propertyName, "name", StringComparison.OrdinalIgnoreCase)) {
                        directoryItem.Name = propertyValue[0].ToString();
                    }
                    else if (string.Equals(propertyName, "samaccountname", StringComparison.OrdinalIgnoreCase)) {
                        directoryItem.SAMAccountName = propertyValue[0].ToString();
                    }
                    else if (string.Equals(propertyName, "objectsid", StringComparison.OrdinalIgnoreCase)) {
                        directoryItem.SID = new SecurityIdentifier((byte[])propertyValue[0], 0).ToString();
                    }
                    else if (string.Equals("distinguishedname", propertyName, StringComparison.OrdinalIgnoreCase)) {
                        directoryItem.DistinguishedName = propertyValue[0].ToString();
                    }
                    else if (string.Equals("samaccounttype", propertyName, StringComparison.OrdinalIgnoreCase)) {
                        directoryItem.sAMAccountType = (sAMAccountTypes)(int)propertyValue[0];
                    }
                }
            }

            return directoryItem;
        }

        /// <summary>
        /// Gets the group names of a user.
        /// </summary>
        /// <param name="userID">User's <b>sAMAccountName</b>.</param>
        /// <returns>A list of group names.</returns>
        public List<string> GetGroupsForUserID(string userID) {
            return this.GetGroups(userID, "(&(objectCategory=person)(objectClass=user))");
        }

        /// <summary>
        /// Gets the group names of a group.
        /// </summary>
        /// <param name="groupID">Group's <b>sAMAccountName</b>.</param>
        /// <returns>A list of group names.</returns>
        public List<string> GetGroupsForGroupID(string groupID) {
            return this.GetGroups(groupID,"(&(objectCategory=Group)(objectClass=group))");            
        }

        /// <summary>
        /// Gets the group names of an object, including the groups of those groups.
        /// </summary>
        /// <param name="userID">The object id (SAMAccountName).</param>
        /// <param name="filter">The search filter.</param>
        /// <returns>A list of group names.</returns>
        public List<string> GetGroups(string userID, string filter) {
            List<string> returnList = new List<string>();
            this.Filter = filter;            

            using (SearchResultCollection results = base.FindAll())
            foreach (SearchResult oResult in results) {
                List<string> groupNames = new List<string>();
                string uID = "";
                foreach (string sPropertyKey in oResult.Properties.PropertyNames) {
                    if (sPropertyKey == "memberof" || sPropertyKey == "samaccountname") {
                        foreach (var oPropertyValue in oResult.Properties[sPropertyKey]) {                            
                            if (sPropertyKey == "memberof") {
                                groupNames.Add(oPropertyValue.ToString());
                            }
                            else if (sPropertyKey == "samaccountname" && oPropertyValue.ToString() == userID) {
                                    uID = oPropertyValue.ToString();
                            }
                        }
                    }
                }
                if (uID == "") {
                    continue;
                }
                foreach (string memberOf in groupNames) {
                    string groupName = memberOf;
                    int pos = groupName.IndexOf("=", 1);
                    int pos2 = groupName.IndexOf(",", 1);
                    if (pos == -1) {
                        return null;
                    }
                    groupName = groupName.Substring(pos + 1, pos2 - pos - 1);
                    if (!returnList.Contains(groupName)) {
                        returnList.Add(groupName);
                        var parentGroups = this.GetGroupsForGroupID(groupName);
                        foreach (string member in parentGroups) {
                            if (!returnList.Contains(member)) {
                                returnList.Add(member);
                            }
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Gets groups for a specified user SAMAccountName.
        /// </summary>
        /// <param name="userId">Current user's <b>SAMAccountName</b>.</param>
        /// <returns>A list of <see cref="DirectoryItem"/> describing the user's groups.</returns>
        public List<DirectoryItem> GetGroupsForUser(string userId) {
            List<DirectoryItem> returnList = new List<DirectoryItem>();
            string filter = this.Filter;
            var domainName = GetDomainFriendlyName(this.m_domain);

            this.Filter = "(sAMAccountName=" + EscapeFilterValue(userId) + ")";
            SearchResult foundUser = this.FindOne();
            if (foundUser != null) {
                DirectoryEntry user = new DirectoryEntry(foundUser.Path);
                System.Collections.IEnumerable groups = user.Invoke("Groups") as System.Collections.IEnumerable;
                if (groups != null) {
                    foreach (var group in groups) {                        
                        DirectoryEntry groupEntry = new DirectoryEntry(group);
                        DirectoryItem directoryItem = new DirectoryItem();
                        directoryItem.Domain = domainName;
                        returnList.Add(directoryItem);
                        foreach (string propertyKey in groupEntry.Properties.PropertyNames) {
                            PropertyValueCollection propertyValue = groupEntry.Properties[propertyKey];
                            if (string.Equals(propertyKey, "name", StringComparison.OrdinalIgnoreCase)) {
                                directoryItem.Name = propertyValue.Value.ToString();
                            }
                            else if (string.Equals(propertyKey, "samaccountname", StringComparison.OrdinalIgnoreCase)) {
                                directoryItem.SAMAccountName = propertyValue.Value.ToString();
                            }
                            else if (string.Equals(propertyKey, "objectsid", StringComparison.OrdinalIgnoreCase)) {
                                directoryItem.SID = new SecurityIdentifier((byte[])propertyValue.Value, 0).ToString();
                            }
                            else if (string.Equals(propertyKey, "distinguishedname", StringComparison.OrdinalIgnoreCase)) {
                                directoryItem.DistinguishedName = propertyValue.Value.ToString();
                            }
                            else if (string.Equals(propertyKey, "samaccounttype", StringComparison.OrdinalIgnoreCase)) {
                                directoryItem.sAMAccountType = (sAMAccountTypes)(int)propertyValue.Value;
                            }
                        }
                    }
                }
            }
            this.Filter = filter;
            return returnList;
        }

        /// <summary>
        /// Performs a search using the given object name and comparison type.
        /// </summary>        
        /// <param name="objectName">Name of the object to search for.</param>
        /// <param name="objectNameComparison">A <see cref="ObjectNameComparisonType"/> value.</param>
        /// <returns>A collection of objects.</returns>
        public SearchResultCollection FindAll(string objectName, ObjectNameComparisonType objectNameComparison) {
            string filter = this.Filter;
            this.Filter = CreateSearchFilter(objectName, objectNameComparison);
            SearchResultCollection resultSet = base.FindAll();
            this.Filter = filter;
            return resultSet;
        }

        /// <summary>
        /// Performs a search using the given first and last name.
        /// </summary>        
        /// <param name="commonName">First name.</param> 
        /// <param name="surName">Last name.</param>
        /// <returns>A collection of objects.</returns>
        public SearchResultCollection FindAll(string commonName, string surName, ObjectNameComparisonType firstNameSearchLogic, ObjectNameComparisonType lastNameSearchLogic) {
            string filter = this.Filter;
            this.Filter = CreateSearchFilter(commonName, surName, firstNameSearchLogic, lastNameSearchLogic);
            SearchResultCollection resultSet = base.FindAll();
            this.Filter = filter;
            return resultSet;
        }

        /// <summary>
        /// Performs a search using the given first and last name with <see cref="ObjectNameComparisonType.StartsWith"/> comparison logic for both.
        /// </summary>        
        /// <param name="commonName">First name.</param> 
        /// <param name="surName">Last name.</param>
        /// <returns>A collection of objects.</returns>
        public SearchResultCollection FindAll(string commonName, string surName) {
            return this.FindAll(commonName, surName, ObjectNameComparisonType.StartsWith,ObjectNameComparisonType.StartsWith);
        }

        /// <summary>
        /// Gets a custom name for the specified domain.
        /// </summary>
        /// <param name="domain">Current domain.</param>
        /// <returns>A custom string representing the current domain.</returns>
        private static string GetDomainFriendlyName(string domain) {
            return Domain
                .GetDomain(new DirectoryContext(DirectoryContextType.Domain, domain))
                .GetDirectoryEntry().Properties["name"].Value.ToString();
        }

        /// <summary>
        /// Sets the search root.
        /// </summary>
        private void SetSearchRoot() {
            this.SearchRoot = new DirectoryEntry(string.Format("LDAP://{0}", this.m_domain));            
        }

        /// <summary>
        /// Escapes the characters that have a special meaning in an LDAP search filter.
        /// </summary>
        /// <param name="value">Value to escape.</param>
        /// <returns>The escaped value.</returns>
        private static string EscapeFilterValue(string value) {
            if (string.IsNullOrEmpty(value)) {
                return value;
            }
            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value) {
                switch (c) {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Creates the active directory seacher filter using the given object name and search logic.
        /// </summary>
        /// <param name="objectName">LDAP object name.</param>
        /// <param name="objectNameComparison">A <see cref="ObjectNameComparisonType"/> value.</param>
        /// <returns>A string representing the search filter.</returns>
        private string CreateSearchFilter(string objectName, ObjectNameComparisonType objectNameComparison) {
            var objectCategoryObjectClassPairs = new List<KeyValuePair<string, string>>();
            if ((this.m_objectClass & ObjectClass.User) == ObjectClass.User) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("user", "person"));
            }
            if ((this.m_objectClass & ObjectClass.Group) == ObjectClass.Group) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("group", "group"));
            }
            if ((this.m_objectClass & ObjectClass.Computer) == ObjectClass.Computer) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("computer", "computer"));
            }

            string filter = string.Empty;
            switch (objectCategoryObjectClassPairs.Count) {
                case 0:
                    filter = "(objectClass=*)";
                    break;
                case 1:
                    if (!string.IsNullOrWhiteSpace(objectName)) {
                        filter = string.Format("(&(objectClass={0})(objectCategory={1}) (|{2}))",
                            objectCategoryObjectClassPairs[0].Key, 
                            objectCategoryObjectClassPairs[0].Value, 
                            this.CreateSearchFilterExtension(objectName, objectNameComparison, objectCategoryObjectClassPairs[0].Key.Equals("user")));
                    }
                    else {
                        filter = string.Format("(&(objectClass={0})(objectCategory={1}))", 
                            objectCategoryObjectClassPairs[0].Key, 
                            objectCategoryObjectClassPairs[0].Value);                        
                    }
                    break;
                default:
                    StringBuilder sb = new StringBuilder("(|");
                    for (int i = 0; i < objectCategoryObjectClassPairs.Count; i++) {
                        if (!string.IsNullOrWhiteSpace(objectName)) {
                            sb.AppendFormat("(&(objectClass={0}) (objectCategory={1}) (|{2})) ",
                                objectCategoryObjectClassPairs[i].Key, 
                                objectCategoryObjectClassPairs[i].Value,
                                this.CreateSearchFilterExtension(objectName, objectNameComparison, objectCategoryObjectClassPairs[i].Key.Equals("user")));
                        }
                        else {
                            sb.AppendFormat("(&(objectClass={0}) (objectCategory={1})) ", 
                                objectCategoryObjectClassPairs[i].Key, 
                                objectCategoryObjectClassPairs[i].Value);
                        }
                    }
                    sb.Append(")");
                    filter = sb.ToString();
                    break;
            }
            return filter;
        }

        private string CreateSearchFilterExtension(string objectName, ObjectNameComparisonType comparisonType, bool isUser) {
            StringBuilder filterText = new StringBuilder();

            if (!string.IsNullOrEmpty(objectName)) {
                switch (comparisonType) {
                    case ObjectNameComparisonType.StartsWith:
                        if (isUser) {
                            filterText.AppendFormat("(cn={0}*)(sAMAccountName={0}*)", EscapeFilterValue(objectName));
                        }
                        else {
                            filterText.AppendFormat("(cn={0}*)(dn={0}*)", EscapeFilterValue(objectName));
                        }
                        break;
                    case ObjectNameComparisonType.Exact:
                        if (isUser) {
                            filterText.AppendFormat("(cn={0})(sAMAccountName={0})", EscapeFilterValue(objectName));
                        }
                        else {
                            filterText.AppendFormat("(cn={0})(dn={0})", EscapeFilterValue(objectName));
                        }                            
                        break;
                    default:
                        break;
                }
            }

            return filterText.ToString();
        }

        /// <summary>
        /// Creates search filter.
        /// </summary>
        /// <param name="firstName">First name.</param>
        /// <param name="lastName">Last name.</param>
        /// <param name="fnSearchLogic">First name search logic.</param>
        /// <param name="lnSearchLogic">Last name search logic.</param>
        /// <returns>A search filter string</returns>
        private string CreateSearchFilter(string firstName, string lastName, ObjectNameComparisonType fnSearchLogic, ObjectNameComparisonType lnSearchLogic) {
            var objectCategoryObjectClassPairs = new List<KeyValuePair<string, string>>();
            if ((this.m_objectClass & ObjectClass.User) == ObjectClass.User) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("user", "person"));
            }
            if ((this.m_objectClass & ObjectClass.Group) == ObjectClass.Group) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("group", "group"));
            }
            if ((this.m_objectClass & ObjectClass.Computer) == ObjectClass.Computer) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("computer", "computer"));
            }


            string filter = string.Empty;
            switch (objectCategoryObjectClassPairs.Count) {
                case 0:
                    filter = "(objectClass=*)";
                    break;
                case 1:
                    filter = string.Format("(&(objectClass={0})(objectCategory={1}) {2})", 
                        objectCategoryObjectClassPairs[0].Key, 
                        objectCategoryObjectClassPairs[0].Value, 
                        this.CreateSearchFilterExtension(firstName,lastName,fnSearchLogic,lnSearchLogic));
                    
                    break;
                default:
                    StringBuilder sb = new StringBuilder("(|");
                    for (int i = 0; i < objectCategoryObjectClassPairs.Count; i++) {
                        sb.AppendFormat("(&(objectClass={0}) (objectCategory={1}) {2}) ", 
                            objectCategoryObjectClassPairs[i].Key, 
                            objectCategoryObjectClassPairs[i].Value, 
                            this.CreateSearchFilterExtension(firstName, lastName, fnSearchLogic, lnSearchLogic));
                    }
                    sb.Append(")");
                    filter = sb.ToString();
                    break;
            }
            return filter;
        }

        /// <summary>
        /// Sets search filter.
        /// </summary>
        private void SetSearchFilter() {
            var objectCategoryObjectClassPairs = new List<KeyValuePair<string, string>>();
            if ((this.m_objectClass & ObjectClass.User) == ObjectClass.User) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("user", "person"));
            }
            if ((this.m_objectClass & ObjectClass.Group) == ObjectClass.Group) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("group", "group"));
            }
            if ((this.m_objectClass & ObjectClass.Computer) == ObjectClass.Computer) {
                objectCategoryObjectClassPairs.Add(new KeyValuePair<string, string>("computer", "computer"));
            }

            switch (objectCategoryObjectClassPairs.Count) {
                case 0:
                    this.Filter = "(objectClass=*)";
                    break;
                case 1:
                    this.Filter = string.Format("(&(objectClass={0})(objectCategory={1}))", objectCategoryObjectClassPairs[0].Key, objectCategoryObjectClassPairs[0].Value);
                    break;
                default:
                    StringBuilder sb = new StringBuilder("(|");
                    for (int i = 0; i < objectCategoryObjectClassPairs.Count; i++) {
                        sb.AppendFormat("(&(objectClass={0}) (objectCategory={1})) ", objectCategoryObjectClassPairs[i].Key, objectCategoryObjectClassPairs[i].Value);
                    }
                    sb.Append(")");
                    this.Filter = sb.ToString();
                    break;
            }
        }

        private string CreateSearchFilterExtension(string firstName, string lastName, ObjectNameComparisonType fnSearchLogic, ObjectNameComparisonType lnSearchLogic) {
            StringBuilder filterText = new StringBuilder();
            
            if (!string.IsNullOrEmpty(firstName)) {
                switch (fnSearchLogic) {
                    case ObjectNameComparisonType.StartsWith:
                        filterText.AppendFormat("(cn={0}*)", EscapeFilterValue(firstName));
                        break;
                    case ObjectNameComparisonType.Exact:
                        filterText.AppendFormat("(cn={0})", EscapeFilterValue(firstName));
                        break;
                    default:
                        break;
                }
            }
            if (!string.IsNullOrEmpty(lastName)) {
                switch (lnSearchLogic) {
                    case ObjectNameComparisonType.StartsWith:
                        filterText.AppendFormat("(sn={0}*)", EscapeFilterValue(lastName));
                        break;
                    case ObjectNameComparisonType.Exact:
                        filterText.AppendFormat("(sn={0})", EscapeFilterValue(lastName));
                        break;
                    default:
                        break;
                }
            }

            return filterText.ToString();
        }
    }
}
