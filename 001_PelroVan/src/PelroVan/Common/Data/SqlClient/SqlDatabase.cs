/*
 * Stands for one database on a SQL Server and runs catalog queries, scripts, backups and existence
 * checks against it. Each operation opens its own SqlExecuter or SqlConnection in a using block,
 * so no connection is held between calls. The constructor takes the database name from the
 * connection string's Initial Catalog. That name is bracket-quoted before it is placed in SQL
 * text. Views and Tables are built and refreshed on first read and point back to this instance,
 * while Owner keeps the server instance only weakly. Failures are mostly raised as
 * PelroVanException carrying the static namespace and class names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Pelrovan.Common.Diagnostics;

namespace Pelrovan.Common.Data.SqlClient {
	public class SqlDatabase {
		/// <summary>
		/// These names go into every PelroVanException this class builds, to identify where the
		/// error came from.
		/// </summary>
		private static string m_namespaceName = "Pelrovan.Data.SqlServer";
		private static string m_className = "SqlDatabase";

		#region private data
		/// <summary>
		/// Held weakly so the database does not keep its server instance alive; Owner returns null
		/// if no target was set or it has been collected.
		/// </summary>
		private WeakReference<SqlServerInstance> m_owner;
		private string m_connectionString;
		private string m_name;
		private SqlViewCollection m_views;
		private SqlTableCollection m_tables;
		#endregion

		#region properties
		internal SqlServerInstance Owner {
			get {
				if (m_owner == null) {
					return null;
				}
				SqlServerInstance owner;
				m_owner.TryGetTarget(out owner);
				return owner;
			}
			// Reuses the existing weak reference through SetTarget rather than allocating a new
			// one.
			set {
				if (m_owner == null) {
					m_owner = new WeakReference<SqlServerInstance>(value);
				} else {
					m_owner.SetTarget(value);
				}
			}
		}

		public string ConnectionString {
			get { return m_connectionString; }
			set { m_connectionString = value; }
		}

		public string Name {
			get { return m_name; }
			set { m_name = value; }
		}

		/// <summary>
		/// Only the first read creates and refreshes the collection; later reads return the same
		/// instance without refreshing again.
		/// </summary>
		public SqlViewCollection Views {
			get {
				if (m_views == null) {
					m_views = new SqlViewCollection(this);
					m_views.Refresh();
				}
				return m_views;
			}
			// Assigning re-parents the collection to this database; assigning null throws
			// NullReferenceException on the member access.
			set {
				m_views = value;
				m_views.SqlDatabase = this;
			}
		}

		public SqlTableCollection Tables {
			get {
				if (m_tables == null) {
					m_tables = new SqlTableCollection(this);
					m_tables.Refresh();
				}
				return m_tables;
			}
			set {
				m_tables = value;
				m_tables.SqlDatabase = this;
			}
		}

		#endregion

		/// <summary>
		/// Name comes from Initial Catalog, so "Data Source=srv;Initial Catalog=Sales" gives Name
		/// "Sales". A string without one leaves Name empty.
		/// </summary>
		public SqlDatabase(string connectionString) {
			if (string.IsNullOrEmpty(connectionString)) {
				throw new ArgumentNullException("connectionString");
			}

			SqlConnectionStringBuilder sqlConnstr = new SqlConnectionStringBuilder(connectionString);
			this.m_name = sqlConnstr.InitialCatalog;
			this.m_connectionString = connectionString;
		}

		/// <summary>
		/// Connection string and name stay null until set; GetTableList and GetViewList throw
		/// ArgumentNullException before then.
		/// </summary>
		public SqlDatabase() {
		}

		#region static methods
		internal static SqlDatabase Create(string connectionString) {
			return new SqlDatabase(connectionString);
		}

		internal static SqlDatabase Create() {
			return new SqlDatabase();
		}

		/// <summary>
		/// Strips one bracket from each side, doubles any inner "]" and re-encloses. For example,
		/// "[Sales]" stays "[Sales]", "a]b" becomes "[a]]b]", and null becomes "[]".
		/// </summary>
		private static string QuoteName(string name) {
			string bare = SqlConnectionStringTokensHelper.RemoveSurroundsBrackets(name) ?? string.Empty;
			return "[" + bare.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Doubles single quotes for use inside a T-SQL string literal, so "O'Neil" becomes
		/// "O''Neil"; the caller supplies the enclosing quotes.
		/// </summary>
		private static string QuoteLiteral(string value) {
			return (value ?? string.Empty).Replace("'", "''");
		}
		#endregion

		/// <summary>
		/// Either returns true or throws: an existing PelroVanException passes through unchanged,
		/// and any other error is wrapped in one.
		/// </summary>
		public bool TryConnect() {
			try {
				_TryConnect();
				return true;
			} catch (PelroVanException) {
				throw;
			} catch (Exception exception) {
				throw new PelroVanException(m_namespaceName, m_className, "TryConnect",
						"Error trying connection.", exception.Message, exception);
			}
		}

		/// <summary>
		/// Reports failure through the return value and errorMessage instead of throwing. For a
		/// SqlException, the message is its own text followed by one line per server error.
		/// </summary>
		public bool TryConnect(out string errorMessage) {
			try {
				_TryConnect();
				errorMessage = string.Empty;
				return true;
			} catch (SqlException sqlException) {
				StringBuilder messageBuilder = new StringBuilder(sqlException.Message);
				messageBuilder.AppendLine();
				for (int i = 0; i < sqlException.Errors.Count; i++) {
					messageBuilder.AppendLine(sqlException.Errors[i].Message);
				}
				errorMessage = messageBuilder.ToString();
				return false;
			} catch (PelroVanException pelroVanException) {
				errorMessage = pelroVanException.Message;
				return false;
			} catch (Exception exception) {
				var errorObj = new PelroVanException(m_namespaceName, m_className, "TryConnect",
						"Error trying connection.", exception.Message, exception);
				errorMessage = errorObj.Message;
				return false;
			}
		}

		/// <summary>
		/// The three-part name {0}.INFORMATION_SCHEMA.TABLES aims the query at the catalog in Name,
		/// whatever the connection's current database is. Results come back ordered by table name.
		/// </summary>
		public List<string> GetTableList() {
			if (string.IsNullOrEmpty(m_connectionString)) {
				throw new ArgumentNullException("connectionString", "The Connection String Property has not been initialized");
			}

			try {
				using (SqlExecuter sqlExecuter = new SqlExecuter(m_connectionString)) {
					List<string> tables = new List<string>();
					DataTable dt = sqlExecuter.ExecuteStatement(
							string.Format("select Table_Name from {0}.INFORMATION_SCHEMA.TABLES WHERE Table_Type ='BASE TABLE' ORDER BY Table_Name", QuoteName(m_name)), CommandBehavior.Default);
					for (int i = 0; i < dt.Rows.Count; i++) {
						tables.Add(dt.Rows[i]["Table_Name"].ToString());
					}
					dt.Dispose();
					return tables;
				}
			} catch (Exception ex) {
				throw ex;
			}
		}

		/// <summary>
		/// Runs the same query as GetTableList, filtered on Table_Type 'VIEW' instead of 'BASE
		/// TABLE'.
		/// </summary>
		public List<string> GetViewList() {
			if (string.IsNullOrEmpty(m_connectionString)) {
				throw new ArgumentNullException("connectionString", "The Connection String Property has not been initialized");
			}
			try {
				using (SqlExecuter sqlExecuter = new SqlExecuter(m_connectionString)) {
					List<string> views = new List<string>();
					DataTable dt = sqlExecuter.ExecuteStatement(
							string.Format("select Table_Name from {0}.INFORMATION_SCHEMA.TABLES WHERE Table_Type ='VIEW' ORDER BY Table_Name", QuoteName(m_name)), CommandBehavior.Default);
					for (int i = 0; i < dt.Rows.Count; i++) {
						views.Add(dt.Rows[i]["Table_Name"].ToString());
					}
					dt.Dispose();
					return views;
				}
			} catch (Exception ex) {
				throw ex;
			}
		}

		/// <summary>
		/// The statement text runs as given, with no quoting or splitting.
		/// </summary>
		public void RunScript(string sqlStatement) {
			using (SqlExecuter sqlExecuter = new SqlExecuter(m_connectionString)) {
				sqlExecuter.ExecuteNonQuery(sqlStatement);
			}
		}

		/// <summary>
		/// Writes the backup to the path on the SQL Server machine. WITH INIT overwrites existing
		/// backup sets in the file, and SKIP bypasses the expiration and name checks.
		/// </summary>
		public void BackupToFile(string targetFileName) {
			try {
				using (SqlExecuter sqlExecuter = new SqlExecuter(m_connectionString)) {
					// A CommandTimeout of 0 means no time limit, so a long backup is not cut off
					// by the command timeout.
					sqlExecuter.CommandTimeout = 0;
					sqlExecuter.ExecuteNonQuery(string.Format("BACKUP DATABASE {0} " +
						"TO DISK = '{1}' WITH INIT, SKIP, NAME='PBMS'", QuoteName(m_name), QuoteLiteral(targetFileName)));
				}
			} catch (PelroVanException pbException) {
				throw pbException;
			} catch (Exception exc) {
				string errorMessage = "Unable to back up the database;" + Environment.NewLine + exc.Message;
				throw new PelroVanException(m_namespaceName, m_className, "BackupToFile",
						errorMessage, exc.Message, exc);
			}
		}
		/// <summary>
		/// A null or empty name returns false without opening a connection.
		/// </summary>
		public bool TableExists(string tableName) {
			if (string.IsNullOrEmpty(tableName)) {
				return false;
			}
			using (SqlExecuter sqlExecuter = new SqlExecuter(m_connectionString)) {
				return sqlExecuter.TableExists(tableName);
			}
		}

		public bool ViewExists(string viewName) {
			if (string.IsNullOrEmpty(viewName)) {
				return false;
			}
			using (SqlExecuter sqlExecuter = new SqlExecuter(m_connectionString)) {
				return sqlExecuter.ViewExists(viewName);
			}
		}

		/// <summary>
		/// Unlike TableExists, there is no empty-name guard; the name goes straight to SqlExecuter.
		/// </summary>
		public bool DropTable(string tableName) {
			using (SqlExecuter sqlExecuter = new SqlExecuter(m_connectionString)) {
				return sqlExecuter.DropTable(tableName);
			}
		}

		/// <summary>
		/// Opens a connection and reads one row from the system objects catalog, whose name
		/// DbHelper picks from the server version. Success means both the login and a query worked.
		/// </summary>
		private void _TryConnect() {
			using (SqlConnection sqlConn = ProviderFactory.CreateConnection<SqlConnection>(m_connectionString)) {
				sqlConn.Open();
				string query = string.Format("SELECT Top 1 [name] FROM {0}",
						DbHelper.GetSysObjectsName(sqlConn.ServerVersion));
				SqlExecuter.ExecuteScalar(query, sqlConn);
			}
		}

		#region misc
		/// <summary>
		/// Replaces the caller's adapter with a new one for sSql on oCon and hands it back through
		/// the ref parameter. The timeout defaults to 600 seconds and is replaced by iTimeOut when
		/// non-zero, so 0 keeps 600 and 30 gives 30. The command builder lets the adapter generate
		/// insert, update and delete commands for a later Update.
		/// </summary>
		protected DataTable GetDataTable(ref SqlConnection oCon, ref SqlDataAdapter daDataAdapter,
				string sSql, int iTimeOut, ref SqlTransaction oTrans) {
			try {
				// Dispose of SqlDataAdapter if active
				try {
					if (daDataAdapter != null) {
						daDataAdapter.Dispose();
						daDataAdapter = null;
					}
				} catch {
				}

				daDataAdapter = new SqlDataAdapter(sSql, oCon);
				daDataAdapter.SelectCommand.CommandTimeout = 600;
				if (oTrans != null) {
					daDataAdapter.SelectCommand.Transaction = oTrans;
				}
				if (iTimeOut != 0) {
					daDataAdapter.SelectCommand.CommandTimeout = iTimeOut;
				}

				new SqlCommandBuilder(daDataAdapter);
				DataTable dtData = new DataTable();
				daDataAdapter.Fill(dtData);
				return dtData;
			} catch (PelroVanException pelroVanException) {
				throw pelroVanException;
			} catch (Exception exception) {
				string errorMessage =
						"An error occurred in GetDataTable(ref SqlConnection oCon, ref SqlDataAdapter daDataAdapter, " +
						"string sSql, int iTimeOut, ref SqlTransaction oTrans ";
				throw new PelroVanException(m_namespaceName, m_className,
						"GetDataTable(ref SqlConnection oCon, ref SqlDataAdapter daDataAdapter, string sSql, " +
						"int iTimeOut, ref SqlTransaction oTrans ", errorMessage, exception.Message, exception);
			}
		}

		/// <summary>
		/// Works like GetDataTable, but FillSchema runs first so the table gets the source's key,
		/// nullability and length constraints before rows load; here oTrans is passed by value.
		/// </summary>
		protected DataTable GetDataTableWithSchema(ref SqlConnection oCon, ref SqlDataAdapter
				daDataAdapter, string sSql, int iTimeOut, SqlTransaction oTrans) {
			try {
				// Dispose of SqlDataAdapter if active
				try {
					if (daDataAdapter != null) {
						daDataAdapter.Dispose();
						daDataAdapter = null;
					}
				} catch {
				}

				daDataAdapter = new SqlDataAdapter(sSql, oCon);
				daDataAdapter.SelectCommand.CommandTimeout = 600;
				if (oTrans != null) {
					daDataAdapter.SelectCommand.Transaction = oTrans;
				}
				if (iTimeOut != 0) {
					daDataAdapter.SelectCommand.CommandTimeout = iTimeOut;
				}

				new SqlCommandBuilder(daDataAdapter);
				DataTable dtData = new DataTable();
				daDataAdapter.FillSchema(dtData, SchemaType.Source);
				daDataAdapter.Fill(dtData);
				return dtData;
			} catch (PelroVanException pelroVanException) {
				throw pelroVanException;
			} catch (Exception exception) {
				string errorMessage = "An error occurred in GetDataTableWithSchema(ref SqlConnection oCon, " +
						"ref SqlDataAdapter daDataAdapter, string sSql, int iTimeOut, SqlTransaction oTrans ";
				throw new PelroVanException(m_namespaceName, m_className,
						"GetDataTableWithSchema(ref SqlConnection oCon, ref SqlDataAdapter daDataAdapter, " +
						"string sSql, int iTimeOut, ref SqlTransaction oTrans ",
								errorMessage, exception.Message, exception);
			}
		}
		#endregion
	}
}
