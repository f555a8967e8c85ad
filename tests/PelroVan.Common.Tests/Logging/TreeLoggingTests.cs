/*
 * Checks the in-memory log tree and its text-file output. The tests cover a tree logged through
 * LogContextProvider to a FileLogWriter, child branches built by BranchCreator, the current branch
 * set by SetAsCurrentScope, a StandardLogEntry round trip through DataContractSerializer, and the
 * errors raised on writer registration. xUnit builds a new instance for each test, so each test
 * gets its own temp file name, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Pelrovan.Common.Logging;
using Xunit;

namespace PelroVan.Common.Tests.Logging
{
    public class TreeLoggingTests : IDisposable
    {
        /// <summary>
        /// A random name per instance keeps parallel or repeated runs from sharing a file.
        /// </summary>
        private readonly string m_file = Path.Combine(Path.GetTempPath(), "pvlog_" + Guid.NewGuid().ToString("N") + ".txt");

        public void Dispose()
        {
            // File.Delete does not throw when the file is absent, so tests that never write the
            // file are unaffected.
            File.Delete(m_file);
        }

        // A branch tree written through a log context to a text file
        [Fact]
        public void Branch_tree_is_written_to_a_file_with_parent_links()
        {
            var provider = new LogContextProvider();
            provider.RegisterLogWriter(() => new FileLogWriter(m_file));
            StandardLogBranch root, child;
            StandardLogEntry entry;
            using (var context = provider.CreateLogContext<FileLogWriter, StandardLogBranch>())
            {
                root = context.CreateBranch(b => { b.Message = "Upgrade"; b.BranchCreator = () => new StandardLogBranch(); });
                root.Log("I001", "Extracting", LogType.Information);
                child = root.Branch<StandardLogBranch>("PC010", "Objects");
                // Details is set while Technical is left unset, and the assertions below expect it
                // to read back as null.
                entry = child.Log("E011", "Failed", LogType.Error, "details");
            }

            Assert.Equal(root.Id, child.ParentId);
            Assert.Equal(child.Id, entry.ParentId);
            Assert.Equal("details", entry.Details);
            Assert.Null(entry.Technical);
            Assert.Contains(child, root.Content);
            // The first line is a header beginning with "File created". Each later line holds the
            // message in its second tab-separated field, in write order: root, entry, branch,
            // entry.
            string[] lines = File.ReadAllLines(m_file);
            Assert.StartsWith("File created", lines[0]);
            Assert.Equal(new[] { "Upgrade", "Extracting", "Objects", "Failed" }, lines.Skip(1).Select(l => l.Split('\t')[1]));
            // The branch line ends with its code between spaces, then a tab and the message.
            Assert.EndsWith(" PC010 \tObjects", lines[3]);
        }

        [Fact]
        public void Branches_come_from_BranchCreator_and_scope_makes_a_branch_current()
        {
            var root = new StandardLogBranch("R", "root");
            var made = new List<object>();
            root.BranchCreator = () => { var b = new StandardLogBranch(); made.Add(b); return b; };
            // Branch<T> given only a message builds the child through BranchCreator and sets that
            // message on it.
            StandardLogBranch child = root.Branch<StandardLogBranch>("child");
            Assert.Same(made[0], child);
            Assert.Equal("child", child.Message);

            // Outside any scope no branch is current, and disposing the scope returns the current
            // branch to null.
            Assert.Null(StandardLogBranch.GetCurrent<StandardLogBranch>());
            using (child.SetAsCurrentScope())
            {
                Assert.Same(child, StandardLogBranch.GetCurrent<StandardLogBranch>());
            }
            Assert.Null(StandardLogBranch.GetCurrent<StandardLogBranch>());
        }

        // The data contract serializer runs no constructor; the entry still reads back and tracks changes.
        [Fact]
        public void Log_entry_reads_back_through_the_data_contract_serializer()
        {
            var entry = new StandardLogEntry("W021", "Recovery model not set", LogType.Warning, "details", null);
            var serializer = new DataContractSerializer(typeof(StandardLogEntry));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, entry);
            stream.Position = 0;

            var read = (StandardLogEntry)serializer.ReadObject(stream);

            Assert.Equal(entry.Id, read.Id);
            Assert.Equal("Recovery model not set", read.Message);
            Assert.Equal(LogType.Warning, read.LogType);
            Assert.Equal("details", read.Details);
            // Setting Message on the deserialized entry must work even though none of its
            // constructors ran.
            read.Message = "changed";
            Assert.Equal("changed", read.Message);
        }

        [Fact]
        public void Registering_a_writer_twice_or_asking_for_an_unregistered_one_throws()
        {
            var provider = new LogContextProvider();
            // Writers are registered by type. Registering DummyLogWriter a second time throws
            // ArgumentException, and asking for a context with the unregistered FileLogWriter
            // throws KeyNotFoundException.
            provider.RegisterLogWriter<DummyLogWriter>();
            Assert.Throws<ArgumentException>(() => provider.RegisterLogWriter<DummyLogWriter>());
            Assert.Throws<KeyNotFoundException>(() => provider.CreateLogContext<FileLogWriter, StandardLogBranch>());
        }
    }
}
