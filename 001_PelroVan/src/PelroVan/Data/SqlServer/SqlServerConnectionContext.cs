/*
 * Keeps one process-wide SQL Server connection setting, reached through Current, whose three
 * properties stay in step. Assigning ConnectionString parses it with SqlConnectionStringBuilder
 * and pushes its data source and catalog into SqlServerInstance and Database. Assigning Database
 * writes the catalog back into the stored connection string. Each property raises
 * ContextInfoChanged with its own name only when the value actually changes, so listeners can
 * match PropertyChangedEventArgs.PropertyName against the static PropertyName constants.
 * GetConnectionStringBuilder returns a fresh builder parsed from the stored string, so editing
 * that builder leaves the shared setting unchanged.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;

namespace Pelrovan.Data.SqlServer
{
    public class SqlServerConnectionContext
    {
        private static SqlServerConnectionContext _current;
        private string _sqlServerInstance;
        private string _database;
        private string _connectionString;

        public static string SqlServerInstancePropertyName
        {
            get { return "SqlServerInstance"; }
        }

        public static string DatabasePropertyName
        {
            get { return "Database"; }
        }

        public static string ConnectionStringPropertyName
        {
            get { return "ConnectionString"; }
        }

        /// <summary>
        /// Created on first read and reused after that; because the constructor is private, this is
        /// the only way to get an instance.
        /// </summary>
        public static SqlServerConnectionContext Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new SqlServerConnectionContext();
                }

                return _current;
            }
        }

        public event PropertyChangedEventHandler ContextInfoChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copies the event to a local first, so a handler removed between the null test and
            // the call cannot leave a null delegate to invoke.
            var handler = ContextInfoChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string SqlServerInstance
        {
            get { return _sqlServerInstance; }
            set
            {
                if (_sqlServerInstance != value)
                {
                    _sqlServerInstance = value;
                    OnPropertyChanged(SqlServerInstancePropertyName);
                }
            }
        }

        public string Database
        {
            get { return _database; }
            set
            {
                if (_database != value)
                {
                    // Update connection string. 
                    // Database can now use its default from the connection string
                    // if value is empty.
                    if (!string.IsNullOrEmpty(_connectionString) 
                        && !string.IsNullOrEmpty(value))
                    {
                        try
                        {
                            // The stored string is rebuilt from the builder's keys, so it may come
                            // back in the builder's own form rather than the exact text that was
                            // assigned.
                            var scsb = new SqlConnectionStringBuilder(_connectionString);
                            scsb.InitialCatalog = value;
                            _connectionString = scsb.ConnectionString;
                        }
                        catch (Exception)
                        {
                            // Bad connection string
                        }
                    }


                    // Set even when the connection string could not be parsed, or when an empty
                    // value left its Initial Catalog unchanged; Database and the connection string
                    // can then disagree.
                    _database = value;
                    OnPropertyChanged(DatabasePropertyName);
                }
            }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (_connectionString != value)
                {
                    // Parsed first, so a malformed string throws before anything is stored.
                    var scsb = new SqlConnectionStringBuilder(value);

                    // Stored before the two setters below run, because the Database setter edits
                    // _connectionString and must work on the new text.
                    _connectionString = value;

                    // Complete connection string used. Initialize the other properties.
                    // Each setter raises its own event, so a full assignment fires
                    // SqlServerInstance, then Database, then ConnectionString. Example: "Data
                    // Source=srv;Initial Catalog=db" on a fresh context sets srv and db.
                    if (_sqlServerInstance != scsb.DataSource)
                    {
                        SqlServerInstance = scsb.DataSource;
                    }

                    // A string without Initial Catalog gives an empty InitialCatalog, so Database
                    // becomes empty and the Database setter leaves the string alone.
                    if (_database != scsb.InitialCatalog)
                    {
                        Database = scsb.InitialCatalog;
                    }

                    OnPropertyChanged(ConnectionStringPropertyName);
                }
            }
        }

        public SqlConnectionStringBuilder GetConnectionStringBuilder()
        {
            return new SqlConnectionStringBuilder(_connectionString);
        }

        private SqlServerConnectionContext()
        {
        }
    }
}
