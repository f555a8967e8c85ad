using System.Data.SqlClient;

namespace Pelrovan.Common.Data.SqlClient
{
    public class SqlTable
    {
        #region Members

        /// <summary>
        /// Holds the connection string
        /// </summary>
        private string m_connectionString;

        /// <summary>
        /// Holds the name of the table
        /// </summary>
        private string m_name;

        /// <summary>
        /// Holds the description of the table
        /// </summary>
        private string m_description;

        /// <summary>
        /// Holds the number of rows in the table
        /// </summary>
        private int m_rowCount;

        #endregion


        #region Properties

        /// <summary>
        /// Gets the connection string
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return m_connectionString;
            }
            set
            {
                m_connectionString = value;
            }
        }

        /// <summary>
        /// Gets the name of the table
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Gets the description of the table
        /// </summary>
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }

        }

        /// <summary>
        /// Gets the number of rows in the table
        /// </summary>
        public int RowCount
        {
            get
            {
                return m_rowCount;
            }
            set
            {
                m_rowCount = value;

            }

        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTable"/> class.
        /// </summary>
        public SqlTable(string connectionString)
        {
            m_connectionString = connectionString;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlTable"/> class.
        /// </summary>
        /// <param name="name">The table name</param>
        /// <param name="connectionString">The connection string of the table's database.</param>
        public SqlTable(string name, string connectionString)
            : this(connectionString)
        {
            m_name = name;
        }
        #endregion
    }
}
