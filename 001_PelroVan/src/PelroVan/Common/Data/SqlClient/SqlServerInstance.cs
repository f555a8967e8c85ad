using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Data;

namespace Pelrovan.Common.Data.SqlClient
{
    public class SqlServerInstance
    {
        #region Members
        /// <summary>
        /// Holds the server name
        /// </summary>
        private string m_name;

        /// <summary>
        /// Hold the connection String builder
        /// </summary>
        private SqlConnectionStringBuilder m_connStringBuilder;

        /// <summary>
        /// Holds the database collection
        /// </summary>
        private SqlDatabaseCollection m_databases;

        private static string m_namespaceName = "Pelrovan.Common.Data.SqlClient";
        private static string m_className = "SqlServerInstance";
        #endregion

        #region Properties
        /// <summary>
        /// The property gets the SQLServer name.
        /// If the Server name is not set and there is a connection, it will retrieve the server name
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(m_name))
                {
                    using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                    {
                        m_name = executer.ExecuteScalar<string>("SELECT Serverproperty('ServerName')");
                    }
                }

                return m_name;
            }
        }

        /// <summary>
        /// the version of the server
        /// </summary>
        public string ServerVersion
        {
            get
            {
                using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                {
                    return executer.ExecuteScalar<string>("SELECT serverproperty('ProductVersion')");
                }
            }
        }

        /// <summary>
        /// the serverBit mode
        /// </summary>
        public string ServerBitMode
        {
            get
            {
                using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                {
                    string info = executer.ExecuteScalar<string>("SELECT @@VERSION");

                    return info.IndexOf("X64", StringComparison.OrdinalIgnoreCase) >= 0
                        ? "X64"
                        : "X86";
                }
            }
        }

        /// <summary>
        /// Gets the name of the Host/Machine.
        /// </summary>
        /// <value>
        /// The name of the Host/Machine.
        /// </value>
        public string HostName
        {
            get
            {
                using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                {
                    return executer.ExecuteScalar<string>("SELECT Host_Name()");
                }
            }
        }

        /// <summary>
        /// The property checks the version of the server, if the version is 2000 it returns sysobjects else it returns sys.objects
        /// </summary>
        public string SysObjectTableName
        {
            get
            {
                return GetSysObjectName();
            }
        }

        /// <summary>
        /// sets and gets the connectionstring to the instance
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return m_connStringBuilder.ConnectionString;
            }
            set
            {
                m_connStringBuilder.ConnectionString = value;

            }

        }

        /// <summary>
        /// The property returns the collection of databases
        /// </summary>
        public SqlDatabaseCollection Databases
        {
            get
            {
                if (m_databases == null)
                {
                    m_databases = new SqlDatabaseCollection(this);
                    m_databases.Refresh();
                }

                return m_databases;
            }
            set
            {
                m_databases = value;
                m_databases.SqlServerInstance = this;
            }
        }

        /// <summary>
        /// The property gets a list of linked servers
        /// </summary>
        public List<string> LinkedServers
        {
            get
            {
                return LinkedServer.GetLinkedServerList(m_connStringBuilder.ConnectionString);
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerInstance"/> class.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="useIntegratedSecurity">if set to <c>true</c> [use integrated security].</param>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        public SqlServerInstance(string serverName, bool useIntegratedSecurity, string userName, string password)
        {
            m_connStringBuilder = new SqlConnectionStringBuilder();
            m_connStringBuilder.DataSource = serverName;

            if (useIntegratedSecurity)
            {
                m_connStringBuilder.IntegratedSecurity = true;
            }
            else
            {
                m_connStringBuilder.UserID = userName;
                m_connStringBuilder.Password = password;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerInstance"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public SqlServerInstance(string connectionString)
        {
            m_connStringBuilder = new SqlConnectionStringBuilder(connectionString);
            m_connStringBuilder.InitialCatalog = "master";
        }
        #endregion

        #region Methods

        /// <summary>
        /// Tries to connect to the Sql Server instance indicated in the connection string
        /// </summary>
        /// <returns>true if could connect, and false otherwise</returns>
        /// <see cref="TryConnect(ref string)"/> .
        public bool TryConnect(ref string errorMessage)
        {
            return CanConnectToInstance(m_connStringBuilder.ConnectionString, 20, ref errorMessage);

        }
        
        /// <summary>
        /// Tries to connect to the specified target server.
        /// </summary>
        /// <param name="target">The target <see cref="SqlServerInstance"/>.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool TryConnectToServer(SqlServerInstance target, ref string errorMessage)
        {
            SqlConnectionStringBuilder targetDBConnectionString = new SqlConnectionStringBuilder(target.ConnectionString);
            string sql = String.Format(
                    "SELECT TOP 1 * FROM {0}.{1}", DBSqlSyntax(targetDBConnectionString.DataSource, targetDBConnectionString.InitialCatalog),
                    this.GetSysObjectName());

            try
            {
                if (targetDBConnectionString.DataSource.Equals(m_connStringBuilder.DataSource))
                {
                    using (SqlExecuter executer = new SqlExecuter(target.ConnectionString))
                    {
                        executer.ExecuteStatement(sql, CommandBehavior.Default);
                    } 
                }
                else
                {
                    using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                    {
                        executer.ExecuteStatement(sql, CommandBehavior.Default);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
            }

        /// <summary>
        /// Asserts the can connect to server.
        /// </summary>
        /// <param name="source">The source <see cref="SqlServerInstance"/>.</param>
        /// <remarks>
        /// If the connection fails the exception is rethrown
        /// </remarks>
        public bool AssertCanConnectToServer(SqlServerInstance source)
        {
            SqlConnectionStringBuilder sourceDBConnectionString = new SqlConnectionStringBuilder(source.ConnectionString);

            string sql = String.Format(
                    "SELECT TOP 1 * FROM {0}.{1}", DBSqlSyntax(sourceDBConnectionString.DataSource, sourceDBConnectionString.InitialCatalog),
                    this.GetSysObjectName());

            try
            {
                if (sourceDBConnectionString.DataSource.Equals(m_connStringBuilder.DataSource))
                {
                    using (SqlExecuter executer = new SqlExecuter(source.ConnectionString))
                    {
                        executer.ExecuteStatement(sql, 20, CommandBehavior.Default);
                    }
                }
                else
                {
                    using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                    {
                        executer.ExecuteStatement(sql, 20, CommandBehavior.Default);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Asserts the can query catalog.
        /// </summary>
        /// <param name="catalog">The catalog.</param>
        public void AssertCanQueryCatalog(string catalog)
        {
            string sql = String.Format(
                   "SELECT TOP 1 * FROM {0}.{1}", QuoteIdentifier(catalog),
                   this.GetSysObjectName());

            using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                executer.ExecuteStatement(sql, CommandBehavior.Default);
        }


        /// <summary>
        /// Determines this instance can query a database catalog value from the server.
        /// </summary>
        /// <param name="source">The source <see cref="SqlServerInstance"/>.</param>
        /// <param name="catalog">The catalog.</param>
        /// <returns></returns>
        public bool AssertCanQueryCatalog(SqlServerInstance source, string catalog)
        {
            SqlConnectionStringBuilder sourceDBConnectionString = new SqlConnectionStringBuilder(source.ConnectionString);

            string sql = String.Format(
                    "SELECT TOP 1 * FROM {0}.{1}", DBSqlSyntax(sourceDBConnectionString.DataSource, catalog),
                    this.GetSysObjectName());

            try
            {
                if (sourceDBConnectionString.DataSource.Equals(m_connStringBuilder.DataSource))
                {
                    using (SqlExecuter executer = new SqlExecuter(source.ConnectionString))
                    {
                        executer.ExecuteStatement(sql, CommandBehavior.Default);
                    }
                }
                else
                {
                    using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                    {
                        executer.ExecuteStatement(sql, CommandBehavior.Default);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates the linked server. 
        /// </summary>
        /// <param name="target">The target <see cref="SqlServerInstance"/>.</param>
        /// <param name="securityContext">The <see cref="LinkedServerLoginSecurityContext"/> for which to register a remote SQL client in order to perform RPC calls</param>
        /// <param name="errorMessage">The error message.</param>
        /// <returns></returns>
        public bool CreateLinkedServer(SqlServerInstance target, LinkedServerLoginSecurityContext securityContext, ref string errorMessage)
        {
            try
            {
                // Get the datasource part of the target connectionstring.

                SqlConnectionStringBuilder targetDBConnectionString = new SqlConnectionStringBuilder(target.ConnectionString);

                SqlConnectionStringBuilder thisConnectionString = new SqlConnectionStringBuilder(this.ConnectionString);
                thisConnectionString.InitialCatalog = "master";

                if ( !LinkedServer.LinkedServerExists(thisConnectionString.ConnectionString, targetDBConnectionString.DataSource) )
                {
                    LinkedServer.AddLinkedServer(thisConnectionString.ConnectionString, targetDBConnectionString.DataSource);
                }
                else
                {
                    LinkedServer.RemoveLinkedServerLogin(thisConnectionString.ConnectionString, targetDBConnectionString.DataSource, WindowsIdentity.GetCurrent().Name);
                }

                if (targetDBConnectionString.IntegratedSecurity)
                {
                    // Add the LINKED SERVER to the local SQL Server instance/this instance of SqlServerInstance) 
                    LinkedServer.AddLinkedServerLogin(thisConnectionString.ConnectionString, targetDBConnectionString.DataSource);
                }
                else
                {
                    if ((securityContext & LinkedServerLoginSecurityContext.Everybody) == LinkedServerLoginSecurityContext.Everybody)
                        LinkedServer.AddLinkedServerLogin(thisConnectionString.ConnectionString, targetDBConnectionString.DataSource, targetDBConnectionString.UserID, targetDBConnectionString.Password);

                    if ((securityContext & LinkedServerLoginSecurityContext.MapCurrentUser) == LinkedServerLoginSecurityContext.MapCurrentUser)
                        LinkedServer.AddLinkedServerLogin(thisConnectionString.ConnectionString, targetDBConnectionString.DataSource, WindowsIdentity.GetCurrent().Name, targetDBConnectionString.UserID, targetDBConnectionString.Password);
                }

                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Tries to connect to the Sql Server instance indicated in the connection string. If the connection string
        /// could connect then the internal connectionstring is set.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public bool TryConnect(string connectionString, ref string errorMessage)
        {
            if (CanConnectToInstance(connectionString, 20, ref errorMessage))
            {
                m_connStringBuilder.ConnectionString = connectionString;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the database from the SQL Server instance
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns></returns>
        public SqlDatabase GetDatabase(string databaseName)
        {
            try
            {
                if (!_DatabaseExists(databaseName))
                    return null;

                SqlConnectionStringBuilder myBuilder = new SqlConnectionStringBuilder(m_connStringBuilder.ConnectionString);
                myBuilder.InitialCatalog = databaseName;

                SqlDatabase db = SqlDatabase.Create(myBuilder.ConnectionString);
                db.Owner = this;

                return db;
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string errorMessage = "Unable to get database;" + Environment.NewLine + ex.Message;

                throw new PelroVanException(m_namespaceName, m_className, "GetDatabase", errorMessage, ex.Message, ex);
            }
            
        }

        /// <summary>
        /// Gets the generic database.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns></returns>
        public T GetDatabase<T>(string databaseName) where T : SqlDatabase
        {
            if (!_DatabaseExists(databaseName))
                return null;

            SqlConnectionStringBuilder myBuilder = new SqlConnectionStringBuilder(m_connStringBuilder.ConnectionString);
            myBuilder.InitialCatalog = databaseName;

            T db = (T)Activator.CreateInstance(typeof(T), myBuilder.ConnectionString);
            db.Owner = this;
            
            return db;
        }

        /// <summary>
        /// Checks if the database exists.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns></returns>
        public bool DatabaseExists(string databaseName)
        {
            return _DatabaseExists(databaseName);
        }

        /// <summary>
        /// Determines whether [is SQL server agent running].
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is SQL server agent running]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsSqlServerAgentRunning()
        {
            return IsSqlServerAgentRunning(m_connStringBuilder.ConnectionString);
        }

        /// <summary>
        /// Drops the database.
        /// </summary>
        /// <param name="databaseName">The database to drop</param>
        public void DropDatabase(string databaseName)
        {
            try
            {
                using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                {
                    executer.ExecuteNonQuery(string.Format("DROP DATABASE {0}", QuoteIdentifier(databaseName)));
                }
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {

                string errorMessage = string.Format("Unable to drop database '{0}';", databaseName) + Environment.NewLine + ex.Message;
                throw new PelroVanException(m_namespaceName, m_className, "DropDatabase", errorMessage, ex.Message, ex);
            }
        }
        

        /// <summary>
        /// Restores the database.
        /// </summary>
        /// <param name="dbName">Name of the database.</param>
        /// <param name="backupFilePath">The backup file path.</param>
        /// <returns></returns>
        public bool RestoreDatabase(string dbName, string backupFilePath)
        {
            if (String.IsNullOrEmpty(dbName))
                throw new ArgumentNullException("databaseName");

            if (String.IsNullOrEmpty(backupFilePath))
                throw new ArgumentNullException("filePath");

            bool backupFileListEmpty = false;

            DataTable dtFileList = null;
            DataTable dtBackUpHeader  = null;

            try
            {
                m_connStringBuilder.InitialCatalog="master";
                using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ToString()))
                {
                    executer.CommandTimeout = 24 * 60 * 60;
                    dtFileList = executer.ExecuteStatement("RESTORE FILELISTONLY FROM DISK = '" + EscapeLiteral(backupFilePath) + "'", CommandBehavior.Default);

                    // converted from oleDB to SQLDB. oleDB option adds "WITH NOUNLOAD" but that is depricated. I assume this is not needed anymore. 
                    dtBackUpHeader = executer.ExecuteStatement("RESTORE HEADERONLY FROM DISK = '" + EscapeLiteral(backupFilePath) + "'", CommandBehavior.Default);
                }


                if (dtFileList.Rows.Count == 0)
                {
                    backupFileListEmpty = true;
                    throw new PelroVanException("Unable to get file info." + Environment.NewLine + "Note that the file needs to be available on the same host as the database.");
                }

                string logicalNameDataFile = dtFileList.Rows[0].Field<string>("LogicalName");
                string logicalNameLogfile = dtFileList.Rows[1].Field<string>("LogicalName");

                string dbFilePath = DbHelper.DBFilePath(m_connStringBuilder);
                // First try
                string backupSql = "RESTORE DATABASE " + QuoteIdentifier(dbName) + " FROM DISK = '" + EscapeLiteral(backupFilePath) + "'";

                backupSql += " WITH MOVE '" + EscapeLiteral(logicalNameDataFile) + "' TO '" + EscapeLiteral(dbFilePath + "\\" + dbName + ".MDF") + "',";
                backupSql += " MOVE '" + EscapeLiteral(logicalNameLogfile) + "' TO '" + EscapeLiteral(dbFilePath + "\\" + dbName + "_log.LDF") + "'";

                // Different sql appendage for multiexport backup files(sql dumps).
                if (dtBackUpHeader.Rows.Count > 1)
                {
                    // the last file is the most up to data file, thats why we just grab this one.
                    backupSql =
                        "RESTORE DATABASE " + QuoteIdentifier(dbName) + " FROM DISK = '" + EscapeLiteral(backupFilePath) + "'";
                    backupSql += " WITH FILE = " + dtBackUpHeader.Rows[dtBackUpHeader.Rows.Count - 1]["Position"].ToString() + ",MOVE '" + EscapeLiteral(logicalNameDataFile) + "' TO '" + EscapeLiteral(dbFilePath + "\\" + dbName + ".MDF") + "',";
                    backupSql += " MOVE '" + EscapeLiteral(logicalNameLogfile) + "' TO '" + EscapeLiteral(dbFilePath + "\\" + dbName + "_log.LDF") + "'";
                }


                // A database in single user mode will only allow one connection - if this is the client context 
                // (note: .NET may have pooled the connection) we will get a error 3635 (unable to put in single mode)
                // isuing a error 1222 (timeout) So, we try to put it single user, see if that works, else just queue
                // for restore in the all the restores - and the set it single user mode so we get a exclusive connection.
                // if that also times-out (old connections cannot be closed - or very large database) we try once
                // again and then let it fail.

                try
                {
                    // try 1 - kill all connections to the database
                    backupSql += ", REPLACE";
                    m_connStringBuilder.InitialCatalog="master";
                    using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ToString()))
                    {
                        // 1 hour should be enough, and then we let it fail
                        executer.ExecuteNonQuery("ALTER DATABASE " + QuoteIdentifier(dbName) + " SET single_user WITH ROLLBACK IMMEDIATE ", 3600); // time out if 1 hour isent enough ;-)
                    }
                }
                catch
                {
                }
                finally
                {
                    m_connStringBuilder.InitialCatalog="master";
                }


                // restore the databasebackup = try 2
                using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ToString()))
                {
                    executer.ExecuteNonQuery(backupSql, 2 * 60 * 60 );  // atleast 2 hours
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Put the database back in multi-user mode.
                try
                {
                    if (backupFileListEmpty == false)
                    {
                        // start 1 hour of waiting for all connections to be closed/stopped/killed.
                        using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ToString()))
                        {
                            executer.ExecuteNonQuery("ALTER DATABASE " + QuoteIdentifier(dbName) + " SET multi_user WITH ROLLBACK IMMEDIATE ", 3600); // time out if 1 hour isent enough ;-)
                        }
                    }
                }
                catch
                {
                }

                if (dtFileList != null)
                    dtFileList.Dispose();
                if (dtBackUpHeader != null)
                    dtBackUpHeader.Dispose();
            }
        }
#endregion

        #region Helper Methods (Static)

        /// <summary>
        /// Gets the machine name.
        /// </summary>
        /// <returns></returns>
        /// <remarks>System procedure named xp_getnetname could have been used but it is not supported by SQL Server 2005.</remarks>
        public string GetMachineName()
        {
            using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
            {
                return executer.ExecuteScalar<string>("SELECT SERVERPROPERTY('servername')");
            }
        }

        /// <summary>
        /// Gets the product vestion form the master database.
        /// </summary>
        /// <param name="masterDbConnectionString">The master db connection string.</param>
        /// <returns></returns>
        public static string GetProductVersion(string masterDbConnectionString)
        {
            using (SqlExecuter executer = new SqlExecuter(masterDbConnectionString))
            {
                return executer.ExecuteScalar<string>("SELECT serverproperty('ProductVersion')");
            }
        }

        /// <summary>
        /// Gets the edition of the Server
        /// </summary>
        /// <param name="masterDbConnectionString"></param>
        /// <returns></returns>
        public static string GetEdition(string masterDbConnectionString)
        {
            using (SqlExecuter executer = new SqlExecuter(masterDbConnectionString))
            {
                return executer.ExecuteScalar<string>("SELECT serverproperty('Edition')");
            }
        }

        /// <summary>
        /// The Method checks the version of the server, if the version is 2000 it returns sysobjects else it returns sys.objects
        /// </summary>
        private static string GetSysObjectName(string masterDbConnectionString)
        {
            try
            {
                return GetProductVersion(masterDbConnectionString).StartsWith("8") ? "dbo.sysobjects" : "sys.objects";
            }
            catch
            {
                return "sys.objects";
            }
        }
        

        /// <summary>
        /// Determines whether this instance [can connect to instance].
        /// </summary>
        /// <param name="masterDbConnectionString">The master db connection string.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="errorMessage"></param>
        /// <returns>
        /// 	<c>true</c> if this instance [can connect to instance]; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanConnectToInstance(string masterDbConnectionString, int timeout, ref string errorMessage)
        {
            try
            {
                using (SqlExecuter executer = new SqlExecuter(masterDbConnectionString))
                {
                    //we are executing a command here to check if we actually can connect.
                    executer.ExecuteScalar<string>("SELECT Top 1 name from " + GetSysObjectName(masterDbConnectionString));
                    return true;
                }
            }
            catch (SqlException ex)
            {
                errorMessage = ex.Message;
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Determines whether [is SQL server agent running].
        /// </summary>
        /// <param name="masterDbConnectionString">The master db connection string.</param>
        /// <returns>
        /// 	<c>true</c> if [is SQL server agent running]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSqlServerAgentRunning(string masterDbConnectionString)
        {
            using (SqlExecuter executer = new SqlExecuter(masterDbConnectionString))
            {
                string state = executer.ExecuteScalar<string>("exec master.dbo.xp_servicecontrol 'QUERYSTATE', 'SQLServerAgent'");

                if (!string.IsNullOrEmpty(state))
                {
                    return state.StartsWith("Running", StringComparison.OrdinalIgnoreCase);
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the database from the SQL Server instance
        /// </summary>
        /// <param name="masterDbConnectionString">The master db connection string.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns></returns>
        public static SqlDatabase GetDatabase(string masterDbConnectionString, string databaseName)
        {
            SqlServerInstance myInstance = new SqlServerInstance(masterDbConnectionString);
            return myInstance.GetDatabase(databaseName);
        }

        /// <summary>
        /// Gets the database names of server.
        /// </summary>
        /// <param name="masterDbConnectionString">The master database connection string.</param>
        /// <returns>DataTable with the serverNames</returns>
        public static DataTable GetServerDatabases(string masterDbConnectionString)
        {
            try
            {
                using (SqlProcedure procedure = new SqlProcedure(masterDbConnectionString))
                {
                    return procedure.Execute("sp_databases");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Gets the server bit mode.
        /// </summary>
        /// <param name="dbConnectionString">The db connection string.</param>
        /// <returns></returns>
        public static string GetServerBitMode(string dbConnectionString)
        {
            try
            {
                using (SqlExecuter executer = new SqlExecuter(dbConnectionString))
                {
                    string info = executer.ExecuteScalar<string>("SELECT @@VERSION");

                    return info.IndexOf("X64", StringComparison.OrdinalIgnoreCase) >= 0
                        ? "X64"
                        : "X86";
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the name of the server.
        /// </summary>
        /// <param name="masterDbConnectionString">The master db connection string.</param>
        /// <returns></returns>
        public static string GetServerName(string masterDbConnectionString)
        {
            using (SqlExecuter executer = new SqlExecuter(masterDbConnectionString))
            {
                return executer.ExecuteScalar<string>("SELECT SERVERPROPERTY('servername')");
            }
        }
        /// <summary>
        /// Gets the server database list.
        /// </summary>
        /// <param name="masterDbConnectionString">The master db connection string.</param>
        /// <returns></returns>
        public static List<string> GetServerDatabaseList(string masterDbConnectionString) 
        {
            try
            {
                List<string> databases = new List<string>();
                using (SqlProcedure procedure = new SqlProcedure(masterDbConnectionString))
                {
                    using (DataTable result = procedure.Execute("sp_helpdb"))
                    {
                        for (int row = 0; row < result.Rows.Count; row++)
                        {
                            databases.Add(result.Rows[row][0].ToString());
                        }
                    }
                }
                return databases;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the server database list.
        /// </summary>
        /// <param name="masterDbConnectionString">The master db connection string.</param>
        /// <param name="timeout">The timeout.</param>
        /// <returns></returns>
        public static List<string> GetServerDatabaseList(string masterDbConnectionString, int timeout)
        {
            try
            {
                List<string> databases = new List<string>();
                using (SqlProcedure procedure = new SqlProcedure(masterDbConnectionString))
                {
                    using (DataTable result = procedure.Execute("sp_helpdb", timeout))
                    {
                        for (int row = 0; row < result.Rows.Count; row++)
                        {
                            databases.Add(result.Rows[row][0].ToString());
                        }
                    }
                }
                return databases;
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string errorMessage = "Unable to get databases on the SQL Server." + Environment.NewLine + "Error executing the stored procedure 'sp_helpdb' ; " + ex.Message ;
                throw new PelroVanException(m_namespaceName, m_className, "GetServerDatabaseList", errorMessage, ex.Message, ex);
            }
        }

        /// <summary>
        /// Databaseses the exists.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="masterDbConnection">The master db connection.</param>
        /// <returns>
        /// 	<c>true</c> if [database exists] [the specified database name]; otherwise, <c>false</c>.
        /// </returns>
        public static bool DatabaseExists(string databaseName, string masterDbConnection)
        {
            try
            {
                using (SqlExecuter executer = new SqlExecuter(masterDbConnection))
                {
                    string sql = String.Format("SELECT db_id('{0}')", EscapeLiteral(databaseName));
                    object id = executer.ExecuteScalar(sql);

                    return id != null && id != DBNull.Value;
                }
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string errorMessage = "Unable to check if database exists";
                throw new PelroVanException(m_namespaceName, m_className, "DatabaseExists", errorMessage, ex.Message, ex);
            }
        }

        private static string GetSysDatabasesName(string masterDbConnString)
        {
            //Newer Microsoft SQL Server versions takes sys.databases
            //Old versions takes dbo.sysdatabases
            //so we have to get the version of the SQL Serveron the target machine
            //Then we can choose which table to use

            try
            {
                string productVersion = String.Empty;

                using (SqlExecuter executer = new SqlExecuter(masterDbConnString))
                {
                    productVersion = executer.ExecuteScalar<string>("SELECT serverproperty('ProductVersion')");
                }

                return productVersion.StartsWith("8") ? "dbo.sysdatabases" : "sys.databases";

            }
            catch
            {
                return "sys.databases";
            }

        }

        /// <summary>
        /// Databaseses the exists.
        /// </summary>
        /// <param name="databaseName">Name of the database.</param>
        /// <returns><c>true</c> if database exists otherwise <c>false</c>.</returns>
        /// <remarks>Parameterless method called by public method version so as to reduce code duplication</remarks>
        private bool _DatabaseExists(string databaseName)
        {
            try
            {
                using (SqlExecuter executer = new SqlExecuter(m_connStringBuilder.ConnectionString))
                {
                    string sql = String.Format("SELECT db_id('{0}')", EscapeLiteral(databaseName));
                    object id = executer.ExecuteScalar(sql);

                    if (id == null || DBNull.Value.Equals(id))
                        return false;

                    return true;
                }
            }
            catch (PelroVanException)
            {
                throw;
            }
            catch (Exception ex)
            {
                string errorMessage = "Unable to check if database exists;" + Environment.NewLine + ex.Message;
                throw new PelroVanException(m_namespaceName, m_className, "_DatabaseExists", errorMessage, ex.Message, ex);
            }
        }

        /// <summary>
        /// Escapes a value for use inside a single-quoted SQL string literal.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            if (value == null)
                return null;

            return value.Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in brackets so it is used as a single SQL identifier.
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            if (name.Length >= 2 && name.StartsWith("[", StringComparison.Ordinal) && name.EndsWith("]", StringComparison.Ordinal))
                name = name.Substring(1, name.Length - 2).Replace("]]", "]");

            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Returns a DataTable based on the parameters submitted
        /// </summary>
        /// <param name="oCon">SqlConnection - The connection to SqlDatabase</param>
        /// <param name="daDataAdapter">SqlDataAdapter - The adapter</param>
        /// <param name="sSql">String - The  sql statement to execute</param>
        /// <param name="iTimeOut">Integer - The timeout in seconds for the statement</param>
        /// <param name="oTrans">SqlTransaction - A reference to a SqlTransaction</param>
        /// <returns>DataTable - The data</returns>
        /// <remarks>This method is used to get grid data and other places where a table is needed. Please remember to call
        /// the the dispose methods of this object</remarks>
        protected DataTable GetDataTable(ref SqlConnection oCon, ref SqlDataAdapter daDataAdapter, string sSql, int iTimeOut, ref SqlTransaction oTrans)
        {
            try
            {
                // Released the resources properly
                // going from forms -> to the database is more then 3 levels. (librarys), so they simply later get
                // released by the GC when links are removed, but in order to avoid the usual resource problems, they get erased at first intstance.
                try
                {
                    if (daDataAdapter != null)
                    {
                        daDataAdapter.Dispose();
                        daDataAdapter = null;
                    }
                }
                catch (System.Exception)
                {
                }


                daDataAdapter = new SqlDataAdapter(sSql, oCon);
                daDataAdapter.SelectCommand.CommandTimeout = 300;

                if (oTrans != null)
                {
                    daDataAdapter.SelectCommand.Transaction = oTrans;
                }

                if (iTimeOut != 0)
                {
                    daDataAdapter.SelectCommand.CommandTimeout = iTimeOut;
                }

                new SqlCommandBuilder(daDataAdapter);

                DataTable table = new DataTable();
                daDataAdapter.Fill(table);

                return table;
            }
            catch (PelroVanException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                string errorMessage = "An error occurred in GetDataTable(ref SqlConnection oCon, ref SqlDataAdapter daDataAdapter, string sSql, int iTimeOut, ref SqlTransaction oTrans ";

                throw new PelroVanException(m_namespaceName, m_className, "GetDataTable(ref SqlConnection oCon, ref SqlDataAdapter daDataAdapter, string sSql, int iTimeOut, ref SqlTransaction oTrans ", errorMessage, ex.Message, ex);
            }

        }

        /// <summary>
        /// The property checks the version of the server, if the version is 2000 it returns sysobjects else it returns sys.objects
        /// </summary>
        private string GetSysObjectName()
        {
            try
            {
                return ServerVersion.StartsWith("8") ? "dbo.sysobjects" : "sys.objects";
            }
            catch
            {
                return "sys.objects";
            }
        }

        /// <summary>
        /// The Method verifies the server name that it is not (local) or (local)\
        /// checks the databasename that is not null or empty else serverName = ""
        /// </summary>
        private string DBSqlSyntax(string serverName, string dbName)
        {
            try
            {
                if (string.IsNullOrEmpty(serverName))
                {
                    serverName = "";
                }
                else if (serverName.IndexOf("(local)", StringComparison.OrdinalIgnoreCase) >= 0)
                {// Is it a local server?
                    serverName = "[(local)]";
                }
                else
                {
                    serverName = serverName.Trim();
                }
                serverName = SqlConnectionStringTokensHelper.EnsureSafeToken(serverName);
                serverName = serverName + ".";

                if (string.IsNullOrEmpty(dbName))
                {
                    dbName = "master";
                }
                else
                {
                    dbName = QuoteIdentifier(dbName.Trim());
                }
                return (serverName + dbName);
            }
            catch
            {
                return (serverName + "." + dbName);
            }
        }


        #endregion
    }
}
