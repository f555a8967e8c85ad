// The converter's work driven through frmMain as a user does, against the SQL Server
// stand-in (stubs/SqlServer) seeded with SampleSolution.sql; saved rows are read back through SqlClient.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Pelrovan.Studio.Common.Server;
using Pelrovan.Studio.ServerCommand.ServerCommands;
using Xunit;

namespace PS6DataflowConverter.Tests.Program
{
    [Collection("frmMain")]
    public class ProgramJobTests
    {
        private static IEnumerable<object> List(Form form, string list)
        {
            Control control = FormDriver.Get<Control>(form, list);
            return control is ComboBox ? ((ComboBox)control).Items.Cast<object>() : ((ListBox)control).Items.Cast<object>();
        }

        private static string[] Items(Form form, string list)
        {
            return List(form, list).Select(i => i.ToString()).ToArray();
        }

        private static object Item(Form form, string list, string text)
        {
            return List(form, list).First(i => i.ToString().StartsWith(text));
        }

        private static frmMain StartWithSolution(FormDriver d)
        {
            frmMain form = d.Start();
            FormDriver.Select(form, "cbxSolutions", Item(form, "cbxSolutions", "pbSolSample"));
            return form;
        }

        private static void ConvertStep(frmMain form, string dataflow, string step)
        {
            FormDriver.Select(form, "cbxSelectDFs", Item(form, "cbxSelectDFs", dataflow));
            FormDriver.Select(form, "lstDfSteps", Item(form, "lstDfSteps", step + " - "));
            FormDriver.Click(form, "btnConvert");
        }

        private static void RunAuto(frmMain form, bool convert, bool load, bool connection)
        {
            FormDriver.Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
            FormDriver.Get<CheckBox>(form, "chkAutoConvert").Checked = convert;
            FormDriver.Get<CheckBox>(form, "chkLoad").Checked = load;
            FormDriver.Get<CheckBox>(form, "chkAutoConnection").Checked = connection;
            FormDriver.Click(form, "btnAutoConvert");
        }

        [Fact]
        public void Start_WithSavedServerConnectsAndListsSolutions()
        {
            FormDriver.Run(d =>
            {
                string server = Properties.Settings.Default.SQLServer;
                Properties.Settings.Default.SQLServer = "";
                frmMain first = d.Start();
                Assert.Empty(Items(first, "cbxSolutions"));
                Assert.False(FormDriver.Get<ComboBox>(first, "cbxSolutions").Enabled);

                Properties.Settings.Default.SQLServer = server;
                frmMain form = d.Start();
                Assert.Equal("Connected to " + server + ".master", FormDriver.Get<Label>(form, "lblConnectionInfo").Text);
                Assert.Equal(new[] { "pbSolSample - Sales Solution - SOL01" }, Items(form, "cbxSolutions"));
                Assert.True(FormDriver.Get<ComboBox>(form, "cbxSolutions").Enabled);
                Assert.False(FormDriver.Get<TabControl>(form, "tabControl1").Enabled);
                Assert.Empty(d.Dialogs);
            });
        }

        [Fact]
        public void Connect_LoginStoresSettingsForTheNextStart()
        {
            FormDriver.Run(d =>
            {
                string server = Properties.Settings.Default.SQLServer;
                Properties.Settings.Default.SQLServer = "";
                Properties.Settings.Default.UseIntegratedSecurity = true;
                Properties.Settings.Default.UserName = "";
                Properties.Settings.Default.Password = "";
                frmMain form = d.Start();
                d.OnDialog = dialog =>
                {
                    FormDriver.Get<TextBox>(dialog, "txtServer").Text = server;
                    FormDriver.Get<CheckBox>(dialog, "chkIntegratedSecurity").Checked = false;
                    FormDriver.Get<TextBox>(dialog, "txtUserName").Text = "sa";
                    FormDriver.Get<TextBox>(dialog, "txtPassword").Text = "standin";
                    FormDriver.Get<Button>(dialog, "btnOK").PerformClick();
                };
                FormDriver.Click(form, "btnConnect");

                Assert.Equal(new[] { "Connect to Server" }, d.Dialogs);
                Assert.Equal(new[] { "pbSolSample - Sales Solution - SOL01" }, Items(form, "cbxSolutions"));
                Properties.Settings.Default.Reload();
                Assert.Equal(server, Properties.Settings.Default.SQLServer);
                Assert.False(Properties.Settings.Default.UseIntegratedSecurity);
                Assert.Equal("sa", Properties.Settings.Default.UserName);
                Assert.Equal("standin", Properties.Settings.Default.Password);
                Assert.Equal(new[] { "pbSolSample - Sales Solution - SOL01" }, Items(d.Start(), "cbxSolutions"));
            });
        }

