/*
 * Holds one product entry of a license as a data-contract object. Load fills it from a DataRow,
 * running the base loader first and then reading its own columns, and ToItemArray flattens its
 * fields back into an object array. Load failures other than PelroVanException are wrapped with
 * the static namespace and class names.
 */
using System;
using System.Runtime.Serialization;
using PelroVan.Common.Analysis.DataObjects;
using Pelrovan.Common.Licensing;



namespace PelroVan.Common.Licensing
{
    [Serializable]
    [DataContract(Name="LicensedProduct", Namespace = "http://PelroVan.DataContracts.v1.PelroVanLicense")]
    public class LicensedProduct : DataObjectBase<LicensedProduct>, IExtensibleDataObject
    {
        #region Public properties
        /// <summary>
        /// PelrovanLicenseID
        /// </summary>
        [DataMember(Name="PelroVanLicenseId")]
        private string m_pelroVanLicenseId;
        public string PelroVanLicenseId { get { return m_pelroVanLicenseId; } set { m_pelroVanLicenseId = value; } }
        /// <summary>
        /// AxaptaProductID
        /// </summary>
        [DataMember(Name = "AxaptaProductId")]
        private string m_axaptaProductId;
        public string AxaptaProductId { get { return m_axaptaProductId; } set { m_axaptaProductId = value; } }

        /// <summary>
        /// Joined with AxaptaProductId to build the checksum string in PelroVanLicense, so changing
        /// either after GenerateChecksum makes ValidateChecksum return false.
        /// </summary>
        [DataMember(Name="PropertyString")]
        private string m_propertyString;
        public string PropertyString { get { return m_propertyString; } set {m_propertyString = value;} }

        /// <summary>
        /// ProductType feeds GetLicensedProductsHashCode but not the checksum.
        /// </summary>
        [DataMember(Name = "ProductType")]
        private string m_productType;
        public string ProductType { get { return m_productType; } set { m_productType = value; } }

        #endregion

        /// <summary>
        /// default constructor
        /// </summary>
        public LicensedProduct()
            :base()
        {
            
        }

        /// <summary>
        /// Initialize with id
        /// </summary>
        /// <param name="id">id</param>
        public LicensedProduct(string id)
            : base(id)
        {
        }

        #region Load
        public override void Load(System.Data.DataRow source)
        {
            // The base call runs first and fills shared columns such as Name and Created only when
            // they exist; the reads below index columns directly.
            base.Load(source);
            // A missing column here throws, and the second catch below wraps that error in a
            // PelroVanException.
            try
            {
                // Replaces the generated "Default_id_" id from the constructor; a DBNull or null
                // value becomes a null id through GetString.
                m_strId = GetString(source["ID"]);
                m_pelroVanLicenseId = GetString(source["PelroVanLicenseID"]);
                m_axaptaProductId = GetString(source["AxaptaProductID"]);
                m_propertyString = GetString(source["PropertyString"]);
                m_productType = GetString(source["ProductType"]);       
                
            }
            catch (Pelrovan.Common.PelroVanException ex)
            {
                // A PelroVanException leaves without a second wrapper.
                throw ex;
            }
            catch (System.Exception ex)
            {
                string msgLoad = "Unable to load Licensed Product";
                throw new Pelrovan.Common.PelroVanException(m_namespaceName, m_className,
                    "Load", msgLoad, ex.Message, ex);
            }
        }
        #endregion

        #region ToItemArray
        public override object[] ToItemArray()
        {
            
            // Consumers read this array by position, so reordering it changes which value lands in
            // each column; the eighth slot is always null.
            object[] itemArray = new object[] 
            {
                //ID, PelroVanLicenseID, AxaptaProductID, PropertyString, ProductType, CreatedBy, Created, ChangedBy, LastChanged	
                m_strId
                , m_pelroVanLicenseId
                , m_axaptaProductId
                , m_propertyString
                , m_productType
                , m_created
                , m_strCreatedBy
                , null
                , m_strLastChangedBy
            
            };
            return itemArray;
        }

        #endregion

        #region IExtensibleDataObject Members

        /// <summary>
        /// NonSerialized only keeps this field out of formatter-based serialization;
        /// DataContractSerializer reaches it through the ExtensionData property below.
        /// </summary>
        [NonSerialized]
        private ExtensionDataObject m_extionsionData;

        #endregion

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
                return m_extionsionData;
            }
            set
            {
                m_extionsionData = value;
            }
        }

        /// <summary>
        /// Definitions
        /// </summary>
        private static string m_namespaceName = "Pelrovan.Common.Licensing";
        /// <summary>
        /// Used with m_namespaceName to identify this class in the exception raised by Load.
        /// </summary>
        private static string m_className = "LicensedProduct";
    }
}
