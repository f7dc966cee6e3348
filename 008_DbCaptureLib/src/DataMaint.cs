using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using DbCapCommon;
using QuaneRo;

namespace DbCaptureLib
{
    /// <summary>
    /// Data maintenance: loading the profiles (*.dbcp), and the capture database the server keeps
    /// when registry UseDatabase is on (the database, its Queue table and a &lt;profile&gt;_Tags
    /// table per profile, made with the DBaseApi helpers). Counts and codes above 0 mean success.
    /// </summary>
    public static class DataMaint
    {
        private const string DefaultKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default";
        private const string DatabaseKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Database";

        private static string ConnectionString
        {
            get { return RegEdit.GetSetting(DatabaseKey, ".NETConnectionToDatabase", ""); }
        }

        /// <summary>
        /// Reads each profile file into profiles: 1 when all were read, 0 when one or more failed
        /// (strerrmsg names the last), -1 when the list can't be had.
        /// </summary>
        public static int LoadProfiles(string[] profilefilenames, ref List<Profile> profiles, ref string strerrmsg)
        {
            if (profilefilenames == null)
            {
                strerrmsg = "No profile files given";
                return -1;
            }
            int nret = 1;
            foreach (string filename in profilefilenames)
            {
                Profile objprofile = new Profile();
                string strreaderr = "";
                if (objprofile.Read(filename, ref strreaderr))
                {
                    profiles.Add(objprofile);
                }
                else
                {
                    strerrmsg = "Unable to read profile " + filename + ", " + strreaderr;
                    nret = 0;
                }
            }
            return nret;
        }

        /// <summary>
        /// Reads every *.dbcp profile of a folder, in name order; -1 when the folder can't be read.
        /// </summary>
        public static int LoadProfiles(string profilesdir, ref List<Profile> profiles, ref string strerrmsg)
        {
            string[] filenames;
            try
            {
                filenames = Directory.GetFiles(profilesdir, "*.dbcp").OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToArray();
            }
            catch (Exception exc)
            {
                strerrmsg = "Unable to read the profile folder " + profilesdir + ", " + exc.Message;
                return -1;
            }
            return LoadProfiles(filenames, ref profiles, ref strerrmsg);
        }

        /// <summary>
        /// Server start-up: with the database in use (registry UseDatabase, on unless "0"), checks
        /// and sets it up (SetupDatabase, creating what is missing); with the file-based queue there
        /// is nothing to set up. Returns above 0 when the server may start.
        /// </summary>
        public static int ServerStartupConfigure(bool queueupdate, string servicename)
        {
            string usedatabase = RegEdit.GetSetting(DefaultKey, "UseDatabase", "1");
            if (!(usedatabase == "1" || usedatabase.ToUpper() == "TRUE"))
            {
                Globals.LogServerEvent(servicename + ": file-based queue, no database to configure", true, 1);
                return 1;
            }
            int nret = SetupDatabase(queueupdate, true);
            Globals.LogServerEvent(servicename + ": database configuration " + (nret > 0 ? "complete" : "failed, code " + nret), true, 1);
            return nret;
        }

