using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Pelrovan.Common.Logging;
using Pelrovan.Common.Runtime;

namespace Pelrovan.Common.Data
{
    namespace SqlClient
    {
        /// <summary>
        /// SqlExecuter is used for executing SQL statements against a database residing on Ms SQL Server.
        /// It also provides acces to certain meta data, such as table or column existence checks.
        /// The concept of Pelrovan.Common.Runtime.Scope is implemented on the class, meaning that by placing a
        /// scope around some code's execution then all SqlExecuter operations and other operations within the code can use
        /// a common transaction without having to explitly worry about transaction objects.
        /// </summary>
        public class SqlExecuter : IDisposable
        {
            #region Private members

            StandardLogBranch _logBranch;

            SqlCommand _sqlCommand = null;

            bool _disposed = false;

            #endregion

            #region Properties

            /// <summary>
            /// Access the underlying SqlCommand type
            /// </summary>
            public SqlCommand Command
            {
                get { return _sqlCommand; }
            }

            /// <summary>
            /// Gets or sets the connection string used by the SqlExecuter instance to connect and
            /// execute statements against the database.
            /// </summary>
            public string ConnectionString { get; set; }

            /// <summary>
            /// Gets/Sets an execute statement timeout value in seconds
            /// </summary>
            public int CommandTimeout
            {
                get { return _commandTimeout; }
                set { _commandTimeout = value; }
            }
            int _commandTimeout = 120;

            #endregion

            #region Construction

            /// <summary>
            /// Creates an instance of the <see cref="SqlExecuter"/>, and specifies a connection string to 
            /// use when connecting to the database server.
            /// </summary>
            /// <param name="connectionString">
            /// Connection string.
            /// </param>
            public SqlExecuter(string connectionString)
            {
                _sqlCommand = ProviderFactory.CreateCommand<SqlCommand>();
                ConnectionString = connectionString;
            }

            #endregion

            #region Dispose

            /// <summary>
            /// Free resources
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        if (_sqlCommand != null)
                        {
                            _sqlCommand.Dispose();
                        }

                        _logBranch = null;
                    }

