// Stand-in for SQL Server, used on machines without one: the rewrite layer from the T-SQL the
// callers send to SQLite. No T-SQL engine: a list of commands (statements the stand-in carries out
// itself) and a list of text rules, applied in order outside string literals.
// To support another statement, append a rule to Rules (or a command to Commands).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>A text rule: every match of Pattern (outside '...' literals) is replaced.</summary>
    internal sealed class SqlRule
    {
        public readonly Regex Pattern;
        public readonly Func<Match, TdsSession, string> Replace;

        public SqlRule(string pattern, string replacement)
            : this(pattern, (m, s) => m.Result(replacement))
        {
        }

        public SqlRule(string pattern, Func<Match, TdsSession, string> replace)
        {
            Pattern = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Multiline);
            Replace = replace;
        }
    }

    /// <summary>A statement the stand-in carries out itself when a batch starts with it.</summary>
    internal sealed class SqlCommandRule
    {
        public readonly Regex Pattern;
        public readonly Action<Match, TdsSession> Run;

        public SqlCommandRule(string pattern, Action<Match, TdsSession> run)
        {
            Pattern = new Regex(@"\A\s*" + pattern + @"\s*(;|\z|(?=\s))", RegexOptions.IgnoreCase);
            Run = run;
        }
    }

    internal static class SqlTranslator
    {
        private const string InCreateTable = @"(?<=\bCREATE\s+TABLE\b(?:(?!\b(?:INSERT|UPDATE|DELETE|SELECT|CREATE)\b)[^;])*)";
        private const string Name = @"(?:\[(?<name>[^\]]+)\]|(?<name>\w+))";

        /// <summary>
        /// Commands are matched only at the start of the batch, again and again, by the loop in
        /// Translate; the same statements later in a batch are left to the text rules, unlike SQL
        /// Server, which runs them wherever they stand. Options after the name in CREATE DATABASE
        /// are dropped.
        /// </summary>
        public static readonly List<SqlCommandRule> Commands = new List<SqlCommandRule>
        {
            new SqlCommandRule(@"USE\s+" + Name, (m, s) => s.UseDatabase(m.Groups["name"].Value)),
            new SqlCommandRule(@"CREATE\s+DATABASE\s+" + Name + @"[^;]*", (m, s) => s.Databases.Create(m.Groups["name"].Value)),
            new SqlCommandRule(@"DROP\s+DATABASE\s+" + Name, (m, s) => s.DropDatabase(m.Groups["name"].Value)),
            // CommandBehavior.SchemaOnly: SqlClient wraps the batch in SET FMTONLY ON ... SET FMTONLY OFF
            new SqlCommandRule(@"SET\s+FMTONLY\s+(ON|OFF)", (m, s) => s.FmtOnly = m.Groups[1].Value.ToUpperInvariant() == "ON"),
            new SqlCommandRule(@"SET\s+(NO_BROWSETABLE|NOCOUNT|ANSI_\w+|QUOTED_IDENTIFIER|ARITHABORT|CONCAT_NULL_YIELDS_NULL|XACT_ABORT|DATEFORMAT|LANGUAGE|TEXTSIZE|LOCK_TIMEOUT|TRANSACTION\s+ISOLATION\s+LEVEL)\s+[\w\-]+( \w+)?", (m, s) => { }),
            // comment lines ahead of a statement (scripts' headers)
            new SqlCommandRule(@"--[^\n]*", (m, s) => { }),
        };

        public static readonly List<SqlRule> Rules = new List<SqlRule>
        {
            // batch separators of scripts
            new SqlRule(@"^\s*GO\s*$", ";"),
            // statements on their own lines need no ';' in T-SQL
            new SqlRule(@"(?<=[^;\s][ \t]*)\r?\n(?=\s*(?:INSERT|UPDATE|DELETE|CREATE|DROP|ALTER)\s)", ";\n"),
            new SqlRule(@";?\s*SET\s+FMTONLY\s+OFF\s*;?\s*\z", (m, s) => { s.FmtOnlyEndsWithBatch = true; return ""; }),
            new SqlRule(@";?\s*SET\s+NO_BROWSETABLE\s+OFF\s*;?\s*\z", ""),
            // N'unicode' literals
            new SqlRule(@"\bN'", "'"),
            // catalog views, as inline tables
            new SqlRule(@"\b(master\s*\.\s*)?(sys\s*\.\s*databases|(dbo)?\.?sysdatabases)\b", (m, s) => s.Databases.SysDatabases()),
            new SqlRule(Catalog + @"INFORMATION_SCHEMA\s*\.\s*TABLES\b", (m, s) => string.Format("(SELECT {0} AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM [{1}].sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%')", CatalogName(m, s), Schema(m, s))),
            new SqlRule(Catalog + @"INFORMATION_SCHEMA\s*\.\s*VIEWS\b", (m, s) => string.Format("(SELECT {0} AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, name AS TABLE_NAME, sql AS VIEW_DEFINITION FROM [{1}].sqlite_master WHERE type = 'view')", CatalogName(m, s), Schema(m, s))),
            new SqlRule(Catalog + @"INFORMATION_SCHEMA\s*\.\s*COLUMNS\b", (m, s) => string.Format("(SELECT {0} AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, t.name AS TABLE_NAME, c.name AS COLUMN_NAME, c.cid + 1 AS ORDINAL_POSITION, c.dflt_value AS COLUMN_DEFAULT, CASE WHEN c.[notnull] THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, lower(trim(substr(c.type, 1, instr(c.type || '(', '(') - 1))) AS DATA_TYPE, CASE WHEN instr(c.type, '(') > 0 THEN replace(CAST(substr(c.type, instr(c.type, '(') + 1) AS int), 2147483647, -1) + 0 END AS CHARACTER_MAXIMUM_LENGTH FROM [{1}].sqlite_master t JOIN pragma_table_info(t.name, '{1}') c WHERE t.type IN ('table','view'))", CatalogName(m, s), Schema(m, s))),
            new SqlRule(Catalog + @"(\b(dbo|sys)\s*\.\s*)?(sysobjects|objects|tables|views)\b(?<=sysobjects|sys\s*\.\s*\w+)", (m, s) => string.Format("(SELECT name, name AS Name, rowid AS object_id, rowid AS id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS xtype, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type FROM [{0}].sqlite_master WHERE type IN ('table','view') AND name NOT LIKE 'sqlite_%'{1})", Schema(m, s), m.Value.EndsWith("tables", StringComparison.OrdinalIgnoreCase) ? " AND type = 'table'" : m.Value.EndsWith("views", StringComparison.OrdinalIgnoreCase) ? " AND type = 'view'" : "")),
            // three-part names (db.dbo.table) become attached databases, then the dbo schema goes
            new SqlRule(@"(?<![\w\].])" + Name + @"\s*\.\s*(\[dbo\]|dbo)?\s*\.\s*(?=\[?\w)", (m, s) => "[" + s.Attach(m.Groups["name"].Value) + "]."),
            new SqlRule(@"(?<![\w\].])(\[dbo\]|dbo)\s*\.\s*(?=\[?\w)", ""),
            // functions and variables
            new SqlRule(@"\bGETDATE\s*\(\s*\)|\bCURRENT_TIMESTAMP\b|\bSYSDATETIME\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')"),
            new SqlRule(@"\bGETUTCDATE\s*\(\s*\)|\bSYSUTCDATETIME\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now')"),
            new SqlRule(@"\bNEWID\s*\(\s*\)", "(upper(hex(randomblob(4))) || '-' || upper(hex(randomblob(2))) || '-4' || substr(upper(hex(randomblob(2))), 2) || '-' || substr('89AB', 1 + abs(random()) % 4, 1) || substr(upper(hex(randomblob(2))), 2) || '-' || upper(hex(randomblob(6))))"),
            new SqlRule(@"\bISNULL\s*\(", "ifnull("),
            new SqlRule(@"\bLEN\s*\(", "length("),
            new SqlRule(@"\bSCOPE_IDENTITY\s*\(\s*\)|@@IDENTITY\b", "last_insert_rowid()"),
            new SqlRule(@"@@ROWCOUNT\b", "changes()"),
            new SqlRule(@"@@VERSION\b", "('SQL Server stand-in 15.0.2000 on SQLite ' || sqlite_version())"),
            new SqlRule(@"@@SERVERNAME\b|\bSERVERPROPERTY\s*\(\s*'(servername|machinename)'\s*\)", (m, s) => Quote(Environment.MachineName)),
            new SqlRule(@"\bSERVERPROPERTY\s*\(\s*'ProductVersion'\s*\)", "'15.0.2000.5'"),
            new SqlRule(@"\bSERVERPROPERTY\s*\(\s*'Edition'\s*\)", "'Stand-in Edition'"),
            new SqlRule(@"\bSERVERPROPERTY\s*\(\s*'Collation'\s*\)", "'SQL_Latin1_General_CP1_CI_AS'"),
            new SqlRule(@"\bDB_NAME\s*\(\s*\)", (m, s) => Quote(s.Database)),
            new SqlRule(@"\bDB_ID\s*\(\s*'([^']+)'\s*\)", (m, s) => s.Databases.DatabaseId(m.Groups[1].Value)),
            new SqlRule(@"\bHOST_NAME\s*\(\s*\)", (m, s) => Quote(s.ClientHost)),
            new SqlRule(@"\bSUSER_S?NAME\s*\(\s*\)|\bSYSTEM_USER\b", (m, s) => Quote(s.UserName)),
            // dates stay text in SQLite: a cast to a date type keeps the value
            new SqlRule(@"\bCONVERT\s*\(\s*(datetime2?|date|smalldatetime)\s*,\s*([^(),]+(\([^()]*\))?)\s*(,\s*\d+\s*)?\)", "($2)"),
            new SqlRule(@"\bCAST\s*\(\s*([^(),]+(\([^()]*\))?)\s+AS\s+(datetime2?|date|smalldatetime)\s*\)", "($1)"),
            new SqlRule(@"\bCONVERT\s*\(\s*(\w+(\s*\(\s*\w+\s*\))?)\s*,\s*([^(),]+(\([^()]*\))?)\s*(,\s*\d+\s*)?\)", "CAST($3 AS $1)"),
            // SELECT TOP n ... becomes SELECT ... LIMIT n (outer statement only)
            new SqlRule(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(?:\(\s*(\d+)\s*\)|(\d+))(?<rest>[^;]*)", "SELECT$1 ${rest} LIMIT $2$3"),
            // transactions
            new SqlRule(@"\b(BEGIN|COMMIT|ROLLBACK)\s+TRAN\b", "$1 TRANSACTION"),
            // table definitions: SQLite types and no storage options; text compares ignore case as in SQL Server
            new SqlRule(@"\(\s*max\s*\)", "(2147483647)"),
            new SqlRule(@"\bCOLLATE\s+(?!NOCASE\b|BINARY\b|RTRIM\b)\w+", ""),
            new SqlRule(@"([(,]\s*(?:\[[^\]]+\]|\w+)\s+)\[(\w+)\]" + InCreateTable, "$1$2"),
            new SqlRule(@"([(,]\s*(?:\[[^\]]+\]|\w+)\s+(?:n?varchar|n?char|n?text|uniqueidentifier|sysname|xml)\b(?:\s*\(\s*\d+\s*\))?)(?!\s*COLLATE)" + InCreateTable, "$1 COLLATE NOCASE"),
            new SqlRule(@"\b(big)?int\s+IDENTITY\s*(\(\s*\d+\s*,\s*\d+\s*\))?(\s+NOT\s+NULL)?", "INTEGER PRIMARY KEY AUTOINCREMENT"),
            new SqlRule(@"\b(NON)?CLUSTERED\b|\bTEXTIMAGE_ON\s+\[?\w+\]?|\bON\s+\[PRIMARY\]|\bWITH\s*\(\s*(PAD_INDEX|STATISTICS_NORECOMPUTE|IGNORE_DUP_KEY|ALLOW_\w+|FILLFACTOR)[^)]*\)", ""),
        };

        /// <summary>Carries out the leading commands of the batch and returns the rest, rewritten for SQLite.</summary>
        public static string Translate(string sql, TdsSession session)
        {
            bool again = true;
            while (again)
            {
                again = false;
                foreach (SqlCommandRule command in Commands)
                {
                    Match m = command.Pattern.Match(sql);
                    if (m.Success)
                    {
                        command.Run(m, session);
                        sql = sql.Substring(m.Length);
                        again = true;
                    }
                }
            }

            foreach (SqlRule rule in Rules)
            {
                List<int[]> literals = FindLiterals(sql);
                sql = rule.Pattern.Replace(sql, m => InLiteral(literals, m.Index) ? m.Value : rule.Replace(m, session));
            }
            return sql;
        }

        /// <summary>An optional database prefix ("db." or "[db].") of a catalog view.</summary>
        private const string Catalog = @"(?<![\w\].])(?:(?:\[(?<name>[^\]]+)\]|(?<name>\w+))\s*\.\s*(?=(INFORMATION_SCHEMA|dbo|sys)\b))?";

        private static string Schema(Match m, TdsSession session)
        {
            return m.Groups["name"].Success ? session.Attach(m.Groups["name"].Value) : "main";
        }

        private static string CatalogName(Match m, TdsSession session)
        {
            return Quote(m.Groups["name"].Success ? session.Databases.Find(m.Groups["name"].Value) : session.Database);
        }

        public static string Quote(string value)
        {
            return "'" + (value ?? "").Replace("'", "''") + "'";
        }

        private static List<int[]> FindLiterals(string sql)
        {
            var literals = new List<int[]>();
            for (int i = 0; i < sql.Length; i++)
            {
                if (sql[i] == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    int end = sql.IndexOf('\n', i);
                    end = end < 0 ? sql.Length : end;
                    literals.Add(new[] { i, end });
                    i = end;
                }
                else if (sql[i] == '\'')
                {
                    int j = i + 1;
                    while (j < sql.Length && (sql[j] != '\'' || (j + 1 < sql.Length && sql[j + 1] == '\'' && j++ >= 0))) j++;
                    literals.Add(new[] { i + 1, j });
                    i = j;
                }
            }
            return literals;
        }

        private static bool InLiteral(List<int[]> literals, int index)
        {
            return literals.Any(l => index >= l[0] && index < l[1]);
        }
    }
}
