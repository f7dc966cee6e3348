/*
 * Runs a command-line tool that applies one of six commands (deposit, accept, delete, query,
 * validate, reprocess) to a document capture server. Main parses the arguments into the static
 * fields, opens a session with the login server through DbLoginCmdClient, optionally asks that
 * server for the capture server's name and port, and then hands control to DbCaptureProcess.
 * DbCaptureProcess connects to the capture server over TCP, HTTP or HTTPS, initialises the engine,
 * checks the licence, sets the logon token and selects the profile before it dispatches the
 * command. The static fields are the only state the steps share, so each step depends on earlier
 * steps having filled them: the server version, the access level and the database flag are all set
 * during connection and read later. The login session is logged off and disconnected only after
 * the whole command has run.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Schema;
using DbCapCommon;


namespace DbCapUtil
{
    class Program
    {
        /// <summary>
        /// Command chosen by GetCommand; CMD_UNKNOWN is the zero value and stays the result when no
        /// keyword is found in the arguments.
        /// </summary>
        enum DbCapUtilCommand
        {
            CMD_UNKNOWN,
            CMD_DEPOSIT,
            CMD_ACCEPT,
            CMD_DELETE,
            CMD_QUERY,
            CMD_VALIDATE,
            CMD_REPROCESS
        }
        /// <summary>
        /// Deposit file kinds accepted by -y. The numeric value of the chosen member is passed to
        /// TryAddQueueEntryEx as the deposit type, so with the declared order DT_DL is 1, DT_PDF 2,
        /// DT_TIF 3 and DT_JPG 4; reordering the members changes what is sent.
        /// </summary>
        enum DepositTypes
        {
            DT_UNKNOWN,
            DT_DL,
            DT_PDF,
            DT_TIF,
            DT_JPG
        }
        /// <summary>
        /// Licence details filled by LicenceValidation during GetServerConnection;
        /// m_autodepositsupport arrives through the pdfsupport parameter and later decides whether
        /// DEPOSIT may run.
        /// </summary>
        static string m_licensenumber = "";
        static string m_companyname = "";
        static bool m_linelevelenabled = false;
        static bool m_autodepositsupport = false;
        /// <summary>
        /// Server version reported by the connect call; values of 104 and 107 or above select the
        /// newer engine, delete, accept and logon-token overloads.
        /// </summary>
        static int m_version = 0;
		/// <summary>
		/// Set by TryEngineInitEx on servers of version 104 or higher, and read by QueryQueue to
		/// choose between GetSQLServerData and GetData, so it is only meaningful after EngineInit
		/// has run.
		/// </summary>
		static bool m_usedbase = false;

        /// <summary>
        /// Created on first use in DbCaptureProcess and filled from the selected profile data;
        /// QueryQueue passes it to the SQL Server query path.
        /// </summary>
        static admProfile m_profile = null;
        static string m_profilename = "";

        /// <summary>
        /// Login server address and port, read from the registry with defaults of localhost and
        /// 32000; ValidateSessionParameters overwrites them with -s and -o when a -l tag is given,
        /// which must happen before Main connects.
        /// </summary>
        static string m_dbliserver = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin", "ServerName", "localhost");
        static string m_dbliport = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin", "ServerPort", "32000");
        static uint m_cal = 66048u;
        static uint m_key = 33024u;

        /// <summary>
        /// Raw -l value; when it is set, InterpretTagData splits it into m_environment and
        /// m_dblitag, and Main then looks up the capture server from them.
        /// </summary>
        static string m_dbliservertag = null;
        static string m_dblitag = null;
        /// <summary>
        /// Capture server name and port taken from -s and -o, or replaced in Main by the result of
        /// FindServer when a -l tag is used; m_nserverport is the parsed form that the connect call
        /// receives.
        /// </summary>
        static string m_servername = null;
        static string m_serverport = null;
        static int m_nserverport = 0;
        static string m_username = null;
        static string m_password = null;
        static string m_environment = null;
        
        // dblogin sid 
        static string m_sid = null;

        /// <summary>
        /// Profile names from -dbcp and -dbcs, with their file extensions stripped by GetDbcpName
        /// and GetDbcsName.
        /// </summary>
        static string m_dbcpname = null;
        static string m_dbcsname = null;
        /// <summary>
        /// Document ID text from -d and its parsed integer; for DEPOSIT, m_ndocid is filled with
        /// the newly allocated ID instead.
        /// </summary>
        static string m_docid = null;
        static int m_ndocid = 0;
        static string m_type = null;
        static string m_depositname = null;
        static string m_tagsname = null;
        static string m_message = null;
        static string m_filepassword = null;
        /// <summary>
        /// Set when -i is present; it makes a successful deposit print the new document ID.
        /// </summary>
        static bool m_showID = false;
        static string m_applylocale = null;
        /// <summary>
        /// -applylocale counts as on only for the text 1 or TRUE in any case; any other value or
        /// absence leaves it off.
        /// </summary>
        static bool m_bapplylocale = false;
        /// <summary>
        /// Query output mode; it stays STATE unless -qryout gives a non-empty value, so QueryQueue
        /// never sees null here.
        /// </summary>
        static string m_qryouttype = "STATE";
        /// <summary>
        /// Permission flags; SetLogonToken fills them from the server on version 107 or higher, or
        /// grants full control on older servers. Accept, delete and reprocess check them before
        /// calling the server.
        /// </summary>
        static AccessLevel m_accesslevel = new AccessLevel();
        /// <summary>
        /// Each failure path prints a message and returns, and once the login session exists it
        /// disconnects first. The login server connection is made before the capture server is
        /// contacted, because the capture server lookup and the later logon token both depend on
        /// it.
        /// </summary>
        static void Main(string[] args)
        {
            string strerrmsg = "";

            if (CommandLine.HelpNeeded(args) == true)
            {
                Help();
                return;
            }

            // GetShowID and GetCommand blank out the argument they consume, so the switch parser
            // sees neither -i nor the command keyword.
            m_showID = GetShowID(args);

            DbCapUtilCommand cmd = GetCommand(args);
            if (cmd == DbCapUtilCommand.CMD_UNKNOWN)
            {
                Console.WriteLine("Command has either not been stated or is unrecognized");
                Console.WriteLine("");
                Help();
                return;
            }

            // GetSwitches fills the static fields and runs the per-command checks; each check
            // prints its own reason, so only a blank line and the help are added here.
            if (GetSwitches(cmd, args) == false)
            {
                // provided parameters are unacceptable
                Console.WriteLine("");
                Help();
                return;
            }

            // m_dbliserver and m_dbliport may already hold -s and -o values, because GetSwitches
            // overrides them when -l is given.
            if (DbLoginInterface.DbLoginCmdClient.Connect(m_dbliserver, m_dbliport, m_cal, m_key, ref strerrmsg) == false)
            {
                Console.WriteLine(strerrmsg);
                return;
            }

            // On failure the connection opened above is closed before returning, so no login
            // connection is left open.
            if (DbLoginInterface.DbLoginCmdClient.GrantSession(m_username, m_password, m_sid, ref strerrmsg) == false)
            {
                Console.WriteLine(strerrmsg);
                DbLoginInterface.DbLoginCmdClient.Disconnect(ref strerrmsg);
                return;
            }

            // All three values are set only when a valid -l tag was parsed; without -l, the -s and
            // -o values already name the capture server.
            if ((string.IsNullOrEmpty(m_dbliservertag) == false) &&
                (string.IsNullOrEmpty(m_environment) == false) &&
                (string.IsNullOrEmpty(m_dblitag) == false))
            {
                // get server name and server port from dblogin server
                string strservername = "";
                int nserverport = 0;

                // FindServer returns the host name and fills the port through the ref argument; a
                // null or empty name means no server could be allocated for the tag.
                strservername = DbLoginInterface.DbLoginIf.FindServer(m_environment, "DbCapture", m_dblitag, ref nserverport);
                if ((strservername == null) || (strservername == ""))
                {
                    Console.WriteLine("DbLogin was unable to allocate server name:port for dblogin tag " + m_dblitag);
                    DbLoginInterface.DbLoginCmdClient.Disconnect(ref strerrmsg);
                    return;
                }
                m_servername = strservername;
                m_nserverport = nserverport;
                m_serverport = nserverport.ToString();
            }

            // Runs the whole capture-server part; it opens and closes its own connection to the
            // capture server, and the login session is released afterwards.
            DbCaptureProcess(cmd);

            DbLoginInterface.DbLoginCmdClient.LogOff();
            DbLoginInterface.DbLoginCmdClient.Disconnect(ref strerrmsg);
        }
        /// <summary>
        /// Splits an environment:tag value at the first colon, defaulting the environment to Live
        /// when no colon is present. For example Test:caputil gives Test and caputil, and caputil
        /// gives Live and caputil. A colon at the start (:x) or at the end (Test:) is rejected, as
        /// is a null or empty input. With more than one colon, such as A:B:C, the tag keeps
        /// everything after the first colon (B:C).
        /// </summary>
        static bool InterpretTagData(string tagdata, ref string envname, ref string tag)
        {
            int posn = 0;

            if (string.IsNullOrEmpty(tagdata))
            {
                // should never happen
                return false;
            }

            // default to the Live environment
            envname = "Live";
            tag = tagdata;

            // see if environment is present
            posn = tagdata.IndexOf(":");
            // Rejecting a leading or trailing colon ensures that neither the environment nor the
            // tag is empty when a colon is present.
            if ((posn == 0) || (posn == (tagdata.Length - 1)))
            {
                return false;
            }
            if (posn > 0)
            {
                envname = tagdata.Substring(0, posn);
                tag = tagdata.Substring(posn + 1);

                // ignore env if no tag specified
                if (string.IsNullOrEmpty(tag))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Reads -dbcp and removes a case-insensitive .dbcp extension. For example Invoices.DbCp
        /// has length 13, and LastIndexOf finds the extension at index 8, leaving Invoices. Names
        /// shorter than six characters are kept unchanged, and so is a name starting with the
        /// extension (index 0). When the extension is missing the field may stay null.
        /// </summary>
        static void GetDbcpName(string[] args)
        {
            // get -dbcp argument

            m_dbcpname = CommandLine.GetSwitch("-dbcp", args, false);

            if (string.IsNullOrEmpty(m_dbcpname))
            {
                return;
            }

            // strip off extension, this makes all the difference

            if (m_dbcpname.Length < 6)
            {
                return;
            }

            // The search runs on an uppercased copy, so the index still applies to the original
            // text because the length does not change. Everything from the last .DBCP onward is
            // cut, including any characters that follow it.
            int ndot = m_dbcpname.ToUpper().LastIndexOf(".DBCP");
            if (ndot <= 0)
            {
                return;
            }
            m_dbcpname = m_dbcpname.Substring(0, ndot);
        }
 
        /// <summary>
        /// Works like GetDbcpName but for -dbcs with the .dbcs extension. The one difference is
        /// that a missing switch becomes an empty string instead of null, and that value is passed
        /// on to TryAddQueueEntryEx.
        /// </summary>
        static void GetDbcsName(string[] args)
        {
            // get -dbcs argument

            m_dbcsname = CommandLine.GetSwitch("-dbcs", args, false);

            if (string.IsNullOrEmpty(m_dbcsname))
            {
                // no profile name stated null result
                m_dbcsname = "";
                return;
            }

            // strip off extension .dbcs
            if (m_dbcsname.Length < 6)
            {
                return;
            }
            int ndot = m_dbcsname.ToUpper().LastIndexOf(".DBCS");
            if (ndot <= 0)
            {
                return;
            }
            m_dbcsname = m_dbcsname.Substring(0, ndot);
        }
        /// <summary>
        /// Each command branch reads the same session switches (-sid, -l, -s, -o, -u, -p) plus its
        /// own, then runs the session check followed by the command check. The first failing check
        /// prints its reason and the method returns false. The &amp;&amp; short-circuits, so when
        /// the session check fails the command-specific message never appears.
        /// </summary>
        static bool GetSwitches(DbCapUtilCommand cmd, string[] args)
        {


            // eg DbCapUtil DEPOSIT -s machine -o 31450 -u user -p password -doc .\inv2.pdf -dbcp DbCapture -y PDF -t .\inv2.tag
            if (cmd == DbCapUtilCommand.CMD_DEPOSIT)
            {
                // The file password is read from -password and later passed to TryAddQueueEntryEx
                // for protected files.
                m_filepassword = CommandLine.GetSwitch("-password", args, false);
                m_depositname = CommandLine.GetSwitch("-doc", args, false);

                GetDbcpName(args);
                GetDbcsName(args);

                m_sid = CommandLine.GetSwitch("-sid", args, true);

                // DbLogin information
                m_dbliservertag = CommandLine.GetSwitch("-l", args, true);

                m_servername = CommandLine.GetSwitch("-s", args, true);
                m_serverport = CommandLine.GetSwitch("-o", args, true);

                m_username = CommandLine.GetSwitch("-u", args, true);
                m_password = CommandLine.GetSwitch("-p", args, true);

                m_type = CommandLine.GetSwitch("-y", args, true);
                m_tagsname = CommandLine.GetSwitch("-t", args, true);
                // ValidateSessionParameters writes the parsed port straight into m_nserverport
                // through the out parameter.
                if ((ValidateSessionParameters(m_servername, m_serverport, m_dbliservertag, m_username, m_password, m_sid, out m_nserverport) == true) &&
                    (ValidateDepositParameters(m_depositname, m_type, m_dbcpname, m_dbcsname) == true))
                {
                    return true;
                }
            }

            // eg DbCapUtil ACCEPT -s machine -o 31450 -u user -p password -dbcp profile -d docid
            if (cmd == DbCapUtilCommand.CMD_ACCEPT)
            {
                GetDbcpName(args);

                m_sid = CommandLine.GetSwitch("-sid", args, true);

                // DbLogin information
                m_dbliservertag = CommandLine.GetSwitch("-l", args, true);

                m_servername = CommandLine.GetSwitch("-s", args, true);
                m_serverport = CommandLine.GetSwitch("-o", args, true);

                m_username = CommandLine.GetSwitch("-u", args, true);
                m_password = CommandLine.GetSwitch("-p", args, true);

                m_docid = CommandLine.GetSwitch("-d", args, true);

                if ((ValidateSessionParameters(m_servername, m_serverport, m_dbliservertag, m_username, m_password, m_sid, out m_nserverport) == true) &&
                    (ValidateAcceptParameters(m_docid, m_dbcpname, out m_ndocid) == true))
                {
                    return true;
                }
            }

            // eg DbCapUtil VALIDATE -s machine -o 31450 -u user -p password -dbcp profile -d docid
            if (cmd == DbCapUtilCommand.CMD_VALIDATE)
            {
                m_message = CommandLine.GetSwitch("-message", args, false);

                GetDbcpName(args);

                m_sid = CommandLine.GetSwitch("-sid", args, true);

                // DbLogin information
                m_dbliservertag = CommandLine.GetSwitch("-l", args, true);

                m_servername = CommandLine.GetSwitch("-s", args, true);
                m_serverport = CommandLine.GetSwitch("-o", args, true);

                m_username = CommandLine.GetSwitch("-u", args, true);
                m_password = CommandLine.GetSwitch("-p", args, true);

                m_docid = CommandLine.GetSwitch("-d", args, true);

                if ((ValidateSessionParameters(m_servername, m_serverport, m_dbliservertag, m_username, m_password, m_sid, out m_nserverport) == true) &&
                    (ValidateValidateParameters(m_docid, m_dbcpname, out m_ndocid) == true))
                {
                    return true;
                }
            }

            // eg DbCapUtil DELETE -s machine -o 31450 -u user -p password -dbcp profile -d docid -message "text message"
            if (cmd == DbCapUtilCommand.CMD_DELETE)
            {
                m_message = CommandLine.GetSwitch("-message", args, false);

                GetDbcpName(args);

                m_sid = CommandLine.GetSwitch("-sid", args, true);

                // DbLogin information
                m_dbliservertag = CommandLine.GetSwitch("-l", args, true);

                m_servername = CommandLine.GetSwitch("-s", args, true);
                m_serverport = CommandLine.GetSwitch("-o", args, true);

                m_username = CommandLine.GetSwitch("-u", args, true);
                m_password = CommandLine.GetSwitch("-p", args, true);

                m_docid = CommandLine.GetSwitch("-d", args, true);

                if ((ValidateSessionParameters(m_servername, m_serverport, m_dbliservertag, m_username, m_password, m_sid, out m_nserverport) == true) &&
                    (ValidateDeleteParameters(m_docid, m_dbcpname, out m_ndocid) == true))
                {
                    return true;
                }
            }

            // eg DbCapUtil QUERY -s machine -o 31450 -u user -p password -dbcp profile 
            // eg DbCapUtil QUERY -sid xxxxx -s machine -o 31450 -dbcp profile 
            // eg DbCapUtil QUERY -s machine -o 31450 -u user -p password -dbcp profile -qryout STATE
            // eg DbCapUtil QUERY -s machine -o 31450 -u user -p password -dbcp profile -qryout ALL
            if (cmd == DbCapUtilCommand.CMD_QUERY)
            {
                string strqryout;

                m_applylocale = CommandLine.GetSwitch("-applylocale", args, false);

                strqryout = CommandLine.GetSwitch("-qryout", args, false);
                GetDbcpName(args);
                m_sid = CommandLine.GetSwitch("-sid", args, true);

                // DbLogin information
                m_dbliservertag = CommandLine.GetSwitch("-l", args, true);

                m_servername = CommandLine.GetSwitch("-s", args, true);
                m_serverport = CommandLine.GetSwitch("-o", args, true);

                m_username = CommandLine.GetSwitch("-u", args, true);
                m_password = CommandLine.GetSwitch("-p", args, true);

                // For example -applylocale true and -applylocale 1 turn localisation on, while
                // -applylocale yes leaves it off.
                m_bapplylocale = !string.IsNullOrEmpty(m_applylocale) &&
                    (m_applylocale == "1" || m_applylocale.ToUpper() == "TRUE");

                // The value is stored as given; QueryQueue compares it in uppercase and treats
                // anything other than ALL as STATE.
                if (string.IsNullOrEmpty(strqryout) == false)
                {
                    // valid settings are STATE or ALL
                    m_qryouttype = strqryout;
                }

                if ((ValidateSessionParameters(m_servername, m_serverport, m_dbliservertag, m_username, m_password, m_sid, out m_nserverport) == true) &&
                    (ValidateQueryParameters(m_dbcpname) == true))
                {
                    return true;
                }
            }

            // eg DbCapUtil REPROCESS -s machine -o 31450 -u user -p password -dbcp profile -d docid
            if (cmd == DbCapUtilCommand.CMD_REPROCESS)
            {
                GetDbcpName(args);

                m_sid = CommandLine.GetSwitch("-sid", args, true);

                // DbLogin information
                m_dbliservertag = CommandLine.GetSwitch("-l", args, true);

                m_servername = CommandLine.GetSwitch("-s", args, true);
                m_serverport = CommandLine.GetSwitch("-o", args, true);

                m_username = CommandLine.GetSwitch("-u", args, true);
                m_password = CommandLine.GetSwitch("-p", args, true);

                m_docid = CommandLine.GetSwitch("-d", args, true);

                if ((ValidateSessionParameters(m_servername, m_serverport, m_dbliservertag, m_username, m_password, m_sid, out m_nserverport) == true) &&
                    (ValidateReprocessParameters(m_docid, m_dbcpname, out m_ndocid) == true))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Requires a profile name and a document ID that parses as an int. ndocid is -1 on the
        /// early failures and whatever int.TryParse leaves (0) when parsing fails. For example -d
        /// 1000 gives 1000, while -d 10a0 prints Invalid document ID.
        /// </summary>
        static bool ValidateValidateParameters(string strdocid, string strdbcpname, out int ndocid)
        {
            ndocid = -1;

            if (string.IsNullOrEmpty(m_dbcpname))
            {
                Console.WriteLine("Missing profile (dbcp)");
                return false;
            }

            if (string.IsNullOrEmpty(strdocid))
            {
                Console.WriteLine("Missing document ID");
                return false;
            }
            if (int.TryParse(strdocid, out ndocid) == false)
            {
                Console.WriteLine("Invalid document ID");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the same profile and document ID checks as the validate command; the REPROCESS
        /// branch of GetSwitches uses it.
        /// </summary>
        static bool ValidateReprocessParameters(string strdocid, string strdbcpname, out int ndocid)
        {
            ndocid = -1;

            if (string.IsNullOrEmpty(m_dbcpname))
            {
                Console.WriteLine("Missing profile (dbcp)");
                return false;
            }

            if (string.IsNullOrEmpty(strdocid))
            {
                Console.WriteLine("Missing document ID");
                return false;
            }
            if (int.TryParse(strdocid, out ndocid) == false)
            {
                Console.WriteLine("Invalid document ID");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Applies the same profile and document ID checks; the DELETE branch of GetSwitches uses
        /// it. The -message text is not checked here and may be null.
        /// </summary>
        static bool ValidateDeleteParameters(string strdocid, string strdbcpname, out int ndocid)
        {
            ndocid = -1;

            if (string.IsNullOrEmpty(m_dbcpname))
            {
                Console.WriteLine("Missing profile (dbcp)");
                return false;
            }

            if (string.IsNullOrEmpty(strdocid))
            {
                Console.WriteLine("Missing document ID");
                return false;
            }
            if (int.TryParse(strdocid, out ndocid) == false)
            {
                Console.WriteLine("Invalid document ID");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Applies the same profile and document ID checks; the ACCEPT branch of GetSwitches uses
        /// it.
        /// </summary>
        static bool ValidateAcceptParameters(string strdocid, string strdbcpname, out int ndocid)
        {
            ndocid = -1;

            if (string.IsNullOrEmpty(m_dbcpname))
            {
                Console.WriteLine("Missing profile (dbcp)");
                return false;
            }

            if (string.IsNullOrEmpty(strdocid))
            {
                Console.WriteLine("Missing document ID");
                return false;
            }
            if (int.TryParse(strdocid, out ndocid) == false)
            {
                Console.WriteLine("Invalid document ID");
                return false;
            }

            return true;
        }

        /// <summary>
        /// QUERY needs only a profile name, since it lists the whole queue instead of acting on one
        /// document.
        /// </summary>
        static bool ValidateQueryParameters(string dbcpname)
        {   
            if (string.IsNullOrEmpty(dbcpname))
            {
                Console.WriteLine("Missing profile (dbcp)");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Checks run in a fixed order (file, type, profile, then known type), so only the first
        /// missing item is reported. The file's existence is checked later, in DepositDocument.
        /// </summary>
        static bool ValidateDepositParameters(string strdepositname, string strdeposittype, string dbcpprofile, string dbcsprofile)
        {
            if (string.IsNullOrEmpty(strdepositname))
            {
                Console.WriteLine("Missing document deposit file");
                return false;
            }

            if (string.IsNullOrEmpty(strdeposittype))
            {
                Console.WriteLine("Missing document type");
                return false;
            }

            if (string.IsNullOrEmpty(dbcpprofile))
            {
                Console.WriteLine("Missing profile (dbcp)");
                return false;
            }

            if (GetDepositType(strdeposittype) == DepositTypes.DT_UNKNOWN)
            {
                Console.WriteLine("Unknown deposit type specified");
                return false;
            }

            // dbcp profile name and dbcs profile name is not validated here, only by the engine
            return true;
        }
        /// <summary>
        /// Maps the -y text to DepositTypes without regard to case, so pdf, Pdf and PDF all give
        /// DT_PDF. Null, empty or any other text gives DT_UNKNOWN.
        /// </summary>
        static DepositTypes GetDepositType(string strtype)
        {
            if (string.IsNullOrEmpty(strtype))
            {
                return DepositTypes.DT_UNKNOWN;
            }
            if (strtype.ToUpper() == "PDF")
            {
                return DepositTypes.DT_PDF;
            }
            if (strtype.ToUpper() == "DL")
            {
                return DepositTypes.DT_DL;
            }
            if (strtype.ToUpper() == "TIF")
            {
                return DepositTypes.DT_TIF;
            }
            if (strtype.ToUpper() == "JPG")
            {
                return DepositTypes.DT_JPG;
            }
            return DepositTypes.DT_UNKNOWN;
        }
        /// <summary>
        /// Without a -l tag, -s and -o must name the capture server and the port must parse as an
        /// int; for example -o 31450 gives 31450, while -o abc is rejected. With a tag, -s and -o
        /// are optional overrides of the login server address and nserverport stays 0 until Main
        /// fills it from FindServer. In both cases a user name and password are required unless a
        /// sid was supplied.
        /// </summary>
        static bool ValidateSessionParameters(string servername, string serverport, string dblitag, string username, string password, string sid, out int nserverport)
        {

            nserverport = 0;

            if (string.IsNullOrEmpty(dblitag))
            {
                // dblogin tag not specified

                if (string.IsNullOrEmpty(servername))
                {
                    Console.WriteLine("Missing server name");
                    return false;
                }

                if (string.IsNullOrEmpty(serverport))
                {
                    Console.WriteLine("Missing server port");
                    return false;
                }

                if (int.TryParse(serverport, out nserverport) == false)
                {
                    Console.WriteLine("Illegal port specification.");
                    return false;
                }
            }
            else
            {
                // dblogin tag set

                // Use -s and -o switches to connect to load dblogin server
                // this is not so nice but consistent with other capture utilities
                if (string.IsNullOrEmpty(servername) == false)
                {
                    m_dbliserver = servername;
                }
                if (string.IsNullOrEmpty(serverport) == false)
                {
                    m_dbliport = serverport;
                }

                // Fills m_environment and m_dblitag as a side effect; Main relies on both being
                // set to start the server lookup.
                if (InterpretTagData(m_dbliservertag, ref m_environment, ref m_dblitag) == false)
                {
                    Console.WriteLine("Invalid syntax for dblogin tag " + m_dbliservertag);
                    return false;
                }
            }


            // username and password are only required when no sid is given
            if (sid == null)
            {
	            if (string.IsNullOrEmpty(username))
	            {
	                Console.WriteLine("Missing user name");
	                return false;
	            }

	            if (string.IsNullOrEmpty(password))
	            {
	                Console.WriteLine("Missing password");
	                return false;
	            }
			}
            return true;
        }
        /// <summary>
        /// The three permission helpers share one rule: read-only access blocks every one of them,
        /// and otherwise the matching flag decides.
        /// </summary>
        static bool ReprocessAllowedInAccessLevel()
        {
            return ((m_accesslevel.ReadOnlyAccess == false) &&
                     m_accesslevel.ReprocessDocument);
        }
        static bool AcceptAllowedInAccessLevel()
        {
            return ((m_accesslevel.ReadOnlyAccess == false) &&
                     m_accesslevel.AcceptDocument);
        }
        static bool DeleteAllowedInAccessLevel()
        {
            return((m_accesslevel.ReadOnlyAccess == false) &&
                     m_accesslevel.DeleteDocument);
        }
        /// <summary>
        /// Validation does no access-level check; the result and any error text come straight from
        /// TryValidateDocument.
        /// </summary>
        static bool ValidateDocument(object session, int docid, ref string strerrmsg)
        {
            bool rt = false;
            rt = ClientIf.TryValidateDocument(session, docid, 0, ref strerrmsg);
            if (rt == false)
            {
                return false;
            }
            return true;
        }
        static bool ReprocessDocument(object session, int docid, ref string strerrmsg)
        {
            bool rt = false;
            // The reprocess call takes a list of pairs of document ID and a second value; this
            // tool always sends one pair, with 0 as the second value.
            List<string[]> objdocids = new List<string[]>() { new string[] { docid.ToString(), "0" } };


            if (ReprocessAllowedInAccessLevel() == false)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            rt = ClientIf.TryReprocessDocuments(session,
                                                objdocids,
                                                ref strerrmsg);
            if (rt == false)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// n1 carries the validation outcome, where 1 and 2 produce the warning and error texts,
        /// and iposteddocid must equal 3 for the accept to count as successful. For example n1 = 1
        /// with iposteddocid = 3 returns true, and the warning text is not printed by the caller.
        /// n1 = 2 with iposteddocid = 0 returns false with the error text plus the validation
        /// message, or plus Document has not been accepted when that message is empty.
        /// </summary>
        static bool AcceptDocument(object session, int docid, ref string strerrmsg)
        {
            int n1 = 0;
            string strvalidationerrmsg = "";
            bool rt = false;
            int iposteddocid = 0;
            if (AcceptAllowedInAccessLevel() == false)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }

            // Servers of version 107 or higher use the overload that also reports locked-out
            // documents and a content ID. On failure the error text is built from those by
            // Globals.LockedOutMessage instead of being returned by the call.
            if (m_version >= 107)
            {
                string strcontentid = "";
                Array lockedoutdocs = null;

                rt = ClientIf.TryExportDocumentPost(session, docid, ref iposteddocid, ref n1, ref strvalidationerrmsg, ref lockedoutdocs, ref strcontentid);

                if (rt == false)
                {
                    // exception trying to accept again locked-out docs
                    strerrmsg = Globals.LockedOutMessage(docid, (string[])lockedoutdocs, strcontentid);
                }
            }
            else
            {
                rt = ClientIf.TryExportDocumentPost(session, docid, ref iposteddocid, ref n1, ref strvalidationerrmsg, ref strerrmsg);
            }

            if (rt == false)
            {
                return false;
            }
            if (n1 == 1)
            {
                // Document validation flagged warning status. Document has been accepted in the Deposit Area.
                strerrmsg = "Document validation flagged warning status.";
            }
            if (n1 == 2)
            {
                strerrmsg = "Document validation flagged error status.";
            }
            // This check runs after the warning and error texts have been set, so a non-accepted
            // document's message starts with that text and a newline.
            if (iposteddocid != 3)
            {
                if ((string.IsNullOrEmpty(strvalidationerrmsg) == false))
                {
                    strerrmsg = strerrmsg + "\n" + strvalidationerrmsg;
                }
                else
                {
                    strerrmsg = strerrmsg + "\n" + "Document has not been accepted.";
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// The delete counts as successful only when the server sets idocid to -1; any other value
        /// returns false with the validation message, or with a generic text when that message is
        /// empty. As in AcceptDocument, servers of version 107 or higher use the locked-out
        /// overload.
        /// </summary>
        static bool DeleteDocument(object session, int docid, string message, ref string strerrmsg)
        {
            int nvalidationwarning = 0;
            string strvalidationerrmsg = "";
            bool rt = false;
            int idocid = 0;

            if (DeleteAllowedInAccessLevel() == false)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }

            if (m_version >= 107)
            {
                string strcontentid = "";
                Array lockedoutdocs = null;

                rt = ClientIf.TryDeleteDocument(session, docid, message, ref lockedoutdocs, ref nvalidationwarning, ref strvalidationerrmsg, ref idocid, ref strcontentid);
                if (rt == false)
                {
                    // exception trying to delete again locked-out docs
                    strerrmsg = Globals.LockedOutMessage(docid, (string[])lockedoutdocs, strcontentid);
                }
            }
            else
            {
                rt = ClientIf.TryDeleteDocument(session, docid, message, ref nvalidationwarning, ref strvalidationerrmsg, ref idocid, ref strerrmsg);
            }
            if (rt == false)
            {
                return false;
            }
            if (idocid != -1)
            {
                if (string.IsNullOrEmpty(strvalidationerrmsg) == false)
                {
                    strerrmsg = strvalidationerrmsg;
                }
                else
                {
                    strerrmsg = "Unable to delete document.";
                }
                return false;
            }
            return true;
        }

        // prepare and call into engine interface to process the requested command
        static void DbCaptureProcess(DbCapUtilCommand cmd)
        {
            // add support for TLS 1.1 and 1.2
            try
            {
                // The flags are ORed into the existing value, so protocols that are already
                // enabled stay enabled.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls11;
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
            }
            catch (Exception exsp)
            {
                // The values do not exist on machines that don't support it.
            }

            wcfClientService objwcfconnection = null;
            object session = null;
            object filetransfer = null;
            string strerrmsg = "";
            string[] arrstrprofiledata = null;

            // create connection, session and filetransfer objects and requisite connections
            if (GetServerConnection(m_servername, m_nserverport, m_environment,  ref objwcfconnection, ref session, ref filetransfer, ref m_version, ref m_licensenumber, ref m_companyname, ref m_linelevelenabled, ref m_autodepositsupport, ref strerrmsg) == false)
            {
                Console.WriteLine(strerrmsg);
                return;
            }

            // select profile by profile name here
            if (SelectProfile(session, m_dbcpname, ref arrstrprofiledata, ref strerrmsg) == false)
            {
                Console.WriteLine(strerrmsg);
                Disconnect(objwcfconnection, session);
                return;
            }
            if (m_profile == null)
            {
                m_profile = new admProfile();
            }
            // The profile data layout depends on the server version, so SetData receives m_version
            // with the raw array.
            m_profile.SetData(m_version, arrstrprofiledata);
            m_profilename = m_profile.Name;
            
            
            if (cmd == DbCapUtilCommand.CMD_DEPOSIT)
            {
                // Deposit is refused when the licence does not report automatic deposit support;
                // the message is printed and the session is still closed at the end.
                if (m_autodepositsupport == false)
                {
                    Console.WriteLine("You do not have the required license to perform deposit operation");
                }
                else if (DepositDocument(session, filetransfer, m_depositname, m_type, m_dbcpname, m_dbcsname, m_tagsname, m_filepassword, ref strerrmsg, out m_ndocid) == false)
                {
                    Console.WriteLine("Unable to deposit document");
                    Console.WriteLine(strerrmsg);
                }
                else
                {
                    string displaymsg = "Document has been successfully deposited";
                    if (m_showID == true)
                    {
                        displaymsg = displaymsg + ": " + m_ndocid;
                    }
                    Console.WriteLine(displaymsg);
                }
            }
            else if (cmd == DbCapUtilCommand.CMD_ACCEPT)
            {
                if (AcceptDocument(session, m_ndocid, ref strerrmsg) == false)
                {
                    Console.WriteLine("Unable to accept document");
                    Console.WriteLine(strerrmsg);
                }
                else
                {
                    Console.WriteLine("Document has been accepted");
                }
            }
            else if (cmd == DbCapUtilCommand.CMD_VALIDATE)
            {
                if (ValidateDocument(session, m_ndocid, ref strerrmsg) == false)
                {
                    Console.WriteLine("Unable to validate document");
                    Console.WriteLine(strerrmsg);
                }
                else
                {
                    Console.WriteLine("Document has been validated");
                }
            }
            else if (cmd == DbCapUtilCommand.CMD_DELETE)
            {
                if (DeleteDocument(session, m_ndocid, m_message, ref strerrmsg) == false)
                {
                    Console.WriteLine("Unable to delete document");
                    Console.WriteLine(strerrmsg);
                }
                else
                {
                    Console.WriteLine("Document has been successfully deleted");
                }
            }
            else if (cmd == DbCapUtilCommand.CMD_QUERY)
            {
                // Only a failure prints a message here, because a successful query prints its own
                // output.
                if (QueryQueue(session, m_qryouttype, m_bapplylocale, ref strerrmsg) == false)
                {
                    Console.WriteLine("Query queue operation failed");
                    Console.WriteLine(strerrmsg);
                }
            }
            else if (cmd == DbCapUtilCommand.CMD_REPROCESS)
            {
                if (ReprocessDocument(session, m_ndocid, ref strerrmsg) == false)
                {
                    Console.WriteLine("Unable to reprocess document");
                    Console.WriteLine(strerrmsg);
                }
                else
                {
                    Console.WriteLine("Document has been reprocessed");
                }
            }
            // Every command branch reaches this line, so the capture session and connection are
            // closed whether the command succeeded or failed.
            Disconnect(objwcfconnection, session);
        }
        /// <summary>
        /// The data source depends on m_usedbase as set by EngineInit. GetSQLServerData signals
        /// failure with a negative number and GetData with false. The output mode is then chosen
        /// without regard to case, and any value other than ALL prints the states list.
        /// </summary>
        static bool QueryQueue(object session, string qryouttype, bool bapplylocale, ref string strerrmsg)
        {
            admQueue objqueue = new admQueue(m_version);
            if (m_usedbase == true)
            {
                if (objqueue.GetSQLServerData(session, m_profile, m_bapplylocale, ref strerrmsg) < 0)
                {
                    return false;
                }
            }
            else
            {
                if (objqueue.GetData(session, bapplylocale, ref strerrmsg) == false)
                {
                    return false;
                }
            }
			if (qryouttype.ToUpper() == "ALL")
			{
			    OutputAll(objqueue);
			}
			else if (qryouttype.ToUpper() == "STATE")
			{
			    OutputStates(objqueue);
			}
			else
			{
				OutputStates(objqueue);
			}
            return true;
        }
        /// <summary>
        /// Prints a version line, a document count, then one comma-separated line per queue entry:
        /// document ID, scan date, state and reject flag.
        /// </summary>
        static void OutputStates(admQueue objqueue)
        {
            Console.WriteLine("DbCapUtil version " + GetVersion());
            Console.WriteLine("Documents:" + objqueue.Count);
            foreach (admQueueEntry dbcentry in objqueue)
            {
                Console.WriteLine(dbcentry.DocId + "," + dbcentry.DateScanned + "," + dbcentry.DBCState + "," + dbcentry.Reject);
            }
        }
        /// <summary>
        /// For each entry it prints the state fields, the document's total tag count, then a quoted
        /// display name and value pair for each profile field that has a matching tag. The printed
        /// count can therefore differ from the number of pairs shown. The console encoding is
        /// switched to the system default while writing and restored afterwards.
        /// </summary>
        static void OutputAll(admQueue objqueue)
        {
            Encoding prev = Console.OutputEncoding;
            Console.OutputEncoding = System.Text.Encoding.Default;

            Console.WriteLine("DbCapUtil version " + GetVersion());
            Console.WriteLine("Documents:" + objqueue.Count);
            foreach (admQueueEntry dbcentry in objqueue)
            {
                Console.Write(dbcentry.DocId + "," + dbcentry.DateScanned + "," + dbcentry.DBCState + "," + dbcentry.Reject);
                Console.Write("," + dbcentry.Document.Tags.Count);
                for (int i=0 ; i < dbcentry.Profile.Fields.Count ; i++)
                {
                    admField field = dbcentry.Profile.Fields[i];
                    admTag tag = dbcentry.Document.FindTag(field.Name);
                    if (tag != null)
                    {
                        Console.Write(",\"" + field.DisplayName + "\",\"" + tag.Value + "\"");
                    }
                }
                Console.WriteLine("");
            }

            Console.OutputEncoding = prev;
        }

        /// <summary>
        /// Prints each UTF-8 byte of msg in brackets and then the text decoded back from those
        /// bytes, which shows how a string is encoded. For example é prints [195][169]é.
        /// </summary>
        static void ConsoleWrite(string msg)
        {
            Encoding enc = Encoding.UTF8;
            byte[] encbytes = enc.GetBytes(msg);
            foreach (byte encbyte in encbytes)
            {
                Console.Write("[{0}]", encbyte);
            }
            {
                string encmsg = enc.GetString(encbytes);
                Console.WriteLine(encmsg);
            }
        }
        static string GetVersion()
        {
            System.Reflection.Assembly assembly;
            System.Reflection.AssemblyName assemblyname;

            assembly = System.Reflection.Assembly.GetExecutingAssembly();
            assemblyname = assembly.GetName();
            string strversion = assemblyname.Version.ToString();
            return strversion;
        }
        static void Help()
        {
            Console.WriteLine("DbCapUtil version " + GetVersion());
            Console.WriteLine("DbCapUtil Usage:");
            Console.WriteLine("    -s If server allocation parameters specified this specifies DbLogin server name else it conveys DbCapture server name.");
            Console.WriteLine("    -o If server allocation parameters specified this specifies DbLogin server port else it conveys DbCapture server port.");
            Console.WriteLine("    -l Server allocation parameters. This can contain both environment and tag or just the tag in which case the environment defaults to 'Live'");
            Console.WriteLine("          'eg -l Test:caputil' :- environment:Test, tag:caputil");
            Console.WriteLine("          'eg -l caputil' :- environment:Live, tag:caputil");
            Console.WriteLine("    -u DbLogin user name");
            Console.WriteLine("    -p DbLogin user password");
            Console.WriteLine("    -dbcp DbCapture profile");
            Console.WriteLine("    ACCEPT|DELETE|DEPOSIT|QUERY|VALIDATE|REPROCESS");
            Console.WriteLine("    [-dbcs DbCapture scanner profile]");
            Console.WriteLine("    [-y Document type (PDF, TIF, JPG OR DL)]");
            Console.WriteLine("    [-doc document to deposit file name]");
            Console.WriteLine("    [-t tag data file name]");
            Console.WriteLine("    [-p document unlocking password (eg pdf password protection)]");
            Console.WriteLine("    [-d DbCapture system document ID]");
            Console.WriteLine("    [-i] Reports the new DOCID when depositing a document");
            Console.WriteLine("    [-message reason for operation, currently only applies to deletion]");
            Console.WriteLine("");
            Console.WriteLine("Deposit Example");
            Console.WriteLine("    DbCapUtil.exe DEPOSIT -s dbcap_svr -o 31450 -u user1 -p pw123 -y PDF -doc .\\inv2.pdf -t .\\inv2.tag -dbcp DbCapture -dbcs dbcapture1");
            Console.WriteLine("Accept Example");
            Console.WriteLine("    DbCapUtil.exe ACCEPT -s dbcap_svr -o 31450 -u user1 -p pw123 -d 1000 -dbcp DbCapture");
            Console.WriteLine("Delete Example");
            Console.WriteLine("    DbCapUtil.exe DELETE -s dbcap_svr -o 31450 -u user1 -p pw123 -d 1001 -dbcp DbCapture -message \"Invalid document\"");
            Console.WriteLine("Query Example");
			Console.WriteLine("    DbCapUtil.exe QUERY -s dbcap_svr -o 31450 -u user1 -p pw123 -dbcp DbCapture");
			Console.WriteLine("        Output format <docid>,<scanned time>,<dbcs state>,<on hold flag>");
			Console.WriteLine("    DbCapUtil.exe QUERY -s dbcap_svr -o 31450 -u user1 -p pw123 -dbcp DbCapture -qryout ALL");
			Console.WriteLine("        outputs <docid>,<scanned time>,<dbcs state>,<on hold flag> and tag name/tag value pairs");
        }
        /// <summary>
        /// Returns true on the first argument that equals -i exactly (case-sensitive) and blanks
        /// that argument so that later parsing skips it.
        /// </summary>
        static bool GetShowID(string[] args)
        {
            for (int i= 0; i < args.Length; i++)
            {
                if ((string.IsNullOrEmpty(args[i]) == false && args[i] == "-i"))
                {
                    args[i] = "";
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the first argument matching a command keyword without regard to case, so deposit
        /// and DEPOSIT both work. The match is blanked and the search stops there, so a second
        /// keyword is left in the arguments.
        /// </summary>
        static DbCapUtilCommand GetCommand(string[] args)
        {
            DbCapUtilCommand cmd = DbCapUtilCommand.CMD_UNKNOWN;
            for (int i = 0; i < args.Length; i++)
            {
                if (string.IsNullOrEmpty(args[i]) == false)
                {
                    string strarg = args[i].ToUpper();
                    if ((strarg == "DEPOSIT") || (strarg == "QUERY") || (strarg == "ACCEPT") || (strarg == "VALIDATE") || (strarg == "REPROCESS") || (strarg == "DELETE"))
                    {

                        if (strarg == "DEPOSIT")
                        {
                            cmd = DbCapUtilCommand.CMD_DEPOSIT;
                        }
                        else if (strarg == "QUERY")
                        {
                            cmd = DbCapUtilCommand.CMD_QUERY;
                        }
                        else if (strarg == "ACCEPT")
                        {
                            cmd = DbCapUtilCommand.CMD_ACCEPT;
                        }
                        else if (strarg == "VALIDATE")
                        {
                            cmd = DbCapUtilCommand.CMD_VALIDATE;
                        }
                        else if (strarg == "DELETE")
                        {
                            cmd = DbCapUtilCommand.CMD_DELETE;
                        }
                        else
                        {
                            // reprocess
                            cmd = DbCapUtilCommand.CMD_REPROCESS;
                        }
                        args[i] = "";
                        break;
                    }
                }
            }
            return cmd;
        }
        /// <summary>
        /// Opens the file for reading before allocating a queue ID, so a file that cannot be opened
        /// uses up no ID. The upload is named after the ID, for example ID 1000 with extension .pdf
        /// gives 1000.pdf. Every failure returns 0, so callers treat any value of 0 or less as
        /// failure. The catch covers exceptions from the allocate and upload calls as well as from
        /// opening the file.
        /// </summary>
        static int SingleFileAllocateAndUpload(object session, object filetransfer, string sourcefileref, string extn)
        {
            string strerrmsg = "";
            int id = 0;
            bool openok = false;
            System.IO.FileStream objFileStream = null;

            try
            {
                objFileStream = System.IO.File.Open(sourcefileref, System.IO.FileMode.Open,System.IO.FileAccess.Read);
                openok = true;

	            if (ClientIf.TryAllocateQueueID(session, ref id, ref strerrmsg) == false)
	            {
	                Console.WriteLine(strerrmsg);
	                return 0;
	            }

	            if (FileTransfer.UploadFile(filetransfer, id, objFileStream, id.ToString() + extn, ref strerrmsg) == false)
	            {
	                Console.WriteLine(strerrmsg);
                    return 0;
	            }
                return id;
            }
            catch
            {
                Console.WriteLine("Unable to upload file, either insufficient permissions or the file is already open.");
                return 0;
            }
			finally
            {
                // openok is set only after File.Open succeeds, so Close is never called on a
                // stream that was never opened.
                if (openok == true)
                {
                    objFileStream.Close();
                }
            }
        }
        /// <summary>
        /// Order of steps: get the remote queue path, check the file, then either upload or copy
        /// the file, add tags, and register the queue entry. PDF, TIF and JPG count as one side,
        /// while a document list counts the sides of its pages. A failure after the ID has been
        /// allocated returns false with that ID still in docid.
        /// </summary>
        static bool DepositDocument(object session, object filetransfer, string depositname, string type, string dbcpname, string dbcsname, string tagsname, string filepassword, ref string strerrmsg, out int docid)
        {
            string remotepath;

            docid = 0;
            int iside = 0;

            strerrmsg = "";
             remotepath = GetRemotePath(session, ref strerrmsg);
            if (remotepath == null)
            {
                return false;
            }
            // The separator is appended so the ID can be added straight after it; for example a
            // remote path of \\srv\queue with ID 1000 gives the folder \\srv\queue\1000.
            Globals.AppendTrailingDirSeparators(ref remotepath);

            if (string.IsNullOrEmpty(depositname))
            {
                strerrmsg = "Deposit file name is empty";
                return false;
            }

            // A leading @ is removed, so @inv2.pdf deposits inv2.pdf; an @ on its own is rejected
            // because nothing would remain.
            if (depositname.Substring(0, 1) == "@")
            {
                if (depositname.Length == 1)
                {
                    strerrmsg = "Invalid deposit file name";
                    return false;
                }

                depositname = depositname.Substring(1);
            }
            if (System.IO.File.Exists(depositname) == false)
            {
                strerrmsg = "Unable to find deposit file";
                return false;
            }

            // ValidateDepositParameters has already rejected an empty or unknown type, so this
            // else branch is reached only for callers that skip that check.
            if ((type.ToUpper() == "DL") ||
                (type.ToUpper() == "PDF") ||
                (type.ToUpper() == "TIF") ||
                (type.ToUpper() == "JPG"))
            {
                if (type.ToUpper() == "PDF")
                {
                    // On the upload path the ID is allocated inside SingleFileAllocateAndUpload
                    // after the file has been opened; on the copy path it is allocated first and
                    // the file is then copied into the folder named after it.
                    if (UseUpload(remotepath))
                    {
                        // upload file, then allocate
                        docid = SingleFileAllocateAndUpload(session, filetransfer, depositname, ".pdf");
                        if (docid <= 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // allocate document id
                        if (ClientIf.TryAllocateQueueID(session, ref docid, ref strerrmsg) == false)
                        {
                            return false;
                        }
                        string dbcqueuedocfolder = remotepath + docid.ToString();

                        // move PDF
                        if (CopyFile(docid, depositname, dbcqueuedocfolder, ".pdf", ref strerrmsg) == false)
                        {
                            return false;
                        }
                    }
                    // Single image and PDF deposits are registered as one side.
                    iside = 1;
                }
                else if (type.ToUpper() == "TIF")
                {
                    if (UseUpload(remotepath))
                    {
                        // upload file, then allocate
                        docid = SingleFileAllocateAndUpload(session, filetransfer, depositname, ".tif");
                        if (docid <= 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // allocate document id
                        if (ClientIf.TryAllocateQueueID(session, ref docid, ref strerrmsg) == false)
                        {
                            return false;
                        }
                        string dbcqueuedocfolder = remotepath + docid.ToString();

                        // move TIF
                        if (CopyFile(docid, depositname, dbcqueuedocfolder, ".tif", ref strerrmsg) == false)
                        {
                            return false;
                        }
                    }
                    iside = 1;
                }
                else if (type.ToUpper() == "JPG")
                {

                    if (UseUpload(remotepath))
                    {
                        // upload file, then allocate
                        docid = SingleFileAllocateAndUpload(session, filetransfer, depositname, ".jpg");
                        if (docid <= 0)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // allocate document id
                        if (ClientIf.TryAllocateQueueID(session, ref docid, ref strerrmsg) == false)
                        {
                            return false;
                        }
                        string dbcqueuedocfolder = remotepath + docid.ToString();

                        // move jpg
                        if (CopyFile(docid, depositname, dbcqueuedocfolder, ".jpg", ref strerrmsg) == false)
                        {
                            return false;
                        }
                    }
                    iside = 1;
                }
                else if ((type.ToUpper() == "DL"))
                {   // we only support the client side Document List at the moment
                    // The list is loaded before an ID is allocated, so an unreadable list uses up
                    // no ID; its side count then replaces the default of zero.
                    V1DocumentList.DListBase objpages = new V1DocumentList.DListBase();
                    
                    if (objpages.LoadPages(depositname, ref strerrmsg) == false)
                    {
                        return false;
                    }
                    iside = objpages.GetSidesCount();

                    // allocate document id
                    if (ClientIf.TryAllocateQueueID(session, ref docid, ref strerrmsg) == false)
                    {
                        return false;
                    }
                    if (UseUpload(remotepath))
                    {
                        // move Document List and pages
                        if (UploadPageList(filetransfer, depositname, remotepath, docid, objpages, ref strerrmsg) == false)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        string dbcqueuedocfolder = remotepath + docid.ToString();

                        // move Document List and pages
                        if (CopyPageList(depositname, docid, objpages, dbcqueuedocfolder, ref strerrmsg) == false)
                        {
                            return false;
                        }
                    }
                }

                string strdepositfieldtags = "";

                // The tags file is optional: a missing file or a failed read leaves the tag string
                // empty and the deposit goes ahead without tags.
                if (System.IO.File.Exists(tagsname))
                {
                    TagContainer tags = new TagContainer();

                    if (tags.Read(tagsname, ref strerrmsg))
                    {
                        strdepositfieldtags = tags.TagsToString(tags);
                    }
                }

                int dtype = (int)GetDepositType(type);
                // The numeric deposit type comes from the DepositTypes order, for example DL gives
                // 1 and JPG gives 4; dbcsname may be an empty string when -dbcs was not given.
                if (ClientIf.TryAddQueueEntryEx(session, docid, dbcsname, dbcpname, iside, strdepositfieldtags, -1, dtype, filepassword, ref strerrmsg) == false)
                {
                    return false;
                }
            }
            else
            {
                strerrmsg = "Unknown deposit type";
                return false;
            }

            return true;
        }
        /// <summary>
        /// Uploads the list as docid.dl, then the front and back image of every page that names
        /// one. Page names are relative to the list's folder when it has one, for example folder
        /// C:\scan and front p1.tif give C:\scan\p1.tif, uploaded under the name p1.tif. The first
        /// failed upload stops the loop and returns false.
        /// </summary>
        static bool UploadPageList(object filetransfer, string depositname, string dbcqueuefolder, int docid, V1DocumentList.DListBase objpages, ref string strerrmsg)
        {
            if (FileTransfer.UploadFile(filetransfer, docid, depositname, docid.ToString() + ".dl", ref strerrmsg) == false)
            {
                return false;
            }

            foreach (V1DocumentList.Page page in objpages.Pages)
            {
                if (page.FrontName != null)
                {
                    // upload front
                    string src_front = "";
                    src_front = page.FrontName;
                    if (string.IsNullOrEmpty(objpages.Folder) == false)
                    {   // rebuild the path for the image file
                        src_front = objpages.Folder + "\\" + src_front;
                    }
                    if (FileTransfer.UploadFile(filetransfer, docid, src_front, page.FrontName, ref strerrmsg) == false)
                    {
                        return false;
                    }
                }
                if (page.BackName != null)
                {
                    // upload back
                    string src_back = "";
                    src_back = page.BackName;
                    if (string.IsNullOrEmpty(objpages.Folder) == false)
                    {   // rebuild the path for the image file
                        src_back = objpages.Folder + "\\" + src_back;
                    }
                    if (FileTransfer.UploadFile(filetransfer, docid, src_back, page.BackName, ref strerrmsg) == false)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// The copy counterpart of UploadPageList: it creates the queue folder, copies the list as
        /// docid.dl, then copies each named front and back image under its own name. File.Copy
        /// without overwrite throws when the target exists, so the first existing file or missing
        /// source ends the copy and returns that exception's message.
        /// </summary>
        static bool CopyPageList(string depositname, int docid, V1DocumentList.DListBase objpages, string dbcqueuedocfolder, ref string strerrmsg)
        {
            // create target folder if necessary
            try
            {
                // it may exist already, create unconditionally
                System.IO.Directory.CreateDirectory(dbcqueuedocfolder);
            }
            catch (Exception e)
            {
                strerrmsg = e.ToString();
                return false;
            }

            // copy Document List and all referenced pages
            try
            {
                System.IO.File.Copy(depositname, dbcqueuedocfolder + "\\" + docid.ToString() + ".dl");

                foreach (V1DocumentList.Page page in objpages.Pages)
                {
                    if (page.FrontName != null)
                    {
                        // copy front
                        string src_front = "";
                        src_front = page.FrontName;
                        if (string.IsNullOrEmpty(objpages.Folder) == false)
					    {	// rebuild the path for the image file
						    src_front = objpages.Folder + "\\" + src_front;
					    }
                        System.IO.File.Copy(src_front, dbcqueuedocfolder + "\\" + page.FrontName);
                    }
                    if (page.BackName != null)
                    {
                        // copy back
                        string src_back = "";
                        src_back = page.BackName;
                        if (string.IsNullOrEmpty(objpages.Folder) == false)
					    {	// rebuild the path for the image file
						    src_back = objpages.Folder + "\\" + src_back;
					    }
                        System.IO.File.Copy(src_back, dbcqueuedocfolder + "\\" + page.BackName);
                    }
                }
            }
            catch (Exception e)
            {
                strerrmsg = e.Message.ToString();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies the file to folder\docid plus extension, for example folder \\srv\queue\1000 with
        /// ID 1000 and extension .pdf gives \\srv\queue\1000\1000.pdf. The folder is created if
        /// missing, and any exception becomes the error message with a false result.
        /// </summary>
        static bool CopyFile(int docid, string name, string dbcqueuedocfolder, string extn, ref string strerrmsg)
        {
            //  copy file

            if (System.IO.Directory.Exists(dbcqueuedocfolder) == false)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(dbcqueuedocfolder);
                }
                catch (Exception e)
                {
                    strerrmsg = e.Message.ToString();
                    return false;
                }
            }
            try
            {
                System.IO.File.Copy(name, dbcqueuedocfolder + "\\" + docid + extn);
            }
            catch (Exception e)
            {
                strerrmsg = e.Message.ToString();
                return false;
            }

            return true;
        }

        // true == use UploadFile, false == use file copy 
        static bool UseUpload(string dbcqueuefolder)
        {
            string strsetting;
            string strWCFsetting;

            strsetting = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Version One\DbCapture\Settings", "ForceUpload", "0");
            strWCFsetting = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Version One\DbCapture\Settings", "UseWCF", "1");

            if (strWCFsetting == "0")
            {
                return false;
            }

            if (strsetting == "1")
            {
                // ForceUpload selected
                return true;
            }
            // nonWCF mode with access to Dbstore folder
            if (System.IO.Directory.Exists(dbcqueuefolder))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns null on failure with the reason in strerrmsg, and DepositDocument treats null as
        /// failure.
        /// </summary>
        static string GetRemotePath(object objsession, ref string strerrmsg)
        {
            // insist on legacy wcf client interface
            string path = ClientIf.TryGetRemotePath(objsession, ref strerrmsg);
            return path;
        }


        /// <summary>
        /// Fills arrstrprofiledata with the raw profile data; DbCaptureProcess passes it to
        /// admProfile.SetData.
        /// </summary>
        static bool SelectProfile(object session, string name, ref string[] arrstrprofiledata, ref string strerrmsg)
        {
            if (ClientIf.TryDbLISelectProfileByName(session, name, ref arrstrprofiledata, ref strerrmsg) == false)
            {
                return false;
            }
            return true;
        }
      
        /// <summary>
        /// Steps run in a fixed order: connect over the protocol named by the protocol app setting
        /// (TCP, HTTP or HTTPS in any case), initialise the engine, validate the licence, read the
        /// user's allowed states, and set the logon token. The connect call fills session,
        /// filetransfer and version, which every later step uses. Failures after the connection
        /// closes it before returning, except the two user-access failures, which only set the
        /// message.
        /// </summary>
        static bool GetServerConnection(string servername, int port, string environment, ref wcfClientService objwcfconnection,  ref object session, ref object filetransfer, ref int version, ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool pdfsupport, ref string strerrmsg)
        {
            ClientIf.ConnectionFaulted = false;
            objwcfconnection = new wcfClientService();
            if (Convert.ToString(System.Configuration.ConfigurationSettings.AppSettings["protocol"]).ToLower() == Convert.ToString("TCP").ToLower())             
            {
            if (!objwcfconnection.ConnectWcf(servername, ref session, ref filetransfer, port, ref version, ref strerrmsg))
            {
                return false;
            }
            }
            // connect to WCF Service using HTTP 
            else if (Convert.ToString(System.Configuration.ConfigurationSettings.AppSettings["protocol"]).ToLower() == Convert.ToString("HTTP").ToLower()) 
            {
             if (!objwcfconnection.ConnectWcfHttp(servername, ref session, ref filetransfer, port, ref version, ref strerrmsg))
            {
                return false;
            }
            }
            // connect to WCF Service using HTTPS
            else if (Convert.ToString(System.Configuration.ConfigurationSettings.AppSettings["protocol"]).ToLower() == Convert.ToString("HTTPS").ToLower())
            {

                if (!objwcfconnection.ConnectWcfHttps(servername, ref session, ref filetransfer, port, ref version, ref strerrmsg))
                {
                    return false;
                }
            }
             else
            {
                System.Windows.Forms.MessageBox.Show("Please enter valid protocol."); 
                return false;
            }
            if (EngineInit(session, servername, port, m_environment, ref strerrmsg) == false)
            {
                Disconnect(objwcfconnection, session);
                return false;
            }

            
            // A return value of 0 means the licence is rejected; the licence number is written
            // into m_licensenumber directly, while the other details go through the ref
            // parameters.
            if (LicenceValidation(session, ref m_licensenumber, ref companyname, ref linelevelenabled, ref pdfsupport, ref strerrmsg) == 0)
            {
                Disconnect(objwcfconnection, session);
                return false;
            }
            string strDbCSStatesAllowed = "";
            // The value read into the string is not used further; only the return code is checked,
            // and 17 and 18 are mapped to the environment and application access messages.
            int ngetret = GetUserDataField(m_environment, "DbCapture", "DbcStatesAllowed", 4000, ref strDbCSStatesAllowed);
            if (ngetret == 17)
            {
                strerrmsg = "Environment could not be accessed by current user";
                return false;
            }
            if (ngetret == 18)
            {
                strerrmsg = "Application could not be accessed by current user";
                return false;
            }
            if (SetLogonToken(session, version, ref strerrmsg) == false)
            {
                Disconnect(objwcfconnection, session);
                return false;
            }
            return true;
        }
        static int LicenceValidation(object session, ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool pdfsupport, ref string strerrmsg)
        {
            strerrmsg = "";
           return ClientIf.TryLicenceValidation2(session, ref licensenumber, ref companyname, ref linelevelenabled, ref pdfsupport, ref strerrmsg);
        }
        /// <summary>
        /// Reads a local flag from the current user's registry (1 means local) and asks the login
        /// interface for a server version, which falls back to 1 if that call throws. Servers of
        /// version 104 or higher use TryEngineInitEx, which also sets m_usedbase. Older servers use
        /// an overload with the environment when one is set, and one without it otherwise.
        /// </summary>
        static bool EngineInit(object session, string server, int port, string environment, ref string strerrmsg)
        {
            bool rt = false;
            bool local = false;

            int dbcstypeversion = 104;

            strerrmsg = "";
            int reg_localset = QuaneRo.RegEdit.GetSetting(@"HKEY_CURRENT_USER\Software\Version One\DbCapUtil\Settings", "local", 0);
            if (reg_localset == 1)
                local = true;
            int iinitret = 1;
            try
            {
                iinitret = DbLoginInterface.DbLoginIf.DbCSGetServerVer();
            }
            catch
            { 
            }
            if (m_version >= 104)
            {
                rt = ClientIf.TryEngineInitEx(session, environment, iinitret, dbcstypeversion, local, server, port, ref m_usedbase, ref strerrmsg);
            }
            else
            { 
	            if (environment != null)
                    // server initialised with environment specification
                    rt = ClientIf.TryEngineInit(session, environment, iinitret, dbcstypeversion, local, server, port, ref strerrmsg);
                else
                    // no environment version
                    rt = ClientIf.TryEngineInit(session, dbcstypeversion, local, server, port, ref strerrmsg);
            }
            if (rt == false)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Gets the sid of the current login session and passes it, with the login server address
        /// and port, to the capture server. Servers of version 107 or higher return the user's
        /// access level. Older servers get no access level, so full control is applied and the
        /// accept, delete and reprocess checks always pass.
        /// </summary>
        static bool SetLogonToken(object session, int serverversion, ref string strerrmsg)
        {
            int result = 0;
            strerrmsg = "";
            string strsid = DbLoginInterface.DbLoginCmdClient.GetSID(ref strerrmsg);
            if (strsid == null)
            {
                return false;
            }
            if (serverversion >= 107)
            {
                if (ClientIf.TrySetLogonTokenEx(session, "", m_dbliserver, m_dbliport, strsid, 0, 0, ref m_accesslevel, ref strerrmsg) == false)
                {
                    return false;
                }
            }
            else
            { 
                if (ClientIf.TrySetLogonToken(session, "", m_dbliserver, m_dbliport, strsid, 0, 0, ref result, ref strerrmsg) == false)
                {
                    return false;
                }
                m_accesslevel.ApplyFullControl();
            }
            return true;
        }
        /// <summary>
        /// Closes the session first and then the connection, and skips whichever is null, so it can
        /// be called after a partly completed connect.
        /// </summary>
        static void Disconnect(wcfClientService objwcfconnection, object session)
        {
            string strerrmsg = "";

            if (session != null)
            {
                ClientIf.TryCloseSession(session, ref strerrmsg);
            }
            if (objwcfconnection != null)
            {
                objwcfconnection.Close();
            }  
        }

        /// <summary>
        /// Reads a named field for the current user into a buffer of nlen characters and returns
        /// the interface's result code unchanged. The caller decides which codes count as failure.
        /// </summary>
        static int GetUserDataField(string envname, string appname, string name, int nlen, ref string value)
        {
            System.Text.StringBuilder v = new System.Text.StringBuilder(nlen);
            int rt = 0;
            // find matching  license in dblogin
            rt = DbLoginInterface.DbLoginIf.DbCSGetCurUserFieldEx(envname, appname, name, v, nlen);
            value = v.ToString();
            return rt;
        }
    }
}
