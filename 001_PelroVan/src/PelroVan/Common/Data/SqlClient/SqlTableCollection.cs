using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Pelrovan.Common.Data.SqlClient
{
    public class SqlTableCollection : List<SqlTable>
    {
        #region Members
        /// <summary>
        /// Hold the database owner
        /// </summary>
        private SqlDatabase m_database;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the SQL database for the collection
        /// </summary>
        internal SqlDatabase SqlDatabase
        {
            get
            {
                return m_database;
            }
            set
            {
                m_database = value;
            }
        }


        /// <summary>
        /// Gets the <see cref="SqlTable"/> with the specified name.
        /// </summary>
        public new SqlTable this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name", "The argument can not be null");
                }


                // Find the table with the specified name, ignoring the case
                SqlTable foundTable = this.Find(
                        delegate(SqlTable search)
                        {
                            return (!string.IsNullOrEmpty(search.Name)) && search.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
                        }
                  );

                if (foundTable == null)
                {
                    throw new ArgumentOutOfRangeException("name", string.Format("The collection does not contain a value with the key {0}", name));
                }

                return foundTable;

            }
            set
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name", "The argument can not be null");
                }

                // Find the table with the specified name, ignoring the case
                SqlTable foundTable = this.Find(
                        delegate(SqlTable search)
                        {
                            return (!string.IsNullOrEmpty(search.Name)) && search.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
                        }
                  );

                if (foundTable == null)
                {
                    throw new ArgumentOutOfRangeException("name", string.Format("The collection does not contain a value with the key {0}", name));
                }
                this[IndexOf(foundTable)] = value;
            }
        }


        #endregion

        #region Constructors

        internal SqlTableCollection(SqlDatabase database)
        {
            m_database = database;
        }
        #endregion

        #region Methods
        /// <summary>
        /// refreshes the collection by getting all the tables from the database
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Thrown if the collection does not belong to a database</exception>
        public void Refresh()
        {
            if (m_database == null)
            {
                throw new InvalidOperationException("The collection must be belong to an SqlServerInstance object in order to perform a refresh");
            }


            // Clear the collection
            Clear();



            // Get the list of Tables
            List<string> tableList = this.SqlDatabase.GetTableList();

            for (int i = 0; i < tableList.Count; i++)
            {
                Add(new SqlTable(tableList[i], m_database.ConnectionString));
            }
        }
        #endregion
    }
}
