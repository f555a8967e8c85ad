/*
 * Builds PFS packages on disk and checks that MetaModelServerInstance creates databases from them
 * and that MetaModelDatabase upgrades them. Package serializes three DataTables made by Table into
 * zip entries, each in a DataSet of its own. Objects puts the two version-table definitions ahead
 * of each test's own objects. The server fixture is shared by the whole class, and nothing here
 * drops the databases the tests create, so every test uses a database name of its own. The
 * constructor points XDG_DATA_HOME at a per-test folder before any PFS call, and Dispose restores
 * it, so unpacking stays inside that folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using Pelrovan.Common.Data.SqlClient;
using Pelrovan.Common.Logging;
using Pelrovan.Common.PFS;
using Pelrovan.Common.PFS.Deployment;
using TestSupport;
using Xunit;

namespace PelroVan.Common.Tests.Data
{
    /// <summary>PFS packages built here: zipped DataSet files describing a database's objects and version.</summary>
    public class PfsTests : IClassFixture<SqlStandIn>, IDisposable
    {
        /// <summary>
        /// The same fixture instance serves every test in this class, so database names created
        /// through it must differ between tests.
        /// </summary>
        private readonly SqlStandIn m_server;
        /// <summary>
        /// xUnit builds a new class instance for each test, so every test gets its own folder; the
        /// "N" format leaves only hex digits in the name.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "pfs_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read before the constructor changes the variable, so Dispose can put back the old value,
        /// or remove the variable when it was unset and this is null.
        /// </summary>
        private readonly string m_dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public PfsTests(SqlStandIn server)
        {
            m_server = server;
            // Created before any Package call writes a file into it.
            Directory.CreateDirectory(m_folder);
            // the PFS code unpacks under the local application data folder, joining "\PFS\" to it
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(m_folder, "data"));
        }

        public void Dispose()
        {
            // Restoring before deleting keeps a later test from inheriting a path that no longer
            // exists.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", m_dataHome);
            // Recursive, so it removes the packages and anything unpacked under "data".
            Directory.Delete(m_folder, true);
        }

        /// <summary>
        /// Columns named ObjBldSeq or ObjTabNo are typed int and all others string. Each row array
        /// fills the columns by position, and a shorter array leaves the trailing columns null, as
        /// the five-value rows do for ObjSqlUpdate.
        /// </summary>
        private static DataTable Table(string name, string[] columns, params object[][] rows)
        {
            var table = new DataTable(name);
            foreach (string column in columns)
            {
                table.Columns.Add(column, column == "ObjBldSeq" || column == "ObjTabNo" ? typeof(int) : typeof(string));
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        private string Package(string version, params object[][] objects)
        {
            // Keys become zip entry names under "package/", and values are the table contents;
            // _pbDBCURDEFDTA gets its columns but no rows. The version row pairs the version with
            // "Test " plus the version, e.g. "6.1.2" and "Test 6.1.2".
            var files = new Dictionary<string, DataTable>
            {
                { "_pbDBCURVER.TBL", Table("_pbDBCURVER", new[] { "VersionID", "VersionDescription" }, new object[] { version, "Test " + version }) },
                { "_pbDBCURDEF.TBL", Table("_pbDBCURDEF", new[] { "ObjID", "ObjVerID", "ObjType", "ObjBldSeq", "ObjSqlCreate", "ObjSqlUpdate" }, objects) },
                { "_pbDBCURDEFDTA.TBL", Table("_pbDBCURDEFDTA", new[] { "ObjTabNo", "ObjID", "ObjPackID", "IsDbStdDtaMod", "IsDbStdDta" }) },
            };
            // Named after the version, e.g. "DB6.1.2.PFS"; a second package with the same version
            // in one test would overwrite the first.
            string path = Path.Combine(m_folder, "DB" + version + ".PFS");
            // Disposing the archive writes its directory and closes the file stream, so the
            // package is complete before the path is returned.
            using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (var file in files)
                {
                    // Each table goes into a DataSet of its own, serialized with XmlSerializer as
                    // one file per entry.
                    var set = new DataSet();
                    set.Tables.Add(file.Value);
                    // In Create mode only one entry stream may be open at a time, so each one is
                    // disposed before the next CreateEntry.
                    using (Stream stream = zip.CreateEntry("package/" + file.Key).Open())
                    {
                        new XmlSerializer(typeof(DataSet)).Serialize(stream, set);
                    }
                }
            }
            return path;
        }

        // whoever hands a log branch to the PFS calls sets how its child branches are built
        private static StandardLogBranch NewLog(string message)
        {
            // Branches nested under this log come from BranchCreator; the upgrade tests look for
            // exactly one such child branch.
            return new StandardLogBranch("PFS", message) { BranchCreator = () => new StandardLogBranch() };
        }

        /// <summary>
        /// Build sequences 0 and 1 put _pbOBJCURVER and _pbDBCURVER ahead of the test objects,
        /// which start at 2; the tests later read ObjVerID and VersionID from these tables. Neither
        /// row has an update script.
        /// </summary>
        private static readonly object[] VersionTables =
        {
            new object[] { "_pbOBJCURVER", "1", "U", 0, "CREATE TABLE _pbOBJCURVER (ObjID nvarchar(128) NOT NULL PRIMARY KEY, ObjVerID nvarchar(50), DBVerID nvarchar(50), Updated datetime NULL)" },
            new object[] { "_pbDBCURVER", "1", "U", 1, "CREATE TABLE _pbDBCURVER (VersionID nvarchar(50), VersionDate datetime, VersionDescription nvarchar(255))" },
        };

        private static object[][] Objects(params object[][] more)
        {
            // VersionTables is typed object[], so Cast restores the row arrays before the extra
            // rows are appended; Objects() with no arguments gives just the two version tables.
            return VersionTables.Cast<object[]>().Concat(more).ToArray();
        }

        [Fact]
        public void CreateDatabaseFromPFS_builds_the_newest_version_of_each_object_and_records_versions()
        {
            // Items appears twice, with ObjVerID "2" and "1", and the asserts expect the "2"
            // script, the one with the Name column. That script holds two batches split by GO. The
            // _pbUPG_Items row holds text that is not SQL, yet creation still succeeds.
            string pfs = Package("6.1.2", Objects(
                new object[] { "Items", "2", "U", 2, "CREATE TABLE Items (Id int NOT NULL, Name nvarchar(50))\nGO\nCREATE INDEX IX_Items ON Items (Id)" },
                new object[] { "Items", "1", "U", 2, "CREATE TABLE Items (Old int)" },
                new object[] { "_pbUPG_Items", "1", "P", 3, "this upgrade script is not run on create" }));
            var instance = new MetaModelServerInstance(m_server.ConnectionString().ConnectionString);
            var log = NewLog("Create");

            Assert.True(instance.CreateDatabaseFromPFS("PfsCreated", null, pfs, log));

            // Creation uses the server-level connection, while the checks connect to the new
            // catalog by name.
            Assert.True(instance.DatabaseExists("PfsCreated"));
            using (var executer = new SqlExecuter(m_server.ConnectionString("PfsCreated").ConnectionString))
            {
                Assert.True(executer.ColumnExists("Items", "Name"));
                Assert.Equal("2", executer.ExecuteScalar<string>("SELECT ObjVerID FROM _pbOBJCURVER WHERE ObjID = 'Items'"));
                Assert.Equal("6.1.2", executer.ExecuteScalar<string>("SELECT VersionID FROM _pbDBCURVER"));
            }
            Assert.Equal("Database creation completed.", log.Message);
            // Success shows both in the branch message and as an entry with this code in the
            // branch content.
            Assert.Contains(log.Content.OfType<StandardLogEntry>(), e => e.MessageCode == "IPCPFSs051");
        }

        [Fact]
        public void CreateDatabaseFromPFS_takes_a_name_in_brackets()
        {
            string pfs = Package("6.1.2", Objects(new object[] { "Items", "6.1.2", "U", 2, "CREATE TABLE Items (Id int NOT NULL)" }));
            var instance = new MetaModelServerInstance(m_server.ConnectionString().ConnectionString);

            // The connection below uses the bare name, so the brackets are not kept as part of the
            // catalog name.
            Assert.True(instance.CreateDatabaseFromPFS("[PfsBracketed]", null, pfs, NewLog("Create")));

            using (var executer = new SqlExecuter(m_server.ConnectionString("PfsBracketed").ConnectionString))
            {
                Assert.Equal("6.1.2", executer.ExecuteScalar<string>("SELECT VersionID FROM _pbDBCURVER"));
            }
        }

        [Fact]
        public void CreateDatabaseFromPFS_with_a_failing_object_reports_errors_and_marks_the_version_invalid()
        {
            // The script stops after the opening parenthesis, so the object cannot be created.
            string pfs = Package("6.1.3", Objects(new object[] { "Broken", "1", "U", 2, "CREATE TABLE Broken (" }));
            var instance = new MetaModelServerInstance(m_server.ConnectionString().ConnectionString);
            var log = NewLog("Create");

            // Creation returns false yet leaves the database behind, which the connection below
            // relies on.
            Assert.False(instance.CreateDatabaseFromPFS("PfsBroken", null, pfs, log));

            // The error entry carries the failing object's ObjID in Details.
            Assert.Contains(log.Content.OfType<StandardLogEntry>(), e => e.MessageCode == "EPCPFSs031" && e.Details == "Broken");
            using (var executer = new SqlExecuter(m_server.ConnectionString("PfsBroken").ConnectionString))
            {
                // After a failure the recorded VersionID is the text "Invalid" rather than the
                // package version.
                Assert.Equal("Invalid", executer.ExecuteScalar<string>("SELECT VersionID FROM _pbDBCURVER"));
            }
        }

        /// <summary>
        /// Builds a 6.1.2 database holding Items (Id, Name) under the given name, fails the test if
        /// creation fails, and returns a MetaModelDatabase on that catalog.
        /// </summary>
        private MetaModelDatabase CreatedDatabase(string name)
        {
            string pfs = Package("6.1.2", Objects(new object[] { "Items", "6.1.2", "U", 2, "CREATE TABLE Items (Id int NOT NULL, Name nvarchar(50))" }));
            Assert.True(new MetaModelServerInstance(m_server.ConnectionString().ConnectionString).CreateDatabaseFromPFS(name, null, pfs, NewLog("Create")));
            return new MetaModelDatabase(m_server.ConnectionString(name).ConnectionString);
        }

        [Fact]
        public void UpgradeDatabaseFromPFS_updates_existing_objects_creates_new_ones_and_raises_the_version()
        {
            MetaModelDatabase database = CreatedDatabase("PfsUpgraded");
            Assert.Equal(new DatabaseVersion(6, 1, 2), database.Version);
            // Items now carries both scripts: the create script and, in the sixth column, an ALTER
            // that adds Price. Orders is new in this package and has only a create script. The
            // Price check below shows that the existing Items table gained the column.
            string pfs = Package("6.1.3", Objects(
                new object[] { "Items", "6.1.3", "U", 2, "CREATE TABLE Items (Id int NOT NULL, Name nvarchar(50), Price decimal(18,2) NULL)", "ALTER TABLE Items ADD Price decimal(18,2) NULL" },
                new object[] { "Orders", "6.1.3", "U", 3, "CREATE TABLE Orders (Id int NOT NULL)" }));
            var log = NewLog("Upgrade");

            Assert.True(database.UpgradeDatabaseFromPFS(pfs, log));

            // the version text read first, the version object still follows the upgrade
            Assert.Equal("6.1.3", database.DatabaseVersion);
            Assert.Equal(new DatabaseVersion(6, 1, 3), database.Version);
            using (var executer = new SqlExecuter(database.ConnectionString))
            {
                Assert.True(executer.ColumnExists("Items", "Price"));
                Assert.True(executer.TableExists("Orders"));
                Assert.Equal("6.1.3", executer.ExecuteScalar<string>("SELECT ObjVerID FROM _pbOBJCURVER WHERE ObjID = 'Items'"));
            }
            // Single fails the test unless exactly one child branch was logged, and that branch's
            // entries must come in exactly this order.
            StandardLogBranch objects = log.Content.OfType<StandardLogBranch>().Single();
            Assert.Equal(new[] { "IPCPFSm012", "IPCPFSm120", "IPCPFSm122" }, objects.Content.Select(e => e.MessageCode));
            Assert.Equal("Completed with success.", log.Message);
        }

        // an empty version table reads as no version, and the upgrade applies every version of the package
        [Fact]
        public void UpgradeDatabaseFromPFS_without_a_recorded_version_applies_each_version()
        {
            MetaModelDatabase database = CreatedDatabase("PfsUnversioned");
            using (var executer = new SqlExecuter(database.ConnectionString))
            {
                // Emptying the version table leaves all objects in place.
                executer.ExecuteNonQuery("DELETE FROM _pbDBCURVER");
            }
            // With no version row, the version text reads "??.??".
            Assert.Equal("??.??", database.DatabaseVersion);
            // The objects carry two different versions, 6.1.3 and 6.1.4, and both tables must
            // exist afterwards.
            string pfs = Package("6.1.4", Objects(
                new object[] { "Orders", "6.1.3", "U", 2, "CREATE TABLE Orders (Id int NOT NULL)" },
                new object[] { "Lines", "6.1.4", "U", 3, "CREATE TABLE Lines (Id int NOT NULL)" }));

            Assert.True(database.UpgradeDatabaseFromPFS(pfs, NewLog("Upgrade")));

            using (var executer = new SqlExecuter(database.ConnectionString))
            {
                Assert.True(executer.TableExists("Orders"));
                Assert.True(executer.TableExists("Lines"));
            }
            // RefreshVersion rereads the table. ToString pads the parts to three digits, so
            // "6.001.004" becomes "6.1.4" once each ".00" is replaced by ".".
            Assert.Equal("6.1.4", database.RefreshVersion().ToString().Replace(".00", "."));
        }

        [Fact]
        public void UpgradeDatabaseFromPFS_refuses_a_package_older_than_the_database()
        {
            MetaModelDatabase database = CreatedDatabase("PfsNewer");
            var log = NewLog("Upgrade");

            // The package version 6.1.1 is below the database's 6.1.2, and the package holds only
            // the version tables.
            Assert.False(database.UpgradeDatabaseFromPFS(Package("6.1.1", Objects()), log));

            // The refusal lands in the single child branch, and the recorded version stays
            // unchanged.
            Assert.Contains(log.Content.OfType<StandardLogBranch>().Single().Content, e => e.MessageCode == "EPCPFSm011");
            Assert.Equal("6.1.2", database.RefreshVersion().ToString().Replace(".00", "."));
        }
    }
}
