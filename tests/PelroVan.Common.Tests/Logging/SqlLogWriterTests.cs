/*
 * Checks SqlLogWriter against the server run by the SqlStandIn class fixture. A branch tree logged
 * through LogContextProvider must land in pbMessageLog with parent links and item types, and
 * changes submitted later must update existing rows. Warnings must raise the log type of the
 * branches above them, and EnsureStandardLogTableExists must keep existing rows. NewLogDatabase
 * gives each test its own database, so tests sharing the one server never see each other's rows;
 * rows are read back by Id through SqlExecuter.
 */
using System;
using System.Data;
using Pelrovan.Common.Data.SqlClient;
using Pelrovan.Common.Logging;
using TestSupport;
using Xunit;

namespace PelroVan.Common.Tests.Logging
{
    public class SqlLogWriterTests : IClassFixture<SqlStandIn>
    {
        /// <summary>
        /// xUnit starts one server for the class before its first test and disposes it after the
        /// last.
        /// </summary>
        private readonly SqlStandIn m_server;

        public SqlLogWriterTests(SqlStandIn server)
        {
            m_server = server;
        }

        /// <summary>
        /// Creates a database on master under a name of "log" plus eight random hex digits. It then
        /// builds a writer for that database, creates the log table, and returns the connection
        /// string through the out parameter for reading rows back.
        /// </summary>
        private SqlLogWriter NewLogDatabase(out string connectionString)
        {
            string name = "log" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var master = new SqlExecuter(m_server.ConnectionString().ConnectionString))
            {
                master.ExecuteNonQuery("CREATE DATABASE " + name);
            }
            connectionString = m_server.ConnectionString(name).ConnectionString;
            var writer = new SqlLogWriter(connectionString);
            writer.EnsureStandardLogTableExists();
            return writer;
        }

        private static DataRow Row(string connectionString, string id)
        {
            using (var executer = new SqlExecuter(connectionString))
            {
                // Rows[0] throws IndexOutOfRangeException when no row has that Id, so a write that
                // never happened fails the test here.
                return executer.ExecuteStatement("SELECT * FROM pbMessageLog WHERE Id = '" + id + "'").Rows[0];
            }
        }

        [Fact]
        public void Branch_tree_is_written_to_pbMessageLog_and_changes_are_updated()
        {
            string cs;
            SqlLogWriter writer = NewLogDatabase(out cs);
            var provider = new LogContextProvider();
            provider.RegisterLogWriter(() => writer);
            StandardLogBranch root, child;
            StandardLogEntry entry;
            // All logging happens inside the context, and every assertion runs after the context
            // has been disposed.
            using (var context = provider.CreateLogContext<SqlLogWriter, StandardLogBranch>())
            {
                // BranchCreator set on the root tells Branch<T> how to build its children.
                root = context.CreateBranch(b => { b.Message = "Upgrade"; b.BranchCreator = () => new StandardLogBranch(); });
                entry = root.Log("I001", "Extracting", LogType.Information, "file.pfs", "tech");
                child = root.Branch<StandardLogBranch>("PC010", "Objects");
                // The Trace entry is not stored, which is why the count below is 3: the root, the
                // Extracting entry and the Objects branch.
                root.Log("T001", "trace is not stored", LogType.Trace);
                entry.Message = "Extracted";
                // Submitting after the entry was first written must update its row rather than
                // insert another one, so the count stays 3 and the row reads "Extracted".
                entry.SubmitChanges();
            }

            using (var executer = new SqlExecuter(cs))
            {
                Assert.Equal(3, executer.GetCount("SELECT * FROM pbMessageLog", 30));
            }
            DataRow logged = Row(cs, entry.Id);
            Assert.Equal("Extracted", logged["Message"]);
            // ParentId links the entry and the child branch to the root, and LogItemType tells an
            // entry row from a branch row.
            Assert.Equal(root.Id, logged["ParentId"]);
            Assert.Equal("file.pfs", logged["Details"]);
            Assert.Equal((int)LogType.Information, Convert.ToInt32(logged["LogType"]));
            Assert.Equal("LogEntry", logged["LogItemType"]);
            Assert.Equal(root.Id, Row(cs, child.Id)["ParentId"]);
            Assert.Equal("LogBranch", Row(cs, child.Id)["LogItemType"]);
        }

        [Fact]
        public void A_warning_raises_the_log_type_of_the_branches_above_it()
        {
            string cs;
            SqlLogWriter writer = NewLogDatabase(out cs);
            var provider = new LogContextProvider();
            provider.RegisterLogWriter(() => writer);
            StandardLogBranch root, child, sibling;
            using (var context = provider.CreateLogContext<SqlLogWriter, StandardLogBranch>())
            {
                root = context.CreateBranch(b => { b.Message = "Upgrade"; b.BranchCreator = () => new StandardLogBranch(); });
                sibling = root.Branch<StandardLogBranch>("PC009", "Files");
                child = root.Branch<StandardLogBranch>("PC010", "Objects");
                // Only the child receives a warning. The child and the root above it are expected
                // to be stored as Warning, while the sibling branch stays Information, so the
                // raise goes up the tree and not across it.
                child.Log("W021", "Recovery model not set", LogType.Warning);
            }

            Assert.Equal((int)LogType.Warning, Convert.ToInt32(Row(cs, child.Id)["LogType"]));
            Assert.Equal((int)LogType.Warning, Convert.ToInt32(Row(cs, root.Id)["LogType"]));
            Assert.Equal((int)LogType.Information, Convert.ToInt32(Row(cs, sibling.Id)["LogType"]));
        }

        [Fact]
        public void A_writer_whose_first_write_is_an_update_still_inserts_later_entries()
        {
            string cs;
            SqlLogWriter first = NewLogDatabase(out cs);
            // An entry made outside any context; the writer and the change action are attached to
            // it by hand.
            var entry = new StandardLogEntry("I001", "one", LogType.Information, null, null);
            first.Write(entry);

            // A new writer whose first operation is the update of an existing row. The Write that
            // follows must still insert a new row rather than update one.
            var writer = new SqlLogWriter(cs);
            entry.LogContextAction = writer.Write;
            entry.Message = "changed";
            entry.SubmitChanges();
            var next = new StandardLogEntry("I002", "two", LogType.Information, null, null);
            writer.Write(next);

            Assert.Equal("changed", Row(cs, entry.Id)["Message"]);
            Assert.Equal("two", Row(cs, next.Id)["Message"]);
        }

        [Fact]
        public void EnsureStandardLogTableExists_leaves_an_existing_table_alone()
        {
            string cs;
            SqlLogWriter writer = NewLogDatabase(out cs);
            // One row exists before the second Ensure call; a count of 1 afterwards shows that the
            // table was neither recreated nor emptied.
            writer.Write(new StandardLogEntry("I001", "kept", LogType.Information, null, null));
            writer.EnsureStandardLogTableExists();
            using (var executer = new SqlExecuter(cs))
            {
                Assert.Equal(1, executer.GetCount("SELECT * FROM pbMessageLog", 30));
            }
        }
    }
}
