/*
 * Creates ADO.NET connections, commands and opened transactions for any provider type given as a
 * generic argument, with every creation done under one shared lock. Commands receive a fixed
 * 180-second timeout. The transaction methods return a TransactionMechanism that holds the new
 * transaction and the connection it runs on.
 */
using System;
using System.Data;

namespace Pelrovan.Common.Data
{
	public class ProviderFactory
	{
		/// <summary>
		/// Timeout in seconds, applied to each command built by the CreateCommand overloads.
		/// </summary>
		private static int m_commandTimeout = 180;
		private static readonly object _lockObject = new object();

		public static TransactionMechanism CreateTransactionMechanism<T,U>(string connectionString) where T:IDbConnection,new() where U:IDbTransaction
		{
			try
			{
				lock (_lockObject)
				{
					var conn = CreateConnection<T>(connectionString);
					conn.Open();

					// The connection opened above is handed to the TransactionMechanism with
					// transactions enabled, and it is not closed in this method.
					return new TransactionMechanism(conn.BeginTransaction(),conn, true);
				}
				
			}
			catch (Exception)
			{

				throw;
			}
		}

		public static TransactionMechanism CreateTransactionMechanism<T, U>(string connectionString, IsolationLevel transactionIsolationLevel) where T : IDbConnection, new() where U : IDbTransaction
		{
			try
			{
				lock (_lockObject)
				{
					var conn = CreateConnection<T>(connectionString);
					conn.Open();

					return new TransactionMechanism(conn.BeginTransaction(transactionIsolationLevel), conn, true);
				}

			}
			catch (Exception)
			{

				throw;
			}
		}

		public static T CreateConnection<T>(string connectionString) where T : IDbConnection
		{

			try
			{
				lock (_lockObject)
				{
					// T is constrained only to IDbConnection, so a type without a public
					// parameterless constructor fails here at run time with
					// MissingMethodException, not at compile time.
					T conn = Activator.CreateInstance<T>();
					conn.ConnectionString = connectionString;

					return conn;
				}

			}
			catch (Exception e)
			{

				throw e;
			}

		}

		public static T CreateCommand<T>(string commandText) where T : IDbCommand
		{
			try
			{
				lock (_lockObject)
				{
					// The same run-time failure applies to command types without a public
					// parameterless constructor.
					T cmd = Activator.CreateInstance<T>();
					cmd.CommandText = commandText;
					cmd.CommandTimeout = m_commandTimeout;
					return cmd;
				}
			}
			catch (Exception e)
			{

				throw e;
			}
		}


		public static T CreateCommand<T>() where T : IDbCommand 
		{
			try
			{
				lock (_lockObject)
				{
					T cmd = Activator.CreateInstance<T>();

					cmd.CommandTimeout = m_commandTimeout;
					return cmd;
				}
			}
			catch (Exception e)
			{

				throw e;
			}

		
		}


	}
}
