using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Pelrovan.Common.Data.SqlClient
{
	/// <summary>
	/// A collection of methods for helping out with database stuff.
	/// </summary>
	internal static class DbHelper
	{
		private static string m_namespaceName = "Pelrovan.Data.SqlServer";
		private static string m_className = "DbHelper";

		/// <summary>
		/// Executes 'sp_helpfile' to determine the physical database file paths and returns
		/// the directory of the first file in the database.
		/// </summary>
		/// <param name="connStringBldr">Connection string builder object containing connection information.</param>
		/// <returns><see cref="String"/>, the directory path or empty if not found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="connStringBldr"/> is null.</exception>
		internal static string DBFilePath(SqlConnectionStringBuilder connStringBldr)
		{
			if (connStringBldr == null)
			{
				throw new ArgumentNullException("connStringBldr");
			}

			DataTable listOfFiles = null;

			try
			{
				using (var sqlExec = new SqlExecuter(connStringBldr.ToString()))
				{
					listOfFiles = sqlExec.ExecuteStatement("sp_helpfile", CommandBehavior.Default);
				}

				if (listOfFiles.Rows.Count > 0)
				{
					return Path.GetDirectoryName(listOfFiles.Rows[0].Field<string>("filename").Trim());
				}

				return "";
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				if (listOfFiles != null)
				{
					listOfFiles.Dispose();
				}
			}
		}

		/// <summary>
		/// Deserializes a <see cref="DataSet"/> object from a XML file.
		/// </summary>
		/// <param name="filePath">Path and file name of the given xml file.</param>
		/// <returns>A deserialized <see cref="DataSet"/>.</returns>
		/// <exception cref="PelroVanException">Custom application exception.</exception>
		/// <exception cref="Exception">All other exceptions.</exception>
		internal static DataSet DeserializeToDataSet(string filePath)
		{
			try
			{
				var ds = new DataSet();
				ds.Locale = CultureInfo.InvariantCulture;
				var serializer = new XmlSerializer(typeof(DataSet));

				using (var fs = new FileStream(filePath, FileMode.Open))
				{
					using (var reader = new XmlTextReader(fs))
					{
						reader.XmlResolver = null;
						ds = (DataSet)serializer.Deserialize(reader);
					}
				}

				return ds;
			}
			catch (PelroVanException)
			{
				throw;
			}
			catch (Exception ex)
			{
				string message = "An error occurred in DeserializeToDataSet";
				throw new PelroVanException(m_namespaceName, m_className, "DeserializeToDataSet", message, ex.Message, ex);
			}
		}

		/// <summary>
		/// Retrieves the appropriate sysobjects name based on the version of the server.
		/// </summary>
		/// <param name="serverVersion">Version of the server. Retrieved from 'SELECT @@version'.</param>
		/// <returns>sysobjects name.</returns>
		internal static string GetSysObjectsName(string serverVersion)
		{
			if (serverVersion.StartsWith("8", StringComparison.OrdinalIgnoreCase))
			{
				return "dbo.sysobjects";
			}
			else
			{
				return "sys.objects";
			}
		}
	}
}
