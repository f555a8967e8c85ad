// Stand-in for SQL Server (see SqlTranslator.cs): the rules the library's data and logging calls
// need beyond the base set: INFORMATION_SCHEMA columns with precision and the primary key views,
// COLUMNPROPERTY IsIdentity, table hints, table variables, a CTE feeding an INSERT, UPDATE with an
// alias and a join, and catalog columns typed as SQL Server types them. Registered by Program.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    internal static class DataRules
    {
        /// <summary>An optional database prefix ("db." or "[db].") of a catalog view.</summary>
        private const string Catalog = @"(?<![\w\].])(?:(?:\[(?<name>[^\]]+)\]|(?<name>\w+))\s*\.\s*(?=INFORMATION_SCHEMA\b))?";

        // The primary key columns of every table, named PK_<table> as SQL Server names them by default.
        private const string KeyColumns = "SELECT {0} AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, t.name AS TABLE_NAME, c.name AS COLUMN_NAME, " +
            "{0} AS CONSTRAINT_CATALOG, 'dbo' AS CONSTRAINT_SCHEMA, 'PK_' || t.name AS CONSTRAINT_NAME, c.pk AS ORDINAL_POSITION " +
            "FROM [{1}].sqlite_master t JOIN pragma_table_info(t.name, '{1}') c WHERE t.type = 'table' AND c.pk > 0";

        // Catalog columns that SQL Server types narrower than SQLite's integers; callers read them typed.
        private static readonly Dictionary<string, string> s_catalogTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "NUMERIC_PRECISION", "tinyint" }, { "DATETIME_PRECISION", "smallint" }, { "IS_PRIMARY_KEY", "bit" }, { "IS_IDENTITY", "bit" },
        };

        /// <summary>The type of a result column: its declared type, else the SQL Server type of a catalog column.</summary>
        public static string DeclaredType(string name, string declared)
        {
            string type;
            return string.IsNullOrEmpty(declared) && name != null && s_catalogTypes.TryGetValue(name, out type) ? type : declared;
        }

        public static void Register()
        {
            SqlTranslator.Rules.InsertRange(0, new[]
            {
                new SqlRule(@"\bWITH\s*\(\s*(ROWLOCK|NOLOCK|UPDLOCK|READPAST|HOLDLOCK|TABLOCKX?|PAGLOCK)\s*\)", ""),
                // DECLARE @t TABLE (...): a temporary table for the batch
                new SqlRule(@"\A[\s\S]*\bDECLARE\s+@\w+\s+TABLE\b[\s\S]*\z", (m, s) => TableVariables(m.Value)),
                // WITH cte AS (...) followed by INSERT on the next line is one statement
                new SqlRule(@"(\bWITH\s+\w+\s*(\([^)]*\))?\s+AS\s*\([\s\S]*?\))\s*\r?\n(\s*INSERT\b)", "$1 $3"),
                // UPDATE alias SET alias.c = ... FROM table alias JOIN other o ON ... WHERE ...
                new SqlRule(@"\bUPDATE\s+(?<a>\w+)\s+SET\s+(?<set>[\s\S]+?)\s+FROM\s+(?<t>(?:\[?\w+\]?\s*\.\s*)?\[?\w+\]?)\s+(?:AS\s+)?\k<a>\s+(?:INNER\s+)?JOIN\s+(?<j>[\w.\[\]]+)\s+(?:AS\s+)?(?<ja>\w+)\s+ON\s+(?<on>[\s\S]+?)\s+WHERE\s+(?<w>[^;]+)",
                    (m, s) => string.Format("UPDATE {0} AS {1} SET {2} FROM {3} {4} WHERE ({5}) AND ({6})", m.Groups["t"].Value, m.Groups["a"].Value,
                        Regex.Replace(m.Groups["set"].Value, @"\b" + m.Groups["a"].Value + @"\s*\.\s*", ""), m.Groups["j"].Value, m.Groups["ja"].Value, m.Groups["on"].Value, m.Groups["w"].Value.TrimEnd())),
                new SqlRule(Catalog + @"INFORMATION_SCHEMA\s*\.\s*COLUMNS\b", (m, s) => string.Format(
                    "(SELECT {0} AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, t.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.cid + 1 AS ORDINAL_POSITION, " +
                    "c.dflt_value AS COLUMN_DEFAULT, CASE WHEN c.[notnull] OR c.pk THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, " +
                    "lower(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) AS DATA_TYPE, " +
                    "CASE WHEN c.type LIKE '%char%(%' THEN replace(CAST(substr(c.type, instr(c.type, '(') + 1) AS int), 2147483647, -1) + 0 END AS CHARACTER_MAXIMUM_LENGTH, " +
                    "CASE WHEN c.type LIKE '%int%' THEN 10 WHEN instr(c.type, '(') > 0 AND (c.type LIKE 'decimal%' OR c.type LIKE 'numeric%') THEN CAST(substr(c.type, instr(c.type, '(') + 1) AS int) END AS NUMERIC_PRECISION, " +
                    "CASE WHEN c.type LIKE '%int%' THEN 0 WHEN instr(c.type, ',') > 0 THEN CAST(substr(c.type, instr(c.type, ',') + 1) AS int) END AS NUMERIC_SCALE, " +
                    "CASE WHEN c.type LIKE '%date%' OR c.type LIKE '%time%' THEN 3 END AS DATETIME_PRECISION " +
                    "FROM [{1}].sqlite_master t JOIN pragma_table_info(t.name, '{1}') c WHERE t.type IN ('table','view'))", CatalogName(m, s), Schema(m, s))),
                new SqlRule(Catalog + @"INFORMATION_SCHEMA\s*\.\s*(KEY|CONSTRAINT)_COLUMN_USAGE\b",
                    (m, s) => "(" + string.Format(KeyColumns, CatalogName(m, s), Schema(m, s)) + ")"),
                new SqlRule(Catalog + @"INFORMATION_SCHEMA\s*\.\s*TABLE_CONSTRAINTS\b", (m, s) => string.Format(
                    "(SELECT DISTINCT CONSTRAINT_CATALOG, CONSTRAINT_SCHEMA, CONSTRAINT_NAME, TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, 'PRIMARY KEY' AS CONSTRAINT_TYPE FROM (" + KeyColumns + "))",
                    CatalogName(m, s), Schema(m, s))),
                // object_id of a bare, a schema-qualified ('dbo.' || name) or a quoted ('[dbo].[name]') table name
                new SqlRule(@"\bCOLUMNPROPERTY\s*\(\s*object_id\s*\(\s*(?<t>[^()]+?)\s*\)\s*,\s*(?<c>[^(),]+?)\s*,\s*'IsIdentity'\s*\)", (m, s) => string.Format(
                    "(SELECT count(*) FROM sqlite_master m WHERE m.type = 'table' AND ({0}) IN (m.name, 'dbo.' || m.name, '[dbo].[' || m.name || ']') AND m.sql LIKE '%AUTOINCREMENT%' AND EXISTS (SELECT 1 FROM pragma_table_info(m.name) p WHERE p.name = {1} AND p.pk = 1))",
                    Regex.Replace(m.Groups["t"].Value, @"\+(?=(?:[^']*'[^']*')*[^']*\z)", "||"), m.Groups["c"].Value)),
            });
        }

        private static string TableVariables(string sql)
        {
            foreach (Match declared in Regex.Matches(sql, @"\bDECLARE\s+@(\w+)\s+TABLE\b", RegexOptions.IgnoreCase))
            {
                string name = declared.Groups[1].Value;
                sql = Regex.Replace(sql, @"\bDECLARE\s+@" + name + @"\s+TABLE\b", "DROP TABLE IF EXISTS temp.tv_" + name + "; CREATE TEMP TABLE tv_" + name, RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, "@" + name + @"\b", "temp.tv_" + name, RegexOptions.IgnoreCase);
            }
            return sql;
        }

        private static string Schema(Match m, TdsSession session)
        {
            return m.Groups["name"].Success ? session.Attach(m.Groups["name"].Value) : "main";
        }

        private static string CatalogName(Match m, TdsSession session)
        {
            return SqlTranslator.Quote(m.Groups["name"].Success ? session.Databases.Find(m.Groups["name"].Value) : session.Database);
        }
    }
}