        [Fact]
        public void ChooseSolution_FillsManualAndAutomaticDataflows()
        {
            FormDriver.Run(d =>
            {
                frmMain form = StartWithSolution(d);
                Assert.EndsWith(".pbSolSample", FormDriver.Get<Label>(form, "lblConnectionInfo").Text);
                Assert.True(FormDriver.Get<TabControl>(form, "tabControl1").Enabled);
                Assert.Equal(new[] { "Nightly load - DF01", "Weekly OLAP - DF02" }, Items(form, "cbxSelectDFs").OrderBy(s => s));
                Assert.Equal(new[] { "(DF01) Nightly load", "(DF02) Weekly OLAP", "(DF03) Maintenance" }, Items(form, "lstAutoDFs"));
                Assert.Empty(d.Dialogs);
            });
        }

        [Fact]
        public void ChooseSolutionAndDataflow_WithHyphensInTheirNames()
        {
            FormDriver.Run(d =>
            {
                d.Rows("UPDATE pbSolutionContentList SET Name = 'Sales - North' WHERE ContentID = 'SOL01'");
                d.Rows("UPDATE pbSolutionContentList SET Name = 'Re-load - nightly' WHERE ContentID = 'DF01'");
                frmMain form = StartWithSolution(d);
                Assert.Equal(new[] { "Re-load - nightly - DF01", "Weekly OLAP - DF02" }, Items(form, "cbxSelectDFs").OrderBy(s => s));
                FormDriver.Select(form, "cbxSelectDFs", Item(form, "cbxSelectDFs", "Re-load"));
                Assert.Equal(8, Items(form, "lstDfSteps").Length);
                Assert.Empty(d.Dialogs);
            });
        }

        [Fact]
        public void ChooseDataflowAndStep_ListsConvertibleStepsAndShowsDetails()
        {
            FormDriver.Run(d =>
            {
                frmMain form = StartWithSolution(d);
                FormDriver.Select(form, "cbxSelectDFs", Item(form, "cbxSelectDFs", "Nightly load"));
                Assert.Equal(8, Items(form, "lstDfSteps").Length);
                FormDriver.Select(form, "cbxSelectDFs", Item(form, "cbxSelectDFs", "Weekly OLAP"));
                Assert.Equal(7, Items(form, "lstDfSteps").Length);
                FormDriver.Select(form, "lstDfSteps", Item(form, "lstDfSteps", "Build cubes - "));
                Assert.Equal("Build cubes", FormDriver.Get<TextBox>(form, "tbName").Text);
                Assert.Equal("BuildCubeCommand", FormDriver.Get<TextBox>(form, "tbOrgType").Text);
                Assert.Contains("<Cubes>", FormDriver.Get<TextBox>(form, "tbOrgExpr").Text);
                Assert.True(FormDriver.Get<Button>(form, "btnConvert").Enabled);
                Assert.False(FormDriver.Get<Button>(form, "btnSave").Enabled);
                Assert.Empty(d.Dialogs);
            });
        }

