/*
 * Builds ADO.NET connections and commands for a provider chosen by a ProviderType value, and runs
 * commands without changing the state of a caller's connection. The provider type is cast to an
 * int and used as an index into two parallel type arrays. The matching class is then created by
 * reflection. The Execute helpers open a connection only when it is not already open, and close it
 * again only when it was Closed on entry. GetDataTable opens its own connection for one query and
 * releases everything before returning.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Globalization;

namespace Pelrovan.Common.Data
{
	public class GenericDataAccess
	{
		/// <summary>
		/// Indexed by the integer value of ProviderType, so a value outside 0–5 throws
		/// IndexOutOfRangeException. Each position must stay aligned with m_commandTypes so that
		/// one provider value yields a matching connection and command.
		/// </summary>
		private static Type[] m_connectionTypes = new[]
													{
														typeof (SqlConnection),
														typeof (OracleConnection),
														typeof (OleDbConnection),
														typeof (OdbcConnection),
														typeof (OdbcConnection),
														typeof (OracleConnection)
													};

		private static Type[] m_commandTypes = new[]
												{
													typeof (SqlCommand),
													typeof (OracleCommand),
													typeof (OleDbCommand),
													typeof (OdbcCommand),
													typeof (OdbcCommand),
													typeof (OracleCommand)
												};

		public static DbConnection CreateConnection(ProviderType providerType)
		{
			try
			{

				return (DbConnection)Activator.CreateInstance(m_connectionTypes[(int)providerType]);
			}
			catch (Exception)
			{

				throw;
			}
		}

		public static DbConnection CreateConnection(ProviderType providerType, string connectionString)
		{
			try
			{
				// The string goes to the provider's one-argument constructor, so the returned
				// connection already has its connection string set.
				return (DbConnection)Activator.CreateInstance(m_connectionTypes[(int)providerType], new object[] { connectionString });
			}
			catch(Exception)
			{

				throw;
			}
		}


		public static DbCommand CreateCommand(ProviderType providerType)
		{
			try
			{
				return (DbCommand)Activator.CreateInstance(m_commandTypes[(int)providerType]);
			}
			catch (Exception)
			{

				throw;
			}
		}


		public static DbCommand CreateCommand(ProviderType providerType, string commandText)
		{
			try
			{
				return (DbCommand)Activator.CreateInstance(m_commandTypes[(int)providerType], new object[] { commandText });
			}
			catch (Exception)
			{
				throw;
			}
		}


		public static object ExecuteScalar(DbCommand cmd, DbConnection conn)
		{
			try
			{
				ConnectionState prevConnState = conn.State;
				// Tests the Open bit rather than comparing for equality, because ConnectionState
				// is a flags value.
				if((conn.State&ConnectionState.Open)!=ConnectionState.Open)
				{
					conn.Open();
				}
				
				try
				{
					cmd.Connection = conn;
					return cmd.ExecuteScalar();
				}
				finally
				{
					// Only a connection that was Closed on entry is closed here, so a connection
					// the caller had already opened stays open after the call.
					if(prevConnState==ConnectionState.Closed)
					{
						conn.Close();
					}
				}
			}
			catch(Exception)
			{
				throw;
			}
		}

		public static object ExecuteScalar(DbCommand cmd)
		{
			// Runs on the command's own connection, so a command without one fails as soon as its
			// State is read.
			return ExecuteScalar(cmd, cmd.Connection);
		}

		public static int ExecuteNonQuery(DbCommand cmd, DbConnection conn)
		{
			ConnectionState prevConnState = conn.State;
			if((conn.State&ConnectionState.Open)!=ConnectionState.Open)
			{
				conn.Open();
			}

			try
			{
				cmd.Connection = conn;
				return cmd.ExecuteNonQuery();
			}
			finally
			{
				if(prevConnState==ConnectionState.Closed)
				{
					conn.Close();
				}
			}
		}

		public static int ExecuteNonQuery(DbCommand cmd)
		{
			return ExecuteNonQuery(cmd, cmd.Connection);
		}

		public static IDataReader ExecuteReader(DbCommand cmd, DbConnection conn)
		{
			// A connection opened here is closed when the reader is closed.
			cmd.Connection = conn;
			if((conn.State&ConnectionState.Open)!=ConnectionState.Open)
			{
				conn.Open();
				return cmd.ExecuteReader(CommandBehavior.CloseConnection);
			}
			// The connection was already open, so closing this reader leaves it open.
			return cmd.ExecuteReader();
		}

		public static IDataReader ExecuteReader(DbCommand cmd)
		{
			return ExecuteReader(cmd, cmd.Connection);
		}

		public static DataTable GetDataTable(string sqlQuery, ProviderType type, string connectionStr)
		{
			try
			{
				using (DbConnection dbConn = CreateConnection(type, connectionStr))
				{
					dbConn.Open();

					using (DbCommand cmd = CreateCommand(type, sqlQuery))
					{
						// 3600 seconds, so one query may run for up to an hour before it times
						// out.
						cmd.CommandTimeout = 3600;
						cmd.Connection = dbConn;
						using (DbDataReader dataRdr = cmd.ExecuteReader())
						{


							var dataTable = new DataTable { Locale = CultureInfo.InvariantCulture };
							// Load reads every row before the using blocks dispose the reader,
							// command and connection, so the returned table no longer depends on
							// any of them.
							dataTable.Load(dataRdr);

							return dataTable;

						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}


		
	}
}
