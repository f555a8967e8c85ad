using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Pelrovan.Common.Data.SqlClient
{
    public class SqlViewCollection : List<SqlView>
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
        /// Gets the <see cref="SqlView"/> with the specified name.
        /// </summary>
        public new SqlView this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name", "The argument can not be null");
                }


                // Find the view with the specified name, ignoring the case
                SqlView foundView = this.Find(
                        delegate(SqlView search)
                        {
                            return (!string.IsNullOrEmpty(search.Name)) && search.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
                        }
                  );

                if (foundView == null)
                {
                    throw new ArgumentOutOfRangeException("name", string.Format("The collection does not contain a value with the key {0}", name));
                }

                return foundView;

            }
            set
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name", "The argument can not be null");
                }

                // Find the view with the specified name, ignoring the case
                SqlView foundView = this.Find(
                        delegate(SqlView search)
                        {
                            return (!string.IsNullOrEmpty(search.Name)) && search.Name.Equals(name, StringComparison.OrdinalIgnoreCase);
                        }
                  );

                if (foundView == null)
                {
                    throw new ArgumentOutOfRangeException("name", string.Format("The collection does not contain a value with the key {0}", name));
                }
                this[IndexOf(foundView)] = value;
            }
        }


        #endregion

        #region Constructors

        internal SqlViewCollection(SqlDatabase database)
        {
            m_database = database;
        }
        #endregion

        #region Methods
        /// <summary>
        /// refreshes the collection by getting all the views from the database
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



            // Get the list of Views
            List<string> viewList = this.SqlDatabase.GetViewList();

            for (int i = 0; i < viewList.Count; i++)
            {
                Add(new SqlView(viewList[i], m_database.ConnectionString));
            }
        }
        #endregion
    }
}
