/*
 * Loads one license check record from a DataRow into seven string properties, turning database
 * nulls into null and every other value into its text.
 */
using System;
using System.Text;
using System.Data;

namespace Pelrovan.Common.Licensing
{
    /// <summary>
    /// Represents a license check entry
    /// </summary>
    public class LicenseCheckEntry
    {
        #region Properties

        public string SolutionDb { get; set; }
        public string SolutionId { get; set; }
        public string LicenseId { get; set; }
        public string ProductType { get; set; }
        public string ItemId { get; set; }
        public string Mode { get; set; }
        public string CreatedBy { get; set; }

        #endregion
        /// <summary>
        /// Loads the license properties data
        /// </summary>
        /// <param name="source"></param>
        public void Load(DataRow source)
        {
            // The DataRow indexer throws ArgumentException when the row's table lacks a named
            // column, and properties assigned before that column keep their new values.
            this.SolutionDb = this.GetString(source["SolutionDB"]);
            this.SolutionId = this.GetString(source["SolutionID"]);
            this.LicenseId = this.GetString(source["LicenseID"]);
            this.ProductType = this.GetString(source["ProductType"]);
            this.ItemId = this.GetString(source["ItemID"]);
            this.Mode = this.GetString(source["Mode"]);
            this.CreatedBy = this.GetString(source["CreatedBy"]);
        }

        protected string GetString(object obj)
        {
            // DBNull is tested as well as null, because DBNull.ToString gives an empty string and
            // a database null should come out as null instead.
            if (Convert.IsDBNull(obj) || obj == null)
                return null;

            return obj.ToString();
        }
    }
}
