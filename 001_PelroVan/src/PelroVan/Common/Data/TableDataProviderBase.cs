using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace Pelrovan.Common.Data
{
	/// <summary>
	/// Table Data Provider Base Class
	/// </summary>
	public abstract class TableDataProviderBase:IDisposable
	{
		#region Constants and Fields

		protected IDbDataAdapter m_dataAdapter;
		protected IDbCommand m_selectCommand;
		protected IDbCommand m_updateCommand;
		protected IDbCommand m_insertCommand;
		protected IDbCommand m_deleteCommand;

		protected string m_connectionString;

		protected TransactionMechanism m_transactionMechanism;
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		public string ConnectionString
		{
			get { return m_connectionString; }
			set { m_connectionString = value; }
		}

		/// <summary>
		/// Gets or sets the transaction mechanism.
		/// </summary>
		/// <value>The transaction mechanism.</value>
		public TransactionMechanism TransactionMechanism
		{
			get { return m_transactionMechanism; }
			set { m_transactionMechanism = value; }
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the TableDataProviderBase class.
		/// </summary>
		/// <param name="connectionString"></param>
		protected TableDataProviderBase(string connectionString)
		{
			m_connectionString = connectionString; 
		}

		#endregion


		#region Protected Methods

		/// <summary>
		/// Converts to db value from an object. If the object is null, it
		/// will return DBNull. Else it will return the object itself.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected object ToDbValue(object obj)
		{
			if (obj != null)
			{
				return obj;
			}

			return DBNull.Value;
		}

		/// <summary>
		/// Converts to db value from nullable.
		/// </summary>
		/// <typeparam name="T">Type related to nullable</typeparam>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		protected object ToDbValueFromNullable<T>(object obj) where T : struct 
		{
			if (obj == null)
			{
				return DBNull.Value;
			}

			Type type = obj.GetType();

			if (type.IsGenericType && type.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
			{

				var nullableObj = (Nullable<T>)obj;

				if (nullableObj.HasValue)
				{
					System.ComponentModel.NullableConverter nullableConverter = new NullableConverter(type);
					return nullableConverter.ConvertTo(obj, typeof(T));
				}
				else
				{
					return DBNull.Value;
				}
			}

			return obj;
		}

		protected abstract DatabaseUpdateOption GetUpdateOption(string tableName, string whereClause);


		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the data from the DB
		/// </summary>
		/// <returns>DataTable</returns>
		public abstract DataTable GetData();



		/// <summary>
		/// Updates select records returning number of records successfully 
		/// updated
		/// </summary>
		/// <param name="data">The data for which the changes are to be sent</param>
		/// <param name="byChanges">if set to <c>true</c> [by changes].</param>
		/// <returns>number of records successfully updated</returns>
		public abstract int UpdateData(DataTable data, bool byChanges);

		public abstract int UpdateData(DataTable data);

		public abstract int UpdateData(DataRow[] rows);

		public abstract int UpdateData(DataRow row);



		/// <summary>
		/// Adds new set of rows with the values in the row array to the backend. 
		/// Returns the number of rows that were inserted.
		/// </summary>
		/// <param name="rows">The rows.</param>
		/// <returns></returns>
		public abstract int InsertData(DataRow[] rows);

		/// <summary>
		/// Inserts the data.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <returns></returns>
		public abstract int InsertData(DataRow row);

		/// <summary>
		/// Inserts the data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns></returns>
		public abstract int InsertData(DataTable data);

		/// <summary>
		/// Deletes select set of rows from the Database
		/// </summary>
		/// <param name="rows">The rows.</param>
		/// <returns>No of rows deleted</returns>
		public abstract int DeleteData(DataRow[] rows);


		#endregion

		#region IDisposable Members

		private bool m_disposed;

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!m_disposed)
			{
				if (disposing)
				{
					if (m_deleteCommand != null)
					{
						m_deleteCommand.Dispose();
					}

					if (m_insertCommand != null)
					{
						m_insertCommand.Dispose();
					}

					if (m_selectCommand != null)
					{
						m_selectCommand.Dispose();
					}

					if (m_updateCommand != null)
					{
						m_updateCommand.Dispose();
					}
				}

				m_disposed = true;
			}
		}

		#endregion
	}
}
