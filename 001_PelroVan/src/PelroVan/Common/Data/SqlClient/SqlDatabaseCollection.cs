/*
 * Lists the databases of one SQL Server instance as SqlDatabase objects and lets callers reach
 * them by name. Refresh rebuilds the list from the server's database list. Each entry gets the
 * instance's connection string with Initial Catalog switched to that database. The string indexer
 * matches names case-insensitively and skips entries without a name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Pelrovan.Common.Diagnostics;

namespace Pelrovan.Common.Data.SqlClient {

	public class SqlDatabaseCollection : List<SqlDatabase> {
		
		#region private data
		private SqlServerInstance m_instance;

		#endregion

		#region properties
		internal SqlServerInstance SqlServerInstance {
			get { return m_instance; }
			set { m_instance = value; }
		}

		/// <summary>
		/// The first match wins when names repeat; a missing name throws
		/// ArgumentOutOfRangeException rather than returning null.
		/// </summary>
		public SqlDatabase this[string name] {
			get {
				if (name == null) {
					throw new ArgumentNullException(nameof(name), "The argument can not be null");
				}

				SqlDatabase db = Find(search => !string.IsNullOrEmpty(search.Name) && search.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (db == null) {
					throw new ArgumentOutOfRangeException(nameof(name), $"The collection does not contain a value with the key {name}");
				}

				return db;
			}
			set {
				if (name == null) {
					throw new ArgumentNullException(nameof(name), "The argument can not be null");
				}

				SqlDatabase db = Find(search => !string.IsNullOrEmpty(search.Name) && search.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				if (db == null) {
					throw new ArgumentOutOfRangeException(nameof(name), $"The collection does not contain a value with the key {name}");
				}
				// Replaces the item at the matched position; the new item's Name is not checked
				// against the key.
				this[IndexOf(db)] = value;
			}
		}

		#endregion

		internal SqlDatabaseCollection(SqlServerInstance instance) {
			m_instance = instance;
		}

		/// <summary>
		/// Clear runs before the server is queried, so if the fetch throws, the collection is left
		/// empty.
		/// </summary>
		public void Refresh() {
			if (m_instance == null) {
				throw new InvalidOperationException("The collection must belong to a SqlServerInstance object in order to perform a refresh");
			}

			this.Clear();
			List<String> dbs = SqlServerInstance.GetServerDatabaseList(m_instance.ConnectionString);

			SqlDatabase db;
			// One builder is reused and only Initial Catalog changes on each pass. For example,
			// "Data Source=srv;Initial Catalog=master" becomes "Data Source=srv;Initial
			// Catalog=Sales" for Sales.
			SqlConnectionStringBuilder sqlConnstr = new SqlConnectionStringBuilder(m_instance.ConnectionString);

			for (int i = 0; i < dbs.Count; i++) {
				sqlConnstr.InitialCatalog = dbs[i];
				db = SqlDatabase.Create(sqlConnstr.ConnectionString);
				this.Add(db);
			}
		}
	}
}
