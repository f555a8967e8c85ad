/*
 * Checks the licensing extension methods on a list of LicensedProduct. They cover item status by
 * product type, reference and current count, comparison of a current count with the licensed count
 * per product type, and the parsing and rewriting of property strings by
 * LicensedProductPropertyStringBuilder. Every test builds its list fresh from Products(), so no
 * test sees another's data, and each expected result follows from the two literal products or the
 * property string passed in.
 */
using System.Collections.Generic;
using Pelrovan.Common.Licensing;
using PelroVan.Common.Licensing;
using Xunit;

namespace PelroVan.Common.Tests.Licensing
{
    /// <summary>
    /// Licensed items and counts, computed from literal product lists.
    /// </summary>
    public class LicensedItemsTests
    {
        /// <summary>
        /// Two products: CUBE-1 of type MODULEDEFINITIONS with Count=5 next to a
        /// ProductGroupTypeCount key, and SRC-1 of type DATASOURCE with Count=2 and no trailing
        /// semicolon. The tests below depend on these exact counts.
        /// </summary>
        private static List<LicensedProduct> Products()
        {
            return new List<LicensedProduct>
            {
                new LicensedProduct { AxaptaProductId = "CUBE-1", ProductType = ProductType.MODULEDEFINITIONS, PropertyString = "ProductGroupTypeCount=3;Count=5;" },
                new LicensedProduct { AxaptaProductId = "SRC-1", ProductType = ProductType.DATASOURCE, PropertyString = "Count=2" }
            };
        }

        [Fact]
        public void A_cube_is_licensed_until_the_licensed_count_is_reached()
        {
            List<LicensedProduct> products = Products();

            // A current count of 4 is below the licensed 5, so the item is Licensed; at 5 the
            // count equals the limit and the status becomes MaximumNumberReached.
            Assert.Equal(LicensedItemStatus.Licensed, products.GetLicensedItemStatus(ProductType.MODULEDEFINITION, "CUBE-1", 4));
            Assert.Equal(LicensedItemStatus.MaximumNumberReached, products.GetLicensedItemStatus(ProductType.MODULEDEFINITION, "CUBE-1", 5));
        }

        /// <summary>
        /// The type may be a raw string literal or a ProductType constant. The rows expect CUBE-1
        /// to be licensed under the first literal, an unknown reference to be NotLicensed, and
        /// SRC-1 to be NotLicensed under the third literal even at count 0.
        /// </summary>
        [Theory]
        [InlineData("OL_S_OLAPCube", "CUBE-1", 0, LicensedItemStatus.Licensed)]
        [InlineData(ProductType.MODULEDEFINITION, "UNKNOWN", 0, LicensedItemStatus.NotLicensed)]
        [InlineData("DS_N_DataSources", "SRC-1", 0, LicensedItemStatus.NotLicensed)]
        public void Item_status_by_type_and_reference(string productType, string reference, int count, LicensedItemStatus status)
        {
            Assert.Equal(status, Products().GetLicensedItemStatus(productType, reference, count));
        }

        [Fact]
        public void Item_status_by_reference_and_in_an_empty_list()
        {
            // The reference-only lookup finds SRC-1 when asked for src-1, so the match ignores
            // case; SRC-2 is absent and gives NotLicensed.
            Assert.Equal(LicensedItemStatus.Licensed, Products().GetLicensedItemStatus("src-1"));
            Assert.Equal(LicensedItemStatus.NotLicensed, Products().GetLicensedItemStatus("SRC-2"));
            // An empty product list gives NotLicensed rather than throwing.
            Assert.Equal(LicensedItemStatus.NotLicensed, new List<LicensedProduct>().GetLicensedItemStatus(ProductType.DATASOURCE, "SRC-1", 0));
        }

        /// <summary>
        /// Rows trace the sign of CompareProductTypeCount. MODULEDEFINITIONS is licensed for 5, so
        /// 4 gives a positive result and 5 gives zero. DATASOURCE is licensed for 2, so 3 gives a
        /// negative result. USERPACK has no product and still compares as zero at 100.
        /// </summary>
        [Theory]
        [InlineData(ProductType.MODULEDEFINITIONS, 4, 1)]
        [InlineData(ProductType.MODULEDEFINITIONS, 5, 0)]
        [InlineData(ProductType.DATASOURCE, 3, -1)]
        [InlineData(ProductType.USERPACK, 100, 0)]
        public void Product_type_count_compares_with_the_licensed_count(string productType, int currentCount, int sign)
        {
            Assert.Equal(sign, System.Math.Sign(Products().CompareProductTypeCount(productType, currentCount)));
            // IsProductTypeLicensed is expected to be false only in the USERPACK row, the type
            // that no product in the list carries; every other row expects true.
            Assert.Equal(sign != 0 || productType != ProductType.USERPACK, Products().IsProductTypeLicensed(productType));
        }

        /// <summary>
        /// In the first row, ProductGroupTypeCount=3 must not be read as Count, so Count is 5. In
        /// the second, lower-case count= is still read and is written back as Count= with a
        /// trailing semicolon, while ProductType is kept. An empty string gives a Count of -1, and
        /// after the update only Count=7; remains.
        /// </summary>
        [Theory]
        [InlineData("ProductGroupTypeCount=3;Count=5;", "5", 3, "ProductGroupTypeCount=3;Count=7;")]
        [InlineData("ProductType=PType4;count=4", "4", 0, "ProductType=PType4;Count=7;")]
        [InlineData("", "-1", 0, "Count=7;")]
        public void Property_string_keys_are_whole_names(string propertyString, string count, int groupCount, string afterUpdate)
        {
            LicensedProductPropertyStringBuilder builder = new LicensedProductPropertyStringBuilder(propertyString);

            Assert.Equal(count, builder.Count);
            // ProductGroupTypeCount is checked only in rows whose string carries that key.
            if (groupCount > 0)
            {
                Assert.Equal(groupCount, builder.ProductGroupTypeCount);
            }
            // Setting Count rewrites the string: each key comes out as Name=value; in its original
            // position, and a Count absent before is appended.
            builder.Count = "7";
            Assert.Equal(afterUpdate, builder.ToString());
        }
    }
}
