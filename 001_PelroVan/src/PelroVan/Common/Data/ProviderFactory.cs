using System;
using System.Data;

namespace Pelrovan.Common.Data
{
	public class ProviderFactory
	{
		private static int m_commandTimeout = 180;
		private static readonly object _lockObject = new object();

		public static TransactionMechanism CreateTransactionMechanism<T,U>(string connectionString) where T:IDbConnection,new() where U:IDbTransaction
		{
			try
			{
				lock (_lockObject)
				{
					var conn = (IDbConnection)CreateConnection<T>(connectionString);
					conn.Open();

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
					var conn = (IDbConnection)CreateConnection<T>(connectionString);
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
					var conn = (IDbConnection)Activator.CreateInstance<T>();
					conn.ConnectionString = connectionString;

					return (T)conn;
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
					var cmd = (IDbCommand)Activator.CreateInstance<T>();
					cmd.CommandText = commandText;
					cmd.CommandTimeout = m_commandTimeout;
					return (T)cmd;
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
					var cmd = (IDbCommand)Activator.CreateInstance<T>();

					cmd.CommandTimeout = m_commandTimeout;
					return (T)cmd;
				}
			}
			catch (Exception e)
			{

				throw e;
			}

		
		}


	}
}
