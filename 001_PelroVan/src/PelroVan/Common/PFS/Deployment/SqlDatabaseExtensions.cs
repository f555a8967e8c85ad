using Pelrovan.Common.Data.SqlClient;
using System;

namespace Pelrovan.Common.PFS.Deployment
{
    /// <summary>
    /// Sql Database Extensions. Use these when a SqlDatabase object are not tied to an active connection;
    /// </summary>
    public static class SqlDatabaseExtensions
    {
        /// <summary>
        /// Converts a SqlDatabase object to a MetaModelDatabase object
        /// </summary>
        /// <param name="database">Database to convert</param>
        /// <returns>MetaModel Database object</returns>
        public static MetaModelDatabase ToMetaModelDatabase (this SqlDatabase database)
        {
            if (database == null)
            {
                throw new ArgumentNullException("database", "Object reference not set to an instance of an object");
            }
            return new MetaModelDatabase(database.ConnectionString);
        }
    }
}
