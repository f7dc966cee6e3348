/*
 * Manages a set of Windows services that all run copies of one executable, through a form with a
 * list view, menus, a context menu and a toolbar. Once the form is shown, a one-shot timer runs
 * the first load. Service names are read as subkeys of a machine-wide manifest registry key, each
 * is looked up through ServiceManager, and the results fill m_services and then the list view in
 * the same order, so a row index is also an index into m_services. Start, stop, restart, remove,
 * install and property edits all act on the selected row through ServiceManager and then reload
 * the list. Column widths, window size and state, the services directory and the timeout come from
 * the registry, and the layout values are written back when the form closes.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;

namespace DbCapCommsConfig
{
    public partial class frmServicesManage : System.Windows.Forms.Form
    {
        #region User Constants
        /// <summary>
        /// Status strip texts: each action handler shows one of these before its work and returns
        /// to DEFAULT_PROMPT_MSG after it.
        /// </summary>
        private const string DEFAULT_PROMPT_MSG = "ready";
        private const string REFRESH_SERVICE_RETRIEVE_MSG = "Refresh DbCapComms services";
        private const string ONLOAD_SERVICE_RETRIEVE_MSG = "Retrieving DbCapComms services";
        private const string SERVICE_START_MSG = "DbCapComms service start process";
        private const string SERVICE_STOP_MSG = "DbCapComms service stop process";
        private const string SERVICE_RESTART_MSG = "DbCapComms service restart process";
        private const string SERVICE_PROPERTIES_MSG = "DbCapComms service properties";
        private const string SERVICE_REMOVE_MSG = "Remove DbCapComms service process";
        private const string SERVICE_INSTALL_MSG = "Install DbCapComms service process";
        #endregion
        /// <summary>
        /// Controls built by InitializeComponent in the designer half of this class, which also
        /// wires the event handlers below to them.
        /// </summary>
        private System.Windows.Forms.ListView lvServices;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem mnurcStart;
        private System.Windows.Forms.ToolStripMenuItem mnurcStop;
        private System.Windows.Forms.ToolStripMenuItem mnurcRestart;
        private System.Windows.Forms.ToolStripSeparator mnurcSep1;
        private System.Windows.Forms.ToolStripMenuItem mnurcProperties;
        private System.Windows.Forms.ToolStripMenuItem mnurcRemove;
        private System.Windows.Forms.ToolStripSeparator mnurcSep2;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.ToolStripMenuItem mnuFile;
        private System.Windows.Forms.ToolStripMenuItem mnuExit;
        private System.Windows.Forms.ToolStripButton tbtnProperties;
        private System.Windows.Forms.ToolStripButton tbbtnInstall;
        private System.Windows.Forms.ToolStripMenuItem mnuActions;
        private System.Windows.Forms.ToolStripMenuItem mnuStart;
        private System.Windows.Forms.ToolStripMenuItem mnuStop;
        private System.Windows.Forms.ToolStripMenuItem mnuRestart;
        private System.Windows.Forms.ToolStripMenuItem mnuRemove;
        private System.Windows.Forms.ToolStripSeparator mnuSep2;
        private System.Windows.Forms.ToolStripMenuItem mnuProperties;
        private System.Windows.Forms.ToolStripSeparator mnuSep1;
        private System.Windows.Forms.ToolStripMenuItem mnuInstall;
        private System.Windows.Forms.ToolStripSeparator tbtnSep1;
        private System.Windows.Forms.ToolStripButton tbtnRemove;
        private System.Windows.Forms.ToolStripSeparator tbtnSep2;
        private System.Windows.Forms.ToolStripButton tbtnStart;
        private System.Windows.Forms.ToolStripButton tbtnStop;
        private System.Windows.Forms.ToolStripButton tbtnRestart;
        private System.Windows.Forms.ToolStripSeparator mnuSep3;
        private System.Windows.Forms.ToolStripMenuItem mnuRefresh;
        private System.Windows.Forms.ToolStripButton tbtnRefresh;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        /// <summary>
        /// InitializeComponent sets no Interval, so this ticks at the Windows Forms default; it is
        /// enabled once in the Shown handler and switched off on its first tick.
        /// </summary>
        private System.Windows.Forms.Timer timer1;

        #region User Variables
        /// <summary>
        /// Folder holding the shared executable, its config and the per-service copies; after the
        /// constructor it always ends with a directory separator, so file names can be appended
        /// directly.
        /// </summary>
        private string m_servicesdirectory = "";
        /// <summary>
        /// Base name for the shared executable and config file names, for the manifest registry
        /// subkey that lists services, and the prefix of new service names.
        /// </summary>
        private string m_assemblyname = "DbCapComms"; // Default, nonversioned value.
        /// <summary>
        /// Services from the last load, in the same order as the list view rows. Handlers read
        /// m_services[selectedIndex], so this order must match the row order LoadListView builds.
        /// </summary>
        List<DbCapCommsService> m_services = new List<DbCapCommsService>();
        #endregion
        public frmServicesManage()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // Window size and state are restored first so the form opens at its saved geometry.
            GetWindowSettings();
            // The folder of the running executable is the default; a non-empty ServicesDir
            // registry value below overrides it.
            string strfullpath = Application.ExecutablePath;
            // Default: Get executable directory.
            m_servicesdirectory = Path.GetDirectoryName(strfullpath);
            // Check Registry for services directory.
            string tmpentry = QuaneRo.RegEdit.GetSetting("HKEY_CURRENT_USER\\Software\\ElviRa\\DbCapComms\\Settings", "ServicesDir", "");

            if (!string.IsNullOrEmpty(tmpentry))
            {
                m_servicesdirectory = tmpentry;
            }
            // The toolbar stays disabled until the timer-driven first load finishes and
            // FormShownHandler enables it again.
            SetControlsStatus(false);

            // InstallService and VersionCompatibility build paths as directory + name + extension
            // and rely on this trailing separator.
            DbCapCommon.Globals.AppendTrailingDirSeparators(ref m_servicesdirectory);

        }
        /// <summary>
        /// Rebuilds the seven list view columns, each width read from a per-column registry value
        /// with a built-in default. The column's Tag holds the id that forms the key; for example,
        /// Tag Name gives key Name_Width with default 110.
        /// </summary>
        private void LoadColumns()
        {
            int ncolwidth = 0;
            string strcolidname = "";
            string strregistryroot = @"HKEY_CURRENT_USER\Software\ElviRa\DbCapComms\MainForm\LineColumns\";
            string strkey = "";

            // Clearing first means a repeated call does not add a second set of columns.
            lvServices.Columns.Clear();

            strcolidname = "Name";
            strkey = strcolidname + "_Width";
            ncolwidth = QuaneRo.RegEdit.GetSetting(strregistryroot, strkey, 110);

            // Column order must match the subitem order in LoadListView: name, display name,
            // description, state, startup type, port, log-on account.
            ColumnHeader colhr = lvServices.Columns.Add("Service Name", ncolwidth, HorizontalAlignment.Left);
            colhr.Tag = strcolidname;

            strcolidname = "DisplayName";
            strkey = strcolidname + "_Width";
            ncolwidth = QuaneRo.RegEdit.GetSetting(strregistryroot, strkey, 185);

            colhr = lvServices.Columns.Add("Display Name", ncolwidth, HorizontalAlignment.Left);
            colhr.Tag = strcolidname;



            strcolidname = "Description";
            strkey = strcolidname + "_Width";
            ncolwidth = QuaneRo.RegEdit.GetSetting(strregistryroot, strkey, 265);

            colhr = lvServices.Columns.Add("Description", ncolwidth, HorizontalAlignment.Left);
            colhr.Tag = strcolidname;

            strcolidname = "State";
            strkey = strcolidname + "_Width";
            ncolwidth = QuaneRo.RegEdit.GetSetting(strregistryroot, strkey, 80);

            colhr = lvServices.Columns.Add("State", ncolwidth, HorizontalAlignment.Left);
            colhr.Tag = strcolidname;

            strcolidname = "StartupType";
            strkey = strcolidname + "_Width";
            ncolwidth = QuaneRo.RegEdit.GetSetting(strregistryroot, strkey, 78);

            colhr = lvServices.Columns.Add("Startup Type", ncolwidth, HorizontalAlignment.Left);
            colhr.Tag = strcolidname;

            strcolidname = "Port";
            strkey = strcolidname + "_Width";
            ncolwidth = QuaneRo.RegEdit.GetSetting(strregistryroot, strkey, 78);

            colhr = lvServices.Columns.Add("Port", ncolwidth, HorizontalAlignment.Left);
            colhr.Tag = strcolidname;

            strcolidname = "LogOnAs";
            strkey = strcolidname + "_Width";
            ncolwidth = QuaneRo.RegEdit.GetSetting(strregistryroot, strkey, 150);

            colhr = lvServices.Columns.Add("Log On As", ncolwidth, HorizontalAlignment.Left);
            colhr.Tag = strcolidname;
        }
        /// <summary>
        /// The first load is deferred to a timer tick instead of running here, so the Shown event
        /// returns and the form can paint before the blocking service query starts.
        /// </summary>
        private void frmServicesManage_Shown(object sender, EventArgs e)
        {
            timer1.Enabled = true;
        }
        /// <summary>
        /// Sets all seven toolbar buttons together; SetToolbarControlsStatus then narrows this down
        /// per selection.
        /// </summary>
        private void SetControlsStatus(bool benabled)
        {
            tbbtnInstall.Enabled = benabled;
            tbtnProperties.Enabled = benabled;
            tbtnRefresh.Enabled = benabled;
            tbtnRemove.Enabled = benabled;
            tbtnRestart.Enabled = benabled;
            tbtnStart.Enabled = benabled;
            tbtnStop.Enabled = benabled;
        }
        /// <summary>
        /// First load sequence, run once from timer1_Tick: Details view, columns, service fetch,
        /// first row selected, toolbar enabled, then the selection rules applied.
        /// </summary>
        private void FormShownHandler()
        {
            lvServices.View = View.Details;
            LoadColumns();
            StatusMessage(ONLOAD_SERVICE_RETRIEVE_MSG);
            // Lets the status label repaint before the blocking registry and service queries.
            Application.DoEvents();
            LoadServiceData();
            if (lvServices.Items.Count > 0)
            {
                lvServices.Items[0].Selected = true;
            }
            SetControlsStatus(true);
            SetToolbarControlsStatus();
            // An empty list, including the case of a missing manifest key, leads to an offer to
            // install the first service.
            if (m_services.Count == 0)
            {
                DialogResult result = MessageBox.Show("There are currently no DbCapComms services.\r\nDo you wish to install service?", "DbCapComms Services", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                if (result == DialogResult.Yes)
                {
                    StatusMessage(SERVICE_INSTALL_MSG);
                    InstallService();
                }
            }
            StatusMessage(DEFAULT_PROMPT_MSG);
        }
        /// <summary>
        /// Refills m_services from the manifest and redraws the list view, keeping the selection
        /// near where it was. On failure the exception text is shown and the rows are not rebuilt.
        /// </summary>
        private void LoadServiceData()
        {

            string strmsg = "";
            bool success = false;
            int sellineindex = -1;
            WaitCursorEnabled(true);
            // m_services is passed by ref and refilled in place by GetManifestServices.
            success = GetManifestServices(m_assemblyname, ref m_services, ref strmsg);
            WaitCursorEnabled(false);
            if (!success)
            {
                MessageBox.Show(strmsg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                // Remember selected item.

                if (lvServices.SelectedItems.Count > 0)
                {
                    // The index is captured before LoadListView clears the rows and drops the
                    // selection.
                    sellineindex = lvServices.SelectedItems[0].Index;
                }

                LoadListView();
                // Try to remain in same selected position.
                // If this is the same line selected then index will match.
                // Otherwise line number will be out of range of list.

                if (lvServices.Items.Count > 0)
                {
                    // Restores the old row index. If the list shrank past it, the last row is
                    // selected; for example, old index 4 with three rows selects index 2. With no
                    // previous selection (-1), the first row is selected.
                    if (sellineindex > lvServices.Items.Count - 1)
                    {
                        lvServices.Items[lvServices.Items.Count - 1].Selected = true;
                    } 
                    else if (sellineindex == -1)
                    {
                        lvServices.Items[0].Selected = true;
                    }
                    else
                    {
                        lvServices.Items[sellineindex].Selected = true;
                    }

 
                }
            }
        }
        /// <summary>
        /// Builds one row per service in m_services order, with the service name as both text and
        /// Tag, then adds all rows in a single AddRange call.
        /// </summary>
        private void LoadListView()
        {
            lvServices.Items.Clear();
            List<ListViewItem> items = new List<ListViewItem>();
            items.Clear();
            foreach (DbCapCommsService service in m_services)
            {
                ListViewItem item = new ListViewItem();
                items.Add(item);
                item.Text = service.Name;
                item.Tag = service.Name;
                item.SubItems.Add(service.DisplayName);
                item.SubItems.Add(service.Description);
                item.SubItems.Add(service.State);
                item.SubItems.Add(service.StartupType);
                item.SubItems.Add(service.Port);
                item.SubItems.Add(service.LogOnAs);
            }
            lvServices.Items.AddRange(items.ToArray());
        }
        /// <summary>
        /// Moves keyboard focus to the given control; action handlers use it to return focus to the
        /// list view.
        /// </summary>
        private void SetFocus(System.Windows.Forms.Control actl)
        {
            try
            {
                this.ActiveControl = actl;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Returns the lowest port from 31450 upward that no listed service's Port text parses to.
        /// For example, with 31450@any and 31451 in use it returns 31452. Port texts that do not
        /// parse take no port.
        /// </summary>
        private int NextPort(List<DbCapCommsService> services)
        {
            int nport = 31450;
            while (FindServiceUsingPort(nport, services) != null) nport++;
            return nport;

        }
        /// <summary>
        /// Overload for callers that do not need the position; the index is discarded.
        /// </summary>
        private DbCapCommsService FindServiceUsingName(string name, List<DbCapCommsService> services)
        {
            int serviceidx = 0;
            return FindServiceUsingName(name, services, ref serviceidx);
        }
        /// <summary>
        /// Matches case-insensitively by upper-casing both names. serviceidx ends as the position
        /// of the match, or as the list count when there is none and null is returned.
        /// </summary>
        private DbCapCommsService FindServiceUsingName(string name, List<DbCapCommsService> services, ref int serviceidx)
        {
            serviceidx = 0;
            foreach (DbCapCommsService service in services)
            {
                if (service.Name.ToUpper() == name.ToUpper())
                {
                    return service;
                }
                serviceidx++;
            }
            return null;
        }
        /// <summary>
        /// Linear scan returning the first service whose Port text parses to nport, or null if none
        /// does.
        /// </summary>
        private DbCapCommsService FindServiceUsingPort(int nport, List<DbCapCommsService> services)
        {
            int tmpport = 0;
            foreach (DbCapCommsService service in services)
            {
                if (PortFromString(service.Port, out tmpport))
                {
                    if (nport == tmpport)
                    {
                        return service;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Removes the service behind the selected row, passing its name, executable path and the
        /// registry timeout to ServiceManager, then reloads. On failure the message is shown and no
        /// reload happens.
        /// </summary>
        private void RemoveService()
        {

            int selectedindex = -1;
            string strmsg = "";
            bool success = false;

            if (lvServices.SelectedItems.Count == 0)
            {
                MessageBox.Show("No service currently selected.", "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            selectedindex = lvServices.SelectedItems[0].Index;
            // The row index maps straight to m_services because LoadListView adds rows in list
            // order.
            DbCapCommsService service = m_services[selectedindex];

            WaitCursorEnabled(true);
            success = ServiceManager.RemoveService(service.Name, service.ExecutablePath, GetTimeoutMilliSec(), ref strmsg);
            WaitCursorEnabled(false);

            if (!success)
            {
                MessageBox.Show(strmsg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            LoadServiceData();
            return;
        }
        /// <summary>
        /// Opens the property dialog for the selected service and applies only the groups that
        /// changed: display name, description, or log-on account and password. The dialog reopens
        /// after a failed apply until the apply succeeds, nothing has changed, or the user cancels.
        /// </summary>
        private void Properties()
        {
            int selectedindex = -1;
            String strmsg = "";
            bool opsuccess = false;
            bool settingsupdate = false;
            bool descriptionupdate = false;
            bool logonupdate = false;
            String tmplogon, tmppassword, tmpdsply, tmpdesc;
            bool uselocalsystem;

            if (lvServices.SelectedItems.Count == 0)
            {
                MessageBox.Show("No service currently selected.", "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            selectedindex = lvServices.SelectedItems[0].Index;
            DbCapCommsService service = m_services[selectedindex];

            frmServiceProperty propdlg = new frmServiceProperty();
            propdlg.ServiceName = service.Name;
            propdlg.DisplayName = service.DisplayName;
            propdlg.Port = service.Port;
            propdlg.Description = service.Description;

            // A LocalSystem account, compared case-insensitively, shows as an empty log-on name in
            // the dialog.
            if (service.LogOnAs.ToUpper() == "LOCALSYSTEM")
            { // Reset to empty to begin with
                propdlg.LogOnName = "";
            }
            else
            {
                propdlg.LogOnName = service.LogOnAs;
            }

            // The dialog always starts with an empty password rather than the stored one.
            propdlg.Password = "";

            propdlg.CreateNew = false;   // Edit existing service.

            // Each pass takes the dialog's current values as its baseline, so after a failed apply
            // the user's edits become the new baseline. The change flags are only ever set, never
            // cleared, so a change seen on an earlier pass is still sent on the retry.
            for (; ; )
            {
                // Remember current values to detect changes.
                tmpdsply = propdlg.DisplayName;
                tmpdesc = propdlg.Description;
                tmplogon = propdlg.LogOnName;
                tmppassword = propdlg.Password;
                uselocalsystem = propdlg.UseLocalSystemAccount;
                // Show dialog.
                propdlg.ShowDialog();
                // Probe to see what has changed.
                if (!propdlg.OKClicked) return;
                // For example, editing only the description sets descriptionupdate alone, and
                // ChangeServiceSettings is told to leave the display name and log-on as they are.
                if (!settingsupdate) settingsupdate = (propdlg.DisplayName != tmpdsply);
                if (!descriptionupdate) descriptionupdate = (propdlg.Description != tmpdesc);


                // A difference in account type, user name or password marks the log-on for update.
                if (!logonupdate)
                {
                    if (uselocalsystem != propdlg.UseLocalSystemAccount)
                    {
                        logonupdate = true;
                    }
                    else if (tmplogon != propdlg.LogOnName) 
                        logonupdate = true;
                    else if (tmppassword != propdlg.Password) 
                        logonupdate = true;
                }

                if (!settingsupdate && !descriptionupdate && !logonupdate)
                {
                    break; // Nothing has changed.
                }
                WaitCursorEnabled(true);
                opsuccess = ServiceManager.ChangeServiceSettings(settingsupdate, descriptionupdate, logonupdate, service.Name, propdlg.DisplayName, propdlg.Description, propdlg.LogOnName, propdlg.Password, ref strmsg);
                WaitCursorEnabled(false);

                if (opsuccess)
                {
                    break;
                }
                else
                {
                    MessageBox.Show(strmsg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    // Cleared so the next pass does not start with the earlier OK result.
                    propdlg.OKClicked = false;
                }
            } // saving property settings
            // Reached after a successful apply or when nothing changed; a cancel returns before
            // this.
            LoadServiceData();

            // Restart service if active.

            if (logonupdate)
            {
                // The state is queried fresh by service name rather than read from the list, and
                // the restart prompt appears only after a log-on change to a running service.
                DbCapCommsService tmpservicedbcom = ServiceManager.GetService(propdlg.ServiceName);
                if (tmpservicedbcom != null)
                {
                    if (tmpservicedbcom.State.ToUpper() == "RUNNING")
                    {
                        DialogResult result = MessageBox.Show("You need to restart service for changes to take effect.\r\nDo you wish to restart the service?", "DbCapComms Services", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                        if (result == DialogResult.Yes)
                        {
                            StatusMessage(SERVICE_RESTART_MSG);
                            Application.DoEvents();
                            // RestartService acts on the selected row, which LoadServiceData has
                            // just reselected at the same index.
                            RestartService();
                            StatusMessage(DEFAULT_PROMPT_MSG);
                            SetFocus(this.lvServices);
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Installs a new service running the shared executable. Both the executable and its config
        /// must exist in the services directory, the next free port is chosen against a fresh
        /// manifest list, and the property dialog is prefilled with defaults. The dialog reopens
        /// after a failed install; after success the list reloads and the new service is selected.
        /// </summary>
        private void InstallService()
        {
            string strmsg = "";
            string name = "";
            string executablename = "";
            string targetdirectory = "";
            bool success = false;
            // A separate list, so the port search leaves m_services and the shown rows untouched.
            List<DbCapCommsService> services = new List<DbCapCommsService>();
            string tmpexecutablename = m_servicesdirectory + m_assemblyname + ".exe";
            string tmpconfigname = m_servicesdirectory + m_assemblyname + ".exe.config";
            if (!System.IO.File.Exists(tmpexecutablename))
            {
                MessageBox.Show("Missing DbCapComms executable", "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (!System.IO.File.Exists(tmpconfigname))
            {
                MessageBox.Show("Missing DbCapComms configuration", "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            if (!GetManifestServices(m_assemblyname, ref services, ref strmsg))
            {
                MessageBox.Show(strmsg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // For example, port 31452 gives a service name and display name of m_assemblyname
            // followed by 31452, and port text 31452@any.
            int port = NextPort(services);
            name = m_assemblyname + port;
            executablename = m_assemblyname + port;
            // Setup defaults
            frmServiceProperty propdlg = new frmServiceProperty();
            propdlg.ServiceName = name;
            propdlg.DisplayName = executablename;
            propdlg.Port = port.ToString() + "@any";
            propdlg.LogOnName = "";
            propdlg.Password = "";
            propdlg.Description = "DbCapComms connectivity on port " + port.ToString();
            propdlg.CreateNew = true;
            for (; ; )
            {
                propdlg.ShowDialog();
                if (!propdlg.OKClicked) return;
                // Holds the full path of the shared executable, which is passed as the service
                // binary for every install.
                targetdirectory = tmpexecutablename;
                executablename = propdlg.DisplayName;

                // With an empty log-on name, null is sent for both account and password, and any
                // typed password is not used.
                String strlogonname = null;
                String strpassword = null;
                if (!String.IsNullOrEmpty(propdlg.LogOnName))
                {
                    strlogonname = propdlg.LogOnName;
                    strpassword = propdlg.Password;
                }

                WaitCursorEnabled(true);

                // name, displayname, port, logonname, password, executable, description
                success = ServiceManager.InstallService(
                    propdlg.ServiceName,
                    propdlg.DisplayName,
                    propdlg.Port,
                    strlogonname,
                    strpassword,
                    targetdirectory,
                    propdlg.Description,
                    ref strmsg);

                WaitCursorEnabled(false);
                if (success)
                {
                    break;
                }
                else
                {
                    MessageBox.Show(strmsg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    propdlg.OKClicked = false;
                }
            }
            // After the reload, the new service's position in m_services is also its row index.
            LoadServiceData();
            int serviceindex = 0;
            if (FindServiceUsingName(propdlg.ServiceName, m_services, ref serviceindex) != null)
            {
                lvServices.Items[serviceindex].Selected = true;
            }
            return;
        }
        private void StatusMessage(string message)
        {
            this.toolStripStatusLabel1.Text = message;

        }
        private bool PortFromString(string strin, out int value)
        {
            int charsin = 0;
            string tmpstr = "";
            value = 0;
            if (string.IsNullOrEmpty(strin))
            {
                return false;
            }
            // Test for suffix "@any"
            charsin = strin.ToUpper().IndexOf("@ANY", 0);
            if (charsin >= 0)
            {
                tmpstr = strin.Substring(0, strin.Length - 4);
            }
            else
            {
                tmpstr = strin;
            }
            if (!int.TryParse(tmpstr, out value))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Fills services with one entry per subkey of the appname key under the HKEY_LOCAL_MACHINE
        /// manifest services key, each resolved through ServiceManager.GetService, and skips names
        /// that return null. A missing manifest key or app key gives true with an empty list; any
        /// exception gives false.
        /// </summary>
        private bool GetManifestServices(string appname, ref List<DbCapCommsService> services, ref string strerrmsg)
        {
            // Cleared first, so the caller's own list object is refilled in place.
            services.Clear();
            List<string> subkeynames = new List<string>();


            // Registry folder location for manifest services
            String rgtmanifestpath = "Software\\JALVERIA Limited\\Manifest\\Services";
            // Check first that parent folder exists.
            try
            {
                Microsoft.Win32.RegistryKey manifestroot = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(rgtmanifestpath);
                if (manifestroot != null)
                {
                    // The app key is opened for writing, so an account without write access to it
                    // takes the exception path.
                    Microsoft.Win32.RegistryKey rk = manifestroot.OpenSubKey(appname, true);
                    if (rk != null)
                    {
                        string[] names = rk.GetSubKeyNames();
                        foreach (string name in names)
                        {
                            DbCapCommsService tmpservice = ServiceManager.GetService(name);
                            if (tmpservice != null)
                            {
                                services.Add(tmpservice);
                            }
                        }
                        rk.Close();
                    }
                    manifestroot.Close(); // Close root folder.
                }
            }
            catch (Exception ex)
            {
                // The full exception text, stack included, becomes the message callers show in a
                // box.
                strerrmsg = ex.ToString();
                return false;

            }

            return true;

        }
        private bool GetSevices(ref List<DbCapCommsService> services, ref string strerrmsg)
        {
            string[] fileEntries;
            string tmpasmname = "";
            services.Clear();
            try
            {
                fileEntries = Directory.GetFiles(m_servicesdirectory, "*.*");
                foreach (string fname in fileEntries)
                {
                    tmpasmname = GetAssemblyName(fname);
                    if (!string.IsNullOrEmpty(tmpasmname))
                    {
                        if (tmpasmname.ToUpper() == m_assemblyname.ToUpper())
                        {
                            string tmpexename = System.IO.Path.GetFileNameWithoutExtension(fname);
                            DbCapCommsService tmpservice = ServiceManager.GetService(tmpexename);
                            if (tmpservice != null)
                            {
                                services.Add(tmpservice);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                strerrmsg = ex.ToString();
                return false;
            }
            return true;
        }
        private string GetAssemblyName(String filename)
        {
            try
            {
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(filename);
                return assemblyName.Name;
            }
            catch (FileNotFoundException)
            {
                Console.WriteLine("The file cannot be found.");
                return null;
            }
            catch (BadImageFormatException)
            {
                System.Console.WriteLine("The file is not an assembly.");
                return null;
            }
            catch (FileLoadException)
            {
                System.Console.WriteLine("The assembly has already been loaded.");
                return null;
            }
        }


        private void frmServicesManage_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
        }
        /// <summary>
        /// Changes only the form's cursor; callers set it on and off around each blocking
        /// ServiceManager call.
        /// </summary>
        private void WaitCursorEnabled(bool enabled)
        {
            if (enabled)
            {
                this.Cursor = Cursors.WaitCursor;
            }
            else
            {
                this.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Starts the selected service after first bringing its per-service executable up to the
        /// shared version, then reloads to show the new state.
        /// </summary>
        public void StartService()
        {
            int sellineindex = -1;
            bool success = false;
            string strmsg = "";

            if (lvServices.SelectedItems.Count == 0)
            {
                MessageBox.Show("No service currently selected.", "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // The selected row index picks the same service in m_services.
            sellineindex = lvServices.SelectedItems[0].Index;
            DbCapCommsService service = m_services[sellineindex];
            VersionCompatibility(service.Name); // Update Binary if another version is present.
            WaitCursorEnabled(true);
            success = ServiceManager.StartService(service.Name, GetTimeoutMilliSec(), ref strmsg);
            WaitCursorEnabled(false);

            if (!success)
            {
                MessageBox.Show(strmsg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            LoadServiceData(); // Update service state
            return;
        }
        /// <summary>
        /// Keeps a per-service copy current: for service name X it compares the file versions of
        /// X.exe and the shared executable and, if the copy is older, overwrites X.exe and
        /// X.exe.config with the shared files. Nothing happens when X is the shared name itself or
        /// when either version cannot be read.
        /// </summary>
        private void VersionCompatibility(string strdbcapcomms)
        {
            string srcdbeexe = m_servicesdirectory + m_assemblyname + ".exe";
            string srcdbeconfig = m_servicesdirectory + m_assemblyname + ".exe.config";
            string dstdbeexe = m_servicesdirectory + strdbcapcomms + ".exe";
            string dstdbeconfig = m_servicesdirectory + strdbcapcomms + ".exe.config";


            // Check version, if this file is later than service exe file replace with the later version.
            int majorSrc, minorSrc, buildSrc, privateSrc;
            int majorDst, minorDst, buildDst, privateDst;
            majorSrc = 0;
            minorSrc = 0;
            buildSrc = 0;
            privateSrc = 0;
            majorDst = 0;
            minorDst = 0;
            buildDst = 0;
            privateDst = 0;
            // Case-insensitive: a service named like the shared assembly already runs the shared
            // file.
            if (strdbcapcomms.ToUpper() == m_assemblyname.ToUpper()) return; // No operation, we are the same file.
            System.Diagnostics.FileVersionInfo srcinfo, dstinfo;
            try
            {
                srcinfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(srcdbeexe);
                dstinfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(dstdbeexe);
            }
            catch
            {
                return;
            }
            majorSrc = srcinfo.FileMajorPart;
            minorSrc = srcinfo.FileMinorPart;
            buildSrc = srcinfo.FileBuildPart;
            privateSrc = srcinfo.FilePrivatePart;
            majorDst = dstinfo.FileMajorPart;
            minorDst = dstinfo.FileMinorPart;
            buildDst = dstinfo.FileBuildPart;
            privateDst = dstinfo.FilePrivatePart;
            if (ValidVersion(majorSrc, minorSrc, buildSrc, privateSrc, majorDst, minorDst, buildDst, privateDst)) return;

            try
            {
                // Overwrite is allowed; the executable is copied before the config.
                System.IO.File.Copy(srcdbeexe, dstdbeexe, true);
                System.IO.File.Copy(srcdbeconfig, dstdbeconfig, true);
            }
            catch (Exception ex)
            {
            }
        }
        private bool ValidVersion(int stampmaj, int stampmin, int stampbuild, int stampprivate,
            int major, int minor, int build, int fileprivate)
        {
            // false if currently installed version is too old.
            if (major < stampmaj) return false;

            if ((major == stampmaj) && (minor < stampmin))
                return false;
            if ((major == stampmaj) && (minor == stampmin) && (build < stampbuild))
                return false;
            if ((major == stampmaj) && (minor == stampmin) && (build < stampbuild) && (fileprivate == stampprivate))
                return false;
            return true;
        }

        /// <summary>
        /// Service operation timeout in milliseconds, from a machine-wide registry value in
        /// seconds. Empty or non-numeric text falls back to 10; for example, 30 gives 30000 and a
        /// missing value gives 10000.
        /// </summary>
        private static int GetTimeoutMilliSec()
        {
            int result = 0;
            int nsec = 10; // Backup default value.
            string strtimeout = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\Software\\ElviRa\\DbCapComms\\Settings", "ServiceTimeout", "");
            if ((!string.IsNullOrEmpty(strtimeout)) && (int.TryParse(strtimeout, out result)))
            {
                nsec = result;
            }
            return (nsec * 1000);
        }
        /// <summary>
        /// Stops the selected service and reloads; on failure the message is shown and the list
        /// stays as it was.
        /// </summary>
        public void StopService()
        {

            int sellineindex = -1;
            string strmsg = "";
            bool success = false;
            if (lvServices.SelectedItems.Count == 0)
            {
                MessageBox.Show("No service currently selected.", "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            sellineindex = lvServices.SelectedItems[0].Index;
            DbCapCommsService service = m_services[sellineindex];

            WaitCursorEnabled(true);
            success = ServiceManager.StopService(service.Name, GetTimeoutMilliSec(), ref strmsg);
            WaitCursorEnabled(false);

            if (!success)
            {
                MessageBox.Show(strmsg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            LoadServiceData(); // Update service state
            return;
        }
        /// <summary>
        /// Restarts the selected service through ServiceManager and reloads; Properties also calls
        /// it after a log-on change.
        /// </summary>
        public void RestartService()
        {
            int sellineindex = -1;
            bool success = false;
            string strmsg = "";

            if (lvServices.SelectedItems.Count == 0)
            {
                MessageBox.Show("No service currently selected.", "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            sellineindex = lvServices.SelectedItems[0].Index;
            DbCapCommsService service = m_services[sellineindex];

            WaitCursorEnabled(true);
            success = ServiceManager.RestartService(service.Name, GetTimeoutMilliSec(), ref strmsg);
            WaitCursorEnabled(false);

            if (!success)
            {
                MessageBox.Show(strmsg, "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            LoadServiceData(); // Update service state
            return;
        }
        /// <summary>
        /// Applies the selection rules to the toolbar. No selection disables the five
        /// selection-bound buttons. Otherwise Properties and Remove are enabled, RUNNING disables
        /// Start, STOPPED disables Stop and Restart, and any other state text leaves all three
        /// enabled. Install and Refresh are not changed here.
        /// </summary>
        private void SetToolbarControlsStatus()
        {
            bool startenabled = true;
            bool stopenabled = true; // initially we will let user stop service.
            bool restartenabled = true;

            int selectedindex = -1;

            if (lvServices.SelectedItems.Count == 0)
            {
                tbtnStart.Enabled = false;
                tbtnStop.Enabled = false;
                tbtnRestart.Enabled = false;
                tbtnProperties.Enabled = false;
                tbtnRemove.Enabled = false;
                return;
            }

            tbtnProperties.Enabled = true;
            tbtnRemove.Enabled = true;
            selectedindex = lvServices.SelectedItems[0].Index;
            DbCapCommsService service = m_services[selectedindex];
            if (service.State.ToUpper() == "RUNNING")
            {
                startenabled = false;
            }

            if (service.State.ToUpper() == "STOPPED")
            {
                stopenabled = false;
                restartenabled = false;
            }

            tbtnStart.Enabled = startenabled;
            tbtnStop.Enabled = stopenabled;
            tbtnRestart.Enabled = restartenabled;
        }
        /// <summary>
        /// Same rules as SetToolbarControlsStatus, applied to the Actions menu each time it drops
        /// down; Install and Refresh are not changed here.
        /// </summary>
        private void SetMenuControlsStatus()
        {
            bool startenabled = true;
            bool stopenabled = true; // initially we will let user stop service.
            bool restartenabled = true;

            int selectedindex = -1;

            if (lvServices.SelectedItems.Count == 0)
            {
                this.mnuStart.Enabled = false;
                this.mnuStop.Enabled = false;
                this.mnuRestart.Enabled = false;
                this.mnuRemove.Enabled = false;
                this.mnuProperties.Enabled = false;
                return;
            }
            mnuProperties.Enabled = true;
            mnuRemove.Enabled = true;
            selectedindex = lvServices.SelectedItems[0].Index;
            DbCapCommsService service = m_services[selectedindex];
            if (service.State.ToUpper() == "RUNNING")
            {
                startenabled = false;
            }

            if (service.State.ToUpper() == "STOPPED")
            {
                stopenabled = false;
                restartenabled = false;
            }

            mnuStart.Enabled = startenabled;
            mnuStop.Enabled = stopenabled;
            mnuRestart.Enabled = restartenabled;
        }
        /// <summary>
        /// Applies the state rules to the context menu's Start, Stop and Restart; Remove and
        /// Properties are not changed here. The Opening handler cancels when nothing is selected,
        /// so from there this runs only with a selection.
        /// </summary>
        private void SetContextMenuControlsStatus()
        {
            bool startenabled = true;
            bool stopenabled = true; // initially we will let user stop service.
            bool restartenabled = true;
            int selectedindex = -1;

            if (lvServices.SelectedItems.Count == 0)
            {
                MessageBox.Show("No service currently selected.", "DbCapComms Services", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            selectedindex = lvServices.SelectedItems[0].Index;
            DbCapCommsService service = m_services[selectedindex];
            if (service.State.ToUpper() == "RUNNING")
            {
                startenabled = false;
            }

            if (service.State.ToUpper() == "STOPPED")
            {
                stopenabled = false;
                restartenabled = false;
            }

            mnurcStart.Enabled = startenabled;
            mnurcStop.Enabled = stopenabled;
            mnurcRestart.Enabled = restartenabled;
        }

        /// <summary>
        /// Action handlers share one shape: show a status text, pump messages so it paints, run the
        /// action, restore the prompt and return focus to the list.
        /// </summary>
        private void mnurcStart_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_START_MSG);
            Application.DoEvents();
            StartService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnurcStop_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_STOP_MSG);
            Application.DoEvents();
            StopService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnurcRestart_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_RESTART_MSG);
            Application.DoEvents();
            RestartService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnurcProperties_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_PROPERTIES_MSG);
            Properties();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnurcRemove_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_REMOVE_MSG);
            Application.DoEvents();
            RemoveService();
            SetFocus(this.lvServices);
            StatusMessage(DEFAULT_PROMPT_MSG);
        }

        /// <summary>
        /// Cancelling with no selection stops the menu from opening when no service is targeted.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            if (lvServices.SelectedItems.Count == 0)
            {
                e.Cancel = true;
                return;
            }
            SetContextMenuControlsStatus();

        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Menu state is computed each time the drop-down opens, because the selection and service
        /// states can change between openings.
        /// </summary>
        private void mnuActions_DropDownOpening(object sender, EventArgs e)
        {
            SetMenuControlsStatus();
        }

        private void mnuStart_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_START_MSG);
            Application.DoEvents();
            StartService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnuStop_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_STOP_MSG);
            Application.DoEvents();
            StopService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnuRestart_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_RESTART_MSG);
            Application.DoEvents();
            RestartService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnuRemove_Click(object sender, EventArgs e)
        {
            StatusMessage("DbCapComms service remove process");
            Application.DoEvents();
            RemoveService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnuProperties_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_PROPERTIES_MSG);
            Properties();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnuInstall_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_INSTALL_MSG);
            InstallService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void tbtnProperties_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_PROPERTIES_MSG);
            Properties();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void tbbtnInstall_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_INSTALL_MSG);
            InstallService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void tbtnRemove_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_REMOVE_MSG);
            Application.DoEvents();
            RemoveService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void tbtnStart_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_START_MSG);
            Application.DoEvents();
            StartService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void tbtnStop_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_STOP_MSG);
            Application.DoEvents();
            StopService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void tbtnRestart_Click(object sender, EventArgs e)
        {
            StatusMessage(SERVICE_RESTART_MSG);
            Application.DoEvents();
            RestartService();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void mnuRefresh_Click(object sender, EventArgs e)
        {
            StatusMessage(REFRESH_SERVICE_RETRIEVE_MSG);
            Application.DoEvents();
            LoadServiceData();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void tbtnRefresh_Click(object sender, EventArgs e)
        {
            StatusMessage(REFRESH_SERVICE_RETRIEVE_MSG);
            Application.DoEvents();
            LoadServiceData();
            StatusMessage(DEFAULT_PROMPT_MSG);
            SetFocus(this.lvServices);
        }

        private void lvServices_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only the toolbar follows the selection live; the menus recompute their state when they
        /// open.
        /// </summary>
        private void lvServices_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetToolbarControlsStatus();
        }

        /// <summary>
        /// Disabling before the call makes this one-shot; otherwise, while FormShownHandler's
        /// message boxes or dialogs run their own message loop, further ticks would start the load
        /// again.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            FormShownHandler();
        }
        /// <summary>
        /// Writes each column's width under the key built from its Tag, the same key LoadColumns
        /// reads. If the form closes before the first load has built columns, the loop saves
        /// nothing.
        /// </summary>
        private void SaveListViewColumnSizes()
        {
            string strregistryroot = @"HKEY_CURRENT_USER\Software\ElviRa\DbCapComms\MainForm\LineColumns\";
            foreach (System.Windows.Forms.ColumnHeader entry in lvServices.Columns)
            {
                string tmpcolid = entry.Tag.ToString(); // this should match our column name.
                string strkey = tmpcolid + "_Width";
                QuaneRo.RegEdit.SaveSetting(strregistryroot, strkey, entry.Width);
            }
        }
        /// <summary>
        /// Layout is saved on every close, whatever started it.
        /// </summary>
        private void frmServicesManage_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Save items to keep in preferred root folder.
            SaveListViewColumnSizes();
            SaveWindowSettings();
        }
        /// <summary>
        /// Width and height are saved only in the Normal state, so closing while maximized keeps
        /// the last restored size; the state itself is always saved as its integer value.
        /// </summary>
        private void SaveWindowSettings()
        {
            if (WindowState == FormWindowState.Normal)
            {
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCapComms\MainForm", "Width", this.Width);
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCapComms\MainForm", "Height", this.Height);
            }
            QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCapComms\MainForm", "State", (int)WindowState);
        }
        /// <summary>
        /// Defaults are 960 by 406 and the form's current state; the saved integer is cast straight
        /// back to FormWindowState.
        /// </summary>
        private void GetWindowSettings()
        {
            this.Width = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCapComms\MainForm", "Width", 960);
            this.Height = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCapComms\MainForm", "Height", 406);
            FormWindowState tmpstate = (FormWindowState)QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCapComms\MainForm", "State", (int)WindowState);
            WindowState = tmpstate;
        }

        private void menuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void frmServicesManage_Load(object sender, EventArgs e)
        {

        }
    }
}
