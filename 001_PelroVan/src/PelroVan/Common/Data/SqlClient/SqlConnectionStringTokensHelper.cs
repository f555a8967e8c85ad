/*
 * Prepares names for use in SQL Server text and connection handling. EnsureSafeToken encloses a
 * token through SqlToken.EnsureEnclosed when it holds any listed character or does not start with
 * a letter. RemoveSurroundsBrackets undoes one bracket on each side. Local server aliases are
 * resolved to the name the server reports, and DataSourcesEquals compares only the Data Source of
 * two connection strings.
 */
using System;
using System.Data.SqlClient;

namespace Pelrovan.Common.Data.SqlClient
{
	public static class SqlConnectionStringTokensHelper {
		/// <summary>
		/// Any one of these characters forces enclosing in EnsureSafeToken; IsValidChar is true
		/// only for characters outside this set.
		/// </summary>
		private static char[] unsafeChars = new char[14] {
			'$',
			'<',
			'>',
			' ',
			'\\',
			'/',
			'-',
			'%',
			'#',
			'@',
			'+',
			'?',
			'!',
			'|'
		};

		public static string EnsureSafeToken(string token) {
			if (string.IsNullOrEmpty(token)) {
				return token;
			}
			bool needsEnclosing = false;
			for (int i = 0; i < unsafeChars.Length; i++) {
				if (token.IndexOf(unsafeChars[i]) > -1) {
					needsEnclosing = true;
					break;
				}
			}
			// A token with none of the listed characters is still enclosed when it does not start
			// with a letter. For example, "1stTable" is enclosed for its leading digit, and "My
			// Table" for its space.
			if (!char.IsLetter(token, 0)) {
				needsEnclosing = true;
			}
			if (needsEnclosing) {
				return SqlToken.EnsureEnclosed(token);
			}
			return token;
		}

		public static bool IsValidChar(char c) {
			return Array.IndexOf(unsafeChars, c) == -1;
		}

		public static string RemoveSurroundsBrackets(string token) {
			if (string.IsNullOrEmpty(token)) {
				return token;
			}
			// Each side is checked on its own, so "[abc" gives "abc", and at most one bracket is
			// removed per side.
			if (token.StartsWith("[")) {
				token = token.Remove(0, 1);
			}
			if (token.EndsWith("]")) {
				token = token.Remove(token.Length - 1, 1);
			}
			return token;
		}

		public static string EnsureFullyQualifiedServerName(string serverName, string masterDbConnectionString) {
			if (string.IsNullOrEmpty(serverName)) {
				serverName = "(local)";
			}
			// Any name that contains "(local)" in any case, or is exactly ".", is replaced by what
			// SqlServerInstance.GetServerName returns for the master connection string. A null or
			// empty name was set to "(local)" above, so it takes this path too. An empty result
			// throws PelroVanException.
			if (serverName.IndexOf("(local)", StringComparison.OrdinalIgnoreCase) > -1
					|| serverName.Equals(".")) {
				serverName = SqlServerInstance.GetServerName(masterDbConnectionString);
				if (string.IsNullOrEmpty(serverName)) {
					throw new PelroVanException("MS SQL Server did not return value on SELECT SERVERPROPERTY('servername'). Check and fix SQL Server installation.");
				}
			}

			return serverName;
		}

		/// <summary>
		/// Only Data Source is compared, ignoring case, so strings that differ in Initial Catalog
		/// or credentials still count as equal. A malformed string throws from the builder
		/// constructor.
		/// </summary>
		public static bool DataSourcesEquals(string connectionString1, string connectionString2) {
			SqlConnectionStringBuilder newServer = new SqlConnectionStringBuilder(connectionString1);
			SqlConnectionStringBuilder oldServer = new SqlConnectionStringBuilder(connectionString2);
			return String.Equals(newServer.DataSource,
					oldServer.DataSource, StringComparison.OrdinalIgnoreCase);
		}
	}
}
