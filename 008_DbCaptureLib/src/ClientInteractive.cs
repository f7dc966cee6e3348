using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Microsoft.VisualBasic;
using System.ServiceModel;
using VBA;
using QuaneRo;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using V1DocumentList;
using DbCapCommon;

namespace DbCaptureLib
{
    public partial class ClientInteractive : DbCapRemote.ClientInteractiveDef
    {
        /// <summary>
        /// Every profile the engine reports, filled by GetAllProfiles at construction;
        /// FindProfile(name) searches this list case-insensitively, and the logon filter keeps only
        /// names that are found here.
        /// </summary>
        private List<Profile> m_profiles = new List<Profile>();
        /// <summary>
        /// Subset of m_profiles the logged-on user may select, rebuilt from the comma list in
        /// m_string_profiles by the private DbLIGetProfiles; DbLISelectFirstAvailableProfile takes
        /// its first entry.
        /// </summary>
        private List<Profile> m_allowedprofiles = new List<Profile>();
        /// <summary>
        /// Profiles rebuilt from the engine after a successful selection. The selection methods
        /// look here first and add a profile only when it is not yet present, so a name is rebuilt
        /// once per session unless the engine's profile number was not positive at that time.
        /// </summary>
        private List<Profile> m_cachedprofiles = new List<Profile>();

        private System.Type m_tDbCapture;
        private Object m_Connection;
        /// <summary>
        /// The document currently open for this client, or null. OpenDocumentEx and both
        /// OpenFirstAvailableDocument overloads close it before opening another, and CloseDocument
        /// clears it.
        /// </summary>
        private Document m_document;
        /// <summary>
        /// Queue entry of the open document, created from the engine when a document opens;
        /// CloseDocument reads its DocId and DBCState and leaves it in place after closing.
        /// </summary>
        private QueueEntry m_queueentry;
        /// <summary>
        /// Copy of the open document's page list taken right after opening; CloseDocument compares
        /// the live list against it with EqualPages to decide whether the .dl file must be
        /// rewritten.
        /// </summary>
        private DListBase m_pages;
        /// <summary>
        /// The COM engine object; null when creation failed or after CloseSession, which makes
        /// COMAvailable fail for most requests.
        /// </summary>
        private Object m_comengine = null;
        /// <summary>
        /// Profile selected by the session, set by the selection methods and by opening a document;
        /// OpenFirstAvailableDocument refuses to run while it is null.
        /// </summary>
        private Profile m_profile;
        private string m_licensenumber = "";	// license check
        private string m_companyname = "";
        private string m_username = "";

        /// <summary>
        /// Session number returned by the engine in fileLogon; zero means that logon failed.
        /// </summary>
        private int m_sid;
        /// <summary>
        /// Engine permission bit mask passed to the engine and to each Document. CloseDocument
        /// tests bit 1 before rewriting a page list and bit 65536 before saving a template.
        /// </summary>
        private int m_permissions;

        /// <summary>
        /// Login token string kept for log lines; each token logon method stores it before doing
        /// anything else.
        /// </summary>
        private string m_sidstring = "";
        private bool m_linelevelenabled;
        private bool m_ocrenabled;
        private bool m_pdfsupport;

        /// <summary>
        /// Client address written into the log lines; set from outside through RemoteAddress.
        /// </summary>
        private string m_remoteaddress = "";
        /// <summary>
        /// Login-server interface version stored by EngineInitLocal; 2 or higher makes
        /// GetUserDataField pass the environment and application name. It stays 0 until an
        /// EngineInit method runs.
        /// </summary>
        private int m_dbliversion;
        /// <summary>
        /// Created on first use by TemplateManagerCheckProfile and kept, so profiles added to it
        /// stay for the rest of the session.
        /// </summary>
        private TemplateManager m_tplmanager;
        /// <summary>
        /// Queue folder path as the client sees it; sent back in page lists and by GetRemotePath.
        /// SetQueueDir replaces the constructor's fixed value with the registry setting.
        /// </summary>
        private string m_queueremoteref = "";
        /// <summary>
        /// Queue folder path on this server; document page folders are built from it as path +
        /// docid + backslash.
        /// </summary>
        private string m_queuelocalref = "";
        /// <summary>
        /// Passed by reference to several engine queue calls, so the engine can change it;
        /// GetVersion returns its current value.
        /// </summary>
        private int m_serverversion = 111;
        /// <summary>
        /// Client protocol version given to EngineInit; profile data from GetData and
        /// GetDataForClient is shaped by it. It stays 100 until an EngineInit method runs.
        /// </summary>
        private int m_clientversion = 100;

        /// <summary>
        /// Comma separated profile names read from the user's ProfilesAllowed field during token
        /// logon.
        /// </summary>
        private string m_string_profiles = "";

        /// <summary>
        /// Holds the reason engine creation failed in the constructor, or the message from loading
        /// profiles there.
        /// </summary>
        private string m_lasterrormessage = "";
        /// <summary>
        /// Login environment name stored by EngineInitLocal; passed to the engine, to versioned
        /// user data lookups and to audit calls.
        /// </summary>
        private string m_dblienvironment = "";
        private Object m_lock = new object();

        /// <summary>
        /// Set when GetQueue or ResetQueue refuses a request; from then on the locked slot queries
        /// refuse too for the rest of the session.
        /// </summary>
        private bool m_qslotsrequested = false;

        public string RemoteAddress
        {
            get { return m_remoteaddress; }
            set { m_remoteaddress = value; }
        }

        public string GetLastErrorMessage()
        {
            return m_lasterrormessage;
        }

        public string QueueRemoteRef
        {
            get { return m_queueremoteref; }
            set { m_queueremoteref = value; }
        }
        public string QueueLocalRef
        {
            get { return m_queuelocalref; }
            set { m_queuelocalref = value; }
        }

        public object COMEngine
        {
            get { return m_comengine; }
            set { m_comengine = value; }
        }

        public string UserName
        {
            get { return m_username; }
            set { m_username = value; }
        }

        public int Permissions
        {
            get { return m_permissions; }
            set { m_permissions = value; }
        }

        public string LicenseNumber
        {
            get { return m_licensenumber; }
            set { m_licensenumber = value; }
        }

        public string CompanyName
        {
            get { return m_companyname; }
            set { m_companyname = value; }
        }

        public bool LineLevelEnabled
        {
            get { return m_linelevelenabled; }
            set { m_linelevelenabled = value; }
        }

        public List<Profile> Profiles
        {
            get { return m_profiles; }
            set { m_profiles = value; }
        }
        public Profile Profile
        {
            get { return m_profile; } set { m_profile = value; }
        }
        /// <summary>
        /// The setter casts to the concrete Document type, so assigning any other DocumentDef
        /// implementation throws InvalidCastException.
        /// </summary>
        public DbCapRemote.DocumentDef Document
        {
            get { return this.m_document; }
            set { this.m_document = (Document)value; }
        }
        public override DbCapRemote.DocumentDef GetDocument()
        {
            Globals.LogServerEvent("ClientDef.Document GetDocument", true, 1);
            return this.m_document;
        }

        public QueueEntry QueueEntry
        {
            get { return this.m_queueentry; }
            set { this.m_queueentry = value; }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these registry values are read
        /// once per instance; the audit helpers build their .id, .DAT and .dbcp paths from them
        /// with Path.Combine.
        /// </summary>
        string m_queuedir = RegEdit.GetSetting(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
            "QueueDir", "");

        string m_templatedir = RegEdit.GetSetting(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
            "TemplateDir", "");

        string m_profiledir = RegEdit.GetSetting(
                  @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
                  "ProfileDir", "");

        /// <summary>
        /// Builds the engine and the profile list. When engine creation fails the object still
        /// exists, but m_comengine stays null and the reason is kept for GetLastErrorMessage.
        /// </summary>
        public ClientInteractive()
        {
            string strerrmsg = "";
            bool ret = false;
            // strerrmsg receives the reason when the engine could not be created.
            ret = CreateEngineActiveXExe(ref strerrmsg);
            if(!ret) 
            {
                m_lasterrormessage = strerrmsg;
                Console.WriteLine(m_lasterrormessage);
                m_comengine = null;
                return;
            }


            // Fixed starting values only; SetQueueDir overwrites both with registry values when an
            // EngineInit method runs.
            m_queueremoteref = @"d:\elvira\DbCapture\queue1\";
            m_queuelocalref = @"d:\elvira\DbCapture\queue1\";

            // Loads every engine profile into m_profiles; a failure leaves the list empty and the
            // message in m_lasterrormessage, and the token logons then report that no system
            // profiles exist.
            m_profiles = new List<Profile>();
            // get all available profiles in pProfileDir
            GetAllProfiles(ref this.m_lasterrormessage);

        }

        /// <summary>
        /// File based logon through the engine. The returned session number is both the result and
        /// m_sid, and permissions and user name are stored only when it is non-zero.
        /// </summary>
        public override int fileLogon(string username, string password, ref int perms, ref string strerrmsg)
        {
            Globals.LogServerEvent("ClientDef.fileLogon", true, 1);
            if(!COMAvailable(ref strerrmsg)) 
            {
                return 0;
            }

            // perms comes back from the engine by reference and is copied into m_permissions only
            // on success.
            m_sid = EngineIf.dbcsLogin(m_comengine, ref username, ref password, ref perms, ref strerrmsg);

            if(m_sid == 0) 
            {
                return m_sid;
            }

            m_permissions = perms;

            m_username = username;
            return m_sid;
        }



        /// <summary>
        /// Logs a client on with a login-server token and prepares its rights: the user name,
        /// allowed profile list and access level are read from the token's session, the level
        /// becomes the engine permission mask, and m_allowedprofiles is rebuilt. Every failure
        /// after the token logon logs the session off and disconnects before returning false.
        /// </summary>
        public override bool DbLISetLogonToken(string username, string dbliservername, string dbliserverport, string sid, int version, int length, ref int perms, ref string strerrmsg)
        {

            // The login-server calls go through static members, so this lock, shared by all
            // instances, keeps one session's connect, logon and disconnect sequence from
            // interleaving with another's.
            lock (DbLIThreadLocking.Lock)
            {
                int nSID = 0;
                string name = "";

                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.DbLISetLogonToken", true, 1);

                //-------------- DbLogin emulation begins here -------------------

                m_sidstring = sid;
                // Checked before connecting because dbcsSetAccessLevel below needs the engine.
                if (!COMAvailable(ref strerrmsg))
                {
                    return false;
                }
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "DbCapture server DbLogin connection " + dbliservername + ":" + dbliserverport, true, 1);

                // On failure Connect has set strerrmsg; the two numbers are handed to SetClientID
                // unchanged.
                if (!Connect(dbliservername, dbliserverport, 66048, 33024, ref strerrmsg))
                {
                    return false;
                }

                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "DbCapture server about to perform token logon on sid " + sid, true, 1);

                nSID = 0;


                // Zero means the token was accepted; any other value is an error code. No session
                // exists after a failure, so only a disconnect follows.
                nSID = DbLoginInterface.DbLoginIf.DbCSSIDStrLogon(sid);
                if (nSID != 0)
                {
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "DbLogin error accessing SID, error code " + nSID;
                    return false;
                }
                // ---- Session is logged in now here


                // access session information from login server
                // the session from where this client is operated has been logged onto the login server
                // we are using the same session to access the information

                name = "";
                // An empty name is treated as a broken session and ends the logon.
                name = DbLoginInterface.DbLoginFcnWrap.GetUserName();
                if (name == "")
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "Error occurred in DbLogin system in attempting to access session user name";
                    return false;
                }


                // Up to 4000 characters; an empty list refuses the logon because the user could
                // select no profile.
                this.m_string_profiles = this.GetUserDataField("ProfilesAllowed", 4000);
                if (this.m_string_profiles == "")
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "Profiles list has not been configured in DbLogin.";
                    return false;
                }

