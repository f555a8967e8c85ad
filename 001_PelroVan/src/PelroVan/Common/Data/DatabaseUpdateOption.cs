namespace Pelrovan.Common.Data
{
    /// <summary>
    /// Describes how a table update commands has to be carried out
    /// </summary>
    public enum DatabaseUpdateOption : int
    {
        /// <summary>
        /// Database updates are carried out based on PelroVanAddIn's update criteria
        /// </summary>
        Update,

        /// <summary>
        /// Database updates are carried out by inserting new data
        /// </summary>
        Insert,

        /// <summary>
        /// Database updates are carried out based on PelroVanAddIn's delete criteria
        /// </summary>
        Delete
    }
}
