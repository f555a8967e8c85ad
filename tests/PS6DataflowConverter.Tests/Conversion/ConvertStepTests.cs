/*
 * Tests the step conversion that rewrites a stored batch step's old server command into the new
 * command types. Each test builds old command XML by hand, runs ConvertStep.Convert or
 * CheckStepConnection on a BatchStep, and reads the result back through ServerCommandSerializer.
 * Connection supplies the server and solution database that each converted SolutionDb is expected
 * to point at. OldXml and Item assemble the old command with its object list. The tests expect one
 * new command per listed object, old type names to deserialize as renamed classes, typed parallel
 * children to be replaced, and unknown types to be refused.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml;
using Pelrovan.Studio.Common.Server;
using Pelrovan.Studio.ServerCommand.CommandPropertyTypes;
using Pelrovan.Studio.ServerCommand.ServerCommands;
using Xunit;

namespace PS6DataflowConverter.Tests.Conversion
{
    public class ConvertStepTests
    {
        // As FrmMain holds it once a solution is chosen: server from the settings, catalog = solution database.
        private static SqlConnectionStringBuilder Connection()
        {
            // Only DataSource and InitialCatalog reach the expected SolutionDb,
            // *ServerDB,localhost,pbSolSales,*; the user and password never appear in it.
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder { DataSource = "localhost" };
            sb.InitialCatalog = "pbSolSales";
            sb.UserID = "sa";
            sb.Password = "x";
            return sb;
        }

        /// <summary>
        /// Fixed values (name Nightly, SolutionId SOL1, credentials svc, id C1) come before the
        /// object list under listName, then any extra elements such as BackupPath. solutionDb is a
        /// parameter so each test can choose whether it matches Connection.
        /// </summary>
        private static string OldXml(string clrType, string listName, string items, string solutionDb, string extra)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-16\"?><" + clrType + " xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">"
                + "<CommandName>Nightly</CommandName><SolutionId>SOL1</SolutionId><SolutionDb>" + solutionDb + "</SolutionDb>"
                + "<CommandTimeout>60</CommandTimeout><ExecutionCredentials>svc</ExecutionCredentials><CommandId>C1</CommandId>"
                + "<" + listName + ">" + items + "</" + listName + ">" + extra + "</" + clrType + ">";
        }

        /// <summary>
        /// Id becomes the new command's ModuleGroupId and ObjectId, and DisplayValue becomes its
        /// ModuleName and ObjectName, as the first test checks.
        /// </summary>
        private static string Item(string id, string name)
        {
            return "<CompositeProperty><Id>" + id + "</Id><DisplayValue>" + name + "</DisplayValue></CompositeProperty>";
        }

        // One old type for each kind of new command: an OLAP command with an optional parameter, a module command without
        [Theory]
        [InlineData("BackupOLAPDBCommand", "OLAPDatabases", "<BackupPath>D:\\bak</BackupPath>", "OlapCommand", "OlapDatabase", "BackupOlapDatabase", "D:\\bak")]
        [InlineData("LoadModuleDimensionViewsCommand", "ModuleGroups", "", "ModuleCommand", "ModuleDefinition", "FriendlyNames", null)]
        public void Convert_TurnsOldCommandIntoOneNewCommandPerObject(string oldType, string listName, string extra,
            string newType, string itemType, string action, string optionalParameter)
        {
            // Two objects, MG1 and MG2, and a SolutionDb pointing at oldserver/pbSolOld let one
            // run check both the split into two commands and the rewrite of the connection.
            BatchStep bs = new BatchStep { BatchStepID = "S1", Name = "Step", CLRType = oldType,
                Expression = OldXml(oldType, listName, Item("MG1", "Sales") + Item("MG2", "Stock"), "*ServerDB,oldserver,pbSolOld,*", extra) };

            List<string> additional;
            // The first new command goes into bs.NewExpression and each further one into
            // additional, so two objects give exactly one extra.
            Assert.True(ConvertStep.Convert(bs, Connection(), out additional));

            Assert.Equal(newType, bs.NewCLRType);
            Assert.Single(additional);
            string[] expressions = { bs.NewExpression, additional[0] };
            string[] ids = { "MG1", "MG2" };
            string[] names = { "Sales", "Stock" };
            for (int n = 0; n < 2; n++)
            {
                // Each expression is read back under the new type name; expressions[0] must hold
                // MG1/Sales and expressions[1] MG2/Stock, so the list order is kept.
                IServerCommand cmd = ServerCommandSerializer.Deserialize(newType, expressions[n]);
                ServerCommandBase sc = (ServerCommandBase)cmd;
                Assert.Equal(newType, cmd.CLRType);
                // The old CommandName gets the prefix "Converted: ", and SolutionDb takes
                // Connection's server and catalog in place of the old ones, while SolutionId and
                // ExecutionCredentials pass through unchanged.
                Assert.Equal("Converted: Nightly", cmd.CommandName);
                Assert.Equal("SOL1", sc.SolutionId);
                Assert.Equal("*ServerDB,localhost,pbSolSales,*", sc.SolutionDb);
                Assert.Equal("svc", sc.ExecutionCredentials);

                // Both new types carry ModuleGroupId, ModuleName and Commands; they are read
                // through whichever type was produced.
                string moduleGroupId = cmd is OlapCommand ? ((OlapCommand)cmd).ModuleGroupId : ((ModuleCommand)cmd).ModuleGroupId;
                string moduleName = cmd is OlapCommand ? ((OlapCommand)cmd).ModuleName : ((ModuleCommand)cmd).ModuleName;
                List<string> items = cmd is OlapCommand ? ((OlapCommand)cmd).Commands : ((ModuleCommand)cmd).Commands;
                Assert.Equal(ids[n], moduleGroupId);
                Assert.Equal(names[n], moduleName);

                XmlDocument item = new XmlDocument();
                // Each new command holds exactly one serialized item, whose root is the new type
                // name plus Item (for example OlapCommandItem), with Type and Action naming what
                // the old command did to the object.
                item.LoadXml(Assert.Single(items));
                Assert.Equal(newType + "Item", item.DocumentElement.Name);
                Assert.Equal(itemType, item.DocumentElement["Type"].InnerText);
                Assert.Equal(action, item.DocumentElement["Action"].InnerText);
                Assert.Equal(ids[n], item.DocumentElement["ObjectId"].InnerText);
                Assert.Equal(names[n], item.DocumentElement["ObjectName"].InnerText);
                Assert.Equal(ids[n], item.DocumentElement["ModuleGroupId"].InnerText);
                // Only the backup case carries an OptionalParameter. StartsWith lets the stored
                // value run on past the expected path D:\bak.
                XmlElement optional = item.DocumentElement["OptionalParameter"];
                if (optional == null)
                    Assert.Null(optionalParameter);
                else
                    Assert.StartsWith(optionalParameter, optional.InnerText);
            }
        }

        [Fact]
        public void Convert_ModuleDimensionsKeepsMatchingSolutionDb()
        {
            // SolutionDb is passed upper-cased, so keeping it exactly as written shows that the
            // match with Connection ignores case and a matching value is left alone.
            string solutionDb = "*ServerDB,localhost,pbSolSales,*";
            BatchStep bs = new BatchStep { Name = "Step", CLRType = "LoadModuleDimensionsCommand",
                Expression = OldXml("LoadModuleDimensionsCommand", "ModuleGroups", Item("MG1", "Sales"), solutionDb.ToUpper(), "") };

            List<string> additional;
            Assert.True(ConvertStep.Convert(bs, Connection(), out additional));

            // With a single object there is no further command, and additional is null rather than
            // an empty list.
            Assert.Null(additional);
            Assert.Equal(solutionDb.ToUpper(), ((ModuleCommand)ServerCommandSerializer.Deserialize(bs.NewCLRType, bs.NewExpression)).SolutionDb);
        }

        [Theory]
        [InlineData("LoadCubeFactDataCommand", typeof(LoadModuleDefinitionFactsCommand))]
        [InlineData("LoadCubeTreesCollectedDataCommand", typeof(LoadModuleDimensionsCommand))]
        public void Deserialize_ReadsOldNameAsRenamedCommandAndKeepsOldClrType(string oldType, System.Type readAs)
        {
            // The list shape differs per old name: LoadCubeFactDataCommand lists descendant
            // properties under ModuleDefinitions, the other old name lists module groups under
            // ModuleGroups.
            string list = oldType == "LoadCubeFactDataCommand"
                ? "<CompositeDescendantListProperty><ParentId>MD1</ParentId><ParentDisplayValue>Orders</ParentDisplayValue></CompositeDescendantListProperty>"
                : Item("MG1", "Sales");
            string xml = OldXml(oldType, oldType == "LoadCubeFactDataCommand" ? "ModuleDefinitions" : "ModuleGroups", list, "db", "");

            // The old type name is mapped to the renamed class, but CLRType keeps the old name, so
            // a step saved again still names the type it was stored under.
            IServerCommand cmd = ServerCommandSerializer.Deserialize(oldType, xml);

            Assert.IsType(readAs, cmd);
            Assert.Equal(oldType, cmd.CLRType);
            if (cmd is LoadModuleDefinitionFactsCommand)
                Assert.Equal("Orders", ((LoadModuleDefinitionFactsCommand)cmd).ModuleDefinitions[0].ParentDisplayValue);
            else
                Assert.Equal("MG1", ((LoadModuleDimensionsCommand)cmd).ModuleGroups[0].Id);

            // Written back it reads again under the old name (CheckStepConnection saves it so).
            IServerCommand again = ServerCommandSerializer.Deserialize(oldType, ((ServerCommandBase)cmd).Serialize());
            Assert.IsType(readAs, again);
            Assert.Equal(oldType, again.CLRType);
            // An unknown type name gives null rather than an exception.
            Assert.Null(ServerCommandSerializer.Deserialize("NoSuchCommand", xml));
        }

        [Fact]
        public void Convert_ParallelProcessingReplacesTypedLoadSourceDataChildren()
        {
            // One fact table and one dimension table, both from data source DS1. The load is
            // placed second, after a GenericSQLCommand, to show that replacement keeps its
            // position and the other child is left as it was.
            LoadSourceDataCommand load = new LoadSourceDataCommand { CommandName = "Load", CommandId = "L1", SolutionId = "SOL1", SolutionDb = "db" };
            load.FactSourceTables.Add(new CompositeProperty("T1", "Orders", "DS1"));
            load.DimSourceTables.Add(new CompositeProperty("T2", "Customers", "DS1"));
            ParallelProcessingCommand parallel = new ParallelProcessingCommand { CommandName = "Parallel" };
            parallel.Commands.Add(new GenericSQLCommand { CommandName = "Sql", SolutionDb = "db" });
            parallel.Commands.Add(load);
            // The serialized parallel command names its child types, which is what lets the later
            // DoesNotContain prove the old child is gone.
            string expression = parallel.Serialize();
            Assert.Contains("LoadSourceDataCommand", expression);

            BatchStep bs = new BatchStep { Name = "Step", CLRType = "ParallelProcessingCommand", Expression = expression };
            List<string> additional;
            Assert.True(ConvertStep.Convert(bs, Connection(), out additional));

            // The parallel command keeps its own type; only its children change.
            Assert.Equal("ParallelProcessingCommand", bs.NewCLRType);
            Assert.DoesNotContain("LoadSourceDataCommand", bs.NewExpression);
            ParallelProcessingCommand read = (ParallelProcessingCommand)ServerCommandSerializer.Deserialize(bs.NewCLRType, bs.NewExpression);
            Assert.Equal(2, read.Commands.Count);
            GenericSQLCommand sql = Assert.IsType<GenericSQLCommand>(read.Commands[0]);
            Assert.Equal("GenericSQLCommand", sql.CLRType);
            Assert.Equal("db", sql.SolutionDb);
            // The load child becomes a ReloadFactRecordsCommand that keeps CommandId L1 and has
            // one reload setting per source table, fact tables first (T1, then T2). The test
            // checks TagData DS1 on the second setting and Value Id All on the first.
            ReloadFactRecordsCommand reload = Assert.IsType<ReloadFactRecordsCommand>(read.Commands[1]);
            Assert.Equal("ReloadFactRecordsCommand", reload.CLRType);
            Assert.Equal("L1", reload.CommandId);
            Assert.Equal(new[] { "T1", "T2" }, reload.ReloadSettings.ConvertAll(e => e.Key.Id));
            Assert.Equal("DS1", reload.ReloadSettings[1].Key.TagData);
            Assert.Equal("All", reload.ReloadSettings[0].Value.Id);
        }
    
        // A connection that already points at the solution database, and a command whose connection is left as it is;
        // a step whose type is unknown is refused.
        [Theory]
        [InlineData("XMLACommand", "*ServerDB,localhost,pbSolSales,*")]
        [InlineData("WebApiCommand", "*ServerDB,oldserver,pbSolOld,*")]
        public void CheckStepConnection_LeavesACurrentOrUncheckedConnection(string clrType, string solutionDb)
        {
            // Both cases must be left unchanged: XMLACommand already points at
            // localhost/pbSolSales, while WebApiCommand still points at another server and is not
            // checked.
            string xml = "<" + clrType + "><CommandName>Cmd</CommandName><SolutionId>SOL1</SolutionId><SolutionDb>" + solutionDb + "</SolutionDb></" + clrType + ">";
            BatchStep bs = new BatchStep { BatchStepID = "S1", Name = "Step", CLRType = clrType, Expression = xml };

            string msg;
            bool conChanged, solutionChanged;
            // A true result with both flags false and a null msg means the step was accepted and
            // neither its connection nor its solution was rewritten.
            Assert.True(ConvertStep.CheckStepConnection(bs, Connection(), "SOL1", out msg, out conChanged, out solutionChanged));

            Assert.False(conChanged);
            Assert.False(solutionChanged);
            Assert.Null(msg);
            Assert.Equal(solutionDb, ((ServerCommandBase)ServerCommandSerializer.Deserialize(clrType, bs.Expression)).SolutionDb);

            // An unknown CLRType makes the check return false, with a message containing "Could
            // not convert step".
            bs.CLRType = "NoSuchCommand";
            Assert.False(ConvertStep.CheckStepConnection(bs, Connection(), "SOL1", out msg, out conChanged, out solutionChanged));
            Assert.Contains("Could not convert step", msg);
        }
    }
}