                string p_permissions = "";
                // Up to 64 characters; the text is matched below in digit or named form.
                p_permissions = this.GetUserDataField("AccessLevel", 64);
                if (p_permissions == "")
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "Access level has not been configured in DbLogin.";
                    return false;
                }


                // Digit forms match exactly while named forms are compared upper-cased, so
                // "level2" and "Input User" both pick the second branch; any unmatched text, such
                // as "5" or "Admin", falls through to 32767.
                if ((p_permissions == "1")  || (p_permissions.ToUpper() == "LEVEL1") || (p_permissions.ToUpper() == "VIEW ONLY USER"))
                {
                    this.m_permissions  = 0;
                }
                else if ((p_permissions == "2") || (p_permissions.ToUpper() == "LEVEL2") || (p_permissions.ToUpper() == "INPUT USER"))
                {
                    this.m_permissions = 1133;
                }
                else if ((p_permissions == "3") || (p_permissions.ToUpper() == "LEVEL3") || (p_permissions.ToUpper() == "BASIC USER"))
                {
                    this.m_permissions = 1645;
                }
                else if ((p_permissions == "4") || (p_permissions.ToUpper() == "LEVEL4") || (p_permissions.ToUpper() == "PRIMARY USER"))
                {
                    this.m_permissions = 6141;
                }
                else
                {
                    this.m_permissions = 32767;
                }

                System.Console.WriteLine(m_dblienvironment);
                // The engine receives the user name and the mask by reference; perms then returns
                // the mask to the caller.
                EngineIf.dbcsSetAccessLevel(this.m_comengine, ref name, ref this.m_permissions);
                perms = this.m_permissions;

                // Rebuilds m_allowedprofiles from m_string_profiles; it fails when no system
                // profiles exist or none of the listed names matches one.
                if (!DbLIGetProfiles(ref strerrmsg))
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    return false;
                }

                DbLoginInterface.DbLoginIf.DbCSLogoff();
                DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.DbLISetLogonToken successfully completed", true, 1);

                // The user name is stored only after every step has succeeded.
                this.m_username = name;
                return true;
            }
        }

        /// <summary>
        /// Token logon for maintenance clients: it validates the token and records the user name
        /// only. It does not check the engine, read the profile or access level fields, or touch
        /// accesslevel, m_permissions or m_allowedprofiles.
        /// </summary>
        public bool DbLISetLogonTokenSystemMaintenance(string username, string dbliservername, string dbliserverport,
                                   string sid, int version, int length,
                                   ref AccessLevel accesslevel,
                                   ref string strerrmsg)
        {
            // Same shared lock as the other token logons, since the same static login-server calls
            // are made.
            lock (DbLIThreadLocking.Lock)
            {
                int nSID = 0;
                string name = "";

                m_sidstring = sid;
                name = "";
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.DbLISetLogonTokenSystemMaintenance", true, 1);
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "DbCapture server DbLogin connection " + dbliservername + ":" + dbliserverport, true, 1);

                if (!Connect(dbliservername, dbliserverport, 66048, 33024, ref strerrmsg))
                {
                    return false;
                }

                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "DbCapture server about to perform token logon on sid " + sid, true, 1);

                nSID = 0;

                // Zero means success; no session exists on failure, so only the disconnect is
                // needed.
                nSID = DbLoginInterface.DbLoginIf.DbCSSIDStrLogon(sid);
                if (nSID != 0)
                {
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "DbLogin error accessing SID, error code " + nSID;
                    return false;
                }

                // access session information from login server
                // the session from where this client is operated has been logged onto the login server
                // we are using the same session to access the information

                name = DbLoginInterface.DbLoginFcnWrap.GetUserName();
                if (name == "")
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "Error occurred in DbLogin system in attempting to access session user name";
                    return false;
                }

                // Both calls also run on success, so this method ends a successful logon without a
                // session or connection left on the login server.
                DbLoginInterface.DbLoginIf.DbCSLogoff();
                DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();

                this.m_username = name;

                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.DbLISetLogonTokenSystemMaintenance successfully completed", true, 1);
                return true;
            }
        }

        /// <summary>
        /// Token logon that also returns the resolved AccessLevel. After reading the user's fields
        /// it looks the level up in the DbCapPerms.xml definitions, falls back to the fixed level
        /// ladder when no definition matches, and converts the result to the engine bit mask with
        /// MapFromNewToOldPermSystem.
        /// </summary>
        public bool DbLISetLogonTokenEx(string username, string dbliservername, string dbliserverport,
                                       string sid, int version, int length,
                                       ref AccessLevel accesslevel,
                                       ref string strerrmsg)
        {
            lock (DbLIThreadLocking.Lock)
            {
                int nSID = 0;
                string name = "";

                nSID = 0;
                m_sidstring = sid;

                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.DbLISetLogonToken", true, 1);

                if (!COMAvailable(ref strerrmsg))
                {
                    return false;
                }
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "DbCapture server DbLogin connection " + dbliservername + ":" + dbliserverport, true, 1);

                if (!Connect(dbliservername, dbliserverport, 66048, 33024, ref strerrmsg))
                {
                    return false;
                }

                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "DbCapture server about to perform token logon on sid " + sid, true, 1);

                nSID = 0;

                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", ">>>>>>>>>about to SyriRia.DbLoginIf.DbCSSIDStrLogon", false, 3);
                nSID = DbLoginInterface.DbLoginIf.DbCSSIDStrLogon(sid);
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", ">>>>>>>>>SyriRia.DbLoginIf.DbCSSIDStrLogon complete", false, 3);

                if (nSID != 0)
                {
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "DbLogin error accessing SID, error code " + nSID;
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", strerrmsg, true, 1);
                    return false;
                }

                // access session information from login server
                // the session from where this client is operated has been logged onto the login server
                // we are using the same session to access the information

                name = "";

                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", ">>>>>>>>>about to SyriRia.DbLoginFcnWrap.GetUserName()", false, 3);
                name = DbLoginInterface.DbLoginFcnWrap.GetUserName();
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, ">>>>>>>>>SyriRia.DbLoginFcnWrap.GetUserName() complete", false, 3);

                if (name == "")
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "Error occurred in DbLogin system in attempting to access session user name";
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, strerrmsg, true, 1);
                    return false;
                }


                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, ">>>>>>>>>about to GetUserDataField(ProfilesAllowed, 4000)", false, 3);
                this.m_string_profiles = this.GetUserDataField("ProfilesAllowed", 4000);
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, ">>>>>>>>>GetUserDataField(ProfilesAllowed, 4000) complete", false, 3);

                if (this.m_string_profiles == "")
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "Profiles list has not been configured in DbLogin.";
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, strerrmsg, true, 1);
                    return false;
                }

                string p_permissions = "";
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, ">>>>>>>>>about to GetUserDataField(AccessLevel, 128)", false, 3);
                // Reads up to 128 characters here, against 64 in DbLISetLogonToken.
                p_permissions = this.GetUserDataField("AccessLevel", 128);
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, ">>>>>>>>>GetUserDataField(AccessLevel, 128) complete", false, 3);
                if (p_permissions == "")
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "Access level has not been configured in DbLogin.";
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, strerrmsg, true, 1);
                    return false;
                }

                //--------------
                // new technique using Permissions.xml file for definition of access levels

                AccessLevels objaccesslevels = new AccessLevels();
                // The permissions file is looked for in the folder of the executing assembly, with
                // a trailing separator added before the file name.
                string baseDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                Globals.AppendTrailingDirSeparators(ref baseDir);
                string accesslevelsfilename = baseDir + "DbCapPerms.xml";

                // The load is attempted only when the file exists; a missing file skips loading
                // and leaves the decision to the count check below.
                if (System.IO.File.Exists(accesslevelsfilename) && (!objaccesslevels.LoadXML(ref strerrmsg)))
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "Failed to read access levels";
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, strerrmsg, true, 1);
                    return false;
                }

                // With no defined levels the logon is refused, even though the fixed ladder below
                // could still map the value.
                if (objaccesslevels.AccList.Count == 0)
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    strerrmsg = "System does not have any access levels configured.";
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, strerrmsg, true, 1);
                    return false;
                }

                // Looks up the user's field text among the loaded definitions; null means none
                // matched.
                accesslevel = objaccesslevels.FindAccLevel(p_permissions);
                // if user not found then access level is determined by the below standard permissions
                // this is just for compatibility reasons.
                if (accesslevel == null)
                {
                    // The fixed ladder uses the same text tests as DbLISetLogonToken and applies
                    // one of five preset levels; any unmatched text gets level 5.
                    accesslevel = new AccessLevel();

                    if ((p_permissions == "1") || (p_permissions.ToUpper() == "LEVEL1") || (p_permissions.ToUpper() == "VIEW ONLY USER"))
                    {
                        accesslevel.ApplyLevel1();
                    }
                    else if ((p_permissions == "2") || (p_permissions.ToUpper() == "LEVEL2") || (p_permissions.ToUpper() == "INPUT USER"))
                    {
                        accesslevel.ApplyLevel2();
                    }
                    else if ((p_permissions == "3") || (p_permissions.ToUpper() == "LEVEL3") || (p_permissions.ToUpper() == "BASIC USER"))
                    {
                        accesslevel.ApplyLevel3();
                    }
                    else if ((p_permissions == "4") || (p_permissions.ToUpper() == "LEVEL4") || (p_permissions.ToUpper() == "PRIMARY USER"))
                    {
                        accesslevel.ApplyLevel4();
                    }
                    else
                    {
                        accesslevel.ApplyLevel5();
                    }
                }

                // map from new style of permissions to the old style ones that are used by the engine
                this.m_permissions = MapFromNewToOldPermSystem(accesslevel);
                //--------------

                System.Console.WriteLine(m_dblienvironment);
                // The converted mask goes to the engine; unlike DbLISetLogonToken, perms is not an
                // output here and the caller gets the AccessLevel instead.
                EngineIf.dbcsSetAccessLevel(this.m_comengine, ref name, ref this.m_permissions);

                // Fails when no system profile matches the user's list.
                if (!DbLIGetProfiles(ref strerrmsg))
                {
                    DbLoginInterface.DbLoginIf.DbCSLogoff();
                    DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, name, strerrmsg, true, 1);
                    return false;
                }

                DbLoginInterface.DbLoginIf.DbCSLogoff();

                DbLoginInterface.DbLoginIf.DisconnectFromDbLoginServer();

                this.m_username = name;
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISetLogonToken successfully completed", true, 1);
                return true;
            }
        }

        /// <summary>
        /// Builds the engine bit mask from an AccessLevel by adding a fixed value for each granted
        /// right. A read-only level gives 0 whatever else it grants. Example: not read-only with
        /// only AcceptDocument and DeleteDocument set gives 8+32+64+4 = 108, plus 1, 512 and 2, so
        /// 623.
        /// </summary>
        private int MapFromNewToOldPermSystem(AccessLevel accesslevel)
        {
            int permissions = 0;

            if (!accesslevel.ReadOnlyAccess)
            {
                permissions += 8 + 32 + 64 + 4;
                // Bit 1 is thus set for every level that is not read-only; CloseDocument tests
                // that bit before rewriting a page list.
                if (!accesslevel.ReadOnlyAccess)
                {
                    permissions += 1;
                }
                if (accesslevel.AcceptDocument)
                {
                    permissions += 512;
                }
                if (accesslevel.DeleteDocument)
                {
                    permissions += 2;
                }
                if (accesslevel.OnHoldDocument)
                {
                    permissions += 1024;
                }
                if (accesslevel.ReinstateDocument)
                {
                    permissions += 2048;
                }
                if (accesslevel.ReprocessDocument)
                {
                    permissions += 4096;
                }
                if (accesslevel.ModifyTemplateExtraction)
                {
                    permissions += 256 + 16 + 128;
                }
                // Any one of these four rights sets the single bit 8192.
                if ((accesslevel.ViewAllDBCStates) || (accesslevel.TemplateManager) ||
                    (accesslevel.DocumentLockMaintenance) || (accesslevel.AllowHiddenFields))
                {
                    permissions += 8192;
                }
                if (accesslevel.AdministrationAccess)
                {
                    permissions += 16384;
                }
                if (accesslevel.ShowExportedDocuments)
                {
                    permissions += 32768;
                }
                // Bit 65536 is the bit CloseDocument requires before saving a dirty template.
                if (accesslevel.EditTemplate)
                {
                    permissions += 65536;
                }

            }
            return permissions;
        }

        // access a user data field as configured in DbLogin
        private string GetUserDataField(string name, int len)
        {
            // Version 2 or later of the login interface also needs the environment and the
            // application name "dbcapture"; m_dbliversion is 0 until EngineInitLocal runs, which
            // selects the two-argument call.
            string ret = "";
            if (this.m_dbliversion >= 2)
            {
                ret = DbLoginInterface.DbLoginFcnWrap.GetUserDataField(m_dblienvironment, "dbcapture", name, len);
            }
            else
            {
                ret = DbLoginInterface.DbLoginFcnWrap.GetUserDataField(name, len);
            }
            return ret;
        }



        /// <summary>
        /// Opens the login-server connection and registers the client id; both steps must succeed.
        /// The first call reports success with a non-zero value, the opposite of DbCSSIDStrLogon,
        /// where zero means success.
        /// </summary>
        public bool Connect(string servername, string port, uint cal, uint key, ref string strerrmsg)
        {
            // Either value missing fails before any connection attempt.
            if (string.IsNullOrEmpty(servername) || string.IsNullOrEmpty(port))
            {
                strerrmsg = "Incomplete DbLogin server details provided";
                return false;
            }

            // Non-zero is success here; zero means the server could not be reached.
            int nSID = DbLoginInterface.DbLoginIf.ConnectToDbLoginServer(servername, port);

            if (nSID == 0)
            {
                strerrmsg = "Unable to connect to DbLogin server " + servername + ":" + port + ", contact administrator";
                return false;
            }

            // Zero means the client id was accepted.
            int nRet = DbLoginInterface.DbLoginIf.SetClientID(cal, key);
            if (nRet != 0)
            {
                strerrmsg = "Client side DbLogin set client ID failed, error code " + nRet;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the engine's result, or -1 when the engine is missing; the message text comes
        /// back in strmsg.
        /// </summary>
        public override int GetRejectMessage(int docid, ref string strmsg, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetRejectMessage", true, 1);
            if (!COMAvailable(ref strerrmsg))
            {
                return -1;
            }

            int retval = EngineIf.dbcsGetRejectMessage(m_comengine, ref docid, ref strmsg, ref strerrmsg);
            return retval;
        }

        /// <summary>
        /// Returns the engine's queue entries and slots as parallel arrays; each array is reset to
        /// empty first, so a missing engine still hands back empty arrays rather than null.
        /// </summary>
        public override bool GetLockedQueueEntrySlots2(ref Array qslots, ref Array lockedowners, ref Array lockedtimes, ref Array ocrrequests, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetLockedQueueEntrySlots", true, 1);
            // Once GetQueue or ResetQueue has refused a request on this session, the slot queries
            // are refused as well.
            if (m_qslotsrequested)
            {
                strerrmsg = "QSlots file based queue handling is no longer available, please update client to suitable version.";
                return false;
            }

            qslots = Array.CreateInstance(typeof(string), 0);
            lockedowners = Array.CreateInstance(typeof(string), 0);
            lockedtimes = Array.CreateInstance(typeof(string), 0);
            ocrrequests = Array.CreateInstance(typeof(string), 0);

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            bool ret = EngineIf.dbcsGetQueueEntriesAndSlots2(m_comengine, ref qslots, ref lockedowners, ref lockedtimes, ref ocrrequests, ref strerrmsg);
            if (!ret)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Variant that converts the engine's VBA collection of slots into a list; the owners,
        /// times and OCR request collections are fetched from the engine but not returned.
        /// </summary>
        public override bool GetLockedQueueEntrySlots(ref List<string> qslots, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetLockedQueueEntrySlots", true, 1);
            if (m_qslotsrequested)
            {
                strerrmsg = "QSlots file based queue handling is no longer available, please update client to suitable version.";
                return false;
            }

            VBA.Collection vbqslots = null;

            VBA.Collection vblockedowners = null;
            VBA.Collection vblockedtimes = null;
            VBA.Collection vbocrrequests = null;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            bool ret = EngineIf.dbcsGetQueueEntriesAndSlots(m_comengine, ref vbqslots, ref vblockedowners, ref vblockedtimes, ref vbocrrequests, ref strerrmsg);
            if (!ret)
            {
                return false;
            }

            qslots = new List<string>();
            // Each collection item is taken as a string; the caller's list is replaced, not
            // appended to.
            foreach (string item in vbqslots)
            {
                qslots.Add(item);
            }
            return true;
        }

        /// <summary>
        /// Queue query for clients that use the slot files; refused unless the registry's
        /// UseDatabase value is something other than "1" or "true".
        /// </summary>
        public override bool GetQueue(ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetQueue", true, 1);

            // A missing value defaults to "1", so without an explicit setting such as "0" the
            // request is refused and m_qslotsrequested is set.
            string ret = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
                    "UseDatabase", "1");

            // The digit is compared exactly and the word in any case, so "True" and "TRUE" both
            // refuse.
            if ((ret == "1") || (ret.ToUpper() == "TRUE"))
            {
                strerrmsg = "QSlots file based queue handling is no longer available, please update client to suitable version.";
                this.m_qslotsrequested = true;
                return false;
            }

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            queue = Array.CreateInstance(typeof(string), 0);
            documents = Array.CreateInstance(typeof(string), 0);
            profiles = Array.CreateInstance(typeof(string), 0);

            // m_serverversion goes by reference, so the engine may update the value GetVersion
            // reports.
            bool retval = EngineIf.dbcsGetQueueSlotsArrayOut(m_comengine, ref m_serverversion, ref queue, ref documents, ref profiles, ref strerrmsg);
            if (!retval)
            {
                return false;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetQueue successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Database queue query: returns the engine's result, negative for an error, together with
        /// one parallel array per column. The stamp, state message, OCR pending and additional data
        /// columns are requested from the engine but dropped here.
        /// </summary>
        public override int SQLGetQueue(ref int dbcstate, ref bool rejected,
            ref Array docids, ref Array dbcstates, ref Array onholds, ref Array onholdmsgs, ref Array pagecounts,
            ref Array datastates, ref Array datastatemsgs, ref Array datesscanned, ref Array docs, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SQLGetQueue", true, 1);

            if (!COMAvailable(ref strerrmsg))
            {
                return -1;
            }

            // Every output starts as an empty typed array, so callers see empty arrays rather than
            // null on the error paths after this point.
            docids = Array.CreateInstance(typeof(Int32), 0);
            dbcstates = Array.CreateInstance(typeof(Int32), 0);
            onholds = Array.CreateInstance(typeof(bool), 0);
            onholdmsgs = Array.CreateInstance(typeof(string), 0);
            pagecounts = Array.CreateInstance(typeof(Int32), 0);
            datastates = Array.CreateInstance(typeof(Int32), 0);
            datastatemsgs = Array.CreateInstance(typeof(string), 0);
            datesscanned = Array.CreateInstance(typeof(string), 0);
            docs = Array.CreateInstance(typeof(string), 0);

            // Receive engine columns that this overload does not return to the client.
            Array stampcounts = Array.CreateInstance(typeof(string), 0);
            Array stampmsgs = Array.CreateInstance(typeof(string), 0);
            Array stampids = Array.CreateInstance(typeof(Int32), 0);
            Array dbcstatemsgs = Array.CreateInstance(typeof(string), 0);
            Array isocrpendings = Array.CreateInstance(typeof(Int32), 0);
            Array additionaldata = Array.CreateInstance(typeof(string), 0);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsSQLGetQueue", false, 1);

            int retval = EngineIf.dbcsSQLGetQueue(m_comengine, ref m_serverversion,
            ref dbcstate, ref rejected,
            ref docids, ref dbcstates, ref onholds, ref onholdmsgs, ref pagecounts,
            ref datastates, ref datastatemsgs,
            ref datesscanned,
            ref stampcounts,
            ref stampmsgs,
            ref stampids,
            ref dbcstatemsgs,
            ref isocrpendings,
            ref additionaldata,
            ref docs, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsSQLGetQueue complete", false, 1);

            // Only a negative value is an error; zero and positive values go back to the caller
            // unchanged.
            if (retval < 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return retval;
            }

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SQLGetQueue successfully completed", true, 1);
            return retval;
        }

        /// <summary>
        /// Same query as SQLGetQueue but returning the primary and secondary template id, text and
        /// type columns instead of the stamp columns; it logs under the same SQLGetQueue name.
        /// </summary>
        public override int SQLGetQueue2(ref int dbcstate, ref bool rejected,
            ref Array docids, ref Array dbcstates, ref Array onholds, ref Array onholdmsgs, ref Array pagecounts,
            ref Array datastates, ref Array datastatemsgs, ref Array datesscanned,
            ref Array primarytplids, ref Array primarytpltexts, ref Array secondarytplids,
            ref Array secondarytpltexts, ref Array templatetypes, ref Array templatetypedisplays,
            ref Array docs, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SQLGetQueue", true, 1);
            if (!COMAvailable(ref strerrmsg))
            {
                return -1;
            }

            docids = Array.CreateInstance(typeof(Int32), 0);
            dbcstates = Array.CreateInstance(typeof(Int32), 0);
            onholds = Array.CreateInstance(typeof(bool), 0);
            onholdmsgs = Array.CreateInstance(typeof(string), 0);
            pagecounts = Array.CreateInstance(typeof(Int32), 0);
            datastates = Array.CreateInstance(typeof(Int32), 0);
            datastatemsgs = Array.CreateInstance(typeof(string), 0);
            datesscanned = Array.CreateInstance(typeof(string), 0);
            docs = Array.CreateInstance(typeof(string), 0);
            primarytplids = Array.CreateInstance(typeof(string), 0);
            primarytpltexts = Array.CreateInstance(typeof(string), 0);
            secondarytplids = Array.CreateInstance(typeof(Int32), 0);
            secondarytpltexts = Array.CreateInstance(typeof(string), 0);
            templatetypes = Array.CreateInstance(typeof(Int32), 0);
            templatetypedisplays = Array.CreateInstance(typeof(string), 0);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsSQLGetQueue", false, 1);

            int retval = EngineIf.dbcsSQLGetQueue(m_comengine, ref m_serverversion,
            ref dbcstate, ref rejected,
            ref docids, ref dbcstates, ref onholds, ref onholdmsgs, ref pagecounts,
            ref datastates, ref datastatemsgs,
            ref datesscanned,
            ref primarytplids, ref primarytpltexts, ref secondarytplids,
            ref secondarytpltexts, ref templatetypes, ref templatetypedisplays,
            ref docs, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsSQLGetQueue complete", false, 1);

            if (retval < 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return retval;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SQLGetQueue successfully completed", true, 1);
            return retval;
        }

        /// <summary>
        /// Calls the engine helper without the session's engine object; any exception is caught,
        /// appended to errmessage and reported as false.
        /// </summary>
        public override bool TryGetDocumentChangeFlag(int docid, int dbcstate, bool reject, ref string errmessage)
        {
            bool retval = false;
            try
            {
                retval = EngineIf.TryGetDocumentChangeFlag(docid, dbcstate, reject, ref errmessage);
            }
            catch (Exception eX)
            {
                errmessage = errmessage + "error caught in clientinteractive : " + eX.Message;
            }
            return retval;
        }

        /// <summary>
        /// Passes straight to the engine without a COMAvailable check; true when the failed entries
        /// were reset.
        /// </summary>
        public override bool SQLResetFailedEntries(ref string strerrmsg)
        {
            bool retval = false;

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SQLResetFailedEntries", true, 1);
            retval = EngineIf.dbcsSQLResetFailedEntries(m_comengine, ref strerrmsg);
            if (retval)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SQLResetFailedEntries successfully completed", true, 1);
            }
            return retval;
        }

        // assumes a 2D array as a list of string arrays
        private List<string[]> ArrayToList(Array arrin)
        {
            // Turns a string[,] into one array per row, e.g. a 3 by 2 array becomes three arrays
            // of two strings. Any other array type makes the cast below throw
            // InvalidCastException.
            List<string[]> lst = new List<string[]>();

            string[,] arr = (string[,])arrin;

            Int32 numentitiesout = arr.GetLength(0);
            Int32 numdatapercol = arr.GetLength(1);
            for (int i = 0; i < numentitiesout; i++)
            {
                string[] newarr = new string[numdatapercol];
                for (int j = 0; j < numdatapercol; j++)
                {
                    newarr[j] = arr[i, j];
                }
                lst.Add(newarr);
            }
            return lst;
        }


        /// <summary>
        /// Mode 1 asks the engine to reset only failed entries; ResetQueueAllEntries uses mode 0.
        /// </summary>
        public override bool ResetQueueFailedEntries(ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ResetQueueFailedEntries", true, 1);
            return ResetQueue(1, ref queue, ref documents, ref profiles, ref strerrmsg);
        }

        public override bool ResetQueueAllEntries(ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ResetQueueAllEntries", true, 1);
            return ResetQueue(0, ref queue, ref documents, ref profiles, ref strerrmsg);
        }


        /// <summary>
        /// Shared body of both reset requests: refused under the same UseDatabase rule as GetQueue,
        /// otherwise the engine resets the queue and returns the new slot arrays.
        /// </summary>
        private bool ResetQueue(int mode, ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg)
        {
            bool retval = false;
            string ret = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
                    "UseDatabase", "1");

            if ((ret == "1") || (ret.ToUpper() == "TRUE"))
            {
                strerrmsg = "QSlots file based queue handling is no longer available, please update client to suitable version.";
                this.m_qslotsrequested = true;
                return false;
            }

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            queue = Array.CreateInstance(typeof(string), 0);
            documents = Array.CreateInstance(typeof(string), 0);
            profiles = Array.CreateInstance(typeof(string), 0);

            retval = EngineIf.dbcsResetQueueArrayOut(m_comengine, ref m_serverversion, ref queue, ref documents, ref profiles, ref mode, ref strerrmsg);
            if (!retval)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// List form of the slot queue query. Each queue slot becomes its newline-split fields,
        /// each template name its profile data, and each document string a row of [first value,
        /// second value, item count, items...]. The queue, documents and profiles lists must be
        /// non-null because rows are appended to them.
        /// </summary>
        public override bool GetQueue(ref List<string[]> queue, ref List<string[]> documents, ref List<string[]> profiles, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetQueue should not be used!!!", true, 1);
            string ret = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
                    "UseDatabase", "1");

            if ((ret == "1") || (ret.ToUpper() == "TRUE"))
            {
                strerrmsg = "QSlots file based queue handling is no longer available, please update client to suitable version.";
                this.m_qslotsrequested = true;
                return false;
            }
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            Array queuearr = Array.CreateInstance(typeof(string), 0);
            Array docsarr = Array.CreateInstance(typeof(string), 0);
            Array tplarr = Array.CreateInstance(typeof(string), 0);

            bool retval = EngineIf.dbcsGetQueueSlotsArrayOut(m_comengine, ref m_serverversion, ref queuearr, ref docsarr, ref tplarr, ref strerrmsg);
            if (!retval)
            {
                return false;
            }
            // The three arrays are indexed together, so they must have equal lengths.
            if ((queuearr.Length != docsarr.Length) || (queuearr.Length != tplarr.Length))
            {
                strerrmsg = "Incorrect document data format, inconsistant collection sizes";
                return false;
            }
            // each queue slot as its values (docid, date scanned, dbc state, reject), each profile as the client reads it
            for (int i = 0; i < queuearr.Length; i++)
            {
                queue.Add(((string)queuearr.GetValue(i)).Split('\n'));
                // FindProfile returns null for an unknown name, so each template name here must
                // match a loaded profile before GetData can be called on it.
                profiles.Add(FindProfile((string)tplarr.GetValue(i)).GetData(m_clientversion));
            }
            string resttodo;
            string status;
            string statusmsg;
            string strre;
            string[] reslt;
            int count;
            int counter;
            string[] newarr;

            foreach (string dataitem in docsarr)
            {
                //Read status and status message into arrays
                resttodo = dataitem;
                status = "";
                statusmsg = "";
                strre = "";
                reslt = new string[] { };
                count = 0;
                // A null entry stops the loop and later entries are not converted; rows added so
                // far are kept and true is still returned.
                if (dataitem == null)
                {
                    break;
                }
                else
                {
                    // Globals.NextValue takes the next value off resttodo; the first goes to
                    // statusmsg and the second to strre.
                    retval = Globals.NextValue(ref resttodo, ref status);
                    if (!retval)
                    {
                        strerrmsg = "Incorrect document data format, status error";
                        return false;
                    }
                    statusmsg = status;
                    retval = Globals.NextValue(ref resttodo, ref status);
                    if (!retval)
                    {
                        strerrmsg = "Incorrect document data format, status message error";
                        return false;
                    }
                    strre = status;

                    // The rest must hold whole groups of four lines. Example: "a\nb\nc\nd" gives
                    // count 4 and passes, three lines fail. An empty remainder splits into one
                    // empty item and fails, while a null remainder leaves count 0.
                    if (resttodo != null)
                    {
                        reslt = resttodo.Split(new char[] { '\n' });
                        count = reslt.Length;
                        if ((count % 4 != 0))
                        {
                            strerrmsg = "Incorrect document data format, tags error";
                            return false;
                        }
                        System.Console.WriteLine(reslt.Length);
                    }


                    // Items go to positions 3 onward because counter is advanced before each
                    // store; with count 4 the row has 7 entries.
                    counter = 2;
                    newarr = new string[3 + count];
                    newarr[0] = statusmsg;
                    newarr[1] = strre;
                    newarr[2] = count.ToString();
                    foreach (string item in reslt)
                    {
                        counter = counter + 1;
                        newarr[counter] = item;
                    }
                    documents.Add(newarr);
                }


            }
            return true;
        }

        // used to get information for the profile/configure manager client
        public override bool fileGetProfiles(ref List<string[]> profiles, ref string strerrmsg)
        {
            // Returns name and display name pairs from the engine's profile strings into the
            // non-null profiles list. Each string must be "name\ndisplay": "INV\nInvoices" gives
            // ["INV","Invoices"], while "\nX" (delimiter first) or a three-part string is skipped.
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.fileGetProfiles", true, 1);

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            Array retarr = Array.CreateInstance(typeof(string), 0);

            EngineIf.dbcsGetProfilesDataArrayOut(m_comengine, ref retarr);
            int delimidx;
            char[] delimiterChars;
            string[] textarr;

            foreach (string data in retarr)
            {
                if (data != null)
                {
                    delimidx = data.IndexOf("\n");

                    // The second test holds whenever IndexOf found the delimiter, so in effect
                    // only a missing delimiter or one at position 0 is rejected here.
                    if ((delimidx > 0) && (delimidx <= (data.Length - 1)))
                    {
                        delimiterChars = new char[] { '\n' };
                        textarr = data.Split(delimiterChars);
                        if (textarr.Length == 2)
                        {
                            profiles.Add(textarr);
                        }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// Returns [name, display name] for each profile the user may select, appended to the
        /// non-null profiles list.
        /// </summary>
        public override bool DbLIGetProfiles(ref List<string[]> profiles, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLIGetProfiles", true, 1);

            // The allowed list is rebuilt only when empty, so after a successful logon this
            // returns the logon-time list.
            if ((m_allowedprofiles.Count == 0) && (!DbLIGetProfiles(ref strerrmsg)))
            {
                return false;
            }

            string[] data;
            foreach (Profile item in m_allowedprofiles)
            {
                data = new string[2];
                data[0] = item.Name;
                data[1] = item.DisplayName;
                profiles.Add(data);
            }
            return true;
        }

        /// <summary>
        /// Rebuilds m_allowedprofiles from the comma list. Example: "INV, CRN ,XYZ" gives INV and
        /// CRN when those names exist in m_profiles (in any case) and drops XYZ; a name listed
        /// twice is added twice. Fails when m_profiles is empty or nothing matched.
        /// </summary>
        private bool DbLIGetProfiles(ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "DbLIGetProfiles system profile count = " + this.m_profiles.Count +
                                           " user access profiles = " + this.m_string_profiles, true, 1);

            if (this.m_profiles.Count == 0)
            {
                strerrmsg = "Unable to find any DbCapture system profiles";
                return false;
            }

            char[] ch = new char[1];
            ch[0] = ',';
            string[] allowedProfiles = m_string_profiles.Split(ch);

            // Cleared before filling, so a failed rebuild leaves the list empty rather than
            // holding the previous entries.
            m_allowedprofiles.Clear();
            string s;
            Profile profile;
            foreach (string allowedProfile in allowedProfiles)
            {
                s = allowedProfile.TrimStart();
                s = s.TrimEnd();

                profile = FindProfile(s);
                if (profile != null)
                {
                    m_allowedprofiles.Add(profile);
                }
            }

            if (m_allowedprofiles.Count == 0)
            {
                strerrmsg = "Do not have access to any system profiles";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads profiles 1 through the engine's count into m_profiles in engine order; an
        /// exception stops the loop and leaves the profiles read before it in the list.
        /// </summary>
        private bool GetAllProfiles(ref string strerrmsg)
        {
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            this.m_profiles.Clear();


            try
            {
                // Engine profile numbers are 1-based, hence the loop from 1 to numofprof
                // inclusive.
                int numofprof = EngineIf.COMGetNumProfiles(m_comengine);
                for (int i = 1; i <= numofprof; i++)
                {
                    Profile profile = this.COMCreateProfile_DLLMethod(i);
                    this.m_profiles.Add(profile);
                }
            }
            catch (Exception eX)
            {
                strerrmsg = "Unable to reference server object, check DbCapture installation" + "\r\n" + eX.Message;
                Console.WriteLine(strerrmsg);
                return false;
            }
            return true;
        }

        public override string FileDependances(ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.FileDependencies", true, 1);

            if (!COMAvailable(ref strerrmsg))
            {
                return null;
            }

            string exefile = "";
            string strTmpDepText = "";
            string curpath = "";

            // Called before the try block, so an exception from the engine here is not caught by
            // it.
            string ret = EngineIf.dbcsFileDependances(m_comengine);

            try
            {
                // GetEntryAssembly describes the host process's executable, not this library.
                curpath = System.Reflection.Assembly.GetEntryAssembly().Location;
                exefile = System.IO.Path.GetFileName(curpath);
                strTmpDepText = FileVersionInfo.GetVersionInfo(curpath).FileVersion;
            }
            catch (Exception eX)
            {
                Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, eX.ToString(), true, 1);
            }

            // Only a non-empty version string adds the prefix line.
            if (!string.IsNullOrEmpty(strTmpDepText))
            {
                ret = exefile + " " + strTmpDepText + "\r\n" + ret;
            }

            return ret;
        }



        /// <summary>
        /// Engine licence check; a zero result leaves the session's licence fields unchanged, any
        /// other value stores the returned number, company and line level flag.
        /// </summary>
        public override int LicenceValidation(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.LicenceValidation", true, 1);
            if (!COMAvailable(ref strerrmsg))
            {
                return 0;
            }

            int iret = EngineIf.dbcsLicenseValidation(m_comengine, ref licensenumber, ref companyname, ref linelevelenabled, ref strerrmsg);

            if (iret == 0)
            {
                return 0;
            }

            // Stored only on a non-zero engine result; m_linelevelenabled later decides whether
            // line level is forced on when a document opens.
            this.m_licensenumber = licensenumber;
            this.m_companyname = companyname;
            this.m_linelevelenabled = linelevelenabled;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.LicenceValidation successfully completed", true, 1);
            return iret;
        }





        /// <summary>
        /// As LicenceValidation, also storing the PDF support flag.
        /// </summary>
        public override int LicenceValidation2(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool pdfsupport, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.LicenceValidation2", true, 1);
            if (!COMAvailable(ref strerrmsg))
            {
                return 0;
            }

            int iret = EngineIf.dbcsLicenseValidation2(m_comengine, ref licensenumber, ref companyname, ref linelevelenabled, ref pdfsupport, ref strerrmsg);

            if (iret == 0)
            {
                return 0;
            }

            this.m_licensenumber = licensenumber;
            this.m_companyname = companyname;
            this.m_linelevelenabled = linelevelenabled;
            this.m_pdfsupport = pdfsupport;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.LicenceValidation2 successfully completed", true, 1);
            return iret;
        }

        /// <summary>
        /// As LicenceValidation2, also storing the OCR flag that CloseDocument tests before saving
        /// templates.
        /// </summary>
        public override int LicenceValidation3(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool ocrenabled, ref bool pdfsupport, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.LicenceValidation3", true, 1);
            if (!COMAvailable(ref strerrmsg))
            {
                return 0;
            }

            int iret = EngineIf.dbcsLicenseValidation3(m_comengine, ref licensenumber, ref companyname, ref linelevelenabled, ref ocrenabled, ref pdfsupport, ref strerrmsg);

            if (iret == 0)
            {
                return 0;
            }

            this.m_licensenumber = licensenumber;
            this.m_companyname = companyname;
            this.m_linelevelenabled = linelevelenabled;
            this.m_ocrenabled = ocrenabled;
            this.m_pdfsupport = pdfsupport;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.LicenceValidation3 successfully completed", true, 1);
            return iret;
        }

        /// <summary>
        /// Selects a profile by name through the engine, falling back to the engine's first
        /// available profile when the name is unknown; name then returns the profile actually
        /// chosen. Lookup results other than -2 and -1, including 0, return true.
        /// </summary>
        public override bool fileSelectProfile(ref string name, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.fileSelectProfile", true, 1);
            int nret = 0;
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            // select profile by name if exist
            nret = this.fileSelectProfileByName(name, ref strerrmsg);
            // -2 is an engine refusal and ends the request; -10 cannot occur because the engine
            // was checked just above.
            if (nret == -2)
            {
                return false;
            }
            // -1 means the engine knows no profile by that name, so the engine is asked for its
            // first available one instead.
            if (nret == -1)
            {
                // die Profile existiert nicht, wir versuchen das erste verfuegbare Profile zu selektieren
                Profile objprofile = fileSelectFirstAvailableProfile(ref strerrmsg);

                if (objprofile == null)
                {
                    return false;
                }
                name = objprofile.Name;
            }

            return true;
        }

        // variant that also returns the profile data
        public override bool fileSelectProfile(ref string name, ref string[] profiledata, ref string strerrmsg)
        {
            // Same fallback as the overload above; profiledata comes from the lookup or from the
            // fallback profile's GetData for the current client version.
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.fileSelectProfile", true, 1);
            int nret = 0;
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            // select profile by name if exist
            nret = this._fileSelectProfileByName(name, ref profiledata, ref strerrmsg);
            if (nret == -2)
            {
                return false;
            }
            if (nret == -1)
            {
                // die Profile existiert nicht, wir versuchen das erste verfuegbare Profile zu selektieren
                Profile objprofile = this.fileSelectFirstAvailableProfile(ref strerrmsg);

                if (objprofile == null)
                {
                    return false;
                }
                name = objprofile.Name;
                profiledata = objprofile.GetData(this.m_clientversion);
            }

            return true;
        }

        // i.e. DbLogin format seleccting profile
        public override bool DbLISelectProfile(ref string name, ref string strerrmsg)
        {
            // Login-server variant: the name must be in the user's allowed list. On -1 (unknown
            // name) the first allowed profile is used instead; -2 means no permission or an engine
            // refusal and returns false.
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISelectProfile 1", true, 1);
            int nret = 0;
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            // select profile by name if exist
            nret = this._DbLISelectProfileByName(name, ref strerrmsg);
            // -3 cannot occur here because the engine was checked just above.
            if (nret == -2)
            {
                return false;
            }
            if (nret == -1)
            {
                // die Profile existiert nicht, wir versuchen das erste verfuegbare Profile zu selektieren
                Profile objprofile = DbLISelectFirstAvailableProfile(ref strerrmsg);

                if (objprofile == null)
                {

                    return false;
                }
                name = objprofile.Name;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISelectProfile 1 successfully completed", true, 1);
            return true;
        }

        // added profiledata parameter
        public override bool DbLISelectProfile(ref string name, ref string[] profiledata, ref string strerrmsg)
        {
            // Unlike the overload above, any negative lookup result, a permission refusal
            // included, falls back to the first allowed profile.
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISelectProfile 2", true, 1);
            int nret = 0;
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            // select profile by name if exist
            nret = this._DbLISelectProfileByName(name, ref profiledata, ref strerrmsg);
            // A negative result here covers -1, -2 and -3 alike.
            if (nret < 0)
            {
                // das Profile existiert nicht, wir versuchen das erste verfuegbare Profile zu selektieren
                Profile objprofile = DbLISelectFirstAvailableProfile(ref strerrmsg);

                if (objprofile == null)
                {
                    return false;
                }
                name = objprofile.Name;
                profiledata = objprofile.GetData(this.m_clientversion);
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISelectProfile 2 successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Logging wrapper; returns 1 on success, -1 unknown name, -2 engine refusal, 0 for a name
        /// the session has no Profile for, -10 without an engine.
        /// </summary>
        public override int fileSelectProfileByName(string name, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.fileSelectProfileByName", true, 1);
            return _fileSelectProfileByName(name, ref strerrmsg);
        }

        public override int fileSelectProfileByName(string name, ref string[] profiledata, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.fileSelectProfileByName", true, 1);
            return _fileSelectProfileByName(name, ref profiledata, ref strerrmsg);
        }
        /// <summary>
        /// Asks the engine to select the profile by name, then finds the matching Profile object,
        /// preferring the cached rebuild. Returns 1 on success, the engine's -1 or -2 unchanged, 0
        /// when the engine accepted a name this session has no profile for, and -10 without an
        /// engine.
        /// </summary>
        private int _fileSelectProfileByName(string name, ref string strerrmsg)
        {
            // select profile by name if exist

            if (!COMAvailable(ref strerrmsg))
            {
                return -10;
            }

            int nret = EngineIf.dbcsSetProfile(m_comengine, ref name, ref strerrmsg);

            if (nret == -2)
            {
                return nret;
            }
            if (nret == -1)
            {
                return nret;
            }

            // profile ordnungsgemaess geladen
            Profile objprofile;

            // usecache means the profile came from m_profiles and still has to be rebuilt into the
            // cache.
            bool usecache = false;
            objprofile = this.FindProfile(this.m_cachedprofiles, name);
            if (objprofile == null)
            {
                objprofile = this.FindProfile(name);
                usecache = true;
            }

            // The engine accepted a name this session has no Profile for; reported with 0.
            if (objprofile == null)
            {
                strerrmsg = "Unexpected error occurred during selection of profile";
                return 0;
            }

            // it went fine so we cache this profile
            if (usecache)
            {
                // The engine's current profile number; only a positive number can be rebuilt,
                // otherwise the m_profiles entry is used uncached.
                int prfidx = EngineIf.ProfileIndex(m_comengine);
                if (prfidx > 0)
                {
                    objprofile = this.COMCreateProfile_DLLMethod(prfidx);
                    this.m_cachedprofiles.Add(objprofile);

                }
            }

            // Profil ist komplett ordnungsgemaess geladen
            this.m_profile = objprofile;
            return 1;
        }


        /// <summary>
        /// Rebuilds the engine's currently selected profile; zero from ProfileIndex means none is
        /// selected and returns null with a message.
        /// </summary>
        public Profile COMCreateProfile_DLLMethod(ref string strerrmsg)
        {
            int port = EngineIf.ProfileIndex(m_comengine);
            if (port == 0)
            {
                strerrmsg = "Failed to connect to document profile, unexpected system error";
                return null;
            }

            return this.COMCreateProfile_DLLMethod(port);
        }

        /// <summary>
        /// Reads one engine profile, by its 1-based number, into a new Profile: 23 numbered
        /// attributes, then fields, line headers, pseudo fields, allowed users, state messages,
        /// on-hold reasons and delete reasons, each counted first and read from 1 to the count.
        /// Every call does a full round of COM reads.
        /// </summary>
        private Profile COMCreateProfile_DLLMethod(int comprofileidx)
        {
            long i = 0;
            long ncount = 0;
            Profile objprofile = new Profile();

            // The attribute numbers select which profile value the engine returns; they must stay
            // in step with the engine's numbering.
            objprofile.Name = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 1);
            objprofile.DisplayName = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 2);
            objprofile.TemplateDir = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 3);
            objprofile.Version = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 4);
            objprofile.ValidateScript = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 5);
            objprofile.ExportScript = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 6);
            objprofile.TemplateConfig = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 7);
            objprofile.InternalValidateLevel = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 8);
            objprofile.FlattenDuplex = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 9);
            objprofile.OCRAllPages = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 10);
            objprofile.LineLevel = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 11);
            objprofile.DocEndMarkInclusive = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 12);
            objprofile.DocEndMarkSideMode = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 13);
            objprofile.ExpectedAttachments = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 14);
            objprofile.LineDataRowSpaceMax = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 15);
            objprofile.LineDataEntitySpaceMax = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 16);
            objprofile.DeleteScript = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 17);
            objprofile.RejectScript = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 18);
            objprofile.DeletePrompt = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 19);
            objprofile.OnEntryScript = EngineIf.COMGetProfileDataString(m_comengine, comprofileidx, 20);
            objprofile.InvalidState = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 21);
            objprofile.OCREnabled = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 22);
            objprofile.LineLevelEnabled = EngineIf.COMGetProfileDataInt(m_comengine, comprofileidx, 23);


            // --- just to be sure that we're starting with empty collections so that we not add duplicates.
            objprofile.Fields.Clear();

            // Field attributes 1 to 13 are read for each field.
            long numfields = EngineIf.COMGetNumFields(m_comengine, comprofileidx);
            for (i = 1; i <= numfields; i++)
            {
                Field objfield = new Field();
                objfield.Name = EngineIf.COMGetFieldDataString(m_comengine, comprofileidx, (int)i, 1);
                objfield.DisplayName = EngineIf.COMGetFieldDataString(m_comengine, comprofileidx, (int)i, 2);
                objfield.DataType = EngineIf.COMGetFieldDataInt(m_comengine, comprofileidx, (int)i, 3);
                objfield.DataLocation = EngineIf.COMGetFieldDataInt(m_comengine, comprofileidx, (int)i, 4);
                objfield.Candidate = EngineIf.COMGetFieldDataString(m_comengine, comprofileidx, (int)i, 5);
                objfield.InternalValidateLevel = EngineIf.COMGetFieldDataInt(m_comengine, comprofileidx, (int)i, 6);
                objfield.DefaultValue = EngineIf.COMGetFieldDataString(m_comengine, comprofileidx, (int)i, 7);
                objfield.CaptionSearch = EngineIf.COMGetFieldDataString(m_comengine, comprofileidx, (int)i, 8);
                objfield.Catagory = EngineIf.COMGetFieldDataInt(m_comengine, comprofileidx, (int)i, 9);
                objfield.Hidden = EngineIf.COMGetFieldDataInt(m_comengine, comprofileidx, (int)i, 10);
                objfield.Pattern = EngineIf.COMGetFieldDataString(m_comengine, comprofileidx, (int)i, 11);
                objfield.Patternmode = EngineIf.COMGetFieldDataInt(m_comengine, comprofileidx, (int)i, 12);
                objfield.PatternAllowOverride = EngineIf.COMGetFieldDataInt(m_comengine, comprofileidx, (int)i, 13);
                objprofile.Fields.Add(objfield);
            }
            // finished reading fields for this profile

            // Line Level Headers 
            objprofile.LineHeaders.Clear();

            // Line header attributes 1 to 6 and 8 to 10 are read for each header.
            long numheaders = EngineIf.COMGetNumLineHeaders(m_comengine, comprofileidx);
            for (i = 1; i <= numheaders; i++)
            {
                LineHeader objHeader = new LineHeader();
                objHeader.Name = EngineIf.COMGetLineHeaderString(m_comengine, comprofileidx, (int)i, 1);
                objHeader.DisplayName = EngineIf.COMGetLineHeaderString(m_comengine, comprofileidx, (int)i, 2);
                objHeader.DataType = EngineIf.COMGetLineHeaderInt(m_comengine, comprofileidx, (int)i, 3);
                objHeader.Flags = EngineIf.COMGetLineHeaderInt(m_comengine, comprofileidx, (int)i, 4);
                objHeader.InternalValidationLevel = EngineIf.COMGetLineHeaderInt(m_comengine, comprofileidx, (int)i, 5);
                objHeader.Hidden = EngineIf.COMGetLineHeaderInt(m_comengine, comprofileidx, (int)i, 6);
                objHeader.Pattern = EngineIf.COMGetLineHeaderString(m_comengine, comprofileidx, (int)i, 8);
                objHeader.PatternMode = EngineIf.COMGetLineHeaderInt(m_comengine, comprofileidx, (int)i, 9);
                objHeader.PatternAllowOverride = EngineIf.COMGetLineHeaderInt(m_comengine, comprofileidx, (int)i, 10);
                objprofile.LineHeaders.Add(objHeader);
            }
            // finished reading line headers for this profile


            // pseudo fields
            objprofile.PseudoFields.Clear();

            // Pseudo fields reuse the Field type but only attributes 1 to 10 are read, so their
            // pattern settings stay at the Field defaults.
            numfields = EngineIf.COMGetNumPseudoFields(m_comengine, comprofileidx);
            for (i = 1; i <= numfields; i++)
            {
                Field objtempfield = new Field();
                objtempfield.Name = EngineIf.COMGetPseudoFieldDataString(m_comengine, comprofileidx, (int)i, 1);
                objtempfield.DisplayName = EngineIf.COMGetPseudoFieldDataString(m_comengine, comprofileidx, (int)i, 2);
                objtempfield.DataType = EngineIf.COMGetPseudoFieldDataInt(m_comengine, comprofileidx, (int)i, 3);
                objtempfield.DataLocation = EngineIf.COMGetPseudoFieldDataInt(m_comengine, comprofileidx, (int)i, 4);
                objtempfield.Candidate = EngineIf.COMGetPseudoFieldDataString(m_comengine, comprofileidx, (int)i, 5);
                objtempfield.InternalValidateLevel = EngineIf.COMGetPseudoFieldDataInt(m_comengine, comprofileidx, (int)i, 6);
                objtempfield.DefaultValue = EngineIf.COMGetPseudoFieldDataString(m_comengine, comprofileidx, (int)i, 7);
                objtempfield.CaptionSearch = EngineIf.COMGetPseudoFieldDataString(m_comengine, comprofileidx, (int)i, 8);
                objtempfield.Catagory = EngineIf.COMGetPseudoFieldDataInt(m_comengine, comprofileidx, (int)i, 9);
                objtempfield.Hidden = EngineIf.COMGetPseudoFieldDataInt(m_comengine, comprofileidx, (int)i, 10);
                objprofile.PseudoFields.Add(objtempfield);

            }
            // end of adding pseudo fields

            objprofile.UsersAllowed.Clear();
            ncount = EngineIf.COMGetNumUsers(m_comengine, comprofileidx);
            for (i = 1; i <= ncount; i++)
            {
                // This call takes the user number before the profile number, the reverse order of
                // the other getters.
                string username = EngineIf.COMGetUser(m_comengine, (int)i, comprofileidx);
                objprofile.UsersAllowed.Add(username);
            }

            objprofile.DbcStates.Clear();

            ncount = EngineIf.COMGetNumDbcStates(m_comengine, comprofileidx);
            for (i = 1; i <= ncount; i++)
            {
                string strmsg = "";
                string stronholdmsg = "";
                int dbcstate = 0;

                dbcState objdbcstate = new dbcState();
                // State number and both display messages come back by reference.
                EngineIf.COMGetDbcStateData(m_comengine, comprofileidx, (int)i, ref dbcstate, ref strmsg, ref stronholdmsg);

                objdbcstate.State = dbcstate;
                objdbcstate.TbcDisplayMessage = strmsg;
                objdbcstate.OnHoldDisplayMessage = stronholdmsg;

                objprofile.DbcStates.Add(objdbcstate);

            }


            objprofile.OnHoldReasons.Clear();
            ncount = EngineIf.COMGetNumOnHoldReasons(m_comengine, comprofileidx);
            for (i = 1; i <= ncount; i++)
            {
                objprofile.OnHoldReasons.Add(EngineIf.COMGetNumOnHoldReason(m_comengine, comprofileidx, (int)i));
            }

            objprofile.DeleteReasons.Clear();
            ncount = EngineIf.COMGetNumDeleteReasons(m_comengine, comprofileidx);
            for (i = 1; i <= ncount; i++)
            {
                objprofile.DeleteReasons.Add(EngineIf.COMGetNumDeleteReason(m_comengine, comprofileidx, (int)i));
            }

            return objprofile;
        }

        /// <summary>
        /// As the other overload, also returning profile data. Here m_profile is set before the
        /// cache rebuild, and profiledata is taken from the rebuilt copy when one was made.
        /// </summary>
        private int _fileSelectProfileByName(string name, ref string[] profiledata, ref string strerrmsg)
        {
            // select profile by name if exist

            if (!COMAvailable(ref strerrmsg))
            {
                return -10;
            }

            int nret = EngineIf.dbcsSetProfile(m_comengine, ref name, ref strerrmsg);

            if (nret == -2)
            {
                return nret;
            }
            if (nret == -1)
            {
                return nret;
            }

            // profile ordnungsgemaess geladen
            Profile objprofile;

            bool usecache = false;
            objprofile = this.FindProfile(this.m_cachedprofiles, name);
            if (objprofile == null)
            {
                objprofile = this.FindProfile(name);
                usecache = true;
            }

            if (objprofile == null)
            {
                strerrmsg = "Unexpected error occurred during selection of profile";
                return 0;
            }

            // Profil ist komplett ordnungsgemaess geladen
            this.m_profile = objprofile;

            // it went fine so we cache this profile
            if (usecache)
            {
                int prfidx = EngineIf.ProfileIndex(m_comengine);
                if (prfidx > 0)
                {
                    objprofile = this.COMCreateProfile_DLLMethod(prfidx);
                    this.m_cachedprofiles.Add(objprofile);

                }
            }

            profiledata = objprofile.GetData(this.m_clientversion);
            return 1;
        }



        /// <summary>
        /// Logging wrapper; see _DbLISelectProfileByName for the return codes.
        /// </summary>
        public override int DbLISelectProfileByName(string name, ref string strerrmsg)
        {
            int ret = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISelectProfileByName 1", true, 1);
            ret = this._DbLISelectProfileByName(name, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISelectProfileByName 1 successfully completed", true, 1);
            return ret;
        }

        public override int DbLISelectProfileByName(string name, ref string[] profiledata, ref string strerrmsg)
        {
            int ret = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISelectProfileByName 2", true, 1);
            ret = this._DbLISelectProfileByName(name, ref profiledata, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DbLISelectProfileByName 2 successfully completed", true, 1);
            return ret;
        }

        /// <summary>
        /// Selects a profile the user may use: cached rebuilds first, then m_allowedprofiles.
        /// Returns 1 on success, -1 when no profile has that name, -2 when it exists but is not
        /// allowed or the engine refuses it, and -3 without an engine. Matching ignores case, and
        /// name is replaced by the stored spelling before the engine call.
        /// </summary>
        private int _DbLISelectProfileByName(string name, ref string strerrmsg)
        {
            if (!COMAvailable(ref strerrmsg))
            {
                return -3;
            }

            // first check whether we have this profile in our list of cached profiles.
            Profile profile;
            // Cached rebuilds are tried first; a cache miss means the name must be in the allowed
            // list and the rebuild is added after the engine accepts it.
            bool usecache = false;

            profile = this.FindProfile(this.m_cachedprofiles, name);
            if (profile == null)
            {
                // if not first then we need to find it and check the permissions
                profile = this.FindProfile(this.m_allowedprofiles, name);
                usecache = true;
            }
            // find out whether the profile exists at all
            if (profile == null)
            {
                // Searched only to tell a missing profile from one the user may not use.
                Profile profilex = this.FindProfile(name);
                if (profilex != null)
                {
                    strerrmsg = "You do not have permission to connect to profile " + name;
                    return -2;
                }
                else
                {
                    strerrmsg = "Cannot find profile " + name;
                    return -1;
                }
            }

            // now that we've found it we put the real name into the var
            name = profile.Name;
            //---------------

            if (!EngineIf.dbcsSetProfileName(m_comengine, ref name))
            {
                strerrmsg = "Unexpected error occurred trying to set profile " + name;
                return -2;
            }

            // it went fine so we cache this profile
            if (usecache)
            {
                // Rebuild from the engine's selected profile; a non-positive number leaves the
                // allowed-list entry in use uncached.
                int port = EngineIf.ProfileIndex(m_comengine);
                if (port > 0)
                {
                    profile = this.COMCreateProfile_DLLMethod(port);
                    this.m_cachedprofiles.Add(profile);

                }
            }

            this.m_profile = profile;
            return 1;
        }

        /// <summary>
        /// Profile data variant; profiledata is built from whichever object ends up selected, the
        /// rebuilt copy when one was made.
        /// </summary>
        private int _DbLISelectProfileByName(string name, ref string[] profiledata, ref string strerrmsg)
        {
            if (!COMAvailable(ref strerrmsg))
            {
                return -3;
            }

            // first check whether we have this profile in our list of cached profiles.
            Profile profile;
            bool usecache = false;

            profile = this.FindProfile(this.m_cachedprofiles, name);
            if (profile == null)
            {
                // if not first then we need to find it and check the permissions
                profile = this.FindProfile(this.m_allowedprofiles, name);
                usecache = true;
            }
            // find out whether the profile exists at all
            if (profile == null)
            {
                Profile profilex = this.FindProfile(name);
                if (profilex != null)
                {
                    strerrmsg = "You do not have permission to connect to profile " + name;
                    return -2;
                }
                else
                {
                    strerrmsg = "Cannot find profile " + name;
                    return -1;
                }
            }

            // now that we've found it we put the real name into the var
            name = profile.Name;
            //---------------

            if (!EngineIf.dbcsSetProfileName(m_comengine, ref name))
            {
                strerrmsg = "Unexpected error occurred trying to set profile " + name;
                return -2;
            }

            // it went fine so we cache this profile
            if (usecache)
            {
                int port = EngineIf.ProfileIndex(m_comengine);
                if (port > 0)
                {
                    profile = this.COMCreateProfile_DLLMethod(port);
                    this.m_cachedprofiles.Add(profile);

                }
            }

            profiledata = profile.GetData(this.m_clientversion);
            this.m_profile = profile;
            return 1;
        }

        /// <summary>
        /// Lets the engine pick its first available profile and then finds and caches the matching
        /// Profile. Null means no engine, no profile from the engine (a zero result), or a name
        /// this session does not know.
        /// </summary>
        public Profile fileSelectFirstAvailableProfile(ref string strerrmsg)
        {
            if (!COMAvailable(ref strerrmsg))
            {
                return null;
            }

            string name = "";
            // Zero means the engine had no profile to offer; its message stays in strerrmsg.
            int ret = EngineIf.dbcsSetFirstAvailableProfile(m_comengine, ref name, ref strerrmsg);
            if (ret == 0)
            {
                return null;
            }

            Profile profile;
            bool usecache = false;

            profile = this.FindProfile(this.m_cachedprofiles, name);
            if (profile == null)
            {
                profile = this.FindProfile(name);
                usecache = true;
            }

            if (profile == null)
            {
                strerrmsg = "Unexpected error occurred during selection of profile";
                return null;
            }

            // now check if we can cache it and do it
            if (usecache)
            {
                int port = EngineIf.ProfileIndex(m_comengine);
                if (port > 0)
                {
                    profile = this.COMCreateProfile_DLLMethod(port);
                    this.m_cachedprofiles.Add(profile);

                }
            }

            // if we got here the profile is completely loaded
            this.m_profile = profile;
            return this.m_profile;
        }

        /// <summary>
        /// Selects the first entry of m_allowedprofiles in the engine and returns its cached
        /// rebuild, building one when missing. When the engine's profile number is not positive the
        /// result is null without a message, and m_profile becomes null.
        /// </summary>
        public Profile DbLISelectFirstAvailableProfile(ref string strerrmsg)
        {
            if (m_allowedprofiles.Count == 0)
            {
                strerrmsg = "No profiles accessible for connection";
                return null;
            }

            // m_profile is set before the engine call, so an engine refusal leaves it pointing at
            // this allowed profile.
            this.m_profile = this.m_allowedprofiles[0];
            string name = this.m_profile.Name;

            if (!EngineIf.dbcsSetProfileName(m_comengine, ref name))
            {
                strerrmsg = "Unexpected error occurred trying to set profile " + name;
                return null;
            }

            Profile profile;
            profile = this.FindProfile(this.m_cachedprofiles, this.m_profile.Name);
            if (profile == null)
            {
                int port = EngineIf.ProfileIndex(m_comengine);
                if (port > 0)
                {
                    profile = this.COMCreateProfile_DLLMethod(port);
                    this.m_cachedprofiles.Add(profile);
                }
            }
            this.m_profile = profile;
            return (this.m_profile);
        }

        /// <summary>
        /// Case-insensitive search of m_profiles returning the first match or null; e.g. "inv"
        /// finds a profile named "INV".
        /// </summary>
        public Profile FindProfile(string name)
        {
            List<Profile> profiles;

            profiles = m_profiles.FindAll(test => (test.Name.ToUpper() == name.ToUpper()));

            if (profiles.Count == 0)
            {
                return null;
            }
            else
            {
                return profiles[0];
            }
        }

        /// <summary>
        /// Same search over any list; used for the cache and the allowed list.
        /// </summary>
        private Profile FindProfile(List<Profile> profiles, string name)
        {
            List<Profile> results;

            results = profiles.FindAll(test => (test.Name.ToUpper() == name.ToUpper()));
            if (results.Count == 0)
            {
                return null;
            }
            else
            {
                return results[0];
            }
        }

        /// <summary>
        /// Guard used by most requests; false with the standard message when the engine is missing.
        /// </summary>
        public bool COMAvailable(ref string strerrmsg)
        {
            if (this.m_comengine == null)
            {
                strerrmsg = "Unable to reference server object, check DbCapture installation";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a Document for the engine's open document from a freshly rebuilt profile and a
        /// new Template, passing this session's permissions, client version, user, token, address
        /// and environment. The session's profile cache is not used here.
        /// </summary>
        public Document COMCreateDocument_DLLMethod(ref string strerrmsg)
        {
            int i = EngineIf.ProfileIndex(m_comengine);
            if (i == 0)
            {
                strerrmsg = "Failed to connect to document profile, unexpected system error";
                return null;
            }

            Profile profile = this.COMCreateProfile_DLLMethod(i);

            Template template = new Template(this.m_comengine, profile);

            Document document = new Document(this.m_comengine, this, this.m_queueentry, profile, template, this.m_permissions, m_clientversion);
            document.UserName = this.m_username;
            document.SidString = this.m_sidstring;
            document.RemoteAddress = this.m_remoteaddress;
            document.DbLoginEnviornment = this.m_dblienvironment;
            return document;
        }


        /// <summary>
        /// Opens without asking for locked-out details; see OpenDocumentEx.
        /// </summary>
        public override bool OpenDocument(int docid, ref string profilename, ref List<string[]> pages, ref string[] profile, string dbcstatesallowed, ref string strrejectmsg, ref string strerrmsg)
        {
            Array lockedoutdata = null;

            return OpenDocumentEx(docid, ref profilename, ref pages, ref profile, dbcstatesallowed,
                              ref lockedoutdata, ref strrejectmsg, ref strerrmsg);
        }


        // the *ref string[] profile* parameter is an output
        // now that we're not loading the profile into the document but only have one profile object per client we need this. 
        public override bool OpenDocumentEx(int docid, ref string profilename, ref List<string[]> pages, ref string[] profile, string dbcstatesallowed,
                                    ref Array lockedoutdata, ref string strrejectmsg, ref string strerrmsg)
        {
            // Opens a given document: the previous one is closed first, then the engine opens the
            // id, and the page list, identifiers and tags are prepared. On an extraction failure
            // the new document is closed again and the extraction error returned, with the close
            // message discarded.
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OpenDocument", true, 1);
            bool retval = false;
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            // close previous document
            if (this.m_document != null)
            {
                // A close failure stops the request before the engine opens anything new.
                if (!CloseDocument(ref strerrmsg))
                {
                    return false;
                }
            }



            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsOpenDocumentEx", false, 1);
            // False when the engine does not open the document; strrejectmsg and lockedoutdata
            // come back by reference with its details.
            retval = EngineIf.dbcsOpenDocumentEx(m_comengine, ref docid, ref dbcstatesallowed, ref lockedoutdata, ref strerrmsg, ref strrejectmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsOpenDocumentEx complete", false, 1);

            if (!retval)
            {
                return false;
            }


            // doc ist ok
            // der client connect script hat document bereits geoeffnet
            // prepare the documentlist object, queueentry object
            this.m_queueentry = new QueueEntry(this.m_comengine);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COMCreateDocument_DLLMethod", false, 1);
            // Null here means the engine had no selected profile; strerrmsg is already set.
            this.m_document = this.COMCreateDocument_DLLMethod(ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COMCreateDocument_DLLMethod complete", false, 1);


            if (this.m_document == null)
            {
                return false;
            }
            this.m_document.Pages = new DocumentPageList(this);
            // Example: local queue path D:\q\ and docid 42 give the folder D:\q\42\.
            this.m_document.Pages.Folder = m_queuelocalref + docid + "\\";

            //if template has no primary and secondary identifiers configured
            //if we are certain a template does not exist then
            // - we can force the template to create undocumented only templates, on resulting export
            //   undocumenated only templates (i.e. templates with no identifiers, will not be exported)
            //   line level data will then be extracted then at least
            if ((this.m_document.Template.TemplateIdDatumX == null) ||
                 (this.m_document.Template.TemplateIdDatumY == null))
            {
                // Line level is forced on only with a line level licence and a profile that has
                // line headers.
                if ((this.m_linelevelenabled) && (this.m_document.Profile.LineHeaders.Count > 0))
                {
                    this.m_document.Template.LineLevel = 1;
                }
                // The entry is marked as extracted and written back to the engine whenever either
                // identifier is missing.
                this.m_queueentry.DataExtracted = true;
                this.m_queueentry.UpdateToCOM_DLLMethod();
            }

            this.m_pages = null;
            this.m_pages = new DListBase();
            // Snapshot compared by CloseDocument to decide whether the page list changed.
            this.m_document.Pages.Copy(ref m_pages);

            pages = new List<string[]>();

            // Page rows use the remote queue path so the client can reach the images from its
            // side.
            GeneratePageListArray(docid, this.m_document.Pages, ref pages);

            string strloadmsg = "";
            if (!this.m_document.ExtractDocumentIdentifiers(ref strerrmsg))
            {
                // The close result is discarded so the extraction error is what the caller sees.
                CloseDocument(ref strloadmsg);
                return false;
            }

            if (!this.m_document.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
            {
                CloseDocument(ref strloadmsg);
                return false;
            }

            // assign profile from document
            this.m_profile = this.m_document.Profile;
            profilename = this.m_document.Profile.Name;

            Common.LogDocumentState(this.m_remoteaddress, this.m_sidstring, this.m_username, this.m_queueentry, this.m_document);

            // Profile data is shaped for m_clientversion.
            profile = this.m_document.Profile.GetDataForClient(this.m_clientversion);

            // Writes a validation audit (mode 0) for the opened entry; its result is not checked.
            DbAuditHelper.DbAuditValidationMessage(this.m_document, m_username, m_username, m_dblienvironment,
            this.m_queueentry.DocId, 0);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OpenDocument successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Opens the engine's next document for the selected profile. A positive engine result
        /// means a document was opened and is returned as is, 0 means none are left and the profile
        /// data is still returned, and a negative value is an error. A profile must be selected
        /// first, unlike OpenDocumentEx.
        /// </summary>
        public override int OpenFirstAvailableDocument(ref int docid, ref List<string[]> pages, ref string[] profile, string dbcstatesallowed,
                                               ref string specifieddbcstate, bool bresetcache, ref string strrejectmsg, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OpenFirstAvailableDocument", true, 1);
            int retval = 0;

            if (this.m_profile == null)
            {
                strerrmsg = "DbCapture session has not connected to a profile";
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return -1;
            }

            if (!COMAvailable(ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return -1;
            }

            // close previous document
            if (this.m_document != null)
            {
                if (!CloseDocument(ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                    return -1;
                }
            }


            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsOpenNextDocument", false, 1);
            retval = EngineIf.dbcsOpenNextDocument(m_comengine, ref docid, ref bresetcache, ref specifieddbcstate, ref dbcstatesallowed, ref strerrmsg, ref strrejectmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsOpenNextDocument complete", false, 1);

            // Zero is a normal outcome; only negative values are logged as errors.
            if (retval <= 0)
            {
                // no more documents
                // this is not an error - its just there are no more documents to review
                if (retval == 0)
                {
                    string text = "";
                    // Rebuilds the engine's selected profile so the client still receives its data
                    // when the queue is empty; any message from the rebuild is discarded.
                    Profile objprofile = this.COMCreateProfile_DLLMethod(ref text);
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to Profile.GetDataForClient", false, 1);
                    profile = objprofile.GetDataForClient(this.m_clientversion);
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Profile.GetDataForClient complete", false, 1);
                }
                if (retval < 0)
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                }
                return retval;
            }



            // doc ist ok
            // der client connect script hat document bereits geoeffnet
            // prepare the documentlist object, queueentry object
            this.m_queueentry = new QueueEntry(this.m_comengine);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COMCreateDocument_DLLMethod", false, 1);
            this.m_document = this.COMCreateDocument_DLLMethod(ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COMCreateDocument_DLLMethod complete", false, 1);


            if (this.m_document == null)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return -1;
            }

            this.m_document.Pages = new DocumentPageList(this);
            this.m_document.Pages.Folder = m_queuelocalref + docid + "\\";

            //if template has no primary and secondary identifiers configured
            //if we are certain a template does not exist then
            // - we can force the template to create undocumented only templates, on resulting export
            //   undocumenated only templates (i.e. templates with no identifiers, will not be exported)
            //   line level data will then be extracted then at least
            if ((this.m_document.Template.TemplateIdDatumX == null) ||
                 (this.m_document.Template.TemplateIdDatumY == null))
            {
                if ((this.m_linelevelenabled) && (this.m_document.Profile.LineHeaders.Count > 0))
                {
                    this.m_document.Template.LineLevel = 1;
                }
                this.m_queueentry.DataExtracted = true;
                this.m_queueentry.UpdateToCOM_DLLMethod();
            }

            this.m_pages = null;
            this.m_pages = new DListBase();
            this.m_document.Pages.Copy(ref this.m_pages);

            pages = new List<string[]>();

            GeneratePageListArray(docid, this.m_document.Pages, ref pages);

            string msg = "";

            if (!this.m_document.ExtractDocumentIdentifiers(ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                CloseDocument(ref msg);
                return -1;
            }

            if (!this.m_document.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                CloseDocument(ref msg);
                return -1;
            }

            Common.LogDocumentState(this.m_remoteaddress, m_sidstring, m_username, this.m_queueentry, this.m_document);

            profile = this.m_document.Profile.GetDataForClient(this.m_clientversion);


            DbAuditHelper.DbAuditValidationMessage(this.m_document, m_username, m_username, m_dblienvironment,
            this.m_queueentry.DocId, 0);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OpenFirstAvailableDocument successfully completed", true, 1);
            // The positive engine result is returned as success.
            return retval;
        }

        /// <summary>
        /// Same as the overload above, with nfilter passed to the engine's filtered open.
        /// </summary>
        public override int OpenFirstAvailableDocument(ref int docid, ref List<string[]> pages, int nfilter, ref string[] profile, string dbcstatesallowed,
                                               ref string specifieddbcstate, bool bresetcache, ref string strrejectmsg, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OpenFirstAvailableDocument", true, 1);
            int retval = 0;

            if (this.m_profile == null)
            {
                strerrmsg = "DbCapture session has not connected to a profile";
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return -1;
            }

            if (!COMAvailable(ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return -1;
            }

            // close previous document
            if (this.m_document != null)
            {
                if (!CloseDocument(ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                    return -1;
                }
            }

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsOpenNextDocumentFilter", false, 1);
            retval = EngineIf.dbcsOpenNextDocumentFilter(m_comengine, ref docid, ref nfilter, ref bresetcache, ref specifieddbcstate, ref dbcstatesallowed, ref strerrmsg, ref strrejectmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsOpenNextDocumentFilter complete", false, 1);

            if (retval <= 0)
            {
                // no more documents
                // this is not an error - its just there are no more documents to review
                if (retval == 0)
                {
                    string text = "";
                    Profile objprofile = this.COMCreateProfile_DLLMethod(ref text);
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to Profile.GetDataForClient", false, 1);
                    profile = objprofile.GetDataForClient(this.m_clientversion);
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Profile.GetDataForClient complete", false, 1);
                }
                if (retval < 0)
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                }
                return retval;
            }



            // doc ist ok
            // der client connect script hat document bereits geoeffnet
            // prepare the documentlist object, queueentry object
            this.m_queueentry = new QueueEntry(this.m_comengine);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COMCreateDocument_DLLMethod", false, 1);
            this.m_document = this.COMCreateDocument_DLLMethod(ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COMCreateDocument_DLLMethod complete", false, 1);


            if (this.m_document == null)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return -1;
            }

            this.m_document.Pages = new DocumentPageList(this);
            this.m_document.Pages.Folder = m_queuelocalref + docid + "\\";

            //if template has no primary and secondary identifiers configured
            //if we are certain a template does not exist then
            // - we can force the template to create undocumented only templates, on resulting export
            //   undocumenated only templates (i.e. templates with no identifiers, will not be exported)
            //   line level data will then be extracted then at least
            if ((this.m_document.Template.TemplateIdDatumX == null) ||
                 (this.m_document.Template.TemplateIdDatumY == null))
            {
                if ((this.m_linelevelenabled) && (this.m_document.Profile.LineHeaders.Count > 0))
                {
                    this.m_document.Template.LineLevel = 1;
                }
                this.m_queueentry.DataExtracted = true;
                this.m_queueentry.UpdateToCOM_DLLMethod();
            }

            this.m_pages = null;
            this.m_pages = new DListBase();
            this.m_document.Pages.Copy(ref this.m_pages);

            pages = new List<string[]>();

            GeneratePageListArray(docid, this.m_document.Pages, ref pages);

            string msg = "";

            if (!this.m_document.ExtractDocumentIdentifiers(ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                CloseDocument(ref msg);
                return -1;
            }

            if (!this.m_document.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                CloseDocument(ref msg);
                return -1;
            }

            Common.LogDocumentState(this.m_remoteaddress, m_sidstring, m_username, this.m_queueentry, this.m_document);

            profile = this.m_document.Profile.GetDataForClient(this.m_clientversion);


            DbAuditHelper.DbAuditValidationMessage(this.m_document, m_username, m_username, m_dblienvironment,
            this.m_queueentry.DocId, 0);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OpenFirstAvailableDocument successfully completed", true, 1);
            return retval;
        }

        // erstellen die pagelist aus den dl-file
        private void GeneratePageListArray(int ndocid, DocumentPageList objpages, ref List<string[]> pages)
        {
            // The first row is [remote folder, last sheet index], e.g. ["\\srv\q\42\", "3"],
            // followed by one [front name, front rotation, back name, back rotation] row per page.
            // Reads m_document, so a document must be open; objpages supplies only the page rows.
            int nlastpage = this.m_document.LastSheetIndex;
            string[] p1 = { m_queueremoteref + ndocid + @"\", nlastpage.ToString() };
            pages.Add(p1);

            foreach (Page objpage in objpages.Pages)
            {
                string[] p2 = new string[4];
                p2[0] = objpage.FrontName;
                p2[1] = objpage.FrontRotation.ToString();
                p2[2] = objpage.BackName;
                p2[3] = objpage.BackRotation.ToString();
                pages.Add(p2);
            }
        }



        /// <summary>
        /// Saves what changed on the open document and closes it: template save, page list write,
        /// engine close, then an engine delete when the entry's state is -1. Later steps run even
        /// after earlier ones fail, and the first failure message in that order is returned. No
        /// open document counts as success.
        /// </summary>
        public override bool CloseDocument(ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.CloseDocument", true, 1);
            bool retval = false;
            int nval = 0;

            bool bdeleteerr = false;
            string strdeleteerrmsg = "";

            bool bsavetplerr = false;
            string strsavetplerrmsg = "";

            bool bsavedlerr = false;
            string strsavedlerrmsg = "";

            bool bcloseerr = false;
            string strcloseerrmsg = "";

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            // document may be null
            if (this.m_document == null)
            {
                // Nothing is open, so a second close in a row also succeeds.
                return true;
            }
            if (!TemplateAvailable(ref strerrmsg))
            {
                return false;
            }
            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            // DocId is text; it must parse because the delete call needs the number.
            if (!int.TryParse(this.m_queueentry.DocId, out nval))
            {
                strerrmsg = "Illegal Doc Id";
                return false;
            }


            // Template saving needs the OCR licence flag, an OCR-enabled profile, a dirty template
            // and bit 65536 in the permission mask.
            if (this.m_ocrenabled && (this.m_document.Profile.OCREnabled > 0))
            {
                if (this.m_document.TemplateIsDirty && (this.m_permissions & 65536) != 0)
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username,
                         "ClientDef.CloseDocument:about to COM:dbcsSaveTemplate", false, 1);

                    if (!this.m_document.SaveTemplate(ref strsavetplerrmsg))
                    {
                        // A default text makes sure the failure still has a message for the
                        // precedence check below.
                        if (string.IsNullOrEmpty(strsavetplerrmsg))
                        {
                            strsavetplerrmsg = "Error reported attempting to save template";
                        }
                        bsavetplerr = true;
                    }
                }
            }

            // Bit 1 is set by MapFromNewToOldPermSystem for every level that is not read-only, so
            // a mask from a read-only AccessLevel does not allow the page list to be rewritten.
            if ((this.m_permissions & 1) != 0)
            {
                if (!this.m_document.Pages.EqualPages(this.m_pages))
                {
                    // Example: folder D:\q\42\ and DocId "42" give D:\q\42\42.dl.
                    string filepath = this.m_document.Pages.Folder + m_queueentry.DocId + ".dl";

                    if (!this.m_document.Pages.Write(filepath, "dbcapture", ref strsavedlerrmsg))
                    {
                        if (string.IsNullOrEmpty(strsavedlerrmsg))
                        {
                            strsavedlerrmsg = "Error reported attempting to save document list";
                        }
                        bsavedlerr = true;
                    }
                }
            }

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsCloseDocument", false, 1);
            // The engine close runs even after a failed save.
            if (!EngineIf.dbcsCloseDocument(m_comengine, ref strcloseerrmsg))
            {
                if (string.IsNullOrEmpty(strcloseerrmsg))
                {
                    strcloseerrmsg = "Error reported attempting to close document";
                }
                bcloseerr = true;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsCloseDocument complete", false, 1);

            // Logged before the references are dropped, because it reads both objects.
            Common.LogDocumentState(this.m_remoteaddress, m_sidstring, m_username, this.m_queueentry, this.m_document);

            // released memory
            if (this.m_document != null)
            {
                // Detaches the parts before clearing m_document; m_queueentry is kept for the
                // delete check below.
                this.m_document.Pages = null;
                this.m_document.Template = null;
                this.m_document.Profile = null;
                this.m_document = null;
            }


            // Only after a successful close is a queue entry in state -1 deleted through the
            // engine.
            if ((!bcloseerr) && (this.m_queueentry.DBCState == -1))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsDeleteDocument", false, 1);
                if (!EngineIf.dbcsDeleteDocument(m_comengine, ref nval, ref strdeleteerrmsg))
                {
                    if (string.IsNullOrEmpty(strdeleteerrmsg))
                    {
                        strdeleteerrmsg = "Error reported attempting to delete document";
                    }
                    bdeleteerr = true;
                }
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsDeleteDocument complete", false, 1);
            }

            // report any exceptions
            retval = (!bsavetplerr) && (!bsavedlerr) && (!bcloseerr) && (!bdeleteerr);
            // Only one message is returned, chosen in step order; e.g. a failed list write and a
            // failed close report the list error.
            if (!retval)
            {
                if (!string.IsNullOrEmpty(strsavetplerrmsg))
                {
                    strerrmsg = strsavetplerrmsg;
                }
                else if (!string.IsNullOrEmpty(strsavedlerrmsg))
                {
                    strerrmsg = strsavedlerrmsg;
                }
                else if (!string.IsNullOrEmpty(strcloseerrmsg))
                {
                    strerrmsg = strcloseerrmsg;
                }
                else if (!string.IsNullOrEmpty(strdeleteerrmsg))
                {
                    strerrmsg = strdeleteerrmsg;
                }
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.CloseDocument successfully completed", true, 1);
            return retval;
        }

        /// <summary>
        /// These guards expect m_document to be non-null; CloseDocument checks that first.
        /// </summary>
        private bool TemplateAvailable(ref string strerrmsg)
        {
            if (this.m_document.Template == null)
            {
                strerrmsg = "Cannot set property, document does not have template assigned.";
                return false;
            }
            return true;
        }
        private bool DocumentAvailable(ref string strerrmsg)
        {
            if (this.m_document == null)
            {
                strerrmsg = "Cannot set property, no document is opened.";
                return false;
            }
            return true;
        }
        private bool QueueEntryAvailable(ref string strerrmsg)
        {
            if (this.m_queueentry == null)
            {
                strerrmsg = "Cannot set property, no queue entry header is assigned.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Alternating display name and code pairs; the client reads index 2n as the name and 2n+1
        /// as its code.
        /// </summary>
        public override string[] GetDateFormats()
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetDateFormats", true, 1);

            string[] fmts = {"Default", "3", "'dd/mm/yyyy'", "100",
                              "'mm/dd/yyyy'", "101",
                              "'yyyy/mm/dd'", "102"};
            return fmts;
        }

        /// <summary>
        /// Same name and code pairing as GetDateFormats.
        /// </summary>
        public override string[] GetNumericFormats()
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetNumericFormats", true, 1);
            string[] fmts = {"Amount", "4",
                              "Amount United States", "200",
                              "Numeric", "2",
                              "Numeric 123,00", "300"};
            return fmts;
        }

        /// <summary>
        /// Uses client version 100 with no login environment and interface version 1.
        /// </summary>
        public override bool EngineInit(bool uselocalpath, string server, int port, ref string strerrmsg)
        {
            // Client version 1 legacy method
            return (EngineInit(100, uselocalpath, server, port, ref strerrmsg));
        }

        /// <summary>
        /// Initialises with the client version but without a login environment; the qslots handler
        /// line is logged whatever the result.
        /// </summary>
        public override bool EngineInit(int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg)
        {
            bool bret = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.EngineInit", true, 1);
            if (!String.IsNullOrEmpty(Globals.LogLevel))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "log level=" + Globals.LogLevel, true, 1);
            }
            bret = EngineInitLocal("", 1, cliversion, uselocalpath, server, port, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "Using file based qslots file handler", true, 1);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.EngineInit successfully completed", true, 1);
            return bret;
        }

        /// <summary>
        /// Asks the engine whether queues live in a database, returns that in usedbase, then
        /// initialises. A null environment is treated as none with interface version 1, ignoring
        /// dbliversion.
        /// </summary>
        public override bool EngineInitEx(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref bool usedbase, ref string strerrmsg)
        {
            bool bret = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.EngineInitEx", true, 1);
            if (!String.IsNullOrEmpty(Globals.LogLevel))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "log level=" + Globals.LogLevel, true, 1);
            }
            usedbase = false;
            usedbase = EngineIf.dbcsUseDatabase(m_comengine);
            if (dblienvironment == null)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "Unspecified DbLogin environment", false, 1);
                bret = EngineInitLocal("", 1, cliversion, uselocalpath, server, port, ref strerrmsg);
            }
            else
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "DbLogin environment:" + dblienvironment, false, 1);
                bret = EngineInitLocal(dblienvironment, dbliversion, cliversion, uselocalpath, server, port, ref strerrmsg);
            }

            if (usedbase == true)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "Using SQL Server queue handler", true, 1);
            }
            else
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "Using file based qslots file handler", true, 1);
            }

            if (bret == true)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.EngineInitEx successfully completed", true, 1);
            }

            return bret;
        }

        /// <summary>
        /// Initialises with the given environment and interface version as passed.
        /// </summary>
        public override bool EngineInit(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg)
        {
            bool bret = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.EngineInit", true, 1);
            if (!String.IsNullOrEmpty(Globals.LogLevel))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "log level=" + Globals.LogLevel, true, 1);
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "DbLogin environment:" + dblienvironment, false, 1);
            bret = EngineInitLocal(dblienvironment, dbliversion, cliversion, uselocalpath, server, port, ref strerrmsg);
            if (bret == true)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.EngineInit successfully completed", true, 1);
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "Using file based qslots file handler", true, 1);
            return bret;
        }

        /// <summary>
        /// Common initialisation: the local queue folder must exist and the helper executable's
        /// version must be acceptable before any session setting is stored or sent to the engine,
        /// so a failure leaves the earlier settings in place.
        /// </summary>
        private bool EngineInitLocal(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath,
                         string server, int port, ref string strerrmsg)
        {
            int ret = 0;


            // have a copy in m_queuedir and m_queueremoteref
            if (!SetQueueDir())
            {
                strerrmsg = "Unable to access queue directory, check availability";
                return false;
            }


            // Only 0 fails here; installation problems come back as 1 with a message, and
            // initialisation goes on.
            ret = ValidDbCapSvrVersion(ref strerrmsg);
            if (ret <= 0)
            {
                return false;
            }

            m_clientversion = cliversion;

            m_dbliversion = dbliversion;
            m_dblienvironment = dblienvironment;
            // Client version, log level, process and service names and environment are pushed to
            // the engine in this order.
            EngineIf.dbcsSetClientVersionNumber(m_comengine, m_clientversion);

            // attempt to increase log level. 
            if (!String.IsNullOrEmpty(Globals.LogLevel))
            {
                // Only a configured log level is sent to the engine.
                EngineIf.dbcsSetLogLevel(m_comengine, Globals.LogLevel);
            }


            EngineIf.dbcsSetServerProcessName(m_comengine, Globals.ServerProcessName);
            EngineIf.dbcsSetServiceName(m_comengine, Globals.ServiceName);

            EngineIf.dbcsSetEnvironmentName(m_comengine, m_dblienvironment);
            return true;
        }

        // returns 0 if the background processor was found but the minimum version requirements are not met,
        // 1 otherwise (installation problems are reported in strerrmsg only)
        private int ValidDbCapSvrVersion(ref string strerrmsg)
        {
            // Minimum helper version 2.1.1, compared as major, minor and private part.
            int mincliruleset = 2;
            int mincliscriptset = 1;
            int mincliscriptbuild = 1;


            //if the check is configured as a system key, then continue checks. 
            int setting_checkbackprocessor = RegEdit.GetSetting(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
                "CheckBackProcessor", 1);

            // Any value other than 1, for example 0, skips the whole check; a missing value
            // defaults to 1.
            if (setting_checkbackprocessor != 1)
            {
                //skip to return 1.
                return (1);
            }

            // The default value of a COM class's LocalServer32 key holds the path of its server
            // executable; an empty result means the class is not registered.
            string strlocalthing = RegEdit.GetSetting(
                    @"HKEY_CLASSES_ROOT\CLSID\{B373C7DF-34CF-43B1-A1DD-6394FC59BB74}\LocalServer32",
                    null, "");


            if (strlocalthing == "")
            {
                strerrmsg = "Faulty installation, background processor has not been registered correctly, contact administrator.";
                return 1;
            }



            // The registered path must exist as a file before its version can be read.
            if (!System.IO.File.Exists(strlocalthing))
            {
                strerrmsg = "Faulty installation, background processor component is missing, contact administrator.";
                return 1;
            }

            FileVersionInfo objversionInfo;
            try
            {
                objversionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(strlocalthing);
            }
            catch (Exception)
            {
                strerrmsg = "Verifying installation, unable to get version of background processor, contact administrator.";
                return 1;
            }

            int iMajor = objversionInfo.FileMajorPart;
            int iMinor = objversionInfo.FileMinorPart;
            int iBuild = objversionInfo.FilePrivatePart;
            if (!ValidVersion(mincliruleset, mincliscriptset, mincliscriptbuild, iMajor, iMinor, iBuild))
            {
                strerrmsg = "Background processing component version is incompatible, component update required, contact administrator";
                return 0;
            }
            return 1;
        }

        // determining if the version of the background processor is valid
        private bool ValidVersion(int stampmaj, int stampmin, int stampbuild, int major, int minor, int build)
        {
            // Compares major, then minor, then build against the minimum: with minimum 2.1.1,
            // 1.9.9, 2.0.5 and 2.1.0 fail, while 2.1.1 and 3.0.0 pass.
            if (major < stampmaj)
            {
                return false;
            }
            if (major == stampmaj && minor < stampmin)
            {
                return false;
            }
            if (major == stampmaj && minor == stampmin && build < stampbuild)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reloads both queue paths from the registry; only the local one must exist. Both get a
        /// trailing separator, including the "#~EMPTY~#" default that an unset remote path takes.
        /// </summary>
        private bool SetQueueDir()
        {

            m_queueremoteref = RegEdit.GetSetting(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
                "QueueRemoteDir", "#~EMPTY~#");

            m_queuelocalref = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
                    "QueueDir", "");
            // check the local path whether the directory exists
            if (!System.IO.Directory.Exists(m_queuelocalref))
            {
                return false;
            }

            Globals.AppendTrailingDirSeparators(ref m_queueremoteref);
            Globals.AppendTrailingDirSeparators(ref m_queuelocalref);
            return true;
        }

        /// <summary>
        /// Also logs the account and machine the server runs under.
        /// </summary>
        public override int GetVersion()
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.GetVersion", true, 1);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "Domain:" + System.Environment.UserDomainName
                                        + " User:" + System.Environment.UserName + " DbCapComms Server Machine:" + System.Environment.MachineName, false, 1);
            return m_serverversion;
        }

        // this function prefixes errstrings.
        private string ErrorConcatenate(string docid, int ncount, string strerrmsg, string strerrmsconcat)
        {
            // Only the first six errors (counts 0 to 5) are added, each as "Doc<id>: message" on
            // its own CRLF-separated line; callers keep counting later ones. Example: count 0 and
            // empty text give "Doc42: Invalid data passed".
            if (ncount < 6)
            {
                if (strerrmsconcat != "")
                {
                    strerrmsconcat += "\r\n";
                }
                strerrmsconcat = strerrmsconcat + "Doc" + docid + ": " + strerrmsg;
            }

            return strerrmsconcat;
        }

        /// <summary>
        /// Parses [docid, slot]; false for any other length or a non-numeric value. A failed parse
        /// leaves ndocid at 0, so ["x","3"] is reported as Doc0.
        /// </summary>
        private bool ExtractQueueId(string[] arrqeo, ref int ndocid, ref int nslot)
        {
            if (arrqeo.Length != 2)
            {
                return false;
            }

            string strdocid = arrqeo[0];
            string strslot = arrqeo[1];
            ndocid = 0;
            nslot = 0;

            if (!int.TryParse(strdocid, out ndocid))
            {
                return false;
            }
            if (!int.TryParse(strslot, out nslot))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets newstate on each [docid, slot] pair; rows that are not two long are skipped without
        /// an error. Returns false when any row failed, with up to six messages in strerrconcat.
        /// </summary>
        public override bool ChangeDocumentState(List<string[]> docids, int newstate, ref string strerrconcat)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ChangeDocumentState", true, 1);
            int nerrorcount = 0;
            string strerrmessage = "";

            if (!COMAvailable(ref strerrconcat))
            {
                return false;
            }

            foreach (string[] qeo in docids)
            {
                if (qeo.Length == 2)
                {
                    int ndocid = 0;
                    int nslot = 0;
                    if (!ExtractQueueId(qeo, ref ndocid, ref nslot))
                    {
                        strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, "Invalid data passed", strerrconcat);
                        nerrorcount++;
                    }
                    else
                    {
                        Array lockedoutdata = null;
                        string lockedoutmsg = "";
                        // A refusal because of a lock returns the holder details in lockedoutdata,
                        // which Globals.LockedOutMessage turns into text.
                        if (!EngineIf.dbcsChangeStateOfDocument(m_comengine, ref ndocid, ref nslot,
                                                        ref newstate, ref lockedoutdata, ref lockedoutmsg))
                        {
                            // Try to decode the locked out data into something that the client can show to the user
                            strerrmessage = Globals.LockedOutMessage(ndocid, (string[])lockedoutdata, lockedoutmsg);
                            // The error count grows even past six, so the overall result stays
                            // false.
                            strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strerrmessage, strerrconcat);
                            nerrorcount++;
                        }
                    }
                }
            }
            if (nerrorcount > 0)
            {
                return false;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ChangeDocumentState successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Puts one document on hold through the engine's reject call; this overload writes no
        /// audit record and does not check COMAvailable.
        /// </summary>
        public override bool OnHoldDocumentSet(int docid, int slot, string strmsg, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OnHoldDocumentSet", true, 1);
            Array lockedoutdata = null;    // we dont care
            if (!EngineIf.dbcsRejectDocument(m_comengine, ref docid, ref slot, ref strmsg, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OnHoldDocumentSet completed successfully completed", true, 1);
            return true;

        }

        /// <summary>
        /// As above, returning lock details and writing a reject audit with the hold message after
        /// success; audit failures are only logged.
        /// </summary>
        public override bool OnHoldDocumentSet(int docid, int slot, string strmsg, ref Array lockedoutdata, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OnHoldDocumentSet", true, 1);

            if (!EngineIf.dbcsRejectDocument(m_comengine, ref docid, ref slot, ref strmsg, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }


            DbAuditRejectMessage(docid, m_username, m_dblienvironment, true, strmsg);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OnHoldDocumentSet completed successfully completed", true, 1);
            return true;

        }

        /// <summary>
        /// Batch hold with one message for all pairs; no audit records are written, and
        /// lockedoutdata and strerrmsg are reused from row to row.
        /// </summary>
        public override bool OnHoldDocumentsSet(List<string[]> docids, string strmsg, ref string strerrconcat)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.OnHoldDocumentsSet", true, 1);

            Array lockedoutdata = null;
            int nerrorcount = 0;
            string strerrmsg = "";

            if (!COMAvailable(ref strerrconcat))
            {
                return false;
            }
            foreach (string[] qeo in docids)
            {
                if (qeo.Length == 2)
                {
                    int ndocid = 0;
                    int nslot = 0;
                    if (!ExtractQueueId(qeo, ref ndocid, ref nslot))
                    {
                        strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, "Invalid data passed", strerrconcat);
                        nerrorcount++;
                    }
                    else
                    {
                        if (!EngineIf.dbcsRejectDocument(m_comengine, ref ndocid, ref nslot, ref strmsg, ref lockedoutdata, ref strerrmsg))
                        {
                            strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strerrmsg, strerrconcat);
                            nerrorcount++;
                        }
                    }
                }
            }
            if (nerrorcount > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reinstates one document; this overload writes no audit record.
        /// </summary>
        public override bool ReinstateDocument(int docid, int slot, string strmsg, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReinstateDocument", true, 1);
            Array lockedoutdata = null;
            if (!EngineIf.dbcsReinstateDocument(m_comengine, ref docid, ref slot, ref strmsg, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReinstateDocument successfully completed", true, 1);

            return true;
        }

        /// <summary>
        /// Audits a reject or reinstate by reading the entry's .id file, its profile's .dbcp file
        /// and the .DAT file, e.g. for docid 42 QueueDir\42\42.id and QueueDir\42\42.DAT. A missing
        /// or unreadable file logs and returns false, exceptions are logged and give false, and
        /// callers ignore the result. The m_username and m_dblienvironment parameters hide the
        /// fields of the same name.
        /// </summary>
        private bool DbAuditRejectMessage(int docid, string m_username, string m_dblienvironment, bool reject, string rejectMsg)
        {
            bool bret = false;
            try
            {
                string strerrmsg = "";
                string strdocid;

                strdocid = docid.ToString();

                // cache path to DatFile and QueueEntry.
                string strqueueentrydir = System.IO.Path.Combine(this.m_queuedir, strdocid);
                string stridfilename = System.IO.Path.Combine(strqueueentrydir, strdocid + ".id");

                // get the QueueEntry data
                QueueEntry objqueueentry = new QueueEntry();
                if (!System.IO.File.Exists(stridfilename))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, 
                        String.Format("Unable to access queue entry id file: {0}", stridfilename), true, 1);
                    return false;
                }
                if (!objqueueentry.Read(stridfilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read queue entry id " + stridfilename, true, 1);
                    return false;
                }


                // Get the profile data
                string strprofilefilename = System.IO.Path.Combine(m_profiledir, objqueueentry.DbCaptureProfile + ".dbcp");


                string strdatfilename = strdocid + ".DAT";
                string strdatfilenamewpath = System.IO.Path.Combine(strqueueentrydir, strdatfilename);


                // get the Profile
                Profile objprofile = new Profile();
                if (!objprofile.Read(strprofilefilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read profile " + objqueueentry.DbCaptureProfile, true, 1);
                    return false;
                }

                // get the document
                Document document = null;
                document = new Document(objprofile);
                if (!System.IO.File.Exists(strdatfilenamewpath))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, dat file missing {0}", strdatfilenamewpath), true, 1);
                    return false;
                }

                document = new Document(objprofile);
                if (!document.Read(strdatfilenamewpath, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, failed to read data {0}, message {1}", strdatfilenamewpath, strerrmsg), true, 1);
                    return false;
                }

                bret = DbAuditHelper.DbAuditRejectMessage(document, m_username, m_username, m_dblienvironment,
                    strdocid, reject, rejectMsg);

            }
            catch (Exception eX)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username,
                    "Error while auditing reject message: " + eX.Message, true, 1);
            }
            return bret;
        }
               
        /// <summary>
        /// Reinstates and then writes two audits: a reject audit with reject false and an empty
        /// message, then a validation audit in mode 0.
        /// </summary>
        public override bool ReinstateDocument(int docid, int slot, string strmsg, ref Array lockedoutdata, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReinstateDocument", true, 1);
            if (!EngineIf.dbcsReinstateDocument(m_comengine, ref docid, ref slot, ref strmsg, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }

            DbAuditRejectMessage(docid, m_username, m_dblienvironment, false, "");
            DbAuditValidateMessage(docid, m_username, m_dblienvironment, 0);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReinstateDocument successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Batch reinstate with an empty message; no audits are written and rows not two long are
        /// skipped.
        /// </summary>
        public override bool ReinstateDocuments(List<string[]> docids, ref string strerrconcat)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReinstateDocuments", true, 1);
            int nerrorcount = 0;
            string strerrmsg = "";
            string strmsg = "";
            Array lockedoutdata = null;
            if (!COMAvailable(ref strerrconcat))
            {
                return false;
            }


            foreach (string[] qeo in docids)
            {
                if (qeo.Length == 2)
                {
                    int ndocid = 0;
                    int nslot = 0;
                    if (!ExtractQueueId(qeo, ref ndocid, ref nslot))
                    {
                        strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, "Invalid data passed", strerrconcat);
                        nerrorcount++;
                    }
                    else
                    {
                        if (!EngineIf.dbcsReinstateDocument(m_comengine, ref ndocid, ref nslot, ref strmsg, ref lockedoutdata, ref strerrmsg))
                        {
                            strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strerrmsg, strerrconcat);
                            nerrorcount++;
                        }
                    }
                }
            }
            if (nerrorcount > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlocks each document through the engine's database unlock; the slot is parsed but not
        /// passed on.
        /// </summary>
        public override bool ClearLocks(List<string[]> docids, ref string strerrconcat)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ClearLocks", true, 1);
            int nerrorcount = 0;
            string strmsg = "";
            if (!COMAvailable(ref strerrconcat))
            {
                return false;
            }

            foreach (string[] qeo in docids)
            {
                if (qeo.Length == 2)
                {
                    int ndocid = 0;
                    int nslot = 0;
                    if (!ExtractQueueId(qeo, ref ndocid, ref nslot))
                    {
                        strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, "Invalid data passed", strerrconcat);
                        nerrorcount++;
                    }
                    else
                    {
                        if (!EngineIf.dbcsSQLUnLockDocument(m_comengine, ref ndocid, ref strmsg))
                        {
                            strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strmsg, strerrconcat);
                            nerrorcount++;
                        }
                    }
                }
            }
            if (nerrorcount > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same file reading as DbAuditRejectMessage, recording a reprocess with the entry's page
        /// count.
        /// </summary>
        private bool DbAuditReprocessMessage(int docid, string m_username, string m_dblienvironment)
        {
            bool bret = false;
            try
            {
                string strerrmsg = "";
                string strdocid;

                strdocid = docid.ToString();

                // cache path to DatFile and QueueEntry.
                string strqueueentrydir = System.IO.Path.Combine(this.m_queuedir, strdocid);
                string stridfilename = System.IO.Path.Combine(strqueueentrydir, strdocid + ".id");

                // get the QueueEntry data
                QueueEntry objqueueentry = new QueueEntry();
                if (!System.IO.File.Exists(stridfilename))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username,
                        String.Format("Unable to access queue entry id file: {0}", stridfilename), true, 1);
                    return false;
                }
                if (!objqueueentry.Read(stridfilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read queue entry id " + stridfilename, true, 1);
                    return false;
                }


                // Get the profile data
                string strprofilefilename = System.IO.Path.Combine(m_profiledir, objqueueentry.DbCaptureProfile + ".dbcp");


                string strdatfilename = strdocid + ".DAT";
                string strdatfilenamewpath = System.IO.Path.Combine(strqueueentrydir, strdatfilename);


                // get the Profile
                Profile objprofile = new Profile();
                if (!objprofile.Read(strprofilefilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read profile " + objqueueentry.DbCaptureProfile, true, 1);
                    return false;
                }

                // get the document
                Document document = null;
                document = new Document(objprofile);
                if (!System.IO.File.Exists(strdatfilenamewpath))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, dat file missing {0}", strdatfilenamewpath), true, 1);
                    return false;
                }

                document = new Document(objprofile);
                if (!document.Read(strdatfilenamewpath, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, failed to read data {0}, message {1}", strdatfilenamewpath, strerrmsg), true, 1);
                    return false;
                }

                bret = DbAuditHelper.DbAuditReprocessMessage(document, m_username, m_username, m_dblienvironment,
                    strdocid, objqueueentry.PageCount);

            }
            catch (Exception eX)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username,
                    "Error while auditing reprocess message: " + eX.Message, true, 1);
            }
            return bret;
        }

        /// <summary>
        /// Batch reprocess; each valid row is audited before the engine call, so an audit is
        /// written even when reprocessing then fails.
        /// </summary>
        public override bool ReprocessDocuments(List<string[]> docids, ref string strerrconcat)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReprocessDocuments", true, 1);
            int nerrorcount = 0;
            string strmsg = "";
            string strerrmsg = "";
            if (!COMAvailable(ref strerrconcat))
            {
                return false;
            }


            foreach (string[] qeo in docids)
            {
                if (qeo.Length == 2)
                {
                    int ndocid = 0;
                    int nslot = 0;
                    if (!ExtractQueueId(qeo, ref ndocid, ref nslot))
                    {
                        strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, "Invalid data passed", strerrconcat);
                        nerrorcount++;
                    }
                    else
                    {
                        Array lockedoutdata = null;
                        string strlockedoutmsg = "";

                        DbAuditReprocessMessage(ndocid, m_username, m_dblienvironment); 

                        if (!EngineIf.dbcsReprocessDocumentPost(m_comengine, ref ndocid, ref nslot, ref strmsg,
                                                        ref lockedoutdata, ref strlockedoutmsg))
                        {
                            // Try to decode the locked out data into something that the client can show to the user
                            strerrmsg = Globals.LockedOutMessage(ndocid, (string[])lockedoutdata, strlockedoutmsg);
                            strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strerrmsg, strerrconcat);
                            nerrorcount++;
                        }
                    }
                }
            }
            if (nerrorcount > 0)
            {
                return false;
            }

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReprocessDocuments successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Validates one document; this overload writes no audit.
        /// </summary>
        public override bool ValidateDocument(int docid, int slot, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ValidateDocument", true, 1);
            Array lockedoutdata = null;
            if (!EngineIf.dbcsValidateDocument(m_comengine, ref docid, ref slot, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ValidateDocument successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Validates and writes a mode 0 validation audit on success.
        /// </summary>
        public override bool ValidateDocument(int docid, int slot, ref Array lockedoutdata, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ValidateDocument", true, 1);
            if (!EngineIf.dbcsValidateDocument(m_comengine, ref docid, ref slot, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }

            // added for audit trail  
            DbAuditValidateMessage(docid, m_username, m_dblienvironment, 0);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ValidateDocument successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Re-identifies and re-extracts one document, then writes a mode 0 validation audit.
        /// </summary>
        public override bool ReidentifyAndExtractDocument(int docid, ref Array lockedoutdata, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReidentifyAndExtractDocument", true, 1);
            if (!EngineIf.dbcsReIdentifyAndExractDocument(m_comengine, ref docid, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }

            // added for audit trail  
            DbAuditValidateMessage(docid, m_username, m_dblienvironment, 0);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ReidentifyAndExtractDocument successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Batch validation without audits; rows not two long are skipped.
        /// </summary>
        public override bool ValidateDocuments(List<string[]> docids, ref string strerrconcat)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ValidateDocuments", true, 1);
            Array lockedoutdata = null;
            int nerrorcount = 0;
            string strerrmsg = "";
            if (!COMAvailable(ref strerrconcat))
            {
                return false;
            }

            foreach (string[] qeo in docids)
            {
                if (qeo.Length == 2)
                {
                    int ndocid = 0;
                    int nslot = 0;
                    if (!ExtractQueueId(qeo, ref ndocid, ref nslot))
                    {
                        strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, "Invalid data passed", strerrconcat);
                        nerrorcount++;
                    }
                    else
                    {
                        if (!EngineIf.dbcsValidateDocument(m_comengine, ref ndocid, ref nslot, ref lockedoutdata, ref strerrmsg))
                        {
                            strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strerrmsg, strerrconcat);
                            nerrorcount++;
                        }
                    }
                }
            }
            if (nerrorcount > 0)
            {
                return false;
            }
            return true;
        }

        // mode 0 validate, mode 1 accept
        private bool DbAuditValidateMessage(int docid, string m_username, string m_dblienvironment, int mode)
        {
            // Reads the same three files as the reject audit and hands the document to
            // DbAuditHelper with the mode; the parameters again hide the fields of the same name.
            bool bret = false;
            try
            {
                string strerrmsg = "";
                string strdocid;

                strdocid = docid.ToString();

                // cache path to DatFile and QueueEntry.
                string strqueueentrydir = System.IO.Path.Combine(this.m_queuedir, strdocid);
                string stridfilename = System.IO.Path.Combine(strqueueentrydir, strdocid + ".id");

                // get the QueueEntry data
                QueueEntry objqueueentry = new QueueEntry();
                if (!System.IO.File.Exists(stridfilename))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, 
                        String.Format("Unable to access queue entry id file: {0}", stridfilename), true, 1);
                    return false;
                }
                if (!objqueueentry.Read(stridfilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read queue entry id " + stridfilename, true, 1);
                    return false;
                }


                // Get the profile data
                string strprofilefilename = System.IO.Path.Combine(m_profiledir, objqueueentry.DbCaptureProfile + ".dbcp");


                string strdatfilename = strdocid + ".DAT";
                string strdatfilenamewpath = System.IO.Path.Combine(strqueueentrydir, strdatfilename);


                // get the Profile
                Profile objprofile = new Profile();
                if (!objprofile.Read(strprofilefilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read profile " + objqueueentry.DbCaptureProfile, true, 1);
                    return false;
                }

                // get the document
                Document document = null;
                document = new Document(objprofile);
                if (!System.IO.File.Exists(strdatfilenamewpath))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, dat file missing {0}", strdatfilenamewpath), true, 1);
                    return false;
                }

                document = new Document(objprofile);
                if (!document.Read(strdatfilenamewpath, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, failed to read data {0}, message {1}", strdatfilenamewpath, strerrmsg), true, 1);
                    return false;
                }

                bret = DbAuditHelper.DbAuditValidationMessage(document, m_username, m_username, m_dblienvironment,
                strdocid, mode);

            }
            catch (Exception eX)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username,
                    "Error while auditing accept message: " + eX.Message, true, 1);
            }
            return bret;
        }

        /// <summary>
        /// Export post without lock details and without an audit; the engine result is returned as
        /// is.
        /// </summary>
        public override bool ExportDocumentPost(int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ExportDocumentPost", true, 1);
            Array lockedoutdata = null;
            return EngineIf.dbcsExportPost(m_comengine, ref docid, ref dbcstate, ref nstatus, ref strstatus, ref lockedoutdata, ref strerrmsg);
        }

        // allows lockout data passback if file is locked out (assume value is string (any dimension))
        public override bool ExportDocumentPost(int docid, ref int dbcstate, ref int nstatus, ref string strstatus,
                                        ref Array lockedoutdata, ref string strerrmsg)
        {
            // Export post with lock details; a successful post writes an accept audit (mode 1).
            bool ret = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.ExportDocumentPost", true, 1);
            ret = EngineIf.dbcsExportPost(m_comengine, ref docid, ref dbcstate, ref nstatus, ref strstatus,
                                ref lockedoutdata, ref strerrmsg);
            if (ret)
            {
                // post accept mode added for audit trail    
                DbAuditValidateMessage(docid, m_username, m_dblienvironment, 1);
            }

            return ret;
        }

        /// <summary>
        /// Accepts through the engine's export post call by docid and slot; no audit is written.
        /// </summary>
        public override bool AcceptDocument(int docid, int slot, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AcceptDocument", true, 1);

            Array lockedoutdata = null;    // we dont care
            if (!EngineIf.dbcsExportPost(m_comengine, ref docid, ref slot, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AcceptDocument successfully completed", true, 1);

            return true;
        }


        /// <summary>
        /// Accept with lock details and an accept audit (mode 1) on success.
        /// </summary>
        public override bool AcceptDocument(int docid, int slot, ref Array lockedoutdata, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AcceptDocument", true, 1);

            if (!EngineIf.dbcsExportPost(m_comengine, ref docid, ref slot, ref lockedoutdata, ref strerrmsg))
            {
                return false;
            }

            // added for audit trail    
            DbAuditValidateMessage(docid, m_username, m_dblienvironment, 1);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AcceptDocument successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Batch accept without audits; rows not two long are skipped.
        /// </summary>
        public override bool AcceptDocuments(List<string[]> docids, ref string strerrconcat)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AcceptDocuments", true, 1);
            Array lockedoutdata = null;
            int nerrorcount = 0;
            string strerrmsg = "";
            if (!COMAvailable(ref strerrconcat))
            {
                return false;
            }

            foreach (string[] qeo in docids)
            {
                if (qeo.Length == 2)
                {
                    int ndocid = 0;
                    int nslot = 0;
                    if (!ExtractQueueId(qeo, ref ndocid, ref nslot))
                    {
                        strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, "Invalid data passed", strerrconcat);
                        nerrorcount++;
                    }
                    else
                    {
                        if (!EngineIf.dbcsExportPost(m_comengine, ref ndocid, ref nslot, ref lockedoutdata, ref strerrmsg))
                        {
                            strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strerrmsg, strerrconcat);
                            nerrorcount++;
                        }
                    }
                }
            }
            if (nerrorcount > 0)
            {
                return false;
            }
            return true;
        }

        // returns the remote queue path, i.e. as its known by the client, which can be 
        // completely different from the natural path on the server side.
        public override string GetRemotePath()
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetRemotePath", true, 1);
            return (this.m_queueremoteref);
        }

        /// <summary>
        /// Runs the engine's delete processing in mode 0 without an audit; dbcstate, nstatus and
        /// strstatus report the outcome.
        /// </summary>
        public override bool DeleteDocument(int docid, string message, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg)
        {
            Array lockedoutdata = null;    // we dont care
            int state = 0;   // 0 for export-delete processing; 1 for invalid queue entry reject process

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DeleteDocument", true, 1);
            if (!EngineIf.dbcsDeleteDocumentProcess(m_comengine, ref docid, ref state, ref message, ref lockedoutdata,
                                                     ref strerrmsg, ref dbcstate, ref nstatus, ref strstatus))
            {
                return false;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DeleteDocument successfully completed.", true, 1);
            return true;
        }

        /// <summary>
        /// Same file reading as the other audits, recording a delete with its message.
        /// </summary>
        private bool DbAuditDeleteMessage(int docid, string m_username, string m_dblienvironment, string deleteMsg)
        {
            bool bret = false;
            try
            {
                string strerrmsg = "";
                string strdocid;

                strdocid = docid.ToString();

                // cache path to DatFile and QueueEntry.
                string strqueueentrydir = System.IO.Path.Combine(this.m_queuedir, strdocid);
                string stridfilename = System.IO.Path.Combine(strqueueentrydir, strdocid + ".id");

                // get the QueueEntry data
                QueueEntry objqueueentry = new QueueEntry();
                if (!System.IO.File.Exists(stridfilename))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, 
                        String.Format("Unable to access queue entry id file: {0}", stridfilename), true, 1);
                    return false;
                }
                if (!objqueueentry.Read(stridfilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read queue entry id " + stridfilename, true, 1);
                    return false;
                }


                // Get the profile data
                string strprofilefilename = System.IO.Path.Combine(m_profiledir, objqueueentry.DbCaptureProfile + ".dbcp");


                string strdatfilename = strdocid + ".DAT";
                string strdatfilenamewpath = System.IO.Path.Combine(strqueueentrydir, strdatfilename);


                // get the Profile
                Profile objprofile = new Profile();
                if (!objprofile.Read(strprofilefilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read profile " + objqueueentry.DbCaptureProfile, true, 1);
                    return false;
                }

                // get the document
                Document document = null;
                document = new Document(objprofile);
                if (!System.IO.File.Exists(strdatfilenamewpath))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, dat file missing {0}", strdatfilenamewpath), true, 1);
                    return false;
                }

                document = new Document(objprofile);
                if (!document.Read(strdatfilenamewpath, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, failed to read data {0}, message {1}", strdatfilenamewpath, strerrmsg), true, 1);
                    return false;
                }

                bret = DbAuditHelper.DbAuditDeleteMessage(document, m_username, m_username, m_dblienvironment,
                    strdocid, deleteMsg);

            }
            catch (Exception eX)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username,
                    "Error while auditing delete message: " + eX.Message, true, 1);
            }
            return bret;
        }

        /// <summary>
        /// Deletes with lock details. The audit reads the entry's .id and .DAT files and runs
        /// before the engine call, so it is written even when the delete then fails.
        /// </summary>
        public override bool DeleteDocument(int docid, string message, ref Array lockedoutdata, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg)
        {
            int state = 0;   // 0 for export-delete processing; 1 for invalid queue entry reject process

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DeleteDocument", true, 1);

            // added for audit trail    
            DbAuditDeleteMessage(docid, m_username, m_dblienvironment, message);

            if (!EngineIf.dbcsDeleteDocumentProcess(m_comengine, ref docid, ref state, ref message, ref lockedoutdata,
                                                     ref strerrmsg, ref dbcstate, ref nstatus, ref strstatus))
            {
                return false;
            }

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DeleteDocument successfully completed.", true, 1);
            return true;
        }

        /// <summary>
        /// Batch delete with one message for all pairs. An engine success still counts as a failure
        /// unless nstatus is 0 and the returned state is -1. Example: state 5, nstatus 1 and status
        /// "locked" give "Unable to delete document: Warning: locked"; state -1, nstatus 2 and an
        /// empty status give "Error".
        /// </summary>
        public override bool DeleteDocuments(List<string[]> docids, string delmsg, ref string strerrconcat)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DeleteDocuments", true, 1);
            Array lockedoutdata = null;
            int nerrorcount = 0;
            int nstatus = 0;
            string strstatus = "";
            string strerrmsg = "";
            if (!COMAvailable(ref strerrconcat))
            {
                return false;
            }

            foreach (string[] qeo in docids)
            {
                if (qeo.Length == 2)
                {
                    int ndocid = 0;
                    int nslot = 0;
                    int ndbcstate = 0;
                    int nstate = 0;   // 0 for export-delete processing
                    if (!ExtractQueueId(qeo, ref ndocid, ref nslot))
                    {
                        strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, "Invalid data passed", strerrconcat);
                        nerrorcount++;
                    }
                    else
                    {
                        if (!EngineIf.dbcsDeleteDocumentProcess(m_comengine, ref ndocid, ref nstate, ref delmsg, ref lockedoutdata, ref strerrmsg,
                                                         ref ndbcstate, ref nstatus, ref strstatus))
                        {
                            strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strerrmsg, strerrconcat);
                            nerrorcount++;
                        }
                        else
                        {
                            string strerrmessage = "";
                            // Engine success with a non-zero status or a surviving state is still
                            // reported.
                            if ((nstatus != 0) || (ndbcstate != -1))
                            {
                                if (ndbcstate != -1)
                                {
                                    strerrmessage = "Unable to delete document: ";
                                }

                                // nstatus 1 is labelled a warning; every other case, including
                                // status 0 with a state other than -1, is labelled an error.
                                if (nstatus == 1)
                                {
                                    strerrmessage = strerrmessage + "Warning";
                                }
                                else
                                {
                                    strerrmessage = strerrmessage + "Error";
                                }
                                if ((strstatus != null) && (strstatus != ""))
                                {
                                    strerrmessage = strerrmessage + ": " + strstatus;
                                }

                                strerrconcat = ErrorConcatenate(ndocid.ToString(), nerrorcount, strerrmessage, strerrconcat);
                                nerrorcount++;
                            }
                        }
                    }
                }
            }
            if (nerrorcount > 0)
            {
                return false;
            }

            return true;
        }

        // allocates a new queue entry ID and reserves a new queue entry number with the
        // database.
        public override bool AllocateQueueID(ref int docid, ref string strerrmsg)
        {
            // Reserves the next queue number through the engine and returns it in docid; the
            // failure text is logged without the session details.
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AllocateQueueID", true, 1);

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsAllocateQueueID", false, 1);
            bool ret = EngineIf.dbcsAllocateQueueID(m_comengine, ref docid, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsAllocateQueueID complete", false, 1);

            if (!ret)
            {
                Globals.LogServerEvent(strerrmsg, true, 1);
                return false;
            }

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AllocateQueueID successfully completed", true, 1);
            return ret;
        }

        /// <summary>
        /// Deposit audit: reads the .dbcp of the named profile and the entry's .DAT file from the
        /// queue folder; unlike the other audits no .id file is read. createdInCapture is passed
        /// through to the helper.
        /// </summary>
        public bool DbAuditDeposit(string docid, string dbcprofile, bool createdInCapture)
        {
            bool bret = false;

            try
            {
                string strerrmsg = "";

                string strprofilefilename = System.IO.Path.Combine(m_profiledir, dbcprofile + ".dbcp");

                // cache path to DatFile and QueueEntry.
                string strqueueentrydir = System.IO.Path.Combine(this.m_queuedir, docid);
                string strdatfilename = docid + ".DAT";
                string strdatfilenamewpath = System.IO.Path.Combine(strqueueentrydir, strdatfilename);


                // get the Profile
                Profile objprofile = new Profile();
                if (!objprofile.Read(strprofilefilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to read profile " + dbcprofile, true, 1);
                    return false;
                }

                // get the document
                Document document = null;
                document = new Document(objprofile);
                if (!System.IO.File.Exists(strdatfilenamewpath))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, dat file missing {0}", strdatfilenamewpath), true, 1);
                    return false;
                }

                document = new Document(objprofile);
                if (!document.Read(strdatfilenamewpath, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, String.Format("Attempt to access DocGUID, failed to read data {0}, message {1}", strdatfilenamewpath, strerrmsg), true, 1);
                    return false;
                }

                bret = DbAuditHelper.DbAuditDeposit(document, m_username, m_username, m_dblienvironment,
                    docid, createdInCapture);

            }
            catch (Exception eX)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username,
                    "Error while auditing deposit message: " + eX.Message, true, 1);
            }
            return bret;
        }

        // scriptable method that takes a set of pages, a docid, scannerprofile and adds it to the queue.
        public override bool AddQueueEntry(int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, ref string strerrmsg)
        {
            // Adds an entry through the engine, then writes a deposit audit with createdInCapture
            // false; the audit result does not affect the return value.
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AddQueueEntry", true, 1);
            bool ret = false;
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsAddQueueEntry", false, 1);
            ret = EngineIf.dbcsAddQueueEntry(m_comengine, ref docid, ref scannerprofile,
                            ref dbcprofile, ref pagecount, ref tags, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "COM:dbcsAddQueueEntry complete", false, 1);

            if (!ret)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return false;
            }

            DbAuditDeposit(docid.ToString(), dbcprofile, false);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AddQueueEntry successfully completed", true, 1);
            return ret;
        }


        /// <summary>
        /// Extended add with priority, type and password; the deposit audit is written with
        /// createdInCapture true.
        /// </summary>
        public override bool AddQueueEntryEx(int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, int priority, int dbtype, string password, ref string strerrmsg)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AddQueueEntryEx", true, 1);
            bool ret = false;
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }
            ret = EngineIf.dbcsAddQueueEntryEx(m_comengine, ref docid, ref scannerprofile, ref dbcprofile, ref pagecount, ref tags,
                                ref priority, ref dbtype, ref password, ref strerrmsg);
            if (!ret)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return false;
            }

            DbAuditDeposit(docid.ToString(), dbcprofile, true);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.AddQueueEntryEx successfully completed", true, 1);
            return ret;
        }

        /// <summary>
        /// Asks the engine whether a pattern is valid; there is no COMAvailable check first.
        /// </summary>
        public override bool PatternSpecificationValid(string pattern)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.PatternSpecificationValid", true, 1);
            if (!EngineIf.dbcsPatternSpecificationValid(m_comengine, ref pattern))
            {
                return false;
            }
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.PatternSpecificationValid successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Ends the engine session, releases the COM reference and forces a collection. Afterwards
        /// m_comengine and m_profiles are null, so later requests fail COMAvailable and the profile
        /// lookups can no longer be used.
        /// </summary>
        public override void CloseSession()
        {
            if (this.m_comengine != null)
            {
                EngineIf.dbcsCloseSession(m_comengine);
                // FinalReleaseComObject drops the runtime's whole reference count on the object at
                // once.
                if (Marshal.IsComObject(m_comengine)) Marshal.FinalReleaseComObject(m_comengine);
                this.m_comengine = null;
                System.GC.Collect();
            }

            if (this.m_profiles != null)
            {
                this.m_profiles = null;
            }
            if (this.m_comengine != null)
            {
                this.m_comengine = null;
            }
        }

        /// <summary>
        /// Prepares the shared template manager for a profile: folders are re-read from the
        /// registry on each call and given a trailing backslash, then either every system profile
        /// (for "##ALL##" in any case) is read from its .dbcp file or the session's selected
        /// profile is added. Profiles the manager already holds are not added again.
        /// </summary>
        private bool TemplateManagerCheckProfile(string strprofile, ref string strerrmsg)
        {
            // prepare the template managaer object
            if (this.m_tplmanager == null)
            {
                // Created once and kept for the rest of the session.
                this.m_tplmanager = new TemplateManager();
            }
            this.m_tplmanager.HomeDir = RegEdit.GetSetting(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "QueueDir", "");

            this.m_tplmanager.TemplateDir = RegEdit.GetSetting(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "TemplateDir", "");

            this.m_tplmanager.ProfileDir = RegEdit.GetSetting(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ProfileDir", "");

            if (!m_tplmanager.HomeDir.EndsWith(@"\"))
            {
                this.m_tplmanager.HomeDir = m_tplmanager.HomeDir + @"\";
            }
            if (!m_tplmanager.ProfileDir.EndsWith(@"\"))
            {
                this.m_tplmanager.ProfileDir = m_tplmanager.ProfileDir + @"\";
            }
            if (!m_tplmanager.TemplateDir.EndsWith(@"\"))
            {
                this.m_tplmanager.TemplateDir = m_tplmanager.TemplateDir + @"\";
            }

            if (string.IsNullOrEmpty(m_tplmanager.TemplateDir))
            {
                strerrmsg = "Unable to configure template manager, system template directory has not been configured.";
                return false;
            }

            if (string.IsNullOrEmpty(m_tplmanager.ProfileDir))
            {
                strerrmsg = "Unable to configure template manager, system profile directory has not been configured.";
                return false;
            }

            if (strprofile.ToUpper() == "##ALL##")
            {
                if (this.m_profiles.Count == 0)
                {
                    strerrmsg = "Unable to configure template manager, System has not loaded any profiles.";
                    return false;
                }

                // add all available profiles
                foreach (Profile obj in m_profiles)
                {
                    if (m_tplmanager.FindProfile(obj.Name) == null)
                    {
                        Profile objprofile = new Profile();
                        // Each profile is read from ProfileDir\name.dbcp; the first failure stops
                        // the loop and leaves earlier ones added.
                        if (!objprofile.Read(m_tplmanager.ProfileDir + obj.Name + ".dbcp", ref strerrmsg))
                        {
                            return false;
                        }
                        m_tplmanager.Profiles.Add(objprofile);
                    }
                }
            }
            else
            {
                // add this current profile (set by client)
                if (this.m_profile == null)
                {
                    strerrmsg = "Unable to configure template manager, Currently no profile has been assigned to session.";
                    return false;
                }
                if (m_tplmanager.FindProfile(this.m_profile.Name) == null)
                {
                    // Adds the session's selected profile object itself.
                    m_tplmanager.Profiles.Add(this.m_profile);
                }
            }
            return true;
        }

        /// <summary>
        /// Logging wrapper around _TMDelete; success is logged only when the delete worked.
        /// </summary>
        public override bool TMDelete(string strusername, string strprofile, string strtemplatetype,
                            string strprimaryid, string strsecondaryid, ref string strerrmsg)
        {
            bool ret = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.TMDelete", true, 1);
            ret = this._TMDelete(strusername, strprofile, strtemplatetype, strprimaryid, strsecondaryid, ref strerrmsg);
            if (ret)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.TMDelete successfully completed", true, 1);
            }
            return ret;
        }

        /// <summary>
        /// Deletes a primary template, or a secondary one when strsecondaryid is given, and logs
        /// failures with a description such as "Secondary template:1:ABC:2"; an open document
        /// records an audit of the delete.
        /// </summary>
        private bool _TMDelete(string strusername, string strprofile, string strtemplatetype,
                                string strprimaryid, string strsecondaryid, ref string strerrmsg)
        {
            string diagstr = "";
            if (!string.IsNullOrEmpty(strsecondaryid))
            {
                diagstr = "Secondary template:" + strtemplatetype + ":" + strprimaryid + ":" + strsecondaryid;
            }
            else
            {
                diagstr = "Primary template:" + strtemplatetype + ":" + strprimaryid;
            }
            if (!this.TemplateManagerCheckProfile(strprofile, ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, diagstr + " " + strerrmsg, true, 1);
                return false;
            }

            if (!this.m_tplmanager.Delete(strusername, strprofile, strtemplatetype, strprimaryid, strsecondaryid, ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, diagstr + " " + strerrmsg, true, 1);
                return false;
            }
            if (this.m_document != null)
            {
                this.m_document.AuditTemplateDelete();
            }

            return true;
        }


        //------------------

        public override bool GetTemplateDetectionTypes(string strprofile, ref List<string[]> results, ref string strerrmsg)
        {
            bool ret = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetTemplateDetectionTypes", true, 1);
            ret = this._GetTemplateDetectionTypes(strprofile, ref results, ref strerrmsg);
            if (ret)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetTemplateDetectionTypes successfully completed", true, 1);
            }
            return ret;
        }

        /// <summary>
        /// Lists the detection types as rows of ten strings: type, display name, country, country
        /// format, format, locate, max digits, min digits, spaces allowed and delimiters. The types
        /// come from the session's selected profile; strprofile only decides which profiles the
        /// manager loads.
        /// </summary>
        private bool _GetTemplateDetectionTypes(string strprofile, ref List<string[]> results, ref string strerrmsg)
        {
            results = new List<string[]>();
            RegEdit.GetSetting(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ProfileDir", "");

            if (!this.TemplateManagerCheckProfile(strprofile, ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return false;
            }
            // Null means the manager could not provide types; its message stays in strerrmsg.
            TemplateDetectTypes objtypes = this.m_tplmanager.GetTemplateDectionTypes(this.m_profile, ref strerrmsg);

            if (objtypes == null)
            {
                return false;
            }

            string[] arrcell = null;

            foreach (TemplateDetectType templateType in objtypes.TemplateDetecTypes)
            {
                arrcell = new string[10];
                arrcell[0] = templateType.TemplateType;
                arrcell[1] = templateType.DisplayName;
                arrcell[2] = templateType.Country;
                arrcell[3] = templateType.CountryFormat;
                arrcell[4] = templateType.Format;
                arrcell[5] = templateType.Locate.ToString();
                arrcell[6] = templateType.MaxDigits.ToString();
                arrcell[7] = templateType.MinDigits.ToString();
                arrcell[8] = templateType.SpacesAllowed.ToString();
                arrcell[9] = templateType.DelimsAllowed;
                results.Add(arrcell);
            }
            return true;
        }

        // Returns: [ Parent, Child, Data, UID, username, profile, templatetype]
        public override bool TMSearch(string strprofile, string strtemplatetype,
                        List<string> names, List<string> ops, List<string> values, bool alwaysretstruct,
                        ref List<string[]> results, ref string strerrmsg)
        {
            bool ret = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.TMSearch", true, 1);
            ret = this._TMSearch(strprofile, strtemplatetype, names, ops, values, alwaysretstruct,
                                 ref results, ref strerrmsg);
            if (ret)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.TMSearch successfully completed", true, 1);
            }
            return ret;
        }




        /// <summary>
        /// Logging wrapper around _DeleteProfile.
        /// </summary>
        public bool DeleteProfile(Profile profile, ref string strerrmsg)
        {
            bool bresult = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DeleteProfile", true, 1);
            bresult = this._DeleteProfile(profile, ref strerrmsg);

            if (bresult)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DeleteProfile successfully completed", true, 1);
            }
            return bresult;
        }

        /// <summary>
        /// Deletes ProfileDir\name.dbcp and name_template.ini; missing files are not errors. Both
        /// deletions are tried, and strerrmsg holds the last failure.
        /// </summary>
        public bool _DeleteProfile(Profile profile, ref string strerrmsg)
        {
            bool berr = false;


            string profilesdir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ProfileDir", "");

            Globals.AppendTrailingDirSeparators(ref profilesdir);

            string profilefullname = profilesdir + profile.Name + ".dbcp";
            string templatefullname = profilesdir + profile.Name + "_template.ini";

            if (File.Exists(profilefullname))
            {
                try
                {
                    File.Delete(profilefullname);
                }
                catch (Exception e)
                {
                    strerrmsg = "Failed to delete profile " + profile.Name;
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                    Globals.LogServerEvent(e.ToString(), false, 1);
                    berr = true;
                }
            }

            if (File.Exists(templatefullname))
            {
                try
                {
                    File.Delete(templatefullname);
                }
                catch (Exception e)
                {
                    strerrmsg = "Failed to delete template detection " + profile.Name + "_template.ini";
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                    Globals.LogServerEvent(e.ToString(), false, 1);
                    berr = true;
                }
            }

            return !berr;
        }

        // the profile manager has a profile collection as well so that it 
        // is in sync with the server cache collection in the server. that way
        // the server will be aware of changes and profile painting will then
        // include the newly added profile.

        public bool SaveProfile(Profile profile, TemplateDetectTypes templatedetection, bool bforcesavetplconfig, ref string strerrmsg)
        {
            // Logging wrapper; bforcesavetplconfig rewrites the detection file even when it
            // already exists.
            bool bresult = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveProfile", true, 1);
            bresult = this._SaveProfile(profile, templatedetection, bforcesavetplconfig, ref strerrmsg);

            if (bresult)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveProfile successfully completed", true, 1);
            }
            return bresult;
        }

        public bool SaveProfile(Profile profile, TemplateDetectTypes templatedetection, ref string strerrmsg)
        {
            bool bresult = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveProfile", true, 1);
            bresult = this._SaveProfile(profile, templatedetection, false, ref strerrmsg);

            if (bresult)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveProfile successfully completed", true, 1);
            }
            return bresult;
        }

        /// <summary>
        /// Writes ProfileDir\name.dbcp, then the template detection file named by TemplateConfig
        /// ("template.ini" when empty) if forced or missing. Both writes are tried, and strerrmsg
        /// holds the last failure text.
        /// </summary>
        public bool _SaveProfile(Profile profile, TemplateDetectTypes templatedetection, bool bforcesavetplconfig, 
            ref string strerrmsg)
        {
            bool berr = false;
            string profilesdir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ProfileDir", "");

            Globals.AppendTrailingDirSeparators(ref profilesdir);
            string profilefullname = profilesdir + profile.Name + ".dbcp";

            if (!profile.Write(profilefullname, ref strerrmsg))
            {
                Globals.LogServerEvent(strerrmsg, false, 1);
                strerrmsg = "Failed to save profile " + profile.Name;
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                berr = true;
            }

            // The default is set after the profile file was written, on the object in memory.
            if (String.IsNullOrEmpty(profile.TemplateConfig))
            {
                profile.TemplateConfig = "template.ini";  // default value must occur here
            }
            string templatefullname = profilesdir + profile.TemplateConfig;


            // save the template detection config when forced or when the file doesn't exist yet
            if (bforcesavetplconfig || (!File.Exists(templatefullname)))
            {
                if (!templatedetection.Write(templatefullname, ref strerrmsg))
                {
                    Globals.LogServerEvent(strerrmsg, false, 1);
                    strerrmsg = "Failed to save template detection " + profile.Name + "_template.ini";
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                    berr = true;
                }
            }

            return !berr;
        }

        /// <summary>
        /// Wrapper that does not force the detection files to be rewritten.
        /// </summary>
        public int SaveProfiles(List<Profile> profiles, List<TemplateDetectTypes> templatedetections, 
            ref string strerrmsg)
        {
            int iret = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveProfiles", true, 1);
            iret = this._SaveProfiles(profiles, templatedetections, false, ref strerrmsg);

            if (iret > 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveProfiles successfully completed", true, 1);
            }
            return iret;
        }

        public int SaveProfiles(List<Profile> profiles, List<TemplateDetectTypes> templatedetections, 
            bool bforcesavetplconfig, ref string strerrmsg)
        {
            int iret = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveProfiles", true, 1);
            iret = this._SaveProfiles(profiles, templatedetections, bforcesavetplconfig, ref strerrmsg);

            if (iret > 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveProfiles successfully completed", true, 1);
            }
            return iret;
        }

        /// <summary>
        /// Saves profiles[i] with templatedetections[i], so both lists need equal counts; a
        /// mismatch returns -1 without writing. Returns 1 when every write succeeded, else 0, with
        /// per-file errors only logged. Example: two profiles sharing a missing "template.ini"
        /// without forcing: the first writes it and the second finds it present and skips it.
        /// </summary>
        public int _SaveProfiles(List<Profile> profiles, List<TemplateDetectTypes> templatedetections, 
            bool bforcesavetplconfig, ref string strerrmsg)
        {
            bool berr = false;
            int nret = 0;
            string strout = "";
            string profilesdir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ProfileDir", "");
            Globals.AppendTrailingDirSeparators(ref profilesdir);

            if (profiles.Count != templatedetections.Count)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Illegal function call to SaveProfiles, number of profiles and template detections do no match.", true, 1);
                return -1;
            }

            for (int i = 0; i < profiles.Count; i++)
            {
                string profilefullname = profilesdir + profiles[i].Name + ".dbcp";

                if (!profiles[i].Write(profilefullname, ref strout))
                {
                    Globals.LogServerEvent(strout, false, 1);
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Failed to save profile " + profiles[i].Name, true, 1);
                    berr = true;
                }

                // TemplateConfig is defaulted after the profile file was written.
                if (String.IsNullOrEmpty(profiles[i].TemplateConfig))
                {
                    profiles[i].TemplateConfig = "template.ini";  // default value must occur here
                }
                string templatefullname = profilesdir + profiles[i].TemplateConfig;

                // save the template detection config when forced or when the file doesn't exist yet
                if (bforcesavetplconfig || (!File.Exists(templatefullname)))
                {
                    if (!templatedetections[i].Write(templatefullname, ref strout))
                    {
                        Globals.LogServerEvent(strout, false, 1);
                        Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Failed to save template detection " + profiles[i].Name + "_template.ini", true, 1);
                        berr = true;
                    }
                }
            }

            if (berr)
            {
                strerrmsg = "One or more profiles failed to write";
            }

            if (!berr)
            {
                nret = 1;
            }
            return nret;
        }

        public bool GetTemplateDetectionTypes(string name, out TemplateDetectTypes templatedetection, ref string strerrmsg)
        {
            bool ret = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetTemplateDetection", true, 1);
            ret = this._GetTemplateDetectionTypes(name, out templatedetection, ref strerrmsg);
            if (ret)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetTemplateDetection successfully completed", true, 1);
            }
            return ret;
        }

        /// <summary>
        /// Reads a detection file by file name from the profile folder; a failure is logged and the
        /// message replaced by a generic one.
        /// </summary>
        public bool _GetTemplateDetectionTypes(string name, out TemplateDetectTypes templatedetection, ref string strerrmsg)
        {
            bool bret = false;
            string profilesdir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ProfileDir", "");

            Globals.AppendTrailingDirSeparators(ref profilesdir);

            templatedetection = new TemplateDetectTypes();

            bret = templatedetection.Read(profilesdir + name, ref strerrmsg);
            if (!bret)
            {
                Globals.LogServerEvent(strerrmsg, false, 1);
                strerrmsg = "Failed to get default template detetction";
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
            }

            return bret;
        }

        /// <summary>
        /// Loads every profile in the profile folder with its detection types; see _GetProfiles for
        /// the result codes.
        /// </summary>
        public int GetProfiles(out List<Profile> profiles, out List<TemplateDetectTypes> templatedetection, ref string strerrmsg)
        {
            int nret = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetProfiles", true, 1);
            nret = this._GetProfiles(out profiles, out templatedetection, ref strerrmsg);
            if (nret > 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetProfiles successfully completed", true, 1);
            }
            return nret;
        }

        // written for the dblink (fieild level data clean / export) web service
        public int UpdateProfile(Profile objprofile, ref string strerrmsg)
        {
            // Passes through to DataMaint.UpdateProfile; a positive result is success.
            int nret = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.UpdateProfile", true, 1);
            nret = DataMaint.UpdateProfile(objprofile, ref strerrmsg);
            if (nret > 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.UpdateProfile sucessfully completed", true, 1);
            }
            return nret;
        }

        /// <summary>
        /// Moves one document to the tags table through DataMaint, then releases its lock in the
        /// Queue table whatever the update returned. strdocname must be a whole number, and only
        /// the parsed integer goes into the SQL text. Returns an unlock failure first, then an
        /// update failure, else the unlock result; e.g. update 0 with unlock 1 returns 0.
        /// </summary>
        public int UpdateDocumentAddTableTags(Profile objprofile, string strdocname, ref string strerrmsg)
        {
            int nret = 0;
            int STATE_READY = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.UpdateDocumentAddTableTags", true, 1);

            //dblib aka sqlserver's connectionstring
            string connectionString = RegEdit.GetSetting(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Database", ".NETConnectionToDatabase", "");

            string strsql = "";

            // update data model
            nret = DataMaint.UpdateDocumentToNewTagsTable(objprofile, strdocname, ref strerrmsg);
            int nupdateret = nret;
            if (nret > 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.UpdateDocumentAddTableTags sucessfully completed", true, 1);
            }

            int ndocid;
            // A name such as "42a" fails to parse; the unlock is then skipped and 0 returned.
            if (!int.TryParse(strdocname, out ndocid))
            {
                strerrmsg = "Illegal Doc Id";
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to unlock document " + strdocname, true, 1);
                return 0;
            }

            //for now unlock the clientside
            strsql = String.Format("UPDATE Queue SET locked_state = {0}, locked_owner = '' WHERE doc_id = {1}",
                            STATE_READY, ndocid);
            // The connection string comes from the Database registry key; a non-positive result is
            // treated as failure.
            nret = DBaseApi.SQLExecuteIntFunction(connectionString, strsql, ref strerrmsg);

            if (nret <= 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Unable to unlock document " + strdocname, true, 1);
                return nret;
            }

            if (nupdateret <= 0)
            {
                return nupdateret;
            }

            return nret;
        }

        /// <summary>
        /// Runs a query into ds with the connection string from the registry; 1 on success, 0 on
        /// failure.
        /// </summary>
        public int SQLExecuteQueryData(string sql, ref System.Data.DataSet ds, ref string strerrmsg)
        {
            string connectionString = RegEdit.GetSetting(
                        @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Database", ".NETConnectionToDatabase", "");

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SQLExecuteQueryData", true, 1);

            bool blnret = DBaseApi.SQLExecuteQueryData(connectionString, sql, ref ds, ref strerrmsg);

            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SQLExecuteQueryData successfully completed", true, 1);

            if (!blnret)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Logging wrapper; positive means every support file read cleanly, but the outputs are
        /// filled either way.
        /// </summary>
        public int GetSupportDataForProfileMgr(out string profilesdir, out string queuedir, out string templatedir,
                            out string dbformdir, out string dbformcmd, out string postcapturedir,
                            out List<Profile> profiles, out List<TemplateDetectTypes> templatedetections,
                            out Candidates candidaterefs, out List<string> dbformsriptnames,
                            out bool usedbase, ref string strerrmsg)
        {
            int nret = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetSupportDataForProfileMgr", true, 1);
            nret = this._GetSupportDataForProfileMgr(out profilesdir, out queuedir, out templatedir,
                                out dbformdir, out dbformcmd, out postcapturedir,
                                out profiles, out templatedetections, out candidaterefs, out dbformsriptnames, out usedbase, ref strerrmsg);
            if (nret > 0)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetSupportDataForProfileMgr successfully completed", true, 1);
            }
            return nret;
        }

        /// <summary>
        /// Only records the user name used in log lines and new documents.
        /// </summary>
        public void SetEnvironment(string username)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.SetEnvironment", true, 1);
            this.m_username = username;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.SetEnvironment successfully completed", true, 1);
        }

        /// <summary>
        /// Collects what the profile manager needs: folder settings with trailing separators,
        /// database mode, candidate references from candidates.ini in the profile folder, form
        /// script names, and the default profiles in a DefaultProfiles folder beside the assembly.
        /// If none load, one empty default profile is supplied. Returns 1, or 0 when a support file
        /// failed to read.
        /// </summary>
        private int _GetSupportDataForProfileMgr(out string profilesdir, out string queuedir, out string templatedir,
                        out string dbformdir, out string dbformcmd, out string postcapturedir,
                        out List<Profile> profiles, out List<TemplateDetectTypes> templatedetections,
                        out Candidates candidaterefs, out List<string> dbformsriptnames,
                        out bool usedbase, ref string strerrmsg)
        {
            string baseDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            Globals.AppendTrailingDirSeparators(ref baseDir);
            baseDir += @"DefaultProfiles\";

            strerrmsg = "";
            profiles = new List<Profile>();
            templatedetections = new List<TemplateDetectTypes>();
            candidaterefs = new Candidates();

            // read from registry key
            profilesdir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ProfileDir", "");
            queuedir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "QueueDir", "");
            templatedir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "TemplateDir", "");


            dbformdir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "DbFormDir", "");

            // this setting is used for the exported script currently. 
            postcapturedir = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ExportedDir", "");

            dbformcmd = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "DbFormCmd", "");

            // which mode dbcapture works in
            usedbase = false;
            // Same UseDatabase rule as GetQueue: missing, "1" or "true" in any case means database
            // mode.
            string ret = RegEdit.GetSetting(
                    @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "UseDatabase", "1");
            if ((ret == "1") || (ret.ToUpper() == "TRUE"))
            {
                usedbase = true;
            }

            // append closing path separator to dirs
            Globals.AppendTrailingDirSeparators(ref profilesdir);
            Globals.AppendTrailingDirSeparators(ref queuedir);
            Globals.AppendTrailingDirSeparators(ref templatedir);
            Globals.AppendTrailingDirSeparators(ref dbformdir);
            Globals.AppendTrailingDirSeparators(ref postcapturedir);

            // now we read configuration
            string candidates = "candidates.ini";
            // E.g. profile folder D:\p\ gives D:\p\candidates.ini.
            string candidatescfg = profilesdir + candidates;

            bool clcfgavail = false;
            int nprofileret = 0;
            int ntplmanret = 0;
            bool accessfileereur = false;

            // candidaterefs
            clcfgavail = File.Exists(candidatescfg);

            // A missing candidates file is not an error; only a failed read is.
            if (clcfgavail && (!candidaterefs.Read(candidatescfg, ref strerrmsg)))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Failed to read " + candidatescfg, true, 1);
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                accessfileereur = true;
            }

            // dbform scirpt file names
            this.GetDbFormScriptNames(dbformdir, out dbformsriptnames);

            //--------------profile check
            if (Directory.Exists(baseDir))
            {
                // Exceptions while listing or loading are swallowed, leaving the lists as they
                // were at that point.
                try
                {
                    // Only the DefaultProfiles folder is listed here; profilesdir is used for
                    // their detection files.
                    string[] arrfilenames = Directory.GetFiles(baseDir, "*.dbcp");
                    if (arrfilenames != null)
                    {
                        nprofileret = this._GetProfiles(arrfilenames, profilesdir, out profiles, out templatedetections, ref strerrmsg);
                        if (nprofileret <= 0)
                        {
                            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Failed to read default profiles", true, 1);
                            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                            accessfileereur = true;
                        }
                    }
                }
                catch
                {
                    //nothing
                }
            }
            //---------------------
            if (profiles.Count == 0)
            {
                // we defaut and we dump files
                Profile objprofile;
                TemplateDetectTypes objtypes;
                // Makes sure the manager gets at least one profile with matching detection types.
                this.DefaultProfile(profilesdir, out objprofile, out objtypes);
                profiles.Add(objprofile);
                templatedetections.Add(objtypes);
            }


            if (accessfileereur)
            {
                strerrmsg = "Failure occurred reading profile manager support files";
            }

            if (!accessfileereur)
            {
                ntplmanret = 1;
            }
            return ntplmanret;
        }

        /// <summary>
        /// Empty profile with TemplateConfig "template.ini"; its detection types come from that
        /// file in the profile folder, else the one beside the assembly, else built-in defaults,
        /// and a failed read also falls back to the defaults.
        /// </summary>
        private void DefaultProfile(string profilesdir, out Profile newprofile, out TemplateDetectTypes newtemplatedetections)
        {
            string strtemp = "";
            newprofile = new Profile();
            newtemplatedetections = new TemplateDetectTypes();

            // default this default all fields (no fields defined)

            newprofile.TemplateConfig = "template.ini";
            string tplconfigname;
            string tplconfigfilename;
            bool blret = this._GetTemplateDetectionTypes(newprofile, profilesdir, out newtemplatedetections,
                                                 out tplconfigname, out tplconfigfilename, ref strtemp);
            //-----------
            if (!blret)
            {
                newtemplatedetections = this.DefaultTemplateDetectTypes();
            }
        }

        /// <summary>
        /// Collects *.def file names without their paths; returns the count, 0 when the folder is
        /// missing, and -1 when listing fails.
        /// </summary>
        private int GetDbFormScriptNames(string folder, out List<string> filenames)
        {
            int n = 0;
            string[] arrfilenames = new string[0];

            filenames = new List<string>();
            if (Directory.Exists(folder))
            {
                try
                {
                    arrfilenames = Directory.GetFiles(folder, "*.def");
                    if (arrfilenames != null)
                    {
                        n = arrfilenames.Length;
                    }
                }
                catch
                {
                    return -1;
                }
            }

            // With a missing folder the array stays empty, so the list is empty and 0 is returned.
            for (int i = 0; i < arrfilenames.Length; i++)
            {
                filenames.Add(System.IO.Path.GetFileName(arrfilenames[i]));
            }

            return n;
        }

        /// <summary>
        /// Loads from the folder in the ProfileDir registry value.
        /// </summary>
        private int _GetProfiles(out List<Profile> profiles, out List<TemplateDetectTypes> templatedetections, ref string strerrmsg)
        {
            // check and append
            string strprofiledir = RegEdit.GetSetting(
            @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "ProfileDir", "");
            Globals.AppendTrailingDirSeparators(ref strprofiledir);
            return this._GetProfiles(strprofiledir, out profiles, out templatedetections, ref strerrmsg);
        }

        /// <summary>
        /// Loads the given .dbcp files and one detection object per profile, keeping both lists
        /// index-aligned. Each TemplateConfig name is read once; later profiles sharing it get a
        /// Copy, so editing one does not change another. Example: "template.ini", "a.ini",
        /// "template.ini" reads two files and copies the first for the third. Returns -1 when
        /// loading fails outright, 0 when any part failed, 1 otherwise.
        /// </summary>
        private int _GetProfiles(string[] profilefilenames, string profilesdir, out List<Profile> profiles, out List<TemplateDetectTypes> templatedetections, ref string strerrmsg)
        {
            int nret = 0;
            bool berr = false;
            int nprofileret = 0;


            profiles = new List<Profile>();
            templatedetections = new List<TemplateDetectTypes>();

            nprofileret = DataMaint.LoadProfiles(profilefilenames, ref profiles, ref strerrmsg);

            if (nprofileret < 0)
            {
                return -1;
            }
            if (nprofileret == 0)
            {
                berr = true;
            }



            TemplateDetectTypes tpl = new TemplateDetectTypes();

            // cache template detect types
            Dictionary<string, TemplateDetectTypes> dict_templateconfigdata = new Dictionary<string, TemplateDetectTypes>();

            foreach (Profile profile in profiles)
            {
                // An empty TemplateConfig is set to "template.ini" on the loaded profile itself.
                if (string.IsNullOrEmpty(profile.TemplateConfig))
                {
                    profile.TemplateConfig = "template.ini";
                }

                string key_templateconfig = profile.TemplateConfig;
                string key_templateconfigfile = profilesdir + key_templateconfig;

                try
                {
                    // A missing key throws KeyNotFoundException, which is caught and treated as
                    // not yet read.
                    tpl = dict_templateconfigdata[key_templateconfig];
                }
                catch
                {
                    tpl = null;
                }

                if (tpl == null)
                {
                    tpl = new TemplateDetectTypes();

                    string tplconfigname;
                    string tplconfigfilename;

                    // check configuration
                    bool blret = this._GetTemplateDetectionTypes(profile, profilesdir, out tpl,
                    out tplconfigname, out tplconfigfilename, ref strerrmsg);

                    // A failed read is not cached, so a later profile with the same name tries the
                    // file again; the object from the failed attempt is still added to keep the
                    // lists aligned.
                    if (!blret)
                    {
                        berr = true;
                    }
                    else
                    {
                        dict_templateconfigdata.Add(key_templateconfig, tpl);
                    }
                }
                else
                {
                    tpl = tpl.Copy();
                }

                // insert into collection
                templatedetections.Add(tpl);
            }

            if (berr)
            {
                strerrmsg = "One or more profiles failed to read";
            }

            if (!berr)
            {
                nret = 1;
            }

            return nret;
        }

        /// <summary>
        /// Chooses the detection file: TemplateConfig in profilesdir, else template.ini beside the
        /// assembly, else built-in defaults. An empty TemplateConfig on the profile is set to
        /// "template.ini", and tplconfigfilename reports the path tried last, including the
        /// assembly path when defaults were used.
        /// </summary>
        private bool _GetTemplateDetectionTypes(Profile objprofile, string profilesdir,
                        out TemplateDetectTypes templatedetectiontypes, out string tplconfigname,
                        out string tplconfigfilename, ref string strerrmsg)
        {
            string baseDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            Globals.AppendTrailingDirSeparators(ref baseDir);

            if (String.IsNullOrEmpty(objprofile.TemplateConfig))
            {
                objprofile.TemplateConfig = "template.ini";
            }
            tplconfigname = objprofile.TemplateConfig;
            tplconfigfilename = profilesdir + tplconfigname;
            // Only when the profile's own file is missing are the assembly folder and the defaults
            // tried.
            if (!File.Exists(tplconfigfilename))
            {
                tplconfigfilename = baseDir + "template.ini";
                if (!File.Exists(tplconfigfilename))
                {
                    templatedetectiontypes = this.DefaultTemplateDetectTypes();
                }
                else
                {
                    templatedetectiontypes = new TemplateDetectTypes();

                    if (!templatedetectiontypes.Read(tplconfigfilename, ref strerrmsg))
                    {
                        Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Failed to read " + tplconfigfilename, true, 1);
                        Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                        return false;
                    }
                }
            }
            else
            {
                templatedetectiontypes = new TemplateDetectTypes();
                if (!templatedetectiontypes.Read(tplconfigfilename, ref strerrmsg))
                {
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Failed to read " + tplconfigfilename, true, 1);
                    Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Same as the array overload, but loads every profile found in the folder.
        /// </summary>
        private int _GetProfiles(string profilesdir, out List<Profile> profiles, out List<TemplateDetectTypes> templatedetections, ref string strerrmsg)
        {
            int nret = 0;
            bool berr = false;
            int nprofileret = 0;

            profiles = new List<Profile>();
            templatedetections = new List<TemplateDetectTypes>();


            nprofileret = DataMaint.LoadProfiles(profilesdir, ref profiles, ref strerrmsg);
            if (nprofileret < 0)
            {
                return -1;
            }

            if (nprofileret == 0)
            {
                berr = true;
            }


            TemplateDetectTypes tpl = new TemplateDetectTypes();

            // cache template detect types
            Dictionary<string, TemplateDetectTypes> dict_templateconfigdata = new Dictionary<string, TemplateDetectTypes>();

            foreach (Profile profile in profiles)
            {
                if (string.IsNullOrEmpty(profile.TemplateConfig))
                {
                    profile.TemplateConfig = "template.ini";
                }

                string key_templateconfig = profile.TemplateConfig;
                string key_templateconfigfile = profilesdir + key_templateconfig;

                try
                {
                    tpl = dict_templateconfigdata[key_templateconfig];
                }
                catch
                {
                    tpl = null;
                }

                if (tpl == null)
                {
                    tpl = new TemplateDetectTypes();

                    string tplconfigname;
                    string tplconfigfilename;

                    // check configuration
                    bool blret = this._GetTemplateDetectionTypes(profile, profilesdir, out tpl,
                    out tplconfigname, out tplconfigfilename, ref strerrmsg);

                    if (!blret)
                    {
                        berr = true;
                    }
                    else
                    {
                        dict_templateconfigdata.Add(key_templateconfig, tpl);
                    }
                }
                else
                {
                    tpl = tpl.Copy();
                }

                // insert into collection
                templatedetections.Add(tpl);
            }

            if (berr)
            {
                strerrmsg = "One or more profiles failed to read";
            }

            if (!berr)
            {
                nret = 1;
            }

            return nret;
        }

        // returns the default template detect types
        private TemplateDetectTypes DefaultTemplateDetectTypes()
        {
            // Two built-in types: a GB VAT search numbered "1" and a floating identifier numbered
            // "256", both accepting 5 to 9 digits with a floating distance of 100.
            TemplateDetectTypes templatedetectiontypes = new TemplateDetectTypes();

            templatedetectiontypes.Validate = 1;
            TemplateDetectType objtype = new TemplateDetectType();
            objtype.Country = "GB";
            objtype.CountryFormat = "9DIGIT_AND_12DIGIT";
            objtype.DelimsAllowed = "";
            objtype.DisplayName = "GB VAT Detection";
            objtype.FloatingDistanceConst = 100;
            objtype.Format = "VAT";
            objtype.Locate = 0;
            objtype.MaxDigits = 9;
            objtype.MinDigits = 5;
            objtype.SpacesAllowed = false;
            objtype.TemplateType = "1";
            objtype.SearchStrings.Add("V AT");
            objtype.SearchStrings.Add("VA T");
            objtype.SearchStrings.Add("V A T");
            templatedetectiontypes.TemplateDetecTypes.Add(objtype);
            objtype = new TemplateDetectType();
            objtype.Country = "";
            objtype.CountryFormat = "";
            objtype.DelimsAllowed = "";
            objtype.DisplayName = "Floating Identifier";
            objtype.FloatingDistanceConst = 100;
            objtype.Format = "FLOAT";
            objtype.Locate = 0;
            objtype.MaxDigits = 9;
            objtype.MinDigits = 5;
            objtype.SpacesAllowed = false;
            objtype.TemplateType = "256";
            templatedetectiontypes.TemplateDetecTypes.Add(objtype);
            return templatedetectiontypes;
        }

        /// <summary>
        /// Looks for name_template.ini first and then TemplateConfig in the profile folder,
        /// returning the found name and path; on false, fullfilename holds the last path tried.
        /// </summary>
        private bool TemplateDetectionExists(Profile objprofile, ref string name, ref string fullfilename)
        {
            string strprofile_tldfg = RegEdit.GetSetting(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default",
                "ProfileDir", "");

            Globals.AppendTrailingDirSeparators(ref strprofile_tldfg);
            fullfilename = strprofile_tldfg + objprofile.Name + "_template.ini";

            if (File.Exists(fullfilename))
            {
                name = objprofile.Name + "_template.ini";
                return true;
            }

            fullfilename = strprofile_tldfg + objprofile.TemplateConfig;
            if (File.Exists(fullfilename))
            {
                name = objprofile.TemplateConfig;
                return true;
            }

            return false;
        }

        public bool GetAccessLevels(out List<AccessLevel> accesslevels, ref string strerrmsg)
        {
            bool bresult = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetAccessLevels", true, 1);
            bresult = this._GetAccessLevels(out accesslevels, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.GetAccessLevels successfully completed", true, 1);
            return bresult;
        }

        /// <summary>
        /// accesslevels is an empty list on failure and the loaded list on success.
        /// </summary>
        private bool _GetAccessLevels(out List<AccessLevel> accesslevels, ref string strerrmsg)
        {
            accesslevels = new List<AccessLevel>();

            AccessLevels accesslevelsobj = new AccessLevels();

            if (!accesslevelsobj.LoadXML(ref strerrmsg))
            {
                return false;
            }

            accesslevels = accesslevelsobj.AccList;

            return true;
        }

        public bool SaveAccessLevels(List<AccessLevel> accesslevels, ref string strerrmsg)
        {
            bool bresult = false;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveAccessLevels", true, 1);
            bresult = this._SaveAccessLevels(accesslevels, ref strerrmsg);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.SaveAccessLevels successfully completed", true, 1);

            return bresult;
        }

        /// <summary>
        /// Null input fails with a log line; otherwise the list is written through
        /// AccessLevels.SaveXML.
        /// </summary>
        private bool _SaveAccessLevels(List<AccessLevel> accesslevels, ref string strerrmsg)
        {
            if (accesslevels == null)
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username,
                "Illegal null accesslevels parameter input into SaveAccessLevels.", true, 1);
                strerrmsg = "Failed to write access levels";
                return false;
            }

            AccessLevels accesses = new AccessLevels();

            accesses.AccList = accesslevels;
            if (!accesses.SaveXML(ref strerrmsg))
            {
                return false;
            }
            return true;
        }




        /// <summary>
        /// Runs a template manager search and flattens the results into rows of twelve strings:
        /// primary id, secondary id, user data, user data primary flag, user name, profile, text,
        /// type, type display name, format, country and secondary count. Search names, operators
        /// and values are matched by index, so all three need the same count.
        /// </summary>
        private bool _TMSearch(string strprofile, string templatetype, List<string> names, List<string> ops,
                List<string> values, bool alwaysretstruct, ref List<string[]> results, ref string strerrmsg)
        {
            results = new List<string[]>();
            Template objtemplate;
            string[] arrcell;

            if ((names.Count != ops.Count) || (names.Count != values.Count))
            {
                strerrmsg = "Template manager, illegal search directives";
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return false;
            }

            if (!this.TemplateManagerCheckProfile(strprofile, ref strerrmsg))
            {
                Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, strerrmsg, true, 1);
                return false;
            }
            // The rows are read from the manager's SearchResults after a successful search.
            if (!this.m_tplmanager.Search(strprofile, templatetype, names, ops, values, alwaysretstruct, ref strerrmsg))
            {
                return false;
            }

            foreach (TemplateRefs objtemplaterefs in m_tplmanager.SearchResults)
            {
                // A discarded primary produces no row of its own, but its secondaries are still
                // listed.
                if (objtemplaterefs.DiscardPrimary != true)
                {
                    arrcell = new string[12];
                    arrcell[0] = objtemplaterefs.Primary.TemplateIdentifier;
                    arrcell[1] = "";
                    arrcell[2] = objtemplaterefs.Primary.UserData;
                    arrcell[3] = objtemplaterefs.Primary.UserDataPrimary.ToString();
                    arrcell[4] = objtemplaterefs.Primary.UserName;
                    arrcell[5] = objtemplaterefs.Primary.DbCaptureProfile;

                    arrcell[6] = objtemplaterefs.PrimaryText;
                    arrcell[7] = objtemplaterefs.TplDetectType.TemplateType;
                    arrcell[8] = objtemplaterefs.TplDetectType.DisplayName;
                    arrcell[9] = objtemplaterefs.TplDetectType.Format;
                    arrcell[10] = objtemplaterefs.TplDetectType.Country;
                    arrcell[11] = objtemplaterefs.TotalNumberOfSecondaries.ToString();
                    results.Add(arrcell);
                }

                for (int i = 0; i < objtemplaterefs.Secondaries.Count; i++)
                {
                    arrcell = new string[12];
                    objtemplate = objtemplaterefs.Secondaries[i];

                    arrcell[0] = objtemplaterefs.Primary.TemplateIdentifier;
                    arrcell[1] = objtemplate.TemplateDisambiguatedID;
                    arrcell[2] = objtemplate.UserData;
                    arrcell[3] = objtemplate.UserDataPrimary.ToString();
                    arrcell[4] = objtemplate.UserName;
                    arrcell[5] = objtemplate.DbCaptureProfile;
                    // When there are fewer texts than secondaries, the text column stays null.
                    if (i < objtemplaterefs.Secondarytexts.Count)
                    {
                        arrcell[6] = objtemplaterefs.Secondarytexts[i];
                    }
                    arrcell[7] = objtemplaterefs.TplDetectType.TemplateType;
                    arrcell[8] = objtemplaterefs.TplDetectType.DisplayName;
                    arrcell[9] = objtemplaterefs.TplDetectType.Format;
                    arrcell[10] = objtemplaterefs.TplDetectType.Country;
                    // Secondary rows report a count of 0; only primary rows carry the total.
                    arrcell[11] = "0";
                    results.Add(arrcell);
                }
            }
            return true;
        }


        // debug methods
        public override void DiagGetData(int numbytes, ref byte[] gotbytes)
        {
            // Returns a zero-filled buffer of the requested size for transfer tests; a negative
            // size throws OverflowException.
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DiagGetData", true, 1);
            gotbytes = new byte[numbytes];
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Num bytes to get = " + gotbytes.Length, true, 1);
        }

        /// <summary>
        /// Same buffer as above, returned directly.
        /// </summary>
        public override byte[] DiagGetData(int numbytes)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DiagGetData", true, 1);
            byte[] gotbytes = new byte[numbytes];
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Num bytes to get = " + gotbytes.Length, true, 1);
            return gotbytes;
        }

        /// <summary>
        /// Only logs how many bytes arrived; numbytes is not used, and a null buffer throws.
        /// </summary>
        public override void DiagPutData(int numbytes, byte[] putbytes)
        {
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "ClientDef.DiagPutData", true, 1);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, m_username, "Num bytes put = " + putbytes.Length, true, 1);
        }

        // We need a remote interface for setting up the dbase connection from the client end
        // the client end does not have any ElviRa registry settings, so the setup needs
        // to be emanate from the server end (i.e. the DbCapComms will have the necessary 
        // registry settings to do this). This call will set up the database connection
        // Returns a positive code if successful, negative if not.
        public int SetupDatabase(bool queueupdate, bool createdatabase)
        {
            int nretval = 0;
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.SetupDatabase", true, 1);
            // Passes both flags to DataMaint.SetupDatabase and returns its code unchanged.
            nretval = DataMaint.SetupDatabase(queueupdate, createdatabase);
            Globals.LogServerEvent(this.m_remoteaddress, m_sidstring, "", "ClientDef.SetupDatabase completed", true, 1);
            return nretval;
        }


    } // namespace class	
} //namespace 
