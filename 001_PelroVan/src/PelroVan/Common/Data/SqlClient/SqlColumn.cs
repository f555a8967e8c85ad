/*
 * Holds the metadata of one SQL Server column and renders its type as text for T-SQL, optionally
 * in brackets. GetLength and GetDataTypeAndLength check the size facets in the same order:
 * character length, then datetime precision, then precision with scale, then precision alone. The
 * first facet that has a value decides the output. The collation checks report whether a type is
 * one of the character types.
 */
using System;

namespace Pelrovan.Common.Data.SqlClient {
	public class SqlColumn {
		public string Name { get; set; }
		public string DataType { get; set; }
		public int? CharMaxLength { get; set; }
		public int? NumericPrecision { get; set; }
		public int? NumericScale { get; set; }
		public int? DateTimePrecision { get; set; }
		public bool IsPrimaryKey { get; set; }
		public bool IsNullable { get; set; }

		public string OwnerTable { get; set; }
		public string Database { get; set; }
		public string DefaultValue { get; set; }
		public bool IsIdentity { get; set; }

		public SqlColumn() {
		}

		public SqlColumn(string name, string dataType) {
			Name = name;
			DataType = dataType;
		}

		/// <summary>
		/// Returns only the facet text, without parentheses or the type name. For example,
		/// CharMaxLength -1 gives "MAX", precision 18 with scale 2 gives "18,2", and a column with
		/// no facets gives an empty string.
		/// </summary>
		public string GetLength() {
			if (CharMaxLength.HasValue) {
				return CharMaxLength.Value == -1 ? "MAX" : CharMaxLength.Value.ToString();
			}
			if (DateTimePrecision.HasValue) {
				return DateTimePrecision.Value.ToString();
			}
			if (NumericPrecision.HasValue && NumericScale.HasValue) {
				return NumericPrecision.Value + "," + NumericScale.Value;
			}
			if (NumericPrecision.HasValue) {
				return NumericPrecision.Value.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Types that SqlDataTypeHelper does not treat as parameterized come back bare even if
		/// facets are set. Otherwise varchar with CharMaxLength 50 gives "[varchar](50)", and
		/// decimal with precision 18 and scale 2 gives "[decimal](18,2)".
		/// </summary>
		public string GetDataTypeAndLength(bool bracketEncloseDataType = true) {
			if (!SqlDataTypeHelper.IsDataTypeParameterized(this.DataType)) {
				return GetDataType(bracketEncloseDataType);
			}

			if (CharMaxLength.HasValue) {
				return CharMaxLength.Value == -1
						? GetDataType(bracketEncloseDataType) + "(MAX)"
						: GetDataType(bracketEncloseDataType) + "(" + CharMaxLength.Value + ")";
			}

			if (DateTimePrecision.HasValue) {
				return GetDataType(bracketEncloseDataType) + "(" + DateTimePrecision.Value + ")";
			}

			if (NumericPrecision.HasValue && NumericScale.HasValue) {
				return GetDataType(bracketEncloseDataType) + "(" + NumericPrecision.Value + "," + NumericScale.Value + ")";
			}
			if (NumericPrecision.HasValue) {
				return GetDataType(bracketEncloseDataType) + "(" + NumericPrecision.Value + ")";
			}
			
			// A parameterized type with no facet set falls back to the bare name, with no empty
			// parentheses.
			return GetDataType(bracketEncloseDataType);
		}

		private string GetDataType(bool bracketEnclosed) {
			return bracketEnclosed ? "[" + this.DataType + "]" : this.DataType;
		}

		public bool CanApplyDatabaseDefaultCollation() {
			return CanApplyDatabaseDefaultCollation(this.DataType);
		}

		/// <summary>
		/// Compares case-insensitively against the six character types, so "NVARCHAR" gives true
		/// and "int" gives false; null throws ArgumentNullException.
		/// </summary>
		public static bool CanApplyDatabaseDefaultCollation(string columnDataType) {
			if (null == columnDataType)
				throw new System.ArgumentNullException("columnDataType");

			return
				columnDataType.EqualsAny(System.StringComparison.OrdinalIgnoreCase,
					new string[] { "char", "varchar", "text", "nchar", "nvarchar", "ntext" });
		}

		public static bool CanApplyDatabaseDefaultCollation(SqlColumn column) {
			return CanApplyDatabaseDefaultCollation(column.DataType);
		}
	}
}
