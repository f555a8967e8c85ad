/*
 * A modal dialog that shows the saved SQL Server name, logon mode, user name and password, lets
 * the user edit them, and writes them back to the application settings when OK is clicked. The
 * constructor builds every control in code, then loads the current settings into them.
 * UpdateCredentialFields greys out the user name and password whenever integrated security is
 * ticked. Cancel closes the dialog without touching the settings, because only btnOK_Click saves.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace PS6DataflowConverter
{
    /// <summary>
    /// Asks for the SQL Server and how to log on to it, and stores the answer in the settings.
    /// </summary>
    public class Login : Form
    {
        private readonly TextBox txtServer = new TextBox();
        private readonly CheckBox chkIntegratedSecurity = new CheckBox();
        private readonly TextBox txtUserName = new TextBox();
        private readonly TextBox txtPassword = new TextBox();
        private readonly Button btnOK = new Button();
        private readonly Button btnCancel = new Button();

        public Login()
        {
            Text = "Connect to Server";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 160);

            // Rows start at 12 and sit 28 pixels apart (12, 40 for the checkbox, 68, 96), which
            // leaves 126 for the buttons inside the 160-pixel-high client area.
            AddRow("Server:", txtServer, 12);
            chkIntegratedSecurity.Text = "Use integrated security";
            chkIntegratedSecurity.Location = new Point(110, 40);
            chkIntegratedSecurity.AutoSize = true;
            chkIntegratedSecurity.CheckedChanged += (s, e) => UpdateCredentialFields();
            Controls.Add(chkIntegratedSecurity);
            AddRow("User name:", txtUserName, 68);
            AddRow("Password:", txtPassword, 96);
            txtPassword.UseSystemPasswordChar = true;

            btnOK.Text = "OK";
            btnOK.Location = new Point(190, 126);
            btnOK.Click += btnOK_Click;
            btnCancel.Text = "Cancel";
            btnCancel.Location = new Point(272, 126);
            // A button's DialogResult closes a modal form with that result and needs no click
            // handler; setting CancelButton also maps Escape to it.
            btnCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            // Enter runs btnOK_Click, so the settings are saved the same way as with a click.
            AcceptButton = btnOK;
            CancelButton = btnCancel;

            txtServer.Text = Properties.Settings.Default.SQLServer;
            // This fires CheckedChanged, which is already hooked. The explicit call below still
            // covers a saved value that equals the unchecked default, where no event fires.
            chkIntegratedSecurity.Checked = Properties.Settings.Default.UseIntegratedSecurity;
            txtUserName.Text = Properties.Settings.Default.UserName;
            txtPassword.Text = Properties.Settings.Default.Password;
            UpdateCredentialFields();
        }

        private void AddRow(string caption, TextBox box, int top)
        {
            // The label sits 3 pixels lower than its text box so that the two texts line up.
            Controls.Add(new Label { Text = caption, Location = new Point(12, top + 3), AutoSize = true });
            box.Location = new Point(110, top);
            box.Width = 238;
            Controls.Add(box);
        }

        private void UpdateCredentialFields()
        {
            txtUserName.Enabled = !chkIntegratedSecurity.Checked;
            txtPassword.Enabled = !chkIntegratedSecurity.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Only the server name is trimmed; the user name and password are stored exactly as
            // typed.
            Properties.Settings.Default.SQLServer = txtServer.Text.Trim();
            Properties.Settings.Default.UseIntegratedSecurity = chkIntegratedSecurity.Checked;
            // The user name and password are saved even while they are disabled under integrated
            // security, so unticking the box later brings them back.
            Properties.Settings.Default.UserName = txtUserName.Text;
            Properties.Settings.Default.Password = txtPassword.Text;
            Properties.Settings.Default.Save();

            // ShowDialog returns OK to the caller, which can then read the saved settings.
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