        [Fact]
        public void TryConvert_TurnsEveryOldTypeIntoNewCommands()
        {
            var expected = new Dictionary<string, string>
            {
                { "Load sources", "ReloadFactRecordsCommand 1" }, { "Parallel load", "ParallelProcessingCommand 1" },
                { "Load dimensions", "ModuleCommand 2" }, { "Load cube trees", "ModuleCommand 1" }, { "Dimension views", "ModuleCommand 1" },
                { "Load facts", "ModuleCommand 1" }, { "Load cube facts", "ModuleCommand 1" }, { "Aggregate facts", "ModuleCommand 2" },
                { "Delete OLAP", "OlapCommand 1" }, { "Build cubes", "OlapCommand 2" }, { "Remove dimensions", "OlapCommand 1" },
                { "Process cubes", "OlapCommand 2" }, { "Process OLAP", "OlapCommand 2" }, { "Backup OLAP", "OlapCommand 1" },
                { "Restore OLAP", "OlapCommand 1" },
            };
            FormDriver.Run(d =>
            {
                frmMain form = StartWithSolution(d);
                var converted = new Dictionary<string, string>();
                var expressions = new Dictionary<string, string>();
                foreach (string dataflow in new[] { "Nightly load", "Weekly OLAP" })
                {
                    FormDriver.Select(form, "cbxSelectDFs", Item(form, "cbxSelectDFs", dataflow));
                    foreach (string step in Items(form, "lstDfSteps"))
                    {
                        string name = step.Substring(0, step.IndexOf(" - "));
                        ConvertStep(form, dataflow, name);
                        converted[name] = FormDriver.Get<TextBox>(form, "tbNewType").Text + " " + Items(form, "cbxConvertedSteps").Length;
                        expressions[name] = FormDriver.Get<TextBox>(form, "tbNewExpr").Text;
                        Assert.StartsWith("Converting step " + name, FormDriver.Get<TextBox>(form, "tbMessage").Text);
                    }
                }
                Assert.Equal(expected.OrderBy(e => e.Key), converted.OrderBy(e => e.Key));
                Assert.Empty(d.Dialogs);

                // the looked-up names and data source ids
                var reload = (ReloadFactRecordsCommand)ServerCommandSerializer.Deserialize("ReloadFactRecordsCommand", expressions["Load sources"]);
                Assert.Equal(new[] { "DST01:DS01", "DST02:DS01", "DST03:DS01" }, reload.ReloadSettings.Select(e => e.Key.Id + ":" + e.Key.TagData));
                var removal = (OlapCommand)ServerCommandSerializer.Deserialize("OlapCommand", expressions["Remove dimensions"]);
                Assert.Equal("Sales", removal.ModuleName);
                Assert.Equal(2, removal.Commands.Count);
                Assert.Contains("<ObjectName>Product</ObjectName>", removal.Commands[1]);
                Assert.Equal("*ServerDB," + d.Server.DataSource + ",pbSolSample,*", removal.SolutionDb);
            });
        }

        [Fact]
        public void TryConvert_AggregateWithoutModuleGroupRowsIsRefused()
        {
            FormDriver.Run(d =>
            {
                d.Rows("DELETE FROM pbModuleDefinition");
                frmMain form = StartWithSolution(d);
                ConvertStep(form, "Nightly load", "Aggregate facts");
                Assert.Equal("Error converting step..", FormDriver.Get<TextBox>(form, "tbMessage").Text);
                Assert.False(FormDriver.Get<Button>(form, "btnSave").Enabled);
                Assert.Empty(d.Dialogs);
            });
        }

