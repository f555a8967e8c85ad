using System.Data;
using Pelrovan.Common.Core;

namespace Pelrovan.Common.Data
{
	public class TransactionMechanism
	{
		#region Fields

		#endregion Fields

		#region Constructors

		public TransactionMechanism()
		{
			TransactionEnabled = false;
		}

		public TransactionMechanism(IDbTransaction transaction, IDbConnection dbConnection, bool enableTransaction)
		{
			Transaction = transaction;
			DbConnection = dbConnection;
			TransactionEnabled = enableTransaction;
		}

		#endregion Constructors

		#region Properties

		/// <summary>
		/// Gets or sets the transaction enabled.
		/// </summary>
		/// <value>The transaction enabled.</value>
		public bool TransactionEnabled { get; set; }

		/// <summary>
		/// Holds the a reference to the transaction for current connection
		/// </summary>
		public IDbTransaction Transaction { get; set; }

		/// <summary>
		/// Gets or sets the db connection.
		/// </summary>
		/// <value>The db connection.</value>
		public IDbConnection DbConnection { get; set; }

		#endregion
	}
}
