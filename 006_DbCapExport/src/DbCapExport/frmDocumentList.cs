/*
 * Shows a window that finds exported scanned documents in the batch subfolders of an export
 * directory, lists them in a grid, and deposits the ticked ones to capture servers on a background
 * worker. After the form is shown, a one-shot timer runs OnFormShown. It authenticates through
 * DbLoginLib when that is enabled, resolves and saves the export directories, reads each batch
 * folder's .dl files with their .tag, .pl and .sl companions, and binds one DocumentExport row per
 * document. For each document, processing opens or reuses a cached server connection, selects the
 * profile, allocates a queue id, uploads or copies the page files, queues the entry, then archives
 * and deletes the local files. Each finished step sets a flag on the Document, and the first unset
 * flag later becomes that row's status text. m_operationmode, read by SetControls, decides which
 * tools and grid edits are allowed in each phase.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;

using ZALBEREN.Globalization;

using DbCapCommon;
using DbCapRemote;
using DbLoginLib;
using EventLogEntryType = System.Diagnostics.EventLogEntryType;

namespace DbCapExport
{
    public partial class frmDocumentList : BaseForm
    {
        /// <summary>
        /// Phases of the form. SetControls maps each phase to the enabled toolbar tools, the click
        /// action of the Export column, and whether the progress bar or the status bar is visible.
        /// CanFormClosed also checks for PROCESSING before it offers to abort.
        /// </summary>
        private enum OperationModeEnum
        {
            /// <summary>
            /// Documents were found. Process, Select All, Select None and clicking the Export cell
            /// are all allowed, and this is the only mode in which gridDocList_ClickCell toggles
            /// rows.
            /// </summary>
            PRE_PROCESS_DOCUMENTS_TO_PROCESS,
            /// <summary>
            /// Initial value of m_operationmode, and also the mode after a scan finds nothing. Only
            /// the Cancel tool stays enabled.
            /// </summary>
            PRE_PROCESS_NO_DOCUMENTS,
            /// <summary>
            /// Set by RunWorkerCompleted once the worker ends, whether it finished, failed or was
            /// cancelled. The Cancel tool is relabelled Close and Process stays disabled.
            /// </summary>
            POST_PROCESS,
            /// <summary>
            /// Set by timer1_Tick while OnFormShown reads settings and folders. Unlike the other
            /// modes, Cancel is disabled here as well.
            /// </summary>
            LOADING_DOCUMENTS,
            /// <summary>
            /// Set just before RunWorkerAsync. The progress bar replaces the status bar, and only
            /// the Cancel tool, captioned Abort, stays enabled.
            /// </summary>
            PROCESSING
        }

        /// <summary>
        /// Set after the first successful DbLoginLib authentication, so later calls to OnFormShown,
        /// for example from ServerConfiguration, do not ask the user to log in again.
        /// </summary>
        private bool isLoginSucc = false;
        /// <summary>
        /// True only while CanFormClosed's abort prompt is open on the UI thread. The worker checks
        /// it before each document and then blocks on manualResetEvent until the prompt is
        /// answered.
        /// </summary>
        private bool isProcessPending = false;
        /// <summary>
        /// Set by the constructor for the "auto" argument. The form then ticks every row, starts
        /// processing as soon as the list loads, and closes itself in RunWorkerCompleted.
        /// </summary>
        private bool isUnattendedMode = false;
        /// <summary>
        /// Starts non-signalled and only CanFormClosed sets it. Nothing in this class resets it, so
        /// once it is set, any later WaitOne in the worker returns at once.
        /// </summary>
        private ManualResetEvent manualResetEvent = new ManualResetEvent(false);
        /// <summary>
        /// Path of the per-document .LOG file. ProcessDocument points it at the current document
        /// first. WriteLogFile writes nothing while it is empty, so events before the first
        /// document go only to the event log.
        /// </summary>
        private string m_logFile = "";
        /// <summary>
        /// Number of documents processed in the current run. It is reset to 0 before each run and
        /// passed to ReportProgress, so it counts documents rather than percentages, matching the
        /// progress bar's Maximum.
        /// </summary>
        private int m_progidx = 0;
        /// <summary>
        /// Client version sent to the server by both EngineInit overloads.
        /// </summary>
        private int m_clientversion = 101;
        /// <summary>
        /// DbLoginLib session used for authentication, the user name, the environment, language
        /// lookups and the session id that SetLogonToken forwards to the capture server.
        /// </summary>
        private DbLoginLib.Session m_dblilogon = new DbLoginLib.Session();
        /// <summary>
        /// Replaced by GetSystemSettings and ServerConfiguration with the configured directory,
        /// after Globals.AppendTrailingDirSeparators has been applied.
        /// </summary>
        private string m_exportdir = @"D:\elvira\DbArchive\Export";
        /// <summary>
        /// Directory that processed files are archived to. When it is empty, PurgeDocumentFiles and
        /// PurgeBatchFolder delete the local files without copying them anywhere.
        /// </summary>
        private string m_exporteddir = @"D:\elvira\DbArchive\Exported";
        /// <summary>
        /// Current environment name. EngineInit sends it to servers of version 103 or later, and
        /// ChangeEnvironment replaces it and reconnects.
        /// </summary>
        private string m_runningEvn;
        /// <summary>
        /// User name for the file logon used when DbLogin is off. OnFormShown overwrites it with
        /// the DbLoginLib user name.
        /// </summary>
        private string m_username = "administrator";
        /// <summary>
        /// Password for the file logon, read from the FileLogonPassword application setting.
        /// ConfigurationManager returns null when that key is absent.
        /// </summary>
        private string m_password = System.Configuration.ConfigurationManager.AppSettings["FileLogonPassword"];
        /// <summary>
        /// Language currently applied. ChangeLanguage compares a new name against it to decide
        /// whether anything changed.
        /// </summary>
        private string m_runningLanguage;
        /// <summary>
        /// Raw command-line arguments. DbLIAuthenticationProcess searches them for the -u and -p
        /// switches.
        /// </summary>
        private string[] m_args;
        /// <summary>
        /// Batches found by the last scan. LoadAvailableBatches replaces the list and keeps only
        /// batches that hold at least one loadable document.
        /// </summary>
        private List<Batch> m_batches = new List<Batch>();
        /// <summary>
        /// Connection cache keyed by server and port. GetSession fills it, CloseSessions closes its
        /// entries, and ChangeEnvironment closes and empties it.
        /// </summary>
        private Connections m_connections = new Connections();
        /// <summary>
        /// Parameter table rebuilt from scratch before each DbLoginLib dialog that the toolbar
        /// opens.
        /// </summary>
        private Hashtable m_hasParam = new Hashtable();
        private OperationModeEnum m_operationmode = OperationModeEnum.PRE_PROCESS_NO_DOCUMENTS;
        /// <summary>
        /// DbLoginLib version, copied from the session in OnFormShown and passed to EngineInit for
        /// servers of version 103 or later.
        /// </summary>
        private int m_dbliversion = 1;


        /// <summary>
        /// Builds the controls and registers the form with the translation toolkit. Nothing is
        /// loaded here; loading waits for the Shown event and timer1.
        /// </summary>
        public frmDocumentList(string[] args)
        {
            InitializeComponent();

            // The translation tool kit should be instantiated this way
            UIFactory.Instance.AddForm(this);

            // The arguments are kept for the -u and -p lookup during authentication.
            this.m_args = args;            

            // Hidden until SetControls enters PROCESSING, which makes the progress bar visible and
            // hides the status bar.
            progExport.Visible = false;

            // Only exactly one argument equal to "auto" (compared case-sensitively) turns on
            // unattended mode. For example, "auto -u x" has three arguments and runs
            // interactively.
            if (args != null && args.Length == 1 && args[0].Equals("auto"))
            {
                isUnattendedMode = true;
            }          

        }

        /// <summary>
        /// Read the client section of the registry to determine whether or not to use dblogin
        /// </summary>
        private bool UseDbLogin()
        {
            // Per-user setting that defaults to "1" when absent, so DbLogin is used unless the
            // value has been changed.
            string setting = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "DbLogin", "1");
            bool isdblogin = false;
            // Only the exact string "1" enables DbLogin; "0", "yes" or an empty value all disable
            // it. The value is read again on every call, not cached.
            if (setting == "1")
                isdblogin = true;
            return isdblogin;
        }

        #region DB Login Authentication
        /// <summary>
        /// Calls into the .Net DbLoginLib.dll. Returns false if there is an error.
        /// </summary>
        private bool DbLIAuthenticationProcess()
        {
            // Connects to the login service, then grants a session for the credentials given on
            // the command line. Returns false on the first failure; OnFormShown then closes the
            // form.
            bool bsucc = false;
            string strErrMsg = "";
            string username = "";
            string password = "";

            // Server and port of the login service come from machine-wide settings, defaulting to
            // localhost and 32000.
            string servername = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin", "ServerName", "localhost");
            string port = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin", "ServerPort", "32000");

            // The status line shows the server and port being contacted before the blocking
            // Connect call.
            this.UpdateStatus(String.Format(MessageFactory.GetString("MainStatus_DbLoginAuthenticateOn"), servername, port));
            this.WaitCursorEnabled(true);
            // Connect must succeed before GrantSession can be tried. The wait cursor is shown only
            // while the call blocks.
            bsucc = this.m_dblilogon.Connect(servername, port, 513u, 1073742080u, ref strErrMsg);
            this.WaitCursorEnabled(false);
            // A failed connect always shows an alert with the library's message.
            if (!bsucc)
            {
                ErrorAlert(MessageFactory.GetString("LoginLib_AuthenticateFail_Title"), strErrMsg);
                return false;
            }

            // A missing -u switch gives null, which is turned into an empty string before it is
            // passed on.
            username = Globals.GetSwitch(m_args, "-u", true);
            if (username == null)
                username = "";

            // The password follows the same rule, so with no switches both credentials are empty
            // strings.
            password = Globals.GetSwitch(m_args, "-p", true);
            if (password == null)
                password = "";

            // A failed grant with an empty message returns false without any alert, and
            // OnFormShown then closes the form silently.
            if (!this.m_dblilogon.GrantSession(username, password, null, true, ref strErrMsg))
            {
                if (strErrMsg != "")
                    ErrorAlert(MessageFactory.GetString("LoginLib_AuthenticateFail_Title"), strErrMsg);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called as an event by the FileLogin-DbLogin class when this library needs to change language.
        /// </summary>
        protected void ChangeLanguage(string LanguageName)
        {
            // Both the UI strings and the message catalogue switch culture before any status text
            // is read, so the messages below already come out in the new language. An empty name
            // gives the invariant culture.
            UIFactory.Instance.ApplyCulture(new System.Globalization.CultureInfo(LanguageName));
            MessageFactory.Instance.ApplyCulture(new System.Globalization.CultureInfo(LanguageName));

            // If the language did not change then let the user know there has been no change
            if (LanguageName == m_runningLanguage)
            {
                // The NewUser comparison uses the freshly switched catalogue, so it matches text
                // written in that language.
                if (this.sbMain.Text != MessageFactory.GetString("NewUser"))
                {
                    this.UpdateStatus(MessageFactory.GetString("NoChange"));
                }
            }
            else
            {
                // The new name is stored before the status text is built, because the message key
                // below is the language name itself.
                m_runningLanguage = LanguageName;

                if (this.sbMain.Text != MessageFactory.GetString("NewUser"))
                {
                    string lang;
                    // An empty name means the Windows default language. Any other name is looked
                    // up as a message key, so each supported language needs an entry of that name.
                    if (m_runningLanguage == "")
                    {
                        lang = MessageFactory.GetString("UseWindowsDefault");
                    }
                    else
                    {
                        lang = MessageFactory.GetString(m_runningLanguage);
                    }

                    this.UpdateStatus(MessageFactory.GetString("NewLanguage") + " - " + lang);
                }
            }
        }

        
        #endregion DB Login Authentication


        /// <summary>
        /// Gives the capture server the DbLoginLib session id so the server session belongs to that
        /// login. GetServerConnection calls this instead of Logon when UseDbLogin is true.
        /// </summary>
        private bool SetLogonToken(object objsession)
        {
            bool success = false;
            string errmsg = "";
            int vermismatch = 0;

            // The same login-service server and port defaults as DbLIAuthenticationProcess.
            string servername = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin", "ServerName", "localhost");
            string port = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin", "ServerPort", "32000");
            string sid = this.m_dblilogon.GetSID();

            this.WaitCursorEnabled(true);
            // Failures are logged with event id 4, the same id that Logon uses, so both login
            // paths look alike in the log.
            success = ClientIf.TrySetLogonToken(objsession, "", servername, port, sid, 0, 0, ref vermismatch, ref errmsg);
            this.WaitCursorEnabled(false);

            if (!success)
                WriteSystemEvent("Login: " + errmsg, 4, (int)EventLogEntryType.Warning);
            return success;
        }

        /// <summary>
        /// Runs a fixed sequence on one server: connect, read the version if the connect did not
        /// supply one, EngineInit, licence check, then token logon or file logon. The first failure
        /// returns false, and GetSession then caches a Connection that has no session.
        /// </summary>
        private bool GetServerConnection(string servername, int port, ref DbCapCommon.wcfClientService objwcfconnection, ref object objsession, ref object objfiletransfer, ref int version)
        {
            bool success = false;
            int serverversion = 0;
            int sid = 0;

            // version is cleared so a value filled in by ConnectWcf can be told apart from none.
            // The remoting path leaves it at 0.
            version = 0;
            WaitCursorEnabled(true);
            success = Connect(servername, port, ref objwcfconnection, ref objsession, ref objfiletransfer, ref version);
            WaitCursorEnabled(false);
            if (!success)
                return false;

            // Example: a WCF connect reporting 104 skips GetVersion. A remoting connect leaves 0,
            // so GetVersion is asked, and a result of 0 or less aborts.
            if (version == 0)
            {
                serverversion = GetVersion(ref objsession);
                if (serverversion <= 0)
                    return false;
                version = serverversion;
            }

            // The four-argument overload picks the EngineInit form from this version.
            success = EngineInit(ref objsession, servername, port, version);
            if (!success)
                return false;

            // The licence result is also a version number, and 0 or less means failure. version,
            // which EngineInit used and GetSession stores, keeps its earlier value.
            serverversion = LicenceValidation(ref objsession);
            if (serverversion <= 0)
                return false;

            if (UseDbLogin())  //check if is a new user or not
            {
                if (!SetLogonToken(objsession))//setup the sid
                    return false;
            }
            else
            {
                // File logon uses m_username and m_password. The sid it returns stays local to
                // this method.
                success = Logon(ref objsession, m_username, m_password, ref sid);
                if (!success)
                {
                    return false;
                }
            }                  

            return true;
        }

        /// <summary>
        /// Getting connection
        /// </summary>
        /// <param name="servername">Server Name</param>
        /// <param name="port">Port number</param>
        private bool Connect(string servername, int port, ref DbCapCommon.wcfClientService objwcfconnection, ref object session, ref object filetransfer, ref int version)
        {
            // Chooses the transport from the UseWCF setting and fills the session, and for WCF
            // also the client and file-transfer objects.
            string errmsg = "";
            bool result = false;
            // UseWCF defaults to "1". Only "0" selects .NET remoting, which produces just a
            // session object and leaves objwcfconnection, filetransfer and version as they were
            // passed in.
            string useWCF = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture\Settings", "UseWCF", "1");
            if (useWCF == "0")
            {
                session = ConnectRemoting(servername, port);
                if (session != null)
                    result = true;
            }
            else
            {
                // ClientIf.ConnectionFaulted is shared state that is cleared before each new WCF
                // connection.
                ClientIf.ConnectionFaulted = false;
                // A new wcfClientService is created for each attempt. GetSession stores it on the
                // Connection even when later handshake steps fail, so CloseSessions can still
                // close it.
                objwcfconnection = new wcfClientService();
                result = objwcfconnection.ConnectWcf(servername, ref session, ref filetransfer, port, ref version, ref errmsg);
                // Connect failures are logged with event id 0, as on the remoting path.
                if (!result)
                    WriteSystemEvent("Connect: " + errmsg, 0, (int)EventLogEntryType.Warning);
            }

            return result;
        }

        private object ConnectRemoting(string servername, int port)
        {
            string gcsnuri = "DbCaptureClientURI";
            string dbgclfuri = "tcp://" + servername + ":" + port.ToString() + "/" + gcsnuri;           
            string errmsg = "";
            object objsession = null;
            DbCapClassFactoryDef remoteobject = null;
            try
            {
                // Activator.GetObject only creates a proxy. The first remote call,
                // CreateClientInteractive, is what reaches the server, so network errors surface
                // there and land in the catch.
                remoteobject = (DbCapClassFactoryDef)Activator.GetObject(typeof(DbCapClassFactoryDef), dbgclfuri);
                objsession = remoteobject.CreateClientInteractive(ref errmsg);
                // A null session with a message from the server is logged and returned as null,
                // like an exception.
                if (objsession == null)
                {
                    this.WriteSystemEvent("Connect: " + errmsg, 0, (int)EventLogEntryType.Warning);
                    return null;
                }
                return objsession;
            }
            catch(Exception ex)
            {
                // Every failure ends in a null return, which Connect treats as not connected.
                WriteSystemEvent("Connect: " + Globals.FormattedErrorMessage(ex), 0, (int)EventLogEntryType.Warning);
            }
            return null;
        }


        /// <summary>
        /// Getting server version
        /// </summary>
        /// <param name="remoteclient">RemoteClient object, comes from getting a DbCapClassFactory object using a client defined constant URI</param>
        private int GetVersion(ref object remoteclient)
        {
            // Asks the server for its version. A result of 0 or below means failure and is logged
            // with event id 1.
            int serverversion = 0;
            string errmsg = "";

            WaitCursorEnabled(true);
            serverversion = ClientIf.TryGetVersion(remoteclient, ref errmsg);
            WaitCursorEnabled(false);
            if (serverversion <= 0)
                WriteSystemEvent("GetVersion: " + errmsg, 1, (int)EventLogEntryType.Warning);

            return serverversion;
        }

        /// <summary>
        /// Get DbCapture Server running remote path
        /// </summary>
        private string GetRemotePath(object objsession)
        {
            // Returns whatever TryGetRemotePath gives. The local error text is not passed out, and
            // ProcessDocument treats a null path as failure.
            string errmsg = "";
            WaitCursorEnabled(true);
            string remotepath = ClientIf.TryGetRemotePath(objsession, ref errmsg);
            WaitCursorEnabled(false);
            return remotepath;
        }

        /// <summary>
        /// Obtain a login identifier from the server
        /// </summary>
        private bool Logon(ref object remoteclient, string username, string password, ref int sid)
        {
            // On success, sid receives the login identifier. Failures are logged with event id 4.
            bool success = false;
            string errmsg = "";
            int vermismatch = 0;

            WaitCursorEnabled(true);
            success = ClientIf.TryFileLogon(remoteclient, username, password, ref sid, ref vermismatch, ref errmsg);
            WaitCursorEnabled(false);

            if (!success)
                WriteSystemEvent("Login: " + errmsg, 4, (int)EventLogEntryType.Warning);
            return success;
        }

        /// <summary>
        /// Initialize InboxEngine with some application specific configuration
        /// </summary>
        private bool EngineInit(ref object remoteclient, string server, int port)
        {
            // Sends the client version and a flag that is true only when the per-user "local"
            // setting equals 1. Any other value, including the default 0, sends false.
            bool success = false;
            string errmsg = "";
            bool hascommandline = false;

            int local = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "local", 0);
            if (local == 1)
                hascommandline = true;

            this.WaitCursorEnabled(true);            
            success = ClientIf.TryEngineInit(remoteclient, this.m_clientversion, hascommandline, server, port, ref errmsg);
            this.WaitCursorEnabled(false);

            // EngineInit failures are logged with event id 2 in both overloads.
            if (!success)
            {
                WriteSystemEvent("EngineInit: " + errmsg, 2, (int)EventLogEntryType.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Initialize InboxEngine with some application specific configuration
        /// </summary>
        private bool EngineInit(ref object remoteclient, string server, int port, int serverversion)
        {
            // Same as the three-argument overload, but chooses the server call from the server
            // version.
            bool success = false;
            string errmsg = "";
            bool hascommandline = false;

            // The per-user "local" value maps to true only when it is exactly 1.
            int local = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "local", 0);
            if (local == 1)
                hascommandline = true;

            this.WaitCursorEnabled(true);
            // Servers at version 103 or later also receive the environment name and the DbLoginLib
            // version. For example, a version 102 server takes the shorter call below.
            if (serverversion >= 103)
            {
                success = ClientIf.TryEngineInit(remoteclient, m_runningEvn, m_dbliversion, this.m_clientversion, hascommandline, server, port, ref errmsg);
            }
            else
            {
                success = ClientIf.TryEngineInit(remoteclient, this.m_clientversion, hascommandline, server, port, ref errmsg);
            }

            this.WaitCursorEnabled(false);
            if (!success)
            {
                WriteSystemEvent("EngineInit: " + errmsg, 2, (int)EventLogEntryType.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Selects the profile with the given name on the server so processing can work on that profile.
        /// </summary>
        private bool SelectProfile(object remoteclient, String name)
        {
            // Selects the named profile through the DbLogin variant or the file-logon variant,
            // chosen from the registry on each call. Failures are logged with event id 5, and
            // ProcessDocument stops with ProfileValid false.
            bool success = false;
            string errmsg = "";

            WaitCursorEnabled(true);
            if (UseDbLogin())
                success = ClientIf.TryDbLISelectProfileByName(remoteclient, name, ref errmsg);
            else
                success = ClientIf.TryfileSelectProfileByName(remoteclient, name, ref errmsg);
            WaitCursorEnabled(false);
            if (!success)
                WriteSystemEvent("SelectProfile: " + errmsg, 5, (int)EventLogEntryType.Warning);

            return success;
        }

        /// <summary>
        /// To add a record to DBC_QUEUE
        /// </summary>
        private bool AddDocumentToQueue(object objsession, int docid, Document objdoc, V1DocumentList.DListBase objpages)
        {
            // Queues the document under docid with its scan profile, capture profile, side count
            // from the page list, and tags as name:value lines. Failures are logged with event id
            // 13.
            string tags;
            string errmsg = "";
            // The side count comes from the loaded page list, not from the number of files
            // transferred.
            int sides = objpages.GetSidesCount();

            tags = TagsToString(objdoc.Tags);
            WaitCursorEnabled(true);
            bool success = ClientIf.TryAddQueueEntry(objsession, docid, objdoc.ScanProfile, objdoc.DbcProfile, sides, tags, ref errmsg);
            WaitCursorEnabled(false);
            if (!success)
                WriteSystemEvent("AddDocumentToQueue:" + errmsg, 13, (int)EventLogEntryType.Warning);

            return success;
        }

        /// <summary>
        /// Only the returned version decides success here. A result of exactly 0 is logged with
        /// event id 3, and GetServerConnection rejects anything 0 or below.
        /// </summary>
        private int LicenceValidation(ref object remoteclient)
        {
            int serverversion = 0;
            string errmsg = "";
            string strtype = "";
            string strkeyexp = "";
            bool bexpired = false;

            WaitCursorEnabled(true);
            serverversion = ClientIf.TryLicenceValidation(remoteclient, ref strtype, ref strkeyexp, ref bexpired, ref errmsg);
            WaitCursorEnabled(false);

            if (serverversion == 0)
                WriteSystemEvent("LicenseValidation: " + errmsg, 3, (int)EventLogEntryType.Warning);

            return serverversion;
        }

        /// <summary>
        /// Joins both messages with a newline and shows them in one error box.
        /// </summary>
        public static void ErrorAlert(String title, String msg1, String msg2)
        {
            ZALBEREN.Infrastructure.Common.MessageBoxEx.MessageBoxEx.ShowErrorMessage(msg1 + "\n" + msg2, title); 
        }



        public static void ErrorAlert(String title, String msg1)
        {
            ZALBEREN.Infrastructure.Common.MessageBoxEx.MessageBoxEx.ShowErrorMessage(msg1, title);
        }

        /// <summary>
        /// Lets the user edit the export directory, the exported directory and the debug flag. The
        /// dialog starts with the resolved directories, so defaults appear when nothing is stored.
        /// </summary>
        private void ServerConfiguration()
        {
            string exportdir = GetExportDir();
            string exporteddir = GetExportedDir();

            frmProperties dlg = new frmProperties();
            
            dlg.ExportDir = exportdir;
            dlg.ExportedDir = exporteddir;
            // Debug mode is editable only in this dialog; GetSystemSettings opens the same dialog
            // without setting this flag.
            dlg.ConfigureDebugMode = true;
            dlg.DebugMode = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "debug", 0);
            dlg.ShowDialog();

            // Nothing is saved when the dialog is cancelled.
            if(dlg.OKclicked)
            {
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "debug", dlg.DebugMode);
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "exportdir", dlg.ExportDir);
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "exporteddir", dlg.ExportedDir);
                // Reading back through the getters normalises the trailing separators, so the
                // comparison below is between paths in the same form.
                m_exportdir = GetExportDir();
                m_exporteddir = GetExportedDir();
                // Only a changed export directory triggers a full reload through OnFormShown,
                // which rescans the batches and rebuilds the grid. Changing only the exported
                // directory keeps the current list and flags.
                if (exportdir != m_exportdir)
                    this.OnFormShown();

            }
        }

        /// <summary>
        /// Starts one processing run from the ticked rows. Does nothing while the worker is busy,
        /// so repeated clicks on Process start at most one run.
        /// </summary>
        private void ProcessDocumentAsBackground()
        {
            if (!this.backgroundWorker1.IsBusy)
            {
                // Marks each document that is unticked or already attempted as Ignore before the
                // worker starts, so the worker reads only Document flags and not the grid.
                UpdateExportDocuments();
                m_progidx = 0;
                // Example: with 3 of 5 rows ticked and none attempted yet, Maximum is 3 and the
                // worker reports 1, 2 and 3.
                int ntotaldocs = GetExportDocuments().Count;
                // Brought to the front so the progress bar is not hidden behind the other docked
                // controls while it replaces the status bar.
                this.progExport.BringToFront();
                this.progExport.Minimum = 0;
                this.progExport.Maximum = ntotaldocs;
                this.progExport.Value = 0;

                // The mode and controls change before RunWorkerAsync, so Process and the selection
                // tools are already disabled when the worker starts.
                this.m_operationmode = OperationModeEnum.PROCESSING;
                SetControls();

                // Both options are set on each run. EndDocumentProcessBackground calls CancelAsync
                // only when WorkerSupportsCancellation is true.
                this.backgroundWorker1.WorkerSupportsCancellation = true;
                this.backgroundWorker1.WorkerReportsProgress = true;
                
                this.backgroundWorker1.RunWorkerAsync();                
            }
        }


        /// <summary>
        /// Sets Export on every bound row, then DataBind redraws the cells. Both Process tools are
        /// enabled without looking at the row count.
        /// </summary>
        private void SelectAll()
        {
            foreach (UltraGridRow row in this.gridDocList.Rows)
            {
                DocumentExport docExport = row.ListObject as DocumentExport;
                if (docExport != null)
                {
                    docExport.Export = true;
                }
            }

            this.gridDocList.DataBind();
            this.toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = true;
            this.toolbarsManager.Tools["cmiProcess"].SharedProps.Enabled = true;            
        }

        /// <summary>
        /// Mirror of SelectAll: clears every Export flag and disables both Process tools.
        /// </summary>
        private void SelectNone()
        {
            foreach(UltraGridRow row in this.gridDocList.Rows)
            {
                DocumentExport docExport = row.ListObject as DocumentExport;
                if (docExport != null)
                {
                    docExport.Export = false;
                }
            }
            
            this.gridDocList.DataBind();
            this.toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = false;
            this.toolbarsManager.Tools["cmiProcess"].SharedProps.Enabled = false;                     
        }

        private void HelpAbout()
        {
            frmAboutBox frmaboutbox = new frmAboutBox();
            frmaboutbox.ShowDialog();
        }

        #region status etc
        /// <summary>
        /// The only writer of the status line. frmDocumentList_Shown also hooks it into
        /// DbLoginLib's updateStatus delegate, so library messages appear here too.
        /// </summary>
        private void UpdateStatus(string msg)
        {
            this.sbMain.Text = msg;
        }

        /// <summary>
        /// Applies m_operationmode to the toolbar and grid. The Export column becomes clickable for
        /// editing only in PRE_PROCESS_DOCUMENTS_TO_PROCESS; in every other mode a click just
        /// selects the row.
        /// </summary>
        private void SetControls()
        {
            if (this.m_operationmode == OperationModeEnum.PROCESSING)
            {
                progExport.Visible = true;
                sbMain.Visible = false;
                toolbarsManager.Tools["tbiCancel"].SharedProps.Enabled = true;
                // The Cancel tool keeps its key and only its caption changes. Clicking it still
                // calls Close, which reaches CanFormClosed's abort prompt.
                toolbarsManager.Tools["tbiCancel"].SharedProps.Caption = MessageFactory.GetString("Abort");
                toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = false;
                toolbarsManager.Tools["cmiProcess"].SharedProps.Enabled = false;

                toolbarsManager.Tools["tbiSelectAll"].SharedProps.Enabled = false;
                toolbarsManager.Tools["tbiSelectNone"].SharedProps.Enabled = false;
                // Row select stops clicks from changing Export while the worker reads the Document
                // flags.
                this.gridDocList.DisplayLayout.Bands[0].Columns["Export"].CellClickAction = CellClickAction.RowSelect;

            }
            else if (this.m_operationmode == OperationModeEnum.PRE_PROCESS_DOCUMENTS_TO_PROCESS)
            {
                progExport.Visible = false;
                sbMain.Visible = true;
                toolbarsManager.Tools["tbiCancel"].SharedProps.Enabled = true;
                toolbarsManager.Tools["tbiCancel"].SharedProps.Caption = MessageFactory.GetString("Cancel");
                toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = true;
                toolbarsManager.Tools["cmiProcess"].SharedProps.Enabled = true;

                toolbarsManager.Tools["tbiSelectAll"].SharedProps.Enabled = true;
                toolbarsManager.Tools["tbiSelectNone"].SharedProps.Enabled = true;
                this.gridDocList.DisplayLayout.Bands[0].Columns["Export"].CellClickAction = CellClickAction.Edit;

            }
            else if (this.m_operationmode == OperationModeEnum.PRE_PROCESS_NO_DOCUMENTS)
            {
                progExport.Visible = false;
                sbMain.Visible = true;
                toolbarsManager.Tools["tbiCancel"].SharedProps.Enabled = true;
                toolbarsManager.Tools["tbiCancel"].SharedProps.Caption = MessageFactory.GetString("Cancel");
                toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = false;
                toolbarsManager.Tools["cmiProcess"].SharedProps.Enabled = false;

                toolbarsManager.Tools["tbiSelectAll"].SharedProps.Enabled = false;
                toolbarsManager.Tools["tbiSelectNone"].SharedProps.Enabled = false;
                this.gridDocList.DisplayLayout.Bands[0].Columns["Export"].CellClickAction = CellClickAction.RowSelect;
            }
            else if (this.m_operationmode == OperationModeEnum.POST_PROCESS)
            {
                progExport.Visible = false;
                sbMain.Visible = true;
                toolbarsManager.Tools["tbiCancel"].SharedProps.Enabled = true;
                // After a run, Process stays disabled for the rest of the session, so the Cancel
                // tool offers Close instead.
                toolbarsManager.Tools["tbiCancel"].SharedProps.Caption = MessageFactory.GetString("Close");
                toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = false;
                toolbarsManager.Tools["cmiProcess"].SharedProps.Enabled = false;

                toolbarsManager.Tools["tbiSelectAll"].SharedProps.Enabled = false;
                toolbarsManager.Tools["tbiSelectNone"].SharedProps.Enabled = false;
                this.gridDocList.DisplayLayout.Bands[0].Columns["Export"].CellClickAction = CellClickAction.RowSelect;
            }
            else if (this.m_operationmode == OperationModeEnum.LOADING_DOCUMENTS)
            {
                // This branch does not touch sbMain's visibility, so loading messages stay
                // wherever the previous mode left the status bar.
                progExport.Visible = false;
                toolbarsManager.Tools["tbiCancel"].SharedProps.Enabled = false;
                toolbarsManager.Tools["tbiCancel"].SharedProps.Caption = MessageFactory.GetString("Cancel");
                toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = false;
                toolbarsManager.Tools["cmiProcess"].SharedProps.Enabled = false;

                toolbarsManager.Tools["tbiSelectAll"].SharedProps.Enabled = false;
                toolbarsManager.Tools["tbiSelectNone"].SharedProps.Enabled = false;
                this.gridDocList.DisplayLayout.Bands[0].Columns["Export"].CellClickAction = CellClickAction.RowSelect;
            }

        }

        /// <summary>
        /// UseWaitCursor applies to the form and all its child controls.
        /// </summary>
        private void WaitCursorEnabled(Boolean enabled)
        {
            if (enabled)
            {
                this.UseWaitCursor = true;
            }
            else
            {
                this.UseWaitCursor = false;
            }

        }

        #endregion status etc

        #region document process
        /// <summary>
        /// Get the export directory from the registry.
        /// </summary>
        /// <returns>string - export directory</returns>
        private string GetExportDir()
        {
            // A stored registry value wins over GetDefaultExportDir. A non-empty result gets its
            // trailing separator; an empty one stays empty so callers can test for it.
            string exportdirdefault = GetDefaultExportDir();
            string exportdir = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", @"exportdir", exportdirdefault);
            if (exportdir != "")
                Globals.AppendTrailingDirSeparators(ref exportdir);

            return exportdir;
        }

        private string GetExportedDir()
        {
            // Same rules as GetExportDir, for the directory that processed files are archived to.
            string exporteddirdefault = GetDefaultExportedDir();
            string exporteddir = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", @"exporteddir", exporteddirdefault);
            if (exporteddir != "")
                Globals.AppendTrailingDirSeparators(ref exporteddir);

            return exporteddir;
        }

        private string GetDefaultExportDir()
        {
            string exportdirfromps;
            string exportdirfromexe = "";
            string exportdir;

            string apppath;
            string appdir = "";

            // An ExportDir value from the DbArchive settings key takes priority. Otherwise the
            // default is the Export subfolder next to the executable.
            exportdirfromps = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\DbArchive\Main", @"ExportDir", "");
            apppath = System.Windows.Forms.Application.ExecutablePath;
            int index = apppath.LastIndexOf(@"\");
            // A path with no backslash, or one whose only backslash is at index 0, leaves the
            // fallback empty. Example: an executable at C:\App\x.exe gives C:\App\Export\.
            if (index > 0 && index < apppath.Length)
            {
                appdir = apppath.Substring(0, index);
                exportdirfromexe = appdir + @"\Export\";
            }

            // An empty result here means neither source gave a directory, and GetSystemSettings
            // then asks the user.
            if (exportdirfromps != "")
                exportdir = exportdirfromps;
            else
                exportdir = exportdirfromexe;

            if (exportdir != "")
                Globals.AppendTrailingDirSeparators(ref exportdir); 

            return exportdir;
           
        }

        private string GetDefaultExportedDir()
        {
            string exportddirfromps;
            string exportedirfromexe = "";
            string exporteddir;

            string apppath;
            string appdir = "";

            // Same resolution as GetDefaultExportDir, but using the ExportToDir value and an
            // Exported subfolder.
            exportddirfromps = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\VB and VBA Program Settings\DbArchive\Main", @"ExportToDir", "");
            apppath = System.Windows.Forms.Application.ExecutablePath;
            int index = apppath.LastIndexOf(@"\");
            if (index > 0 && index < apppath.Length)
            {
                appdir = apppath.Substring(0, index);
                exportedirfromexe = appdir + @"\Exported\";
            }

            if (exportddirfromps != "")
                exporteddir = exportddirfromps;
            else
                exporteddir = exportedirfromexe;

            if (exporteddir != "")
                Globals.AppendTrailingDirSeparators(ref exporteddir);

            return exporteddir;

        }

        private int GetTotalNoDocuments()
        {
            // Counts documents across all loaded batches. Because batches without loadable
            // documents are dropped during the scan, 0 means nothing can be exported.
            int totalno = 0;
            foreach (Batch objbatch in m_batches)
            {
                foreach (Document objdoc in objbatch.Documents)
                {
                    totalno++;
                }
            }
            return totalno;
        }

        private int GetNumProccessedIncomplete()
        {
            // Sum of Batch.IncompleteCount over all batches.
            int totalno = 0;
            int incompleteno = 0;
            foreach (Batch objbatch in m_batches)
            {
                incompleteno = objbatch.IncompleteCount();
                totalno = totalno + incompleteno;
            }
            return totalno;
        }

        private int GetNumDepositAttemptedAndFailed()
        {
            // Sum of each batch's deposit error count. Any non-zero total makes RunWorkerCompleted
            // show the non-deposit error message.
            int totalno = 0;
            int erroratdepositno = 0;
            foreach (Batch objbatch in m_batches)
            {
                erroratdepositno = objbatch.OnDepositErrorCount();
                totalno = totalno + erroratdepositno;
            }
            return totalno;
        }

        private int GetNumPostDepositFilePurgeFailed()
        {
            // Sum of each batch's file-cleanup error count. Any non-zero total makes
            // RunWorkerCompleted show the post-deposit alert instead of refreshing row statuses.
            int totalno = 0;
            int erroratdepositno = 0;
            foreach (Batch objbatch in m_batches)
            {
                erroratdepositno = objbatch.OnFileCleanupErrorsCount();
                totalno = totalno + erroratdepositno;
            }
            return totalno;
        }

        /// <summary>
        /// Connections are cached by server and port until the form closes or the environment
        /// changes. A failed attempt is cached too, with a null Session. Later documents for that
        /// server then only log the message below instead of connecting again.
        /// </summary>
        private Connection GetSession(string servername, int port)
        {
            Connection conn = this.m_connections.FindConnection(servername, port);
            int version = 0;
            bool success = false;
            if (conn == null)
            {
                object objsession = null;
                object filetransfer = null;
                DbCapCommon.wcfClientService objwcfconnection = null;

                // A new server is tried exactly once per cache lifetime, whatever the outcome.
                success = GetServerConnection(servername, port, ref objwcfconnection, ref objsession, ref filetransfer, ref version);

                // Even a failed attempt stores the WCF client and file-transfer object created so
                // far, so CloseSessions can close them. Session and Version are set only on
                // success.
                conn = new Connection();
                conn.ServerName = servername;
                conn.Port = port;
                conn.WCFConnection = objwcfconnection;
                conn.FileTransfer = filetransfer;
                if (success)
                {
                    conn.Session = objsession;
                    conn.Version = version;
                }
                this.m_connections.Add(conn);
            }

            else if (conn.Session == null)
            {
                // The text is fixed, whatever caused the first failure, and goes to the current
                // document's log file each time the cached failure is reused.
                this.WriteLogFile(@"Connect: .NET exception, No such host is known", (int)EventLogEntryType.Warning);
            }
            return conn;
        }

        /// <summary>
        /// Read the TCP and Port of the DbCapture Server from the specified file name.
        /// </summary>
        /// <param name="filename">The name and path of the file.</param>
        /// <param name="server">A referenced string that contains the TCP Resolvable name of that defines the server.</param>
        /// <param name="port">A referenced integer that contains TCP port on which requests are made.</param>
        /// <param name="strerrmsg">A referenced string that contains a user friendly, readable, message if any errors occur.</param>
        private bool GetServerDetails(string filename, ref string server, ref int port, ref string strerrmsg)
        {
            string tcppostr = "";

            try
            {
                using (StreamReader sr = File.OpenText(filename))
                {
                    server = sr.ReadLine();
                    tcppostr = sr.ReadLine();
                    // A one-line file makes the second ReadLine return null, which TryParse
                    // rejects, so that is reported as an invalid port.
                    if (!Int32.TryParse(tcppostr, out port))
                    {
                        strerrmsg = MessageFactory.GetString("Invalid_Port");
                        return false;
                    }
                }
                return true;
            }
            catch (IOException ex)
            {
                strerrmsg = MessageFactory.GetString("Obtain_Server_Location") + " " + ex.Message;
                return false;
            }

        }

        /// <summary>
        /// Read Profile details from the specified file name.
        /// </summary>
        /// <param name="filename">The name and path of the file.</param>
        /// <param name="dbcprofile">A string that contains the DbCapture Profile.</param>
        /// <param name="scanprofile">A string that contains the Additional Profile the user wants to only import documents with this particular Profile.</param>
        /// <param name="strerrmsg">A referenced string that contains a user friendly, readable, message if any errors occur.</param>
        private bool GetProfileDetails(string filename, ref string dbcprofile, ref string scanprofile, ref string strerrmsg)
        {
            // Reads the .pl file: the first line into scanprofile and the second into dbcprofile.
            // A file shorter than two lines leaves null rather than an empty string in the missing
            // value.
            try
            {
                using (StreamReader sr = File.OpenText(filename))
                {
                    scanprofile = sr.ReadLine();
                    dbcprofile = sr.ReadLine();
                }
                return true;
            }
            catch (IOException ex)
            {
                // Read failures prefix a localized message so the user can tell which details
                // could not be obtained.
                strerrmsg = MessageFactory.GetString("Obtain_Profiles") + " " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Requires an export directory that is set and, ignoring case, differs from the exported
        /// directory. Example: C:\Data\In and c:\data\in count as equal and open the dialog.
        /// </summary>
        private bool GetSystemSettings()
        {
            // The raw values are read without defaults here, so an unset value sends the user to
            // the dialog even when a default could be derived.
            string exportdir = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", @"exportdir", "");
            string exporteddir = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", @"exporteddir", "");

            if(string.IsNullOrEmpty(exportdir) || exportdir.ToUpper() == exporteddir.ToUpper())
            {
                ErrorAlert(MessageFactory.GetString("MessageBox_Title"), MessageFactory.GetString("ConfigureDepositePath_Warning"));
                // The dialog opens with empty fields, and its debug box shows the current value.
                frmProperties dlg = new frmProperties();
                exportdir = string.Empty;
                exporteddir = string.Empty;                

                dlg.ExportDir = string.Empty;
                dlg.ExportedDir = string.Empty;
                dlg.DebugMode = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "debug", 0);
                dlg.ShowDialog();

                // Cancelling shows a second alert and returns false, and OnFormShown then closes
                // the form.
                if(!dlg.OKclicked)
                {
                    ErrorAlert(MessageFactory.GetString("MessageBox_Title"), MessageFactory.GetString("Need_to_configure_deposit_path"));
                    return false;
                }
                else if (dlg.OKclicked)
                {
                    QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "exportdir", dlg.ExportDir);
                    QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "exporteddir", dlg.ExportedDir);
                }

            }
        
            // The values are resolved again through the getters, which add trailing separators and
            // fall back to defaults when a value is absent, then saved so the registry holds the
            // resolved paths.
            m_exportdir = GetExportDir();
            m_exporteddir = GetExportedDir();

            QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", @"exportdir", m_exportdir);
            QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", @"exporteddir", m_exporteddir);

            // Creation errors are swallowed. A missing export directory then makes
            // Directory.GetDirectories throw in LoadAvailableBatches, whose catch leaves the batch
            // list empty, and the user sees the no-documents message.
            if (!Directory.Exists(m_exportdir))
            {
                try
                {
                    // Backslashes are mapped to the platform separator before creating the folder.
                    Directory.CreateDirectory(m_exportdir.Replace('\\', Path.DirectorySeparatorChar));
                }
                catch
                {
                }
            }

            // The exported directory is optional, and an empty value skips creation.
            if (m_exporteddir != "" && !Directory.Exists(m_exporteddir))
            {
                try
                {
                    Directory.CreateDirectory(m_exporteddir.Replace('\\', Path.DirectorySeparatorChar));
                }
                catch
                {
                }
            }

            // m_exporteddir must end with a separator, because ProcessDocument and DoWork append
            // the batch name to it directly.
            if (m_exportdir != "")
                Globals.AppendTrailingDirSeparators(ref m_exportdir);
            if (m_exporteddir != "")
                Globals.AppendTrailingDirSeparators(ref m_exporteddir);

            return true;
        }

        /// <summary>
        /// Treats each immediate subfolder of the export directory as one batch, named after its
        /// last path component. Files placed directly in the export directory are not read.
        /// </summary>
        private void LoadAvailableBatches()
        {
            string[] subfolders;
            int ndocs = 0;
            string erroraccum = "";

            try
            {
                // Replaced before scanning, so a rescan drops earlier batches along with their
                // processing flags.
                m_batches = new List<Batch>();
                subfolders = Directory.GetDirectories(m_exportdir);
                Batch objbatch;
                int i;
                foreach (string subfolder in subfolders)
                {
                    objbatch = new Batch();
                    i = subfolder.LastIndexOf(Path.DirectorySeparatorChar);
                    if (i >= 0)
                    {
                        objbatch.Name = subfolder.Substring(i + 1);
                        objbatch.Folder = subfolder;
                    }
                    else
                    {
                        objbatch.Name = subfolder;
                        objbatch.Folder = "";
                    }
                    // Batches that yield no loadable document are not kept, so they never show in
                    // the grid or get purged.
                    ndocs = LoadAvailableDocuments(subfolder, ref objbatch, ref erroraccum);
                    if (ndocs > 0)
                    {
                        m_batches.Add(objbatch);
                    }
                }
                // Messages collected from all folders are shown once, after the whole scan.
                if (erroraccum != "")
                {
                    ErrorAlert(MessageFactory.GetString("Load_Documents"), erroraccum);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Treats every *.dl file as a document, named by its file name without the extension.
        /// Example: B1\0001.dl becomes document 0001, with companions 0001.tag, 0001.pl and 0001.sl
        /// in the same folder.
        /// </summary>
        private int LoadAvailableDocuments(string strfolder, ref Batch objbatch, ref string strerrconcat)
        {
            string[] filenames;
            int ndocs = 0;
            int i = 0;
            string docname = "";
            string erroracummsg = "";
            try
            {
                filenames = Directory.GetFiles(strfolder, @"*.dl");
                foreach (string filename in filenames)
                {
                    docname = "";
                    i = filename.LastIndexOf(@".");
                    if (i > 0)
                    {
                        Document objdoc;
                        // The name is cut at the last dot, so only the .dl extension is removed.
                        docname = filename.Substring(0, i);
                        objdoc = new Document();
                        i = docname.LastIndexOf(Path.DirectorySeparatorChar);
                        if (i >= 0)
                        {
                            objdoc.Name = docname.Substring(i + 1);
                        }
                        else
                        {
                            objdoc.Name = docname;
                        }
                        objdoc.Folder = strfolder;
                        // Only documents whose companion files load are added and counted. The
                        // others are left out of the batch without stopping the scan.
                        if (LoadDocument(objdoc.Name, strfolder, ref objdoc, ref erroracummsg))
                        {
                            // The shared message is set only while it is still empty.
                            if (strerrconcat == "")
                                strerrconcat = erroracummsg;
                            objbatch.Documents.Add(objdoc);
                            ndocs++;
                        }
                    }
                }

                return ndocs;
                   
            }
            catch
            {
                // Any exception, including those thrown inside LoadDocument, makes the folder
                // report 0 documents, so the caller drops the batch.
                return 0;
            }
        }

        /// <summary>
        /// The .tag and .pl files are optional, but the .sl file with the server and port is
        /// required: GetServerDetails fails when it cannot be opened.
        /// </summary>
        private bool LoadDocument(string docname, string folder, ref Document objdoc, ref string strerrmsg)
        {
            string server = "";
            int port = 0;
            string dbcprofile = "";
            string scanprofile = "";

            string fntags = folder + @"\" + docname + ".tag";
            string fnserverdetails = folder + @"\" + docname + ".sl";
            string fnprofiledetails = folder + @"\" + docname + ".pl";

            if (File.Exists(fntags))
            {
                // A present but unreadable tag file rejects the document, and its path is prefixed
                // to the message.
                if (!objdoc.Tags.Read(fntags, ref strerrmsg))
                {
                    strerrmsg = @"Error reading " + fntags + "\r\n" + strerrmsg;
                    return false;
                }
            }

            if (File.Exists(fnprofiledetails))
            {
                if (!GetProfileDetails(fnprofiledetails, ref dbcprofile, ref scanprofile, ref strerrmsg))
                {
                    strerrmsg = @"Error reading " + fnprofiledetails + "\r\n" + strerrmsg;
                    return false;
                }
            }

            // Without profile details, the capture profile defaults to "dbcapture" and the scan
            // profile to the tag container's name. If either line has a value, both are taken from
            // the file as they are.
            if (dbcprofile == "" && scanprofile == "")
            {
                objdoc.DbcProfile = "dbcapture";
                objdoc.ScanProfile = objdoc.Tags.Name;
            }
            else
            {
                objdoc.DbcProfile = dbcprofile;
                objdoc.ScanProfile = scanprofile;
            }

            if (!GetServerDetails(fnserverdetails, ref server, ref port, ref strerrmsg))
            {
                strerrmsg = @"Error reading " + fnserverdetails + "\r\n" + strerrmsg;
                return false;
            }
            objdoc.ServerName = server;
            objdoc.Port = port;
            return true;
        }

        /// <summary>
        /// Runs on the worker thread. Each step that completes sets one flag, in this order:
        /// DbcDepositAttempted, ConnectionOK, ProfileValid, DbcFilesTransferred, DbcDeposited,
        /// Deleted. Any failure returns early, and the first unset flag becomes the row's status.
        /// </summary>
        private void ProcessDocument(Document objdoc, string batchname)
        {
            // Set first, so every event for this document, including GetSession's, goes to the
            // .LOG file beside its .dl.
            m_logFile = System.IO.Path.Combine(objdoc.Folder, objdoc.Name + ".LOG"); 
            string errmsg = "";
            bool success = false;
            int docid = 0;

            // Marked before any work is done, so UpdateExportDocuments will not select this
            // document again in a later run in the same session.
            objdoc.DbcDepositAttempted = true;

            Connection objconn = GetSession(objdoc.ServerName, objdoc.Port);
            if (objconn == null)
            {
                return;
            }
            // A cached failed connection returns here with ConnectionOK false, which becomes the
            // NO_SERVER_CONNECTION status.
            if (objconn.Session == null)
            {
                return;
            }

            objdoc.ConnectionOK = true;

            success = SelectProfile(objconn.Session, objdoc.DbcProfile);
            if (!success)
            {
                return;
            }
            objdoc.ProfileValid = true;

            // The queue id names both the remote folder for the files and the queue entry.
            success = ClientIf.TryAllocateQueueID(objconn.Session, ref docid, ref errmsg);
            if (!success)
            {
                WriteSystemEvent("AllocateQueueID: " + errmsg, 6, (int)EventLogEntryType.Warning);
                return;
            }

            string remotepath = GetRemotePath(objconn.Session);
            if (remotepath == null)
            {
                WriteSystemEvent("GetRemotePath: " + errmsg, 7, (int)EventLogEntryType.Warning);
                return;
            }

            // Example: remote path Q:\Queue and docid 42 give Q:\Queue\42 once a separator has
            // been appended.
            Globals.AppendTrailingDirSeparators(ref remotepath);
            string folderto = remotepath + docid.ToString();

            V1DocumentList.DListBase objpages;
            objpages = new V1DocumentList.DListBase();            
            // The .dl page list names each page's front and back image files, which are then
            // transferred, archived and deleted.
            success = objpages.LoadPages(objdoc.Folder + @"\" + objdoc.Name + ".dl", ref errmsg);
            if (!success)
            {
                WriteSystemEvent("objpage.LoadPage: " + errmsg, 8, (int)EventLogEntryType.Warning);
                return;
            }

            // Upload sends the files through the connection's file-transfer object; copy writes
            // straight into the remote path when it is reachable as a directory.
            if (UseUpload(remotepath))
            {
                // Uploading needs a file-transfer object. Without one, the document stops with
                // DbcFilesTransferred false.
                if (objconn.FileTransfer == null)
                    return;
                success = UploadPageList(objconn.FileTransfer, docid, objdoc, objpages, folderto);
            }
            else
            {
                success = CopyPageList(docid, objdoc, objpages, folderto);
            }

            if (!success)
            {
                return;
            }


            // Set only after every file has transferred, so a failed queue entry shows FAILED and
            // not FILE_TRANSFER_FAILED.
            objdoc.DbcFilesTransferred = true;
            success = AddDocumentToQueue(objconn.Session, docid, objdoc, objpages);
            if (!success)
            {
                return;
            }
            objdoc.DbcDeposited = true;


            // Example: exported directory C:\Done\ and batch B1 give C:\Done\B1. An empty exported
            // directory means the files are deleted without being archived.
            string exporteddir;
            if (m_exporteddir == "")
                exporteddir = "";
            else
                exporteddir = m_exporteddir + batchname;
            // A purge failure leaves Deleted false, but the deposit itself still counts as done.
            success = PurgeDocumentFiles(objdoc, objpages, exporteddir);
            if (!success)
            {

                return;
            }

            objdoc.Deleted = true;
        }

        /// <summary>
        /// Uploads the .dl under the name &lt;docid&gt;.dl, then each page's front and back image
        /// under their own names. The first failed upload is logged with event id 12 and returns
        /// false.
        /// </summary>
        private bool UploadPageList(object filetransfer, int docid, Document objdoc, V1DocumentList.DListBase objpages, string folderto)
        {
            string errmsg = "";

            WriteSystemEvent("UploadPageList: About to copy files from " + objdoc.Folder, 11, (int)EventLogEntryType.Information);
            if (!FileTransfer.UploadFile(filetransfer, docid, objdoc.Folder + @"\" + objdoc.Name + @".dl", docid.ToString() + ".dl", ref errmsg))
            {
                this.WriteSystemEvent("UploadPageList:" + errmsg, 12, (int)EventLogEntryType.Warning);
                return false;
            }

            // Pages without a back image have a null BackName and are uploaded front only.
            foreach (V1DocumentList.Page page in objpages.Pages)
            {
                if (page.FrontName != null)
                {
                    if (!FileTransfer.UploadFile(filetransfer, docid, objdoc.Folder + @"\" + page.FrontName, page.FrontName, ref errmsg))                    
                    {
                        this.WriteSystemEvent("UploadPageList:" + errmsg, 12, (int)EventLogEntryType.Warning);
                        return false;
                    }
                }

                if (page.BackName != null)
                {
                    if (!FileTransfer.UploadFile(filetransfer, docid, objdoc.Folder + @"\" + page.BackName, page.BackName, ref errmsg))
                    {
                        this.WriteSystemEvent("UploadPageList:" + errmsg, 12, (int)EventLogEntryType.Warning);
                        return false;
                    }
                }
            }
            return true;
        }

       
        /// <summary>
        /// Remoting never uploads. With WCF: ForceUpload "1" always uploads; otherwise an existing
        /// queue folder means a direct copy and a missing one means upload. Example: UseWCF "1",
        /// ForceUpload "0" and an unreachable Q:\Queue gives upload.
        /// </summary>
        private bool UseUpload(string dbcqueuefolder)
        {
            string forceupload = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture\Settings", "ForceUpload", "0");
            string useWCF = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture\Settings", "UseWCF", "1");
            if (useWCF == "0")
                return false;
            if (forceupload != "1" && Directory.Exists(dbcqueuefolder))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Only requests cancellation. The worker sees CancellationPending before its next
        /// document, so the current document runs to the end.
        /// </summary>
        private void EndDocumentProcessBackground()
        {
            if (this.backgroundWorker1.WorkerSupportsCancellation)
            {
                // Cancel the asynchronous operation.
                this.backgroundWorker1.CancelAsync();
            }
        }

        /// <summary>
        /// Clean up the existing Batch Folder by deleting its files within it and if requested copy them to 
        /// the Export Folder.
        /// </summary>
        /// <param name="exporteddir">A string that contains the Export Folder. If this is empty no files will
        /// be copied over to the Export Folder</param>
        /// <param name="objbatch">A Batch object that contains the Batch Folder.</param>
        private bool PurgeBatchFolder(string exporteddir, Batch objbatch)
        {
            // Called only for a batch with no incomplete documents. Copies each remaining file to
            // the exported directory (if one is given), deletes it, then removes the folder.
            // Returns whether the folder itself could be removed.
            string patherrmsg = "";

            if (exporteddir != "")
            {
                try
                {
                    // Creation errors are ignored here; a missing target then makes the first
                    // File.Copy throw below.
                    Directory.CreateDirectory(exporteddir.Replace('\\', Path.DirectorySeparatorChar));
                }
                catch
                {
                }
            }

            // The first copy or delete failure stops the loop and is logged with event id 20.
            // Directory.Delete then fails on the non-empty folder, so the method returns false.
            try
            {
                string[] strpathnames = Directory.GetFiles(objbatch.Folder, @"*.*");
                int ipos;
                string filename;
                foreach (string pathname in strpathnames)
                {
                    ipos = pathname.LastIndexOf(Path.DirectorySeparatorChar);
                    filename = "";
                    if (ipos >= 0)
                    {
                        filename = pathname.Substring(ipos + 1);

                    }
                    else
                    {
                        filename = pathname;
                    }

                    if (exporteddir != "")
                    {
                        // File.Copy without overwrite throws when the file already exists in the
                        // exported folder, and that ends the loop.
                        File.Copy(pathname, exporteddir + @"\" + filename);
                    }

                    File.Delete(pathname);
                }
            }

            catch (Exception ex)
            {
                patherrmsg = ex.Message.ToString();
                this.WriteSystemEvent("PurgeBatchFolder:" + patherrmsg, 20, (int)EventLogEntryType.Warning);
            }

            try
            {
                Directory.Delete(objbatch.Folder);
            }
            catch (Exception ex)
            {
                patherrmsg = ex.Message.ToString();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Archives and then deletes one document's files. Copies skip targets that already exist,
        /// so an existing archived copy is kept rather than overwritten, and a second run does not
        /// fail on it.
        /// </summary>
        private bool PurgeDocumentFiles(Document objdoc, V1DocumentList.DListBase objpages, string exporteddir)
        {
            string errmsg = "";
            string filenameto="";

            // With no exported directory the copy phase is skipped and the files are only deleted.
            if (exporteddir != "")
            {
                try
                {
                    // Creation failure is logged with event id 15 but does not stop the method;
                    // the copies below then fail and return false.
                    this.WriteSystemEvent("PurgeDocumentFile:About to create dir " + exporteddir, 14, (int)EventLogEntryType.Information);
                    Directory.CreateDirectory(exporteddir.Replace('\\', Path.DirectorySeparatorChar));
                }
                catch (Exception ex)
                {
                    errmsg = DbCapCommon.Globals.FormattedErrorMessage(ex);
                    this.WriteSystemEvent("PurgeDocumentFile:" + errmsg, 15, (int)EventLogEntryType.Warning);
                }

                try
                {
                    this.WriteSystemEvent("PurgeDocumentFile:About to copy files from " + objdoc.Folder + " to " + exporteddir, 16, (int)EventLogEntryType.Information);
                    filenameto = exporteddir + @"\" + objdoc.Name + @".dl";
                    // The .dl keeps its original name in the archive, unlike the remote copy,
                    // which is renamed to <docid>.dl.
                    if(!File.Exists(filenameto))
                        File.Copy(objdoc.Folder + @"\" + objdoc.Name + @".dl", filenameto);

                    foreach (V1DocumentList.Page page in objpages.Pages)
                    {
                        if (page.FrontName != null)
                        {
                            filenameto = exporteddir + @"\" + page.FrontName;
                            if (!File.Exists(filenameto))
                                File.Copy(objdoc.Folder + @"\" + page.FrontName, filenameto);
                        }

                        if (page.BackName != null)
                        {
                            filenameto = exporteddir + @"\" + page.BackName;
                            if (!File.Exists(filenameto))
                                File.Copy(objdoc.Folder + @"\" + page.BackName, filenameto);
                        }
                    }
                    filenameto = exporteddir + @"\" + objdoc.Name + @".pl";
                    // The .pl and .tag files are optional (LoadDocument), so only those present are archived.
                    if (!File.Exists(filenameto) && File.Exists(objdoc.Folder + @"\" + objdoc.Name + @".pl"))
                        File.Copy(objdoc.Folder + @"\" + objdoc.Name + @".pl", filenameto);

                    // The .sl file is copied without checking that it exists, because LoadDocument
                    // required it.
                    filenameto = exporteddir + @"\" + objdoc.Name + @".sl";
                    if (!File.Exists(filenameto))
                        File.Copy(objdoc.Folder + @"\" + objdoc.Name + @".sl", filenameto);

                    filenameto = exporteddir + @"\" + objdoc.Name + @".tag";
                    if (!File.Exists(filenameto) && File.Exists(objdoc.Folder + @"\" + objdoc.Name + @".tag"))
                        File.Copy(objdoc.Folder + @"\" + objdoc.Name + @".tag", filenameto);
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message.ToString();
                    this.WriteSystemEvent("PurgeDocumentFile:" + errmsg, 17, (int)EventLogEntryType.Warning);
                    return false;
                }
            }

            // Deletion runs only after every copy has succeeded. File.Delete does not throw for a
            // missing file, so absent optional .pl and .tag files are fine.
            try
            {
                this.WriteSystemEvent("PurgeDocumentFile:About to delete files", 18, (int)EventLogEntryType.Information);
                File.Delete(objdoc.Folder + @"\" + objdoc.Name + @".dl");

                foreach (V1DocumentList.Page page in objpages.Pages)
                {
                    if (page.FrontName != null)
                    {
                        File.Delete(objdoc.Folder + @"\" + page.FrontName);
                    }

                    if (page.BackName != null)
                    {
                        File.Delete(objdoc.Folder + @"\" + page.BackName);
                    }
                }
                File.Delete(objdoc.Folder + @"\" + objdoc.Name + @".pl");
                File.Delete(objdoc.Folder + @"\" + objdoc.Name + @".sl");
                File.Delete(objdoc.Folder + @"\" + objdoc.Name + @".tag");
            }
            catch (Exception ex)
            {
                errmsg = ex.Message.ToString();
                this.WriteSystemEvent("PurgeDocumentFile:" + errmsg, 19, (int)EventLogEntryType.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the folder &lt;remote path&gt;&lt;docid&gt;, copies the .dl there renamed to
        /// &lt;docid&gt;.dl, then copies each page image under its own name. Failures are logged
        /// with event id 10 or 12 and return false.
        /// </summary>
        private bool CopyPageList(int docid, Document objdoc, V1DocumentList.DListBase objpages, string folderto)
        {
            string errmsg = "";           
            try
            {
                this.WriteSystemEvent("CopyPageList: About to create dir " + folderto, 9, (int)EventLogEntryType.Information);
                // The remote path is used with platform separators, as for the local directories.
                Directory.CreateDirectory(folderto.Replace('\\', Path.DirectorySeparatorChar));
            }
            catch(Exception ex)
            {
                errmsg = Globals.FormattedErrorMessage(ex);
                this.WriteSystemEvent("CopyPageList:" + errmsg, 10, (int)EventLogEntryType.Warning);               
                return false;
            }

            try
            {
                this.WriteSystemEvent("CopyPageList: About to copy files from " + objdoc.Folder + " to " + folderto, 11, (int)EventLogEntryType.Information);
                // Copies do not overwrite, so an existing file in the queue folder fails the
                // transfer.
                File.Copy(objdoc.Folder + @"\" + objdoc.Name + @".dl", folderto + @"\" + docid.ToString() + @".dl");

                foreach (V1DocumentList.Page page in objpages.Pages)
                {
                    if (page.FrontName != null)
                    {
                        File.Copy(objdoc.Folder + @"\" + page.FrontName, folderto + @"\" + page.FrontName);
                    }

                    if (page.BackName != null)
                    {
                        File.Copy(objdoc.Folder + @"\" + page.BackName, folderto + @"\" + page.BackName);
                    }
                }
            }
            catch(Exception ex)
            {
                errmsg = ex.Message.ToString();
                this.WriteSystemEvent("CopyPageList:" + errmsg, 12, (int)EventLogEntryType.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Convert the tags to a string.
        /// </summary>
        /// <param name="objtags">A TagContainer object that contains the tags.</param>
        /// <returns>A string that contains a list of tags.</returns>
        private string TagsToString(TagContainer objtags)
        {
            // Joins tags as name:value pairs separated by newlines. Example: Dept=Sales and
            // Type=Invoice give "Dept:Sales\nType:Invoice". A null container gives null, and a
            // container with no tags gives an empty string.
            string tagsuncut = "";
            if (objtags == null)
            {
                return null;
            }

            foreach (Tag tag in objtags.Tags)
            {
                // The separator goes in only between entries, so there is no leading or trailing
                // newline.
                if (tagsuncut != "")
                    tagsuncut += "\n";
                tagsuncut = tagsuncut + tag.Name + ":" + tag.Value;

            }

            return tagsuncut;
        }

        /// <summary>
        /// Write an event to the Windows Application Event Log under DbCapture
        /// when debug mode is enabled, and always append it to the current log file.
        /// </summary>
        /// <param name="strmsg">A string containing the message.</param>
        /// <param name="id">The id of the message.</param>
        /// <param name="type">The type of the event message.</param>
        private void WriteSystemEvent(string strmsg, int id, int type)
        {
            // The debug setting is read on every call, so a change saved from the properties
            // dialog takes effect at once.
            int debug = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings", "debug", 0);
            if (debug == 1)
            {
                EventViewer.WriteWindowsEvent(strmsg, "DbCapture", id, type);
            }
            // Event ids are used only by the event log; the file entry records just the message
            // and its category.
            WriteLogFile(strmsg, type); 
     
        }

        /// <summary>
        /// Appends one block to m_logFile: a blank line, the date and time, the category, the
        /// message, and a line of asterisks. Does nothing while m_logFile is empty.
        /// </summary>
        private void WriteLogFile(string msg, int type)
        {
            string filename = this.m_logFile;
            if (!string.IsNullOrEmpty(filename))
            {
                // The file is created with an empty stream first. This step is outside the try, so
                // a failure to create the file reaches the caller.
                if (!File.Exists(filename))
                {
                    FileStream logfile = new FileStream(filename, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    logfile.Close();
                }

                try
                {
                    string category = string.Empty;
                    // type is an EventLogEntryType value: 1 prints Error, 2 Warning, 4
                    // Information, and any other value an empty category.
                    switch (type)
                    {
                        case 1:
                            category = "Error";
                            break;
                        case 4:
                            category = "Information";
                            break;
                        case 2:
                            category = "Warning";
                            break;
                    }

                    // Opening with append true keeps earlier entries. Any write error is swallowed
                    // by the empty catch below.
                    StreamWriter sw = new StreamWriter(filename, true);

                    sw.WriteLine();
                    sw.WriteLine("Date/Time     : " + System.DateTime.Now.ToString());
                    sw.WriteLine("Log Entry Type: " + category);
                    sw.WriteLine("Message       : " + msg);
                    sw.WriteLine("**********************************************************************");

                    sw.Flush();
                    sw.Close();
                }
                catch { }


            }

        }
        #endregion document process

        #region Form Events

        /// <summary>
        /// While processing, asks whether to abort: OK requests cancellation and allows the close;
        /// Cancel releases the worker and keeps the form open. Otherwise, a list in which no row
        /// has a status needs confirmation before closing.
        /// </summary>
        private bool CanFormClosed()
        {
            if(this.m_operationmode == OperationModeEnum.PROCESSING)
            {
                // Set before the modal prompt, so the worker pauses at its next document while the
                // user decides.
                isProcessPending = true;
                if (MessageBox.Show(MessageFactory.GetString("Process_Cancel"), Application.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
                {
                    isProcessPending = false;
                    this.EndDocumentProcessBackground();
                    return true;
                }
                isProcessPending = false;
                // Signalling the event releases a worker that is blocked in WaitOne.
                this.manualResetEvent.Set();
                return false;
            }

            // A row's status is empty only for documents never attempted, so no status on any row
            // means nothing was sent yet.
            if (this.gridDocList.Rows.Count > 0)
            {
                bool isExported = false;
                foreach (UltraGridRow row in this.gridDocList.Rows)
                {
                    DocumentExport docExport = row.ListObject as DocumentExport;
                    if(docExport != null && !string.IsNullOrEmpty(docExport.Status))
                    {
                        isExported = true;
                        break;
                    }
                }
                if (!isExported)
                {
                    DialogResult result = MessageBox.Show(MessageFactory.GetString("NoDocumentProcess_Warning"), MessageFactory.GetString("MessageBox_Title"), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
                    if (result == DialogResult.Cancel)
                        return false;
                }                
            }                 
            return true;
        }

        /// <summary>
        /// True when any loaded document has not been attempted yet.
        /// </summary>
        private bool CanProcessDocuments()
        {
            foreach (Batch objbatch in this.m_batches)
            {
                foreach (Document objdoc in objbatch.Documents)
                {
                    if (!objdoc.DbcDepositAttempted)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the batch/document names of the ticked rows, for example "B1/0001".
        /// UpdateExportDocuments matches Documents against these names.
        /// </summary>
        private List<string> GetExportDocuments()
        {
            List<string> uncheckedDocNames = new List<string>();
            foreach (UltraGridRow row in this.gridDocList.Rows)
            {
                DocumentExport docExport = row.ListObject as DocumentExport;
                if (docExport != null)
                {
                    if(docExport.Export)
                        uncheckedDocNames.Add(docExport.DocumentName);
                }
            }

            return uncheckedDocNames;
        }

        /// <summary>
        /// A document is processed only if it has not been attempted and its batch/document name is
        /// in the ticked list; every other document gets Ignore. Example: B1/0001 ticked and
        /// B1/0002 unticked leaves only 0001 for the worker.
        /// </summary>
        private void UpdateExportDocuments()
        {
            List<string> documentsInGrid = GetExportDocuments();

            foreach(Batch batch in m_batches)
            {
                foreach(Document doc in batch.Documents)
                {
                    // The name is built the same way as DocumentName in UpdateDocuments, and the
                    // two formats must stay identical for the match.
                    if(!doc.DbcDepositAttempted && documentsInGrid.Contains(batch.Name + @"/" + doc.Name))
                    {
                        doc.Ignore = false;
                    }
                    else
                    {
                        doc.Ignore = true;
                    }
                }
            }            
        }

        /// <summary>
        /// Rebuilds the grid from m_batches with every row ticked. Server shows as name:port, and
        /// the status is derived from the Document flags.
        /// </summary>
        private void UpdateDocuments()
        {
            List<DocumentExport> uncheckedDocNames = new List<DocumentExport>();
            string strstatus = "";
            // Shown when a document has no server name or no capture profile.
            string strserver = MessageFactory.GetString("UNKNOW");
            string strprofile = MessageFactory.GetString("UNKNOW");
            foreach (Batch objbatch in m_batches)
            {
                foreach (Document objdoc in objbatch.Documents)
                {
                    if (objdoc.ServerName != "")
                        strserver = objdoc.ServerName + ":" + objdoc.Port.ToString();

                    if (objdoc.DbcProfile != "")
                        strprofile = objdoc.DbcProfile;

                    strstatus = "";
                    // The status comes from the first unset flag in ProcessDocument's order.
                    // Documents never attempted get an empty status, which CanFormClosed and the
                    // double-click handler read as not processed.
                    if (objdoc.DbcDepositAttempted)
                    {
                        if (!objdoc.ConnectionOK)
                        {
                            strstatus = MessageFactory.GetString("NO_SERVER_CONNECTION");
                        }
                        else if (!objdoc.ProfileValid)
                        {
                            strstatus = MessageFactory.GetString("PROFILE_ACCESS_DENIED");
                        }
                        else if (!objdoc.DbcFilesTransferred)
                        {
                            strstatus = MessageFactory.GetString("FILE_TRANSFER_FAILED");
                        }
                        else if (!objdoc.DbcDeposited)
                        {
                            strstatus = MessageFactory.GetString("FAILED");
                        }
                        else
                        {
                            strstatus = MessageFactory.GetString("OK");
                        }
                    }

                    DocumentExport docExport = new DocumentExport();
                    docExport.Export = true;
                    docExport.DocumentName = objbatch.Name + @"/" + objdoc.Name;
                    docExport.Server = strserver;
                    docExport.Profile = strprofile;
                    docExport.Status = strstatus;                    
                    // The same path ProcessDocument writes its log to, which is what the
                    // double-click handler opens.
                    docExport.LogFilePath = System.IO.Path.Combine(objdoc.Folder, objdoc.Name + ".LOG");
                    docExport.Document = objdoc;
                    uncheckedDocNames.Add(docExport);
                }
            }

            // The grid is bound directly to the new list, replacing the BindingSource set in
            // InitializeComponent.
            this.gridDocList.DataSource = uncheckedDocNames;
        }


        /// <summary>
        /// Refreshes, in place, the Status of rows whose documents were attempted, using the same
        /// flag order as UpdateDocuments. Other rows keep their text, and DataBind shows the
        /// changes.
        /// </summary>
        private void UpdateStatus()
        {
            string strstatus = "";
            foreach (UltraGridRow row in this.gridDocList.Rows)
            {
                DocumentExport docExport = row.ListObject as DocumentExport;
                if (docExport != null && docExport.Document != null && docExport.Document.DbcDepositAttempted)
                {
                    if (!docExport.Document.ConnectionOK)
                    {
                        strstatus = MessageFactory.GetString("NO_SERVER_CONNECTION");
                    }
                    else if (!docExport.Document.ProfileValid)
                    {
                        strstatus = MessageFactory.GetString("PROFILE_ACCESS_DENIED");
                    }
                    else if (!docExport.Document.DbcFilesTransferred)
                    {
                        strstatus = MessageFactory.GetString("FILE_TRANSFER_FAILED");
                    }
                    else if (!docExport.Document.DbcDeposited)
                    {
                        strstatus = MessageFactory.GetString("FAILED");
                    }
                    else
                    {
                        strstatus = MessageFactory.GetString("OK");
                    }

                    docExport.Status = strstatus;
                }
            }

            this.gridDocList.DataBind();
        }

        /// <summary>
        /// This method retrieves the batch and document files and displays them to the
        /// the grid for the user actions.
        /// </summary>
        private void OnFormShown()
        {
            
            // Authenticates only once per form lifetime when DbLogin is on. A failed login closes
            // the form before any folder is read.
            if (this.UseDbLogin() && this.isLoginSucc == false)
            {
                this.UpdateStatus(MessageFactory.GetString("MainStatus_AuthenticateUser"));
                if (!this.DbLIAuthenticationProcess())
                {
                    this.Close();
                    return;
                }
                else
                {
                    this.isLoginSucc = true;
                }
            }

            // The user, environment and language are taken from the DbLoginLib session before the
            // settings are read, so status messages use the user's language.
            m_username = this.m_dblilogon.GetUserName();
            m_runningEvn = m_dblilogon.GetStartupEnvironment();
            m_runningLanguage = this.m_dblilogon.GetCurLanguage(m_runningEvn);
            this.ChangeLanguage(m_runningLanguage);

            // Needed by EngineInit for servers of version 103 or later, so it must be set before
            // any connection is made.
            m_dbliversion = this.m_dblilogon.Version; //Set up version here

            UpdateStatus(MessageFactory.GetString("Retrieving_Documents"));
            // Settings the user refuses to configure close the form.
            if (!GetSystemSettings())
            {                            
                this.Close();
                return;
            }
            this.LoadAvailableBatches();
            int nnt = GetTotalNoDocuments();
            // Zero documents shows a warning and leaves Process disabled. Otherwise the status
            // reports the counts, for example 7 documents in 2 batches.
            if (nnt == 0)
            {
                ErrorAlert(MessageFactory.GetString("MessageBox_Title"), MessageFactory.GetString("NoDocumentToExport"));
                UpdateStatus(MessageFactory.GetString("NoDocumentToExport"));
                m_operationmode = OperationModeEnum.PRE_PROCESS_NO_DOCUMENTS;
            }
            else
            {
                UpdateStatus(String.Format(MessageFactory.GetString("DocumentReadyToExport"), nnt, this.m_batches.Count));
                m_operationmode = OperationModeEnum.PRE_PROCESS_DOCUMENTS_TO_PROCESS;
            }

            SetControls();
            UpdateDocuments();
            // Unattended mode ticks every row and starts processing immediately;
            // RunWorkerCompleted then closes the form.
            if (this.isUnattendedMode)
            {
                this.SelectAll();
                this.ProcessDocumentAsBackground();
            }

            // Sets the change-password item for the current login type.
            EnableChangePassword();
        }

        /// <summary>
        /// Reload used after a user or environment change. It does not authenticate, read the user
        /// name or DbLoginLib version, or update the change-password item, but otherwise rescans
        /// and rebuilds the grid like OnFormShown.
        /// </summary>
        private void OnFormShownNew()
        {

            if (this.UseDbLogin() && this.isLoginSucc == false)
            {
                UpdateStatus(MessageFactory.GetString("MainStatus_AuthenticateUser"));
                this.isLoginSucc = true;
            }
            m_runningEvn = m_dblilogon.GetStartupEnvironment();
            m_runningLanguage = this.m_dblilogon.GetCurLanguage(m_runningEvn);
            this.ChangeLanguage(m_runningLanguage);


            UpdateStatus(MessageFactory.GetString("Retrieving_Documents"));
            if (!GetSystemSettings())
            {
                this.Close();
                return;
            }
            this.LoadAvailableBatches();
            int nnt = GetTotalNoDocuments();

            if (nnt == 0)
            {
                ErrorAlert(MessageFactory.GetString("MessageBox_Title"), MessageFactory.GetString("NoDocumentToExport"));
                UpdateStatus(MessageFactory.GetString("NoDocumentToExport"));
                m_operationmode = OperationModeEnum.PRE_PROCESS_NO_DOCUMENTS;
            }
            else
            {
                UpdateStatus(String.Format(MessageFactory.GetString("DocumentReadyToExport"), nnt, this.m_batches.Count));
                m_operationmode = OperationModeEnum.PRE_PROCESS_DOCUMENTS_TO_PROCESS;

            }

            SetControls();
            UpdateDocuments();
            if (this.isUnattendedMode)
            {
                this.SelectAll();
                this.ProcessDocumentAsBackground();
            }
        }


        #region Form Event
        private void frmDocumentList_Shown(object sender, EventArgs e)
        {
            // Defer loading via the timer so the form is displayed first.
            this.m_dblilogon.updateStatus = this.m_dblilogon.updateStatus + this.UpdateStatus;
            // A 1 ms interval fires on the first pass of the message loop after the form is
            // painted; timer1_Tick disables the timer so the load runs once.
            this.timer1.Interval = 1; //miliseconds
            this.timer1.Enabled = true;

        }

        private void frmDocumentList_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the form cancels any run that is still in progress.
            this.EndDocumentProcessBackground();
        }

        private void frmDocumentList_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Bounds are saved only in the Normal state, so closing while maximised or minimised
            // does not overwrite the saved position. The state itself is saved every time, even if
            // the close is then cancelled.
            if (this.WindowState == FormWindowState.Normal)
            {
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"Left", this.Left);
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"Top", this.Top);
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"Width", this.Width);
                QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"Height", this.Height);
            }

            QuaneRo.RegEdit.SaveSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"State", (int)this.WindowState);

            // Server sessions and the DbLogin session are ended only once the close is confirmed.
            if (!CanFormClosed())
            {
                e.Cancel = true;
                return;
            }

            CloseSessions();

            if (this.UseDbLogin())
            {
                this.m_dblilogon.EndSession();
            }
        }

        #endregion Form Event

        #region ToolbarManager Event

        private void toolbarsManager_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            // Dispatches on the tool key. The Process toolbar button and the grid's context-menu
            // item share one path.
            switch(e.Tool.Key)
            {
                case "tbiServerConfiguration":
                    ServerConfiguration();
                    break;
                case "tbiSelectAll":
                    SelectAll();
                    break;
                case "tbiSelectNone":
                    SelectNone();
                    break;

                case "tbiProcess":
                case "cmiProcess":
                    ProcessDocumentAsBackground();
                    break;
                // Cancel, Abort and Close all just close the form; abort confirmation happens in
                // FormClosing through CanFormClosed.
                case "tbiCancel":
                    Close();
                    break;
                case "btnAbout":
                    HelpAbout();
                    break;
                case "mniChangeEnvironment":
                    this.m_hasParam = new Hashtable();
                    this.m_hasParam.Add("UserName", this.m_username);

                    this.m_hasParam.Add("CurrEnv", this.m_runningEvn);
                    this.m_hasParam.Add("DefaultEnv", this.m_dblilogon.GetCurDefaultEnv());
                    this.m_hasParam.Add("AppName", "DbCapture");
                    this.m_hasParam.Add("CurrLanguage", this.m_runningLanguage);

                    frmChangeEnvironment frmChngEnv = new frmChangeEnvironment(this.m_hasParam);
                    // The dialog calls ChangeEnvironment itself. When it does, m_runningEvn
                    // already holds the new name when the status text below is built.
                    frmChngEnv.changeEnvironment = frmChngEnv.changeEnvironment + new DbLoginLib.Util.ChangeEnvironment(ChangeEnvironment);
                    frmChngEnv.ShowDialog(this);

                    if (frmChngEnv.DialogResult != DialogResult.OK)
                        this.UpdateStatus(MessageFactory.GetString("NoChange"));
                    else
                        this.UpdateStatus(MessageFactory.GetString("NewEnvironment") + " " + this.m_runningEvn);
                    break;
                case "mniChangeUser":
                    // A user change is detected by comparing the DbLoginLib user name before and
                    // after LogbackInSelection; only a different name reloads the list.
                    string oldUsername = this.m_dblilogon.GetUserName();

                    this.LogbackInSelection();
                    this.EnableChangePassword();                       
                    
                    if(oldUsername != this.m_dblilogon.GetUserName())
                    {
                        m_runningEvn = m_dblilogon.GetStartupEnvironment();
                        this.ChangeLanguage(this.m_dblilogon.GetCurLanguage(m_runningEvn));
                        this.UpdateStatus(MessageFactory.GetString("NewUser"));
                        this.OnFormShownNew();
                    }
                    else
                    {
                        this.UpdateStatus(MessageFactory.GetString("NoChange"));
                    }                    
                    break;
                case "mniChangePassword":
                    this.m_hasParam = new Hashtable();
                    this.m_hasParam.Add("UserName", this.m_username);
                    this.m_hasParam.Add("CurrLanguage", this.m_runningLanguage);

                    frmChangePassword frmChgPsw = new frmChangePassword(this.m_hasParam);                    
                    frmChgPsw.ShowDialog(this);
                  
                    // Success leaves the status as it is; only a result other than OK reports no
                    // change.
                    if (frmChgPsw.DialogResult != DialogResult.OK)
                        this.UpdateStatus(MessageFactory.GetString("NoChange"));                                                            
                    break;
                case "mniChangeLanguage":

                    this.m_hasParam = new Hashtable();
                    this.m_hasParam.Add("UserName", this.m_username);

                    this.m_hasParam.Add("EnvName", this.m_runningEvn);
                    this.m_hasParam.Add("CurrLanguage", this.m_runningLanguage);
                    this.m_hasParam.Add("DefaultLanguage", this.m_dblilogon.GetCurLanguage(this.m_runningEvn));
                    this.m_hasParam.Add("LanguageList", System.Configuration.ConfigurationManager.AppSettings["LanguageList"]);

                    frmChangeLanguage frmChgLang = new frmChangeLanguage(this.m_hasParam);
                    // The dialog applies the language through the ChangeLanguage callback, which
                    // updates m_runningLanguage before the status below reads it.
                    frmChgLang.changeLanguage = frmChgLang.changeLanguage + new DbLoginLib.Util.ChangeLanguage(ChangeLanguage);
                    frmChgLang.ShowDialog(this);
                    if (frmChgLang.DialogResult != DialogResult.OK)
                        this.UpdateStatus(MessageFactory.GetString("NoChange"));
                    else
                    {
                        string lang;

                        // Same naming rule as ChangeLanguage: an empty name means the Windows
                        // default.
                        if (m_runningLanguage == "")
                        {
                            lang = MessageFactory.GetString("UseWindowsDefault");
                        }
                        else
                        {
                            lang = MessageFactory.GetString(m_runningLanguage);
                        }

                        this.UpdateStatus(MessageFactory.GetString("NewLanguage") + " - " + lang);
                    }
                    break;
                case "btnCurrentStatus":

                    // Read-only summary of the user, environment and language, passed to the
                    // status dialog.
                    this.m_hasParam = new Hashtable();
                    this.m_hasParam.Add("UserName", this.m_dblilogon.GetUserName());
                    this.m_hasParam.Add("CurEnvName", this.m_runningEvn);
                    this.m_hasParam.Add("DefaultEnvName", this.m_dblilogon.GetCurDefaultEnv());
                    this.m_hasParam.Add("CurrLanguage", this.m_runningLanguage);
                    this.m_hasParam.Add("DefaultLanguage", this.m_dblilogon.GetCurLanguage( this.m_runningEvn));

                    frmCurrentStatus frmCurStatus = new frmCurrentStatus(this.m_hasParam);
                    frmCurStatus.ShowDialog(this);
                    break;
            }
        }

        #endregion ToolbarManager Event

        private void gridDocList_DoubleClickRow(object sender, DoubleClickRowEventArgs e)
        {
            // Opens the document's log in Notepad only for attempted rows whose status is not OK
            // and whose log file exists. Successful rows and rows never processed do nothing.
            DocumentExport docExport = e.Row.ListObject as DocumentExport;
            if (docExport != null && 
                !string.IsNullOrEmpty(docExport.LogFilePath) && 
                System.IO.File.Exists(docExport.LogFilePath) && 
                !string.IsNullOrEmpty(docExport.Status) && 
                docExport.Status != MessageFactory.GetString("OK")
                )
            {
                System.Diagnostics.Process.Start("notepad.exe", docExport.LogFilePath);
            }
        }

        private void gridDocList_ClickCell(object sender, ClickCellEventArgs e)
        {
            // Reacts only while documents can still be selected. Export is toggled in code, so one
            // click flips the value and DataBind redraws it.
            if (this.m_operationmode == OperationModeEnum.PRE_PROCESS_DOCUMENTS_TO_PROCESS)
            {
                DocumentExport docExport = e.Cell.Row.ListObject as DocumentExport;
                if (docExport != null)
                {
                    if (e.Cell.Row.Cells["Export"].Text == e.Cell.Text)
                    {
                        docExport.Export = !docExport.Export;
                        this.gridDocList.DataBind();
                    }

                    // Only tbiProcess is re-evaluated here: it is disabled, then enabled again at
                    // the first ticked row.
                    this.toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = false;
                    foreach (UltraGridRow row in this.gridDocList.Rows)
                    {
                        if ((row.ListObject as DocumentExport).Export)
                        {                            
                            this.toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = true;
                            break;
                        }
                    }
                }
                else
                {
                    this.toolbarsManager.Tools["tbiProcess"].SharedProps.Enabled = false;
                }
            }
        }

        #region backgroundWorker1 Event

        /// <summary>
        /// Runs off the UI thread over the batches loaded before the run. Before each document it
        /// pauses while the close prompt is open, stops on cancellation, and skips ignored
        /// documents. Each processed document advances the progress count by one.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            foreach (Batch objbatch in this.m_batches)
            {
                // The batch is marked attempted even when all of its documents are ignored.
                objbatch.DbcDepositAttempted = true;
                foreach (Document objdoc in objbatch.Documents)
                {
                    if (isProcessPending)
                    {
                        // Blocks until CanFormClosed signals the event after the user chooses to
                        // keep processing.
                        this.manualResetEvent.WaitOne();
                    }

                    if (this.backgroundWorker1.CancellationPending)
                    {
                        // Set the Cancel property to true if there is
                        // a pending request to stop background operation.
                        e.Cancel = true;
                        // break leaves only the inner loop. The purge check below still runs for
                        // this batch, and the next batch stops at its first document on the same
                        // pending flag.
                        break;
                    }

                    if (objdoc.Ignore == false)
                    {
                        this.ProcessDocument(objdoc,objbatch.Name);
                        System.Threading.Thread.Sleep(5);
                        m_progidx = m_progidx + 1;

                        // The value passed is the document count, not a percentage;
                        // ProgressChanged writes it straight into progExport.
                        this.backgroundWorker1.ReportProgress(m_progidx);
                    }
                }

                // The folder is purged only when the batch reports no incomplete documents. Its
                // archive folder is the exported directory plus the batch name, the same one the
                // per-document archive uses.
                if (objbatch.IncompleteCount() == 0)
                {
                    String exporteddir;
                    if (m_exporteddir == "")
                        exporteddir = ""; 
                    else
                        exporteddir = m_exporteddir + objbatch.Name;
                    bool success = PurgeBatchFolder(exporteddir, objbatch);
                    objbatch.Deleted = success;
                }
            }
        }

        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. While the close prompt is open and exactly one row is
            // selected, the bar is reset to 0.
            progExport.Value = e.ProgressPercentage;
            if (isProcessPending && this.gridDocList.Selected.Rows.Count == 1)
            {
                progExport.Value = 0;
            }
        }

        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The outcome is written only to the console. The form then moves to POST_PROCESS in
            // every case, including cancellation.
            if (e.Cancelled)
            {
                Console.WriteLine("Background process Cancelled");
            }
            else if (e.Error != null)
            {
                Console.WriteLine("Background process gave error " + e.Error.Message);
            }
            else
            {
                string result = (string)e.Result;
                Console.WriteLine(" Background successfully done");
            }

            this.m_operationmode = OperationModeEnum.POST_PROCESS;
            SetControls();

            // Any failed deposit changes the completion text. Any failed post-deposit purge shows
            // an alert instead of refreshing the row statuses.
            int nerroratdeposit = GetNumDepositAttemptedAndFailed();
            if (nerroratdeposit == 0)
            {
                this.UpdateStatus(MessageFactory.GetString("Process_Complete"));
            }
            else
            {
                this.UpdateStatus(MessageFactory.GetString("Process_Error_NonDeposite"));

            }

            int nerroratpostdeposit = GetNumPostDepositFilePurgeFailed();
            if (nerroratpostdeposit > 0)
            {
                ErrorAlert(MessageFactory.GetString("Post_Deposite_Error_Title"), MessageFactory.GetString("Post_Deposite_Error_Message"));
            }
            else
            {
                this.UpdateStatus();
            }
            // Unattended runs close the form here, going through FormClosing as a normal close
            // does.
            if (isUnattendedMode)
            {
                this.Close();
            }
        }


        #endregion backgroundWorker1 Event       

        /// <summary>
        /// Perform client engine off, logoff and disconnect from all the servers it has connections to.
        /// </summary>
        private void CloseSessions()
        {
            // Closes every cached connection: the server session when one was established, and the
            // WCF client even for failed attempts. The cache itself is not cleared here.
            string errmsg = "";
            foreach (Connection objconn in this.m_connections)
            {
                if (objconn.Session != null)
                {
                    ClientIf.TryCloseSession(objconn.Session, ref errmsg);
                }
                CloseWCFConnection(objconn.WCFConnection);
            }
        }

        private void CloseWCFConnection(wcfClientService objwcfconnection)
        {
            if (objwcfconnection != null)
                objwcfconnection.Close();
        }


        private void timer1_Tick(object sender, EventArgs e)
        {
            // The mode changes and the timer stops before OnFormShown. Its message boxes pump
            // messages, so a timer that was still enabled could start a second load.
            this.m_operationmode = OperationModeEnum.LOADING_DOCUMENTS;
            this.SetControls();
            this.timer1.Enabled = false;

            this.OnFormShown();
        }

        protected void ChangeEnvironment(string EvnName)
        {
            // The same environment just reports no change and keeps every connection.
            if (EvnName == m_runningEvn)
            {
                this.UpdateStatus(MessageFactory.GetString("NoChange"));
            }
            else
            {
                // A new environment closes all server sessions and WCF clients, because EngineInit
                // passed the old environment to each server, and then reloads the list.
                m_runningEvn = EvnName;
                string errmsg = string.Empty;
                foreach (Connection objconn in this.m_connections)
                {
                    if (objconn.Session != null)
                    {
                        ClientIf.TryCloseSession(objconn.Session, ref errmsg);
                    }
                    CloseWCFConnection(objconn.WCFConnection);
                }
                // The closed sessions leave the cache, so the next documents connect anew.
                this.m_connections.Clear();
                OnFormShownNew();
                // The language is applied after the reload, using the new environment's setting.
                ChangeLanguage(m_dblilogon.GetCurLanguage(m_runningEvn));
            }
        }

        /// <summary>
        /// Shows the DbLoginLib re-login for the current user and acts on its result: 0 shows the
        /// error, 1 means the user cancelled, -1 closes the form, and any other value adopts the
        /// new user and language and reloads the list.
        /// </summary>
        protected void LogbackInSelection()
        {
            String strErrMsg = "";
            int suppNo = 0;
            int suppOption = 0;

            try
            {
                // Same login-service server and port defaults as DbLIAuthenticationProcess.
                string servername = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin",
                                "ServerName", "localhost");
                string port = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin",
                                "ServerPort", "32000");

                this.UpdateStatus(String.Format(MessageFactory.GetString("MainStatus_DbLoginAuthenticateOn"), servername, port));
                this.WaitCursorEnabled(true);

                // The login dialog opens in the current language.
                this.m_dblilogon.CurrLanguage = m_runningLanguage;
                int i = this.m_dblilogon.DbLIManualInterventionLogon(this.m_username, null,
                        ref suppNo, ref suppOption, ref strErrMsg);

                if (i == 0)
                {
                    ZALBEREN.Infrastructure.Common.MessageBoxEx.MessageBoxEx.ShowErrorMessage(strErrMsg, "DbLogin Authenticate");
                }
                else if (i == 1) //successful cancel
                {
                    this.UpdateStatus(MessageFactory.GetString("NoChange"));
                }
                else if (i == -1)
                {
                    if (strErrMsg != "")
                        ZALBEREN.Infrastructure.Common.MessageBoxEx.MessageBoxEx.ShowErrorMessage(strErrMsg, "DbLogin Authenticate");
                    this.Close();
                }
                else if (i != 0)
                {

                    // The new user's language is read for the environment the session reports as
                    // current.
                    this.m_username = this.m_dblilogon.GetUserName();
                    this.m_runningLanguage = this.m_dblilogon.GetCurLanguage(this.m_dblilogon.GetCurEvn());
                    this.OnFormShownNew();
                    this.WaitCursorEnabled(false);
                }
                
            }
            catch (Exception ex)
            {
                // Any exception shows a generic connection error and is then passed to the
                // exception helper.
                ZALBEREN.Infrastructure.Common.MessageBoxEx.MessageBoxEx.ShowErrorMessage(MessageFactory.GetString("CANNOT_CONNECT_SERVER"), "DbLogin");
                ZALBEREN.Infrastructure.Common.Exceptions.ExceptionHelper.ProcessException(ex, "Presentation");
            }

        }

        protected void EnableChangePassword()
        {
            // The Change Password item is hidden first; its enabled state is then set for the
            // current login.
            this.toolbarsManager.Tools["mniChangePassword"].SharedProps.Visible = false;
            // Guest users and logins fixed by Windows or by a central server cannot change their
            // password, so the item is disabled for them.
            if (this.m_dblilogon.IsGuestUser() == true ||
                this.m_dblilogon.DefaultLoginType == DbLoginLib.Session.LoginTypes.LT_FIXED_BY_WINDOWS ||
                this.m_dblilogon.DefaultLoginType == DbLoginLib.Session.LoginTypes.LT_CENTRAL_SERVER)
            {
                this.toolbarsManager.Tools["mniChangePassword"].SharedProps.Enabled = false;
            }
            else
            {
                this.toolbarsManager.Tools["mniChangePassword"].SharedProps.Enabled = true;
            }
        }

        #endregion Form Events

        private void frmDocumentList_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview on the form lets this handler see F1 even when the grid has focus.
            if (e.KeyCode == Keys.F1)
            {
                SyriRia.HelpFile.GetHelp(this, "3", "", "mniHelp");
                e.Handled = true;
            }
        }

        private void frmDocumentList_Load(object sender, EventArgs e)
        {
            // Restores the bounds and window state saved by FormClosing. Defaults are position
            // 200,100 and size 640×480 in the Normal state. StartPosition Manual lets these values
            // take effect instead of a Windows-chosen position.
            this.Left = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"Left", 200);
            this.Top = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"Top", 100);
            this.Width = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"Width", 640);
            this.Height = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"Height", 480);
            FormWindowState pos = (FormWindowState)QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\frmDocumentList", @"State", (int)FormWindowState.Normal);
            this.WindowState = pos;
        }  
    }
}
