using System.Data.SqlClient;

namespace Pelrovan.Common.Data.SqlClient
{
    public class SqlView
    {
        #region Members

        /// <summary>
        /// Holds the connection string
        /// </summary>
        private string m_connectionString;

        /// <summary>
        /// Holds the name of the view
        /// </summary>
        private string m_name;

        /// <summary>
        /// Holds the description of the view
        /// </summary>
        private string m_description;

        /// <summary>
        /// Holds the number of rows in the view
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
        /// Gets the name of the view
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
        /// Gets the description of the view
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
        /// Gets the number of rows in the view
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
        /// Initializes a new instance of the <see cref="SqlView"/> class.
        /// </summary>
        public SqlView(string masterDbconnectionString)
        {
            m_connectionString = masterDbconnectionString;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlView"/> class.
        /// </summary>
        /// <param name="name">The view name</param>
        /// <param name="masterDbConnectionString">The master db connection string.</param>
        public SqlView(string name, string masterDbConnectionString)
            : this(masterDbConnectionString)
        {
            m_name = name;
        }
        #endregion
    }
}
