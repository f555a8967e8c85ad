/*
 * Drives a Windows Forms tool that rewrites dataflow steps stored in SQL Server: it lists the 6.x
 * solution databases, loads the pbBatchStep rows that BatchStep's type and load-source filters
 * select, asks ConvertStep for replacement command(s) and writes them back. Choosing a solution
 * sets ConnectionBuilder.InitialCatalog and SolutionId, and every later query opens its own
 * connection from that builder. The Manual tab goes from dataflow to step to TryConvertStep to
 * SaveSteps, one step at a time. The Automatic tab runs the same conversion and save over each
 * checked dataflow, then can run ConvertStep.CheckStepConnection over all of its steps. When a
 * conversion yields several commands, the original step is updated and further steps are inserted,
 * all in one transaction that also shifts later sequences, rewires GoNextConditions and lays out
 * the new steps in pbBatchUIInfo.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace PS6DataflowConverter
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Starts on the "master" catalog and is switched to the chosen solution database by
        /// SetSelectedSolution; each query method opens a fresh SqlConnection from its
        /// ConnectionString, so changing the catalog here redirects all later work.
        /// </summary>
        private SqlConnectionStringBuilder ConnectionBuilder { get; set; }
        /// <summary>
        /// Taken from the last " - " part of the chosen solution entry; used to filter the
        /// Automatic list, as the SolutionID of inserted steps and for the connection check.
        /// </summary>
        private string SolutionId { get; set; }
        /// <summary>
        /// Set both by a manual dataflow selection and by ConvertDataflow for each checked
        /// dataflow, so it holds whichever dataflow was handled last.
        /// </summary>
        private string CurrentBatchId { get; set; }
        /// <summary>
        /// Used only to label log lines and error messages; an empty value just leaves the dataflow
        /// name blank in the log.
        /// </summary>
        private string CurrentBatchName { get; set; }
        /// <summary>
        /// The step being converted and saved. The multi-step save reads its BatchID, Sequence and
        /// BatchStepID to shift later steps and derive the new step IDs, so it must point at the
        /// step whose converted list is being saved.
        /// </summary>
        private BatchStep CurrentStep { get; set; }
        /// <summary>
        /// Holds the extra commands returned by the most recent conversion, whether manual or
        /// automatic.
        /// </summary>
        private List<string> AdditionalCommands { get; set; }
        /// <summary>
        /// Non-null only while a multi-step save is running; while it is set, UpdateCurrentStep,
        /// SaveNewStep, FixBatchSequences and UpdateBatchUIInfo run on its connection and inside it
        /// instead of opening their own connections.
        /// </summary>
        private SqlTransaction SaveTransaction { get; set; }

        public frmMain()
        {
            InitializeComponent();

            try
            {
                // The tabs stay disabled until a solution is chosen, because FillDataflows is the
                // only place that enables them.
                tabControl1.Enabled = false;
                // SetConnection returns false when no server is stored in the settings, and the
                // solution list is then left empty until the user connects.
                if (SetConnection())
                {
                    FillSolutions();
                }

                // Exceptions from any step here are swallowed, so a failing start still shows the
                // form and leaves the user free to use "Connect to Server".
                InitLog();
                InitAuto();
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Builds the connection string from the stored settings without opening a connection. It
        /// returns false only when no server name is stored; otherwise the builder points at
        /// master, which FillSolutions needs in order to query sys.databases.
        /// </summary>
        private bool SetConnection()
        {
            if(string.IsNullOrEmpty(Properties.Settings.Default.SQLServer))
            {
                return false;
            }

            ConnectionBuilder = new SqlConnectionStringBuilder {DataSource = Properties.Settings.Default.SQLServer};

            ConnectionBuilder.InitialCatalog = "master";
            // With integrated security the Windows login is used and UserID/Password are left
            // unset; otherwise the stored SQL login is applied.
            if(Properties.Settings.Default.UseIntegratedSecurity)
            {
                ConnectionBuilder.IntegratedSecurity = true;
            }
            else
            {
                ConnectionBuilder.IntegratedSecurity = false;
                ConnectionBuilder.UserID = Properties.Settings.Default.UserName;
                ConnectionBuilder.Password = Properties.Settings.Default.Password;
            }

            // The label shows the target of the built string; no connection has been tried at this
            // point.
            lblConnectionInfo.Text = "Connected to " + ConnectionBuilder.DataSource + "." + ConnectionBuilder.InitialCatalog;
   
            return true;
        }

        /// <summary>
        /// Lists every solution held in a 6.x database whose name starts with "pbSol". It reads the
        /// database names first and then switches one connection through each database, so all of
        /// the work shares a single open connection.
        /// </summary>
        private void FillSolutions()
        {
            try
            {
                cbxSolutions.Items.Clear();

                using (var connection = new SqlConnection(ConnectionBuilder.ConnectionString))
                {
                    connection.Open();
                    // The names are buffered in a list first, because the reader must be closed
                    // before the same connection can run other commands or change database.
                    List<string> dbs = new List<string>();

                    string sql = @"SELECT name FROM sys.databases WHERE name LIKE 'pbSol%'";

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    dbs.Add(dr.GetString(0));
                                }
                            }
                        }
                    }

                    // Each database is handled in its own try block, so one that lacks the version
                    // or content tables, or holds a NULL name or ID, is skipped and the rest are
                    // still listed.
                    foreach (string db in dbs)
                    {
                        if (string.IsNullOrEmpty(db))
                        {
                            continue;
                        }

                        try
                        {
                            // ChangeDatabase keeps the connection open and switches its catalog,
                            // so no new connection is needed per database.
                            connection.ChangeDatabase(db);

                            bool is6x = false;

                            using (SqlCommand command = new SqlCommand("SELECT VersionID FROM _pbDBCURVER", connection))
                            {
                                // ExecuteScalar returns null when the table has no rows, and a
                                // DBNull value prints as an empty string, so in both cases the
                                // database is not treated as 6.x.
                                object versionId = command.ExecuteScalar();
                                // Only the first character is checked: "6.1" and "60" both count
                                // as 6.x, while "5.2" does not.
                                if (versionId != null && versionId.ToString().StartsWith("6"))
                                {
                                    is6x = true;
                                }
                            }

                            if (is6x)
                            {
                                using (SqlCommand command = new SqlCommand("SELECT Name, ContentID FROM pbSolutionContentList WHERE ContentType='contentType_Solution'", connection))
                                {
                                    using (SqlDataReader dr = command.ExecuteReader())
                                    {
                                        if (dr.HasRows)
                                        {
                                            while (dr.Read())
                                            {
                                                // The entry format "database - name - contentId" is
                                                // parsed back by SetSelectedSolution, which uses
                                                // only the first part and the last part.
                                                var solution = string.Format("{0} - {1} - {2}", db, dr.GetString(0), dr.GetString(1));
                                                cbxSolutions.Items.Add(solution);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // The combo box is enabled even when nothing was found, but an exception from the
                // outer block skips this line and leaves it in its previous state.
                cbxSolutions.Enabled = true;

            }
            catch (Exception ex)
            {
                ShowException("Error filling solutions.", ex);
            }
        }

        /// <summary>
        /// Parses the chosen "database - name - contentId" entry. Only parts[0] and the last part
        /// are used, so a solution name that itself contains " - " still yields the right database
        /// and ID; an entry with fewer than three parts is ignored and nothing changes.
        /// </summary>
        private void SetSelectedSolution()
        {
            if(cbxSolutions.SelectedItem == null)
            {
                return;
            }

            var cbxItem = cbxSolutions.SelectedItem as string;
            if(string.IsNullOrEmpty(cbxItem))
            {
                return;
            }

            var parts = cbxItem.Split(new[] { " - " }, StringSplitOptions.None);

            if(parts.Length<3)
            {
                return;
            }

            // From here on, every new connection opens the solution database instead of master.
            ConnectionBuilder.InitialCatalog = parts[0].Trim();

            lblConnectionInfo.Text = "Connected to " + ConnectionBuilder.DataSource + "." + ConnectionBuilder.InitialCatalog;

            SolutionId = parts[parts.Length - 1].Trim();

            FillDataflows();
        }

        /// <summary>
        /// Reloads both tabs for the newly chosen solution and then unlocks the tab control.
        /// </summary>
        private void FillDataflows()
        {
            FillManualDataflows();
            FillAutoDataflows();
            tabControl1.Enabled = true;
        }

        private void ShowException(string hdr, Exception ex)
        {
            // The message repeats ex.Message above the full ToString output, so the stack trace is
            // visible in the dialog as well.
            MessageBox.Show(ex.Message + Environment.NewLine + Environment.NewLine + ex.ToString(), hdr, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void ShowHelp()
        {
            MessageBox.Show(
                "1. \"Connect to Server\": enter the SQL Server and the login; the 6.x solutions of all pbSol* databases are listed." + Environment.NewLine +
                "2. \"Select solution\": pick the solution to convert." + Environment.NewLine + Environment.NewLine +
                "Manual tab: select a dataflow, then one of its steps to replace; \"Try convert Dataflow Step\" shows the new command(s), " +
                "\"Save\" writes them into the dataflow." + Environment.NewLine + Environment.NewLine +
                "Automatic tab: check the dataflows (right-click: select/deselect all) and choose the options: " +
                "\"Substitute obsolete commands\" converts and saves every step that can be converted, " +
                "\"Also convert LoadSourceDataCommand ...\" includes those steps, " +
                "\"Check command connection parameters\" sets SolutionDb and SolutionId in every step. " +
                "\"Convert selected dataflows\" runs them; \"Validate selected dataflows\" marks them as done." + Environment.NewLine + Environment.NewLine +
                "Log tab: what was done; right-click to copy it to the clipboard or clear it.",
                "How to use " + Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Fills the Manual tab in two queries: first the distinct BatchIDs of steps that match
        /// BatchStep's type list or load-source condition, then the names of those batches. It is
        /// not filtered by SolutionId, so it covers every matching dataflow in the database,
        /// whatever solution it belongs to.
        /// </summary>
        private void FillManualDataflows()
        {
            try
            {
                cbxSelectDFs.Items.Clear();
                lstDfSteps.Items.Clear();
                

                using (var connection = new SqlConnection(ConnectionBuilder.ConnectionString))
                {
                    connection.Open();

                    // No parentheses are needed around the OR here because it is the whole WHERE
                    // clause; compare SelectDataFlow, where an added BatchID test forces them.
                    string sql = "SELECT DISTINCT BatchID FROM pbBatchStep WHERE CLRType IN (" + BatchStep.GetClrTypes() + ")" + " OR " + BatchStep.GetLoadDataSourceWhere();
                    string idParameters = "";
                    List<string> ids = new List<string>();

                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while(dr.Read())
                                {
                                    string id = dr.GetString(0);
                                    if(!string.IsNullOrEmpty(id))
                                    {
                                        // Builds one named parameter per ID. For example, with two
                                        // IDs the list becomes "@id0,@id1", and the loop below
                                        // binds @id0 and @id1 to them in the same order.
                                        if(idParameters.Length>0)
                                        {
                                            idParameters += ",";
                                        }
                                        idParameters += "@id" + ids.Count.ToString();
                                        ids.Add(id);
                                    }
                                }
                            }
                        }
                    }

                    // With no matching steps no second query runs, so the IN list is never empty.
                    if (idParameters.Length > 0)
                    {
                        using (SqlCommand command = new SqlCommand("SELECT Name,ContentID FROM pbSolutionContentList WHERE ContentID in (" + idParameters+ ")", connection))
                        {
                            for (int i = 0; i < ids.Count; i++)
                            {
                                command.Parameters.AddWithValue("@id" + i.ToString(), ids[i]);
                            }

                            using (SqlDataReader dr = command.ExecuteReader())
                            {
                                if (dr.HasRows)
                                {
                                    while (dr.Read())
                                    {
                                        cbxSelectDFs.Items.Add(string.Format("{0} - {1}", dr.GetString(0), dr.GetString(1)));
                                    }
                                }
                            }
                        }
                    }
                }

                // The buttons wait for a step to be chosen; ShowDetails enables Convert, and a
                // successful conversion enables Save.
                if (cbxSelectDFs.Items.Count > 0)
                {
                    btnConvert.Enabled = false;
                    btnSave.Enabled = false;
                }
            }

            catch (Exception ex)
            {
                ShowException("Error filling dataflows.", ex);
            }
        }

        /// <summary>
        /// Loads the convertible steps of the chosen dataflow into lstDfSteps. The entry is "name -
        /// id"; everything before the last " - " is joined back as the name, so "Load - Daily - X1"
        /// gives the name "Load - Daily" and the ID "X1".
        /// </summary>
        private void SelectDataFlow()
        {
            try
            {
                if (cbxSelectDFs.SelectedItem == null)
                {
                    return;
                }

                var cbxItem = cbxSelectDFs.SelectedItem as string;
                if (string.IsNullOrEmpty(cbxItem))
                {
                    return;
                }

                var parts = cbxItem.Split(new[] { " - " }, StringSplitOptions.None);

                if (parts.Length < 2)
                {
                    return;
                }

                CurrentBatchName = string.Join(" - ", parts, 0, parts.Length - 1).Trim();
                CurrentBatchId = parts[parts.Length - 1].Trim();

                if(string.IsNullOrEmpty(CurrentBatchId))
                {
                    return;
                }

                lstDfSteps.Items.Clear();

                // Clearing the details also drops CurrentStep, so a step of the previous dataflow
                // can no longer be converted or saved.
                ClearDetails();

                using (var connection = new SqlConnection(ConnectionBuilder.ConnectionString))
                {
                    connection.Open();

                    // The OR is wrapped in parentheses so that the BatchID test applies to both
                    // the type list and the load-source condition.
                    using (SqlCommand command = new SqlCommand("SELECT " + BatchStep.GetColumns() + " FROM pbBatchStep WHERE BatchID=@batchId AND (CLRType in (" + BatchStep.GetClrTypes()+ ")"+ " OR " + BatchStep.GetLoadDataSourceWhere()+")", connection))
                    {
                        command.Parameters.AddWithValue("@batchId", CurrentBatchId);

                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    var batchStep = new BatchStep();
                                    batchStep.Fill(dr);

                                    // The BatchStep objects themselves are listed, so ShowDetails
                                    // and the post-save sequence update in SaveSteps work on the
                                    // same instances.
                                    lstDfSteps.Items.Add(batchStep);
                                }
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                ShowException("Error filling dataflow steps.", ex);
            }
        }

        /// <summary>
        /// Resets the details panel to its empty, disabled state and forgets CurrentStep, so
        /// Convert and Save stay off until another step is selected.
        /// </summary>
        private void ClearDetails()
        {
            pnlDetails.Enabled = false;
            btnConvert.Enabled = false;
            btnSave.Enabled = false;
            tbName.Text = null;
            tbDesc.Text = null;
            tbOrgType.Text = null;
            tbOrgExpr.Text = null;
            tbNewType.Text = null;
            tbNewExpr.Text = null;
            cbxConvertedSteps.Items.Clear();
            tbMessage.Text = null;
            CurrentStep = null;
        }

        /// <summary>
        /// Copies the selected step into the detail boxes and makes it CurrentStep. Save stays
        /// disabled until TryConvertStep has filled cbxConvertedSteps, so only a fresh conversion
        /// of this step can be saved.
        /// </summary>
        private void ShowDetails()
        {
            try
            {
                if (lstDfSteps.SelectedItem == null)
                {
                    return;
                }

                var step = lstDfSteps.SelectedItem as BatchStep;
                if (step == null)
                {
                    return;
                }

                CurrentStep = step;

                tbName.Text = step.Name;
                tbDesc.Text = step.Description;
                tbOrgType.Text = step.CLRType;
                tbOrgExpr.Text = step.Expression;
                // Shows the step's NewCLRType and NewExpression as they stand on selection;
                // TryConvertStep clears these boxes and refills them from the converted list.
                tbNewType.Text = step.NewCLRType;
                tbNewExpr.Text = step.NewExpression;
                cbxConvertedSteps.Items.Clear();
                pnlDetails.Enabled = true;
                btnConvert.Enabled = true;
                btnSave.Enabled = false;
            }
            catch (Exception ex)
            {
                ShowException("Error showing batch step details", ex);
            }
        }

        /// <summary>
        /// Asks ConvertStep for the replacement of CurrentStep and lists the result: one
        /// NewBatchStep built from the step, then one extra NewBatchStep per non-empty additional
        /// command, each with that command as its Expression. Selecting index 0 fires
        /// cbxSteps_SelectedIndexChanged, which shows the first entry.
        /// </summary>
        private void TryConvertStep()
        {
            try
            {
                tbNewType.Text = "";
                tbNewExpr.Text = "";
                cbxConvertedSteps.Items.Clear();

                List<string> additionalCommands;
                // When Convert returns false, the list stays empty and Save stays disabled, so
                // nothing can be written for this step.
                if (ConvertStep.Convert(CurrentStep, ConnectionBuilder, out additionalCommands))
                {
                    var newStep = new NewBatchStep(CurrentStep);
                    cbxConvertedSteps.Items.Add(newStep);
                    if (additionalCommands != null)
                    {
                        foreach (string command in additionalCommands)
                        {
                            // Empty commands are skipped, so the number of saved steps is one plus
                            // the number of non-empty extra commands.
                            if (!string.IsNullOrEmpty(command))
                            {
                                newStep = new NewBatchStep(CurrentStep);
                                newStep.Expression = command;
                                cbxConvertedSteps.Items.Add(newStep);
                            }
                        }
                    }

                    AdditionalCommands = additionalCommands;

                    cbxConvertedSteps.SelectedIndex = 0;
                    btnSave.Enabled = true;
                }
                else
                {
                    // Only a false return reaches here; an exception goes to the catch block and
                    // shows its own message instead.
                    tbMessage.Text = "Error converting step..";
                }

            }
            catch (Exception ex)
            {
                ShowException("Error converting batch step", ex);
                tbMessage.Text = ex.Message;
            }
        }

        /// <summary>
        /// Shows the chosen converted entry. Every entry carries the step it came from as OrgStep,
        /// so the notes box shows that step's Message whichever entry is picked.
        /// </summary>
        private void SelectConvertedStep()
        {
            tbNewType.Text = "";
            tbNewExpr.Text = "";

            if(cbxConvertedSteps.SelectedItem==null)
            {
                return;
            }

            var step = (cbxConvertedSteps.SelectedItem as NewBatchStep);

            tbNewType.Text = step.CLRType;
            tbNewExpr.Text = step.Expression;
            tbMessage.Text = step.OrgStep.Message;
        }

        /// <summary>
        /// Finds a user name for LastChangedBy and CreatedBy: the Windows identity first, then the
        /// thread principal, then the environment user name. Any exception gives "NA".
        /// </summary>
        public static string CurrentUserID
        {
            get
            {
                try
                {
                    string user = WindowsIdentity.GetCurrent().Name;

                    if (string.IsNullOrEmpty(user))
                    {
                        user = Thread.CurrentPrincipal.Identity.Name;
                    }

                    if (string.IsNullOrEmpty(user))
                    {
                        user = Environment.UserName;
                    }

                    return user;
                }
                catch
                {
                    return "NA";
                }
            }
        }

        /// <summary>
        /// Saves the manual conversion of CurrentStep. The values come from the NewBatchStep
        /// objects held in cbxConvertedSteps, so the text boxes are not read back. A successful
        /// save removes the step from the list and clears the details.
        /// </summary>
        private void SaveSteps()
        {
            try
            {
                if (CurrentStep == null)
                {
                    tbMessage.Text = "Nothing to save. No current step..";
                    return;
                }

                List<NewBatchStep> newBatchSteps = new List<NewBatchStep>();
                // Each entry was added by TryConvertStep as a NewBatchStep, which is what makes
                // this typed foreach cast succeed.
                foreach(NewBatchStep step in cbxConvertedSteps.Items)
                {
                    newBatchSteps.Add(step);
                }

                // The list is checked for entries because SaveSteps(List) reads element 0 before
                // anything else.
                if(newBatchSteps.Count == 0)
                {
                    tbMessage.Text = "Nothing to save.";
                    return;
                }

                if(SaveSteps(newBatchSteps))
                {
                    ClearAndRemoveSavedStep();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removing the saved step from lstDfSteps keeps it from being converted a second time in
        /// this session.
        /// </summary>
        private void ClearAndRemoveSavedStep()
        {
            if(CurrentStep!=null)
            {
                lstDfSteps.Items.Remove(CurrentStep);
            }

            ClearDetails();
        }

        /// <summary>
        /// Fills the Automatic tab with the dataflows of the chosen solution, ordered by SortIndex
        /// and then Name. With no SolutionId the filter value is "", and both buttons stay disabled
        /// when no rows come back.
        /// </summary>
        private void FillAutoDataflows()
        {
            try
            {
                lstAutoDFs.Items.Clear();
                btnAutoConvert.Enabled = false;
                btnAutoValidate.Enabled = false;

                using (var connection = new SqlConnection(ConnectionBuilder.ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand command = new SqlCommand("SELECT ContentID, Name FROM pbSolutionContentList WHERE SolutionID=@solutionId AND ContentType='contentType_DataFlow' ORDER BY SortIndex,Name", connection))
                    {
                        command.Parameters.AddWithValue("@solutionId", SolutionId ?? "");

                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // ContentID comes first in this SELECT, so the Dataflow is
                                    // built as (id, name); a NULL in either column throws and is
                                    // reported by the catch block.
                                    var dataflow = new Dataflow(dr.GetString(0), dr.GetString(1));
                                    lstAutoDFs.Items.Add(dataflow);
                                }
                            }
                        }
                    }
                }

                if(lstAutoDFs.Items.Count>0)
                {
                    btnAutoConvert.Enabled = true;
                    btnAutoValidate.Enabled = true;
                }
            }

            catch (Exception ex)
            {
                ShowException("Error filling dataflows for auto update.", ex);
            }
        }

        /// <summary>
        /// Marks each checked dataflow as converted without touching the database. Refresh makes
        /// the checked list redraw its items after the change.
        /// </summary>
        private void ValidateAuto()
        {
            foreach (Dataflow dataflow in lstAutoDFs.CheckedItems)
            {
                dataflow.IsConverted = true;
                lstAutoDFs.Refresh();
            }
        }

        /// <summary>
        /// Runs up to two passes over the checked dataflows: substitution first, then the
        /// connection check. Each pass can be switched off by its check box. An exception in the
        /// first pass returns at once, so the connection check is not run after a failed conversion
        /// pass.
        /// </summary>
        private void ConvertAuto()
        {
            try
            {
                if (chkAutoConvert.Checked)
                {
                    lstLog.Items.Add("--------------------Auto Conversion--------------------");

                    foreach (Dataflow dataflow in lstAutoDFs.CheckedItems)
                    {
                        lstLog.Items.Add("Converting dataflow for " + dataflow.Name + " (" + dataflow.Id + ")");
                        // A false result only flags the dataflow; the loop goes on with the next
                        // checked dataflow.
                        if (!ConvertDataflow(dataflow))
                        {
                            dataflow.HasError = true;
                        }
                        lstAutoDFs.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException("Error converting dataflows.", ex);
                return;
            }

            try
            {
                if (chkAutoConnection.Checked)
                {
                    lstLog.Items.Add("--------------------Connection check--------------------");
                    foreach (Dataflow dataflow in lstAutoDFs.CheckedItems)
                    {
                        lstLog.Items.Add("Checking dataflow connections for " + dataflow.Name + " (" + dataflow.Id + ")");
                        if (!CheckDataflowConnections(dataflow))
                        {
                            dataflow.HasError = true;
                        }
                        lstAutoDFs.Refresh();
                    }
                }
             }
            catch (Exception ex)
            {
                ShowException("Error checking/updating connections in dataflows.", ex);
            }
        }

        /// <summary>
        /// Converts and saves every step of one dataflow that needs it, and sets IsConverted from
        /// the result. One failing step makes the result false, but the remaining steps are still
        /// processed.
        /// </summary>
        private bool ConvertDataflow(Dataflow dataflow)
        {
            try
            {
                // These fields are set so that the log lines written by the save methods name this
                // dataflow.
                CurrentBatchId = dataflow.Id;
                CurrentBatchName = dataflow.Name;

                bool isValid = true;


                // With chkLoad checked, steps matching the load-source condition are included as
                // well as those in the type list.
                List<BatchStep> invalidBatchSteps = GetInvalidBatchSteps(dataflow.Id, chkLoad.Checked);

                if (invalidBatchSteps.Count == 0)
                {
                    lstLog.Items.Add("No steps to convert in " + dataflow.Name + " (" + dataflow.Id + ")");
                    return true;
                }

                // last first: a multi-step save moves the sequences of the steps after it
                foreach(BatchStep step in invalidBatchSteps.OrderByDescending(s => s.Sequence))
                {
                    // SaveSteps reads CurrentStep for the sequence shift and the new step IDs, so
                    // it must be this step before the save.
                    CurrentStep = step;

                    List<NewBatchStep> newBatchSteps = new List<NewBatchStep>();

                    List <string> additionalCommands;
                    if (ConvertStep.Convert(step, ConnectionBuilder, out additionalCommands))
                    {
                        var newStep = new NewBatchStep(step);
                        newBatchSteps.Add(newStep);
                        if (additionalCommands != null)
                        {
                            foreach (string command in additionalCommands)
                            {
                                if (!string.IsNullOrEmpty(command))
                                {
                                    newStep = new NewBatchStep(step);
                                    newStep.Expression = command;
                                    newBatchSteps.Add(newStep);
                                }
                            }
                        }

                        AdditionalCommands = additionalCommands;

                        // newBatchSteps always holds at least the first converted step at this
                        // point, so the else branch is not reached through this path.
                        if (newBatchSteps.Count > 0)
                        {
                            if (!SaveSteps(newBatchSteps))
                            {
                                isValid = false;
                            }
                        }
                        else
                        {
                            isValid = false;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                dataflow.IsConverted = isValid;

                return isValid;
            }
            catch (Exception)
            {
                throw;
            }
        }
        
         /// <summary>
         /// Runs ConvertStep.CheckStepConnection over every step of the dataflow, not just the
         /// convertible ones, writing the expression back when the check reports a substitution or
         /// a correction. Failures are recorded in dataflow.HasError directly, and the method
         /// returns true whenever it returns.
         /// </summary>
         private bool CheckDataflowConnections(Dataflow dataflow)
        {
            try
            {
                bool isValid = true;


                List<BatchStep> batchSteps = GetAllBatchSteps(dataflow.Id);

                if (batchSteps.Count == 0)
                {
                    lstLog.Items.Add("No steps to convert in " + dataflow.Name + " (" + dataflow.Id + ")");
                    return true;
                }

                foreach (BatchStep step in batchSteps)
                {
                    string message = "";
                    bool substituted;
                    bool corrected;
                    // The out flags say whether the check changed the step; only then is
                    // UpdateStepExpression called, and a write that affects exactly one row sets
                    // IsConFixed.
                    if (ConvertStep.CheckStepConnection(step, ConnectionBuilder, SolutionId, out message, out substituted, out corrected))
                    {
                        if((substituted || corrected)  && UpdateStepExpression(dataflow,step))
                        {
                            dataflow.IsConFixed = true;
                        }
                    }
                    else
                    {
                        dataflow.HasError = true;
                    }

                    // The check's message is logged whether the check passed or failed.
                    if(!string.IsNullOrEmpty(message))
                    {
                        lstLog.Items.Add(message);
                    }
                 }

                return isValid;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private List<BatchStep> GetInvalidBatchSteps(string dataflowId, bool withLoadToReload)
        {
            var batchSteps = new List<BatchStep>();

            using (var connection = new SqlConnection(ConnectionBuilder.ConnectionString))
            {
                connection.Open();

                var sql = "SELECT " + BatchStep.GetColumns() + " FROM pbBatchStep WHERE BatchID=@batchId AND (CLRType in (" + BatchStep.GetClrTypes() + ")";

                if(withLoadToReload)
                {
                    sql += " OR " + BatchStep.GetLoadDataSourceWhere();
                }

                sql += ")";


                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("@batchId", dataflowId ?? "");

                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                var batchStep = new BatchStep();
                                batchStep.Fill(dr);

                                batchSteps.Add(batchStep);
                            }
                        }
                    }
                }
            }


            return batchSteps;
        }

        /// <summary>
        /// Loads every step of the dataflow, whatever its type, for the connection check. A null ID
        /// is sent as "", which matches no rows.
        /// </summary>
        private List<BatchStep> GetAllBatchSteps(string dataflowId)
        {
            var batchSteps = new List<BatchStep>();

            using (var connection = new SqlConnection(ConnectionBuilder.ConnectionString))
            {
                connection.Open();

                var sql = "SELECT " + BatchStep.GetColumns() + " FROM pbBatchStep WHERE BatchID=@batchId";


                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.Parameters.AddWithValue("@batchId", dataflowId ?? "");

                    using (SqlDataReader dr = command.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                var batchStep = new BatchStep();
                                batchStep.Fill(dr);

                                batchSteps.Add(batchStep);
                            }
                        }
                    }
                }
            }


            return batchSteps;
        }

        /// <summary>
        /// Adds the "Select all" / "Deselect all" right-click menu to the Automatic dataflow list.
        /// </summary>
        private void InitAuto()
        {
            ContextMenu menu = new ContextMenu();
            menu.MenuItems.Add(new MenuItem("Select all", new System.EventHandler(SelectAllAuto_Click)));
            menu.MenuItems.Add(new MenuItem("Deselect all", new System.EventHandler(DeselectAllAuto_Click)));

            lstAutoDFs.ContextMenu = menu;
        }

        /// <summary>
        /// Sets the check state of every item by index; any exception is swallowed, leaving the
        /// items already set as they are.
        /// </summary>
        private void SelectAllAuto(bool select)
        {
            try
            {
                for (int i = 0; i < lstAutoDFs.Items.Count; i++)
                {
                    lstAutoDFs.SetItemChecked(i, select);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a converted step list to the database. A single entry is an UPDATE of the
        /// original step, run on its own connection. Several entries run in one transaction: later
        /// sequences are shifted, IDs and sequences are given to the extra steps, GoNextConditions
        /// are chained, the original is updated and the extras are inserted. The list must not be
        /// empty, since element 0 is read before the try block.
        /// </summary>
        private bool SaveSteps(List<NewBatchStep> batchStepList)
        {
            NewBatchStep firstStep = batchStepList[0];
            SqlConnection saveConnection = null;
            try
            {
                if (batchStepList.Count == 1)
                {
                    // The single-step case keeps the step's original GoNextConditions, because no
                    // step is added after it.
                    return UpdateCurrentStep(firstStep.OrgStep.BatchID, firstStep.OrgStep.BatchStepID, firstStep.CLRType, firstStep.Expression, firstStep.OrgStep.GoNextConditions, firstStep);
                }
                else if (batchStepList.Count > 1)
                {
                    // one transaction: a failure leaves no sequence moved and no step written
                    saveConnection = new SqlConnection(ConnectionBuilder.ConnectionString);
                    saveConnection.Open();
                    SaveTransaction = saveConnection.BeginTransaction();
                    // Shifts every later step by the list count. For example, with CurrentStep at
                    // Sequence 5 and three entries, step 6 moves to 9, and the two new steps take
                    // 6 and 7 below.
                    FixBatchSequences(CurrentStep.BatchID, CurrentStep.Sequence, batchStepList.Count);

                    for (int i = 1; i < batchStepList.Count; i++)
                    {
                        NewBatchStep newStep = batchStepList[i];
                        newStep.Sequence = CurrentStep.Sequence + i;
                        // The suffixes start at 1, so a step with ID "S" gets new steps "S_1",
                        // "S_2" and so on; FixGoNextConditions builds its targets from the same
                        // pattern.
                        newStep.NewBatchStepId = CurrentStep.BatchStepID + "_" + i.ToString();
                    }

                    FixGoNextConditions(batchStepList);


                    // The first entry replaces the original row, with GoNextConditions now
                    // pointing at the first added step.
                    bool result = UpdateCurrentStep(firstStep.OrgStep.BatchID, firstStep.OrgStep.BatchStepID, firstStep.CLRType, firstStep.Expression, firstStep.GoNextConditions, firstStep);

                    if (result)
                    {
                        for (int i = 1; i < batchStepList.Count; i++)
                        {
                            NewBatchStep newStep = batchStepList[i];

                            // The inserted steps are named after the original step plus "(i)". The
                            // loop stops at the first failed insert, and the transaction is then
                            // never committed.
                            if (!SaveNewStep(firstStep.OrgStep.BatchID, newStep.NewBatchStepId, newStep.OrgStep.Name + "(" + i.ToString() + ")", newStep.Sequence, newStep.CLRType, newStep.Expression, newStep.GoNextConditions, newStep))
                            {
                                result = false;
                                break;
                            }
                        }

                        if (result)
                        {
                            // The layout rows are written inside the same transaction, so a
                            // failure there rolls back the step changes as well.
                            UpdateBatchUIInfo(batchStepList);
                            SaveTransaction.Commit();
                            // Only after the commit are the in-memory sequences of listed steps in
                            // the same batch shifted by the same count as the database rows, so
                            // the descending loop in ConvertDataflow and later saves see matching
                            // values.
                            foreach (BatchStep listed in lstDfSteps.Items)
                            {
                                // the steps still listed follow the moved sequences
                                if (listed.BatchID == CurrentStep.BatchID && listed.Sequence > CurrentStep.Sequence)
                                {
                                    listed.Sequence += batchStepList.Count;
                                }
                            }
                        }

                        return result;
                    }
                }

                // Reached when the list is empty or when the update of the first step failed; in
                // the multi-step case nothing is committed.
                return false;
            }
            catch (Exception ex)
            {
                // The step is logged and the exception rethrown; the finally block still disposes
                // the transaction and the connection.
                lstLog.Items.Add(string.Format("Error saving step {0}.{1}/{2}: {3}", CurrentBatchName, firstStep.OrgStep.Name, firstStep.CLRType, ex.Message));
                throw;
            }
            finally
            {
                // disposed uncommitted, the transaction rolls back
                SaveTransaction?.Dispose();
                SaveTransaction = null;
                saveConnection?.Dispose();
            }
        }

        /// <summary>
        /// Overwrites the type, expression and GoNextConditions of one step, identified by BatchID
        /// and BatchStepID. It uses SaveTransaction's connection when a transaction is open and its
        /// own connection otherwise. It returns true only when exactly one row changed; an
        /// exception is shown and gives false.
        /// </summary>
        private bool UpdateCurrentStep(string batchId, string batchStepId, string clrType, string expression, string goNextConditions, NewBatchStep stepInfo)
        {
            try
            {
                string sql = "UPDATE pbBatchStep SET CLRType=@clrTyp, Expression=@expression, GoNextConditions=@goNext, LastChanged=GetDate(), LastChangedBy=@user  WHERE BatchID=@batchId AND BatchStepID=@batchStepId";

                // A using block over null is allowed, so inside a transaction no connection is
                // created or disposed here.
                using (var connection = SaveTransaction == null ? new SqlConnection(ConnectionBuilder.ConnectionString) : null)
                {
                    connection?.Open();
                    using (SqlCommand command = new SqlCommand(sql, connection ?? SaveTransaction.Connection, SaveTransaction))
                    {
                        command.Parameters.Add("@clrTyp", System.Data.SqlDbType.NVarChar, 200).Value = clrType;
                        command.Parameters.Add("@expression", System.Data.SqlDbType.Text).Value = expression;
                        // A null condition is sent as DBNull, so the column becomes NULL rather
                        // than an empty string.
                        command.Parameters.Add("@goNext", System.Data.SqlDbType.Text).Value = (object)goNextConditions ?? DBNull.Value;
                        command.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 250).Value = CurrentUserID;
                        command.Parameters.AddWithValue("@batchId", batchId ?? "");
                        command.Parameters.AddWithValue("@batchStepId", batchStepId ?? "");

                        // Zero rows means no step with that BatchID and BatchStepID exists; the
                        // call then logs an error and returns false, which stops the multi-step
                        // save.
                        if (command.ExecuteNonQuery() == 1)
                        {
                            lstLog.Items.Add(string.Format("Updating Dataflow {0} - Updating Step ({1}) {2} - Type converted from {3} to {4}", CurrentBatchName, batchStepId, stepInfo.OrgStep.Name, stepInfo.OrgStep.CLRType, clrType));
                            return true;
                        }
                        else
                        {
                            lstLog.Items.Add(string.Format("Error saving step ({1}) {2} in Dataflow {0} - Not converted from {3} to {4}", CurrentBatchName, batchStepId, stepInfo.OrgStep.Name, stepInfo.OrgStep.CLRType, clrType));
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException("Error updating current step", ex);
            }
            return false;
        }

        /// <summary>
        /// Writes the step object's current Expression back after the connection check, on its own
        /// connection and outside any transaction. It returns true only when exactly one row
        /// changed; an exception is shown and gives false.
        /// </summary>
        private bool UpdateStepExpression(Dataflow dataflow, BatchStep step)
        {
            try
            {
                string sql = "UPDATE pbBatchStep SET Expression=@expression, LastChanged=GetDate(), LastChangedBy=@user  WHERE BatchID=@batchId AND BatchStepID=@batchStepId";

                using (var connection = new SqlConnection(ConnectionBuilder.ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.Add("@expression", System.Data.SqlDbType.Text).Value = step.Expression;
                        command.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 250).Value = CurrentUserID;
                        command.Parameters.AddWithValue("@batchId", step.BatchID ?? "");
                        command.Parameters.AddWithValue("@batchStepId", step.BatchStepID ?? "");

                        if (command.ExecuteNonQuery() == 1)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException("Error updating step expression", ex);
            }
            return false;
        }

        /// <summary>
        /// Inserts one added step with the given ID, sequence, type, expression and condition,
        /// stamping Created with the server time and CreatedBy with CurrentUserID. It joins
        /// SaveTransaction when one is open. It returns true when exactly one row was inserted; an
        /// exception is shown and gives false.
        /// </summary>
        private bool SaveNewStep(string batchId, string batchStepId, string stepName, int sequence, string clrType, string expression, string goNextConditions, NewBatchStep stepInfo)
        {
            try
            {
                string sql = "INSERT INTO pbBatchStep (BatchID,BatchStepID,SolutionID,[Name],[Description],[Sequence],[CLRType],[Expression],[GoNextConditions],[Created],[CreatedBy]) VALUES (@batchId, @batchStepId, @solutionId, @name, @description, @sequence, @clrType, @expression, @goNext, GETDATE(), @user)";

                using (var connection = SaveTransaction == null ? new SqlConnection(ConnectionBuilder.ConnectionString) : null)
                {
                    connection?.Open();
                    using (SqlCommand command = new SqlCommand(sql, connection ?? SaveTransaction.Connection, SaveTransaction))
                    {
                        command.Parameters.AddWithValue("@batchId", batchId ?? "");
                        command.Parameters.AddWithValue("@batchStepId", batchStepId ?? "");
                        command.Parameters.AddWithValue("@solutionId", SolutionId ?? "");
                        command.Parameters.AddWithValue("@name", stepName ?? "");
                        command.Parameters.AddWithValue("@description", "Converted 52 step");
                        command.Parameters.AddWithValue("@sequence", sequence);
                        command.Parameters.AddWithValue("@clrType", clrType ?? "");
                        command.Parameters.Add("@expression", System.Data.SqlDbType.Text).Value = expression;
                        command.Parameters.Add("@goNext", System.Data.SqlDbType.Text).Value = (object)goNextConditions ?? DBNull.Value;
                        command.Parameters.Add("@user", System.Data.SqlDbType.NVarChar, 250).Value = CurrentUserID;

                        if (command.ExecuteNonQuery() == 1)
                        {
                            lstLog.Items.Add(string.Format("Updating Dataflow {0} - Adding new Step ({1}) {2} - Type converted from {3} to {4}", CurrentBatchName, batchStepId, stepInfo.OrgStep.Name, stepInfo.OrgStep.CLRType, clrType));
                            return true;
                        }
                        else
                        {
                            lstLog.Items.Add(string.Format("Error saving step ({1}) {2} in Dataflow {0} - Not converted from {3} to {4}", CurrentBatchName, batchStepId, stepInfo.OrgStep.Name, stepInfo.OrgStep.CLRType, clrType));
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException("Error inserting new step", ex);
            }
            return false;
        }

        /// <summary>
        /// Chains the GoNextConditions of a converted list: the first step targets the first added
        /// step, each added step targets the next one, and the last keeps the original step's
        /// condition. For example, with ID "S" and three entries, the chain is S to S_1, S_1 to
        /// S_2, and S_2 to the original targets. It needs the NewBatchStepId values set by
        /// SaveSteps first.
        /// </summary>
        private void FixGoNextConditions(List<NewBatchStep> batchStepList)
        {
            var firstStep = batchStepList[0];
            
            string currentBatchStepId = firstStep.OrgStep.BatchStepID;
            string currentCondition = firstStep.OrgStep.GoNextConditions;

            for (int i = 1; i < batchStepList.Count; i++)
            {
                var currentStep = batchStepList[i];

                // The target "S_(i+1)" matches the ID that SaveSteps gives the next added step.
                // For the last entry this value is replaced just below.
                currentStep.GoNextConditions = FixGoNextConditionsStepId(currentCondition?.Trim(), currentBatchStepId + "_" + (i + 1).ToString());

                if (i == 1)
                {
                    // Built from the original condition, so the rest of its XML is kept and only
                    // the target is changed.
                    firstStep.GoNextConditions = FixGoNextConditionsStepId(currentCondition?.Trim(), currentStep.NewBatchStepId);
                }

                if (i == batchStepList.Count - 1)
                {
                    // The last added step takes over the original, untouched condition, so the
                    // flow continues where the replaced step used to lead.
                    currentStep.GoNextConditions = currentCondition;
                }

            }
        }

        /// <summary>
        /// Points a condition at nextId by rewriting its first TargetBatchStepID attribute. The
        /// text from the attribute up to the next "&gt;" is replaced, so '&lt;CommandFlowCondition
        /// TargetBatchStepID="A"&gt;' becomes '&lt;CommandFlowCondition
        /// TargetBatchStepID="S_2"&gt;'. An empty condition, or one without the attribute, is
        /// replaced by a fresh one that moves on to nextId on every listed outcome.
        /// </summary>
        private string FixGoNextConditionsStepId(string condition, string nextId)
        {
            if (!string.IsNullOrEmpty(condition))
            {
                int idIndex = condition.IndexOf("TargetBatchStepID=");
                if (idIndex < 0)
                {
                    condition = null;
                }
                else
                {
                    int endTagIndex = condition.IndexOf(">", idIndex);
                    condition = condition.Substring(0, idIndex) + "TargetBatchStepID=\"" + nextId + "\"" + condition.Substring(endTagIndex);
                }
            }

            if (condition == null)
            {
                condition = "<?xml version=\"1.0\" encoding=\"utf - 16 \"?><ArrayOfCommandFlowCondition xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><CommandFlowCondition TargetBatchStepID=\"" + nextId + "\"><Condition>Success Warning Fail Aborted</Condition></CommandFlowCondition></ArrayOfCommandFlowCondition>";
            }

            return condition;
        }

        /// <summary>
        /// Adds count to the Sequence of every step in the batch that lies after the given
        /// sequence, making room for the added steps. The numbers are formatted into the SQL; the
        /// batch ID is passed as a parameter. It joins SaveTransaction when one is open.
        /// </summary>
        private void FixBatchSequences(string batchId, int sequence, int count)
        {
            try
            {
                var sql = string.Format("UPDATE pbBatchStep SET Sequence=Sequence + {0} WHERE BatchID=@batchId AND Sequence > {1}", count, sequence);

                using (var connection = SaveTransaction == null ? new SqlConnection(ConnectionBuilder.ConnectionString) : null)
                {
                    connection?.Open();
                    using (SqlCommand command = new SqlCommand(sql, connection ?? SaveTransaction.Connection, SaveTransaction))
                    {
                        command.Parameters.AddWithValue("@batchId", batchId ?? "");

                        int rows = command.ExecuteNonQuery();
                        if (rows > 0)
                        {
                            lstLog.Items.Add(string.Format("Updating Dataflow {0} - Updating sequences for {1} steps.", CurrentBatchName, rows));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Places the added steps on the designer canvas. It reads the original step's X,Y, pushes
        /// lower items down to make room, and then inserts one pbBatchUIInfo row per added step in
        /// a two-column grid. It runs only for lists of two or more entries, on the open
        /// transaction.
        /// </summary>
        private void UpdateBatchUIInfo(List<NewBatchStep> batchStepList)
        {
            if (batchStepList.Count > 1)
            {
                int leftColumnX = 120;
                int rightColumnX = 450;
                int rowHeight = 160;

                // The decimal Math.Round rounds halves to even: three entries give 1.5 and round
                // to 2 rows, five give 2.5 and round to 2, two give 1.
                int rows = (int) Math.Round((decimal) batchStepList.Count/2);
                if(rows == 0)
                {
                    rows++;
                }

                var firstStep = batchStepList[0];

                int x = 0;
                int y = 0;

                int newSpaceNeeded = rowHeight*rows;

                var sql = "SELECT X,Y FROM pbBatchUIInfo WHERE BatchID=@batchId AND BatchStepID=@batchStepId";

                using (var connection = SaveTransaction == null ? new SqlConnection(ConnectionBuilder.ConnectionString) : null)
                {
                    connection?.Open();
                    using (SqlCommand command = new SqlCommand(sql, connection ?? SaveTransaction.Connection, SaveTransaction))
                    {
                        command.Parameters.AddWithValue("@batchId", firstStep.OrgStep.BatchID ?? "");
                        command.Parameters.AddWithValue("@batchStepId", firstStep.OrgStep.BatchStepID ?? "");

                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                // If several rows match, the last one read wins; if none match, x
                                // and y stay 0.
                                while (dr.Read())
                                {
                                    x = dr.GetInt32(0);
                                    y = dr.GetInt32(1);
                                }
                            }
                        }


                        // With no position found (x of 0), nothing is moved, and the new rows
                        // start in the right column at y of 0.
                        if (x > 0)
                        {
                            bool single = false;
                            // An original to the left of X 400 counts as sitting in the left
                            // column, so one more row of height is reserved and the items beside
                            // it on the same row are moved down as well.
                            if (x < rightColumnX-50)
                            {
                                single = true;
                                newSpaceNeeded += rowHeight;
                                rows++;
                            }

                            // Every item below the original moves down by the reserved height. For
                            // example, with three entries and a left-column original, the shift is
                            // 160*2+160=480.
                            sql = string.Format("UPDATE pbBatchUIInfo SET Y = Y + {0} WHERE BatchID=@batchId AND Y > {1}", newSpaceNeeded, y);
                            command.CommandText = sql;
                            command.ExecuteNonQuery();

                            if (single)
                            {
                                sql = string.Format("UPDATE pbBatchUIInfo SET Y = Y + {0} WHERE BatchID = @batchId AND Y = {1} AND X > {2} ", newSpaceNeeded, y, x);
                                command.CommandText = sql;
                                command.ExecuteNonQuery();
                            }
                        }

                        int column = 1;
                        int currRow = 0;

                        // An original in the right column makes the first added step wrap to the
                        // left column of the next row.
                        if(x >= rightColumnX-50)
                        {
                            column = 2;
                        }

                        // The parameter is added once and its value is changed per insert, because
                        // the same command and its @batchId parameter are reused in the loop.
                        var newStepIdParameter = command.Parameters.AddWithValue("@newBatchStepId", "");

                        for (int i = 1; i < batchStepList.Count; i++)
                        {
                            int nextX = rightColumnX;

                            // The grid alternates columns. For example, an original at (120, 200)
                            // puts step 1 at (450, 200) and step 2 at (120, 360).
                            if (column == 2)
                            {
                                column = 1;
                                currRow++;
                                nextX = leftColumnX;
                            }
                            else
                            {
                                column = 2;
                            }


                            int nextY = y + (currRow*rowHeight);

                            var batchStep = batchStepList[i];

                            newStepIdParameter.Value = batchStep.NewBatchStepId ?? "";
                            sql = string.Format("INSERT INTO pbBatchUIInfo (BatchID, BatchStepID,X, Y) VALUES (@batchId,@newBatchStepId,{0},{1})", nextX, nextY);
                            command.CommandText = sql;
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the "Copy to clipboard" / "Clear" right-click menu to the log list.
        /// </summary>
        private void InitLog()
        {
            ContextMenu menu = new ContextMenu();
            menu.MenuItems.Add(new MenuItem("Copy to clipboard", new System.EventHandler(CopyLog_Click)));
            menu.MenuItems.Add(new MenuItem("Clear", new System.EventHandler(ClearLog_Click)));

            lstLog.ContextMenu = menu;
        }

        /// <summary>
        /// Joins every log entry with a line break and copies the result. An empty log leaves the
        /// clipboard alone, since Clipboard.SetText rejects an empty string.
        /// </summary>
        private void CopyLog()
        {
            string content = "";
            // Every entry the form adds to the log is a string, which is what lets this typed
            // foreach cast work.
            foreach(string line in lstLog.Items)
            {
                content += line + Environment.NewLine;
            }

            if (content.Length > 0)
            {
                Clipboard.SetText(content);
            }
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            using (Login loginDialog = new Login())
            {
                // On OK the connection is rebuilt from the settings and the solution list is
                // reloaded; on cancel nothing changes.
                if (loginDialog.ShowDialog() == DialogResult.OK)
                {
                    // The InitialCatalog is reset to master here, so a previously chosen solution
                    // database is dropped until one is selected again.
                    SetConnection();
                    FillSolutions();
                }
            }
        }

        private void cbxSolutions_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetSelectedSolution();
        }

        private void cbxSelectDFs_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectDataFlow();
        }

        private void lstDfSteps_SelectedIndexChanged(object sender, EventArgs e)
        {
            ShowDetails();
        }

        private void btnConvert_Click(object sender, EventArgs e)
        {
            TryConvertStep();
        }

        private void cbxSteps_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectConvertedStep();
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // SaveSteps rethrows exceptions from the save, so they reach this click handler
            // unhandled.
            SaveSteps();
        }

        private void btnAutoValidate_Click(object sender, EventArgs e)
        {
            ValidateAuto();
        }

        private void btnAutoConvert_Click(object sender, EventArgs e)
        {
            ConvertAuto();
        }

        private void SelectAllAuto_Click(object sender, EventArgs e)
        {
            SelectAllAuto(true);
        }

        private void DeselectAllAuto_Click(object sender, EventArgs e)
        {
            SelectAllAuto(false);
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        private void CopyLog_Click(object sender, EventArgs e)
        {
            CopyLog();
        }

        private void ClearLog_Click(object sender, EventArgs e)
        {
            lstLog.Items.Clear();
        }
    }
}
