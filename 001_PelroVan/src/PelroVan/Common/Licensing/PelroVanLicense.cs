using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Linq;
using System.Text;
using Pelrovan.Common.Security.Cryptography;
using PelroVan.Common.Analysis.DataObjects;
using Pelrovan.Common;
using Pelrovan.Common.Licensing;

namespace PelroVan.Common.Licensing
{
    [Serializable]
    [XmlType(Namespace = "PelroVan.LicensingModel")]
    [DataContract(Name = "PelroVanLicense", Namespace = "http://PelroVan.DataContracts.v1.PelroVanLicense")]
    public class PelroVanLicense : DataObjectBase<PelroVanLicense>, IExtensibleDataObject
    {
        #region Public properties
        /// <summary>
        /// CustomerID
        /// </summary>
        [DataMember(Name="CustomerId")]
        private string m_customerId;
        public string CustomerId { get { return m_customerId; } set { m_customerId = value; } }

        /// <summary>
        /// Unique UserId
        /// </summary>
        [DataMember(Name = "UserId")]
        private string m_userId;
        public string UserId { get { return m_userId; } set { m_userId = value; } }

        /// <summary>
        /// Password
        /// </summary>
        [DataMember(Name="Password")]
        private string m_password;
        public string Password { get { return m_password; } set { m_password = value; } }

        [DataMember(Name="Active")]
        private bool m_active;
        public bool Active { get { return m_active; } set { m_active = value; } }
       
        [DataMember(Name="ActivateDate")]
        private DateTime m_activateDate;
        public DateTime ActivateDate { get { return m_activateDate.ToUniversalTime(); } set { m_activateDate = value.ToUniversalTime(); } }

        [DataMember(Name="ExpiryDate")]
        private DateTime m_expiryDate;
        public DateTime ExpiryDate 
        { 
            get 
            { 
                return m_expiryDate.ToUniversalTime() ; 
            } 
            set 
            { 
                m_expiryDate = value.ToUniversalTime(); 
            } 
        }

        [DataMember(Name="LicenseType")]
        private string m_licenseType;
        public string LicenseType { get { return m_licenseType; } set { m_licenseType = value; } }

        public LicenseLevel LicenseLevel
        {
            get
            {
                var level = Enum.Parse(typeof(LicenseLevel), m_licenseType, true);
                if (level != null)
                    return (LicenseLevel)level;
                return LicenseLevel.Demo;
            }

            set
            {
                m_licenseType = Pelrovan.Common.ComponentModel.AttributeDescriptionReader.GetEnumValueDescription(value);
            }
        }

        /// <summary>
        /// LicensedProducts which are included in the license
        /// </summary>
        [DataMember(Name="LicensedProducts")]
        private List<LicensedProduct> m_licensedProducts;
        public List<LicensedProduct> LicensedProducts { get { return m_licensedProducts; } set { m_licensedProducts = value; } }

        /// <summary>
        /// Just a time window for expriry check
        /// </summary>
        [DataMember(Name="ExpriyCheckTimeWindow")]
        private DateTime m_expriyCheckTimeWindow;
        public DateTime ExpriyCheckTimeWindow 
        { 
            get 
            { 
                return m_expriyCheckTimeWindow.ToUniversalTime(); 
            } 
            set 
            { 
                m_expriyCheckTimeWindow = value.ToUniversalTime(); 
            } 
        }

        /// <summary>
        /// Validate. Used to validate whether or not the license is valid 
        /// </summary>
        [DataMember(Name="CheckSum")]
        private byte[] m_checkSum;
        public byte[] CheckSum { get { return m_checkSum; } set { m_checkSum = value; } }

        #endregion
        /// <summary>
        /// Constructor
        /// Initialize
        /// </summary>
        public PelroVanLicense()
            : base()
        {
            Initialize();
        }

        /// <summary>
        /// Constructor with Id
        /// Initialize
        /// </summary>
        /// <param name="id"></param>
        public PelroVanLicense(string id)
            :base(id)
        {
            Initialize();
        }
        /// <summary>
        /// Initialize licensed products,
        /// activation date and expiry date
        /// </summary>
        private void Initialize()
        {
            m_licensedProducts = new List<LicensedProduct>();
            m_activateDate =    DateTime.Now;
            m_expiryDate =      DateTime.Now.AddYears(1).ToUniversalTime();
        }

        /// <summary>
        /// Generates a checksum string based on LicensedProducts.
        /// Finally Use this checkSum to store in the byte[] m_CheckSum
        /// </summary>
        public void GenerateChecksum()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < m_licensedProducts.Count; i++)
            {
                sb.Append(GetChecksumString(m_licensedProducts[i]));
            }
            
