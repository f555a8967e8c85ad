using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using PelroVan.Common.Licensing;

/// <summary>
/// This file contains the extension method libraries for collections that contain 
/// Pelrovan license objects.
/// </summary>
namespace Pelrovan.Common.Licensing
{
    /// <summary>
    /// A static class defining extension methods to the LicensedProduct collection object.
    /// </summary>
    public static class LicensedItemsCollectionExtensions
    {
        #region LicensedItemsCollectionExtensions

        /// <summary>
        /// Determines if the provided Product type is in the list of licensed products
        /// </summary>
        /// <param name="collection">The licensed products</param>
        /// <param name="productType">A product type id corresponding to one of the Pelrovan product types</param>
        /// <returns></returns>
        public static bool IsProductTypeLicensed(this List<LicensedProduct> collection, string productType)
        {
            return collection.Exists(c => string.Equals(c.ProductType, productType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Compares the licensed count of the given product type with currentCount.
        /// If the product type is not found in the collection, zero is returned.
        /// </summary>
        /// <param name="collection">Items collection to check against</param>
        /// <param name="productType">Product id</param>
        /// <param name="currentCount">Current count</param>
        /// <returns>Integer comparison</returns>
        public static int CompareProductTypeCount(this List<LicensedProduct> collection, string productType, int currentCount)
        {
            //See if we have something found by doing a null check.  
            LicensedProduct product = collection.Find(c => string.Equals(c.ProductType, productType, StringComparison.OrdinalIgnoreCase));

            if (product != null)
            {
                LicensedProductPropertyStringBuilder productPropertyString = new LicensedProductPropertyStringBuilder(product.PropertyString);
                //we want to get the number of items allowed by the current license
                return int.Parse(productPropertyString.Count).CompareTo(currentCount);
            }

            return 0;
        }

        /// <summary>
        /// Determines the licensed status of a given item in the product collection
        /// </summary>
        /// <param name="collection">The licensed products</param>
        /// <param name="productReferenceId">A product reference id - typically the id of the item</param>
        /// <returns></returns>
        public static LicensedItemStatus GetLicensedItemStatus(this List<LicensedProduct> collection, string productReferenceId)
        {
            if (collection.Count > 0)
            {
                if (!collection.Exists(c => string.Equals(c.AxaptaProductId, productReferenceId, StringComparison.OrdinalIgnoreCase)))
                {
                    return LicensedItemStatus.NotLicensed;
                }
                else
                {
                    return LicensedItemStatus.Licensed;
                }
            }
            return LicensedItemStatus.NotLicensed;
        }

        /// <summary>
        /// Determines the licensed status of a given item in the product collection
        /// </summary>
        /// <param name="collection">The licensed products</param>
        /// <param name="productType">A product type corresponding to one of the Pelrovan product types</param>
        /// <param name="productReferenceId">A product reference id - typically the id of the item</param>
        /// <param name="currentItemTypeCount">The current number of items, given the specified item type</param>
        /// <returns></returns>
        public static LicensedItemStatus GetLicensedItemStatus(this List<LicensedProduct> collection, string productType, string productReferenceId, int currentItemTypeCount)
        {
            if (collection.Count > 0)
            {
                //Check to see whether the product reference id is licensed                
                if(collection.Find(c => string.Equals(c.AxaptaProductId, productReferenceId, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    string productTypeToSearch = string.Empty;

                    switch (productType)
                    {
                        case "PType1": 
                        case "PType2": 
                        case "DS_S_DataSource": 
                        case "DS_N_DataSources": 
                            productTypeToSearch = "PType2";
                            break;

                        case "PType3": 
                        case "PType4": 
                        case "OL_N_OLAPCubes": 
                        case "OL_S_OLAPCube":
                            productTypeToSearch = "PType4";
                            break;
                    }

                    //We are now searching on a product type of data source or Olap cube
                    LicensedProduct product = collection.Find(delegate(LicensedProduct searchProduct) { return (searchProduct.ProductType.Equals(productTypeToSearch, StringComparison.OrdinalIgnoreCase)); });
                    if (product != null)
                    {
                        //The PType is licensed, now validate that we have not encountered the maximum number of items type

                        LicensedProductPropertyStringBuilder productPropertyString = new LicensedProductPropertyStringBuilder(product.PropertyString);

                        //It is licensed if the currentItemTypeCount is less than 
                        //what we get from the propertystring
                        if (int.Parse(productPropertyString.Count) > currentItemTypeCount)
                            return LicensedItemStatus.Licensed;

                        return LicensedItemStatus.MaximumNumberReached;
                    }
                    else
                    {
                        return LicensedItemStatus.NotLicensed;
                    }
                }
                else
                {
                    return LicensedItemStatus.NotLicensed;
                }
            }
            else
            {
                return LicensedItemStatus.NotLicensed;
            }       
        }

        #endregion
    }
}
