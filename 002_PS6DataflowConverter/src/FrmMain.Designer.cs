namespace PS6DataflowConverter
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Label lblConnectionInfo;
        private System.Windows.Forms.ComboBox cbxSolutions;
        private System.Windows.Forms.ListBox lstDfSteps;
        private System.Windows.Forms.Label lblDFs;
        private System.Windows.Forms.Label lblSelSol;
        private System.Windows.Forms.Label lblSelDd;
        private System.Windows.Forms.ComboBox cbxSelectDFs;
        private System.Windows.Forms.Panel pnlMain;
        private System.Windows.Forms.Panel pnlDetails;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.Label lblDesc;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblDetHdr;
        private System.Windows.Forms.TextBox tbOrgExpr;
        private System.Windows.Forms.TextBox tbOrgType;
        private System.Windows.Forms.TextBox tbDesc;
        private System.Windows.Forms.TextBox tbName;
        private System.Windows.Forms.Button btnConvert;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.TextBox tbNewExpr;
        private System.Windows.Forms.TextBox tbNewType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbMessage;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Panel pnlAutomatic;
        private System.Windows.Forms.CheckBox chkAutoConnection;
        private System.Windows.Forms.Button btnAutoValidate;
        private System.Windows.Forms.CheckBox chkAutoConvert;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.Button btnAutoConvert;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ListBox lstLog;
        private System.Windows.Forms.CheckedListBox lstAutoDFs;
        private System.Windows.Forms.ComboBox cbxConvertedSteps;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.CheckBox chkLoad;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.btnConnect = new System.Windows.Forms.Button();
            this.lblConnectionInfo = new System.Windows.Forms.Label();
            this.cbxSolutions = new System.Windows.Forms.ComboBox();
            this.lstDfSteps = new System.Windows.Forms.ListBox();
            this.lblDFs = new System.Windows.Forms.Label();
            this.lblSelSol = new System.Windows.Forms.Label();
            this.lblSelDd = new System.Windows.Forms.Label();
            this.cbxSelectDFs = new System.Windows.Forms.ComboBox();
            this.pnlMain = new System.Windows.Forms.Panel();
            this.lblDetHdr = new System.Windows.Forms.Label();
            this.pnlDetails = new System.Windows.Forms.Panel();
            this.cbxConvertedSteps = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.tbMessage = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.tbNewExpr = new System.Windows.Forms.TextBox();
            this.tbNewType = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.btnConvert = new System.Windows.Forms.Button();
            this.tbOrgExpr = new System.Windows.Forms.TextBox();
            this.tbOrgType = new System.Windows.Forms.TextBox();
            this.tbDesc = new System.Windows.Forms.TextBox();
            this.tbName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.lblDesc = new System.Windows.Forms.Label();
            this.lblName = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.pnlAutomatic = new System.Windows.Forms.Panel();
            this.lstAutoDFs = new System.Windows.Forms.CheckedListBox();
            this.btnAutoConvert = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.chkAutoConnection = new System.Windows.Forms.CheckBox();
            this.btnAutoValidate = new System.Windows.Forms.Button();
            this.chkAutoConvert = new System.Windows.Forms.CheckBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.lstLog = new System.Windows.Forms.ListBox();
            this.btnHelp = new System.Windows.Forms.Button();
            this.chkLoad = new System.Windows.Forms.CheckBox();
            this.pnlMain.SuspendLayout();
            this.pnlDetails.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.pnlAutomatic.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(133, 26);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(206, 23);
            this.btnConnect.TabIndex = 0;
            this.btnConnect.Text = "Connect to Server";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // lblConnectionInfo
            // 
            this.lblConnectionInfo.AutoSize = true;
            this.lblConnectionInfo.Location = new System.Drawing.Point(387, 31);
            this.lblConnectionInfo.Name = "lblConnectionInfo";
            this.lblConnectionInfo.Size = new System.Drawing.Size(19, 13);
            this.lblConnectionInfo.TabIndex = 1;
            this.lblConnectionInfo.Text = "....";
            // 
            // cbxSolutions
            // 
            this.cbxSolutions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxSolutions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxSolutions.Enabled = false;
            this.cbxSolutions.FormattingEnabled = true;
            this.cbxSolutions.Location = new System.Drawing.Point(133, 55);
            this.cbxSolutions.Name = "cbxSolutions";
            this.cbxSolutions.Size = new System.Drawing.Size(676, 21);
            this.cbxSolutions.TabIndex = 2;
            this.cbxSolutions.SelectedIndexChanged += new System.EventHandler(this.cbxSolutions_SelectedIndexChanged);
            // 
            // lstDfSteps
            // 
            this.lstDfSteps.FormattingEnabled = true;
            this.lstDfSteps.Location = new System.Drawing.Point(22, 68);
            this.lstDfSteps.Name = "lstDfSteps";
            this.lstDfSteps.Size = new System.Drawing.Size(251, 381);
            this.lstDfSteps.TabIndex = 3;
            this.lstDfSteps.SelectedIndexChanged += new System.EventHandler(this.lstDfSteps_SelectedIndexChanged);
            // 
            // lblDFs
            // 
            this.lblDFs.AutoSize = true;
            this.lblDFs.Location = new System.Drawing.Point(18, 45);
            this.lblDFs.Name = "lblDFs";
            this.lblDFs.Size = new System.Drawing.Size(127, 13);
            this.lblDFs.TabIndex = 4;
            this.lblDFs.Text = "Dataflow steps to replace";
            // 
            // lblSelSol
            // 
            this.lblSelSol.AutoSize = true;
            this.lblSelSol.Location = new System.Drawing.Point(25, 58);
            this.lblSelSol.Name = "lblSelSol";
            this.lblSelSol.Size = new System.Drawing.Size(76, 13);
            this.lblSelSol.TabIndex = 5;
            this.lblSelSol.Text = "Select solution";
            // 
            // lblSelDd
            // 
            this.lblSelDd.AutoSize = true;
            this.lblSelDd.Location = new System.Drawing.Point(18, 17);
            this.lblSelDd.Name = "lblSelDd";
            this.lblSelDd.Size = new System.Drawing.Size(80, 13);
            this.lblSelDd.TabIndex = 7;
            this.lblSelDd.Text = "Select dataflow";
            // 
            // cbxSelectDFs
            // 
            this.cbxSelectDFs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxSelectDFs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxSelectDFs.FormattingEnabled = true;
            this.cbxSelectDFs.Location = new System.Drawing.Point(129, 14);
            this.cbxSelectDFs.Name = "cbxSelectDFs";
            this.cbxSelectDFs.Size = new System.Drawing.Size(673, 21);
            this.cbxSelectDFs.TabIndex = 6;
            this.cbxSelectDFs.SelectedIndexChanged += new System.EventHandler(this.cbxSelectDFs_SelectedIndexChanged);
            // 
            // pnlMain
            // 
            this.pnlMain.Controls.Add(this.lblDetHdr);
            this.pnlMain.Controls.Add(this.pnlDetails);
            this.pnlMain.Controls.Add(this.lblSelDd);
            this.pnlMain.Controls.Add(this.cbxSelectDFs);
            this.pnlMain.Controls.Add(this.lstDfSteps);
            this.pnlMain.Controls.Add(this.lblDFs);
            this.pnlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMain.Location = new System.Drawing.Point(3, 3);
            this.pnlMain.Name = "pnlMain";
            this.pnlMain.Size = new System.Drawing.Size(839, 505);
            this.pnlMain.TabIndex = 8;
            // 
            // lblDetHdr
            // 
            this.lblDetHdr.AutoSize = true;
            this.lblDetHdr.Location = new System.Drawing.Point(291, 45);
            this.lblDetHdr.Name = "lblDetHdr";
            this.lblDetHdr.Size = new System.Drawing.Size(39, 13);
            this.lblDetHdr.TabIndex = 0;
            this.lblDetHdr.Text = "Details";
            // 
            // pnlDetails
            // 
            this.pnlDetails.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlDetails.Controls.Add(this.cbxConvertedSteps);
            this.pnlDetails.Controls.Add(this.label8);
            this.pnlDetails.Controls.Add(this.tbMessage);
            this.pnlDetails.Controls.Add(this.label5);
            this.pnlDetails.Controls.Add(this.btnSave);
            this.pnlDetails.Controls.Add(this.tbNewExpr);
            this.pnlDetails.Controls.Add(this.tbNewType);
            this.pnlDetails.Controls.Add(this.label2);
            this.pnlDetails.Controls.Add(this.label3);
            this.pnlDetails.Controls.Add(this.btnConvert);
            this.pnlDetails.Controls.Add(this.tbOrgExpr);
            this.pnlDetails.Controls.Add(this.tbOrgType);
            this.pnlDetails.Controls.Add(this.tbDesc);
            this.pnlDetails.Controls.Add(this.tbName);
            this.pnlDetails.Controls.Add(this.label1);
            this.pnlDetails.Controls.Add(this.lblType);
            this.pnlDetails.Controls.Add(this.lblDesc);
            this.pnlDetails.Controls.Add(this.lblName);
            this.pnlDetails.Location = new System.Drawing.Point(294, 55);
            this.pnlDetails.Name = "pnlDetails";
            this.pnlDetails.Size = new System.Drawing.Size(524, 437);
            this.pnlDetails.TabIndex = 8;
            // 
            // cbxConvertedSteps
            // 
            this.cbxConvertedSteps.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbxConvertedSteps.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxConvertedSteps.FormattingEnabled = true;
            this.cbxConvertedSteps.Location = new System.Drawing.Point(96, 205);
            this.cbxConvertedSteps.Name = "cbxConvertedSteps";
            this.cbxConvertedSteps.Size = new System.Drawing.Size(412, 21);
            this.cbxConvertedSteps.TabIndex = 18;
            this.cbxConvertedSteps.SelectedIndexChanged += new System.EventHandler(this.cbxSteps_SelectedIndexChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 208);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(79, 13);
            this.label8.TabIndex = 17;
            this.label8.Text = "Step(s) conv.to";
            // 
            // tbMessage
            // 
            this.tbMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbMessage.Location = new System.Drawing.Point(96, 341);
            this.tbMessage.Multiline = true;
            this.tbMessage.Name = "tbMessage";
            this.tbMessage.ReadOnly = true;
            this.tbMessage.Size = new System.Drawing.Size(412, 48);
            this.tbMessage.TabIndex = 16;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 344);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(41, 13);
            this.label5.TabIndex = 15;
            this.label5.Text = "Notes !";
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(96, 395);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(182, 23);
            this.btnSave.TabIndex = 14;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // tbNewExpr
            // 
            this.tbNewExpr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbNewExpr.Location = new System.Drawing.Point(96, 257);
            this.tbNewExpr.Multiline = true;
            this.tbNewExpr.Name = "tbNewExpr";
            this.tbNewExpr.Size = new System.Drawing.Size(412, 78);
            this.tbNewExpr.TabIndex = 13;
            // 
            // tbNewType
            // 
            this.tbNewType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbNewType.Location = new System.Drawing.Point(96, 231);
            this.tbNewType.Name = "tbNewType";
            this.tbNewType.ReadOnly = true;
            this.tbNewType.Size = new System.Drawing.Size(412, 20);
            this.tbNewType.TabIndex = 12;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 260);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "New expression";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 234);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(52, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "New type";
            // 
            // btnConvert
            // 
            this.btnConvert.Location = new System.Drawing.Point(96, 175);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new System.Drawing.Size(182, 23);
            this.btnConvert.TabIndex = 9;
            this.btnConvert.Text = "Try convert Dataflow Step";
            this.btnConvert.UseVisualStyleBackColor = true;
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            // 
            // tbOrgExpr
            // 
            this.tbOrgExpr.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbOrgExpr.Location = new System.Drawing.Point(96, 91);
            this.tbOrgExpr.Multiline = true;
            this.tbOrgExpr.Name = "tbOrgExpr";
            this.tbOrgExpr.ReadOnly = true;
            this.tbOrgExpr.Size = new System.Drawing.Size(412, 78);
            this.tbOrgExpr.TabIndex = 8;
            // 
            // tbOrgType
            // 
            this.tbOrgType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbOrgType.Location = new System.Drawing.Point(96, 65);
            this.tbOrgType.Name = "tbOrgType";
            this.tbOrgType.ReadOnly = true;
            this.tbOrgType.Size = new System.Drawing.Size(412, 20);
            this.tbOrgType.TabIndex = 7;
            // 
            // tbDesc
            // 
            this.tbDesc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbDesc.Location = new System.Drawing.Point(96, 39);
            this.tbDesc.Name = "tbDesc";
            this.tbDesc.Size = new System.Drawing.Size(412, 20);
            this.tbDesc.TabIndex = 6;
            // 
            // tbName
            // 
            this.tbName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbName.Location = new System.Drawing.Point(96, 13);
            this.tbName.Name = "tbName";
            this.tbName.Size = new System.Drawing.Size(412, 20);
            this.tbName.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 95);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(77, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Org.expression";
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(3, 68);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(47, 13);
            this.lblType.TabIndex = 3;
            this.lblType.Text = "Org.type";
            // 
            // lblDesc
            // 
            this.lblDesc.AutoSize = true;
            this.lblDesc.Location = new System.Drawing.Point(3, 42);
            this.lblDesc.Name = "lblDesc";
            this.lblDesc.Size = new System.Drawing.Size(60, 13);
            this.lblDesc.TabIndex = 2;
            this.lblDesc.Text = "Description";
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(3, 16);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(35, 13);
            this.lblName.TabIndex = 1;
            this.lblName.Text = "Name";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(26, 31);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 13);
            this.label4.TabIndex = 9;
            this.label4.Text = "Set connection";
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(0, 95);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(853, 537);
            this.tabControl1.TabIndex = 10;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.pnlMain);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(845, 511);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Manual";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.pnlAutomatic);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(845, 511);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Automatic";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // pnlAutomatic
            // 
            this.pnlAutomatic.Controls.Add(this.chkLoad);
            this.pnlAutomatic.Controls.Add(this.lstAutoDFs);
            this.pnlAutomatic.Controls.Add(this.btnAutoConvert);
            this.pnlAutomatic.Controls.Add(this.label7);
            this.pnlAutomatic.Controls.Add(this.label6);
            this.pnlAutomatic.Controls.Add(this.chkAutoConnection);
            this.pnlAutomatic.Controls.Add(this.btnAutoValidate);
            this.pnlAutomatic.Controls.Add(this.chkAutoConvert);
            this.pnlAutomatic.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlAutomatic.Location = new System.Drawing.Point(3, 3);
            this.pnlAutomatic.Name = "pnlAutomatic";
            this.pnlAutomatic.Size = new System.Drawing.Size(839, 505);
            this.pnlAutomatic.TabIndex = 0;
            // 
            // lstAutoDFs
            // 
            this.lstAutoDFs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstAutoDFs.FormattingEnabled = true;
            this.lstAutoDFs.Location = new System.Drawing.Point(126, 71);
            this.lstAutoDFs.Name = "lstAutoDFs";
            this.lstAutoDFs.Size = new System.Drawing.Size(676, 349);
            this.lstAutoDFs.TabIndex = 11;
            // 
            // btnAutoConvert
            // 
            this.btnAutoConvert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAutoConvert.Location = new System.Drawing.Point(126, 426);
            this.btnAutoConvert.Name = "btnAutoConvert";
            this.btnAutoConvert.Size = new System.Drawing.Size(206, 23);
            this.btnAutoConvert.TabIndex = 10;
            this.btnAutoConvert.Text = "Convert selected dataflows";
            this.btnAutoConvert.UseVisualStyleBackColor = true;
            this.btnAutoConvert.Click += new System.EventHandler(this.btnAutoConvert_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(19, 71);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(54, 13);
            this.label7.TabIndex = 8;
            this.label7.Text = "Dataflows";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(19, 24);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(43, 13);
            this.label6.TabIndex = 6;
            this.label6.Text = "Options";
            // 
            // chkAutoConnection
            // 
            this.chkAutoConnection.AutoSize = true;
            this.chkAutoConnection.Location = new System.Drawing.Point(126, 46);
            this.chkAutoConnection.Name = "chkAutoConnection";
            this.chkAutoConnection.Size = new System.Drawing.Size(217, 17);
            this.chkAutoConnection.TabIndex = 2;
            this.chkAutoConnection.Text = "Check command connection parameters";
            this.chkAutoConnection.UseVisualStyleBackColor = true;
            // 
            // btnAutoValidate
            // 
            this.btnAutoValidate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAutoValidate.Location = new System.Drawing.Point(338, 426);
            this.btnAutoValidate.Name = "btnAutoValidate";
            this.btnAutoValidate.Size = new System.Drawing.Size(206, 23);
            this.btnAutoValidate.TabIndex = 1;
            this.btnAutoValidate.Text = "Validate selected dataflows";
            this.btnAutoValidate.UseVisualStyleBackColor = true;
            this.btnAutoValidate.Visible = true;
            this.btnAutoValidate.Click += new System.EventHandler(this.btnAutoValidate_Click);
            // 
            // chkAutoConvert
            // 
            this.chkAutoConvert.AutoSize = true;
            this.chkAutoConvert.Checked = true;
            this.chkAutoConvert.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAutoConvert.Location = new System.Drawing.Point(126, 23);
            this.chkAutoConvert.Name = "chkAutoConvert";
            this.chkAutoConvert.Size = new System.Drawing.Size(170, 17);
            this.chkAutoConvert.TabIndex = 0;
            this.chkAutoConvert.Text = "Substitute obsolete commands";
            this.chkAutoConvert.UseVisualStyleBackColor = true;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.lstLog);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(845, 511);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Log";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // lstLog
            // 
            this.lstLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstLog.FormattingEnabled = true;
            this.lstLog.Location = new System.Drawing.Point(0, 0);
            this.lstLog.Name = "lstLog";
            this.lstLog.Size = new System.Drawing.Size(845, 511);
            this.lstLog.TabIndex = 0;
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(759, 26);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(50, 23);
            this.btnHelp.TabIndex = 11;
            this.btnHelp.Text = "?";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Visible = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // chkLoad
            // 
            this.chkLoad.AutoSize = true;
            this.chkLoad.Checked = true;
            this.chkLoad.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkLoad.Location = new System.Drawing.Point(338, 24);
            this.chkLoad.Name = "chkLoad";
            this.chkLoad.Size = new System.Drawing.Size(379, 17);
            this.chkLoad.TabIndex = 12;
            this.chkLoad.Text = "Also convert LoadSourceDataCommand to ReloadFactRecordsCommand .";
            this.chkLoad.UseVisualStyleBackColor = true;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(856, 635);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblSelSol);
            this.Controls.Add(this.lblConnectionInfo);
            this.Controls.Add(this.cbxSolutions);
            this.Controls.Add(this.btnConnect);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmMain";
            this.Text = "Pelrovan Studio 5x to 6x Dataflow Converter";
            this.pnlMain.ResumeLayout(false);
            this.pnlMain.PerformLayout();
            this.pnlDetails.ResumeLayout(false);
            this.pnlDetails.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage2.ResumeLayout(false);
            this.pnlAutomatic.ResumeLayout(false);
            this.pnlAutomatic.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
