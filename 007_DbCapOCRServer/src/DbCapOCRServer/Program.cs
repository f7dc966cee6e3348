/*
 * Entry point that installs or removes the Windows service, runs the server as a console process
 * under -debug, or otherwise hands control to the service host. SetServiceParameters runs first in
 * every case, so the service name, account and description are known before any of these paths.
 * InitialiseServer reads app settings into the static fields, checks the directories and profiles,
 * sets up TLS, and picks a worker count from the OCR license, the host processor count and
 * NumberOfCores. SpawnProcessors then copies those fields into one DocProcessor per worker and
 * starts each thread, so it must run after InitialiseServer, because m_numthreads stays 0 until
 * then. In debug mode Ctrl+C raises Globals.gbterminateapp, and Main joins every processor thread
 * before auditing the stop.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.ServiceProcess;

using System.IO;
using System.Configuration;
using System.Threading;

using V1ServiceMgr;
using DbCaptureLib;
using QuaneRo;
using FREngine;
using DbCapCommon;
using OCRData;
using DbAuditDLL;

namespace DbCapOCRServer
{
    internal class Program
    {
        /// <summary>
        /// Stays true unless ProfileShare is set to FALSE (any case) or 0.
        /// </summary>
        private static bool m_profileshare = true;
        /// <summary>
        /// Default of 10; InitialiseServer accepts an IdleTime setting only in the range 1 to 10.
        /// </summary>
        private static int m_idletime = 10;
        private static string m_databaseconnection = "";
        private static string m_queuedir = "";
        private static string m_profiledir = "";
        private static string m_templatedir = "";
        /// <summary>
        /// Any integer parsed from MaxDocsInBatchCapture replaces this default, with no range
        /// check.
        /// </summary>
        private static int m_maxdocsinbatchcapture = 2;
        /// <summary>
        /// Set by InitialiseServer; if it is still 0, SpawnProcessors creates an empty array and
        /// starts no threads.
        /// </summary>
        private static int m_numthreads = 0;
        /// <summary>
        /// Holds the base names of the *.dbcp files in the profile directory; every processor is
        /// given this same list instance.
        /// </summary>
        private static List<string> m_profilenames = new List<string>();

        /// <summary>
        /// Created once from the profile directory, used for the license core lookup, and shared by
        /// all processors.
        /// </summary>
        private static LicenseAlerter m_LicenseAlerter = null;

        /// <summary>
        /// Set from DisableCertificateVerification; when true, InitialiseServer installs a relaxed
        /// certificate callback for the whole process.
        /// </summary>
        private static bool m_allowselfsigned = false;

        /// <summary>
        /// Returns the first argument equal to name as typed, or null when none matches, and blanks
        /// that entry in the caller's array so later NextArg scans skip it; matching ignores case
        /// unless bcasesensitive is true.
        /// </summary>
        private static string GetSingleIdSwitch(string[] args, string name, bool bcasesensitive)
        {
            string value = "";
            string valueupper = "";
            string nameupper = "";
            for (int i = 0; i < args.Length; i++)
            {
                value = args[i];
                if (!bcasesensitive)
                {
                    valueupper = value.ToUpper();
                    nameupper = name.ToUpper();
                }
                else
                {
                    nameupper = name;
                    valueupper = value;
                }
                if (nameupper == valueupper)
                {
                    // The array keeps its length; the switch is emptied in place rather than
                    // removed.
                    args[i] = "";
                    return value;
                }
            }
            return null;
        }

        //Retrieve first string that is not a switch i.e. does not start with -, and no switch can have a space in between it
        private static string GetNoneIdSwitch(ref string[] args)
        {
            int i = 0;
            int j = 0;
            foreach (string value in args)
            {
                // Only these four switches are excluded, so any other non-empty entry, with or
                // without a leading dash, is returned.
                if (!string.IsNullOrEmpty(value) && value.ToUpper() != "-DEBUG" &&
                    value.ToUpper() != "-INSTALL" &&
                    value.ToUpper() != "-REMOVE" &&
                    value.ToUpper() != "-LOGLEVEL")
                {
                    // Builds a copy one element shorter without the match, so
                    // {"-debug","Title","x"} becomes {"-debug","x"} and "Title" is returned; the
                    // ref parameter hands the new array back.
                    string[] argstemp = new string[args.Length - 1];
                    for (j = 0; j < i; j++)
                    {
                        argstemp[j] = args[j];
                    }

                    for (j = i + 1; j < args.Length; j++)
                    {
                        argstemp[j - 1] = args[j];
                    }
                    args = argstemp;
                    return value;
                }
                i++;
            }
            return null;
        }

        /// <summary>
        /// Only the -loglevel value is read; it stays null when not given, which
        /// PostInstallOperations treats as nothing to save.
        /// </summary>
        private static void GetParameters(ref string[] args, ref string strloglevel)
        {
            strloglevel = CommandLine.GetSwitch("-loglevel", args, false);
        }

        /// <summary>
        /// Writes displayname and loglevel under the service's Settings registry key, skipping any
        /// null value; the first failed write sets strerrmsg and returns false.
        /// </summary>
        private static bool PostInstallOperations(string[] args, string servicename, 
                                                  string strdisplayname, string strloglevel, 
                                                  ref string strerrmsg)
        {
            string subkey = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + servicename + @"\Settings\";
            if (strdisplayname != null && !QuaneRo.RegEdit.SaveSetting(subkey, "displayname", strdisplayname))
            {
                strerrmsg = "Failed to record service details in registry, administrator rights required";
                return false;
            }
            if (strloglevel != null && !QuaneRo.RegEdit.SaveSetting(subkey, "loglevel", strloglevel))
            {
                strerrmsg = "Failed to record service details in registry, administrator rights required";
                return false;
            }
            return true;
        }

        private static void InstallService(string[] args)
        {
            string strerrormsg = "";
            string strloglevel = null;
            GetParameters(ref args, ref strloglevel);
            // Registry settings are written only when ServiceGlobals.InstallService returns a
            // positive value; a failed write is only printed to the console.
            if (ServiceGlobals.InstallService(args) > 0 &&
                !PostInstallOperations(args, ServiceGlobals.ServiceName, 
                                       ServiceGlobals.DisplayName, strloglevel, ref strerrormsg))
            {
                System.Console.WriteLine(strerrormsg);
            }
        }

        private static void RemoveService(string[] args)
        {
            ServiceGlobals.RemoveService(args);
        }
        /// <summary>
        /// Returns and blanks the first non-empty argument, or an empty string. For "-install",
        /// "OCR A", the -install entry is already blanked, so this yields "OCR A" as the display
        /// name.
        /// </summary>
        private static string NextArg(string[] args)
        {
            string arg = "";
            for (int i = 0; i < args.Length; i++)
            {
                if (!string.IsNullOrEmpty(args[i]))
                {
                    arg = args[i];
                    args[i] = "";
                    return arg;
                }
            }
            return "";
        }
        static void Main(string[] args)
        {
            ServiceGlobals.AppName = "DbCapOCRServer";
            
            // The service name derived here is needed by the install, remove and service-host
            // paths alike.
            if (!SetServiceParameters(args))
            {
                return;
            }

            // The switches are tested in this order, so -install wins over -remove and -debug when
            // several are given.
            if (GetSingleIdSwitch(args, "-install", false) != null)
            {
                ServiceGlobals.DisplayName = "DbCapture OCR Server";
                string title = NextArg(args);
                if (!string.IsNullOrEmpty(title))
                {
                    ServiceGlobals.DisplayName = title;
                }
                InstallService(args);
                return;
            }
            if (GetSingleIdSwitch(args, "-remove", false) != null)
            {
                RemoveService(args);
                return;
            }
            int i;
            if (GetSingleIdSwitch(args, "-debug", false) != null)
            {
                // In debug mode the log level comes from the command line instead of the registry
                // value stored at install.
                Globals.gbloglevel = CommandLine.GetSwitch("-loglevel", args, false);
                Console.TreatControlCAsInput = false;
                // Cancelling the event keeps the process alive after Ctrl+C, so Main can still
                // join the processor threads and audit the stop.
                Console.CancelKeyPress += new ConsoleCancelEventHandler(delegate(Object s, ConsoleCancelEventArgs ev)
                {
                    ev.Cancel = true;         // cancel termination
                    //Terminates the service
                    Globals.gbterminateapp = true;
                    return;
                }
                );

                // The start event is audited before initialisation; if InitialiseServer fails,
                // Main returns with no matching stop event.
                DbAuditHelper.ConnectAuditServer();
                DbAuditHelper.AuditEvent(DbAuditServer.MessageType.Control, DateTime.Now, "DbCapture", null, null, AuditClient.ActionTypes.SoftwareStart, null, null, null, "DbCapOCRServer, DbAudit logging started", null, null);

                if (!InitialiseServer())
                {
                    return;
                }
                SpawnProcessors();

                //Wait for processors to exit
                for (i = 0; i < Globals.gbprocessors.Length; i++)
                {
                    // Joins run in array order, so a thread that finishes early is logged only
                    // once every thread before it has ended.
                    Globals.gbprocessors[i].ThdProcessor.Join();
                    Globals.LogMessage("Terminating " + Globals.gbprocessors[i].ThdProcessor.Name);
                }

                DbAuditHelper.AuditEvent(DbAuditServer.MessageType.Control, DateTime.Now, "DbCapture", null, null, AuditClient.ActionTypes.SoftwareStop, null, null, null, "DbCapOCRServer, DbAudit logging stopped", null, null);
                return;
            }
            // Without -install, -remove or -debug, the process runs under the service control
            // manager with one Service1 instance.
            ServiceBase[] ServicesToRun = new ServiceBase[] 
                                            { 
                                                new Service1() 
                                            };
            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Reads -name, -desc, -user and -pass, and takes the default service name from the
        /// executable's base name. Each value overrides the default only when non-empty, and the
        /// password is applied only when a user account is also given. Returns false only when the
        /// module path cannot be read.
        /// </summary>
        public static bool SetServiceParameters(string[] args)
        {
            string name = CommandLine.GetSwitch("-name", args, true);
            string description = CommandLine.GetSwitch("-desc", args, true);
            string useraccount = CommandLine.GetSwitch("-user", args, true);
            string password = CommandLine.GetSwitch("-pass", args, true);

            //Retrieve path to executable
            StringBuilder szBuffer = new StringBuilder(256);
            // A module handle of 0 asks Windows for the running executable's path, with the buffer
            // limited to 256 characters; a return value of 0 means the call failed.
            if (Win32if.GetModuleFileNameA(0, szBuffer, 256) == 0)
            {
                Console.WriteLine("Unable to access file name for service");
                return false;
            }
            ServiceGlobals.FileName = szBuffer.ToString();
            ServiceNameFromFile(ServiceGlobals.FileName, ref ServiceGlobals.ExeName);
            ServiceGlobals.ServiceName = ServiceGlobals.ExeName;
            if (!String.IsNullOrEmpty(name))
            {
                ServiceGlobals.ServiceName = name;
            }
            if (!String.IsNullOrEmpty(useraccount))
            {
                ServiceGlobals.UserName = useraccount;
                if (!String.IsNullOrEmpty(password))
                {
                    ServiceGlobals.Password = password;
                }
            }
            if (!String.IsNullOrEmpty(description))
            {
                ServiceGlobals.Description = description;
            }
            return true;
        }


        /// <summary>
        /// Strips the directory and the last extension, so "C:\svc\DbCapOCRServer.exe" gives
        /// "DbCapOCRServer"; a name without a dot is kept whole.
        /// </summary>
        public static void ServiceNameFromFile(string filename, ref string servicename)
        {
            int i = 0;
            i = filename.LastIndexOf(Path.DirectorySeparatorChar);

            string basefile = "";
            string tempfile = filename;
            if (i >= 0 && i < filename.Length)
            {
                tempfile = filename.Substring(i + 1);
            }
            basefile = tempfile;

            i = basefile.LastIndexOf(".");
            if (i >= 0 && i < filename.Length)
            {
                basefile = tempfile.Substring(0, i);
            }
            servicename = basefile;

        }

        /// <summary>
        /// Loads and validates configuration, then sizes the worker pool. It returns false after
        /// logging the first missing setting, missing directory, empty profile set or license error
        /// it meets. The settings are kept in the static fields for SpawnProcessors.
        /// </summary>
        public static bool InitialiseServer()
        {
            int number = -1;
            string strnumbercores = "";
            int cores = 0;

            int numbercores = -1;
            string temp = "";

            m_databaseconnection = ConfigurationManager.AppSettings["DatabaseConnection"];
            m_queuedir = ConfigurationManager.AppSettings["QueueDir"];
            m_profiledir = ConfigurationManager.AppSettings["ProfileDir"];
            m_templatedir = ConfigurationManager.AppSettings["TemplateDir"];
            // numbercores serves only as the parse target for each integer setting; its value is
            // overwritten by every TryParse call.
            temp = ConfigurationManager.AppSettings["MaxDocsInBatchCapture"];
            if (!String.IsNullOrEmpty(temp))
            {
                if (Int32.TryParse(temp, out numbercores))
                {
                    m_maxdocsinbatchcapture = numbercores;
                }
            }
            temp = ConfigurationManager.AppSettings["IdleTime"];
            if (!String.IsNullOrEmpty(temp))
            {
                // A value such as 30 passes TryParse but fails the range check, so the default of
                // 10 is kept.
                if (Int32.TryParse(temp, out numbercores) && numbercores >= 1 && numbercores <= 10)
                {
                    m_idletime = numbercores;
                }
            }

            temp = ConfigurationManager.AppSettings["ProfileShare"];
            if (!String.IsNullOrEmpty(temp))
            {
                if (temp.ToUpper() == "TRUE" || temp == "1")
                {
                    m_profileshare = true;
                }
                else if (temp.ToUpper() == "FALSE" || temp == "0")
                {
                    m_profileshare = false;
                }
            }

            try
            {
                // A failure to resolve the application directory is ignored and does not stop
                // startup.
                Globals.gbappdirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                DbCapCommon.Globals.AppendTrailingDirSeparators(ref Globals.gbappdirectory);
            }
            catch { }
            if (string.IsNullOrEmpty(m_databaseconnection))
            {
                Globals.LogMessage("Database connection has string has not been provided");
                return false;
            }

            if (string.IsNullOrEmpty(m_queuedir))
            {
                Globals.LogMessage("Queue directory string has not been provided");
                return false;
            }
            else if (string.IsNullOrEmpty(m_profiledir))
            {
                Globals.LogMessage("Profile directory string has not been provided");
                return false;
            }
            else if (string.IsNullOrEmpty(m_templatedir))
            {
                Globals.LogMessage("Template directory string has not been provided");
                return false;
            }
            // Separators are appended only after the emptiness checks, so the directories handed
            // to processors end with a separator.
            DbCapCommon.Globals.AppendTrailingDirSeparators(ref m_queuedir);
            DbCapCommon.Globals.AppendTrailingDirSeparators(ref m_profiledir);
            DbCapCommon.Globals.AppendTrailingDirSeparators(ref m_templatedir);

            if (!Directory.Exists(m_queuedir))
            {
                Globals.LogMessage("Cannot access queue directory");
                return false;
            }
            else if (!Directory.Exists(m_profiledir))
            {
                Globals.LogMessage("Cannot access profile directory");
                return false;
            }
            else if (!Directory.Exists(m_templatedir))
            {
                Globals.LogMessage("Cannot access template directory");
                return false;
            }

            try
            {
                // Errors while listing profiles are swallowed; the count check below then reports
                // the empty result.
                string[] profiles = Directory.GetFiles(m_profiledir, "*.dbcp");
                foreach (string profile in profiles)
                {
                    m_profilenames.Add(Path.GetFileNameWithoutExtension(profile));
                }
            }
            catch { }

            // At least one .dbcp profile is required to start.
            if (m_profilenames.Count == 0)
            {
                Globals.LogMessage("No profiles have been found in the profile system directory.");
                return false;
            }

            //Get certificate properties
            temp = ConfigurationManager.AppSettings["DisableCertificateVerification"];
            if (!String.IsNullOrEmpty(temp))
            {
                if (temp.ToUpper() == "TRUE" || temp == "1")
                {
                    m_allowselfsigned = true;
                }
                else if (temp.ToUpper() == "FALSE" || temp == "0")
                {
                    m_allowselfsigned = false;
                }
            }

            if (m_allowselfsigned)
            {
                // Accepts certificates with no errors or with only chain errors, such as
                // self-signed ones; name mismatches and missing certificates are still rejected.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    ((sender, certificate, chain, sslPolicyErrors) =>
                        sslPolicyErrors == System.Net.Security.SslPolicyErrors.None ||
                        sslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors);
                Globals.LogMessage("Disabling certificate checking.");
            }

            // try to enable other TLS versions
            try
            {
                    // OR adds TLS 1.1 and 1.2 to the protocols already enabled instead of
                    // replacing them; an exception is logged and startup continues.
                    System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11;
                    System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            }
            catch (Exception ex)
            {
                Globals.LogMessage("Failed to add TLS 1.2 as security protocol: " + ex.Message);
            }

            m_LicenseAlerter = new LicenseAlerter(m_profiledir);

            // The result is read as a core limit when positive, no limit when 0, and an error when
            // negative; an error ends initialisation.
            cores = DocProcessor.LoadEngineForLicensedCoreCount(m_LicenseAlerter);

            if (cores > 0)
            {
                Globals.LogMessage("Number of cores allowed " + cores);
            }
            else if (cores == 0)
            {
                Globals.LogMessage("ABBYY Finereader licensed to run with unlimited cores");
            }
            else
            {
                Globals.LogMessage("Error retrieving license");
                return false;
            }

            int hostmaxnumberprocessors = 0;

            int envnumbereprocessors = System.Environment.ProcessorCount;
            Globals.LogMessage("Environment ProcessorCount=" + envnumbereprocessors);
            // The host limit is one less than the processor count, with a floor of 1: 8 processors
            // give 7, and 1 gives 1.
            if (envnumbereprocessors == 1)
            {
                hostmaxnumberprocessors = 1;
            }
            else
            {
                // leave one core for other system stuff
                hostmaxnumberprocessors = envnumbereprocessors - 1; 
            }

            int maxnumberprocessors = 0;
            int configuredcores = 0;

            if (cores > 0)
            {
                maxnumberprocessors = cores;
            }
            else if (cores == 0)
            {
                // With no licensed core limit, this ceiling is large enough that the host or
                // configured count decides.
                maxnumberprocessors = 999999;
            }
            else if (cores < 0)
            {
                maxnumberprocessors = 2;
            }

            strnumbercores = ConfigurationManager.AppSettings["NumberOfCores"];
            // A negative NumberOfCores counts down from the processor count, so -2 on 8 processors
            // gives 6. Results of 0 or below, or above 64, fall back to the default, as does a
            // missing or unparsable value.
            if (Int32.TryParse(strnumbercores, out numbercores))
            {
                if (numbercores < 0)
                {
                    configuredcores = envnumbereprocessors + numbercores;
                }
                else
                {
                    configuredcores = numbercores;
                }
                if (configuredcores <= 0)
                {
                    configuredcores = 0;
                    Globals.LogMessage("Incorrect number of cores configuration property, using default number of cores");
                }
                else if (configuredcores < 1 || configuredcores > 64)
                {
                    configuredcores = 0;
                    Globals.LogMessage("Number of cores falls outside allowed range, using default number of cores");
                }
            }

            // By default the smaller of the license and host limits is used: a 4-core license on 8
            // processors gives min(4, 7) = 4.
            if (configuredcores == 0)
            {
                
                if (maxnumberprocessors < hostmaxnumberprocessors)
                {
                    number = maxnumberprocessors;
                }
                else
                {
                    number = hostmaxnumberprocessors;
                }
            }
            else if (configuredcores > maxnumberprocessors)
            {
                Globals.LogMessage("Configured number of processing threads exceeds license limit, using number of cores specified by ABBYY.");
                number = maxnumberprocessors;
            }
            else
            {
                number = configuredcores;
            }

            m_numthreads = number;

            Globals.LogMessage("Number of cores created=" + number);
            return true;
        }

        public static void SpawnProcessors()
        {
            // Creates one DocProcessor per worker, named "FR Instance:1" upward, all given the
            // same settings, profile list and license alerter.
            Globals.gbprocessors = new DocProcessor[m_numthreads];
            for (int i = 0; i < Globals.gbprocessors.Length; i++)
            {
                Globals.gbprocessors[i] = new DocProcessor("FR Instance:" + (i + 1));
                Globals.gbprocessors[i].DatabaseConnection = m_databaseconnection;
                Globals.gbprocessors[i].IdleTime = m_idletime;
                Globals.gbprocessors[i].MaxDocsInBatchCapture = m_maxdocsinbatchcapture;
                Globals.gbprocessors[i].ProfileDir = m_profiledir;
                Globals.gbprocessors[i].QueueDir = m_queuedir;
                Globals.gbprocessors[i].TemplateDir = m_templatedir;
                Globals.gbprocessors[i].ProfileNames = m_profilenames;
                Globals.gbprocessors[i].ProfileShare = m_profileshare;
                Globals.gbprocessors[i].m_LicenseAlerter = m_LicenseAlerter;
                Globals.LogMessage("Starting " + Globals.gbprocessors[i].ThdProcessor.Name);
                Globals.gbprocessors[i].ThdProcessor.Start();
                // Each start is followed by a 500 ms pause, so starting n threads takes about n/2
                // seconds.
                Thread.Sleep(500);
            }
        }
    }
}