            m_checkSum = Hasher.CreateHash(sb.ToString() + m_expiryDate.ToString("yyyy.MM.dd"));
        }

        /// <summary>
        /// Generates a checksum string based om LicensedProducts. 
        /// Compares the checksum against the byte[] m_checkSum.
        /// Returns true if the checksum are equal.
        /// </summary>
        /// <returns></returns>
        public bool ValidateChecksum()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < m_licensedProducts.Count; i++)
            {
                sb.Append(GetChecksumString(m_licensedProducts[i]));
            }
            
            if (m_checkSum == null || m_checkSum.Length == 0)
                return false;
            
            return Hasher.CompareHash(Hasher.CreateHash(sb.ToString() + m_expiryDate.ToString("yyyy.MM.dd")), m_checkSum);
        }

        /// <summary>
        /// Returns true if current time is greater than the ExpiryDate;
        /// false if otherwise
        /// </summary>
        /// <returns></returns>
        public bool IsExpired()
        {
            if (this.m_expiryDate != default(DateTime))
                return this.m_expiryDate < DateTime.Now.ToUniversalTime();
            return true;
        }

        /// <summary>
        /// Determines if ExpiryWarning is active
        /// </summary>
        /// <param name="remainingDays">days remaining until expiry</param>
        /// <returns>true if the license expires within 30 days</returns>
        public bool ExpiryWarning(out int remainingDays)
        {
            if (IsExpired())
            {
                remainingDays = 0;
                return false;
            }

            TimeSpan ts    = m_expiryDate.Subtract(DateTime.Now.ToUniversalTime());
            remainingDays  = ts.Days;
            
            return remainingDays <= 30;
        }

        /// <summary>
        /// Generate hash code for licensed products
        /// </summary>
        /// <returns></returns>
        public int GetLicensedProductsHashCode()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < m_licensedProducts.Count; i++)
            {
                sb.Append(GetChecksumString(m_licensedProducts[i]) + "#" + m_licensedProducts[i].ProductType);
            }

            return sb.ToString().GetHashCode();
        }
        #region Load
        public override void Load(System.Data.DataRow source)
        {
            base.Load(source);
            try
            {
                m_strId         = GetString(source["ID"]);
                m_customerId    = GetString(source["CustomerID"]);
                m_userId        = GetString(source["UserID"]);
                m_password      = GetString(source["Password"]);
                m_active        = GetBool(source["Active"]);
                m_activateDate  = GetDateTime(source["ActivateDate"]).ToUniversalTime();
                m_expiryDate    = GetDateTime(source["ExpiryDate"]).ToUniversalTime();
                m_licenseType   = GetString(source["LicenseType"]);
                
                if (m_expiryDate == default(DateTime))
                    m_expiryDate = m_activateDate.AddYears(1).ToUniversalTime();

            }
            catch (Pelrovan.Common.PelroVanException ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                string msgLoad = "Unable to load the PelroVanLicense";
                throw new Pelrovan.Common.PelroVanException(m_namespaceName, m_className,
                    "Load", msgLoad, ex.Message, ex);
            }
        }
        #endregion

        #region ToItemArray
        public override object[] ToItemArray()
        {
          
            object[] itemArray = new object[] 
            {
                 m_strId
                , m_customerId
                , m_userId
                , m_password
                , m_active
                , m_activateDate
                , m_expiryDate
                , m_licenseType
                , m_created
                , m_strCreatedBy
                , m_lastChanged
                , m_strLastChangedBy
            };
            return itemArray;
        }

        #endregion

        public override string ToString()
        {
            return m_userId;
        }

        /// <summary>
        /// Returns list of known types. This list is used by the Data Contract Serializer
        /// </summary>
        /// <returns></returns>
        public static List<Type> GetKnownTypes()
        {
            return new List<Type>()
            {
                typeof(PelroVanLicense),
                typeof(LicensedProduct)
            };
            
        }

        private string GetChecksumString(LicensedProduct licensedProduct)
        {
            return licensedProduct.AxaptaProductId + "#" + licensedProduct.PropertyString;
        }

        #region IExtensibleDataObject Members

        [NonSerialized]
        private ExtensionDataObject m_extensionData;

        /// <summary>
        /// Gets or sets an <see cref="T:System.Runtime.Serialization.ExtensionDataObject"/> that contains data that is not recognized as belonging to the data contract.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Runtime.Serialization.ExtensionDataObject"/> that contains the data that is not recognized as belonging to the data contract.
        /// </returns>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return m_extensionData;
            }
            set
            {
                m_extensionData = value;
            }
        }
        #endregion

        /// <summary>
        /// Definitions
        /// </summary>
        private static string m_namespaceName = "Pelrovan.Common.Licensing";
        private static string m_className = "PelroVanLicense";
    }
}
