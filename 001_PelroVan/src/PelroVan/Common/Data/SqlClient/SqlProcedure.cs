/*
 * Runs SQL Server stored procedures through one reused SqlCommand and hands back either a row
 * count, a raw scalar, a typed scalar or a DataTable. Every execute method first checks
 * Scope<TransactionMechanism>.Current. When a scope is active, the command borrows the scope's
 * connection and transaction and leaves both open. Otherwise it opens a new connection from the
 * stored connection string and disposes it before returning. Because one command object serves
 * every call, each call resets the command's connection, text, timeout and parameters before
 * executing. The constructor creates the command and Dispose releases it, so an instance is built
 * once, used for any number of calls and then disposed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Pelrovan.Common.Runtime;

namespace Pelrovan.Common.Data.SqlClient
{

    public class SqlProcedure : IDisposable
    {
        /// <summary>
        /// The single command behind every execute call. Initialize sets its CommandType to
        /// StoredProcedure, so CommandText always holds a procedure name rather than SQL text. Its
        /// settings carry over from one call to the next, which is why each method rewrites them
        /// before running.
        /// </summary>
        private SqlCommand m_command;
        /// <summary>
        /// Read only on the path without a transaction scope, where each call builds its own
        /// connection from this value. A new value set through ConnectionString therefore applies
        /// from the next such call onward.
        /// </summary>
        private string m_connectionString;
        /// <summary>
        /// Passed together with m_className into every PelroVanException raised by the Execute
        /// overloads, to tag where the failure was raised.
        /// </summary>
        private static readonly string m_namespaceName = "Pelrovan.Data.SqlServer";
        private static readonly string m_className = "SqlProcedure";

        /// <summary>
        /// Changing this does not touch a connection that is already open. Calls that run inside a
        /// transaction scope ignore it entirely.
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
        /// Seconds copied into CommandTimeout by every overload that takes no queryTimeout
        /// argument. It starts at 30 through m_timeout and is read afresh on each call.
        /// </summary>
        public int Timeout
        {
            get
            {
                return m_timeout;
            }
            set
            {
                m_timeout = value;
            }
        }

        private int m_timeout = 30;

        /// <summary>
        /// Stores the connection string and builds the shared command. No connection is opened
        /// here, so a bad connection string only shows up on the first call made outside a
        /// transaction scope.
        /// </summary>
        public SqlProcedure(string connectString)
        {
            m_connectionString = connectString;
            Initialize();
        }

        /// <summary>
        /// Runs a procedure that takes no parameters and discards the count of affected rows.
        /// </summary>
        public virtual void ExecuteNonQuery(string procedureName)
        {

            try
            {
                // An active scope means the connection and transaction belong to the caller, so
                // this branch neither opens nor closes them. The as casts give null if the scope
                // holds a connection or transaction that is not SqlClient; the command then fails
                // when executed.
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.CommandTimeout = m_timeout;
                    // Clearing is needed because the command is shared. Without it, parameters
                    // from the previous call would be sent again.
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.ExecuteNonQuery();
                    return;
                }

                // Without a scope, a connection is created and opened for this call alone. The
                // using block closes it on a normal return and on an exception, before the catch
                // below runs.
                using(var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                // Failures from this overload reach the caller as the same exception object.
                // Unlike the Execute overloads, they are not wrapped.
                throw ex;
            }
        }

        /// <summary>
        /// Returns whatever SqlCommand.ExecuteNonQuery reports. This is -1 when the procedure sets
        /// NOCOUNT on or changes no rows through INSERT, UPDATE or DELETE.
        /// </summary>
        public virtual int ExecuteNonQuery(string procedureName, List<SqlParameter> parameters)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    // Parameters are added in list order. An empty list runs the procedure with no
                    // arguments; a null list throws NullReferenceException, which the catch passes
                    // on.
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    // Returning from inside the try still leaves the scope's connection open. This
                    // is what lets several calls share one transaction.
                    return m_command.ExecuteNonQuery();
                }

                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    // The count is read before the using block closes the connection, so the
                    // caller gets it even though the connection is already gone.
                    return m_command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the first column of the first row without any conversion. The result is null
        /// when the procedure returns no rows and DBNull.Value when that cell is SQL NULL.
        /// </summary>
        public virtual object ExecuteScalar(string procedureName)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    return m_command.ExecuteScalar();
                }


                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    // ExecuteScalar reads only the first cell. Any further rows or result sets are
                    // dropped when the connection closes.
                    return m_command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same as the parameterless scalar call, but the supplied parameters are attached after
        /// the clear.
        /// </summary>
        public virtual object ExecuteScalar(string procedureName, List<SqlParameter> parameters)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    return m_command.ExecuteScalar();
                }
                
                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    return m_command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses queryTimeout instead of the Timeout property for this call only. Later calls
        /// without an explicit timeout write m_timeout back into CommandTimeout, so the override
        /// does not carry over.
        /// </summary>
        public virtual object ExecuteScalar(string procedureName, List<SqlParameter> parameters,
            int queryTimeout)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.CommandTimeout = queryTimeout;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    return m_command.ExecuteScalar();
                }
                
                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.CommandTimeout = queryTimeout;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    return m_command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Typed scalar. Both null and DBNull become default(T), so with T = int an empty result
        /// and a NULL cell both return 0 and cannot be told apart from a real zero.
        /// </summary>
        public virtual T ExecuteScalar<T>(string procedureName)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    object obj = m_command.ExecuteScalar();
                    if (obj == null || DBNull.Value.Equals(obj))
                    {
                        return default(T);
                    }
                    // This is an unboxing or reference cast, not a numeric conversion. A procedure
                    // returning an int column read with T = long throws InvalidCastException, so T
                    // has to match the CLR type SqlClient produces for that column.
                    return (T)obj;
                }
                
                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    object obj = m_command.ExecuteScalar();
                    if (obj == null || DBNull.Value.Equals(obj))
                    {
                        return default(T);
                    }
                    return (T)obj;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Adds the caller's parameters before running and applies the same null/DBNull-to-default
        /// and exact-cast rules as the parameterless typed scalar.
        /// </summary>
        public virtual T ExecuteScalar<T>(string procedureName, List<SqlParameter> parameters)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    object obj = m_command.ExecuteScalar();
                    if (obj == null || DBNull.Value.Equals(obj))
                    {
                        return default(T);
                    }
                    return (T)obj;
                }
                
                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    object obj = m_command.ExecuteScalar();
                    if (obj == null || DBNull.Value.Equals(obj))
                    {
                        return default(T);
                    }
                    return (T)obj;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Combines the typed-scalar rules with a one-call timeout. A queryTimeout of 0 follows
        /// SqlCommand's own meaning of no time limit.
        /// </summary>
        public virtual T ExecuteScalar<T>(string procedureName, List<SqlParameter> parameters, int queryTimeout)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.CommandTimeout = queryTimeout;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    object obj = m_command.ExecuteScalar();
                    if (obj == null || DBNull.Value.Equals(obj))
                    {
                        return default(T);
                    }
                    return (T)obj;
                }
                
                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.CommandTimeout = queryTimeout;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    object obj = m_command.ExecuteScalar();
                    if (obj == null || DBNull.Value.Equals(obj))
                    {
                        return default(T);
                    }
                    return (T)obj;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the procedure's first result set into a new DataTable using the Timeout property.
        /// Unlike the scalar and non-query methods, any failure is wrapped in a PelroVanException.
        /// </summary>
        public virtual DataTable Execute(string procedureName)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    // The reader is disposed before the connection's using block ends. This order
                    // is needed because DataTable.Load has to finish reading while the connection
                    // is still open.
                    using (SqlDataReader sqlDataReader = m_command.ExecuteReader())
                    {
                        DataTable dataTable = new DataTable();
                        // Load builds the columns from the reader's schema. A procedure that
                        // returns no rows therefore yields a table with columns but no rows.
                        dataTable.Load(sqlDataReader);
                        return dataTable;
                    }
                }
                
                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.CommandTimeout = m_timeout;
                    m_command.Connection = connection;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    using (SqlDataReader sqlDataReader = m_command.ExecuteReader())
                    {
                        DataTable dataTable = new DataTable();
                        dataTable.Load(sqlDataReader);
                        return dataTable;
                    }
                }
            }
            catch (Exception ex)
            {
                // Example: a failure in 'GetOrders' whose inner message is 'Timeout expired'
                // produces "Unable to execute the stored procedure 'GetOrders'", then a blank
                // line, then "Timeout expired". The original exception is kept as the inner
                // exception.
                string message =
                    string.Format("Unable to execute the stored procedure '{0}'", procedureName)
                   + Environment.NewLine
                   + Environment.NewLine
                   + ex.Message;
                throw new PelroVanException(m_namespaceName, m_className,
                    "Execute", message, ex.Message, ex);
            }
        }

        /// <summary>
        /// Same as Execute(procedureName), but runs with queryTimeout in place of the Timeout
        /// property, for this call only.
        /// </summary>
        public virtual DataTable Execute(string procedureName, int queryTimeout)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.CommandTimeout = queryTimeout;
                    using (SqlDataReader sqlDataReader = m_command.ExecuteReader())
                    {
                        DataTable dataTable = new DataTable();
                        dataTable.Load(sqlDataReader);
                        return dataTable;
                    }
                }

                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.CommandTimeout = queryTimeout;
                    using (SqlDataReader sqlDataReader = m_command.ExecuteReader())
                    {
                        DataTable dataTable = new DataTable();
                        dataTable.Load(sqlDataReader);
                        return dataTable;
                    }
                }
            }
            catch (Exception ex)
            {
                string message =
                    string.Format("Unable to execute the stored procedure '{0}'", procedureName)
                   + Environment.NewLine
                   + Environment.NewLine
                   + ex.Message;
                throw new PelroVanException(m_namespaceName, m_className,
                    "Execute", message, ex.Message, ex);
            }
        }

        /// <summary>
        /// Table-returning call with the caller's parameters and the Timeout property. Errors are
        /// wrapped with the same message layout as the other Execute overloads.
        /// </summary>
        public virtual DataTable Execute(string procedureName, List<SqlParameter> parameters)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    using (SqlDataReader sqlDataReader = m_command.ExecuteReader())
                    {
                        DataTable dataTable = new DataTable();
                        dataTable.Load(sqlDataReader);
                        return dataTable;
                    }
                }
                
                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.CommandTimeout = m_timeout;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    using (SqlDataReader sqlDataReader = m_command.ExecuteReader())
                    {
                        DataTable dataTable = new DataTable();
                        dataTable.Load(sqlDataReader);
                        return dataTable;
                    }
                }
            }
            catch (Exception ex)
            {
                string message =
                    string.Format("Unable to execute the stored procedure '{0}'", procedureName)
                   + Environment.NewLine
                   + Environment.NewLine
                   + ex.Message;
                throw new PelroVanException(m_namespaceName, m_className,
                    "Execute", message, ex.Message, ex);
            }
        }

        /// <summary>
        /// Table-returning call with both parameters and a one-call timeout. The timeout is set
        /// after CommandText, and either order works because nothing runs until ExecuteReader.
        /// </summary>
        public virtual DataTable Execute(string procedureName, List<SqlParameter> parameters, int queryTimeout)
        {

            try
            {
                if (Scope<TransactionMechanism>.Current != null)
                {
                    TransactionMechanism scope = Scope<TransactionMechanism>.Current;
                    m_command.Connection = scope.DbConnection as SqlConnection;
                    m_command.Transaction = scope.Transaction as SqlTransaction;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.CommandTimeout = queryTimeout;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    using (SqlDataReader sqlDataReader = m_command.ExecuteReader())
                    {
                        DataTable dataTable = new DataTable();
                        dataTable.Load(sqlDataReader);
                        return dataTable;
                    }
                }
                
                using (var connection = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString))
                {
                    connection.Open();
                    m_command.Connection = connection;
                    m_command.Parameters.Clear();
                    m_command.CommandText = procedureName;
                    m_command.CommandTimeout = queryTimeout;
                    foreach (SqlParameter parameter in parameters)
                    {
                        m_command.Parameters.Add(parameter);
                    }
                    using (SqlDataReader sqlDataReader = m_command.ExecuteReader())
                    {
                        DataTable dataTable = new DataTable();
                        dataTable.Load(sqlDataReader);
                        return dataTable;
                    }
                }
            }
            catch (Exception ex)
            {
                string message =
                    string.Format("Unable to execute the stored procedure '{0}'", procedureName)
                   + Environment.NewLine
                   + Environment.NewLine
                   + ex.Message;
                throw new PelroVanException(m_namespaceName, m_className,
                    "Execute", message, ex.Message, ex);
            }
        }

        /// <summary>
        /// Called only from the constructor. It fixes the command type once, which is why no
        /// execute method sets CommandType.
        /// </summary>
        private void Initialize()
        {
            m_command = ProviderFactory.CreateCommand<SqlCommand>();
            m_command.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Releases only the shared command. Connections are never kept between calls, so there is
        /// nothing else to dispose.
        /// </summary>
        public void Dispose()
        {
            m_command.Dispose();
        }

    }
}
