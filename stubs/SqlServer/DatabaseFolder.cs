// Stand-in for SQL Server, used on machines without one: the databases of the instance, one
// SQLite file per database (DIR/<name>.db); master is always there.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>A T-SQL error to be sent to the client as an ERROR token.</summary>
    internal sealed class SqlError : Exception
    {
        public readonly int Number;

        public SqlError(int number, string message)
            : base(message)
        {
            Number = number;
        }
    }

    internal sealed class DatabaseFolder
    {
        private readonly object m_lock = new object();

        public string Folder { get; private set; }

        public DatabaseFolder(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
            if (Find("master") == null) Open("master").Dispose();
        }

        /// <summary>The database names, master first, then by name.</summary>
        public List<string> Names()
        {
            return Directory.GetFiles(Folder, "*.db").Select(Path.GetFileNameWithoutExtension)
                .OrderBy(n => n.Equals("master", StringComparison.OrdinalIgnoreCase) ? "" : n, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>The stored spelling of a database name (names ignore case as in SQL Server), or null.</summary>
        public string Find(string name)
        {
            return Names().FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        public string DatabaseId(string name)
        {
            int index = Names().FindIndex(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));
            return index < 0 ? "NULL" : (index == 0 ? 1 : index + 4).ToString();
        }

        /// <summary>sys.databases as an inline table: name, database_id.</summary>
        public string SysDatabases()
        {
            List<string> names = Names();
            return "(SELECT column1 AS name, column2 AS database_id FROM (VALUES " +
                string.Join(", ", names.Select((n, i) => "(" + SqlTranslator.Quote(n) + ", " + (i == 0 ? 1 : i + 4) + ")")) + "))";
        }

        /// <summary>
        /// sp_databases (DATABASE_NAME, DATABASE_SIZE in KB, REMARKS) and sp_helpdb (name, db_size, owner,
        /// dbid) as a query over the database files, ids as in sys.databases; null for any other procedure.
        /// </summary>
        public string Procedure(string procedure)
        {
            string columns;
            Func<string, long, int, string> values;
            if (procedure.Equals("sp_databases", StringComparison.OrdinalIgnoreCase))
            {
                columns = "column1 AS DATABASE_NAME, column2 AS DATABASE_SIZE, column3 AS REMARKS";
                values = (name, kb, id) => SqlTranslator.Quote(name) + ", " + kb + ", NULL";
            }
            else if (procedure.Equals("sp_helpdb", StringComparison.OrdinalIgnoreCase))
            {
                columns = "column1 AS name, column2 AS db_size, column3 AS owner, column4 AS dbid";
                values = (name, kb, id) => SqlTranslator.Quote(name) + ", " +
                    SqlTranslator.Quote(string.Format(CultureInfo.InvariantCulture, "{0,13:0.00} MB", kb / 1024.0)) + ", 'sa', " + id;
            }
            else
            {
                return null;
            }
            return "SELECT " + columns + " FROM (VALUES " + string.Join(", ", Names().Select((n, i) =>
                "(" + values(n, (new FileInfo(FileOf(n)).Length + 1023) / 1024, i == 0 ? 1 : i + 4) + ")")) + ")";
        }

        public void Create(string name)
        {
            lock (m_lock)
            {
                if (Find(name) != null)
                {
                    throw new SqlError(1801, string.Format("Database '{0}' already exists. Choose a different database name.", name));
                }
                Open(name).Dispose();
            }
        }

        public void Drop(string name)
        {
            lock (m_lock)
            {
                string found = Find(name);
                if (found == null || found.Equals("master", StringComparison.OrdinalIgnoreCase))
                {
                    throw new SqlError(3701, string.Format("Cannot drop the database '{0}', because it does not exist or you do not have permission.", name));
                }
                File.Delete(FileOf(found));
            }
        }

        public string FileOf(string name)
        {
            return Path.Combine(Folder, name + ".db");
        }

        /// <summary>Opens (and creates when new) the SQLite file of a database.</summary>
        public SqliteConnection Open(string name)
        {
            var connection = new SqliteConnection("Data Source=" + FileOf(name) + ";Version=3");
            connection.Open();
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "PRAGMA busy_timeout = 10000";
                command.ExecuteNonQuery();
            }
            return connection;
        }
    }
}
