/*
 * Classifies and compares SQL Server data type strings, and builds CAST expressions between them.
 * The static constructor fills two lookup tables before any method runs: a set of types that take
 * a length or precision in parentheses, and a map from each source type to the target types it
 * cannot be cast to. The Is* methods test a type string on its own. GetDataTypeNameImpl strips a
 * "(...)" suffix, so CanCastBetweenSafely can look up bare names in CanCastBetween and then, if
 * asked, compare the parenthesized precisions through HasHigherOrEqualPrecision. GetCastSyntax
 * uses the parameterized set to decide whether a length goes into the generated CAST.
 */
using System;
using System.Collections.Generic;

namespace Pelrovan.Common.Data.SqlClient
{
    public static class SqlDataTypeHelper
    {
        /// <summary>
        /// Runs once before the first member of the class is used, so both lookup fields are
        /// populated before any method reads them.
        /// </summary>
        static SqlDataTypeHelper()
        {
            // Lowercase names of types whose declarations carry a length, precision or scale in
            // parentheses. The set uses the default case-sensitive comparer, so every lookup
            // lowercases its input first.
            _parameterizedDataTypes = new HashSet<string>
            {
                "binary",
                "char",
                "datetime2",
                "datetimeoffset",
                "decimal",
                "nchar",
                "nvarchar",
                "numeric",
                "time",
                "varbinary",
                "varchar",
            };

            // Keyed by lowercase source type; each value lists lowercase target types that
            // CanCastBetween rejects. A source type that is not a key is treated as castable to
            // anything. Keys must be unique, because the dictionary initializer throws on a
            // repeated key.
            _uncastable = new Dictionary<string, HashSet<string>>
            {
                { "binary", new HashSet<string> { "float", "real", "ntext", "text" } },
                { "varbinary", new HashSet<string> { "float", "real", "ntext", "text" } },

                { "nchar", new HashSet<string> { "image" } },
                { "nvarchar", new HashSet<string> { "image" } },

                { "datetime", new HashSet<string> { "uniqueidentifier", "image", "ntext", "text", "xml", "hierarchyid" } },
                { "smalldatetime", new HashSet<string> { "uniqueidentifier", "image", "ntext", "text", "xml", "hierarchyid" } },

                {
                    "date",
                    new HashSet<string>
                    {
                        "time", "decimal", "numeric", "float", "real", "bigint", "smallint", "tinyint", "money", "smallmoney", "bit", "money", "timestamp", "uniqueidentifier",
                        "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "time",
                    new HashSet<string>
                    {
                        "date", "decimal", "numeric", "float", "real", "bigint", "smallint", "tinyint", "money", "smallmoney", "bit", "money", "timestamp", "uniqueidentifier",
                        "image", "ntext", "text", "hierarchyid"
                    }
                },

                {
                    "datetimeoffset",
                    new HashSet<string>
                    {
                        "decimal", "numeric", "float", "real", "bigint", "smallint", "tinyint", "money", "smallmoney", "bit", "money", "timestamp", "uniqueidentifier", "image",
                        "ntext", "text", "hierarchyid"
                    }
                },

                {
                    "datetime2",
                    new HashSet<string>
                    {
                        "decimal", "numeric", "float", "real", "bigint", "smallint", "tinyint", "money", "smallmoney", "bit", "money", "timestamp", "uniqueidentifier", "image",
                        "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "decimal",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "numeric",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "float",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "timestamp", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "real",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "timestamp", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "bigint",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "int",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "smallint",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "tinyint",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "money",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "smallmoney",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "bit",
                    new HashSet<string>
                    {
                        "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "timestamp",
                    new HashSet<string>
                    {
                        "nchar", "nvarchar", "date", "time", "datetimeoffset", "datetime2", "uniqueidentifier", "float", "real", "image", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "uniqueidentifier",
                    new HashSet<string>
                    {
                        "datetime", "smalldatetime", "date", "time", "decimal", "numeric", "float", "real", "bigint", "smallint", "tinyint", "money", "smallmoney", "bit", "money", "timestamp", "image", "ntext","text", "hierarchyid"
                    }
                },
                {
                    "image",
                    new HashSet<string>
                    {
                        "char", "nvarchar", "nchar", "varchar", "datetime", "smalldatetime", "date", "time", "decimal", "numeric", "float", "real", "bigint", "smallint", "tinyint", "money", "smallmoney", "bit", "money", "uniqueidentifier", "ntext", "text", "hierarchyid"
                    }
                },
                {
                    "ntext",
                    new HashSet<string>
                    {
                        "binary",  "varbinary",  "datetime", "smalldatetime", "date", "time", "decimal", "numeric", "float", "real", "bigint", "smallint", "tinyint", "money", "smallmoney", "bit", "money", "uniqueidentifier", "image", "hierarchyid"
                    }
                },
                {
                    "text",
                    new HashSet<string>
                    {
                        "binary",  "varbinary", "datetime", "smalldatetime", "date", "time", "decimal", "numeric", "float", "real", "bigint", "smallint", "tinyint", "money", "smallmoney", "bit", "money", "uniqueidentifier", "image", "hierarchyid"
                    }
                },
            };
        }

        /// <summary>
        /// Matches case-insensitive substrings rather than whole names, so decorated forms such as
        /// "nvarchar(50)" or "VARCHAR(MAX)" still count as text.
        /// </summary>
        public static bool IsDataTypeText(string dataType)
        {
            // A null, empty or blank type returns false here instead of letting IndexOf throw on
            // null.
            if (String.IsNullOrWhiteSpace(dataType))
            {
                return false;
            }

            return dataType.IndexOf("nvarchar", StringComparison.OrdinalIgnoreCase) > -1
                || dataType.IndexOf("text", StringComparison.OrdinalIgnoreCase) > -1
                || dataType.IndexOf("varchar", StringComparison.OrdinalIgnoreCase) > -1
                || dataType.IndexOf("char", StringComparison.OrdinalIgnoreCase) > -1
                || dataType.IndexOf("nchar", StringComparison.OrdinalIgnoreCase) > -1;
        }

        public static bool IsDataTypeInteger(string dataType)
        {
            // This guard keeps null and blank input away from the EqualsAny extension call below.
            if (String.IsNullOrWhiteSpace(dataType))
            {
                return false;
            }

            return dataType.EqualsAny(StringComparison.OrdinalIgnoreCase, "int", "tinyint", "smallint", "bigint");
        }

        public static bool IsDataTypeFloatingPoint(string dataType)
        {
            if (String.IsNullOrWhiteSpace(dataType))
            {
                return false;
            }

            // Decimal and numeric are matched as substrings so that forms with precision, such as
            // "decimal(10,2)", qualify. Money, float and real must match the whole string,
            // ignoring case.
            return dataType.IndexOf("decimal", StringComparison.OrdinalIgnoreCase) > -1
                || dataType.IndexOf("numeric", StringComparison.OrdinalIgnoreCase) > -1
                || String.Equals(dataType, "money", StringComparison.OrdinalIgnoreCase)
                || String.Equals(dataType, "float", StringComparison.OrdinalIgnoreCase)
                || String.Equals(dataType, "real", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsDataTypeDateTime(string dataType)
        {
            if (String.IsNullOrWhiteSpace(dataType))
            {
                return false;
            }

            // Substring matches ignoring case, so "date", "datetime2(7)", "time(3)" and
            // "datetimeoffset" all return true.
            return dataType.IndexOf("datetime", StringComparison.OrdinalIgnoreCase) > -1
                || dataType.IndexOf("time", StringComparison.OrdinalIgnoreCase) > -1
                || dataType.IndexOf("date", StringComparison.OrdinalIgnoreCase) > -1;
        }

        public static bool IsDataTypeBit(string dataType)
        {
            if (String.IsNullOrWhiteSpace(dataType))
            {
                return false;
            }

            // Whole-string match ignoring case. Unlike the other checks, "bit" with any suffix
            // does not qualify.
            return String.Equals(dataType, "bit", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsDataTypeParameterized(string dataType)
        {
            // There is no null guard, so a null dataType throws here. The input should be a bare
            // name: "varchar(50)" is not in the set and returns false.
            string normalized = dataType.ToLower();
            return _parameterizedDataTypes.Contains(normalized);
        }

        public static string GetDataTypeName(string dataType)
        {
            int _;
            // The precision index is not needed by this caller, so it goes to a throwaway
            // variable.
            return GetDataTypeNameImpl(dataType, out _);
        }

        public static bool DataTypeNamesEquals(string dataType1, string dataType2)
        {
            // Both calls write to the same out variable because only the names are compared. For
            // example, "decimal(10,2)" and "DECIMAL" both yield "decimal" and compare equal.
            int precisionIndex;
            string dataTypeName1 = GetDataTypeNameImpl(dataType1, out precisionIndex);
            string dataTypeName2 = GetDataTypeNameImpl(dataType2, out precisionIndex);

            return String.Equals(dataTypeName1, dataTypeName2, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetDataTypeNameImpl(string dataType, out int precisionIndex)
        {
            // Returns everything before the first "(" and reports where it was found, or -1 when
            // there is none. For example, "decimal(10,2)" gives "decimal" with index 7, and "int"
            // gives "int" with index -1. A null dataType throws.
            precisionIndex = dataType.IndexOf("(");

            if (precisionIndex > -1)
            {
                return dataType.Substring(0, precisionIndex);
            }

            return dataType;
        }

        /// <summary>
        /// Applies the name-level cast table first, then optionally checks that the target's
        /// declared size can hold the source's.
        /// </summary>
        public static bool CanCastBetweenSafely(string dataTypeFrom, string dataTypeTo, bool checkPrecision)
        {
            int fromPrecisionIndex;
            string dataTypeNameFrom = GetDataTypeNameImpl(dataTypeFrom, out fromPrecisionIndex);

            int toPrecisionIndex;
            string dataTypeNameTo = GetDataTypeNameImpl(dataTypeTo, out toPrecisionIndex);

            if (CanCastBetween(dataTypeNameFrom, dataTypeNameTo) == false)
            {
                return false;
            }

            // Precision is compared only when checkPrecision is set and both types carry
            // parentheses; otherwise a passing name check is enough. Each Substring keeps its
            // "(...)" part. For example, "varchar(50)" to "varchar(100)" passes "(50)" and
            // "(100)", which succeeds because 100 >= 50.
            return !checkPrecision || fromPrecisionIndex <= -1 || toPrecisionIndex <= -1
                    ? true
                    : HasHigherOrEqualPrecision(dataTypeFrom.Substring(fromPrecisionIndex), dataTypeTo.Substring(toPrecisionIndex));
        }

        /// <summary>
        /// Returns true when the target precision is at least the source's. A target of MAX or -1
        /// accepts any source, and a source of MAX or -1 fails against any finite target.
        /// </summary>
        private static bool HasHigherOrEqualPrecision(string fromPrecision, string toPrecision)
        {
            //remove parantheses for easier parsing
            fromPrecision = fromPrecision.Replace("(", "").Replace(")", "");
            toPrecision = toPrecision.Replace("(", "").Replace(")", "");

            // Splitting on commas turns "10,2" into precision and scale tokens. RemoveEmptyEntries
            // means "()" yields no tokens.
            string[] fromPrecisionTokens = fromPrecision.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] toPrecisionTokens = toPrecision.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Mixed shapes such as "(10)" against "(10,2)" cannot be compared and throw. The
            // message shows the precisions with their parentheses already removed.
            if (fromPrecisionTokens.Length != toPrecisionTokens.Length)
            {
                throw new ArgumentException(String.Format("Cannot compare sql data type precisions {0} and {1}", fromPrecision, toPrecision));
            }

            //zero tokens, both have default precision
            if (toPrecisionTokens.Length == 0)
            {
                return true;
            }

            string fromTrimmed = fromPrecisionTokens[0].Trim();
            string toTrimmed = toPrecisionTokens[0].Trim();

            // The target is checked before the source, so MAX to MAX returns true here.
            if (String.Equals(toTrimmed, "MAX", StringComparison.OrdinalIgnoreCase) || String.Equals(toTrimmed, "-1"))
            {
                return true;
            }

            if (String.Equals(fromTrimmed, "MAX", StringComparison.OrdinalIgnoreCase) || String.Equals(fromTrimmed, "-1"))
            {
                return false;
            }

            // Throws InvalidCastException if a first token is not an integer, for example "(abc)".
            bool oneTokenCheck = IsPrecisionTokenGreaterThanOrEqual(fromPrecision, toPrecision, fromTrimmed, toTrimmed);
            if (oneTokenCheck == false)
            {
                return false;
            }

            //second token exists, must check it as well, and the digits left of the point too
            if (toPrecisionTokens.Length > 1)
            {
                // For precision and scale, the target's scale must be at least the source's, and
                // so must its digits left of the point. For example, decimal(10,2) to
                // decimal(12,3) gives 3 >= 2 and 9 >= 8, so true; decimal(10,2) to decimal(10,4)
                // gives 6 >= 8, so false. int.Parse tolerates the untrimmed second token's
                // surrounding spaces.
                return IsPrecisionTokenGreaterThanOrEqual(fromPrecision, toPrecision, fromPrecisionTokens[1].Trim(), toPrecisionTokens[1].Trim())
                    && int.Parse(toTrimmed) - int.Parse(toPrecisionTokens[1]) >= int.Parse(fromTrimmed) - int.Parse(fromPrecisionTokens[1]);
            }

            return oneTokenCheck;
        }

        /// <summary>
        /// The target token is parsed before the source, so when both are invalid the exception
        /// names the target precision. Equal values count as greater-or-equal.
        /// </summary>
        private static bool IsPrecisionTokenGreaterThanOrEqual(string fromPrecision, string toPrecision, string from, string to)
        {
            int toParsed;
            if (int.TryParse(to, out toParsed) == false)
            {
                throw new InvalidCastException(String.Format("Cannot evaluate sql data type precision {0}", toPrecision));
            }

            int fromParsed;
            if (int.TryParse(from, out fromParsed) == false)
            {
                throw new InvalidCastException(String.Format("Cannot evaluate sql data type precision {0}", fromPrecision));
            }

            if (toParsed < fromParsed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects bare names, as CanCastBetweenSafely passes them. Lookup lowercases both sides,
        /// so "DateTime" to "XML" matches the table. Any pair not listed, including unknown source
        /// types, returns true. A null argument throws.
        /// </summary>
        public static bool CanCastBetween(string dataTypeFrom, string dataTypeTo)
        {
            string fromLower = dataTypeFrom.ToLowerInvariant();
            HashSet<string> invalidTargetTypesDeclarations;
            if (_uncastable.TryGetValue(fromLower, out invalidTargetTypesDeclarations) && invalidTargetTypesDeclarations != null && invalidTargetTypesDeclarations.Contains(dataTypeTo.ToLowerInvariant()))
            {
                return false;
            }

            return true;
        }

        public static string GetCastSyntax(string fromColumn, string toDataType, string length)
        {
            // The column is wrapped in square brackets below, so each "]" inside the name is
            // doubled. A null column becomes an empty name instead of throwing.
            string escapedColumn = (fromColumn ?? String.Empty).Replace("]", "]]");
            // A length is emitted only for parameterized target types with a non-blank length. For
            // example, "int" with "10" yields "CAST([col] AS int)".
            if (_parameterizedDataTypes.Contains(toDataType.ToLowerInvariant()) && !String.IsNullOrWhiteSpace(length))
            {
                // -1 is rewritten as the MAX keyword. For example, ("a]b", "varchar", "-1")
                // produces "CAST([a]]b] AS varchar(MAX))".
                if (String.Equals(length, "-1"))
                {
                    length = "MAX";
                }
                return "CAST([" + escapedColumn + "] AS " + toDataType + "(" + length + "))";
            }
            else
            {
                return "CAST([" + escapedColumn + "] AS " + toDataType + ")";
            }
        }

        /// <summary>
        /// Read-only after the static constructor. It is accessed only through CanCastBetween.
        /// </summary>
        private static Dictionary<string, HashSet<string>> _uncastable;
        /// <summary>
        /// Read by IsDataTypeParameterized and GetCastSyntax. It holds lowercase names only.
        /// </summary>
        private static HashSet<string> _parameterizedDataTypes;
    }
}
