using System;
using System.Collections.Generic;

namespace Pelrovan.Common.Data.SqlClient
{
    /// <summary>
    /// The views of an SqlDatabase, the twin of SqlTableCollection.
    /// </summary>
    public class SqlViewCollection : List<SqlView>
    {
        /// <summary>
        /// Gets or sets the SQL database for the collection
        /// </summary>
        internal SqlDatabase SqlDatabase { get; set; }

        internal SqlViewCollection(SqlDatabase database)
        {
            SqlDatabase = database;
        }

        /// <summary>
        /// refreshes the collection by getting all the views from the database
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown if the collection does not belong to a database</exception>
        public void Refresh()
        {
            if (SqlDatabase == null)
            {
                throw new InvalidOperationException("The collection must be belong to an SqlDatabase object in order to perform a refresh");
            }

            Clear();
            foreach (string view in SqlDatabase.GetViewList())
            {
                Add(new SqlView(view, SqlDatabase.ConnectionString));
            }
        }
    }
}