        [Fact]
        public void Save_UpdatesOneStepOrInsertsChainedSteps()
        {
            FormDriver.Run(d =>
            {
                frmMain form = StartWithSolution(d);
                ConvertStep(form, "Weekly OLAP", "Delete OLAP");
                FormDriver.Click(form, "btnSave");
                ConvertStep(form, "Weekly OLAP", "Build cubes");
                FormDriver.Click(form, "btnSave");
                Assert.Empty(d.Dialogs);
                Assert.Equal(new[] { "Remove dimensions", "Process cubes", "Process OLAP", "Backup OLAP", "Restore OLAP" }, Items(form, "lstDfSteps").Select(s => s.Substring(0, s.IndexOf(" - "))));

                List<string> steps = d.Rows("SELECT BatchStepID, Name, CLRType, Sequence, GoNextConditions, LastChangedBy IS NULL FROM pbBatchStep WHERE BatchID='DF02' AND Sequence <= 5 ORDER BY Sequence");
                Assert.Equal(4, steps.Count);
                Assert.Equal("S0201|Delete OLAP|OlapCommand|1||0", steps[0]);
                Assert.StartsWith("S0202|Build cubes|OlapCommand|2|", steps[1]);
                Assert.Contains("TargetBatchStepID=\"S0202_1\"", steps[1]);
                Assert.Equal("S0202_1|Build cubes(1)|OlapCommand|3||1", steps[2]);
                Assert.StartsWith("S0203|Remove dimensions|RemoveDimensionsFromOLAPCommand|5|", steps[3]);
                Assert.Contains("<ModuleName>Stock</ModuleName>", d.Rows("SELECT Expression FROM pbBatchStep WHERE BatchStepID='S0202_1'")[0]);
                Assert.Equal(new[] { "S0202|450|20", "S0202_1|120|180", "S0203|120|340" },
                    d.Rows("SELECT BatchStepID, X, Y FROM pbBatchUIInfo WHERE BatchID='DF02' AND BatchStepID IN ('S0202','S0202_1','S0203') ORDER BY Y"));

                // a second multi-step save in the same list keeps the order
                ConvertStep(form, "Weekly OLAP", "Process cubes");
                FormDriver.Click(form, "btnSave");
                Assert.Equal("S0201 S0202 S0202_1 S0203 S0204 S0204_1 S0205 S0206 S0207",
                    string.Join(" ", d.Rows("SELECT BatchStepID FROM pbBatchStep WHERE BatchID='DF02' ORDER BY Sequence")));
                Assert.Empty(d.Dialogs);
            });
        }

        [Fact]
        public void Save_FailedInsertLeavesTheDataflowAsItWas()
        {
            FormDriver.Run(d =>
            {
                d.Rows("INSERT INTO pbBatchStep (BatchID, BatchStepID, Name, CLRType, Sequence) VALUES ('DF02', 'S0202_1', 'Notify', 'GenericSQLCommand', 99)");
                string sql = "SELECT BatchStepID, CLRType, Sequence FROM pbBatchStep WHERE BatchID='DF02' ORDER BY Sequence";
                List<string> before = d.Rows(sql);
                frmMain form = StartWithSolution(d);
                ConvertStep(form, "Weekly OLAP", "Build cubes");
                FormDriver.Click(form, "btnSave");
                Assert.Equal(new[] { "Error inserting new step" }, d.Dialogs.Select(t => t.Split(':')[0]));
                Assert.Equal(before, d.Rows(sql));

                // a later multi-step save still moves the sequences after its own step
                ConvertStep(form, "Weekly OLAP", "Process cubes");
                FormDriver.Click(form, "btnSave");
                Assert.Equal("S0201 S0202 S0203 S0204 S0204_1 S0205 S0206 S0207 S0202_1",
                    string.Join(" ", d.Rows("SELECT BatchStepID FROM pbBatchStep WHERE BatchID='DF02' ORDER BY Sequence")));
            });
        }

        [Fact]
        public void ConvertSelectedDataflows_WithAndWithoutLoadSourceData()
        {
            FormDriver.Run(d =>
            {
                frmMain form = StartWithSolution(d);
                FormDriver.Get<ListBox>(form, "lstAutoDFs").ContextMenu.MenuItems[0].PerformClick();
                RunAuto(form, true, false, false);
                Assert.Empty(d.Dialogs);
                Assert.Equal(new[] { "S0101|LoadSourceDataCommand", "S0102|ParallelProcessingCommand" },
                    d.Rows("SELECT BatchStepID, CLRType FROM pbBatchStep WHERE CLRType NOT IN ('OlapCommand','ModuleCommand','GenericSQLCommand','XMLACommand') ORDER BY BatchStepID"));
                Assert.Equal("S0101 S0102 S0103 S0103_1 S0104 S0105 S0106 S0107 S0108 S0108_1 S0109",
                    string.Join(" ", d.Rows("SELECT BatchStepID FROM pbBatchStep WHERE BatchID='DF01' ORDER BY Sequence")));
                Assert.Contains("TargetBatchStepID=\"S0104\"", d.Rows("SELECT GoNextConditions FROM pbBatchStep WHERE BatchStepID='S0103_1'")[0]);
                Assert.Equal(new[] { "(DF01) Nightly load - Converted Ok", "(DF02) Weekly OLAP - Converted Ok", "(DF03) Maintenance" }, Items(form, "lstAutoDFs"));
                Assert.Contains("No steps to convert in Maintenance (DF03)", Items(form, "lstLog"));

                RunAuto(form, true, true, false);
                Assert.Equal(new[] { "ReloadFactRecordsCommand|0", "ParallelProcessingCommand|0" },
                    d.Rows("SELECT CLRType, Expression LIKE '%LoadSourceDataCommand%' FROM pbBatchStep WHERE BatchStepID IN ('S0101','S0102') ORDER BY BatchStepID"));
                Assert.Contains("No steps to convert in Weekly OLAP (DF02)", Items(form, "lstLog"));
                Assert.Empty(d.Dialogs);
            });
        }

