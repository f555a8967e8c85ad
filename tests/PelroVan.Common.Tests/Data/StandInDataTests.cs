/*
 * Runs the data-access classes against databases on the SqlStandIn server fixture. NewDatabase
 * makes a uniquely named database seeded with an Items table of two rows and a vItems view, so
 * tests can change data without meeting each other. Several tests make a transaction current with
 * Scope or UnsafeScope and show that SqlExecuter, SqlProcedure or AsyncDataLoader statements run
 * inside it; the tests then roll back and dispose the connection themselves. The AsyncDataLoader
 * tests wait on events the loader posts to a captured SynchronizationContext, and OrderedContext
 * runs those events in order on one thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using Pelrovan.Common;
using Pelrovan.Common.Data;
using Pelrovan.Common.Data.SqlClient;
using Pelrovan.Common.Runtime;
using TestSupport;
using Xunit;

namespace PelroVan.Common.Tests.Data
{
    /// <summary>The data jobs through the SQL Server stand-in; each test works in a database of its own.</summary>
    public class StandInDataTests : IClassFixture<SqlStandIn>
    {
        /// <summary>
        /// One instance is shared by every test in the class, and the per-test databases keep the
        /// tests apart.
        /// </summary>
        private readonly SqlStandIn m_server;

        public StandInDataTests(SqlStandIn server)
        {
            m_server = server;
        }

        private string NewDatabase()
        {
            // "d" plus eight hex digits gives a name that starts with a letter, so it needs no
            // brackets in CREATE DATABASE, and it differs on every call.
            string name = "d" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var master = new SqlExecuter(m_server.ConnectionString().ConnectionString))
            {
                // Created through the connection without a catalog, before anything connects to
                // the new name.
                master.ExecuteNonQuery("CREATE DATABASE " + name);
            }
            string cs = m_server.ConnectionString(name).ConnectionString;
            using (var executer = new SqlExecuter(cs))
            {
                // Row 1 has Name 'a' and Price 1.5; row 2 has a null Name and Price 2. Later
                // counts rely on these values, and the default-script test reads Price's DEFAULT
                // 0.
                executer.ExecuteNonQueryBatch(new[]
                {
                    "CREATE TABLE dbo.Items (Id int NOT NULL PRIMARY KEY, Name nvarchar(50) NULL, Price decimal(18,2) NULL DEFAULT 0)",
                    "INSERT INTO Items (Id, Name, Price) VALUES (1, 'a', 1.5), (2, NULL, 2)",
                    "CREATE VIEW dbo.vItems AS SELECT Id, Name FROM Items",
                });
            }
            return cs;
        }

        [Fact]
        public void SqlExecuter_runs_statements_counts_reads_schema_and_joins_a_transaction()
        {
            string cs = NewDatabase();
            using (var executer = new SqlExecuter(cs))
            {
                executer.ExecuteNonQuery("INSERT INTO Items (Id, Name) VALUES (@id, @name)",
                    new List<SqlParameter> { new SqlParameter("@id", 3), new SqlParameter("@name", "c") });
                // The insert above brings the table to three rows.
                Assert.Equal(3, executer.ExecuteStatement("SELECT * FROM Items").Rows.Count);
                Assert.Equal("c", executer.ExecuteScalar<string>("SELECT Name FROM Items WHERE Id = 3"));
                // Rows 1 and 3 have names and row 2 does not, so the count is 2.
                Assert.Equal(2, executer.GetCount("SELECT * FROM Items WHERE Name IS NOT NULL", 30));
                // Only column metadata comes back, in select order, with no rows.
                DataTable schema = executer.GetSchemaOnly("SELECT Id, Name FROM Items", 30);
                Assert.Equal(0, schema.Rows.Count);
                Assert.Equal(new[] { "Id", "Name" }, schema.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

                // The transaction holds its own connection, and Scope makes it current for the
                // executer's statements below.
                TransactionMechanism transaction = ProviderFactory.CreateTransactionMechanism<SqlConnection, SqlTransaction>(cs);
                using (new Scope<TransactionMechanism>(transaction))
                {
                    executer.ExecuteNonQuery("DELETE FROM Items WHERE Id = @id", new List<SqlParameter> { new SqlParameter("@id", 3) });
                    executer.ExecuteNonQuery("DELETE FROM Items");
                    // Both deletes already show inside the transaction.
                    Assert.Equal(0, executer.GetCount("SELECT * FROM Items", 30));
                    Assert.Equal(0, executer.ExecuteScalar<int>("SELECT COUNT(*) FROM Items WHERE Id >= @id", new List<SqlParameter> { new SqlParameter("@id", 1) }, 30));
                    // Rolled back inside the scope; the test disposes the connection itself once
                    // the scope ends.
                    transaction.Transaction.Rollback();
                }
                transaction.DbConnection.Dispose();
                // All three rows are back, so both deletes ran in the rolled-back transaction and
                // not on the executer's own connection.
                Assert.Equal(3, executer.GetCount("SELECT * FROM Items", 30));
            }
        }

        // A procedure with parameters (on the stand-in: sp_executesql), inside a transaction scope too
        [Fact]
        public void SqlProcedure_calls_a_procedure_with_parameters_inside_the_current_transaction()
        {
            string cs = NewDatabase();
            // sp_executesql runs the text in @stmt, which lets a procedure call reach the seeded
            // table.
            var statement = new List<SqlParameter> { new SqlParameter("@stmt", "SELECT Name FROM Items WHERE Id = 1") };
            using (var procedure = new SqlProcedure(cs))
            {
                // The result comes back as a table, and row 1's Name is 'a'.
                Assert.Equal("a", procedure.Execute("sp_executesql", statement).Rows[0]["Name"]);

                TransactionMechanism transaction = ProviderFactory.CreateTransactionMechanism<SqlConnection, SqlTransaction>(cs);
                using (new Scope<TransactionMechanism>(transaction))
                {
                    procedure.ExecuteNonQuery("sp_executesql", new List<SqlParameter> { new SqlParameter("@stmt", "DELETE FROM Items") });
                    // The delete is already seen inside the transaction.
                    Assert.Equal(0, procedure.ExecuteScalar<int>("sp_executesql", new List<SqlParameter> { new SqlParameter("@stmt", "SELECT COUNT(*) FROM Items") }));
                    transaction.Transaction.Rollback();
                }
                transaction.DbConnection.Dispose();
                // Two rows again: this test inserted none, and the rollback undid the delete.
                Assert.Equal(2, procedure.ExecuteScalar<int>("sp_executesql", new List<SqlParameter> { new SqlParameter("@stmt", "SELECT COUNT(*) FROM Items") }));
            }
        }

        [Fact]
        public void SqlExecuter_inspects_tables_columns_and_keys()
        {
            using (var executer = new SqlExecuter(NewDatabase()))
            {
                // Bracketed and schema-qualified names are accepted, and a view counts as a table
                // for neither TableExists nor IsTable.
                Assert.True(executer.TableExists("[dbo].[Items]"));
                Assert.False(executer.TableExists("vItems"));
                Assert.True(executer.ViewExists("dbo.vItems"));
                Assert.True(executer.IsTable("dbo.Items"));
                Assert.False(executer.IsTable("vItems"));
                Assert.True(executer.ColumnExists("Items", "Price"));
                Assert.False(executer.ColumnExists("Items", "Missing"));
                Assert.True(executer.IsColumnNullable("Items", "Name"));
                // Passing true asks for the bracketed form with precision and scale.
                Assert.Equal("[decimal](18,2)", executer.GetColumnDataType("Items", "Price", true));
                Assert.Equal(new[] { "Id" }, executer.GetPrimaryKeyColumns("Items"));
                Assert.Equal("PK_Items", executer.HasTablePK("Items", "dbo"));
                List<SqlColumn> columns = executer.GetColumns("dbo.Items");
                // Columns come in table order, with primary key, nullability and identity flags
                // read for each column.
                Assert.Equal(new[] { "Id", "Name", "Price" }, columns.Select(c => c.Name));
                Assert.True(columns[0].IsPrimaryKey && !columns[0].IsNullable && !columns[0].IsIdentity);
                Assert.Equal("[nvarchar](50)", columns[1].GetDataTypeAndLength());
            }
        }

        // The default script, data copied between databases, drop
        [Fact]
        public void Table_scripts_copy_and_drop()
        {
            string source = NewDatabase();
            string target = NewDatabase();
            using (var executer = new SqlExecuter(target))
            {
                // Copy shares Items' Id, Name and Price columns, but it starts with an identity
                // RowNo and has no defaults.
                executer.ExecuteNonQuery("CREATE TABLE Copy (RowNo int IDENTITY(1,1) NOT NULL, Id int NOT NULL, Name nvarchar(50) NULL, Price decimal(18,2) NULL)");
                // The script reads the defaults of Items in source and names each constraint after
                // the target table and column.
                string defaults = SqlExecuter.CreateTableDefaultValuesScript("Copy", "Items", source).ToString();
                Assert.Contains("ALTER TABLE [dbo].[Copy] ADD  CONSTRAINT [DF_Copy_Price]  DEFAULT 0 FOR [Price]", defaults);

                // the identity column is left to the server, whether the table is named with its schema or not
                Assert.True(executer.GetColumns("Copy")[0].IsIdentity);
                // Checked both by bare name and with the dbo schema.
                Assert.True(executer.IsIdentityColumn("dbo.Copy", "RowNo"));
                // RowNo is not copied; the server numbers the rows 1 and 2, and here they are
                // matched by Id.
                SqlExecuter.CopyDataFromSource(target, "Copy", source, "Items");
                Assert.Equal(new[] { 1, 2 }, executer.ExecuteStatement("SELECT RowNo FROM Copy ORDER BY Id").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));

                // The view over Items is dropped before the table itself.
                Assert.True(executer.DropView("vItems"));
                Assert.True(executer.DropTable("dbo.Items"));
                Assert.False(executer.TableExists("Items"));
            }
        }

        [Fact]
        public void SqlServerInstance_reports_connects_and_handles_databases()
        {
            string cs = NewDatabase();
            string name = new SqlConnectionStringBuilder(cs).InitialCatalog;
            string master = m_server.ConnectionString().ConnectionString;
            var instance = new SqlServerInstance(master);
            string error = null;
            // The error text, if any, becomes the assertion message.
            Assert.True(instance.TryConnect(ref error), error);
            Assert.False(string.IsNullOrEmpty(instance.ServerVersion));
            Assert.True(instance.DatabaseExists(name));
            Assert.Equal(name, instance.GetDatabase(name).Name);
            // Each row carries a database name in DATABASE_NAME.
            Assert.Contains(name, SqlServerInstance.GetServerDatabases(master).Rows.Cast<DataRow>().Select(r => (string)r["DATABASE_NAME"]));
            Assert.Contains(name, SqlServerInstance.GetServerDatabaseList(master));
            Assert.Contains(instance.Databases, d => d.Name == name);

            // a catalog name with a space is queried as one name
            string spaced = "Sales " + name;
            using (var executer = new SqlExecuter(master))
            {
                // A name containing a space needs brackets in SQL.
                executer.ExecuteNonQuery("CREATE DATABASE [" + spaced + "]");
            }
            instance.AssertCanQueryCatalog(spaced);

            instance.DropDatabase(name);
            Assert.False(instance.DatabaseExists(name));
            Assert.DoesNotContain(name, SqlServerInstance.GetServerDatabaseList(master, 30));
            Assert.Null(instance.GetDatabase(name));
            // Dropping a database that no longer exists throws rather than doing nothing.
            Assert.Throws<PelroVanException>(() => instance.DropDatabase(name));
        }

        [Fact]
        public void Connecting_to_a_server_that_is_not_there_fails_with_a_message()
        {
            var builder = m_server.ConnectionString();
            // Port 1 on the local address is expected to refuse the connection, and the two-second
            // timeouts keep the failure quick.
            builder.DataSource = "127.0.0.1,1";
            builder.ConnectTimeout = 2;
            string error = null;
            Assert.False(SqlServerInstance.CanConnectToInstance(builder.ConnectionString, 2, ref error));
            Assert.False(string.IsNullOrEmpty(error));
            string message;
            // SqlDatabase.TryConnect fails the same way and returns its message through out.
            Assert.False(new SqlDatabase(builder.ConnectionString).TryConnect(out message));
        }

        // The stand-in keeps no linked servers, so it refuses the procedures as a server without rights would
        [Fact]
        public void Linked_server_calls_that_the_server_refuses_fail_as_PelroVanException()
        {
            string master = m_server.ConnectionString().ConnectionString;
            var refused = Assert.Throws<PelroVanException>(() => LinkedServer.LinkedServerExists(master, "Other"));
            // The message names sp_helpserver, the procedure the server refused.
            Assert.Contains("sp_helpserver", refused.Message);
            Assert.Throws<PelroVanException>(() => LinkedServer.AddLinkedServerSQLNCLI(master, "Other", "127.0.0.1,1"));
            // An empty linked server name is rejected with ArgumentException instead.
            Assert.Throws<ArgumentException>(() => LinkedServer.AddLinkedServerSQLNCLI(master, "", "127.0.0.1,1"));
        }

        [Fact]
        public void SqlDatabase_lists_tables_and_views_runs_scripts_and_replaces_by_name()
        {
            var database = new SqlDatabase(NewDatabase());
            Assert.True(database.TryConnect());
            // RunScript adds Extra, so two tables are listed.
            database.RunScript("CREATE TABLE Extra (A int)");
            // Extra comes before Items although Items was created first, so the list is in name
            // order.
            Assert.Equal(new[] { "Extra", "Items" }, database.Tables.Select(t => t.Name));
            Assert.Equal(new[] { "vItems" }, database.Views.Select(v => v.Name));
            Assert.True(database.ViewExists("vItems"));
            Assert.True(database.DropTable("Extra"));
            Assert.False(database.TableExists("Extra"));

            // RowCount set here marks the replacement so it can be told apart.
            var table = new SqlTable("Items", database.ConnectionString) { RowCount = 2 };
            // The lookup ignores case. After the drop, Tables still holds Extra at index 0, so
            // Items is replaced at index 1.
            database.Tables["ITEMS"] = table;
            Assert.Same(table, database.Tables[1]);
            // Assigning to a name that is not listed throws instead of adding an entry.
            Assert.Throws<ArgumentOutOfRangeException>(() => database.Tables["Nope"] = table);
        }

        [Fact]
        public void GenericDataAccess_runs_commands_on_a_closed_connection_and_leaves_it_closed()
        {
            string cs = NewDatabase();
            DbConnectionHolder(cs, (connection, command) =>
            {
                command.CommandText = "UPDATE Items SET Name = 'z'";
                // The connection starts closed, and each helper opens it for the command and
                // leaves it closed afterwards.
                Assert.Equal(2, GenericDataAccess.ExecuteNonQuery(command));
                Assert.Equal(ConnectionState.Closed, connection.State);

                command.CommandText = "SELECT COUNT(*) FROM Items WHERE Name = 'z'";
                Assert.Equal(2, Convert.ToInt32(GenericDataAccess.ExecuteScalar(command)));
                Assert.Equal(ConnectionState.Closed, connection.State);

                command.CommandText = "SELECT Id FROM Items ORDER BY Id";
                using (IDataReader reader = GenericDataAccess.ExecuteReader(command))
                {
                    Assert.True(reader.Read());
                    Assert.Equal(1, reader.GetInt32(0));
                }
                // Once the reader is disposed, the connection is closed as well.
                Assert.Equal(ConnectionState.Closed, connection.State);
            });
            // The static overload builds its own connection from the string.
            Assert.Equal(2, GenericDataAccess.GetDataTable("SELECT * FROM Items", ProviderType.SqlClient, cs).Rows.Count);
        }

        private static void DbConnectionHolder(string cs, Action<System.Data.Common.DbConnection, System.Data.Common.DbCommand> use)
        {
            // Connection and command are disposed once the action returns, even when an assertion
            // throws.
            using (var connection = GenericDataAccess.CreateConnection(ProviderType.SqlClient, cs))
            using (var command = GenericDataAccess.CreateCommand(ProviderType.SqlClient))
            {
                // The connection is attached but not opened.
                command.Connection = connection;
                use(connection, command);
            }
        }

        [Fact]
        public void AsyncDataLoader_loads_in_the_background_and_reports_row_blocks()
        {
            string cs = NewDatabase();
            // Three more rows give five in all.
            new SqlExecuter(cs).ExecuteNonQuery("INSERT INTO Items (Id) VALUES (3), (4), (5)");
            var blocks = new List<int>();
            DataTable loaded = Load(cs, blocks);
            Assert.Equal(5, loaded.Rows.Count);
            Assert.Equal(new[] { "Id", "Name", "Price" }, loaded.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // With a block size of 2, block events report running totals of 2 and 4; the fifth row
            // arrives only with completion.
            Assert.Equal(new[] { 2, 4 }, blocks);

            // the loader's worker thread reads through the transaction the caller opened for every thread
            TransactionMechanism transaction = ProviderFactory.CreateTransactionMechanism<SqlConnection, SqlTransaction>(cs);
            using (new UnsafeScope<TransactionMechanism>(transaction))
            {
                // The delete of rows 4 and 5 runs on the transaction's connection, so it stays
                // uncommitted.
                using (var delete = new SqlCommand("DELETE FROM Items WHERE Id > 3", (SqlConnection)transaction.DbConnection, (SqlTransaction)transaction.Transaction))
                {
                    delete.ExecuteNonQuery();
                }
                // Seeing three rows shows the worker read through the transaction's connection
                // rather than a new one.
                Assert.Equal(3, Load(cs, new List<int>()).Rows.Count);
                // Rollback restores rows 4 and 5 for the last check.
                transaction.Transaction.Rollback();
            }
            transaction.DbConnection.Dispose();

            // without the schema-only first pass every row is still loaded once
            using (var executer = new AsyncSqlExecuter(cs) { AvoidSchemaOnly = true })
            {
                // Five rows again, now that the rollback has run.
                Assert.Equal(5, executer.ExecuteStatement("SELECT * FROM Items", 2, 100).Rows.Count);
            }
        }

        // The loader posts its events to the context that starts it: here, as in a window, one that runs them in order on one thread
        private static DataTable Load(string cs, List<int> blocks)
        {
            // Written on the context's thread by LoadCompleted; done.Wait orders that write before
            // the read at return.
            DataTable loaded = null;
            // Disposed in reverse order: loader, then done, then the context, whose Dispose ends
            // its thread's loop.
            using (var context = new OrderedContext())
            using (var done = new ManualResetEventSlim())
            using (var loader = new AsyncDataLoader(cs, 2, 30) { SqlExpression = "SELECT * FROM Items" })
            {
                loader.RowBlockLoaded += (s, e) => blocks.Add(e.Data);
                loader.LoadCompleted += (s, e) => { loaded = e.Data; done.Set(); };
                // The context must be current when RunAsync is called so that the loader captures
                // it; it is cleared right after so the test thread does not keep it.
                SynchronizationContext.SetSynchronizationContext(context);
                loader.RunAsync();
                SynchronizationContext.SetSynchronizationContext(null);
                // Waits up to 30 seconds, so a timeout fails the assertion instead of hanging the
                // test.
                Assert.True(done.Wait(30000));
            }
            return loaded;
        }

        private sealed class OrderedContext : SynchronizationContext, IDisposable
        {
            /// <summary>
            /// Queue of posted callbacks, drained by one thread in the order they were added.
            /// </summary>
            private readonly BlockingCollection<Action> m_posts = new BlockingCollection<Action>();

            public OrderedContext()
            {
                // A background thread, so one left waiting cannot keep the test process alive; the
                // loop ends once CompleteAdding is called and the queue is empty.
                new Thread(() => { foreach (Action post in m_posts.GetConsumingEnumerable()) post(); }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // Only Post is queued; Send keeps the base behaviour of running the callback at
                // once on the calling thread.
                m_posts.Add(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                // Copies share this queue, so callbacks posted through them keep one order.
                return this;
            }

            public void Dispose()
            {
                // Adding after this throws, while callbacks already queued still run.
                m_posts.CompleteAdding();
            }
        }

        [Fact]
        public void AsyncDataLoader_hands_a_failing_query_back_as_an_error_table()
        {
            // the loader posts its events to the caller's context; without one they go to the thread pool
            SynchronizationContext.SetSynchronizationContext(null);
            DataTable loaded = null;
            using (var done = new ManualResetEventSlim())
            using (var loader = new AsyncDataLoader(NewDatabase(), 10, 30) { SqlExpression = "SELECT * FROM Missing" })
            {
                loader.LoadCompleted += (s, e) => { loaded = e.Data; done.Set(); };
                loader.RunAsync();
                Assert.True(done.Wait(30000));
            }
            // A failed query still completes. It delivers a one-column table named "Execution
            // Error" whose first row holds the server message naming the missing table.
            Assert.Equal("Execution Error", loaded.Columns[0].ColumnName);
            Assert.Contains("Missing", (string)loaded.Rows[0][0]);
        }

        [Fact]
        public void Reader_values_that_are_null_read_as_default()
        {
            using (var connection = new SqlConnection(NewDatabase()))
            {
                connection.Open();
                using (var command = new SqlCommand("SELECT Id, Name FROM Items ORDER BY Id", connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    reader.Read();
                    // Row 1's Name is 'a'. Row 2's Name is NULL and reads as null, the default for
                    // string, while its Id reads as 2.
                    Assert.Equal("a", reader.GetFieldValueOrDefault<string>(1));
                    reader.Read();
                    Assert.Null(reader.GetFieldValueOrDefault<string>(1));
                    Assert.Equal(2, reader.GetFieldValueOrDefault<int>(0));
                }
            }
        }
    }
}
