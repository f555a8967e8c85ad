using System.Collections.Generic;
using System.Data.Sql;

namespace Pelrovan.Common.Data.SqlClient
{
    public static class SqlServerEnumerator
    {
		public static IEnumerable<string> GetSqlServers()
		{
			using (var table = SqlDataSourceEnumerator.Instance.GetDataSources())
			{
				foreach (System.Data.DataRow row in table.Rows)
				{
					var connectionString = row["ServerName"].ToString();

					if (!string.IsNullOrEmpty(row["InstanceName"] as string))
						connectionString += @"\" + row["InstanceName"].ToString();

					yield return connectionString;
				}
			}
		}
    }
}
