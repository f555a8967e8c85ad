using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Security.Principal;
using System.Text;

namespace Pelrovan.Common.Data.SqlClient
{
	/// <summary>
	/// This class deals with connection issues necessary for Linked server setups
	/// </summary>
	public static class LinkedServer
	{
		private static string m_namespaceName = "Pelrovan.Common.Data.SqlClient";
		private static string m_className = "LinkedServer";

		/// <summary>
		/// Escapes a value to be placed inside a single-quoted t-sql literal.
		/// </summary>
		/// <param name="value">Value to escape.</param>
		/// <returns>The escaped value.</returns>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Get Linked Server Login.
		/// </summary>
		/// <param name="linkedServerName">Linked Server Name</param>
		/// <param name="masterDbConnectionString">Master database connection string.</param>
		/// <param name="userName">User name.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static DataTable GetLinkedServerLogins(string linkedServerName, string masterDbConnectionString, out string userName)
		{
			try
			{
				userName = "";
				List<SqlParameter> param = new List<SqlParameter>();
				param.Add(new SqlParameter("@rmtsrvname", linkedServerName));
				param.Add(new SqlParameter("@locallogin", null));

				using (SqlProcedure sqlProc = new SqlProcedure(masterDbConnectionString))
				{
					DataTable linkedServerLogins = sqlProc.Execute("sp_helplinkedsrvlogin", param);
					if (linkedServerLogins != null)
					{
						foreach (DataRow row in linkedServerLogins.Rows)
						{
							if (row["Is Self Mapping"].ToString() == "1")
							{
								userName = "*";
								break;
							}
							else if (row["Is Self Mapping"].ToString() == "0")
							{
								if (row["Remote Login"] != null)
								{
									userName = row["Remote Login"].ToString();
								}
							}
						}
					}

					return linkedServerLogins;
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Get Linked Servers.
		/// </summary>
		/// <param name="masterDbConnectionString">Master database connection string.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static DataTable GetLinkedServers(string masterDbConnectionString)
		{
			try
			{
				using (SqlExecuter sqlExec = new SqlExecuter(masterDbConnectionString))
				{
					// GET LIST OF LINKED SERVERS
					return sqlExec.ExecuteStatement("sp_helpserver", CommandBehavior.Default);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// GetLinkedServerMainProperties
		/// </summary>
		/// <param name="masterDbConnectionString"></param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static DataTable GetLinkedServerMainProperties(string masterDbConnectionString)
		{
			try
			{
				using (SqlExecuter sqlExec = new SqlExecuter(masterDbConnectionString))
				{
					return sqlExec.ExecuteStatement("sp_linkedservers", CommandBehavior.Default);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Get Linked server catalog
		/// </summary>
		/// <param name="masterDbConnection">Master database connection string.</param>
		/// <param name="targetServerName">Linked server name.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static DataTable GetLinkedServerCatalogs(string masterDbConnection, string targetServerName)
		{
			try
			{
				using (var sqlExec = new SqlExecuter(masterDbConnection))
				{
					string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_catalogs '{0}'", EscapeLiteral(targetServerName));
					return sqlExec.ExecuteStatement(statement, CommandBehavior.Default);
				}
			}

			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to get catalogs for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "GetLinkedServerCatalogs", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Get Linked server tables
		/// </summary>
		/// <param name="masterDbConnection">Master database connection string.</param>
		/// <param name="targetServerName">Linked server name.</param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static DataTable GetLinkedServerTables(string masterDbConnection, string targetServerName, int timeout)
		{
			try
			{
				using (var sqlExec = new SqlExecuter(masterDbConnection))
				{
					sqlExec.CommandTimeout = timeout;
					string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_tables_ex '{0}'", EscapeLiteral(targetServerName));
					return sqlExec.ExecuteStatement(statement, CommandBehavior.Default);
				}
			}

			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to get tables for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "GetLinkedServerTables", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Get Linked server tables
		/// </summary>
		/// <param name="masterDbConnection">Master database connection string.</param>
		/// <param name="targetServerName">Linked server name.</param>
		/// <param name="targetSchema">Target schema.</param>
		/// <param name="targetCatalog">Target catalog</param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static DataTable GetLinkedServerTables(string masterDbConnection, string targetServerName, string targetSchema, string targetCatalog, int timeout)
		{
			try
			{
				using (var sqlExec = new SqlExecuter(masterDbConnection))
				{
					sqlExec.CommandTimeout = timeout;
					string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_tables_ex '{0}',null,'{1}','{2}'", EscapeLiteral(targetServerName), EscapeLiteral(targetSchema), EscapeLiteral(targetCatalog));
					return sqlExec.ExecuteStatement(statement, CommandBehavior.Default);
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to get tables for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "GetLinkedServerTables", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Get Linked server columns
		/// </summary>
		/// <param name="masterDbConnection">Master database connection string.</param>
		/// <param name="targetServerName">Linked server name.</param>
		/// <param name="targetSchema">Target schema.</param>
		/// <param name="targetCatalog">Target catalog</param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static DataTable GetLinkedServerColumns(string masterDbConnection, string targetServerName, string targetSchema, string targetCatalog, int timeout)
		{
			try
			{
				using (var sqlExec = new SqlExecuter(masterDbConnection))
				{
					sqlExec.CommandTimeout = timeout;
					string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_columns_ex '{0}',null,'{1}','{2}'", EscapeLiteral(targetServerName), EscapeLiteral(targetSchema), EscapeLiteral(targetCatalog));
					return sqlExec.ExecuteStatement(statement, CommandBehavior.Default);
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to get columns for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "GetLinkedServerColumns", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Get Linked server columns
		/// </summary>
		/// <param name="masterDbConnection">Master database connection string.</param>
		/// <param name="targetServerName">Linked server name.</param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static DataTable GetLinkedServerColumns(string masterDbConnection, string targetServerName, int timeout)
		{
			try
			{
				using (var sqlExec = new SqlExecuter(masterDbConnection))
				{
					sqlExec.CommandTimeout = timeout;
					string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_columns_ex '{0}'", EscapeLiteral(targetServerName));
					return sqlExec.ExecuteStatement(statement, CommandBehavior.Default);
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to get columns for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "GetLinkedServerColumns", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Get List of Linked Servers
		/// </summary>
		/// <param name="masterDbConnection">Master database connection string.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static List<string> GetLinkedServerList(SqlConnection masterDbConnection)
		{
			try
			{
				List<string> lServerList = new List<string>();
				using (SqlProcedure sqlProc = new SqlProcedure(masterDbConnection.ConnectionString))
				{
					using (DataTable lServers = sqlProc.Execute("sp_helpserver"))
					{
						for (int i = 0; i < lServers.Rows.Count; i++)
						{
							lServerList.Add(lServers.Rows[i]["Name"].ToString());
						}
					}
				}
				return lServerList;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Get List of Linked Servers
		/// </summary>
		/// <param name="masterDbConnectionString">Master database connection string.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static List<string> GetLinkedServerList(string masterDbConnectionString)
		{
			try
			{
				List<string> lServerList = new List<string>();
				using (SqlProcedure sqlProc = new SqlProcedure(masterDbConnectionString))
				{
					using (DataTable lServers = sqlProc.Execute("sp_helpserver"))
					{
						for (int i = 0; i < lServers.Rows.Count; i++)
						{
							lServerList.Add(lServers.Rows[i]["Name"].ToString());
						}
					}
				}
				return lServerList;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Checks whether a named linked server exists on a given master database instance.
		/// </summary>
		/// <param name="masterDbConnectionString">Master database connection string.</param>
		/// <param name="targetServerName">Target server name.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool LinkedServerExists(string masterDbConnectionString, string targetServerName)
		{
			try
			{
				using (SqlProcedure sqlProc = new SqlProcedure(masterDbConnectionString))
				{
					using (DataTable lServers = sqlProc.Execute("sp_helpserver"))
					{
						bool exists = false;

						foreach (DataRow row in lServers.Rows)
						{
							if (string.Compare(row["Name"].ToString(), targetServerName, StringComparison.OrdinalIgnoreCase) == 0)
							{
								exists = true;
								break;
							}
						}
						return exists;
					}
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to add linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "LinkedServerExists", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Remove Linked Server
		/// </summary>
		/// <param name="masterDbConnectionString">Master database connection string.</param>
		/// <param name="serverName">Linked server name.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool RemoveLinkedServer(string masterDbConnectionString, string serverName)
		{
			try
			{
				using (SqlProcedure sqlProc = new SqlProcedure(masterDbConnectionString))
				{
					List<SqlParameter> param = new List<SqlParameter>();
					param.Add(new SqlParameter("@server", serverName));
					param.Add(new SqlParameter("@droplogins", "droplogins"));

					return (sqlProc.ExecuteNonQuery("sp_dropserver", param) == 0);
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred in RemoveLinkedServer";
				throw new PelroVanException(m_namespaceName, m_className, "RemoveLinkedServer", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Setup linked server
		/// </summary>
		/// <param name="targetMasterConnString"></param>
		/// <param name="sourceConnectionString">Source connection string.</param>
		/// <param name="targetConnectionString">Target connection string.</param>
		/// <returns></returns>
		public static string SetupLinkedServerOrThrow(ref string targetMasterConnString, SqlConnectionStringBuilder sourceConnectionString, string targetConnectionString)
		{
			string linkedServerName = Guid.NewGuid().ToString().Replace("-", "");

			var targetMasterConnStrBldr = new SqlConnectionStringBuilder(targetConnectionString) { InitialCatalog = "master" };
			targetMasterConnString = targetMasterConnStrBldr.ConnectionString;

			try
			{
				AddLinkedServerSQLNCLI(targetMasterConnStrBldr.ConnectionString, linkedServerName, sourceConnectionString.DataSource);

				if (sourceConnectionString.IntegratedSecurity)
				{
					AddLinkedServerLogin(targetMasterConnStrBldr.ConnectionString, linkedServerName);
				}
				else
				{
					AddLinkedServerLogin(targetMasterConnStrBldr.ConnectionString, linkedServerName, WindowsIdentity.GetCurrent().Name, sourceConnectionString.UserID, sourceConnectionString.Password);
				}

				return linkedServerName;
			}
			catch (PelroVanException pex) when (pex.InnerException is SqlException ex && ex.Number == 18456 && sourceConnectionString.IntegratedSecurity)
			{
				// the callees wrap the SqlException in the application exception
				throw new Exception(GetLinkedServerAuthenticationFailureErrorMessage(ex, targetMasterConnStrBldr.DataSource), ex);
			}
			catch (SqlException ex)
			{
				// distinguish the most issues with authentication
				if ((ex.Number == 18456) && (sourceConnectionString.IntegratedSecurity))
				{
					throw new Exception(GetLinkedServerAuthenticationFailureErrorMessage(ex, targetMasterConnStrBldr.DataSource), ex);
				}
				else
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Get Linked Server Authentication Failure Error Message
		/// </summary>
		/// <param name="sqlEx"></param>
		/// <param name="targetDataSource"></param>
		/// <returns></returns>
		private static string GetLinkedServerAuthenticationFailureErrorMessage(SqlException sqlEx, string targetDataSource)
		{
			StringBuilder sb = new StringBuilder(sqlEx.Message);
			sb.AppendLine();
			sb.AppendLine();
			sb.AppendLine("The error might be caused by one one or more of the following reasons:");
			sb.AppendLine("1) The Windows user that the application server process is currently running under does not have permissions on the source and /or target server.");
			sb.AppendLine("2) No trust relationship between the source and target machine exists. This must be configured in Active Directory.");
			sb.AppendFormatLine("3) The user account running the target SQL Server service instance ('{0}') is not a domain user.", targetDataSource);

			return sb.ToString();
		}

		/// <summary>
		///   Adds the linked server.
		/// </summary>
		/// <param name="masterDbConnectionString">The master db connection string.</param>
		/// <param name="linkedServerName"> </param>
		/// <param name="dataSource">The data source (source).</param>
		public static void AddLinkedServerSQLNCLI(string masterDbConnectionString, string linkedServerName, string dataSource)
		{
			Safe.ArgumentNotNullOrEmptyString(masterDbConnectionString, "masterDbConnectionString");
			Safe.ArgumentNotNullOrEmptyString(linkedServerName, "serverName");
			Safe.ArgumentNotNullOrEmptyString(dataSource, "dataSource");

			const string provider = "SQLNCLI";

			try
			{
				using (SqlExecuter sqlExec = new SqlExecuter(masterDbConnectionString))
				{
					string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_addlinkedserver @server='{0}', @srvproduct=N'', @datasrc='{1}', @provider='{2}'", EscapeLiteral(linkedServerName), EscapeLiteral(dataSource), provider);
					sqlExec.ExecuteNonQuery(statement);
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to add linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "AddLinkedServer", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Add Linked Server
		/// </summary>
		/// <param name="masterDbConnectionStr">Master database connection string.</param>
		/// <param name="targetServerName">Target server name.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool AddLinkedServer(string masterDbConnectionStr, string targetServerName)
		{
			try
			{
				using (SqlExecuter sqlExec = new SqlExecuter(masterDbConnectionStr))
				{
					string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_addlinkedserver @server='{0}'", EscapeLiteral(targetServerName));
					sqlExec.ExecuteNonQuery(statement);
					return true;
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to add linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "AddLinkedServer", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Add Linked Server
		/// </summary>
		/// <param name="masterDbConnection">Master database connection.</param>
		/// <param name="targetServerName">Target server name.</param>
		/// <param name="productName">Product to link from source instance.</param>
		/// <param name="provider"></param>
		/// <param name="providerString"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Any argument is <c>null</c> or <see cref="String.Empty"/>.</exception>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool AddLinkedServer(string masterDbConnection, string targetServerName, string productName, string provider, string providerString)
		{
			try
			{
				if (String.IsNullOrEmpty(targetServerName))
				{
					throw new ArgumentNullException("Server");
				}
				else if (String.IsNullOrEmpty(productName))
				{
					throw new ArgumentNullException("Product Name");
				}
				else if (String.IsNullOrEmpty(provider))
				{
					throw new ArgumentNullException("Provider");
				}
				else if (String.IsNullOrEmpty(providerString))
				{
					throw new ArgumentNullException("Provider String");
				}
				else
				{
					using (SqlExecuter sqlExec = new SqlExecuter(masterDbConnection))
					{
						string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_addlinkedserver @server='{0}',@srvProduct='{1}',@provider='{2}',@provstr='{3}'",
							EscapeLiteral(targetServerName), EscapeLiteral(productName), EscapeLiteral(provider), EscapeLiteral(providerString));
						sqlExec.ExecuteNonQuery(statement);
						return true;
					}
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to add linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "AddLinkedServer", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Add Linked Server Login
		/// </summary>
		/// <param name="masterDbConnection">Master database connection.</param>
		/// <param name="targetServerName">Target server name.</param>
		/// <param name="windowsUser"></param>
		/// <param name="remoteUser"></param>
		/// <param name="remotePassword"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Any argument is <c>null</c> or <see cref="String.Empty"/>.</exception>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool AddLinkedServerLogin(string masterDbConnection, string targetServerName, string windowsUser, string remoteUser, string remotePassword)
		{
			string message;
			try
			{

				SqlExecuter sqlExec = new SqlExecuter(masterDbConnection);
				string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_addlinkedsrvlogin '{0}','false','{1}','{2}','{3}'", EscapeLiteral(targetServerName), EscapeLiteral(windowsUser), EscapeLiteral(remoteUser), EscapeLiteral(remotePassword));
				return (sqlExec.ExecuteNonQuery(statement) == 1);

			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				message = "An error occurred when trying to add login for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "AddLinkedServerLogin", message, ex.Message, ex);
			}

		}

		/// <summary>
		/// Add Linked Server Login
		/// </summary>
		/// <param name="masterDbConnection">Master database connection.</param>
		/// <param name="targetServerName">Linked server name.</param>
		/// <param name="windowsUser">Windows user.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Any argument is <c>null</c> or <see cref="String.Empty"/>.</exception>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool AddLinkedServerLoginImpersonate(string masterDbConnection, string targetServerName, string windowsUser)
		{
			string message;
			try
			{

				SqlExecuter sqlExec = new SqlExecuter(masterDbConnection);
				string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_addlinkedsrvlogin '{0}','true','{1}'", EscapeLiteral(targetServerName), EscapeLiteral(windowsUser));
				return (sqlExec.ExecuteNonQuery(statement) == 1);

			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				message = "An error occurred when trying to add login for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "AddLinkedServerLogin", message, ex.Message, ex);
			}

		}

		/// <summary>
		/// Add Linked Server Login
		/// </summary>
		/// <param name="masterDbConnection">Master database connection.</param>.
		/// <param name="targetServerName">Target server name.</param>
		/// <param name="remoteUser">Remote user.</param>
		/// <param name="remotePassword">Remote password.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Any argument is <c>null</c> or <see cref="String.Empty"/>.</exception>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool AddLinkedServerLogin(string masterDbConnection, string targetServerName, string remoteUser, string remotePassword)
		{
			string message;
			try
			{

				SqlExecuter sqlExec = new SqlExecuter(masterDbConnection);
				string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_addlinkedsrvlogin '{0}','false',NULL,'{1}','{2}'",
					EscapeLiteral(targetServerName), EscapeLiteral(remoteUser), EscapeLiteral(remotePassword));
				return (sqlExec.ExecuteNonQuery(statement) == 1);

			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				message = "An error occurred when trying to add login for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator;" + Environment.NewLine + ex.Message;
				throw new PelroVanException(m_namespaceName, m_className, "AddLinkedServerLogin", message, ex.Message, ex);
			}

		}

		/// <summary>
		/// Add Linked Server Login
		/// </summary>
		/// <param name="masterDbConnection">Master database connection.</param>
		/// <param name="targetServerName">Target server name.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Any argument is <c>null</c> or <see cref="String.Empty"/>.</exception>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool AddLinkedServerLogin(string masterDbConnection, string targetServerName)
		{
			try
			{
				using (SqlExecuter sqlExec = new SqlExecuter(masterDbConnection))
				{
					string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_addlinkedsrvlogin @rmtsrvname=N'{0}',@useself=N'True',@locallogin=NULL,@rmtuser=NULL,@rmtpassword=NULL",
						EscapeLiteral(targetServerName));
					return (sqlExec.ExecuteNonQuery(statement) == 1);
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to add login for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "AddLinkedServerLogin", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Add Linked Server Login
		/// </summary>
		/// <param name="masterDbConnection">Master database connection.</param>
		/// <param name="targetServerName">Target server name.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Any argument is <c>null</c> or <see cref="String.Empty"/>.</exception>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool AddLinkedServerLoginWithoutSecurityContext(string masterDbConnection, string targetServerName)
		{
			string message;
			try
			{
				SqlExecuter sqlExec = new SqlExecuter(masterDbConnection);
				string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_addlinkedsrvlogin '{0}','false'", EscapeLiteral(targetServerName));
				return (sqlExec.ExecuteNonQuery(statement) == 1);
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				message = "An error occurred when trying to add login for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "AddLinkedServerLogin", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Remove Linked Server Login
		/// </summary>
		/// <param name="masterDbConnection">Master database connection.</param>
		/// <param name="targetServerName">Target server name.</param>
		/// <param name="windowsUser">Windows user.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">Any argument is <c>null</c> or <see cref="String.Empty"/>.</exception>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool RemoveLinkedServerLogin(string masterDbConnection, string targetServerName, string windowsUser)
		{
			string cmdTxt;
			try
			{
				using (SqlExecuter sqlExec = new SqlExecuter(masterDbConnection))
				{
					if (!String.IsNullOrEmpty(windowsUser))
					{
						cmdTxt = string.Format(CultureInfo.InvariantCulture, "exec sp_helplinkedsrvlogin '{0}', '{1}'", EscapeLiteral(targetServerName), EscapeLiteral(windowsUser));
						if (String.IsNullOrEmpty(sqlExec.ExecuteScalar<string>(cmdTxt)))
						{
							return true;
						}
						cmdTxt = string.Format(CultureInfo.InvariantCulture, "exec sp_droplinkedsrvlogin '{0}', '{1}'", EscapeLiteral(targetServerName), EscapeLiteral(windowsUser));
						return (sqlExec.ExecuteNonQuery(cmdTxt) == 1);
					}
					else
					{
						string statement = string.Format(CultureInfo.InvariantCulture, "exec sp_droplinkedsrvlogin '{0}', NULL", EscapeLiteral(targetServerName));
						return (sqlExec.ExecuteNonQuery(statement) == 1);
					}
				}
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "Unable to drop linked server login;" + Environment.NewLine + ex.Message;
				throw new PelroVanException(m_namespaceName, m_className, "RemoveLinkedServerLogin", message, ex.Message, ex);
			}

		}

		/// <summary>
		/// Change Linked Server Property
		/// </summary>
		/// <param name="masterDbConnection">Master database connection.</param>
		/// <param name="targetServerName">Target server name.</param>
		/// <param name="propertyName">Property name.</param>
		/// <param name="propertyValue">Property value.</param>
		/// <returns></returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		public static bool ChangeLinkedServerProperty(string masterDbConnection, string targetServerName, string propertyName, string propertyValue)
		{
			try
			{
				SqlExecuter sqlExec = new SqlExecuter(masterDbConnection);
				string statement = "";
				if (string.IsNullOrEmpty(propertyValue))
				{
					statement = string.Format(CultureInfo.InvariantCulture, "exec sp_serveroption '{0}','{1}',null", EscapeLiteral(targetServerName), EscapeLiteral(propertyName));
				}
				else
				{
					statement = string.Format(CultureInfo.InvariantCulture, "exec sp_serveroption '{0}','{1}','{2}'",
						EscapeLiteral(targetServerName), EscapeLiteral(propertyName), EscapeLiteral(propertyValue));
				}
				return (sqlExec.ExecuteNonQuery(statement) == 1);
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred when trying to edit properties for linked server. You may not have permissions to perform this task." + Environment.NewLine + "Please contact your database administrator";
				throw new PelroVanException(m_namespaceName, m_className, "ChangeLinkedServerProperty", message, ex.Message, ex);
			}
		}
	}
}
