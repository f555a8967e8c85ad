/*
 * Writes log objects to SQL Server tables, mapping a type to a table through LogTableAttribute and
 * its properties to columns through LogColumnAttribute. The first Write for each runtime type
 * reflects over that type and caches the column list and an INSERT statement. Updates build a
 * fresh UPDATE from the entity's changed values every time. All writes go through one lock, and
 * each statement is retried while SQL Server reports a deadlock. After a non-trace entry is
 * written to the standard message log table, its log type is pushed up to ancestor branch rows.
 * EnsureStandardLogTableExists creates that table from an embedded script.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Pelrovan.Common.Logging
{
	public sealed class SqlLogWriter : ILogWriter
	{
		/// <summary>
		/// Per-type mapping built once by ResolveReflectionInfo and then reused by every write of
		/// that type.
		/// </summary>
		private class LogObjectReflectionInfo
		{
			public string TableName
			{
				get;
				set;
			}

			public List<PropertyData> PropertyData
			{
				get;
				set;
			}

			public string SqlInsertStatement
			{
				get;
				set;
			}

			public LogObjectReflectionInfo()
			{
				this.PropertyData = new List<PropertyData>();
			}
		}

		/// <summary>
		/// One mapped column. A non-null ValueExpression is SQL text placed straight into the
		/// statement, and such a column gets no parameter.
		/// </summary>
		private class PropertyData
		{
			public PropertyInfo Property
			{
				get;
				set;
			}

			public string ColumnName
			{
				get;
				set;
			}

			public string PropertyPath
			{
				get;
				set;
			}

			public bool IsKeyColumn
			{
				get;
				set;
			}

			public string ValueExpression
			{
				get;
				set;
			}

			public PropertyData(PropertyInfo property, string columnName, string propertyPath, bool isKeyColumn, string valueExpression)
			{
				this.Property = property;
				this.ColumnName = columnName;
				this.PropertyPath = propertyPath;
				this.IsKeyColumn = isKeyColumn;
				this.ValueExpression = valueExpression;
			}
		}

		/// <summary>
		/// Fallback retry count, used when the app setting is missing or is not an integer.
		/// </summary>
		private const int DeadlockRetryCount = 100;

		private string _dbConnectionString;

		/// <summary>
		/// Keyed by the entity's runtime type. It is read and filled only inside the lock in Write.
		/// </summary>
		private Dictionary<Type, SqlLogWriter.LogObjectReflectionInfo> _reflectionInfo;

		private object _lockObj = new object();

		/// <summary>
		/// The constructor always overwrites this value: with the parsed app setting, or with 100
		/// when parsing fails. A setting of 0 means one attempt and no retries.
		/// </summary>
		private int _deadlockRetryCount = 10;

		public SqlLogWriter(string dbConnectionString)
		{
			this._dbConnectionString = dbConnectionString;
			this._reflectionInfo = new Dictionary<Type, SqlLogWriter.LogObjectReflectionInfo>();
			if (!int.TryParse(ConfigurationManager.AppSettings["SqlLogWriter_DeadlockRetryCount"], out this._deadlockRetryCount))
			{
				this._deadlockRetryCount = DeadlockRetryCount;
			}
		}

		/// <summary>
		/// Looks for a base table, not a view, with the standard name. If none exists, it runs the
		/// embedded script as one batch on the same command and connection. A missing resource
		/// stream makes the StreamReader constructor throw.
		/// </summary>
		public void EnsureStandardLogTableExists()
		{
			using (SqlConnection sqlConnection = new SqlConnection(this._dbConnectionString))
			{
				sqlConnection.Open();
				using (SqlCommand sqlCommand = new SqlCommand(string.Format("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '{0}' AND table_type <> 'VIEW'", LogTableNames.StandardMessageLogTableName), sqlConnection))
				{
					sqlCommand.CommandTimeout = 120;
					object existingTableName = sqlCommand.ExecuteScalar();
					// ExecuteScalar gives null when the query returns no row.
					if (existingTableName == null || existingTableName == DBNull.Value)
					{
						using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Pelrovan.Common.Logging.LogWriters.DefaultLogTableScript.txt"))
						{
							using (StreamReader streamReader = new StreamReader(manifestResourceStream))
							{
								sqlCommand.CommandText = streamReader.ReadToEnd();
								sqlCommand.ExecuteNonQuery();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Trace entries are skipped. If reading LogType throws, the entry is written anyway.
		/// </summary>
		public void Write(LogObjectBase logEntity)
		{
			try
			{
				if (logEntity.LogType == LogType.Trace)
				{
					return;
				}
			}
			catch
			{
			}
			// Serializes cache access and the database work, retries included, across every caller
			// of this instance.
			lock (this._lockObj)
			{
				Type logEntityType = logEntity.GetType();
				SqlLogWriter.LogObjectReflectionInfo info;
				if (!this._reflectionInfo.TryGetValue(logEntityType, out info))
				{
					// Throws ArgumentException when the type has no LogTableAttribute. Nothing is
					// cached in that case, so every later write of that type fails the same way.
					info = this.ResolveReflectionInfo(logEntity, logEntityType);
					this._reflectionInfo.Add(logEntityType, info);
				}
				this.WriteImpl(logEntity, info, logEntityType);
			}
		}

		/// <summary>
		/// Opens a new connection for each entry. Inserts use the cached statement; updates are
		/// rebuilt because the set of changed columns differs from call to call.
		/// </summary>
		private void WriteImpl(LogObjectBase logEntity, SqlLogWriter.LogObjectReflectionInfo info, Type logEntityType)
		{
			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(this._dbConnectionString))
				{
					sqlConnection.Open();
					string commandText = logEntity.IsUpdate
						? this.BuildSqlUpdateStatement(logEntity, info)
						: info.SqlInsertStatement;
					using (SqlCommand sqlCommand = new SqlCommand(commandText, sqlConnection))
					{
						sqlCommand.CommandTimeout = 120;
						// Parameters are added for every parameter-bound mapped column, whatever
						// subset the UPDATE actually names.
						SqlLogWriter.BuildUpSqlParameters(sqlCommand, logEntity, info, logEntityType);
						this.ExecuteWithDeadlockRetry(sqlCommand);
						// Reached only after the statement succeeds, so a failed update keeps its
						// pending changed values for the next attempt.
						logEntity.ClearUpdatedValues();
					}
					bool isMessageLogTable = string.Equals(info.TableName, LogTableNames.StandardMessageLogTableName, StringComparison.OrdinalIgnoreCase);
					if (logEntity.IsUpdate)
					{
						// For updates, propagation happens only when the log type changed since
						// the last write. The flag is reset before the ancestor update runs, so an
						// exception there does not repeat the propagation on the next write.
						if (logEntity.IsLogTypeChangedSinceLastWrite && logEntity.LogType > LogType.Trace && isMessageLogTable)
						{
							logEntity.IsLogTypeChangedSinceLastWrite = false;
							this.UpdateAncestorLogTypes(logEntity, sqlConnection);
						}
					}
					else if (logEntity.LogType > LogType.Trace && isMessageLogTable)
					{
						this.UpdateAncestorLogTypes(logEntity, sqlConnection);
					}
				}
			}
			catch (Exception ex)
			{
				// Every failure, including running out of deadlock retries, comes out as a plain
				// Exception that wraps the original.
				throw new Exception("Unable to write to Log table." + ex.Message, ex);
			}
		}

		/// <summary>
		/// Allows one attempt plus up to _deadlockRetryCount retries, with no delay between them.
		/// With a count of 2, three deadlocked attempts end in the exception below.
		/// </summary>
		private void ExecuteWithDeadlockRetry(SqlCommand command)
		{
			int retries = 0;
			bool executed;
			while (!(executed = SqlLogWriter.TryExecute(command)) && retries < this._deadlockRetryCount)
			{
				retries++;
			}
			if (!executed)
			{
				throw new Exception(string.Format("Unable to update Log Table. Deadlock occurred. Try setting the SqlLogWriter_DeadlockRetryCount app setting to a higher value and / or truncate the log table ('{0}').", LogTableNames.StandardMessageLogTableName));
			}
		}

		/// <summary>
		/// A deadlock is recognized only by the word "deadlock" in the exception message, compared
		/// without case; every other error is rethrown at once.
		/// </summary>
		private static bool TryExecute(SqlCommand command)
		{
			try
			{
				command.ExecuteNonQuery();
				return true;
			}
			catch (Exception ex)
			{
				if (ex.Message != null && ex.Message.IndexOf("deadlock", StringComparison.OrdinalIgnoreCase) > -1)
				{
					return false;
				}
				throw;
			}
		}

		private void UpdateAncestorLogTypes(LogObjectBase logEntity, SqlConnection connection)
		{
			using (SqlCommand sqlCommand = new SqlCommand(SqlLogWriter.GetUpdateAncestorLogTypeScript(), connection))
			{
				sqlCommand.CommandTimeout = 120;
				// A null Id is sent as an empty string, which matches no row the query can start
				// from, so nothing is updated.
				sqlCommand.Parameters.AddWithValue("@Id", logEntity.Id ?? string.Empty);
				this.ExecuteWithDeadlockRetry(sqlCommand);
			}
		}

		private static string GetUpdateAncestorLogTypeScript()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendLine("DECLARE @TMP TABLE (Id nvarchar(50),ParentId nvarchar(50),LogType int);");
			stringBuilder.Append("WITH MLog(Id,ParentId, LogType) AS (");
			stringBuilder.Append(" SELECT l.Id, l.ParentId, l.LogType ");
			stringBuilder.AppendFormat("\tFROM [dbo].[{0}] l WITH(NOLOCK)", LogTableNames.StandardMessageLogTableName);
			stringBuilder.Append(" WHERE l.Id = @Id ");
			stringBuilder.Append(" UNION ALL ");
			stringBuilder.AppendFormat(" SELECT a.Id, a.ParentId, d.LogType FROM [dbo].[{0}] a WITH(NOLOCK) ", LogTableNames.StandardMessageLogTableName);
			stringBuilder.Append(" INNER JOIN MLog d ON a.Id = d.ParentId ");
			stringBuilder.AppendFormat(" WHERE a.LogType < d.LogType AND a.LogItemType = '{0}' )", LogItemTypes.LogItemType_Branch);
			stringBuilder.AppendLine();
			stringBuilder.AppendLine("INSERT INTO @TMP (Id, ParentId, LogType) SELECT * FROM MLog");
			stringBuilder.Append(" UPDATE lg WITH(ROWLOCK) SET lg.LogType = m.LogType, lg.LastChanged = getdate() ");
			stringBuilder.AppendFormat(" FROM [dbo].[{0}] lg ", LogTableNames.StandardMessageLogTableName);
			stringBuilder.Append(" JOIN @TMP m ON lg.Id = m.Id ");
			stringBuilder.Append(" WHERE m.Id <> @Id");
			stringBuilder.AppendLine();
			return stringBuilder.ToString();
		}

		private static void BuildUpSqlParameters(SqlCommand command, LogObjectBase logEntity, LogObjectReflectionInfo info, Type logEntityType)
		{
			command.Parameters.Clear();
			foreach (SqlLogWriter.PropertyData propertyData in info.PropertyData)
			{
				if (propertyData.ValueExpression == null)
				{
					command.Parameters.Add(new SqlParameter("@" + Regex.Replace(propertyData.ColumnName, "\\[|\\]|\\s+", ""), SqlLogWriter.ToDbValue(propertyData.Property.GetValue(logEntity, null))));
				}
			}
		}

		/// <summary>
		/// Only the first LogTableAttribute and the first LogColumnAttribute on each property are
		/// used, inherited ones included. Properties without a LogColumnAttribute are never
		/// written.
		/// </summary>
		private SqlLogWriter.LogObjectReflectionInfo ResolveReflectionInfo(LogObjectBase logEntity, Type logEntityType)
		{
			object[] tableAttributes = logEntityType.GetCustomAttributes(typeof(LogTableAttribute), true);
			if (tableAttributes.Length == 0)
			{
				throw new ArgumentException("The log entity type does not have LogTableAttribute defined. SqlLogWriter cannot process the request");
			}
			SqlLogWriter.LogObjectReflectionInfo logObjectReflectionInfo = new SqlLogWriter.LogObjectReflectionInfo();
			LogTableAttribute logTableAttribute = (LogTableAttribute)tableAttributes[0];
			logObjectReflectionInfo.TableName = logTableAttribute.TableName;
			PropertyInfo[] properties = logEntityType.GetProperties();
			for (int i = 0; i < properties.Length; i++)
			{
				PropertyInfo propertyInfo = properties[i];
				object[] columnAttributes = propertyInfo.GetCustomAttributes(typeof(LogColumnAttribute), true);
				if (columnAttributes.Length != 0)
				{
					LogColumnAttribute logColumnAttribute = (LogColumnAttribute)columnAttributes[0];
					logObjectReflectionInfo.PropertyData.Add(new SqlLogWriter.PropertyData(propertyInfo, logColumnAttribute.ColumnName, logColumnAttribute.PropertyPath, logColumnAttribute.IsKey, logColumnAttribute.ValueExpression));
				}
			}
			logObjectReflectionInfo.SqlInsertStatement = this.BuildSqlInsertStatement(logEntity, logObjectReflectionInfo);
			return logObjectReflectionInfo;
		}

		private string BuildSqlInsertStatement(LogObjectBase logEntity, SqlLogWriter.LogObjectReflectionInfo reflectionInfo)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("INSERT INTO {0} (", reflectionInfo.TableName);
			foreach (SqlLogWriter.PropertyData column in reflectionInfo.PropertyData)
			{
				stringBuilder.AppendFormat("{0},", column.ColumnName);
			}
			stringBuilder.Remove(stringBuilder.Length - 1, 1);
			stringBuilder.Append(") VALUES(");
			foreach (SqlLogWriter.PropertyData column in reflectionInfo.PropertyData)
			{
				if (column.ValueExpression == null)
				{
					stringBuilder.AppendFormat("@{0},", Regex.Replace(column.ColumnName, "\\[|\\]|\\s+", ""));
				}
				else
				{
					stringBuilder.AppendFormat("{0},", column.ValueExpression);
				}
			}
			stringBuilder.Remove(stringBuilder.Length - 1, 1);
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}

		private string BuildSqlUpdateStatement(LogObjectBase logEntity, SqlLogWriter.LogObjectReflectionInfo reflectionInfo)
		{
			List<SqlLogWriter.PropertyData> keyColumns = reflectionInfo.PropertyData.Where((SqlLogWriter.PropertyData c) => c.IsKeyColumn).ToList<SqlLogWriter.PropertyData>();
			if (keyColumns.Count == 0)
			{
				throw new Exception("No PK columns defined");
			}
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("UPDATE {0} WITH(ROWLOCK) SET ", reflectionInfo.TableName);
			Dictionary<string, object> updatedValues = logEntity.GetUpdatedValues();
			foreach (SqlLogWriter.PropertyData column in reflectionInfo.PropertyData.Where((SqlLogWriter.PropertyData c) => !c.IsKeyColumn))
			{
				if (column.ValueExpression == null)
				{
					if (updatedValues.ContainsKey(column.Property.Name))
					{
						// The CASE lets an update raise a stored log type but never lower it. The
						// match is on the exact bracketed name "[LogType]", compared without case.
						if (string.Equals(column.ColumnName, "[LogType]", StringComparison.OrdinalIgnoreCase))
						{
							stringBuilder.AppendFormat("{0} = (CASE WHEN @{1} > {0} THEN @{1} ELSE {0} END),", column.ColumnName, Regex.Replace(column.ColumnName, "\\[|\\]|\\s+", ""));
						}
						else
						{
							stringBuilder.AppendFormat("{0} = @{1},", column.ColumnName, Regex.Replace(column.ColumnName, "\\[|\\]|\\s+", ""));
						}
					}
				}
				else
				{
					stringBuilder.AppendFormat("{0} = {1},", column.ColumnName, column.ValueExpression);
				}
			}
			stringBuilder.Length -= 1;
			stringBuilder.AppendFormat(" WHERE ", new object[0]);
			foreach (SqlLogWriter.PropertyData keyColumn in keyColumns)
			{
				stringBuilder.AppendFormat("({0} = @{1}) AND ", keyColumn.ColumnName, Regex.Replace(keyColumn.ColumnName, "\\[|\\]|\\s+", ""));
			}
			// Each key condition ends in " AND "; cutting four characters drops "AND " and leaves
			// a trailing space.
			stringBuilder.Length -= 4;
			return stringBuilder.ToString();
		}

		private static object ToDbValue(object value)
		{
			// A SqlParameter whose Value is null counts as not supplied, so null becomes
			// DBNull.Value.
			if (value == null)
			{
				return DBNull.Value;
			}
			return value;
		}
	}
}
