/*
 * Builds its two-column layout in code, and its properties read and write the text boxes and radio
 * buttons, so a caller fills them before showing the dialog and reads them back after it closes.
 * CreateNew must be set before the form loads, because OnLoad uses it for the caption and to lock
 * the name and port. OK runs Check, which compares the entered port with the ports of the services
 * named under the DbCapComms registry key. OKClicked becomes true only when Check returns no
 * message.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DbCapCommsConfig
{
    /// <summary>
    /// The install and properties dialog of one DbCapComms service. A new service (CreateNew) takes
    /// its name and port here; an existing one shows them read-only, as only the display name,
    /// description and account are changed. OK checks the entries, sets OKClicked and closes.
    /// </summary>
    public class frmServiceProperty : Form
    {
        /// <summary>
        /// The controls are created with the form so the constructor can place them and the
        /// properties work right after construction.
        /// </summary>
        private TextBox txtName = new TextBox(), txtDisplayName = new TextBox(), txtDescription = new TextBox();
        private TextBox txtPort = new TextBox(), txtLogOnName = new TextBox(), txtPassword = new TextBox();
        private RadioButton rbLocalSystem = new RadioButton(), rbAccount = new RadioButton();

        public bool CreateNew { get; set; }
        public bool OKClicked { get; set; }

        /// <summary>
        /// Name and port are trimmed on read, so " 31451 " comes back as "31451"; display name and
        /// description come back as typed.
        /// </summary>
        public string ServiceName { get { return txtName.Text.Trim(); } set { txtName.Text = value; } }
        public string DisplayName { get { return txtDisplayName.Text; } set { txtDisplayName.Text = value; } }
        public string Description { get { return txtDescription.Text; } set { txtDescription.Text = value; } }
        public string Port { get { return txtPort.Text.Trim(); } set { txtPort.Text = value; } }
        public bool UseLocalSystemAccount { get { return rbLocalSystem.Checked; } }

        /// <summary>Empty means the LocalSystem account.</summary>
        public string LogOnName
        {
            // Returns empty whenever Local System is chosen, even if the text box still holds an
            // earlier name.
            get { return rbLocalSystem.Checked ? "" : txtLogOnName.Text.Trim(); }
            // A null or empty value checks Local System and unchecks the account option. Any other
            // value does the reverse, so "svcuser" checks "This account:". rbAccount takes the
            // negation of the value just assigned to rbLocalSystem.
            set { txtLogOnName.Text = value; rbAccount.Checked = !(rbLocalSystem.Checked = string.IsNullOrEmpty(value)); }
        }

        public string Password
        {
            // Empty under Local System, so a password typed before switching to it is not
            // returned.
            get { return rbLocalSystem.Checked ? "" : txtPassword.Text; }
            set { txtPassword.Text = value; }
        }

        public frmServiceProperty()
        {
            // Column 0 is a fixed 110 pixels for labels, and column 1 takes the rest of the width.
            var table = new TableLayoutPanel { ColumnCount = 2, Dock = DockStyle.Fill, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            rbLocalSystem.Text = "Local System account";
            rbAccount.Text = "This account:";
            txtPassword.UseSystemPasswordChar = true;
            rbLocalSystem.AutoSize = rbAccount.AutoSize = true;
            // Keeps the account name and password boxes enabled only while "This account:" is
            // checked. It runs each time Local System's check state changes.
            rbLocalSystem.CheckedChanged += (s, e) => txtLogOnName.Enabled = txtPassword.Enabled = rbAccount.Checked;
            var ok = new Button { Text = "OK" };
            // Cancel's DialogResult closes the dialog without going through OK_Click, so OKClicked
            // stays false.
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += OK_Click;
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            // In a right-to-left flow the first control added sits rightmost, so Cancel ends up on
            // the right with OK to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            AddRow(table, "Service name:", txtName);
            AddRow(table, "Display name:", txtDisplayName);
            AddRow(table, "Description:", txtDescription);
            AddRow(table, "Port:", txtPort);
            AddRow(table, "Log on as:", rbLocalSystem);
            // The account radio button is passed as a control, so it fills the label column in
            // place of a text label.
            AddRow(table, rbAccount, txtLogOnName);
            AddRow(table, "Password:", txtPassword);
            // The buttons go into the row after the last one AddRow used, in the right column.
            table.Controls.Add(buttons, 1, table.RowCount);
            Controls.Add(table);
            // Checking Local System here fires the CheckedChanged handler hooked up above, so the
            // account fields start disabled. This line must come after that hookup.
            LogOnName = "";
            AcceptButton = ok;
            CancelButton = cancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(460, 235);
        }

        private static void AddRow(TableLayoutPanel table, object label, Control control)
        {
            // A label that is a Control is used as it is. Any other label must be a string,
            // because the cast throws for other types.
            Control left = label as Control ?? new Label { Text = (string)label, AutoSize = true, Anchor = AnchorStyles.Left };
            control.Dock = DockStyle.Fill;
            table.Controls.Add(left, 0, table.RowCount);
            // RowCount is read for both cells and only then increased, so each call fills the next
            // row: the first call uses row 0 and the second row 1.
            table.Controls.Add(control, 1, table.RowCount++);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This runs at load time rather than in the constructor, so a CreateNew value set
            // between construction and showing still takes effect.
            Text = CreateNew ? "Install DbCapComms service" : "DbCapComms service properties";
            txtName.ReadOnly = txtPort.ReadOnly = !CreateNew;
        }

        private void OK_Click(object sender, EventArgs e)
        {
            // A null message means the entries passed. Otherwise the warning is shown and the
            // dialog stays open.
            string msg = Check();
            if (msg != null)
            {
                MessageBox.Show(msg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            OKClicked = true;
            Close();
        }

        /// <summary>
        /// A name is needed; a new service's port ("31451" or "31451@any") must be a number that no
        /// other installed DbCapComms service uses.
        /// </summary>
        private string Check()
        {
            if (ServiceName.Length == 0)
                return "Enter a service name.";
            // An existing service needs only a name, since its port is read-only here and is not
            // checked again.
            if (!CreateNew)
                return null;
            int port;
            // An "@any" suffix is removed, in any case, only at the end: "31451@ANY" parses as
            // 31451, while "@any31451" fails.
            if (!int.TryParse(Regex.Replace(Port, "@any$", "", RegexOptions.IgnoreCase), out port))
                return "Enter the port as a number, optionally followed by @any.";
            // A missing key yields an empty list, so no port conflict can be found.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\JALVERIA Limited\Manifest\Services\DbCapComms"))
            {
                foreach (string name in key == null ? new string[0] : key.GetSubKeyNames())
                {
                    DbCapCommsService service = ServiceManager.GetService(name);
                    int used;
                    // The service being edited is skipped by name. Services that are not found, or
                    // whose port does not parse, are never compared.
                    if (service != null && !name.Equals(ServiceName, StringComparison.OrdinalIgnoreCase)
                        && int.TryParse(Regex.Replace(service.Port, "@any$", "", RegexOptions.IgnoreCase), out used) && used == port)
                        return "Port " + port + " is used by service " + name + ".";
                }
            }
            return null;
        }
    }
}
