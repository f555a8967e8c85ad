using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Threading;

namespace Pelrovan.Common.Data.SqlClient
{
	/// <summary>
	/// A class for fetching data from SQL Server asynchronously.
	/// </summary>
	public class AsyncSqlExecuter : IDisposable
	{
		private SqlCommand m_sqlCommand;

		private string m_connectionString = null;

		private bool m_cancelExecution = false;

		private bool m_avoidSchemaOnly = false;

		private bool m_disposed = false;

		/// <summary>
		/// Raised each time a block of rows has been imported.
		/// </summary>
		public event EventHandler<AsyncExecuterEventArgs<int>> OnRowBlockImported = null;

		/// <summary>
		/// Raised once the max row limit has been reached.
		/// </summary>
		public event EventHandler<AsyncExecuterEventArgs<int>> OnMaxLimitReached = null;

		/// <summary>
		/// Raised when loading has finished. Returns the number of rows loaded.
		/// </summary>
		public event EventHandler<AsyncExecuterEventArgs<int>> FinishedLoading = null;

		/// <summary>
		/// Connection string that represents the connection used.
		/// </summary>
		public string ConnectionString
		{
			get { return m_connectionString; }
			set { m_connectionString = value; }
		}

		private int m_commandTimeout = 60;

		/// <summary>
		/// Command Timeout. The time in seconds to wait for the command to execute.
		/// </summary>
		public int CommandTimeout
		{
			get { return m_commandTimeout; }
			set { m_commandTimeout = value; }
		}

		/// <summary>
		/// Gets or sets execution cancellation.
		/// </summary>
		public bool CancelExecution
		{
			get { return m_cancelExecution; }
			set { m_cancelExecution = value; }
		}

		/// <summary>
		/// Gets or sets whether to skip reading the schema only in the first pass.
		/// </summary>
		public bool AvoidSchemaOnly
		{
			get { return m_avoidSchemaOnly; }
			set { m_avoidSchemaOnly = value; }
		}

		/// <summary>
		/// Initializes a new instance of the AsyncSqlExecuter class using the provided connection string
		/// to connect to Sql Server when executing statements.
		/// </summary>
		/// <param name="connectionString">A connection string containing information for connecting to Sql Server.</param>
		public AsyncSqlExecuter(string connectionString)
		{
			m_sqlCommand = ProviderFactory.CreateCommand<SqlCommand>();
			m_connectionString = connectionString;
		}

		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Clears resources (called from Dispose).
		/// </summary>
		/// <param name="disposing">True if called from 'Dispose' and thus all resources are to be freed.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.m_disposed)
			{
				// If disposing equals true, dispose all managed and unmanaged resources.
				if (disposing)
				{
					// Dispose managed resources.
					if (m_sqlCommand != null)
					{
						m_sqlCommand.Dispose();
					}
				}

				m_disposed = true;
			}
		}

		private DataTable CommonExecuter(int rowBlocks, int maxLimit)
		{
			DataTable dataTable = new DataTable();
			dataTable.Locale = CultureInfo.InvariantCulture;
			IAsyncResult ar;

			if (m_avoidSchemaOnly)
			{
				ar = m_sqlCommand.BeginExecuteReader();
			}
			else
			{
				ar = m_sqlCommand.BeginExecuteReader(CommandBehavior.SchemaOnly);
			}

			while (!ar.IsCompleted)
			{
				if (m_cancelExecution)
				{
					m_sqlCommand.Cancel();
					try
					{
						// Ends the cancelled call, so its reader does not keep the connection busy.
						m_sqlCommand.EndExecuteReader(ar).Dispose();
					}
					catch (SqlException)
					{
					}

					if (FinishedLoading != null)
					{
						FinishedLoading(this, new AsyncExecuterEventArgs<int>(0));
					}

					return dataTable;
				}

				Thread.Sleep(10);
			}

			using (SqlDataReader schemaReader = m_sqlCommand.EndExecuteReader(ar))
			{
				dataTable.Load(schemaReader);
				// Without SchemaOnly the first pass read the rows too: the second pass loads them.
				dataTable.Clear();
			}

			IAsyncResult ar2 = m_sqlCommand.BeginExecuteReader();

			while (!ar2.IsCompleted)
			{
				if (m_cancelExecution)
				{
					m_sqlCommand.Cancel();
					try
					{
						// Ends the cancelled call, so its reader does not keep the connection busy.
						m_sqlCommand.EndExecuteReader(ar2).Dispose();
					}
					catch (SqlException)
					{
					}

					if (FinishedLoading != null)
					{
						FinishedLoading(this, new AsyncExecuterEventArgs<int>(0));
					}

					return dataTable;
				}

				Thread.Sleep(10);
			}

			using (SqlDataReader dataReader = m_sqlCommand.EndExecuteReader(ar2))
			{
				object[] rowValues = new object[dataReader.VisibleFieldCount];
				int i = 0;

				while (dataReader.Read())
				{
					if (m_cancelExecution)
					{
						m_sqlCommand.Cancel();
						break;
					}

					dataReader.GetValues(rowValues);
					dataTable.LoadDataRow(rowValues, LoadOption.OverwriteChanges);
					i++;

					if (i % rowBlocks == 0 && OnRowBlockImported != null)
					{
						OnRowBlockImported(this, new AsyncExecuterEventArgs<int>(i));
					}

					if (i == maxLimit && OnMaxLimitReached != null)
					{
						OnMaxLimitReached(this, new AsyncExecuterEventArgs<int>(i));
					}
				}

				if (FinishedLoading != null)
				{
					FinishedLoading(this, new AsyncExecuterEventArgs<int>(i));
				}

				return dataTable;
			}
		}

