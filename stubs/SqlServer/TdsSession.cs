// Stand-in for SQL Server, used on machines without one: one client connection. It answers the
// prelogin without encryption, accepts a SQL login, runs SQL batches and sp_executesql RPCs on
// the SQLite file of the current database, answers sp_databases and sp_helpdb from its data
// folder, and sends results, row counts and errors as TDS tokens.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    internal sealed class TdsSession
    {
        private const string ServerName = "SQLSTANDIN";
        private static readonly Regex s_dml = new Regex(@"\b(INSERT|UPDATE|DELETE|REPLACE\s+INTO)\b", RegexOptions.IgnoreCase);

        private readonly TcpClient m_client;
        private readonly TdsStream m_tds;
        private readonly List<string> m_attached = new List<string>();
        private SqliteConnection m_connection;
        private SqliteTransaction m_transaction;
        private string m_loginDatabase;
        private TokenWriter m_out;
        private long m_transactionId;

        public DatabaseFolder Databases { get; private set; }
        public string Database { get; private set; }
        public string ClientHost { get; private set; }
        public string UserName { get; private set; }
        /// <summary>SET FMTONLY ON: statements send their columns only and change nothing.</summary>
        public bool FmtOnly { get; set; }
        public bool FmtOnlyEndsWithBatch { get; set; }

        public TdsSession(TcpClient client, DatabaseFolder databases)
        {
            m_client = client;
            m_client.NoDelay = true;
            m_tds = new TdsStream(client.GetStream());
            Databases = databases;
        }

        public void Run()
        {
            try
            {
                TdsMessage message;
                while ((message = m_tds.Read()) != null)
                {
                    if (message.ResetConnection) Reset();
                    switch (message.Type)
                    {
                        case Tds.PreLogin: PreLogin(); break;
                        case Tds.Login7: Login(message.Data); break;
                        case Tds.SqlBatch: Batch(message.Data); break;
                        case Tds.Rpc: Rpc(message.Data); break;
                        case Tds.TransactionManager: TransactionRequest(message.Data); break;
                        case Tds.Attention:
                            var w = new TokenWriter();
                            w.Done(Tds.Done, Tds.DoneAttention, 0, 0);
                            m_tds.Write(Tds.TabularResult, w.ToArray());
                            break;
                        default: return;
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SQL Server stand-in: session ended: " + ex);
            }
            finally
            {
                if (m_connection != null) m_connection.Dispose();
                m_client.Close();
            }
        }

        private void PreLogin()
        {
            // options VERSION, ENCRYPTION (2 = not supported: no TLS), INSTOPT, MARS; then their data
            var w = new TokenWriter();
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0, 1, 2, 4 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Byte(tokens[i]);
                w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
                w.Byte(0); w.Byte((byte)options[i].Length);
                offset += options[i].Length;
            }
            w.Byte(0xFF);
            foreach (byte[] option in options) w.Bytes(option);
            m_tds.Write(Tds.TabularResult, w.ToArray());
        }

        private void Login(byte[] data)
        {
            Func<int, string> field = at =>
                Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, at), BitConverter.ToUInt16(data, at + 2) * 2);
            // The password in the login record is never read, so any user name and password are
            // accepted; SQL Server checks them and refuses a wrong login with error 18456.
            int packetSize = BitConverter.ToInt32(data, 8);
            ClientHost = field(36);
            UserName = field(40);
            string database = field(68);
            bool sspi = BitConverter.ToUInt16(data, 80) > 0;

            var w = new TokenWriter();
            m_out = w;
            try
            {
                // Integrated (Windows) authentication is always refused here, whereas SQL Server
                // accepts SSPI logins.
                if (sspi)
                {
                    throw new SqlError(18452, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.");
                }
                string found = Databases.Find(string.IsNullOrEmpty(database) ? "master" : database);
                if (found == null)
                {
                    throw new SqlError(4060, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", database));
                }
                UseDatabase(found);
                m_loginDatabase = found;
                w.Token(Tds.EnvChange, t =>
                {
                    t.Byte(7);
                    t.Byte((byte)Tds.Collation.Length);
                    t.Bytes(Tds.Collation);
                    t.Byte(0);
                });
                w.EnvChange(2, "us_english", "");
                w.Token(Tds.LoginAck, t =>
                {
                    t.Byte(1);
                    t.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                    t.BVarChar("Microsoft SQL Server");
                    t.Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
                });
                // The client's requested packet size is taken as is, with no range check; SQL
                // Server keeps it within 512 to 32767 bytes.
                w.EnvChange(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
                w.Done(Tds.Done, 0, 0, 0);
            }
            catch (SqlError ex)
            {
                w.Message(true, ex.Number, 14, ex.Message, ServerName);
                w.Done(Tds.Done, Tds.DoneError, 0, 0);
                packetSize = m_tds.PacketSize;
            }
            m_tds.Write(Tds.TabularResult, w.ToArray());
            m_tds.PacketSize = packetSize;
        }

        /// <summary>Switches the current database and tells the client (ENVCHANGE, as after USE).</summary>
        public void UseDatabase(string name)
        {
            string found = Databases.Find(name);
            if (found == null)
            {
                throw new SqlError(911, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name));
            }
            string old = Database;
            Open(found);
            m_out.EnvChange(1, found, old ?? "");
            m_out.Message(false, 5701, 0, string.Format("Changed database context to '{0}'.", found), ServerName);
        }

        private void Open(string name)
        {
            if (m_connection != null)
            {
                // Switching databases here rolls back any open transaction, whereas in SQL Server
                // a transaction stays open across USE.
                if (m_transaction != null) m_transaction.Rollback();
                m_transaction = null;
                m_connection.Dispose();
            }
            m_attached.Clear();
            m_connection = Databases.Open(name);
            Database = name;
        }

        /// <summary>A reused pooled connection: back to the login's database, open transaction rolled back.</summary>
        private void Reset()
        {
            FmtOnly = false;
            // Both reset flags lead here, so a reset sent with RESETCONNECTIONSKIPTRAN still rolls
            // back the open transaction; SQL Server keeps the transaction for that flag. Of the
            // session's SET options, only FMTONLY is cleared.
            if (m_loginDatabase != null && (m_transaction != null || Database != m_loginDatabase)) Open(m_loginDatabase);
        }

        public void DropDatabase(string name)
        {
            if (name.Equals(Database, StringComparison.OrdinalIgnoreCase))
            {
                // Only the current database of this session is refused; SQL Server also refuses to
                // drop a database that another connection is using.
                throw new SqlError(3702, string.Format("Cannot drop database \"{0}\" because it is currently in use.", name));
            }
            Databases.Drop(name);
        }

        /// <summary>The SQLite schema name of a database named in a statement: main, or the other database attached on first use.</summary>
        public string Attach(string name)
        {
            if (name.Equals(Database, StringComparison.OrdinalIgnoreCase)) return "main";
            string found = Databases.Find(name);
            if (found == null)
            {
                throw new SqlError(911, string.Format("Database '{0}' does not exist. Make sure that the name is entered correctly.", name));
            }
            if (!m_attached.Contains(found))
            {
                Run("ATTACH DATABASE " + SqlTranslator.Quote(Databases.FileOf(found)) + " AS [" + found + "]", false);
                m_attached.Add(found);
            }
            return found;
        }

        private static int SkipAllHeaders(byte[] data)
        {
            return BitConverter.ToInt32(data, 0);
        }

        private void Batch(byte[] data)
        {
            int start = SkipAllHeaders(data);
            Execute(Encoding.Unicode.GetString(data, start, data.Length - start), new Dictionary<string, object>(), false);
        }

        private void Rpc(byte[] data)
        {
            var reader = new RpcReader(data, SkipAllHeaders(data));
            string procedure = reader.ProcedureName();
            string failure = null;
            var parameters = new List<KeyValuePair<string, object>>();
            try
            {
                reader.UShort();
                while (!reader.AtEnd)
                {
                    string name = reader.BVarChar();
                    // status 2: sent as DEFAULT (SqlParameter.Value null); sp_executesql's parameters have none
                    bool byDefault = (reader.Byte() & 2) != 0 && parameters.Count >= 2;
                    parameters.Add(new KeyValuePair<string, object>(name, reader.Value()));
                    if (byDefault && failure == null) failure = string.Format("The parameterized query '({0}){1}' expects the parameter '{2}', which was not supplied.", parameters[1].Value, parameters[0].Value, name);
                }
            }
            catch (InvalidDataException ex)
            {
                failure = ex.Message;
            }

            string catalog = failure == null && parameters.Count == 0 ? Databases.Procedure(procedure) : null;
            if (catalog != null)
            {
                Execute(catalog, new Dictionary<string, object>(), true);
                return;
            }
            // Apart from sp_executesql and the catalog procedures answered by the data folder, any
            // RPC gets error 2812 here; SQL Server would run a stored procedure that exists.
            if (failure != null || !procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
            {
                var w = new TokenWriter();
                w.Message(true, failure == null ? 2812 : 50000, 16, failure ?? string.Format("Could not find stored procedure '{0}'.", procedure), ServerName);
                w.Done(Tds.DoneProc, Tds.DoneError, 0, 0);
                m_tds.Write(Tds.TabularResult, w.ToArray());
                return;
            }
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 2; i < parameters.Count; i++) values[parameters[i].Key] = parameters[i].Value;
            Execute(Convert.ToString(parameters[0].Value), values, true);
        }

        private void Execute(string sql, Dictionary<string, object> parameters, bool rpc)
        {
            var w = new TokenWriter();
            m_out = w;
            byte done = rpc ? Tds.DoneInProc : Tds.Done;
            bool failed = false;
            bool dml = false;
            int affected = 0;
            try
            {
                FmtOnlyEndsWithBatch = false;
                string translated = SqlTranslator.Translate(sql, this);
                dml = s_dml.IsMatch(translated) && !FmtOnly;
                long changesBefore = dml ? TotalChanges() : 0;
                if (FmtOnly) translated = "SAVEPOINT fmtonly;" + translated + ";ROLLBACK TO fmtonly;RELEASE fmtonly";
                if (translated.Trim(' ', '\t', '\r', '\n', ';').Length > 0)
                {
                    using (SqliteCommand command = m_connection.CreateCommand())
                    {
                        command.CommandText = translated;
                        command.Transaction = m_transaction;
                        foreach (KeyValuePair<string, object> p in parameters)
                        {
                            Match used = Regex.Match(translated, Regex.Escape(p.Key) + @"\b", RegexOptions.IgnoreCase);
                            if (used.Success) command.Parameters.Add(new SqliteParameter(used.Value, ToSqlite(p.Value)));
                        }
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount == 0) continue;
                                ResultSet result = Read(reader);
                                if (FmtOnly) result.Rows.Clear();
                                result.Write(w);
                                w.Done(done, Tds.DoneMore | Tds.DoneCount, 0xC1, result.Rows.Count);
                            }
                            while (reader.NextResult());
                        }
                        if (dml) affected = (int)(TotalChanges() - changesBefore);
                    }
                }
            }
            catch (SqlError ex)
            {
                failed = true;
                w.Message(true, ex.Number, 16, ex.Message, ServerName);
            }
            catch (SqliteException ex)
            {
                failed = true;
                SqlError error = MapError(ex);
                w.Message(true, error.Number, 16, error.Message, ServerName);
                if (FmtOnly) Run("ROLLBACK TO fmtonly;RELEASE fmtonly", true);
            }
            catch (Exception ex)
            {
                failed = true;
                w.Message(true, 50000, 16, "SQL Server stand-in: " + ex.Message, ServerName);
            }
            if (FmtOnlyEndsWithBatch) FmtOnly = false;

            ushort status = (ushort)(failed ? Tds.DoneError : 0);
            if (rpc)
            {
                if (dml && !failed) w.Done(Tds.DoneInProc, Tds.DoneMore | Tds.DoneCount, 0xC5, affected);
                w.Byte(Tds.ReturnStatus);
                w.Int(failed ? 1 : 0);
                w.Done(Tds.DoneProc, status, 0xE0, 0);
            }
            else
            {
                if (dml && !failed) status |= Tds.DoneCount;
                w.Done(Tds.Done, status, 0xC5, dml ? affected : 0);
            }
            m_tds.Write(Tds.TabularResult, w.ToArray());
        }

        private long TotalChanges()
        {
            using (SqliteCommand command = m_connection.CreateCommand())
            {
                command.CommandText = "SELECT total_changes()";
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        private void Run(string sql, bool ignoreErrors)
        {
            try
            {
                using (SqliteCommand command = m_connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            catch (SqliteException)
            {
                if (!ignoreErrors) throw;
            }
        }

        private static ResultSet Read(SqliteDataReader reader)
        {
            var result = new ResultSet();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                // SQLite names an unnamed expression by its text; SQL Server leaves it without a name
                if (!Regex.IsMatch(name ?? "", @"^[A-Za-z_#@][\w\s\-\.#$@]*$")) name = "";
                result.Columns.Add(ResultSet.FromDeclaredType(name, DataRules.DeclaredType(name, reader.GetDataTypeName(i))));
            }
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                for (int i = 0; i < row.Length; i++)
                {
                    try
                    {
                        row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }
                    catch (Exception)
                    {
                        row[i] = reader.GetString(i);
                    }
                }
                result.Rows.Add(row);
            }
            result.Complete();
            return result;
        }

        private static object ToSqlite(object value)
        {
            if (value == null) return DBNull.Value;
            if (value is bool) return (bool)value ? 1L : 0L;
            if (value is Guid) return ((Guid)value).ToString("D").ToUpperInvariant();
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is decimal || value is float) return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            if (value is byte || value is short || value is int) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return value;
        }

        private static SqlError MapError(SqliteException ex)
        {
            string message = ex.Message;
            Match m = Regex.Match(message, @"no such table: (\S+)");
            if (m.Success) return new SqlError(208, string.Format("Invalid object name '{0}'.", m.Groups[1].Value.Replace("main.", "")));
            m = Regex.Match(message, @"no such column: (\S+)");
            if (m.Success) return new SqlError(207, string.Format("Invalid column name '{0}'.", m.Groups[1].Value));
            m = Regex.Match(message, @"(UNIQUE|PRIMARY KEY) constraint failed: (\S+)");
            if (m.Success) return new SqlError(2627, string.Format("Violation of {0} constraint. Cannot insert duplicate key ({1}).", m.Groups[1].Value, m.Groups[2].Value));
            m = Regex.Match(message, @"NOT NULL constraint failed: (\S+)");
            if (m.Success) return new SqlError(515, string.Format("Cannot insert the value NULL into column '{0}'; column does not allow nulls.", m.Groups[1].Value));
            m = Regex.Match(message, @"table (\S+) already exists");
            if (m.Success) return new SqlError(2714, string.Format("There is already an object named '{0}' in the database.", m.Groups[1].Value.Trim('"', '[', ']')));
            m = Regex.Match(message, @"near ""([^""]*)"": syntax error");
            if (m.Success) return new SqlError(102, string.Format("Incorrect syntax near '{0}'.", m.Groups[1].Value));
            // A SQLite error that none of the patterns above match is sent as number 50000 with
            // SQLite's own text, where SQL Server would send its own error number and message.
            return new SqlError(50000, message.Replace("\r", "").Replace("\n", " "));
        }

        /// <summary>SqlTransaction's begin, commit and rollback (TDS transaction manager request).</summary>
        private void TransactionRequest(byte[] data)
        {
            int pos = SkipAllHeaders(data);
            int request = BitConverter.ToUInt16(data, pos);
            var w = new TokenWriter();
            try
            {
                byte[] descriptor = BitConverter.GetBytes(m_transactionId);
                // The isolation level and transaction name in a begin request are ignored, so
                // every transaction uses SQLite's own locking rather than the requested SQL Server
                // isolation level.
                if (request == 5)
                {
                    m_transaction = m_connection.BeginTransaction();
                    descriptor = BitConverter.GetBytes(++m_transactionId);
                    w.Token(Tds.EnvChange, t => { t.Byte(8); t.Byte(8); t.Bytes(descriptor); t.Byte(0); });
                }
                else if (request == 7 || request == 8)
                {
                    if (m_transaction == null) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    if (request == 7) m_transaction.Commit();
                    else m_transaction.Rollback();
                    m_transaction = null;
                    w.Token(Tds.EnvChange, t => { t.Byte((byte)(request == 7 ? 9 : 10)); t.Byte(0); t.Byte(8); t.Bytes(descriptor); });
                }
                else
                {
                    // Save points, promotion and distributed transaction requests get an error
                    // here, whereas SQL Server supports them.
                    throw new SqlError(50000, "Transaction request " + request + " is not supported by the SQL Server stand-in.");
                }
                w.Done(Tds.Done, 0, 0, 0);
            }
            catch (Exception ex)
            {
                w.Message(true, ex is SqlError ? ((SqlError)ex).Number : 50000, 16, ex.Message, ServerName);
                w.Done(Tds.Done, Tds.DoneError, 0, 0);
            }
            m_tds.Write(Tds.TabularResult, w.ToArray());
        }
    }
}
