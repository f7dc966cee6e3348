/*
 * Runs a server either as a Windows service or as a console process, chosen by command-line
 * switches. Main first fills ServiceGlobals from the executable's own file name and from the
 * -name, -desc, -user and -pass switches, then acts on the first of -install, -remove or -debug
 * that is present, or else hands Service1 to the service control manager. Install mode writes the
 * port, display name and log level under the service's registry Settings key. Debug mode parses an
 * optional port argument and calls RunDbCapCommsService, which configures data maintenance, asks
 * DbLogin for a DbAudit host and hosts a remoting or WCF endpoint until Enter is pressed. The
 * switch helpers blank or remove the arguments they consume in the shared args array, so later
 * helpers see only what is left.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using DbCapCommon;
using V1ServiceMgr;
using QuaneRo;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;
using DbLoginInterface;
using System.Configuration;
using DbCaptureLib;
using System.IO;
using System.ServiceModel;

namespace DbCapComms
{
    /// <summary>
    /// Main is static and never creates an instance, so this Form is never shown by the code here.
    /// </summary>
    public class Program : Form
    {
        /// <summary>
        /// SetServiceParameters must run first, because install, remove and debug all read
        /// ServiceName and the other ServiceGlobals values it sets. The mode switches are matched
        /// case-insensitively and tested in order, so only the first one present takes effect.
        /// </summary>
        static void Main(string[] args)
        {
            ServiceGlobals.AppName = "DbCapComms";
            // Fails only when the executable's path cannot be read, and then nothing else runs.
            if (SetServiceParameters(args) == false)
            {
                return;
            }
            // GetSingleIdSwitch blanks the matched entry, so NextArg then returns the first other
            // non-empty argument, wherever it sits. With "-install MyComms 31500", "MyComms"
            // becomes the display name and is blanked, leaving "31500" for the port parsing in
            // InstallService.
            if (GetSingleIdSwitch(args, "-install", false) != null)
            {
                ServiceGlobals.DisplayName = "DbCapture Communications Server";
                string s = NextArg(args);
                if (!string.IsNullOrEmpty(s))
                {
                    ServiceGlobals.DisplayName = s;
                }
                InstallService(args);
            }
            else
            if (GetSingleIdSwitch(args, "-remove", false) != null)
            {
                RemoveService(args);
            }
            else
            if (GetSingleIdSwitch(args, "-debug", false) != null)
            {
                DbCapCommsDebugMode(args);
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] {
                    new Service1()};
                // With no mode switch the process runs as a service, and this call blocks until
                // the service stops.
                ServiceBase.Run(ServicesToRun);
            }
        }

        /// <summary>
        /// ServiceName defaults to the executable name without its extension and is replaced only
        /// by a non-empty -name. A password is stored only when a user name was also given.
        /// </summary>
        public static bool SetServiceParameters(string[] args)
        {
            //Check for fully qualified name of service
            string strname = CommandLine.GetSwitch("-name", args, true);
            string strdesc = CommandLine.GetSwitch("-desc", args, true);
            string strUserName = CommandLine.GetSwitch("-user", args, true);
            string strPassword = CommandLine.GetSwitch("-pass", args, true);

            System.Text.StringBuilder sb = new System.Text.StringBuilder(256);
            // A null module handle asks for the path of the running executable; a zero return
            // means the call failed. Paths longer than the 256-character buffer are cut to fit it.
            if (Win32if.GetModuleFileNameA(0, sb, 256) == 0)
            {
                System.Console.WriteLine("Unable to access file name for service");
                return false;
            }
            ServiceGlobals.FileName = sb.ToString();
            ServiceNameFromFile(ServiceGlobals.FileName, ref ServiceGlobals.ExeName);
            ServiceGlobals.ServiceName = ServiceGlobals.ExeName;
            //User Provided Service Name
            if (string.IsNullOrEmpty(strname) == false)
            {
                ServiceGlobals.ServiceName = strname;
            }
            if (string.IsNullOrEmpty(strUserName) == false)
            {
                ServiceGlobals.UserName = strUserName;
                if (string.IsNullOrEmpty(strPassword) == false)
                {
                    ServiceGlobals.Password = strPassword;
                }
            }
            if (string.IsNullOrEmpty(strdesc) == false)
            {
                ServiceGlobals.Description = strdesc;
            }
            return true;
        }

        /// <summary>
        /// Strips the directory and then the extension. For example, "C:\Apps\DbCapComms.exe"
        /// becomes "DbCapComms.exe" and then "DbCapComms". A name with no separator is used whole,
        /// and a name with no dot keeps its full text.
        /// </summary>
        public static void ServiceNameFromFile(String filename, ref string servicename)
        {
            //Separate file path from filename
            int n;
            n = filename.LastIndexOf(Path.DirectorySeparatorChar);
            string strfilename = "";
            string path = filename;
            if (n >= 0 && n < filename.Length)
                path = filename.Substring(n + 1);
            strfilename = path;
            n = strfilename.LastIndexOf(".");
            // n is an index into path, so any dot that is found cuts the name at its last dot, as
            // in "a.b.exe" giving "a.b".
            if (n >= 0 && n < filename.Length)
                strfilename = path.Substring(0, n);
            servicename = strfilename;
        }

        /// <summary>
        /// Returns the first non-empty argument that is not one of the five listed switches,
        /// compared case-insensitively, and removes it by replacing the caller's array with one
        /// that is a single element shorter. For example, ["", "31500"] returns "31500" and leaves
        /// [""]. Blanked entries still count toward the position i but are never returned.
        /// </summary>
        static string GetNoneIdSwitch(ref string[] args)
        {
            int i = 0;         //position in the array
            int j = 0;
            string[] NewArray;
            foreach (string s in args)
            {
                if (!string.IsNullOrEmpty(s))
                {
                    if (s.ToUpper() != "-DEBUG")
                    {
                        if (s.ToUpper() != "-INSTALL")
                        {
                            if (s.ToUpper() != "-REMOVE")
                            {
                                if (s.ToUpper() != "-QUEUEUPDATE")
                                {
                                    if (s.ToUpper() != "-LOGLEVEL")
                                    {
                                        // Copies the elements before and after position i, which
                                        // closes the gap left by the removed argument.
                                        NewArray = new string[args.Length - 1];
                                        j = 0;
                                        while (j < i)
                                        {
                                            NewArray[j] = args[j];
                                            j++;
                                        }
                                        j = i + 1;
                                        while (j < args.Length)
                                        {
                                            NewArray[j - 1] = args[j];
                                            j++;
                                        }
                                        args = NewArray;
                                        return s;
                                    }
                                }
                            }
                        }

                    }
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Matches whole arguments only. When bcasesensitive is false, both sides are upper-cased
        /// first. The match is blanked in the caller's array because arrays are passed by
        /// reference, and the original spelling is returned. Returns null when nothing matches.
        /// </summary>
        static string GetSingleIdSwitch(string[] args, string name, bool bcasesensitive)
        {
            string comparename = "";
            string comparevalue = "";
            string retvalue = "";
            for (int i = 0; i < args.Length; i++)
            {
                retvalue = args[i];
                if (bcasesensitive == false)
                {
                    comparevalue = (retvalue.ToUpper());
                    comparename = (name.ToUpper());
                }
                else
                {
                    comparename = name;
                    comparevalue = retvalue;
                }
                if (comparename == comparevalue)
                {
                    args[i] = "";
                    return retvalue;
                }
            }
            return null;
        }

        static void RemoveService(string[] args)
        {
            ServiceGlobals.RemoveService(args);
        }

        /// <summary>
        /// Consumes the first non-empty argument by blanking it, and returns "" when every entry is
        /// empty.
        /// </summary>
        static string NextArg(string[] args)
        {
            string retvalue = "";
            for (int i = 0; i < args.Length; i++)
            {
                if (!string.IsNullOrEmpty(args[i]))
                {
                    retvalue = args[i];
                    args[i] = "";
                    return retvalue;
                }
            }
            return "";
        }

        /// <summary>
        /// GetParameters runs before installation so that the port argument has been taken out of
        /// args before ServiceGlobals.InstallService receives them. A result above zero counts as
        /// success, and only then are the registry settings written.
        /// </summary>
        static void InstallService(string[] args)
        {
            string strerrmsg = "";
            string strport = null;
            string strloglevel = null;
            GetParameters(ref args, ref strport, ref strloglevel);
            if (ServiceGlobals.InstallService(args) > 0)
            {
                if (strport == null || strport == "")
                {
                    // 31450 is the same default port that debug mode uses.
                    strport = "31450";
                }
                // A registry failure is only printed; the service that was just installed stays in
                // place.
                if (PostInstallOperations(args, ServiceGlobals.ServiceName, ServiceGlobals.DisplayName, strport, strloglevel, ref strerrmsg) == false)
                {
                    System.Console.WriteLine(strerrmsg);
                }
                string UseWCF = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "UseWCF", "1");
                // The value defaults to "1", so only an explicit "0" selects remoting.
                if (UseWCF == "0")
                    System.Console.WriteLine("Using remoting channel");
                else
                    System.Console.WriteLine("Using WCF channel");
            }
            // Printed whether or not the installation succeeded.
            if (!string.IsNullOrEmpty(strloglevel))
                System.Console.WriteLine("Log level:" + strloglevel);
        }

        static void GetParameters(ref string[] args, ref string strport, ref string strloglevel)
        {
            int iport = 0;
            strloglevel = CommandLine.GetSwitch("-loglevel", args, false);
            //Check for none id port (port id' by default
            string strcheckport = GetNoneIdSwitch(ref args);
            strport = null;
            if (strcheckport != null)
            {
                if (int.TryParse(strcheckport, out iport))
                {
                    strport = strcheckport;
                }
                else
                {
                    if (strcheckport.Length > 4)
                    {
                        int n = strcheckport.ToUpper().IndexOf("@ANY");
                        // n must be above zero, so "@ANY" with nothing before it is rejected. The
                        // length test already rejects it when it stands alone, at four characters.
                        if (n > 0)
                        {
                            //415432@ANY
                            //123456789012
                            string admin = strcheckport.Substring(0, n);
                            if (int.TryParse(admin, out iport))
                            {
                                strport = strcheckport;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each non-null value under the service's own registry key and stops at the first
        /// failed write. When a write fails, it returns false with the message set in strerrmsg.
        /// </summary>
        static bool PostInstallOperations(string[] args, string servicename, string strdisplayname, string strport, string strloglevel, ref string strerrmsg)
        {
            string servicekey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\" + servicename + "\\Settings\\";
            if(strport != null) {
                if(QuaneRo.RegEdit.SaveSetting(servicekey, "port", strport) == false)
                {
                    strerrmsg = "Failed to record service details in registry, administrator rights required";
                    return false;
                }
            }
            if (strdisplayname != null)
            {
                if (QuaneRo.RegEdit.SaveSetting(servicekey, "displayname", strdisplayname) == false)
                {
                    strerrmsg = "Failed to record service details in registry, administrator rights required";
                    return false;
                }
            }
            if (strloglevel != null)
            {
                if (QuaneRo.RegEdit.SaveSetting(servicekey, "loglevel", strloglevel) == false)
                {
                    strerrmsg = "Failed to record service details in registry, administrator rights required";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts the process without waiting for it. Every exception is swallowed, so a failed
        /// start gives no sign at all.
        /// </summary>
        static void TryShellProcess(string title, string appname, string arguments)
        {
            try { 
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.EnableRaisingEvents = false;
                p.StartInfo.FileName = appname;
                p.StartInfo.Arguments = arguments;
                p.Start();
            }
            catch
            {}
        }

        static void DbCapCommsDebugMode(string[] args)
        {
            string port;
            int nport = 31450;
            int temp;
            string domain = System.Environment.MachineName;
            string server = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "ServerBindName", domain);
            bool bqueueupdate = false;
            string strloglevel = CommandLine.GetSwitch("-loglevel", args, false);
            DbCapCommon.Globals.LogLevel = strloglevel;
            // Blanking "-queueupdate" here keeps GetNoneIdSwitch from seeing it, though that
            // method also skips it by name.
            if (GetSingleIdSwitch(args, "-queueupdate", false) != null)
            {
                bqueueupdate = true;
            }
            //Check for none id port (port id' by default
            port = GetNoneIdSwitch(ref args);
            if (port != null)
            {
                //No specific port see if it is none id
                if (Int32.TryParse(port, out temp))
                {
                    nport = temp;
                }
                else
                {
                    if (port.Length > 4)
                    {
                        int n = port.ToUpper().IndexOf("@ANY");
                        if (n > 0)
                        {
                            //415432@ANY
                            //123456789012
                            string admin = port.Substring(0, n);
                            if (Int32.TryParse(admin, out temp))
                            {
                                nport = temp;
                            }
                            server = "0.0.0.0"; //All
                        }
                    }
                }
            }
            RunDbCapCommsService(server, nport, bqueueupdate, ServiceGlobals.ServiceName);
        }

        /// <summary>
        /// AuditPort is written only after AuditServer was saved, and its own result is ignored, so
        /// the return value reflects AuditServer alone. Passing empty strings clears both values.
        /// </summary>
        static bool SaveDbAuditRegistry(string server, string port)
        {
            bool bret = false;
            bret = QuaneRo.RegEdit.SaveSetting("HKEY_LOCAL_MACHINE\\Software\\ElviRa\\DbCapture Server\\Default", "AuditServer", server);
            if (bret == true)
            {
                QuaneRo.RegEdit.SaveSetting("HKEY_LOCAL_MACHINE\\Software\\ElviRa\\DbCapture Server\\Default", "AuditPort", port);
            }
            if (bret == false)
            {
                Globals.LogServerEvent("Failed to write to registry, DbCapComms must have full admistration rights.", true, EventType.Error);
            }
            return bret;
        }

        /// <summary>
        /// Reads the DbLogin host and port from the registry, and the server tag and environment
        /// from app settings, which default to "Default" and "Live". Each path that fails, or finds
        /// no DbAudit host, clears the saved audit values so that stale ones are not used.
        /// </summary>
        public static void DbLIConfigure()
        {
            int iport = 0;
            int rc;
            //is DbLogin installed
            string strlicensehost = RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Version One\DbLogin", "ServerName", "");  //LICENSE SERVICE NAME [MACHINE NAME]
            string strlicenseport = RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Version One\DbLogin", "ServerPort", "");  // LICENSE SERVICE PORT
            string strLicenseH2O = ConfigurationManager.AppSettings["ServerTag"];
            string strLicenseEnv = ConfigurationManager.AppSettings["Environment"];

            if (string.IsNullOrEmpty(strLicenseH2O))
            {
                strLicenseH2O = "Default";
            }

            if (string.IsNullOrEmpty(strLicenseEnv))
            {
                strLicenseEnv = "Live";
            }

            // A missing host or a port that is not numeric ends here, before any connection is
            // tried.
            if (string.IsNullOrEmpty(strlicensehost) || !int.TryParse(strlicenseport, out iport))
            {
                SaveDbAuditRegistry("", "");
                Globals.LogServerEvent("DbCapComms cannot query DbLogin for certain functionality availability.", true, EventType.Error);
                return;
            }
            rc = DbLoginIf.ConnectToDbLoginServer(strlicensehost, strlicenseport);
            // A zero result means the connection failed. The early return skips
            // DisconnectFromDbLoginServer, because no session was opened.
            if (rc == 0)
            {
                Globals.LogServerEvent(String.Format("DbCapComms failed to connect to DbLogin on {0}:{1}", strlicensehost, strlicenseport), true, EventType.Error);
                SaveDbAuditRegistry("", "");
                return;
            }
            // iport is passed by reference, and whatever value it holds after this call is what
            // gets saved as AuditPort.
            string strDbAuditHost = DbLoginIf.FindServer(strLicenseEnv, "DbAudit", strLicenseH2O, ref iport);
            if (!String.IsNullOrEmpty(strDbAuditHost))
            {
                SaveDbAuditRegistry(strDbAuditHost, iport.ToString());
                // Connects to the audit server only after its host and port are in the registry.
                DbCaptureLib.DbAuditHelper.ConnectAuditServer();
                DbCapCommon.Globals.LogServerEvent(String.Format("DbCapComms configured to connect to DbAudit on {0}:{1}", strDbAuditHost, iport), true, EventType.Error);
            }
            else
            {
                SaveDbAuditRegistry("", "");
                Globals.LogServerEvent("DbAudit has not been configured for JALVERIA system.", true, EventType.Error);
            }
            DbLoginIf.DisconnectFromDbLoginServer();

        }

        /// <summary>
        /// Steps run in a fixed order: data maintenance setup, where a result of zero or less stops
        /// everything with no message; the DbLogin client; the DbAudit lookup; TLS settings; then
        /// the listener. A failure in StartIF is printed but does not stop startup.
        /// </summary>
        static void RunDbCapCommsService(String server, int nport, bool queueupdate, string servicename)
        {
            string userWCF = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "UseWCF", "1");
            string strerrmsg = "";
            ServiceHost sh = null;

            int ret;
            ret = DataMaint.ServerStartupConfigure(queueupdate, servicename);
            if (ret <= 0)
                return;

            //DbLoginIF Interface client
            try
            {
                DbLoginIf.StartIF();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("DbLogin StartIF Failed. " + ex.Message);
            }
            DbLIConfigure();
            try
            {
                // The |= adds TLS 1.1 and 1.2 to the process-wide set and keeps any protocols that
                // were already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11;
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Failed to add TLS 1.2 as security protocol: " + ex.Message);
            }
            if (userWCF == "0")
            {
                if (ServerRemoting(nport, ref strerrmsg) == false)
                {
                    System.Console.WriteLine(strerrmsg);
                    return;
                }
                System.Console.WriteLine("DbCapComms Listening on port " + nport.ToString());
                System.Console.WriteLine("DbCapComms Version: " + Application.ProductVersion);
                System.Console.WriteLine("Using Remoting Channel");
                // The endpoint keeps serving until Enter is pressed. The remoting channel stays
                // registered until the process exits.
                System.Console.ReadLine();
            }
            else
            {
                if (DbCaptureLib.wcfServerService.ServerWcf(server, nport, ref sh, ref strerrmsg) == false)
                {
                    System.Console.WriteLine(strerrmsg);
                    return;
                }
                // These handlers only print to the console. Closing and Closed fire when sh.Close
                // runs after Enter is pressed.
                sh.Closed += new EventHandler(Program.ServiceClosed);
                sh.Faulted += new EventHandler(Program.ServiceFaulted);
                sh.Closing += new EventHandler(Program.ServiceClosing);
                System.Console.WriteLine("Server active on " + server + " port " + nport.ToString());
                System.Console.WriteLine("DbCapComms Version: " + Application.ProductVersion);
                System.Console.WriteLine("Using WCF Channel");
                System.Console.ReadLine();
                sh.Close();
            }

            try
            {
                DbLoginIf.StopIF();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("DbLogin StopIF Failed. " + ex.Message);
            }
        }

        /// <summary>
        /// Reports a WCF host that has entered the faulted state; it does nothing else.
        /// </summary>
        static void ServiceFaulted(object sender, EventArgs e)
        {
            System.Console.WriteLine("DbCapComms service host in fault state");
        }
        static void ServiceClosed(object sender, EventArgs e)
        {
            System.Console.WriteLine("DbCapComms service host closed");
        }
        static void ServiceClosing(object sender, EventArgs e)
        {
            System.Console.WriteLine("DbCapComms service host closing");
        }

        /// <summary>
        /// Sets the client size and wires the empty Program_Load handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Program
            // 
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Name = "Program";
            this.Load += new System.EventHandler(this.Program_Load);
            this.ResumeLayout(false);

        }

        private void Program_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// These LifetimeServices values are process-wide lease defaults: a 365-day initial lease,
        /// a 3-second poll interval, a 2-second renewal on each call and a 1-second sponsor
        /// timeout.
        /// </summary>
        static bool ServerRemoting(int port, ref string strerrmsg)
        {
            LifetimeServices.LeaseTime = TimeSpan.FromDays(365);
            LifetimeServices.LeaseManagerPollTime = TimeSpan.FromSeconds(3);
            LifetimeServices.RenewOnCallTime = TimeSpan.FromSeconds(2);
            LifetimeServices.SponsorshipTimeout = TimeSpan.FromSeconds(1);

            try
            {
                // Listens on the given TCP port on every interface. An error such as a port
                // already in use is caught and returned as the full exception text.
                TcpChannel channel = new TcpChannel(port);
                ChannelServices.RegisterChannel(channel, false);
                // Register the server object
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(DbCapClassFactory), "DbCaptureClientURI", WellKnownObjectMode.SingleCall);
                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = ex.ToString();
                return false;
            }
        }
    }

    /// <summary>
    /// Static helpers that append timestamped lines to log files.
    /// </summary>
    public class LogFile
    {
        /// <summary>
        /// Returns false only when no temp file name is available. The result of WriteEvent is
        /// ignored, so a failed append still returns true.
        /// </summary>
        public static bool WriteEventToTempFile(string fileprefix, string foldertitle, string msg)
        {
            string filename = DbCapCommon.FileHandler.GetTempFileName(fileprefix, ".log", foldertitle);
            if (filename == null)
            {
                Console.WriteLine("Unable to write to " + fileprefix + ".log");
                return false;
            }
            LogFile.WriteEvent(filename, msg);
            return true;
        }

        /// <summary>
        /// Each line is the local short date, the long time and the message, ending in CRLF, in the
        /// current culture's formats. AppendAllText creates the file if it is missing. Errors are
        /// printed to the console and returned as false instead of being thrown.
        /// </summary>
        public static bool WriteEvent(string FileName, string msg)
        {
            System.DateTime dt = System.DateTime.Now;
            string datestr = dt.ToShortDateString();
            string timestr = dt.ToLongTimeString();
            try
            {
                string s;
                s = datestr + " " + timestr + " " + msg + "\r\n";
                System.IO.File.AppendAllText(FileName, s);
                return true;
            }
            catch (System.Exception e)
            {
                string s = "Error writing to log file " + FileName + "\n" + e.Message;
                System.Console.WriteLine(s);
                return false;
            }
        }
    }
}