        [Fact]
        public void CheckConnectionParameters_FixesSolutionDbAndSolutionId()
        {
            FormDriver.Run(d =>
            {
                frmMain form = StartWithSolution(d);
                FormDriver.Get<ListBox>(form, "lstAutoDFs").ContextMenu.MenuItems[0].PerformClick();
                RunAuto(form, false, false, true);
                Assert.Empty(d.Dialogs);

                string solutionDb = "<SolutionDb>*ServerDB," + d.Server.DataSource + ",pbSolSample,*</SolutionDb>";
                Assert.All(d.Rows("SELECT Expression FROM pbBatchStep WHERE BatchStepID IN ('S0109','S0201','S0301')"), e => Assert.Contains(solutionDb, e));
                Assert.Contains("<SolutionId>SOL01</SolutionId>", d.Rows("SELECT Expression FROM pbBatchStep WHERE BatchStepID='S0109'")[0]);
                Assert.Contains("Connection and SolutionID changed for step (S0109) Update statistics - Update statistics", Items(form, "lstLog"));
                Assert.All(Items(form, "lstAutoDFs"), i => Assert.EndsWith(" - Connection fixed", i));
            });
        }

        [Fact]
        public void Validate_MarksTheCheckedDataflows()
        {
            FormDriver.Run(d =>
            {
                frmMain form = StartWithSolution(d);
                FormDriver.Get<TabControl>(form, "tabControl1").SelectedIndex = 1;
                FormDriver.Get<CheckedListBox>(form, "lstAutoDFs").SetItemChecked(2, true);
                FormDriver.Click(form, "btnAutoValidate");
                Assert.Equal(new[] { "(DF01) Nightly load", "(DF02) Weekly OLAP", "(DF03) Maintenance - Converted Ok" }, Items(form, "lstAutoDFs"));
                Assert.Empty(d.Dialogs);
            });
        }

        [Fact]
        public void Log_CopiesToClipboardAndClears()
        {
            FormDriver.Run(d =>
            {
                frmMain form = StartWithSolution(d);
                FormDriver.Get<CheckedListBox>(form, "lstAutoDFs").SetItemChecked(2, true);
                RunAuto(form, true, true, false);
                string[] log = Items(form, "lstLog");
                Assert.Equal(new[] { "Converting dataflow for Maintenance (DF03)", "No steps to convert in Maintenance (DF03)" }, log.Skip(1));

                ListBox lstLog = FormDriver.Get<ListBox>(form, "lstLog");
                lstLog.ContextMenu.MenuItems[0].PerformClick();
                Assert.Equal(string.Join("", log.Select(l => l + System.Environment.NewLine)), Clipboard.GetText());
                lstLog.ContextMenu.MenuItems[1].PerformClick();
                Assert.Empty(Items(form, "lstLog"));
            });
        }

        [Fact]
        public void Help_ShowsHowToUseTheProgram()
        {
            FormDriver.Run(d =>
            {
                FormDriver.Click(d.Start(), "btnHelp");
                Assert.StartsWith("How to use Pelrovan Studio 5x to 6x Dataflow Converter: 1. \"Connect to Server\"", Assert.Single(d.Dialogs));
            });
        }
    }
}
