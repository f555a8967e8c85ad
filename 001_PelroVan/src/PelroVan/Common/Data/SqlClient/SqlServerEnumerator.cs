/*
 * Lists the SQL Server instances visible on the network through SqlDataSourceEnumerator, yielding
 * ServerName, or ServerName\InstanceName for named instances, lazily as the caller enumerates.
 */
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
					var serverName = row["ServerName"].ToString();

					if (!string.IsNullOrEmpty(row["InstanceName"] as string))
						serverName += @"\" + row["InstanceName"].ToString();

					yield return serverName;
				}
			}
		}
    }
}
