namespace Pelrovan.Common.Data.SqlClient
{
    /// <summary>
    /// A view of an SqlDatabase, as listed by SqlViewCollection.
    /// </summary>
    public class SqlView
    {
        /// <summary>
        /// Gets the name of the view
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the connection string of the view's database
        /// </summary>
        public string ConnectionString { get; private set; }

        public SqlView(string name, string connectionString)
        {
            Name = name;
            ConnectionString = connectionString;
        }
    }
}