                    _disposed = true;
                }
            }

            #endregion

            #region ExecuteStatement overrides

            /// <summary>
            /// Runs a given SQL statement against the database this SqlExecuter instance connects to, and returns the result
            /// set as a DataTable instance holding the loaded data.
            /// </summary>
            /// <param name="sqlStatement">
            /// A valid SQL statement.
            /// </param>
            /// <returns>
            /// Returns a DataTable instance, or exception.
            /// </returns>
            public DataTable ExecuteStatement(string sqlStatement, CommandBehavior commandBehavior = CommandBehavior.Default)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = _commandTimeout;

                        using (SqlDataReader sqlDataReader = _sqlCommand.ExecuteReader(commandBehavior))
                        {
                            DataTable dataTable = new DataTable();
                            dataTable.Load(sqlDataReader);
                            return dataTable;
                        }
                    }
                    else
                    {
                        using(SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                        {
                            sqlConnection.Open();
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandTimeout = _commandTimeout;
                            using (SqlDataReader sqlDataReader = _sqlCommand.ExecuteReader(commandBehavior))
                            {
                                DataTable dataTable = new DataTable();
                                dataTable.Load(sqlDataReader);
                                return dataTable;
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            /// <summary>
            /// Runs a given SQL statement against the database this SqlExecuter instance connects to, and returns the result
            /// set as a DataTable instance holding the loaded data.
            /// </summary>
            /// <param name="sqlStatement">
            /// A valid SQL statement.
            /// </param>
            /// <param name="timeout">The SQL command timeout in seconds</param>
            /// <returns>
            /// Returns a DataTable instance, or exception.
            /// </returns>
            public DataTable ExecuteStatement(string sqlStatement, int timeout, CommandBehavior commandBehavior = CommandBehavior.Default)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = timeout;

                        using (SqlDataReader sqlDataReader = _sqlCommand.ExecuteReader(commandBehavior))
                        {
                            DataTable dataTable = new DataTable();
                            dataTable.Load(sqlDataReader);
                            return dataTable;
                        }
                    }
                    else
                    {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);
                        builder.ConnectTimeout = timeout;
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(builder.ToString()))
                        {
                            sqlConnection.Open();
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandTimeout = timeout;
                            using (SqlDataReader sqlDataReader = _sqlCommand.ExecuteReader(commandBehavior))
                            {
                                DataTable dataTable = new DataTable();
                                dataTable.Load(sqlDataReader);
                                return dataTable;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            #endregion

            #region ExecuteNonQuery overrides

            /// <summary>
            /// Runs a SQL statement set on the command instance, which is supposed to NOT return any kind of rows or resultset
            /// from the SqlExecuter instance.
            /// </summary>
            /// <returns>
            /// Returns the number of rows affected by the execution.
            /// </returns>
            public int ExecuteNonQuery()
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandTimeout = _commandTimeout;
                        return (_sqlCommand.ExecuteNonQuery());
                    }
                    else
                    {
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                        {
                            sqlConnection.Open();
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandTimeout = _commandTimeout;
                            return (_sqlCommand.ExecuteNonQuery());
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Runs a SQL statement set on the command instance, which is supposed to NOT return any kind of rows or resultset
            /// from the SqlExecuter instance.
            /// </summary>
            /// <param name="sqlStatement"></param>
            /// <returns>
            /// Returns the number of rows affected by the execution.
            /// </returns>
            public int ExecuteNonQuery(string sqlStatement)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = _commandTimeout;
                        return (_sqlCommand.ExecuteNonQuery());
                    }
                    else
                    {
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                        {
                            sqlConnection.Open();
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.CommandTimeout = _commandTimeout;
                            return (_sqlCommand.ExecuteNonQuery());
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            public int ExecuteNonQuery(string sqlStatement, List<SqlParameter> parameters)
            {
                return ExecuteNonQueryParameterized(sqlStatement, null, parameters);
            }

            public int ExecuteNonQuery(string sqlStatement, int commandTimeout, List<SqlParameter> parameters)
            {
                return ExecuteNonQueryParameterized(sqlStatement, commandTimeout, parameters);
            }

            private int ExecuteNonQueryParameterized(string sqlStatement, int? commandTimeout, List<SqlParameter> parameters)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        if (commandTimeout != null)
                        {
                            _sqlCommand.CommandTimeout = commandTimeout.Value;
                        }
                        _sqlCommand.Parameters.Clear();
                        _sqlCommand.CommandText = sqlStatement;
                        foreach (SqlParameter parameter in parameters)
                        {
                            _sqlCommand.Parameters.Add(parameter);
                        }
                        return (_sqlCommand.ExecuteNonQuery());
                    }

                    using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                    {
                        sqlConnection.Open();
                        if (commandTimeout != null)
                        {
                            _sqlCommand.CommandTimeout = commandTimeout.Value;
                        }
                        _sqlCommand.Connection = sqlConnection;
                        _sqlCommand.Parameters.Clear();
                        _sqlCommand.CommandText = sqlStatement;
                        foreach (SqlParameter parameter in parameters)
                        {
                            _sqlCommand.Parameters.Add(parameter);
                        }
                        return (_sqlCommand.ExecuteNonQuery());
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Runs a SQL statement set on the command instance, which is supposed to NOT return any kind of rows or resultset
            /// from the SqlExecuter instance.
            /// </summary>
            /// <param name="sqlStatement"></param>
            /// <param name="timeout"></param>
            /// <returns>
            /// Returns the number of rows affected by the execution.
            /// </returns>
            public int ExecuteNonQuery(string sqlStatement, int timeout)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = timeout;
                        return (_sqlCommand.ExecuteNonQuery());
                    }
                    else
                    {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);
                        builder.ConnectTimeout = timeout;
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(builder.ToString()))
                        {
                            sqlConnection.Open();
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.CommandTimeout = timeout;
                            return (_sqlCommand.ExecuteNonQuery());
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Adds the logging support for SQL Server output.
            /// </summary>
            /// <param name="sqlStatement"></param>
            /// <param name="timeout"></param>
            /// <param name="branch"></param>
            /// <returns></returns>
            public int ExecuteNonQuery(string sqlStatement, int timeout, StandardLogBranch branch)
            {
                try
                {
                    //Hook on the InfoMessageHandler
                    _logBranch = branch;

                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = timeout;

                        _sqlCommand.Connection.InfoMessage += new SqlInfoMessageEventHandler(SqlConnection_OnInfoMessage);
                        int value = (_sqlCommand.ExecuteNonQuery());
                        _sqlCommand.Connection.InfoMessage -= new SqlInfoMessageEventHandler(SqlConnection_OnInfoMessage);
                        return value;
                    }
                    else
                    {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);
                        builder.ConnectTimeout = timeout;
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(builder.ToString()))
                        {
                            sqlConnection.Open();
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.CommandTimeout = timeout;

                            _sqlCommand.Connection.InfoMessage += new SqlInfoMessageEventHandler(SqlConnection_OnInfoMessage);

                            int value = (_sqlCommand.ExecuteNonQuery());

                            _sqlCommand.Connection.InfoMessage -= new SqlInfoMessageEventHandler(SqlConnection_OnInfoMessage);

                            return value;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            private void SqlConnection_OnInfoMessage(object sender, SqlInfoMessageEventArgs e)
            {
                if (_logBranch == null)
                {
                    return;
                }

                string msg = "SqlServer Msg: " + e.Message;

                _logBranch.Log("IPCsqlexec001", msg, LogType.Information, "Error Count=" + e.Errors.Count.ToString(), "");
            }

            /// <summary>
            /// Executes the the SQL query
            /// </summary>
            /// <param name="commands"></param>
            /// <returns></returns>
            public int ExecuteNonQueryBatch(IEnumerable<string> commands)
            {
                int result = 0;
                foreach (var cmd in commands)
                {
                    if (!string.IsNullOrWhiteSpace(cmd))
                    {
                        result += this.ExecuteNonQuery(cmd);
                    }
                }

                return result;
            }

            /// <summary>
            /// Executes the the SQL query
            /// </summary>
            /// <param name="commands"></param>
            /// <returns></returns>
            public int ExecuteNonQueryBatch(IEnumerable<string> commands, int commandTimeout)
            {
                int result = 0;
                foreach (var cmd in commands)
                {
                    if (!string.IsNullOrWhiteSpace(cmd))
                    {
                        result += this.ExecuteNonQuery(cmd, commandTimeout);
                    }
                }

                return result;
            }

            #endregion

            #region ExecuteScalar overrides

            /// <summary>
            /// Runs a SQL statement set on the command instance, which is supposed to NOT return any rows or resultset
            /// from the SqlExecuter instance, but instead return a value.
            /// </summary>
            /// <returns>
            /// Returns a value, or exception.
            /// </returns>
            public object ExecuteScalar()
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandTimeout = _commandTimeout;
                        return _sqlCommand.ExecuteScalar();
                    }
                    else
                    {
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                        {
                            sqlConnection.Open();
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandTimeout = _commandTimeout;
                            return _sqlCommand.ExecuteScalar();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Runs a a given SQL statement using the connection string, but without returning any rows or resultset
            /// from the SqlExecuter instance. Use this method to executed scalar functions on the database. Note that the command
            /// timeout specified in the SqlExecuter.CommandTimeout property still applies.
            /// </summary>
            /// <returns>
            /// Returns the first column of the first row of the resultset, or exception
            /// </returns>
            public object ExecuteScalar(string sqlStatement)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = _commandTimeout;
                        return _sqlCommand.ExecuteScalar();
                    }
                    else
                    {
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                        {
                            sqlConnection.Open();
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.CommandTimeout = _commandTimeout;
                            return _sqlCommand.ExecuteScalar();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Runs a a given SQL statement using the connection string, but without returning any rows or resultset
            /// from the SqlExecuter instance. Use this method to executed scalar functions on the database. Note that the command
            /// timeout specified in the SqlExecuter.CommandTimeout property still applies.
            /// </summary>
            /// <returns>
            /// Returns the first column of the first row of the resultset, or the supplied generic parameter's default value (0, null, false, etc) otherwise
            /// </returns>
            public T ExecuteScalar<T>(string sqlStatement)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = _commandTimeout;
                        var result = _sqlCommand.ExecuteScalar();
                        if (result == null || DBNull.Value.Equals(result))
                        {
                            return default(T);
                        }
                        return (T)result;
                    }
                    else
                    {
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                        {
                            sqlConnection.Open();
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.CommandTimeout = _commandTimeout;
                            var result = _sqlCommand.ExecuteScalar();

                            if (result == null || DBNull.Value.Equals(result))
                            {
                                return default(T);
                            }
                            return (T)result;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// Runs a a given SQL statement using the connection string, but without returning any rows or resultset
            /// from the SqlExecuter instance. Use this method to executed scalar functions on the database.
            /// </summary>
            /// <returns>
            /// Returns the first column of the first row of the resultset, or the supplied generic parameter's default value (0, null, false, etc) otherwise
            /// </returns>
            public T ExecuteScalar<T>(string sqlStatement, int timeout)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = timeout;
                        var result = _sqlCommand.ExecuteScalar();
                        
                        if (result == null || DBNull.Value.Equals(result))
                        {
                            return default(T);
                        }
                        return (T)result;
                    }
                    else
                    {
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                        {
                            sqlConnection.Open();
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.CommandTimeout = timeout;

                            var result = _sqlCommand.ExecuteScalar();

                            if (result == null || DBNull.Value.Equals(result))
                            {
                                return default(T);
                            }
                            return (T)result;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            public object ExecuteScalar(string sqlStatement, int timeout)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = timeout;
                        return _sqlCommand.ExecuteScalar();
                    }
                    else
                    {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);
                        builder.ConnectTimeout = timeout;
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(builder.ToString()))
                        {
                            sqlConnection.Open();
                            _sqlCommand.CommandTimeout = timeout;
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandText = sqlStatement;
                            return (_sqlCommand.ExecuteScalar());
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            public T ExecuteScalar<T>(string sqlStatement, List<SqlParameter> parameters, int timeout = 0)
            {
                TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                using (SqlConnection sqlConnection = scope != null ? null : ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString))
                {
                    if (sqlConnection != null)
                    {
                        sqlConnection.Open();
                    }
                    using (SqlCommand cmd = scope != null ? new SqlCommand(sqlStatement, scope.DbConnection as SqlConnection, scope.Transaction as SqlTransaction) : new SqlCommand(sqlStatement, sqlConnection))
                    {
                        cmd.CommandTimeout = timeout;
                        if (parameters != null)
                            parameters.ForEach(p => cmd.Parameters.Add(p));

                        var result = cmd.ExecuteScalar();
                        
                        if (result == null || DBNull.Value.Equals(result))
                        {
                            return default(T);
                        }
                        return (T)result;
                    }
                }
            }
            #endregion

            #region GetSchemaOnly

            /// <summary>
            /// Runs a given SQL statement to retrive the metadata
            /// </summary>
            /// <param name="sqlStatement">
            /// A valid SQL statement.
            /// </param>
            /// <param name="timeout">The SQL command timeout in seconds</param>
            /// <returns>
            /// Returns a DataTable instance, or exception.
            /// </returns>
            public DataTable GetSchemaOnly(string sqlStatement, int timeout)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = sqlStatement;
                        _sqlCommand.CommandTimeout = timeout;

                        using (SqlDataReader sqlDataReader = _sqlCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                        {
                            DataTable dataTable = new DataTable();
                            dataTable.Load(sqlDataReader);
                            return dataTable;
                        }
                    }
                    else
                    {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);
                        builder.ConnectTimeout = timeout;
                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(builder.ToString()))
                        {
                            sqlConnection.Open();
                            _sqlCommand.CommandText = sqlStatement;
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandTimeout = timeout;
                            using (SqlDataReader sqlDataReader = _sqlCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                            {
                                DataTable dataTable = new DataTable();
                                dataTable.Load(sqlDataReader);
                                return dataTable;
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            #endregion

            #region GetCount

            public int GetCount(string sqlStatement, int timeout)
            {
                try
                {
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        _sqlCommand.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        _sqlCommand.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        _sqlCommand.CommandText = "SELECT COUNT (*) FROM (" + sqlStatement + ") AS countSource";
                        _sqlCommand.CommandTimeout = timeout;

                        int count = 0;
                        if (int.TryParse(_sqlCommand.ExecuteScalar().ToString(), out count))
                        {
                            return count;
                        }

                        return 0;
                    }
                    else
                    {
                        SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(this.ConnectionString);
                        builder.ConnectTimeout = timeout;

                        using (SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(builder.ToString()))
                        {
                            sqlConnection.Open();
                            _sqlCommand.CommandText = "SELECT COUNT (*) FROM (" + sqlStatement + ") AS countSource";
                            _sqlCommand.CommandTimeout = timeout;
                            _sqlCommand.Connection = sqlConnection;
                            _sqlCommand.CommandTimeout = timeout;

                            int count = 0;
                            if (int.TryParse(_sqlCommand.ExecuteScalar().ToString(), out count))
                            {
                                return count;
                            }

                            return 0;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }


            #endregion

            #region GetSqlCommand

            /// <summary>
            /// Returns a SqlCommand instance with a connection already set and the given statement as its CommandText.
            /// </summary>
            /// <param name="sqlStatement"></param>
            /// <returns></returns>
            public SqlCommand GetSqlCommand(string sqlStatement)
            {
                try
                {
                    SqlCommand cmd = ProviderFactory.CreateCommand<SqlCommand>();
                    if (Scope<TransactionMechanism>.Current != null)
                    {
                        cmd.Connection = Scope<TransactionMechanism>.Current.DbConnection as SqlConnection;
                        cmd.Transaction = Scope<TransactionMechanism>.Current.Transaction as SqlTransaction;
                        cmd.CommandText = sqlStatement;
                        cmd.CommandTimeout = _commandTimeout;
                    }
                    else
                    {
                        SqlConnection sqlConnection = ProviderFactory.CreateConnection<SqlConnection>(this.ConnectionString);
                        sqlConnection.Open();
                        cmd.CommandText = sqlStatement;
                        cmd.Connection = sqlConnection;
                        cmd.CommandTimeout = _commandTimeout;
                    }

                    return cmd;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            #endregion

            #region GetColumnDataType

            /// <summary>
            /// Gets the data type of a column.
            /// </summary>
            /// <param name="tableName">
            /// The table containing the column in question.
            /// </param>
            /// <param name="columnName">
            /// The column name.
            /// </param>
            /// <returns>
            /// Returns the data type of the column, or throws an exception.
            /// </returns>
            public string GetColumnDataType(string tableName, string columnName)
            {
                return GetColumnDataTypeImpl(tableName, columnName, false);
            }

            public string GetColumnDataType(string tableName, string columnName, bool includePrecision)
            {
                return GetColumnDataTypeImpl(tableName, columnName, includePrecision);
            }

            #endregion

            #region GetColumnInfo

            public SqlColumn GetColumnInformation(string tableName, string columnName)
            {
                return GetColumnInformationImpl(tableName, columnName);
            }        

            private SqlColumn GetColumnInformationImpl(string tableName, string columnName)
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    return null;
                }
                if (string.IsNullOrEmpty(columnName))
                {
                    return null;
                }

                string schema;
                tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                StringBuilder cmdBuilder = new StringBuilder("SELECT DATA_TYPE, IS_NULLABLE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, DATETIME_PRECISION");
                cmdBuilder.Append(" FROM INFORMATION_SCHEMA.COLUMNS");
                cmdBuilder.AppendFormat(" WHERE TABLE_NAME = '{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(tableName)));
                cmdBuilder.AppendFormat(" AND COLUMN_NAME='{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(columnName)));

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendFormat(" AND TABLE_SCHEMA='{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(schema)));
                }

                using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand cmd = new SqlCommand(cmdBuilder.ToString(), sqlConnection))
                    {
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            using (DataTable ds = new DataTable())
                            {
                                ds.Load(reader);

                                if (ds.Rows.Count == 1)
                                {
                                    DataRow row = ds.Rows[0];
                                    string dataType = row.Field<string>("DATA_TYPE");

                                    SqlColumn col = new SqlColumn(columnName, dataType);

                                    string isNullable = row.Field<string>("IS_NULLABLE");
                                    if (!string.IsNullOrEmpty(isNullable) && isNullable.Equals("YES", StringComparison.OrdinalIgnoreCase))
                                    {
                                        col.IsNullable = true;
                                    }

                                    col.CharMaxLength = row.Field<int?>("CHARACTER_MAXIMUM_LENGTH");
                                    
                                    byte? numP = row.Field<byte?>("NUMERIC_PRECISION");
                                    col.NumericPrecision = (numP == null ? (int?)null : numP.Value);
                                    col.NumericScale = row.Field<int?>("NUMERIC_SCALE");
                                    
                                    Int16? dtp = row.Field<Int16?>("DATETIME_PRECISION");
                                    col.DateTimePrecision = (dtp == null ? (int?)null : dtp.Value);


                                    //do primary key check
                                    cmdBuilder.Clear();
                                    cmdBuilder.Append("SELECT * FROM INFORMATION_SCHEMA.CONSTRAINT_COLUMN_USAGE");
                                    cmdBuilder.AppendFormat(" WHERE TABLE_NAME = '{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(tableName)));
                                    cmdBuilder.AppendFormat(" AND COLUMN_NAME='{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(columnName)));
                                    cmdBuilder.Append(" AND  CONSTRAINT_NAME LIKE 'PK_%'");

                                    if (!string.IsNullOrEmpty(schema))
                                    {
                                        cmdBuilder.AppendFormat(" AND TABLE_SCHEMA='{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(schema)));
                                    }

                                    cmd.CommandText = cmdBuilder.ToString();
                                    using (SqlDataReader r2 = cmd.ExecuteReader())
                                    {
                                        using (DataTable ds2 = new DataTable())
                                        {
                                            ds2.Load(r2);

                                            if (ds2.Rows.Count > 0)
                                            {
                                                col.IsPrimaryKey = true;
                                            }
                                        }
                                    }

                                    return col;
                                }

                                throw new Exception(string.Format("The table '{0}' does not contain the column '{1}'.", tableName, columnName));
                            }
                        }
                    }
                }
            }

            private string GetColumnDataTypeImpl(string tableName, string columnName, bool includePrecision)
            {
                SqlColumn col = GetColumnInformation(tableName, columnName);

                if (includePrecision)
                {
                    return col.GetDataTypeAndLength(true);
                }
                return col.DataType;
            }

            #endregion

            #region IsColumnNullable

            /// <summary>
            /// Gets a value indicating whether a column is nullable or not.
            /// </summary>
            /// <param name="tableName">
            /// The table containing the column in question.
            /// </param>
            /// <param name="columnName">
            /// The column name.
            /// </param>
            /// <returns>
            /// True if the column is nullable, false if not.
            /// </returns>
            public bool IsColumnNullable(string tableName, string columnName)
            {
                try
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(columnName))
                    {
                        return false;
                    }

                    string schema;
                    tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                    StringBuilder cmdBuilder = new StringBuilder("SELECT IS_NULLABLE");
                    cmdBuilder.Append(" FROM INFORMATION_SCHEMA.COLUMNS");
                    cmdBuilder.AppendFormat(" WHERE TABLE_NAME = '{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(tableName)));
                    cmdBuilder.AppendFormat(" AND COLUMN_NAME='{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(columnName)));

                    if(!string.IsNullOrEmpty(schema))
                    {
                        cmdBuilder.AppendFormat(" AND TABLE_SCHEMA='{0}'", EscapeLiteral(schema));
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand cmd = new SqlCommand(cmdBuilder.ToString(), sqlConnection))
                        {
                            object value = cmd.ExecuteScalar();
                            if ((value == null) || (value == System.DBNull.Value) || (!value.ToString().Equals("NO")))
                            {
                                if ((value != null) && (value != System.DBNull.Value) && (value.ToString().Equals("YES")))
                                {
                                    return true;
                                }
                            }

                            return false;
                        }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            #endregion

            #region IsIdentityColumn

            /// <summary>
            /// Returns a value indicating if the column given is an Identity column.
            /// </summary>
            /// <param name="tableName">The table to search</param>
            /// <param name="columnName">The column name to check</param>
            /// <returns></returns>
            public bool IsIdentityColumn(string tableName, string columnName)
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(columnName))
                {
                    return false;
                }

                string schema;
                tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                string sqlStatement = "SELECT COLUMNPROPERTY(OBJECT_ID('"
                    + EscapeLiteral(string.IsNullOrEmpty(schema) ? SqlToken.EnsureNotEnclosed(tableName) : SqlToken.EnsureEnclosed(schema) + "." + SqlToken.EnsureEnclosed(tableName)) + "'),'" + EscapeLiteral(SqlToken.EnsureNotEnclosed(columnName)) + "','IsIdentity')";

                int val = this.ExecuteScalar<int>(sqlStatement);

                return (val == 1);
            }

            #endregion

            #region GetTablePrimaryKeyColumns

            /// <summary>
            /// Returns all primary key column names of the table given.
            /// If the table name contains a schema, only that schema is searched;
            /// otherwise the schema is not filtered on.
            /// </summary>
            /// <param name="tableName">The table in to search.</param>
            /// <returns>A List containing the primary key column strings.</returns>
            public List<string> GetPrimaryKeyColumns(string tableName)
            {
                try
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return null;
                    }

                    string schema;
                    tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                    StringBuilder cmdBuilder = new StringBuilder();
                    cmdBuilder.Append("SELECT c.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS pk, ");
                    cmdBuilder.Append("INFORMATION_SCHEMA.KEY_COLUMN_USAGE c ");
                    cmdBuilder.AppendFormat("WHERE pk.TABLE_NAME = '{0}' ", EscapeLiteral(tableName));

                    if (!string.IsNullOrEmpty(schema))
                    {
                        cmdBuilder.AppendFormat(" AND pk.TABLE_SCHEMA='{0}'", EscapeLiteral(schema));
                    }

                    cmdBuilder.Append("AND\tCONSTRAINT_TYPE = 'PRIMARY KEY' ");
                    cmdBuilder.Append("AND\tc.TABLE_NAME = pk.TABLE_NAME ");
                    cmdBuilder.Append("AND\tc.CONSTRAINT_NAME = pk.CONSTRAINT_NAME");

                    if (!string.IsNullOrEmpty(schema))
                    {
                        cmdBuilder.Append(" AND c.TABLE_SCHEMA=pk.TABLE_SCHEMA");
                    }
                    List<string> primaryKeyColumns = new List<string>();
                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand sqlCommand = new SqlCommand(cmdBuilder.ToString(), sqlConnection))
                        {
                            using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                            {
                                while (sqlDataReader.Read())
                                {
                                    if (sqlDataReader[0] != null)
                                    {
                                        primaryKeyColumns.Add(sqlDataReader[0].ToString());
                                    }
                                }
                            }
                        }
                    }
                    return primaryKeyColumns;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            #endregion

            #region GetTablesColumnList

            /// <summary>
            /// Returns a list of the columns belonging to the table given.
            /// If the table name contains a schema, only that schema is searched;
            /// otherwise the schema is not filtered on.
            /// </summary>
            /// <param name="tableName">To search</param>
            /// <returns>A List of strings of the columns in the table name list.</returns>
            public List<string> GetTablesColumnList(string tableName)
            {
                try
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return null;
                    }

                    string schema;
                    tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                    StringBuilder cmdBuilder = new StringBuilder();
                    List<string> columns = new List<string>();

                    cmdBuilder.AppendFormat("select COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME = '{0}'", EscapeLiteral(tableName));
                    if (!string.IsNullOrEmpty(schema))
                    {
                        cmdBuilder.AppendFormat(" AND TABLE_SCHEMA='{0}'", EscapeLiteral(schema));
                    }

                    cmdBuilder.Append(" order by ORDINAL_POSITION ");

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand cmd = new SqlCommand(cmdBuilder.ToString(), sqlConnection))
                        {
                            SqlDataReader reader = cmd.ExecuteReader();
                            DataTable ds = new DataTable();
                            ds.Load(reader);

                            for (int t = 0; t < ds.Rows.Count; t++)
                            {
                                columns.Add(ds.Rows[t]["COLUMN_NAME"].ToString());
                            }
                        }
                    }

                    return columns;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            #endregion

            #region GetTableColumns

            /// <summary>
            /// Returns a list of the columns belonging to the table given.
            /// If the table name contains a schema, only that schema is searched;
            /// otherwise the schema is not filtered on.
            /// </summary>
            /// <param name="tableName">To search</param>
            /// <returns>A list of the columns of the table.</returns>
            public List<SqlColumn> GetColumns(string tableName)
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    return new List<SqlColumn>();
                }

                string schema;
                tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                StringBuilder cmdBuilder = new StringBuilder("select c.TABLE_CATALOG, c.COLUMN_NAME, c.TABLE_NAME, c.DATA_TYPE,");
                cmdBuilder.AppendLine("c.CHARACTER_MAXIMUM_LENGTH, c.NUMERIC_PRECISION,c.NUMERIC_SCALE, c.DATETIME_PRECISION, CAST(1 AS BIT) as IS_PRIMARY_KEY, c.ORDINAL_POSITION, c.IS_NULLABLE, c.COLUMN_DEFAULT, CAST(COLUMNPROPERTY(object_id(c.TABLE_SCHEMA + '.' + c.TABLE_NAME), c.COLUMN_NAME, 'IsIdentity') AS BIT) AS IS_IDENTITY ");                
                cmdBuilder.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS c");
                cmdBuilder.AppendLine("JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage ON usage.COLUMN_NAME = c.COLUMN_NAME AND usage.TABLE_NAME = c.TABLE_NAME AND usage.TABLE_CATALOG = c.TABLE_CATALOG");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendLine(" AND usage.TABLE_SCHEMA = c.TABLE_SCHEMA ");
                }

                cmdBuilder.AppendLine("JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS co ON co.CONSTRAINT_NAME = usage.CONSTRAINT_NAME");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendLine(" AND co.TABLE_SCHEMA = usage.TABLE_SCHEMA ");
                }

                cmdBuilder.AppendFormatLine("WHERE c.TABLE_NAME = '{0}' AND co.CONSTRAINT_TYPE = 'PRIMARY KEY'", EscapeLiteral(tableName));
                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendFormat(" AND c.TABLE_SCHEMA = '{0}'", EscapeLiteral(schema));
                }

                cmdBuilder.AppendLine("UNION");
                cmdBuilder.AppendLine("select c.TABLE_CATALOG, c.COLUMN_NAME, c.TABLE_NAME, c.DATA_TYPE,");
                cmdBuilder.AppendLine("c.CHARACTER_MAXIMUM_LENGTH,c.NUMERIC_PRECISION,c.NUMERIC_SCALE,c.DATETIME_PRECISION, CAST(0 AS BIT) as IS_PRIMARY_KEY, c.ORDINAL_POSITION, c.IS_NULLABLE, c.COLUMN_DEFAULT, CAST(COLUMNPROPERTY(object_id(c.TABLE_SCHEMA + '.' + c.TABLE_NAME), c.COLUMN_NAME, 'IsIdentity') AS BIT) AS IS_IDENTITY ");                
                cmdBuilder.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS c ");
                cmdBuilder.AppendLine("WHERE NOT EXISTS(select d.TABLE_CATALOG, d.COLUMN_NAME, d.TABLE_NAME");
                cmdBuilder.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS d");
                cmdBuilder.AppendLine("JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage ON usage.COLUMN_NAME = c.COLUMN_NAME AND usage.TABLE_NAME = c.TABLE_NAME AND usage.TABLE_CATALOG = c.TABLE_CATALOG");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendLine(" AND usage.TABLE_SCHEMA = c.TABLE_SCHEMA ");
                }

                cmdBuilder.AppendLine("JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS co ON co.CONSTRAINT_NAME = usage.CONSTRAINT_NAME");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendLine(" AND co.TABLE_SCHEMA = usage.TABLE_SCHEMA ");
                }

                cmdBuilder.AppendFormatLine("WHERE co.CONSTRAINT_TYPE = 'PRIMARY KEY' AND d.TABLE_NAME = '{0}' ) AND c.TABLE_NAME = '{0}'", EscapeLiteral(tableName));

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendFormat(" AND c.TABLE_SCHEMA = '{0}'", EscapeLiteral(schema));
                }

                cmdBuilder.Append(" ORDER BY c.ORDINAL_POSITION");

                List<SqlColumn> columns = new List<SqlColumn>();
                using (DataTable ds = ExecuteStatement(cmdBuilder.ToString()))
                {
                    foreach (DataRow row in ds.Rows)
                    {
                        SqlColumn col = new SqlColumn(row.Field<string>("COLUMN_NAME"), row.Field<string>("DATA_TYPE"))
                                            {
                                                CharMaxLength = row.Field<int?>("CHARACTER_MAXIMUM_LENGTH"),
                                                Database = row.Field<string>("TABLE_CATALOG"),
                                                IsPrimaryKey = row.Field<bool>("IS_PRIMARY_KEY"),
                                                IsIdentity = row.Field<bool>("IS_IDENTITY"),
                                                IsNullable = string.Equals(row.Field<string>("IS_NULLABLE"), "YES", StringComparison.OrdinalIgnoreCase)
                                            };
                        
                        
                        byte? numP = row.Field<byte?>("NUMERIC_PRECISION");
                        col.NumericPrecision = (numP == null ? (int?)null : numP.Value);
                        col.NumericScale = row.Field<int?>("NUMERIC_SCALE");

                        Int16? dtp = row.Field<Int16?>("DATETIME_PRECISION");
                        col.DateTimePrecision = (dtp == null ? (int?)null : dtp.Value);

                        col.DefaultValue = row.Field<string>("COLUMN_DEFAULT");
                        col.OwnerTable = tableName;

                        columns.Add(col);
                    }
                }

                return columns;
            }


            /// <summary>
            /// Returns a list of the columns belonging to the table given.
            /// If a schema is not specified, the schema is not filtered on.
            /// </summary>
            /// <param name="tableName">To search</param>
            /// <param name="schemaName">To search</param>
            /// <returns>A list of the columns of the table.</returns>
            public List<SqlColumn> GetColumns(string tableName, string schemaName)
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    return new List<SqlColumn>();
                }

                string schema = FixSchemaName(schemaName);
                tableName = SqlExecuter.StripSchemaFromName(tableName);

                StringBuilder cmdBuilder = new StringBuilder("SELECT c.TABLE_CATALOG, c.COLUMN_NAME, c.TABLE_NAME, c.DATA_TYPE,");
                cmdBuilder.AppendLine("c.CHARACTER_MAXIMUM_LENGTH, c.NUMERIC_PRECISION,c.NUMERIC_SCALE, c.DATETIME_PRECISION, CAST(1 AS BIT) as IS_PRIMARY_KEY, c.ORDINAL_POSITION, c.IS_NULLABLE, c.COLUMN_DEFAULT,");
                cmdBuilder.AppendLine("ISNULL(CAST(COLUMNPROPERTY(object_id(c.TABLE_SCHEMA + '.' + c.TABLE_NAME), c.COLUMN_NAME, 'IsIdentity') AS BIT),0) AS IS_IDENTITY ");
                cmdBuilder.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS c");
                cmdBuilder.AppendLine("JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage ON usage.COLUMN_NAME = c.COLUMN_NAME AND usage.TABLE_NAME = c.TABLE_NAME AND usage.TABLE_CATALOG = c.TABLE_CATALOG");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendLine(" AND usage.TABLE_SCHEMA = c.TABLE_SCHEMA ");
                }

                cmdBuilder.AppendLine("JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS co ON co.CONSTRAINT_NAME = usage.CONSTRAINT_NAME");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendLine(" AND co.TABLE_SCHEMA = usage.TABLE_SCHEMA ");
                }

                cmdBuilder.AppendFormatLine("WHERE c.TABLE_NAME = '{0}' AND co.CONSTRAINT_TYPE = 'PRIMARY KEY'", EscapeLiteral(tableName));
                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendFormat(" AND c.TABLE_SCHEMA = '{0}'", EscapeLiteral(schema));
                }

                cmdBuilder.AppendLine("UNION");
                cmdBuilder.AppendLine("SELECT c.TABLE_CATALOG, c.COLUMN_NAME, c.TABLE_NAME, c.DATA_TYPE,");
                cmdBuilder.AppendLine("c.CHARACTER_MAXIMUM_LENGTH,c.NUMERIC_PRECISION,c.NUMERIC_SCALE,c.DATETIME_PRECISION, CAST(0 AS BIT) as IS_PRIMARY_KEY, c.ORDINAL_POSITION, c.IS_NULLABLE, c.COLUMN_DEFAULT, ");
                cmdBuilder.AppendLine("ISNULL(CAST(COLUMNPROPERTY(object_id(c.TABLE_SCHEMA + '.' + c.TABLE_NAME), c.COLUMN_NAME, 'IsIdentity') AS BIT),0) AS IS_IDENTITY ");
                cmdBuilder.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS c ");
                cmdBuilder.AppendLine("WHERE NOT EXISTS(select d.TABLE_CATALOG, d.COLUMN_NAME, d.TABLE_NAME");
                cmdBuilder.AppendLine("FROM INFORMATION_SCHEMA.COLUMNS d");
                cmdBuilder.AppendLine("JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE usage ON usage.COLUMN_NAME = c.COLUMN_NAME AND usage.TABLE_NAME = c.TABLE_NAME AND usage.TABLE_CATALOG = c.TABLE_CATALOG");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendLine(" AND usage.TABLE_SCHEMA = c.TABLE_SCHEMA ");
                }

                cmdBuilder.AppendLine("JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS co ON co.CONSTRAINT_NAME = usage.CONSTRAINT_NAME");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendLine(" AND co.TABLE_SCHEMA = usage.TABLE_SCHEMA ");
                }

                cmdBuilder.AppendFormatLine("WHERE co.CONSTRAINT_TYPE = 'PRIMARY KEY' AND d.TABLE_NAME = '{0}' ) AND c.TABLE_NAME = '{0}'", EscapeLiteral(tableName));

                if (!string.IsNullOrEmpty(schema))
                {
                    cmdBuilder.AppendFormat(" AND c.TABLE_SCHEMA = '{0}'", EscapeLiteral(schema));
                }

                cmdBuilder.Append(" ORDER BY c.ORDINAL_POSITION");

                List<SqlColumn> columns = new List<SqlColumn>();
                using (DataTable ds = ExecuteStatement(cmdBuilder.ToString()))
                {
                    foreach (DataRow row in ds.Rows)
                    {
                        SqlColumn col = new SqlColumn(row.Field<string>("COLUMN_NAME"), row.Field<string>("DATA_TYPE"))
                                            {
                                                CharMaxLength = row.Field<int?>("CHARACTER_MAXIMUM_LENGTH"),
                                                Database = row.Field<string>("TABLE_CATALOG"),
                                                IsPrimaryKey = row.Field<bool>("IS_PRIMARY_KEY"),
                                                IsIdentity = row.Field<bool>("IS_IDENTITY"),
                                                IsNullable = string.Equals(row.Field<string>("IS_NULLABLE"), "YES", StringComparison.OrdinalIgnoreCase)
                                            };


                        byte? numP = row.Field<byte?>("NUMERIC_PRECISION");
                        col.NumericPrecision = (numP == null ? (int?)null : numP.Value);
                        col.NumericScale = row.Field<int?>("NUMERIC_SCALE");

                        Int16? dtp = row.Field<Int16?>("DATETIME_PRECISION");
                        col.DateTimePrecision = (dtp == null ? (int?)null : dtp.Value);

                        col.DefaultValue = row.Field<string>("COLUMN_DEFAULT");
                        col.OwnerTable = tableName;

                        columns.Add(col);
                    }
                }

                return columns;
            }

            #endregion

            #region GetTableRowCount

            /// <summary>
            /// Returns the number of rows in a table
            /// </summary>
            /// <param name="tableName"></param>
            /// <returns></returns>
            public long GetTableRowCount(string tableName)
            {
                string sql = "select OBJECT_ID('" + EscapeLiteral(tableName) + "')";
                int? tid = this.ExecuteScalar<int?>(sql);
                if (tid == null)
                {
                    return 0;
                }

                sql = "SELECT rows FROM sys.partitions WHERE index_id IN (0, 1) AND object_id = " + tid.Value.ToString();
                using (DataTable ds = ExecuteStatement(sql))
                {
                    long count = 0;
                    foreach (DataRow row in ds.Rows)
                    {
                        if (!row.IsNull(0))
                        {
                            count += Convert.ToInt64(row[0]);
                        }
                    }

                    return count;
                }
            }

            #endregion

            #region GetSqlExceptionMessage

            /// <summary>
            /// Returns the message from an SqlException.
            /// </summary>
            /// <param name="ex">An exception to look in for the Message and Errors</param>
            /// <returns>String containing the exception message and extended error message.</returns>
            public string GetSqlExceptionMessage(SqlException ex)
            {
                if ((ex.Errors != null) && (ex.Errors.Count > 0))
                {
                    string message = ex.Message;
                    foreach (SqlError sqlError in ex.Errors)
                    {
                        message += string.Format("{0}  ({1}) {2} [{3} {4}]", Environment.NewLine,
                            sqlError.Number.ToString(),
                            sqlError.Message,
                            sqlError.Source,
                            sqlError.Procedure);
                    }

                    return message;
                }

                return ex.Message;
            }

            #endregion

            #region GetForeignKeys

            /// <summary>
            /// Returns the foreign keys for the table.
            /// </summary>
            /// <param name="tableName"></param>
            /// <returns></returns>
            public Dictionary<string, string> GetForeignKeys(string tableName)
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    return null;
                }

                string schema;
                tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                return GetForeignKeys(tableName, schema);
            }

            /// <summary>
            /// Returns the foreign keys for the table.
            /// </summary>
            /// <param name="tableName"></param>
            /// <returns></returns>
            public Dictionary<string, string> GetForeignKeys(string tableName, string schemaName)
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    return null;
                }

                Dictionary<string, string> foreignKeys = new Dictionary<string, string>();

                string schema = null;
                if (!string.IsNullOrEmpty(schemaName))
                {
                    schema = FixSchemaName(schemaName);
                }
                tableName = SqlExecuter.StripSchemaFromName(tableName);

                StringBuilder cmd = new StringBuilder("  SELECT fk.name , oS.name FROM sys.foreign_keys fk");
                cmd.Append(" JOIN sys.objects oT ON fk.referenced_object_id = oT.object_id");
                cmd.Append(" JOIN sys.objects oS ON fk.parent_object_id = oS.object_id");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmd.Append(" JOIN sys.schemas s ON oT.schema_id = s.schema_id");
                }

                cmd.AppendFormat(" WHERE oT.name = '{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(tableName)));
                
                if (!string.IsNullOrEmpty(schema))
                {
                    cmd.AppendFormat(" AND s.name = '{0}'", EscapeLiteral(SqlToken.EnsureNotEnclosed(schema)));
                }

                using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCommand = new SqlCommand(cmd.ToString(), sqlConnection))
                    {
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            using (DataTable ds = new DataTable())
                            {
                                ds.Load(sqlDataReader);
                                foreach(DataRow row in ds.Rows)
                                {
                                    string constraint = row.Field<string>(0);
                                    string referencingTable = row.Field<string>(1);
                                    foreignKeys.Add(constraint, referencingTable);
                                }
                            }
                        }
                    }
                }

                return foreignKeys;
            }


            /// <summary>
            /// Returns the indexes for a table
            /// </summary>
            /// <param name="tableName"></param>
            /// <param name="includePKs"></param>
            /// <returns></returns>
            public List<string> GetIndexes(string tableName, string schemaName, bool includePKs)
            {
                if (string.IsNullOrEmpty(tableName))
                {
                    return null;
                }

                List<string> indexes = new List<string>();

                string schema = null;
                if (!string.IsNullOrEmpty(schemaName))
                {
                    schema = FixSchemaName(schemaName);
                }
                tableName = SqlExecuter.StripSchemaFromName(tableName);

                StringBuilder cmd = new StringBuilder("SELECT ix.name FROM sys.indexes ix");
                cmd.Append(" JOIN sys.objects t ON ix.object_id = t.object_id");

                if (!string.IsNullOrEmpty(schema))
                {
                    cmd.Append(" JOIN sys.schemas s ON t.schema_id = s.schema_id");
                }

                cmd.Append(" WHERE ");
                if (!includePKs)
                {
                    cmd.Append("ix.name not like 'PK%' AND ");
                }

                cmd.AppendFormat("t.name = '{0}'", EscapeLiteral(tableName));

                if (!string.IsNullOrEmpty(schema))
                {
                    cmd.AppendFormat(" AND s.name = '{0}'", EscapeLiteral(schema));
                }

                using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (SqlCommand sqlCommand = new SqlCommand(cmd.ToString(), sqlConnection))
                    {
                        using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                        {
                            using (DataTable ds = new DataTable())
                            {
                                ds.Load(sqlDataReader);

                                foreach (DataRow row in ds.Rows)
                                {
                                    string index = row.Field<string>(0);
                                    indexes.Add(index);
                                }
                            }
                        }
                    }
                }

                return indexes;
            }

            #endregion

            #region CopyData

            /// <summary>
            /// Copies data from an object in a source server/database, to an object in the target server/database using the bulk copy approach.
            /// All columns in the targetObject and the sourceObject must match by name and data type.
            /// </summary>
            /// <param name="sourceData">Source data</param>
            /// <param name="targetTableName">Target table name</param>
            public void CopyData(DataTable sourceData, string targetTableName)
            {
                try
                {
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(ConnectionString)
                    {
                        DestinationTableName = targetTableName,
                        BatchSize = sourceData.Rows.Count,
                        BulkCopyTimeout = _commandTimeout
                    })
                    {
                        bulkCopy.WriteToServer(sourceData);
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            public void CopyData(DataTable sourceData, string targetTableName, int timeout)
            {
                try
                {
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(ConnectionString)
                    {
                        BulkCopyTimeout = timeout,
                        DestinationTableName = targetTableName,
                        BatchSize = sourceData.Rows.Count
                    })
                    {
                        bulkCopy.WriteToServer(sourceData);
                    }
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }

            #endregion

            #region CreateTableFromSource

            /// <summary>
            /// Creates a SQL table in the given database, this method will attempt to create column definitions
            /// based on the source table's column definitions.
            /// </summary>
            /// <param name="targetConnectionString">Connection string of the database to create the table in</param>
            /// <param name="targetObjectName">Name of target object (i.e. table) to create</param>
            /// <param name="sourceConnectionString">Connection string of the database of existing source to copy column definitions from</param>
            /// <param name="sourceObjectName">Name of the source table to use as the template</param>
            public static void CreateTableFromSource(string targetConnectionString, string targetObjectName
                , string sourceConnectionString, string sourceObjectName)
            {
                CreateTableFromSourceImpl(targetConnectionString, targetObjectName, sourceConnectionString, sourceObjectName, null);
            }

            /// <summary>
            /// Creates a SQL table in the given database, this method will attempt to create column definitions
            /// based on the source table's column definitions.
            /// </summary>
            /// <param name="targetConnectionString">Connection string of the database to create the table in</param>
            /// <param name="targetObjectName">Name of target object (i.e. table) to create</param>
            /// <param name="sourceConnectionString">Connection string of the database of existing source to copy column definitions from</param>
            /// <param name="sourceObjectName">Name of the source table to use as the template</param>
            /// <param name="columnFilter">Create only the specified columns</param>
            public static void CreateTableFromSource(string targetConnectionString, string targetObjectName
                , string sourceConnectionString, string sourceObjectName, List<string> columnFilter)
            {
                CreateTableFromSourceImpl(targetConnectionString, targetObjectName, sourceConnectionString, sourceObjectName, columnFilter);
            }

            private static void CreateTableFromSourceImpl(string targetConnectionString, string targetObjectName
                , string sourceConnectionString, string sourceObjectName, List<string> columnFilter)
            {
                List<SqlColumn> columns; 
                StringBuilder primaryKeyStatement;
                StringBuilder defaultConstraintStatement;
                using (SqlExecuter se = new SqlExecuter(sourceConnectionString))
                {
                    columns = se.GetColumns(sourceObjectName);
                    primaryKeyStatement = CreateTablePrimaryKeyScript(targetObjectName, sourceObjectName, sourceConnectionString);
                    defaultConstraintStatement = CreateTableDefaultValuesScript(targetObjectName, sourceObjectName, sourceConnectionString, columnFilter);

                }

                //implement the column filter behaviour
                if(columnFilter != null && columnFilter.Count > 0)
                {
                    for(int i=columns.Count-1; i>=0; i--)
                    {
                        string colName = columns[i].Name;
                        if(!columnFilter.Any(c=>string.Equals(colName, c, StringComparison.OrdinalIgnoreCase)))
                        {
                            if(columns[i].IsPrimaryKey)
                            {
                                primaryKeyStatement.Length = 0; // the key cannot be made without all of its columns
                            }
                            columns.RemoveAt(i);
                        }
                    }

                    //now order the columns according to the column filter order
                    int position = 0;
                    for(int i=0; i<columnFilter.Count; i++)
                    {
                        for(int t=position; t<columns.Count; t++)
                        {
                            if(string.Equals(columns[t].Name, columnFilter[i], StringComparison.OrdinalIgnoreCase))
                            {
                                SqlColumn tempColumn = columns[position];
                                columns[position] = columns[t];
                                columns[t] = tempColumn;
                                position++;
                                break;
                            }
                        }
                    }
                }

                if (columns.Count == 0)
                {
                    SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(sourceConnectionString);
                    throw new Exception(string.Format("Invalid configuration. The database object '{0}' at server '{1}', database '{2}' does not contain any columns or no columns could be resolved.", sourceObjectName, sb.DataSource, sb.InitialCatalog));
                }

                using (SqlExecuter targetSE = new SqlExecuter(targetConnectionString))
                {
                    StringBuilder columnsExpr = new StringBuilder();

                    columns.ForEach(column =>
                                       {
                                           columnsExpr.AppendFormat("{0} {1} {2} {3}, ", SqlToken.EnsureEnclosed(column.Name),
                                                                    column.GetDataTypeAndLength(true), column.IsIdentity ? "IDENTITY(1,1)" : "",
                                                                    column.IsNullable ? "NULL" : "NOT NULL");
                                       });

                    columnsExpr.Length -= 2; // remove ", " from the end

                    string statement = string.Format("CREATE TABLE {0} ( {1} ) ON [PRIMARY]", SqlToken.EnsureSchemaIfMissing(targetObjectName, "dbo"), columnsExpr.ToString());

                    targetSE.ExecuteNonQuery(statement);

                    if (primaryKeyStatement != null && primaryKeyStatement.Length > 0)
                    {
                        targetSE.ExecuteNonQuery(primaryKeyStatement.ToString());
                    }

                    if (defaultConstraintStatement != null && defaultConstraintStatement.Length > 0)
                    {
                        targetSE.ExecuteNonQuery(defaultConstraintStatement.ToString());
                    }
                }
            }

            #endregion

            #region CopyDataFromSource
            /// <summary>
            /// Copies data from the source table (from the connection string given) to the target table (using the connection string).
            /// The connection strings should refer to valid Sql Servers
            /// </summary>
            /// <param name="targetConnectionString">A valid Sql Server connection string</param>
            /// <param name="targetObjectName">The object to copy data to (in table .. out table)</param>
            /// <param name="sourceConnectionString">A valid Sql Server connection string</param>
            /// <param name="sourceObjectName">The source object to copy data from</param>
            /// <param name="linkedServerName"></param>
            public static void CopyDataFromSource(string targetConnectionString, string targetObjectName
                , string sourceConnectionString, string sourceObjectName, string linkedServerName = null)
            {
                SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(sourceConnectionString);

                StringBuilder statementBuilder = new StringBuilder();
                statementBuilder.AppendFormat("INSERT INTO {0} (", SqlToken.EnsureSchemaIfMissing(targetObjectName, "dbo"));

                List<SqlColumn> targetColumns;
                using (SqlExecuter targetSE = new SqlExecuter(targetConnectionString))
                {
                    targetColumns = targetSE.GetColumns(targetObjectName);
                    targetColumns.Where(c=>!c.IsIdentity).ForAll(column =>
                                                 {
                                                     statementBuilder.AppendFormat("{0},", SqlToken.EnsureEnclosed(column.Name));
                                                 });
                    statementBuilder.Length -= 1; // remove the last comma
                    statementBuilder.Append(")");
                }

                if (!string.IsNullOrWhiteSpace(linkedServerName))
                {
                    statementBuilder.AppendFormat("SELECT {0} FROM {1}.{2}.{3} t",
                                                  string.Join(",", targetColumns.Where(c=>!c.IsIdentity).Select(c => "t." + SqlToken.EnsureEnclosed(c.Name))),
                                                  SqlToken.EnsureEnclosed(linkedServerName),
                                                  SqlToken.EnsureEnclosed(scsb.InitialCatalog),
                                                  SqlToken.EnsureSchemaIfMissing(sourceObjectName, "dbo"));
                }
                else
                {
                    statementBuilder.AppendFormat("SELECT {0} FROM {1}.{2} t",
                                                  string.Join(",", targetColumns.Where(c=>!c.IsIdentity).Select(c => "t." + SqlToken.EnsureEnclosed(c.Name))),
                                                  SqlToken.EnsureEnclosed(scsb.InitialCatalog),
                                                  SqlToken.EnsureSchemaIfMissing(sourceObjectName, "dbo"));
                }

                using (SqlExecuter targetSE = new SqlExecuter(targetConnectionString))
                {
                    targetSE.ExecuteNonQuery(statementBuilder.ToString(), 0);
                }
            }

            #endregion

            #region CreateTableDefaultValuesScript

            /// <summary>
            /// Creates a SQL script (as a StringBuilder) that can add the default constraints (if any) of the source table
            /// to an existing table given as targetObjectName.
            /// </summary>
            /// <param name="targetObjectName">The table you want to create the relevant constraints on</param>
            /// <param name="sourceObjectName">The source table from which to read the constraint information</param>
            /// <param name="sourceConnectionString"></param>
            /// <returns>The script, which is empty if there are no default constraints</returns>
            public static StringBuilder CreateTableDefaultValuesScript(string targetObjectName, string sourceObjectName, string sourceConnectionString)
            {
                return CreateTableDefaultValuesScriptImpl(targetObjectName, sourceObjectName, sourceConnectionString, null);
            }

            public static StringBuilder CreateTableDefaultValuesScript(string targetObjectName, string sourceObjectName, string sourceConnectionString, List<string> columnFilter)
            {
                return CreateTableDefaultValuesScriptImpl(targetObjectName, sourceObjectName, sourceConnectionString, columnFilter);
            }

            private static StringBuilder CreateTableDefaultValuesScriptImpl(string targetObjectName, string sourceObjectName, string sourceConnectionString,
                List<string> columnFilter)
            {
                StringBuilder builder = new StringBuilder();
                using (SqlExecuter sourceSE = new SqlExecuter(sourceConnectionString))
                {
                    string sourceSchemaName, targetSchemaName;
                    string sourceTableName = SqlExecuter.StripSchemaFromName(sourceObjectName, out sourceSchemaName);
                    string targetTableName = SqlExecuter.StripSchemaFromName(targetObjectName, out targetSchemaName);

                    if (string.IsNullOrWhiteSpace(sourceSchemaName))
                    {
                        sourceSchemaName = "dbo";
                    }

                    SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder(sourceConnectionString);

                    string cmd = string.Format(@"SELECT COLUMN_NAME, COLUMN_DEFAULT FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_CATALOG = '{0}' AND TABLE_SCHEMA = '{1}' AND TABLE_NAME = '{2}'",
                        EscapeLiteral(scsb.InitialCatalog), EscapeLiteral(sourceSchemaName), EscapeLiteral(sourceTableName));

                    using (DataTable tbl = sourceSE.ExecuteStatement(cmd))
                    {
                        foreach (DataRow row in tbl.Rows)
                        {
                            //Extract the column name and the default value from the given column
                            string columnDefault = row.Field<string>("COLUMN_DEFAULT");
                            if (columnDefault != null)
                            {
                                string columnName = row.Field<string>("COLUMN_NAME");

                                bool includeColumn = true;
                                if(columnFilter != null && columnFilter.Count > 0)
                                {
                                    //Should we include it
                                    includeColumn = columnFilter.Any(c => string.Equals(columnName, c, StringComparison.OrdinalIgnoreCase));
                                }

                                if (includeColumn)
                                {
                                    builder.AppendFormatLine("ALTER TABLE {0} ADD  CONSTRAINT [DF_{1}]  DEFAULT {2} FOR {3}", SqlToken.EnsureSchemaIfMissing(targetObjectName, "dbo"), (targetTableName + "_" + columnName), columnDefault, SqlToken.EnsureEnclosed(columnName));
                                }
                            }
                        }
                    }
                }

                return builder;
            }

            #endregion

            #region CreateTablePrimaryKeyScript

            /// <summary>
            /// Creates a SQL script (as a StringBuilder) that can add the primary key (if any) of a given SQL table
            /// to another (existing) SQL table. The source table is read through sourceConnectionString and sourceObjectName,
            /// and the target table is given as targetObjectName only, since it is assumed that the target database is of same type and version as the source database.
            /// </summary>
            /// <param name="targetObjectName">The object to which you want to add the PK</param>
            /// <param name="sourceObjectName">The existing object with the PK</param>
            /// <param name="sourceConnectionString"></param>
            /// <returns>The primary key script's text, which is empty if there is no primary key</returns>
            public static StringBuilder CreateTablePrimaryKeyScript(string targetObjectName, string sourceObjectName, string sourceConnectionString)
            {
                StringBuilder builder = new StringBuilder();
                using (SqlExecuter sourceSE = new SqlExecuter(sourceConnectionString))
                {
                    string sourceSchemaName;
                    string sourceTableName = SqlExecuter.StripSchemaFromName(sourceObjectName, out sourceSchemaName);

                    StringBuilder selectPKStmtBuilder = new StringBuilder("SELECT  ix.name AS PKName , ix.type_desc, c.name, ixc.is_descending_key FROM sys.tables t ");
                    selectPKStmtBuilder.Append(" JOIN sys.indexes ix ON t.object_id = ix.object_id and ix.is_primary_key = 1 "); // only get the table's primary key index
                    selectPKStmtBuilder.Append(" JOIN sys.index_columns ixc ON ixc.object_id = t.object_id AND ixc.index_id= ix.index_id ");
                    selectPKStmtBuilder.Append(" JOIN sys.columns c ON c.object_id = t.object_id AND c.column_id = ixc.column_id ");

                    if (!string.IsNullOrWhiteSpace(sourceSchemaName))
                    {
                        selectPKStmtBuilder.Append(" JOIN sys.schemas sch ON sch.schema_id = t.schema_id ");
                    }

                    selectPKStmtBuilder.AppendFormat("WHERE t.name='{0}'", EscapeLiteral(sourceTableName));

                    if (!string.IsNullOrWhiteSpace(sourceSchemaName))
                    {
                        selectPKStmtBuilder.AppendFormat(" AND sch.name = '{0}'", EscapeLiteral(sourceSchemaName));
                    }

                    selectPKStmtBuilder.Append("  ORDER BY ixc.key_ordinal");
                    using (DataTable pkDataTable = sourceSE.ExecuteStatement(selectPKStmtBuilder.ToString()))
                    {
                        if (pkDataTable != null && pkDataTable.Rows.Count > 0)
                        {
                            builder.AppendFormat("ALTER TABLE {0} ADD  CONSTRAINT [PK_{1}] PRIMARY KEY {2} ( ",
                                SqlToken.EnsureSchemaIfMissing(targetObjectName, "dbo"), SqlExecuter.StripSchemaFromName(targetObjectName), pkDataTable.Rows[0].Field<string>("type_desc"));

                            int i = 0;
                            foreach (DataRow row in pkDataTable.Rows)
                            {
                                if (i > 0)
                                {
                                    builder.Append(",");
                                }

                                if (row.Field<bool>("is_descending_key"))
                                {
                                    builder.AppendFormat(" {0} DESC ", SqlToken.EnsureEnclosed(row.Field<string>("name")));
                                }
                                else
                                {
                                    builder.AppendFormat(" {0} ASC ", SqlToken.EnsureEnclosed(row.Field<string>("name")));
                                }
                                i++;
                            }

                            builder.Append(")");
                        }
                    }
                }

                return builder;
            }

            #endregion        

            #region CheckRowsExists        

            /// <summary>
            /// Test if any rows exists at the given sql statement
            /// </summary>
            /// <param name="sql">The sql statement.</param>
            /// <returns>true=record found, otherwise false</returns>
            public bool CheckRowsExists(string sql)
            {
                try
                {
                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();

                        using (SqlCommand cmd = new SqlCommand(sql, sqlConnection))
                        {
                            SqlDataReader reader = cmd.ExecuteReader();
                            DataTable ds = new DataTable();
                            ds.Load(reader);

                            if (ds.Rows.Count > 0)
                            {
                                return true;
                            }

                            return false;
                        }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            #endregion

            #region ColumnExists

            /// <summary>
            /// Checks if a column exists in a table
            /// </summary>
            /// <param name="tableName">Name of the table to check</param>
            /// <param name="columnName">Name of the column to check</param>
            /// <returns>A bool indicating the existence of the column</returns>
            public bool ColumnExists(string tableName, string columnName)
            {
                try
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(columnName))
                    {
                        return false;
                    }

                    string schema;
                    tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                    StringBuilder cmdBuilder = new StringBuilder("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS");
                    cmdBuilder.AppendFormat(" WHERE TABLE_NAME = '{0}'", EscapeLiteral(tableName));
                    cmdBuilder.AppendFormat(" AND COLUMN_NAME='{0}'", EscapeLiteral(columnName));

                    if (!string.IsNullOrEmpty(schema))
                    {
                        cmdBuilder.AppendFormat(" AND TABLE_SCHEMA='{0}'", EscapeLiteral(schema));
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString.ToString()))
                    {
                        sqlConnection.Open();
                        using (SqlCommand cmd = new SqlCommand(cmdBuilder.ToString(), sqlConnection))
                        {
                            object result = cmd.ExecuteScalar();
                            if ((result == null) || (result == System.DBNull.Value))
                            {
                                return false;
                            }

                            return true;
                        }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
            /// <summary>
            /// Checks if a column exists in a table
            /// </summary>
            /// <param name="schemaName">Name of the schema of the table</param>
            /// <param name="tableName">Name of the table to check</param>
            /// <param name="columnName">Name of the column to check</param>
            /// <returns>A bool indicating the existence of the column</returns>
            public bool ColumnExists(string schemaName, string tableName, string columnName)
            {
                try
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return false;
                    }
                    if (string.IsNullOrEmpty(columnName))
                    {
                        return false;
                    }

                    tableName = SqlExecuter.StripSchemaFromName(tableName);

                    StringBuilder cmdBuilder = new StringBuilder("SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS");
                    cmdBuilder.AppendFormat(" WHERE TABLE_NAME = '{0}'", EscapeLiteral(tableName));
                    cmdBuilder.AppendFormat(" AND COLUMN_NAME='{0}'", EscapeLiteral(columnName));

                    if (!string.IsNullOrEmpty(schemaName))
                    {
                        cmdBuilder.AppendFormat(" AND TABLE_SCHEMA='{0}'", EscapeLiteral(FixSchemaName(schemaName)));
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString.ToString()))
                    {
                        sqlConnection.Open();
                        using (SqlCommand cmd = new SqlCommand(cmdBuilder.ToString(), sqlConnection))
                        {
                            object result = cmd.ExecuteScalar();
                            if ((result == null) || (result == System.DBNull.Value))
                            {
                                return false;
                            }

                            return true;
                        }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            #endregion

            #region IsTable

            public bool IsTable(string name)
            {
                try
                {
                    if (string.IsNullOrEmpty(name))
                    {
                        return false;
                    }

                    string schema;
                    name = SqlExecuter.StripSchemaFromName(name, out schema);

                    string cmd = string.Format("SELECT TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}' ", EscapeLiteral(name));
                    if (!string.IsNullOrEmpty(schema))
                    {
                        cmd += " AND TABLE_SCHEMA='" + EscapeLiteral(schema) + "'";
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand sqlCommand = new SqlCommand(cmd, sqlConnection))
                        {
                            object result = sqlCommand.ExecuteScalar();
                            if (result != null)
                            {
                                return result.ToString().Equals("BASE TABLE", StringComparison.OrdinalIgnoreCase);
                            }
                        }
                    }
                    return false;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
            #endregion

            #region TableExists

            /// <summary>
            /// Checks if a table exists. 
            /// </summary>
            /// <param name="tableName">Name of the table to check</param>
            /// <returns>A bool indicating the existence of the table</returns>
            public bool TableExists(string tableName)
            {
                try
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return false;
                    }

                    string schema;
                    tableName = SqlExecuter.StripSchemaFromName(tableName, out schema);

                    string cmd = string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}' AND TABLE_TYPE <> 'VIEW'", EscapeLiteral(tableName));
                    if (!string.IsNullOrEmpty(schema))
                    {
                        cmd += " AND TABLE_SCHEMA='" + EscapeLiteral(schema) + "'";
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand sqlCommand = new SqlCommand(cmd, sqlConnection))
                        {
                            object result = sqlCommand.ExecuteScalar();
                            if ((result != null) && (result != System.DBNull.Value))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            /// <summary>
            /// Checks if a table exists. 
            /// </summary>
            /// <param name="tableName">Name of the table to check</param>
            /// <returns>A bool indicating the existence of the table</returns>
            public bool TableExists(string tableName, string schemaName)
            {
                try
                {
                    if (string.IsNullOrEmpty(tableName))
                    {
                        return false;
                    }

                    tableName = SqlExecuter.StripSchemaFromName(tableName);
                    schemaName = FixSchemaName(schemaName);
                    string cmd = string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}' AND TABLE_TYPE <> 'VIEW'", EscapeLiteral(tableName));
                    if (!string.IsNullOrEmpty(schemaName))
                    {
                        cmd += " AND TABLE_SCHEMA='" + EscapeLiteral(schemaName) + "'";
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand sqlCommand = new SqlCommand(cmd, sqlConnection))
                        {
                            object result = sqlCommand.ExecuteScalar();
                            if ((result != null) && (result != System.DBNull.Value))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            #endregion

            #region ViewExists

            /// <summary>
            /// Checks if a view exists. 
            /// </summary>
            /// <param name="viewName">Name of the view to check</param>
            /// <returns>A bool indicating the existence of the view</returns>
            public bool ViewExists(string viewName)
            {
                try
                {
                    if (string.IsNullOrEmpty(viewName))
                    {
                        return false;
                    }

                    string schema;
                    viewName = SqlExecuter.StripSchemaFromName(viewName, out schema);

                    string cmd = string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = '{0}'", EscapeLiteral(viewName));
                    if (!string.IsNullOrEmpty(schema))
                    {
                        cmd += " AND TABLE_SCHEMA='" + EscapeLiteral(schema) + "'";
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand sqlCommand = new SqlCommand(cmd, sqlConnection))
                        {
                            object result = sqlCommand.ExecuteScalar();
                            if ((result != null) && (result != System.DBNull.Value))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            /// <summary>
            /// Checks if a view exists. 
            /// </summary>
            /// <param name="viewName">Name of the view to check</param>
            /// <returns>A bool indicating the existence of the view</returns>
            public bool ViewExists(string viewName, string schemaName)
            {
                try
                {
                    if (string.IsNullOrEmpty(viewName))
                    {
                        return false;
                    }

                    viewName = SqlExecuter.StripSchemaFromName(viewName);
                    schemaName = FixSchemaName(schemaName);
                    string cmd = string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = '{0}'", EscapeLiteral(viewName));
                    if (!string.IsNullOrEmpty(schemaName))
                    {
                        cmd += " AND TABLE_SCHEMA='" + EscapeLiteral(schemaName) + "'";
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand sqlCommand = new SqlCommand(cmd, sqlConnection))
                        {
                            object result = sqlCommand.ExecuteScalar();
                            if ((result != null) && (result != System.DBNull.Value))
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            #endregion

            #region Stored Procedure Exists

            /// <summary>
            /// Checks if a Stored procedure exists. 
            /// </summary>
            /// <param name="spName">Name of the stored procedure to check</param>
            /// <returns>A bool indicating the existence of the stored procedure</returns>
            public bool StoredProcedureExists(string spName)
            {
                if (string.IsNullOrEmpty(spName))
                {
                    return false;
                }

                spName = SqlExecuter.StripSchemaFromName(spName);

                string cmd = string.Format("SELECT Count(*) FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = '{0}'", EscapeLiteral(spName));
                int rowCount = this.ExecuteScalar<int>(cmd);
                return (rowCount > 0);
            }

            #endregion

            #region DropTable

            /// <summary>
            /// Drops the table
            /// </summary>
            /// <param name="tableName"></param>
            /// <returns></returns>
            public bool DropTable(string tableName)
            {
                string sqlStatement = string.Format("DROP TABLE {0}", tableName);
                return (this.ExecuteNonQuery(sqlStatement) == -1);
            }

            /// <summary>
            /// Drops the table in the supplied schema
            /// </summary>
            /// <param name="tableName"></param>
            /// <returns></returns>
            public bool DropTable(string tableName, string schemaName)
            {
                tableName = SqlExecuter.StripSchemaFromName(tableName);
                schemaName = FixSchemaName(schemaName);
                if (!string.IsNullOrEmpty(schemaName))
                {
                    tableName = string.Format("[{1}].[{0}]", tableName, schemaName);
                }
                string sqlStatement = string.Format("DROP TABLE {0}", tableName);
                return (this.ExecuteNonQuery(sqlStatement) == -1);
            }

            #endregion

            #region DropView

            /// <summary>
            /// Drops the view
            /// </summary>
            /// <param name="viewName"></param>
            /// <returns></returns>
            public bool DropView(string viewName)
            {
                string sqlStatement = string.Format("DROP VIEW {0}", viewName);
                return (this.ExecuteNonQuery(sqlStatement) == -1);
            }

            /// <summary>
            /// Drops the view in the supplied schema
            /// </summary>
            /// <param name="viewName"></param>
            /// <returns></returns>
            public bool DropView(string viewName, string schemaName)
            {
                viewName = SqlExecuter.StripSchemaFromName(viewName);
                schemaName = FixSchemaName(schemaName);
                if (!string.IsNullOrEmpty(schemaName))
                {
                    viewName = string.Format("[{1}].[{0}]", viewName, schemaName);
                }
                string sqlStatement = string.Format("DROP VIEW {0}", viewName);
                return (this.ExecuteNonQuery(sqlStatement) == -1);
            }
            #endregion

            #region Rename

            /// <summary>
            /// Tries to rename a named object with a new name.
            /// </summary>
            /// <param name="oldName"></param>
            /// <param name="newName"></param>
            /// <returns></returns>
            public bool Rename(string oldName, string newName)
            {
                string cmd = string.Format("EXEC sp_rename '{0}', '{1}';", EscapeLiteral(oldName), EscapeLiteral(newName));
                this.ExecuteNonQuery(cmd);
                return true;
            }

            /// <summary>
            /// Tries to rename a named object with a new name.
            /// </summary>
            /// <param name="oldName"></param>
            /// <param name="newName"></param>
            /// <returns></returns>
            public bool Rename(string oldName, string newName, string schemaName)
            {
                string cmd = string.Format("EXEC sp_rename '{0}.{1}', '{2}';", EscapeLiteral(FixSchemaName(schemaName)), EscapeLiteral(oldName), EscapeLiteral(newName));
                this.ExecuteNonQuery(cmd);
                return true;
            }
            #endregion

            #region HasTablePK

            /// <summary>
            /// Returns the name of the primary key constraint of the given table,
            /// or null if it has none
            /// </summary>
            /// <param name="tableName"></param>
            /// <returns></returns>
            public string HasTablePK(string tableName, string schemaName)
            {
                try
                {
                    string tname = SqlExecuter.StripSchemaFromName(tableName);
                    string query = string.Format("SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE CONSTRAINT_TYPE = 'PRIMARY KEY' AND TABLE_NAME='{0}'", EscapeLiteral(tname));
                    if (!string.IsNullOrEmpty(schemaName))
                    {
                        query += " AND TABLE_SCHEMA='" + EscapeLiteral(FixSchemaName(schemaName)) + "'";
                    }

                    using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
                    {
                        sqlConnection.Open();
                        using (SqlCommand sqlCommand = new SqlCommand(query, sqlConnection))
                        {
                            object result = sqlCommand.ExecuteScalar();
                            if (result != null)
                            {
                                return result.ToString();
                            }
                        }
                    }
                }
                catch (System.Exception)
                {
                    throw;
                }

                return null;
            }
            #endregion

        #region Static methods

        #region GetDbObjectColumns

        /// <summary>
        ///  Gets infomration about the columns for the given table or view from the database
        /// </summary>
        /// <returns></returns>
        public static List<SqlColumn> GetDbObjectColumns(string connectionString, string tableName)
        {
            using (SqlExecuter se = new SqlExecuter(connectionString))
            {
                return se.GetColumns(tableName);
            }
        }

        #endregion

        #region ExecuteScalar

        /// <summary>
        /// Runs a SQL statement used for returning some scalar value which is returned as a object type.
        /// This method requires an open connection and will not close the connection when done, as well as
        /// that it will NOT bind to the TransactionMechanism, since it is STATIC.
        /// </summary>
        /// <param name="sqlStatement"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string sqlStatement, SqlConnection connection)
        {
            try
            {
                using (SqlCommand sqlCommand = new SqlCommand(sqlStatement, connection))
                {
                    return (sqlCommand.ExecuteScalar());
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs a SQL statement used for returning some scalar value which is returned as a object type.
        /// This method requires an open connection and will not close the connection when done, as well as
        /// that it will NOT bind to the TransactionMechanism, since it is STATIC.
        /// </summary>
        /// <param name="sqlStatement"></param>
        /// <param name="connection"></param>
        /// <param name="timeout">In seconds.</param>
        /// <returns></returns>
        public static object ExecuteScalar(string sqlStatement, SqlConnection connection, int timeout)
        {
            try
            {
                using (SqlCommand sqlCommand = new SqlCommand(sqlStatement, connection))
                {
                    sqlCommand.CommandTimeout = timeout;
                    return (sqlCommand.ExecuteScalar());
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs a SQL statement used for returning some scalar value which is returned as a object type.
        /// This method requires an open connection and will not close the connection when done, as well as
        /// that it will NOT bind to the TransactionMechanism, since it is STATIC.
        /// </summary>
        /// <param name="sqlStatement"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static object ExecuteScalar(string sqlStatement, SqlConnection connection, SqlTransaction transaction)
        {
            try
            {
                using (SqlCommand sqlCommand = new SqlCommand(sqlStatement, connection))
                {
                    sqlCommand.Transaction = transaction;
                    return (sqlCommand.ExecuteScalar());
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs a SQL statement used for returning some scalar value which is returned as a object type.
        /// This method requires an open connection and will not close the connection when done, as well as
        /// that it will NOT bind to the TransactionMechanism, since it is STATIC.
        /// </summary>
        /// <param name="sqlStatement"></param>
        /// <param name="connection"></param>
        /// <param name="timeout">In seconds.</param>
        /// <returns></returns>
        public static object ExecuteScalar(string sqlStatement, SqlConnection connection, SqlTransaction transaction, int timeout)
        {
            try
            {
                using (SqlCommand sqlCommand = new SqlCommand(sqlStatement, connection))
                {
                    sqlCommand.CommandTimeout = timeout;
                    sqlCommand.Transaction = transaction;
                    return (sqlCommand.ExecuteScalar());
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        #endregion

        #region ExecuteNonQuery

        /// <summary>
        /// Runs a SQL non-query statement and returns the number of rows affected.
        /// This method requires an open connection and will not close the connection when done, as well as
        /// that it will NOT bind to the TransactionMechanism, since it is STATIC.
        /// </summary>
        /// <param name="sqlStatement"></param>
        /// <param name="connection"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sqlStatement, SqlConnection connection)
        {
            using (SqlCommand sqlCommand = new SqlCommand(sqlStatement, connection))
            {
                return (sqlCommand.ExecuteNonQuery());
            }
        }

        /// <summary>
        /// Runs a SQL non-query statement and returns the number of rows affected.
        /// This method requires an open connection and will not close the connection when done, as well as
        /// that it will NOT bind to the TransactionMechanism, since it is STATIC.
        /// </summary>
        /// <param name="sqlStatement"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string sqlStatement, SqlConnection connection
            , SqlTransaction transaction)
        {
            using (SqlCommand sqlCommand = new SqlCommand(sqlStatement, connection, transaction))
            {
                return (sqlCommand.ExecuteNonQuery());
            }
        }

        #endregion

        #region GetTableName

        /// <summary>
        /// Gives a 'SQL Standard' style decorated type name that can be used in a CREATE TABLE or CREATE VIEW statement , i.e "[dbo].[MyTableName]'.
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static string GetTableName(string schemaName, string tableName)
        {
            try
            {
                string pTableName = tableName;
                if (!string.IsNullOrEmpty(schemaName))
                {
                    pTableName = string.Format("[{0}].[{1}]", FixSchemaName(schemaName), StripSchemaFromName(tableName));
                }

                return pTableName;
            }
            catch
            {
                return tableName;
            }
        }

        #endregion

        #region StripSchemaFromName

        /// <summary>
        /// Strips a given schema name (if present) from the object name given
        /// </summary>
        /// <param name="name">The object name to strip (if it has a schema)</param>
        /// <returns>The stripped name</returns>
        public static string StripSchemaFromName(string name)
        {
            return SqlToken.EnsureNotEnclosed(SqlToken.RemoveSchema(name));
        }

        /// <summary>
        /// Strips a given schema name (if present) from the object name given
        /// </summary>
        /// <param name="name">The object name to strip (if it has a schema)</param>
        /// <returns>The stripped name</returns>
        /// <param name="schema">The schema string found if any</param>
        public static string StripSchemaFromName(string name, out string schema)
        {
            schema = SqlToken.EnsureNotEnclosed(SqlToken.FindSchema(name));
            return SqlToken.EnsureNotEnclosed(SqlToken.RemoveSchema(name));
        }

        #endregion

        #region FixSchemaName

        /// <summary>
        /// Removes the ending '.' of a specified schema name (if present)
        /// </summary>
        /// <param name="name">The name to fix</param>
        /// <returns>The fixed string</returns>
        public static string FixSchemaName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            name = SqlToken.EnsureNotEnclosed(name);

            if (name.EndsWith("."))
            {
                name = name.Substring(0, name.Length - 1);
            }
            return name;
        }
        #endregion

        #region EscapeLiteral

        /// <summary>
        /// Doubles single quotes so that the value can be placed inside a SQL string literal
        /// </summary>
        /// <param name="value">The value to escape</param>
        /// <returns>The escaped value</returns>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #endregion
        }
    }
}
