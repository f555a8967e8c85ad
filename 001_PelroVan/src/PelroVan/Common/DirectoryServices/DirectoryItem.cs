namespace Pelrovan.Common.DirectoryServices {
    /// <summary>
    /// Container for one directory item.
    /// </summary>
    public class DirectoryItem {
        /// <summary>
        /// Gets or sets an object's <see cref="System.Security.Principal.SecurityIdentifier"/>.
        /// </summary>
        public string SID {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets an object's domain.
        /// </summary>
        public string Domain {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets an object's common name.
        /// </summary>
        public string Name {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets an object's SAM account name.
        /// </summary>
        public string SAMAccountName {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets an object's distinguished name.
        /// </summary>
        public string DistinguishedName {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a sAMAccountType value indicating the type of account.
        /// </summary>
        public sAMAccountTypes sAMAccountType {
            get;
            set;
        }
    }
}