        /// <summary>
        /// Sets up the capture database of the registry's connection string: creates the database
        /// when asked and it is missing, and the Queue table (identity reseeded to 100) when it is
        /// missing; with queueupdate every profile of ProfileDir gets its tags table too. Returns 1,
        /// or a negative code at the step that failed.
        /// </summary>
        public static int SetupDatabase(bool queueupdate, bool createdatabase)
        {
            string strerrmsg = "";
            string connectionstring = ConnectionString;
            if (connectionstring == "")
            {
                Globals.LogServerEvent("Database setup: no connection string configured (.NETConnectionToDatabase)", true, 1);
                return -1;
            }
            try
            {
                if (createdatabase)
                {
                    SqlConnectionStringBuilder master = new SqlConnectionStringBuilder(connectionstring);
                    string dbasename = master.InitialCatalog;
                    master.InitialCatalog = "master";
                    int nexists = DBaseApi.SQLExecuteDatabaseExists(master.ConnectionString, dbasename, ref strerrmsg);
                    if (nexists < 0)
                    {
                        return Failed(-2, strerrmsg);
                    }
                    if (nexists == 0 && !DBaseApi.SQLExecuteCreateDatabase(master.ConnectionString, dbasename, ref strerrmsg))
                    {
                        return Failed(-3, strerrmsg);
                    }
                }
                int ntable = DBaseApi.SQLExecuteTableExists(connectionstring, "Queue", ref strerrmsg);
                if (ntable < 0)
                {
                    return Failed(-4, strerrmsg);
                }
                if (ntable == 0)
                {
                    if (DBaseApi.SQLExecuteCreateQueueTable(connectionstring, ref strerrmsg) <= 0)
                    {
                        return Failed(-5, strerrmsg);
                    }
                    DBaseApi.ReseedQueueIdentity(connectionstring, "Queue", ref strerrmsg);
                }
                if (queueupdate)
                {
                    string profiledir = RegEdit.GetSetting(DefaultKey, "ProfileDir", "");
                    List<Profile> profiles = new List<Profile>();
                    LoadProfiles(profiledir, ref profiles, ref strerrmsg);
                    foreach (Profile objprofile in profiles)
                    {
                        if (UpdateProfile(objprofile, ref strerrmsg) <= 0)
                        {
                            return Failed(-6, strerrmsg);
                        }
                    }
                }
                return 1;
            }
            catch (Exception exc)
            {
                return Failed(-7, exc.Message);
            }
        }

        /// <summary>
        /// Brings the data model up to the profile: creates its tags table (doc_id and one text
        /// column a field) when missing. 1 when the table is there, 0 or less when not.
        /// </summary>
        public static int UpdateProfile(Profile objprofile, ref string strerrmsg)
        {
            string connectionstring = ConnectionString;
            int nexists = DBaseApi.SQLExecuteTableExists(connectionstring, objprofile.Name + "_Tags", ref strerrmsg);
            if (nexists != 0)
            {
                return nexists;
            }
            string strsqltagtypes = "doc_id INT NOT NULL PRIMARY KEY";
            foreach (Field objfield in objprofile.Fields)
            {
                strsqltagtypes += ", [" + objfield.Name.Replace("]", "]]") + "] NVARCHAR(MAX) NULL";
            }
            return DBaseApi.SQLExecuteCreateProfileTagsTable(connectionstring, objprofile.Name, strsqltagtypes, ref strerrmsg);
        }

        /// <summary>
        /// Moves a queued document's tag values (its .DAT file in the queue folder) into the
        /// profile's tags table, after UpdateProfile. 1 when the row is written.
        /// </summary>
        public static int UpdateDocumentToNewTagsTable(Profile objprofile, string strdocname, ref string strerrmsg)
        {
            int nret = UpdateProfile(objprofile, ref strerrmsg);
            if (nret <= 0)
            {
                return nret;
            }
            string queuedir = RegEdit.GetSetting(DefaultKey, "QueueDir", "");
            string datfilename = Path.Combine(Path.Combine(queuedir, strdocname), strdocname + ".DAT");
            Document objdocument = new Document(objprofile);
            if (!objdocument.Read(datfilename, ref strerrmsg))
            {
                return 0;
            }
            List<Tag> tags = objdocument.Tags.Cast<Tag>().ToList();
            return DBaseApi.SQLExecuteAddTags(ConnectionString, strdocname, objprofile.Name,
                tags.Select(t => t.Name).ToArray(), tags.Select(t => t.Value).ToArray(), ref strerrmsg);
        }

        /// <summary>
        /// A new document of the profile, with a tag per profile field.
        /// </summary>
        public static Document NewDocument(Profile objprofile)
        {
            return new Document(objprofile).Copy(objprofile);
        }

        private static int Failed(int ncode, string strerrmsg)
        {
            Globals.LogServerEvent("Database setup failed (" + ncode + "): " + strerrmsg, true, 1);
            return ncode;
        }
    }
}