		/// <summary>
		/// Sequentially executes a select statement against Sql Server and returns a DataTable containing all requested data.
		/// </summary>
		/// <param name="sqlStatement">A t-sql select statement to get results from.</param>
		/// <param name="timeout">The time in seconds to wait for the command to execute.</param>
		/// <param name="rowBlocks">nth rows to process.</param>
		/// <param name="maxLimit">The row max limit.</param>
		/// <returns>A DataTable containing the result from the provided statement.</returns>
		public DataTable ExecuteStatement(string sqlStatement, int timeout, int rowBlocks, int maxLimit)
		{
			try
			{
				if (Runtime.UnsafeScope<TransactionMechanism>.Current != null)
				{
					m_sqlCommand.Connection = Runtime.UnsafeScope<TransactionMechanism>.Current.DbConnection as SqlConnection;
					m_sqlCommand.Transaction = Runtime.UnsafeScope<TransactionMechanism>.Current.Transaction as SqlTransaction;

					m_sqlCommand.CommandText = sqlStatement;
					m_sqlCommand.CommandTimeout = timeout;
					return CommonExecuter(rowBlocks, maxLimit);
				}
				else
				{
					var connStrBuilder = new SqlConnectionStringBuilder(m_connectionString);
					connStrBuilder.ConnectTimeout = timeout;

					using (SqlConnection cn = ProviderFactory.CreateConnection<SqlConnection>(connStrBuilder.ToString()))
					{
						cn.Open();
						m_sqlCommand.Connection = cn;

						m_sqlCommand.CommandText = sqlStatement;
						m_sqlCommand.CommandTimeout = timeout;
						return CommonExecuter(rowBlocks, maxLimit);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Sequentially executes a select statement against Sql Server and returns a DataTable containing all requested data.
		/// </summary>
		/// <param name="sqlStatement">A t-sql select statement to get results from.</param>
		/// <param name="rowBlocks">nth rows to process.</param>
		/// <param name="maxLimit">The row max limit.</param>
		/// <returns>A DataTable containing the result from the provided statement.</returns>
		public DataTable ExecuteStatement(string sqlStatement, int rowBlocks, int maxLimit)
		{
			try
			{
				if (Runtime.UnsafeScope<TransactionMechanism>.Current != null)
				{
					m_sqlCommand.Connection = Runtime.UnsafeScope<TransactionMechanism>.Current.DbConnection as SqlConnection;
					m_sqlCommand.Transaction = Runtime.UnsafeScope<TransactionMechanism>.Current.Transaction as SqlTransaction;

					m_sqlCommand.CommandText = sqlStatement;
					m_sqlCommand.CommandTimeout = m_commandTimeout;
					return CommonExecuter(rowBlocks, maxLimit);
				}
				else
				{
					using (SqlConnection cn = ProviderFactory.CreateConnection<SqlConnection>(new SqlConnectionStringBuilder(m_connectionString).ToString()))
					{
						cn.Open();
						m_sqlCommand.Connection = cn;

						m_sqlCommand.CommandText = sqlStatement;
						m_sqlCommand.CommandTimeout = m_commandTimeout;
						return CommonExecuter(rowBlocks, maxLimit);
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Event arguments carrying data about the import progress.
		/// </summary>
		/// <typeparam name="TData">The type of data.</typeparam>
		public class AsyncExecuterEventArgs<TData> : EventArgs
		{
			private TData data;

			/// <summary>
			/// Creates an instance of this type.
			/// </summary>
			/// <param name="data">Data imported.</param>
			public AsyncExecuterEventArgs(TData data)
			{
				if (data == null)
				{
					throw new ArgumentNullException("data");
				}

				this.data = data;
			}

			/// <summary>
			/// Gets data.
			/// </summary>
			public TData Data
			{
				get { return data; }
			}

			/// <inheritdoc />
			public override string ToString()
			{
				return data.ToString();
			}
		}
	}
}
