/*
 * Finds and deletes template files stored on disk for each profile and each numeric template type,
 * and writes deletions to a comma-separated log. BuildProfiles must fill the profile list from
 * ProfileDir before Search or Delete can resolve a profile name. Search loads the profile's
 * detection-type configuration. For each type it either reads one primary directly or scans the
 * type's folder: type 256 is driven by a TEMPLATEIDS.LST list in the template root, and other
 * types by a nested folder tree. Each scan attaches secondaries and appends to the shared
 * SearchResults, directly or through attribute filtering.
 */
using DbCapCommon;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Permissions;
using QuaneRo;


namespace DbCaptureLib
{
    /// <summary>
    /// Directory settings and the results of the latest search are instance state, so each Search
    /// on one instance overwrites the results of the one before it.
    /// </summary>
    public class TemplateManager
    {
        /// <summary>
        /// Filled by BuildProfiles or the Profiles setter. Search and Delete look profiles up here
        /// by case-insensitive name, so with an empty list every named lookup fails.
        /// </summary>
        private List<Profile> m_profiles = new List<Profile>();
        /// <summary>
        /// Shared template root, used when a profile sets no TemplateDir of its own. GetTemplateDir
        /// appends a backslash when one is missing, so the value may be stored either way.
        /// </summary>
        private string m_templatedir = "";
        /// <summary>
        /// Folder that holds the .dbcp profile files and the detection-type configuration files.
        /// Its readers append a trailing backslash when one is absent.
        /// </summary>
        private string m_profiledir = "";
        /// <summary>
        /// Folder for Templates.log. When this is empty, LogMessage falls back to a subfolder of
        /// the application-data folder.
        /// </summary>
        private string m_homedir = "";
        /// <summary>
        /// Accumulator for Search. It is cleared at the start of each Search and appended to by
        /// every per-type search, including the Search that DeleteSecondaries runs.
        /// </summary>
        private List<TemplateRefs> m_searchresults = new List<TemplateRefs>();

        /// <summary>
        /// Only Delete takes this lock, so deletions on one instance run one at a time. Search and
        /// BuildProfiles do not take it.
        /// </summary>
        private Object m_lock = new Object();

        /// <summary>
        /// All directories start as empty strings. Set them before calling BuildProfiles or Search.
        /// </summary>
        public TemplateManager()
        {
        }
        public string HomeDir
        {
            set { m_homedir = value; }
            get { return m_homedir; }
        }
        public List<Profile> Profiles
        {
            set { m_profiles = value; }
            get { return m_profiles; }
        }
        public string TemplateDir
        {
            set { m_templatedir = value; }
            get { return m_templatedir; }
        }
        public string ProfileDir
        {
            set { m_profiledir = value; }
            get { return m_profiledir; }
        }
        /// <summary>
        /// The setter replaces the list reference; the next Search clears and refills whichever
        /// list was set.
        /// </summary>
        public List<TemplateRefs> SearchResults
        {
            set { m_searchresults = value; }
            get { return m_searchresults; }
        }

        /// <summary>
        /// Rebuilds the profile list from every *.dbcp file in ProfileDir. A profile whose Read
        /// fails is logged but still added, so the list may hold partly read entries. Any exception
        /// from the directory listing or from a read is logged and empties the list, so a missing
        /// ProfileDir leaves no profiles at all.
        /// </summary>
        public void BuildProfiles()
        {
            string errmsg = "";
            string strfolder = m_profiledir;
            // Cleared first so that a rebuild never mixes old and new entries.
            m_profiles.Clear();
            if (!strfolder.EndsWith("\\"))
                strfolder += "\\";
            try
            {
                string[] filepaths = System.IO.Directory.GetFiles(strfolder, "*.dbcp");
                foreach (string filepath in filepaths)
                {
                    Profile profile = new Profile();
                    if (!profile.Read(filepath, ref errmsg))
                        Globals.LogServerEvent("read error on " + filepath + " " + errmsg, false, 1);
                    m_profiles.Add(profile);
                }
            }
            catch (Exception ex)
            {
                errmsg = ex.ToString();
                Globals.LogServerEvent("dbcp access error  " + errmsg, false, 1);
                m_profiles.Clear();
            }
        }

        /// <summary>
        /// Turns three parallel lists into a SearchDirective, where entry i pairs names[i], ops[i]
        /// and values[i]. Names are matched case-insensitively against seven known fields. An
        /// unknown name is ignored, and a repeated name keeps only its last triplet. Returns null
        /// when any list is null. Example: names {"user","primaryidentifier"}, ops {"=","="},
        /// values {"ann","1234"} give User=("user","=","ann") and
        /// PrimaryId=("primaryidentifier","=","1234"). Name keeps its original casing.
        /// </summary>
        private SearchDirective BuildSearch(List<string> names, List<string> ops,
            List<string> values)
        {
            if (names == null || ops == null || values == null)
                return null;
            SearchDirective objdirective = new SearchDirective();
            // The loop runs over names.Count and indexes ops and values with the same i, so those
            // two lists must hold at least as many entries as names.
            for (int i = 0; i < names.Count; i++)
            {
                SearchTriplet objsearchtriplet = new SearchTriplet();
                objsearchtriplet.Name = names[i];
                objsearchtriplet.Operation = ops[i];
                objsearchtriplet.Value = values[i];
                if (names[i].ToUpper() == "PRIMARYIDENTIFIER")
                    objdirective.PrimaryId = objsearchtriplet;
                else if (names[i].ToUpper() == "SECONDARYIDENTIFIER")
                    objdirective.SecondaryId = objsearchtriplet;
                else if (names[i].ToUpper() == "USER")
                    objdirective.User = objsearchtriplet;
                else if (names[i].ToUpper() == "USERDATA")
                    objdirective.UserData = objsearchtriplet;
                else if (names[i].ToUpper() == "CREATIONDATE")
                    objdirective.CreationDate = objsearchtriplet;
                else if (names[i].ToUpper() == "NUMBEROFSECONDARIES")
                    objdirective.NumberOfSecondaries = objsearchtriplet;
                else if (names[i].ToUpper() == "DETECTIONTEXT")
                    objdirective.DetectionText = objsearchtriplet;
            }
            return objdirective;
        }

        /// <summary>
        /// Replaces SearchResults with the templates that match the criteria. A PrimaryId triplet
        /// with "=" selects a direct lookup for each chosen profile and type; anything else selects
        /// a scan. Returns false when a named profile or type is missing, or when a profile's
        /// detection configuration cannot be loaded. Errors inside a per-type search are only
        /// logged, and the method still returns true. balwaysretstruct is passed down as the
        /// complete-structure flag used by ApplySearchDirective.
        /// </summary>
        public bool Search(string strprofile, string templatetype,
            List<string> names, List<string> ops, List<string> values,
            bool balwaysretstruct, ref string strerrmsg)
        {
            SearchDirective objsearchdirective = BuildSearch(names, ops, values);
            // Cleared before any lookup, so an early false return leaves only the results gathered
            // for profiles handled before the failure.
            m_searchresults.Clear();
            Profile objprofile = null;
            // strprofile is compared upper-cased, so "##all##" also selects every profile.
            // templatetype is compared exactly.
            if (strprofile.ToUpper() == "##ALL##")
            {
                for (int i = 0; i < m_profiles.Count; i++)
                {
                    // Reset for each profile so that strerrmsg reports only the latest failure.
                    strerrmsg = "";
                    objprofile = m_profiles[i];
                    TemplateDetectTypes tpldecttypes = GetTemplateDectionTypes(objprofile, ref strerrmsg);
                    if (tpldecttypes == null)
                    {
                        Globals.LogServerEvent(strerrmsg, false, 1);
                        Globals.LogServerEvent("Unable to load detection template types for profile " + objprofile.Name, true, 1);
                        // One profile without a readable detection configuration ends the whole
                        // all-profiles search with false. Profiles later in the list are not
                        // searched.
                        return false;
                    }
                    if (templatetype == "##ALL##")
                    {
                        for (int j = 0; j < tpldecttypes.TemplateDetecTypes.Count; j++)
                        {
                            strerrmsg = "";
                            TemplateDetectType objtpldecttype = tpldecttypes.TemplateDetecTypes[j];
                            if (objsearchdirective.PrimaryId != null && objsearchdirective.PrimaryId.Operation == "=") // don't want to enumerate file system so search with target
                                SearchUsingPrimaryId(objprofile, objtpldecttype,
                                objsearchdirective.PrimaryId.Value,
                                objsearchdirective, balwaysretstruct, ref strerrmsg);
                            else
                                SearchWildcard(objprofile, objtpldecttype, objsearchdirective, balwaysretstruct, ref strerrmsg);
                        }
                    }
                    else
                    {
                        // FindDetectType resolves the requested type within this profile's
                        // configuration. If any one profile lacks the type, the all-profiles
                        // search stops with false.
                        TemplateDetectType objtpldecttype = tpldecttypes.FindDetectType(templatetype);
                        if (objtpldecttype == null)
                        {
                            strerrmsg = "Unable to find template detection type " + templatetype;
                            Globals.LogServerEvent(strerrmsg, true, 1);
                            return false;
                        }
                        if (objsearchdirective.PrimaryId != null && objsearchdirective.PrimaryId.Operation == "=") // don't want to enumerate file stucture so search with target
                            SearchUsingPrimaryId(objprofile, objtpldecttype,
                            objsearchdirective.PrimaryId.Value,
                            objsearchdirective, balwaysretstruct, ref strerrmsg);
                        else
                            SearchWildcard(objprofile, objtpldecttype, objsearchdirective, balwaysretstruct, ref strerrmsg);

                    }
                }
            }
            else
            {
                // For a single profile the same type routing runs once, after a case-insensitive
                // name lookup.
                objprofile = FindProfile(strprofile, m_profiles);
                if (objprofile == null)
                {
                    strerrmsg = "Unable to find profile " + strprofile;
                    Globals.LogServerEvent(strerrmsg, true, 1);
                    return false;
                }
                TemplateDetectTypes tpldecttypes = GetTemplateDectionTypes(objprofile, ref strerrmsg);
                if (tpldecttypes == null)
                {
                    Globals.LogServerEvent(strerrmsg, false, 1);
                    Globals.LogServerEvent("Unable to load detection template types for profile " + strprofile, true, 1);
                    return false;
                }

                if (templatetype == "##ALL##")
                {
                    for (int j = 0; j < tpldecttypes.TemplateDetecTypes.Count; j++)
                    {
                        strerrmsg = "";
                        TemplateDetectType objtpldecttype = tpldecttypes.TemplateDetecTypes[j];
                        if (objsearchdirective.PrimaryId != null && objsearchdirective.PrimaryId.Operation == "=") // don't want to enumerate file system so search with target
                            SearchUsingPrimaryId(objprofile, objtpldecttype,
                            objsearchdirective.PrimaryId.Value,
                            objsearchdirective, balwaysretstruct, ref strerrmsg);
                        else
                            SearchWildcard(objprofile, objtpldecttype, objsearchdirective, balwaysretstruct, ref strerrmsg);
                    }
                }
                else
                {
                    TemplateDetectType objtpldecttype = tpldecttypes.FindDetectType(templatetype);
                    if (objtpldecttype == null)
                    {
                        strerrmsg = "Unable to find template detection type " + templatetype;
                        Globals.LogServerEvent(strerrmsg, true, 1);
                        return false;
                    }
                    if (objsearchdirective.PrimaryId != null && objsearchdirective.PrimaryId.Operation == "=") // don't want to enumerate file system so search with target
                        SearchUsingPrimaryId(objprofile, objtpldecttype,
                            objsearchdirective.PrimaryId.Value,
                            objsearchdirective, balwaysretstruct, ref strerrmsg);
                    else
                        SearchWildcard(objprofile, objtpldecttype, objsearchdirective, balwaysretstruct, ref strerrmsg);

                }
            }
            // True means every requested profile and type was resolved, not that any template
            // matched. Check SearchResults for matches.
            return true;
        }
        /// <summary>
        /// Exact-identifier lookup for one detection type. The numeric type is formatted as
        /// lowercase hexadecimal to name its folder: type "10" gives folder "a" and type "256"
        /// gives "100". A non-numeric type sets strerrmsg and returns. A missing type folder
        /// returns silently with no results. Type 256 goes to the list-driven search with primaryid
        /// as an exact filter; every other type reads the single file named by the identifier.
        /// </summary>
        private void SearchUsingPrimaryId(Profile objprofile, TemplateDetectType objtemplatedetecttype,
            string primaryid, SearchDirective objsearchdirective, bool bcompletestruct, 
            ref string strerrmsg)
        {
            string strfolder = "";

            string strtemplatedir = GetTemplateDir(objprofile);
            string strprofile = objprofile.Name;
            int itresult = 0;
            if (!int.TryParse(objtemplatedetecttype.TemplateType, out itresult))
            {
                strerrmsg = "Invalid template type:" + objtemplatedetecttype.TemplateType;
                Globals.LogServerEvent(strerrmsg, false, 1);
                return;
            }
            string strhex = itresult.ToString("x");
            strfolder = strtemplatedir + strhex + "\\";
            if (!System.IO.Directory.Exists(strfolder))
                return;
            // SearchFolderStructureFloat receives the template root rather than strfolder because
            // it appends "100\" itself.
            if (objtemplatedetecttype.TemplateType == "256")
                SearchFolderStructureFloat(strprofile, objtemplatedetecttype, strtemplatedir, primaryid,
                     objsearchdirective, bcompletestruct);
            else
                SearchUsingPrimaryIdOnVAT(strprofile, strfolder, primaryid, objtemplatedetecttype,
                    objsearchdirective, bcompletestruct);
        }


        /// <summary>
        /// Chooses the template root for a profile. The profile's own TemplateDir is used when set;
        /// otherwise the shared TemplateDir plus a subfolder named after the profile. A profile
        /// whose upper-cased name equals the literal tested below uses the shared root directly.
        /// Example: TemplateDir "D:\tpl" and profile "Sales" with no folder of its own give
        /// "D:\tpl\Sales\". The result always ends with a backslash.
        /// </summary>
        private string GetTemplateDir(Profile objprofile)
        {
            string strtemplatedir = m_templatedir;
            string strprofile = objprofile.Name;
            if (!String.IsNullOrEmpty(objprofile.TemplateDir))
            {
                strtemplatedir = objprofile.TemplateDir;
                if (!strtemplatedir.EndsWith("\\"))
                    strtemplatedir += "\\";
            }
            else
            {
                if (!strtemplatedir.EndsWith("\\"))
                    strtemplatedir += "\\";
                if (strprofile.ToUpper() != "DBCAPTURE")
                    strtemplatedir = strtemplatedir + strprofile + "\\";
            }
            return strtemplatedir;
        }
        /// <summary>
        /// Loads the detection-type configuration for a profile. Returns null with strerrmsg set
        /// when the file is absent or its Read fails. Search and Delete rely on that null to stop
        /// before touching any template folder.
        /// </summary>
        public TemplateDetectTypes GetTemplateDectionTypes(Profile objprofile, ref string strerrmsg)
        {
            string strfilename = GetTemplateDetectionFileName(objprofile);
            TemplateDetectTypes objtemplatedetecttypes = new TemplateDetectTypes();
            if (!File.Exists(strfilename))
            {
                strerrmsg = "Unable to find template detection configuration";
                return null;
            }
            if (!objtemplatedetecttypes.Read(strfilename, ref strerrmsg))
                return null;
            return objtemplatedetecttypes;
        }

        /// <summary>
        /// The configuration file lives in ProfileDir and is named by the profile's TemplateConfig,
        /// or "template.ini" when that is null or empty. TemplateConfig is appended as given, so a
        /// relative subpath there resolves under ProfileDir.
        /// </summary>
        private string GetTemplateDetectionFileName(Profile objprofile)
        {
            string profiledir = m_profiledir;
            string filename = "";
            if (!profiledir.EndsWith("\\"))
                profiledir += "\\";
            if (!String.IsNullOrEmpty(objprofile.TemplateConfig))
                filename = profiledir + objprofile.TemplateConfig;
            else
                filename = profiledir + "template.ini";
            return filename;
        }

        /// <summary>
        /// Scan path used when no "=" primary identifier is given. The type folder is derived as in
        /// SearchUsingPrimaryId. Type 256 goes to the list search with an empty primaryid, so only
        /// the directive's PrimaryId substring filter, if any, applies. Other types walk the folder
        /// tree.
        /// </summary>
        private void SearchWildcard(Profile objprofile, TemplateDetectType objtemplatedetecttype,
            SearchDirective objsearchdirective, bool bcompletestruct, ref string strerrmsg)
        {
            string strfolder = "";
            string strprofile = objprofile.Name;
            string strtemplatedir = GetTemplateDir(objprofile);
            int itresult = 0;
            if (!int.TryParse(objtemplatedetecttype.TemplateType, out itresult))
            {
                strerrmsg = "Invalid template type:" + objtemplatedetecttype.TemplateType;
                Globals.LogServerEvent(strerrmsg, false, 1);
                return;
            }
            string strhex = itresult.ToString("x");
            strfolder = strtemplatedir + strhex + "\\";
            if (!System.IO.Directory.Exists(strfolder))
                return;
            if (objtemplatedetecttype.TemplateType == "256")
                SearchFolderStructureFloat(strprofile, objtemplatedetecttype, strtemplatedir, "",
                     objsearchdirective, bcompletestruct);
            else
                SearchFolderStructureVAT(strprofile, objtemplatedetecttype, strfolder,
                     objsearchdirective, bcompletestruct);
        }

        /// <summary>
        /// Fills in the secondaries of each primary found. A primary folder may hold its own
        /// TEMPLATEIDS.LST, and each numeric reference in it names a subfolder and file in
        /// lowercase hex: reference "26" gives Folder + "1a\1a.000". Non-numeric references and
        /// missing files are skipped, and read failures are logged. A secondary is attached only
        /// when its profile matches strprofile case-insensitively. TotalNumberOfSecondaries counts
        /// every secondary read, whichever profile it names.
        /// </summary>
        private void GetSecondariesForSearchResults(string strprofile, TemplateDetectType objtpldetecttype,
            SearchDirective objsearchdirective, List<TemplateRefs> searchresults)
        {
            string errmsg = "";
            int itresult = 0;
            for (int i = 0; i < searchresults.Count; i++)
            {
                string strtemplateidlstfilename = searchresults[i].Folder + "TEMPLATEIDS.LST";
                if (File.Exists(strtemplateidlstfilename))
                {
                    TemplateIdentifiers objtemplateids = new TemplateIdentifiers();
                    if (!objtemplateids.Read(strtemplateidlstfilename, ref errmsg))
                        Globals.LogServerEvent("read error on " + strtemplateidlstfilename + " " + errmsg, false, 1);
                    else
                    {
                        for (int j = 0; j < objtemplateids.References.Count; j++)
                        {
                            if (int.TryParse(objtemplateids.References[j].Reference, out itresult))
                            {
                                string strhex = itresult.ToString("x"); // have to assume that itresult never >10,000 and tpl type=256
                                string strsecondaryfilename = searchresults[i].Folder +
                                    strhex + "\\" + strhex  + ".000";
                                if (File.Exists(strsecondaryfilename))
                                {
                                    Template objtpl = new Template();
                                    if (!objtpl.Read(strsecondaryfilename, ref errmsg))
                                        Globals.LogServerEvent("read error on " + strtemplateidlstfilename +
                                            " " + errmsg, false, 1);
                                    else
                                    {
                                        // Here the three lists gain entries together, so index j
                                        // in Secondaries, SecondaryFiles and Secondarytexts refers
                                        // to the same secondary. ApplySearchDirective depends on
                                        // that pairing.
                                        if (strprofile.ToUpper() == objtpl.DbCaptureProfile.ToUpper())
                                        {
                                            searchresults[i].Secondaries.Add(objtpl);
                                            searchresults[i].SecondaryFiles.Add(strsecondaryfilename);
                                            searchresults[i].Secondarytexts.Add(objtemplateids.References[j].DetectionString);
                                        }
                                        searchresults[i].TotalNumberOfSecondaries++;
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Reads the one primary at the type folder + ConvertToFilePath(primaryid) + "\" +
        /// primaryid + ".000", without listing any directory. A missing file, a read error or a
        /// profile mismatch leaves the candidate list empty. PrimaryText is not set on this path,
        /// so a DETECTIONTEXT condition tests whatever TemplateRefs holds by default.
        /// </summary>
        private void SearchUsingPrimaryIdOnVAT(string strprofile,
            string strfolder, string primaryid, TemplateDetectType objtpldetecttype,
                     SearchDirective objsearchdirective, bool bcompletestruct)
        {
            List<TemplateRefs> searchresults = new List<TemplateRefs>();
            string errmsg = "";
            // The result of ConvertToFilePath is used as the folder path below the type folder.
            // The file inside carries the full identifier as its name.
            string folder = strfolder + Common.ConvertToFilePath(primaryid) + "\\";
            string filename = folder + primaryid + ".000";
            string templatetype = objtpldetecttype.TemplateType;
            if (!System.IO.File.Exists(filename))
                return;

            Template objtpl = new Template();
            if (!objtpl.Read(filename, ref errmsg))
            {
                Globals.LogServerEvent("read error on " + filename + " " + errmsg, false, 1);
                return;
            }
            // A template file records its own profile. One whose profile differs from the searched
            // profile, compared case-insensitively, is not returned.
            if (strprofile.ToUpper() == objtpl.DbCaptureProfile.ToUpper())
            {
                TemplateRefs objtrefs = new TemplateRefs();
                objtrefs.Primary = objtpl;
                objtrefs.Folder = folder;
                objtrefs.TplDetectType = objtpldetecttype;
                searchresults.Add(objtrefs);
            }
            GetSecondariesForSearchResults(strprofile, objtpldetecttype, objsearchdirective, searchresults);
            // With no attribute conditions the candidates are appended as found. With any
            // condition, ApplySearchDirective decides what reaches SearchResults.
            if (ApplyConditionalFilter(objsearchdirective))
                ApplySearchDirective(objsearchdirective, searchresults, bcompletestruct);
            else
                m_searchresults.AddRange(searchresults);
          }

        /// <summary>
        /// Search for type 256, driven by TEMPLATEIDS.LST in the template root rather than by
        /// listing folders. Each reference names folder "100\&lt;ref&gt;\" holding
        /// "&lt;ref&gt;.000", where "100" is 256 in hex. A reference passes when the directive has
        /// no PrimaryId or the reference contains its value, ignoring case. When primaryid is
        /// non-empty, the reference must also equal it exactly. Example: references {"A17","B2"}
        /// with PrimaryId value "a1" and an empty primaryid keep only "A17". A missing or
        /// unreadable list returns with no results.
        /// </summary>
        private void SearchFolderStructureFloat(string strprofile, TemplateDetectType objtpldetecttype,
                    string strfolder, string primaryid, SearchDirective objsearchdirective,
                    bool bcompletestructure)
        {
            List<TemplateRefs> searchresults = new List<TemplateRefs>();
            string errmsg = "";
            string templateidfilename = strfolder + "TEMPLATEIDS.LST";
            if (!File.Exists(templateidfilename))
                return;
            TemplateIdentifiers objtemplateids = new TemplateIdentifiers();
            if (!objtemplateids.Read(templateidfilename, ref errmsg))
            {
                Globals.LogServerEvent("read error on " + templateidfilename + " " + errmsg, false, 1);
                return;
            }
            for (int i = 0; i < objtemplateids.References.Count; i++)
            {
                string folder = strfolder + "100\\" + objtemplateids.References[i].Reference + "\\";
                string filename = folder + objtemplateids.References[i].Reference + ".000";

                if (objsearchdirective.PrimaryId==null
                    || ContainsVerified(objtemplateids.References[i].Reference,objsearchdirective.PrimaryId.Value))
                {
                    if (File.Exists(filename))
                    {
                        // In wildcard calls primaryid is empty, so only the substring filter above
                        // applies. In exact calls both filters apply.
                        if (String.IsNullOrEmpty(primaryid) || primaryid == objtemplateids.References[i].Reference)
                        {
                            Template objtpl = new Template();
                            if (!objtpl.Read(filename, ref errmsg))
                                Globals.LogServerEvent("read error on " + filename + " " + errmsg, false, 1);
                            else
                            {
                                if (strprofile.ToUpper() == objtpl.DbCaptureProfile.ToUpper())
                                {
                                    TemplateRefs objtrefs = new TemplateRefs();
                                    objtrefs.Primary = objtpl;
                                    objtrefs.Folder = folder;
                                    // Only this path records the list's detection string as
                                    // PrimaryText, which the DETECTIONTEXT condition tests.
                                    objtrefs.PrimaryText = objtemplateids.References[i].DetectionString;
                                    objtrefs.TplDetectType = objtpldetecttype;
                                    searchresults.Add(objtrefs);
  
                                }
                            }
                        }
                    }
                }
            }
            GetSecondariesForSearchResults(strprofile, objtpldetecttype, objsearchdirective, searchresults);
            if (ApplyConditionalFilter(objsearchdirective))
                ApplySearchDirective(objsearchdirective, searchresults, bcompletestructure);
            else
                m_searchresults.AddRange(searchresults);
        }
        /// <summary>
        /// Lists every *.000 file under strfolder recursively and keeps those whose name, without
        /// extension, contains strprimaryid, ignoring case. Returns null rather than an empty array
        /// both when listing throws, for example on a missing folder, and when nothing matches. An
        /// empty strprimaryid matches nothing, because ContainsVerified rejects empty input.
        /// </summary>
        private string[] GetFilesContains(string strfolder, string strprimaryid)
        {
            List<string> foundfilepaths = new List<string>();
            string[] filepaths = null;
            string[] retfilepaths = null; ;
            string primaryid = "";
            filepaths = null;
            try
            {
                filepaths = System.IO.Directory.GetFiles(strfolder, "*.000", System.IO.SearchOption.AllDirectories);
            }
            catch
            {
                return null;
            }
            foreach (string filepath in filepaths)
            {
                // The bare file name is taken as the identifier, so secondary files under a
                // primary are tested too. SearchFolderStructureVAT's folder check filters them out
                // later.
                primaryid = (System.IO.Path.GetFileNameWithoutExtension(filepath));
                if (ContainsVerified(primaryid, strprimaryid))
                    foundfilepaths.Add(filepath);
            }
            if (foundfilepaths.Count > 0)
                retfilepaths = foundfilepaths.ToArray();
            return retfilepaths;
        }
        private string[] GetFilesBegins(string strfolder, string strprimaryid)
        {
            List<string> foundfilepaths = new List<string>();
            string[] filepaths = null;
            string[] retfilepaths = null;
          
            int len = strprimaryid.Length;
            string truncprimaryid = "";
            string lastchar = "";
            if (!strfolder.EndsWith("\\"))
                strfolder += "\\";
            if ((len % 2) > 0)
            {
                truncprimaryid = strprimaryid.Substring(0, len - 1);
                lastchar = strprimaryid.Substring(len - 1);
            }
            else
                truncprimaryid = strprimaryid;
            string folder = Common.ConvertToFilePath(truncprimaryid);
            try
            {
                    filepaths = System.IO.Directory.GetFiles(strfolder+folder, "*.000", System.IO.SearchOption.AllDirectories);
            }
            catch
            {
                return null;
            }
            if (filepaths == null)
                return null;

            if (!String.IsNullOrEmpty(lastchar))
            {
                foreach (string filepath in filepaths)
                {
                    string tstpath = strfolder + folder;
                    string excessfolder = filepath.Substring(tstpath.Length);
                    if (excessfolder[0] == '\\')
                        excessfolder = excessfolder.Substring(1);
                    if (excessfolder[0] == lastchar[0])
                        foundfilepaths.Add(filepath);
                }
                if (foundfilepaths.Count > 0)
                    retfilepaths = foundfilepaths.ToArray();
            }
            else
                retfilepaths = filepaths;
            return retfilepaths;
        }

        //this gets slowe with number of template files to check
        private void SearchFolderStructureVAT(string strprofile, TemplateDetectType objtpldetecttype,
                    string strfolder, SearchDirective objsearchdirective, bool bcompletestructure)
        {
            // Builds candidates for non-256 types by listing the .000 files under the type folder,
            // narrowed to names that contain the PrimaryId value when one is given. The PrimaryId
            // operation is not consulted here, so any operator other than "=" acts as a substring
            // match. A file counts as a primary only when its folder path below the type folder,
            // with backslashes removed, equals its own name. "12\34\1234.000" passes; a secondary
            // at "12\34\1a\1a.000" gives "12341a" against "1a" and is skipped.
            List<TemplateRefs> searchresults = new List<TemplateRefs>();
            string errmsg = "";

            string primaryid = "";
            int filenamelen = 0;
            string primarypath = "";
            string extracted = "";
            Template objtpl = null;

            TemplateRefs objtrefs = null;
            string templatetype = objtpldetecttype.TemplateType;
            string[] filepaths = null;
            if (objsearchdirective.PrimaryId != null)
            {
                // A null from GetFilesContains means either a listing failure or no match. Either
                // way this type's search ends with nothing added.
                filepaths = GetFilesContains(strfolder, objsearchdirective.PrimaryId.Value);
                if (filepaths == null)
                    return;
            }
            else
            {
                filepaths = null;
                try
                {
                    // A missing or unreadable type folder throws here, and the search ends
                    // silently.
                    filepaths = System.IO.Directory.GetFiles(strfolder, "*.000", System.IO.SearchOption.AllDirectories);
                }
                catch
                {
                    return;
                }
            }
            foreach (string filepath in filepaths)
            {
                string fileName = System.IO.Path.GetFileName(filepath);
                primaryid = (System.IO.Path.GetFileNameWithoutExtension(filepath));
                filenamelen = primaryid.Length;
                primarypath = (System.IO.Path.GetDirectoryName(filepath)) + "\\";
                // strfolder comes from SearchWildcard with a trailing backslash, so the substring
                // starts at the first path segment below the type folder.
                extracted = primarypath.Substring(strfolder.Length);
                extracted = extracted.Replace("\\", "");
                if (extracted == primaryid)
                {
                    if (extracted.Length >= filenamelen)
                    {
                            objtpl = new Template();
                            if (!objtpl.Read(filepath, ref errmsg))
                                Globals.LogServerEvent("read error on " + filepath + " " + errmsg, false, 1);
                            else
                            {
                                if (strprofile.ToUpper() == objtpl.DbCaptureProfile.ToUpper())
                                {
                                    objtrefs = new TemplateRefs();
                                    objtrefs.Folder = primarypath;
                                    objtrefs.Primary = objtpl;
                                    objtrefs.TplDetectType = objtpldetecttype;
                                    searchresults.Add(objtrefs);
                                }
                            }
                    }
                }
            }
            GetSecondariesForSearchResults(strprofile, objtpldetecttype, objsearchdirective, searchresults);
            if (ApplyConditionalFilter(objsearchdirective))
                ApplySearchDirective(objsearchdirective, searchresults, bcompletestructure);
            else
                m_searchresults.AddRange(searchresults);
        }
        /// <summary>
        /// Reports whether any attribute condition other than the primary identifier is present.
        /// PrimaryId alone never triggers filtering, since it has already narrowed the candidates
        /// during collection.
        /// </summary>
        private bool ApplyConditionalFilter(SearchDirective objsearchdirective)
        {
            bool bfiltered = false;
            bfiltered =  objsearchdirective.User != null ||
                objsearchdirective.UserData != null ||
                objsearchdirective.CreationDate != null ||
                 objsearchdirective.NumberOfSecondaries != null ||
                objsearchdirective.DetectionText != null;
            return bfiltered;
        }
        /// <summary>
        /// Tests the NUMBEROFSECONDARIES condition against Secondaries.Count, which holds only the
        /// secondaries of the searched profile, not TotalNumberOfSecondaries. With no condition,
        /// the test passes; a non-numeric value also passes. A numeric value with an operator other
        /// than the six handled fails. Example: "&gt;=" with value "2" passes a primary with 3
        /// attached secondaries and fails one with 1.
        /// </summary>
        private bool NumberOfSecondariesConditionVerified(SearchDirective objsearchdirective,
            TemplateRefs objtplrefs)
        {
            bool bresult = true;
            int itresult = 0;
            if (objsearchdirective.NumberOfSecondaries != null)
            {
                if (!int.TryParse(objsearchdirective.NumberOfSecondaries.Value, out itresult))
                    return true;                // gives us almost pattern searching bad data - clever?
                bresult = false;
                if (objsearchdirective.NumberOfSecondaries.Operation == "=")
                {
                    if (objtplrefs.Secondaries.Count == itresult)
                        bresult = true;
                }
                else if (objsearchdirective.NumberOfSecondaries.Operation == "<>")
                {
                    if (objtplrefs.Secondaries.Count != itresult)
                        bresult = true;
                }
                else if (objsearchdirective.NumberOfSecondaries.Operation == ">")
                {
                    if (objtplrefs.Secondaries.Count > itresult)
                        bresult = true;
                }
                else if (objsearchdirective.NumberOfSecondaries.Operation == "<")
                {
                    if (objtplrefs.Secondaries.Count < itresult)
                        bresult = true;
                }
                else if (objsearchdirective.NumberOfSecondaries.Operation == ">=")
                {
                    if (objtplrefs.Secondaries.Count >= itresult)
                        bresult = true;
                }
                else if (objsearchdirective.NumberOfSecondaries.Operation == "<=")
                {
                    if (objtplrefs.Secondaries.Count <= itresult)
                        bresult = true;
                }
            }
            return bresult;
        }
        // this is a pain because the conditions may be removed from the primary but
        // - the secondary matches on some criteria
        // but still need the primary.
        private void ApplySearchDirective(SearchDirective objsearchdirective, 
            List<TemplateRefs> searchresults, bool bcompletestructure)
        {
            // For each candidate that meets the secondaries-count condition, builds a copy whose
            // primary is verified when USERDATA, USER and DETECTIONTEXT all hold on it. Each
            // secondary is tested on the same three conditions, using its own detection text. The
            // copy is added to SearchResults when the primary or at least one secondary is
            // verified. Candidates that fail the count condition are dropped.
            bool bverifiedu = false;
            bool bverifieud = false;
            bool bverifiednos = false;
            bool bprimaryverified = false;
            bool bsecverified = false;

            bool bverifieddt = false;
            bool bprimaryverifieddt = false;
            bool bverifiedattribs = false;
            bool bverifiedsecattribs = false;

            // Example: USER contains "ann", with primary user "bob" and secondaries "anna" and
            // "carl". The primary fails, so DiscardPrimary is true unless bcompletestructure is
            // set. Only "anna" is copied, or both with bcompletestructure, and the copy is added
            // because one secondary is verified.
            for (int i = 0; i < searchresults.Count; i++)
            {
                // Reset for each candidate. The other flags are all reassigned before use in every
                // pass.
                bprimaryverifieddt = false;
                bverifiedsecattribs = false;
                TemplateRefs objrefs = searchresults[i];
                TemplateRefs objnewrefs = new TemplateRefs();
                bverifieud = StringCondiditionVerfied(objsearchdirective, "USERDATA", objrefs.Primary.UserData);
                bverifiedu = StringCondiditionVerfied(objsearchdirective, "USER", objrefs.Primary.UserName);

                bverifieddt = StringCondiditionVerfied(objsearchdirective, "DETECTIONTEXT", objrefs.PrimaryText);

                bverifiednos = NumberOfSecondariesConditionVerified(objsearchdirective, objrefs);
                if (bverifiednos)
                {
                    objnewrefs.TplDetectType = objrefs.TplDetectType;
                    objnewrefs.Primary = objrefs.Primary;
                    objnewrefs.PrimaryText = objrefs.PrimaryText;
                    objnewrefs.Folder = objrefs.Folder;
                    objnewrefs.TotalNumberOfSecondaries = objrefs.TotalNumberOfSecondaries;
                    if (bverifieud && bverifiedu && bverifieddt)
                        bprimaryverifieddt = true;
                    // With bcompletestructure the primary is kept even when it fails the
                    // conditions, so callers receive the whole structure of primary and
                    // secondaries.
                    if (bcompletestructure)
                        objnewrefs.DiscardPrimary = false;
                    else
                        objnewrefs.DiscardPrimary = !bprimaryverifieddt;
                    List<Template> Secondaries = new List<Template>();
                    List<string> SecondaryFiles = new List<string>();
                    List<string> Secondarytexts = new List<string>();
                    List<bool> bsecondaryverifies = new List<bool>();
                    for (int j = 0; j < objrefs.Secondaries.Count; j++)
                    {   // we are just removing the secondaries that fail
                        bverifieddt = StringCondiditionVerfied(objsearchdirective, "USERDATA",
                            objrefs.Secondaries[j].UserData);
                        bverifiedu = StringCondiditionVerfied(objsearchdirective, "USER",
                            objrefs.Secondaries[j].UserName);
                        bsecverified = StringCondiditionVerfied(objsearchdirective, "DETECTIONTEXT",
                            objrefs.Secondarytexts[j]);
                        bool verified = (bverifieddt && bverifiedu && bsecverified);
                        // Becomes true on the first verified secondary and stays true for the rest
                        // of this candidate.
                        if (!bverifiedsecattribs)
                            bverifiedsecattribs = verified;
                        // All secondaries are first copied with their verdicts so that the second
                        // loop can select them by index.
                        Secondaries.Add(objrefs.Secondaries[j]);
                        SecondaryFiles.Add(objrefs.SecondaryFiles[j]);
                        Secondarytexts.Add(objrefs.Secondarytexts[j]);
                        bsecondaryverifies.Add(verified);
                    }

                    for (int j = 0; j < Secondaries.Count; j++)
                    {   // we want all verified or all required for complete structure
                        if (bsecondaryverifies[j] || bcompletestructure)
                        {
                            objnewrefs.Secondaries.Add(Secondaries[j]);
                            objnewrefs.SecondaryFiles.Add(SecondaryFiles[j]);
                            objnewrefs.Secondarytexts.Add(Secondarytexts[j]);
                        }
                    }
                    // A candidate with neither a verified primary nor a verified secondary is
                    // dropped, even when bcompletestructure is set.
                    if (bprimaryverifieddt || bverifiedsecattribs)
                        m_searchresults.Add(objnewrefs);

                }
            }
        }

        /// <summary>
        /// True when path, after full-path resolution, lies strictly below basefolder. Equal paths
        /// fail, the prefix test ignores case, and any exception gives false. The trailing
        /// backslash keeps a sibling such as "D:\tpl\ab" from passing for base "D:\tpl\a". Example:
        /// "D:\tpl\a\..\b" resolves to "D:\tpl\b" and fails. The delete methods use this to refuse
        /// identifiers whose paths resolve outside the type folder.
        /// </summary>
        private static bool IsWithinFolder(string basefolder, string path)
        {
            try
            {
                string fullbase = Path.GetFullPath(basefolder);
                if (!fullbase.EndsWith("\\"))
                    fullbase += "\\";
                string fullpath = Path.GetFullPath(path);
                return fullpath.Length > fullbase.Length &&
                    fullpath.StartsWith(fullbase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool BeginsVerified(string strvalue, string strsearch)
        {
            bool bverified = false;
            int srchlen = strsearch.Length;
            if (srchlen > strvalue.Length)
                return false;
            bverified = (strvalue.ToUpper().Substring(0, srchlen) == strsearch.ToUpper());
            return bverified;
        }
         /// <summary>
         /// Case-insensitive substring test in the current culture. A null or empty value on either
         /// side returns false, so an empty search value never matches.
         /// </summary>
         private bool ContainsVerified(string strvalue, string strsearch)
        {
            if (String.IsNullOrEmpty(strvalue) || String.IsNullOrEmpty(strsearch))
                return false;
            return (strvalue.IndexOf(strsearch,StringComparison.CurrentCultureIgnoreCase) >= 0);
        }

        /// <summary>
        /// Returns true when the named condition is absent from the directive; otherwise returns
        /// whether value contains the condition's value. Names other than USERDATA, USER and
        /// DETECTIONTEXT always return true. A null or empty value fails any condition that is set.
        /// </summary>
        private bool StringCondiditionVerfied(SearchDirective objsearchdirective, 
            string conditionname, string value)
        {
            bool bverified = true;
            if (conditionname.ToUpper() == "USERDATA")
            {
                if (objsearchdirective.UserData != null)
                {
                    bverified = false;
                    if (ContainsVerified(value,objsearchdirective.UserData.Value))
                        bverified = true;
                }
            }
            else if (conditionname.ToUpper() == "USER")
            {
                if (objsearchdirective.User != null)
                {
                    bverified = false;
                    if (ContainsVerified(value, objsearchdirective.User.Value))
                        return true;
                }
            }
            else if (conditionname.ToUpper() == "DETECTIONTEXT")
            {
                if (objsearchdirective.DetectionText != null)
                {
                    bverified = false;
                    if (ContainsVerified(value, objsearchdirective.DetectionText.Value))
                        return true;
                }
            }
            return bverified;
        }

        /// <summary>
        /// Searches the profiles loaded by BuildProfiles.
        /// </summary>
        public Profile FindProfile(string name)
        {
            return FindProfile(name, m_profiles);
        }
        /// <summary>
        /// Returns the first profile whose name equals name, ignoring case, or null. Duplicates
        /// after the first are never returned.
        /// </summary>
        public Profile FindProfile(string name, List<Profile> profiles)
        {
            for (int i = 0; i < profiles.Count; i++)
            {
                if (name.ToUpper() == profiles[i].Name.ToUpper())
                    return profiles[i];
            }
            return null;
        }
        /// <summary>
        /// Deletes one secondary when secondaryid is non-empty; otherwise deletes the primary
        /// identified by primaryid together with its secondaries. The profile, its detection
        /// configuration and the named type must all resolve first. The whole call runs under
        /// m_lock. Returns false with strerrmsg set on failure.
        /// </summary>
        public bool Delete(string strusername, string strprofile, 
            string strtemplatetype, string primaryid, string secondaryid, ref string strerrmsg)
        {
            lock (m_lock)
            {
                Profile objprofile = FindProfile(strprofile, m_profiles);
                if (objprofile == null)
                {
                    strerrmsg = "Unable to find profile " + strprofile;
                    return false;
                }
                TemplateDetectTypes objtplids = GetTemplateDectionTypes(objprofile, ref strerrmsg);
                if (objtplids == null)
                {
                    Globals.LogServerEvent(strerrmsg, false, 1);
                    return false;
                }
                TemplateDetectType objtpldecttype = null;
                objtpldecttype = objtplids.FindDetectType(strtemplatetype);
                if (objtpldecttype == null)
                {
                    strerrmsg = "Unable to find template detection type " + strtemplatetype;
                    Globals.LogServerEvent(strerrmsg, false, 1);
                    return false;
                }
                if (!String.IsNullOrEmpty(secondaryid))
                {
                    // With a secondary identifier, only that secondary is removed. The primary and
                    // its other secondaries stay.
                    if (!DeleteSecondary(strusername, strtemplatetype, primaryid, secondaryid, 
                                        objprofile, ref strerrmsg))
                        return false;
                    else
                        return true;
                }
                // Compared as the raw string, the same way Search chooses the list-driven layout
                // for type 256.
                if (strtemplatetype == "256")
                {
                    if (!DeletePrimaryFloat(strusername, primaryid, objprofile, ref strerrmsg))
                        return false;
                }
                else
                {
                    if (!DeletePrimaryVAT(strusername, primaryid, objprofile, objtpldecttype, ref strerrmsg))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Appends one quoted, comma-separated line to Templates.log. The fields are user,
        /// timestamp, Primary or Secondary, profile, primary identifier and text, secondary
        /// identifier and text, type, and action. Nothing is written when the TplMgrLog registry
        /// value reads "0" (its default is "1") or when the folder cannot be created.
        /// </summary>
        private void LogMessage(string strusername, string strprofile, string templatetype,
            string strprimaryid, string strprimarytext, string strsecondaryid,
            string strsecondarytext, string straction)
        {
            string strhomedir = m_homedir;
            // HomeDir is concatenated as given, so it must end with a backslash. The fallback path
            // ends with one.
            if (String.IsNullOrEmpty(strhomedir))
                strhomedir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DbCapture\\";
            string logmessage = "";
            string logname = "";
            // Read on every call, so a change to the setting applies from the next logged action.
            string strtplmgrlog = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "TplMgrLog", "1");
            if (strtplmgrlog == "0")
                return;
            if (!System.IO.Directory.Exists(strhomedir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(strhomedir);
                }
                catch (Exception)
                {
                    return;
                }
            }
            logname = strhomedir + "Templates.log";
            DateTime dt = DateTime.Now;
            
            System.Globalization.CultureInfo culture = null;
            try
            {
                // Uses the en-GB culture, falling back to the invariant culture when that cannot
                // be created. The format string fixes the day-month-year order either way.
                culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-GB");
            }
            catch
            {
                culture = System.Globalization.CultureInfo.CreateSpecificCulture("");
            }
            string strtimestamp = dt.ToString("dd/MM/yyyy hh:mm:ss",culture);
            string straddress = "";
            // The Address field depends only on whether a secondary identifier was supplied.
            if (String.IsNullOrEmpty(strsecondaryid))
                straddress = "Primary";
            else
                straddress = "Secondary";
            logmessage = "\"" + strusername + "\",\"" + strtimestamp + "\",\"" +
                straddress + "\",\"" + strprofile + "\",\"" + strprimaryid + "\",\"" + strprimarytext + "\",\"" +
                strsecondaryid + "\",\"" + strsecondarytext + "\",\"" + templatetype + "\",\"" + straction + "\"";
            Globals.LogMessageToFile(logname, logmessage);
        }
        /// <summary>
        /// Deletes each secondary of a primary one at a time, and each DeleteSecondary call writes
        /// its own log line. Runs Search with PRIMARYIDENTIFIER "=" primaryid and the
        /// complete-structure flag, which replaces SearchResults. Secondaries whose
        /// TemplateDisambiguatedID is empty or "0" are skipped. The first failed deletion stops the
        /// loop and returns false.
        /// </summary>
        private bool DeleteSecondaries(string strusername, Profile objprofile, string templatetype,
            string primaryid, ref string strerrmsg)
        {
            List<TemplateRefs> searchresults = new List<TemplateRefs>();
            List<string> names = new List<string>();
            List<string> ops = new List<string>();
            List<string> values = new List<string>();
            string strprofile = objprofile.Name;
            names.Add("PRIMARYIDENTIFIER"); ops.Add("="); values.Add(primaryid);
            bool bresult = false;
            bresult = this.Search(strprofile, templatetype, names, ops, values, true, ref strerrmsg);
            if (!bresult)
            {
                strerrmsg = "Failed to access secondary template data";
                Globals.LogServerEvent(strerrmsg, false, 1);
                return false;
            }
            // Iterates the shared results that Search has just filled, so results from any earlier
            // Search on this instance are gone by this point.
            foreach (TemplateRefs objrefs in m_searchresults)
            {
                foreach (Template objtmpl in objrefs.Secondaries)
                {
                    if (!String.IsNullOrEmpty(objtmpl.TemplateDisambiguatedID) && (objtmpl.TemplateDisambiguatedID != "0"))
                    {
                        if (!DeleteSecondary(strusername, templatetype, primaryid, objtmpl.TemplateDisambiguatedID, 
                                    objprofile, ref strerrmsg))
                        {
                            strerrmsg = "Failed to delete secondary template " + primaryid + ":" + objtmpl.TemplateIdentifier;
                            return false;
                        }
                    }
                }
            }
            return true;

        }
        /// <summary>
        /// Removes a non-256 primary. First the optional per-secondary deletion runs, then a
        /// recursive delete of the primary's folder, then removal of ancestor folders left empty.
        /// The folder is the type folder plus ConvertToFilePath(primaryid) and must resolve inside
        /// the type folder.
        /// </summary>
        private bool DeletePrimaryVAT(string strusername, string primaryid,
            Profile objprofile, TemplateDetectType objtemplatedetecttype, ref string strerrmsg)
        {
            string strtemplatedir = GetTemplateDir(objprofile);
            string strfolder = Common.ConvertToFilePath(primaryid); // always a VAT structure with numeral id
            string strtplmgrlog = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "TplMgrLog", "1");
            // Per-secondary deletion runs only when the template log is enabled. Either way, the
            // recursive delete below removes the secondary subfolders together with the primary
            // folder.
            if (strtplmgrlog != "0")
            {
                if (!DeleteSecondaries(strusername, objprofile, objtemplatedetecttype.TemplateType, primaryid, ref strerrmsg))
                    return false;
            }
            int itresult = 0;
            if (!int.TryParse(objtemplatedetecttype.TemplateType, out itresult))
            {
                strerrmsg = "Invalid template type:" + objtemplatedetecttype.TemplateType;
                return false;
            }
            string strhex = itresult.ToString("x");
            string strtypefolder = strtemplatedir + strhex + "\\";
            string folder = strtypefolder + strfolder + "\\";
            // This check runs before the primary folder is deleted, but after the per-secondary
            // deletion above.
            if (!IsWithinFolder(strtypefolder, folder))
            {
                strerrmsg = "Invalid primary identifier " + primaryid;
                return false;
            }

            try
            {
                System.IO.Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                strerrmsg = "Unable to delete template contents " + folder;
                Globals.LogServerEvent(ex.ToString(), false, 1);
                return false;
            }
            // Walks up the relative path one segment at a time. Example: "12\34\56" tries "12\34",
            // then "12", and stops once no backslash remains past index 0. A parent is deleted
            // only when it holds no files at any depth; a non-empty or unreadable parent stops the
            // walk.
            string primaryidtemp = strfolder;
            int deletedelim = 0;
            while (true)
            {
                deletedelim = primaryidtemp.LastIndexOf('\\');
                if (deletedelim <= 0)
                    break;
                primaryidtemp = primaryidtemp.Substring(0, deletedelim);
                string parentfolder = strtemplatedir + strhex + "\\" + primaryidtemp;
                if (!IsWithinFolder(strtypefolder, parentfolder))
                    break;
                string[] caretakers = null;

                try
                {
                    caretakers = Directory.GetFiles(parentfolder, "*.*", SearchOption.AllDirectories);
                }
                catch { }
                if (caretakers == null || caretakers.Length > 0)
                    break;      // not empty
                try
                {
                    System.IO.Directory.Delete(parentfolder, true);
                }
                catch (Exception)
                {
                    break;       // other threads competing for the parent folders
                }

            }
            // Logged only after the folder removal succeeded. A failed folder delete returns false
            // without a log line.
            LogMessage(strusername, objprofile.Name, objtemplatedetecttype.TemplateType,
                            primaryid, "", "", "", "DELETE");
            return true;
        }
        /// <summary>
        /// Removes a type-256 primary, whose folder must resolve inside the root's "100" folder.
        /// After the optional per-secondary deletion, the entry is taken out of the root
        /// TEMPLATEIDS.LST. The list is deleted when emptied and rewritten otherwise. Only then are
        /// the .000 file and its folder removed, and failures at that stage are logged, not
        /// returned. The float search walks the list, so a removed entry is no longer found even if
        /// its files remain.
        /// </summary>
        private bool DeletePrimaryFloat(string strusername, string primaryid,
            Profile objprofile, ref string strerrmsg)
        {
            string errmsg = "";
            string strtemplatedir = GetTemplateDir(objprofile);
            string strtemplatelist = strtemplatedir + "TEMPLATEIDS.LST";
            string folder = strtemplatedir + "100\\" + primaryid + "\\";
            string templatename = folder + primaryid + ".000";
            if (!IsWithinFolder(strtemplatedir + "100\\", folder))
            {
                strerrmsg = "Invalid primary identifier " + primaryid;
                return false;
            }
 
            string strtplmgrlog = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "TplMgrLog", "1");
            if (strtplmgrlog != "0")
            {
                // Same rule as in DeletePrimaryVAT: per-secondary deletion, with its log lines,
                // runs only when the template log is enabled.
                if (!DeleteSecondaries(strusername, objprofile, "256", primaryid, ref strerrmsg))
                    return false;
            }
            if (!File.Exists(strtemplatelist))
            {
                strerrmsg = "Unable to find template ids list " + strtemplatelist;
                return false;
            }
            TemplateIdentifiers objtemplateids = new TemplateIdentifiers();
            if (!objtemplateids.Read(strtemplatelist, ref errmsg))
            {
                strerrmsg = "read error on " + strtemplatelist;
                Globals.LogServerEvent(errmsg, false, 1);
                return false;
            }
            // A primary missing from the list fails the call, even if its folder exists.
            TemplateIdentifier objtplid = objtemplateids.FindByReference(primaryid);
            if (objtplid == null)
            {
                strerrmsg = "Unable to find template identifier " + primaryid;
                return false;
            }
            objtemplateids.References.Remove(objtplid);
            if (objtemplateids.References.Count == 0)
            {
                // A failure to delete the emptied list is ignored.
                try
                {
                    File.Delete(strtemplatelist);
                }
                catch { }

            }
            else if (!objtemplateids.Write(strtemplatelist, ref errmsg))
            {
                strerrmsg = "write error on " + strtemplatelist;
                Globals.LogServerEvent(errmsg, false, 1);
                return false;
            }
            try
            {
                File.Delete(templatename);
            }
            catch (Exception ex)
            {
                Globals.LogServerEvent(ex.ToString(), false, 1);
            }
            try
            {
                System.IO.Directory.Delete(folder, true);
            }
            catch (Exception ex)
            {
                Globals.LogServerEvent(ex.ToString(), false, 1);
            }
            // The detection string comes from the list entry just removed.
            LogMessage(strusername, objprofile.Name, "256", primaryid, objtplid.DetectionString,"","","DELETE");
            return true;
        }
        /// <summary>
        /// Removes one secondary under a primary. The primary folder is the type folder plus the
        /// raw identifier for type "256", or plus ConvertToFilePath(primaryid) otherwise. The
        /// secondary sits in a lowercase-hex subfolder: secondary "26" gives "1a\1a.000". Its entry
        /// is first removed from the primary's TEMPLATEIDS.LST, which is deleted when emptied or
        /// rewritten otherwise. Failures to delete the file or folder are only logged.
        /// </summary>
        private bool DeleteSecondary(string strusername, string strtemplatetype, string primaryid,
            string secondaryid, Profile objprofile, ref string strerrmsg)
        {
            string errmsg = "";
            int itresult = 0;
            string strtemplatedir = GetTemplateDir(objprofile);
            string strhex = "";

            if (!int.TryParse(strtemplatetype, out itresult))
            {
                strerrmsg = "Invalid template type " + strtemplatetype;
                return false;
            }
            strhex = itresult.ToString("x");
            string strprimarypath = "";
            if (strtemplatetype == "256")
                strprimarypath = primaryid;
            else
                strprimarypath = Common.ConvertToFilePath(primaryid);
            string primaryfolder = strtemplatedir + strhex + "\\" + strprimarypath + "\\";
            // itresult is reused: from here on it holds the secondary identifier, not the type.
            if (!int.TryParse(secondaryid, out itresult))
            {
                strerrmsg = "Invalid secondary identifier " + secondaryid;
                return false;
            }
            string strsechex = itresult.ToString("x");
            string secondaryfolder = primaryfolder + strsechex + "\\";
            string templatename = secondaryfolder + strsechex + ".000";
            // Only the primary folder is checked against the type folder. The secondary part is
            // built from a parsed integer, so it adds only hex digits.
            if (!IsWithinFolder(strtemplatedir + strhex + "\\", primaryfolder))
            {
                strerrmsg = "Invalid primary identifier " + primaryid;
                return false;
            }
            string strtemplateidlstfilename = primaryfolder + "TEMPLATEIDS.LST";
            if (!File.Exists(strtemplateidlstfilename))
            {
                strerrmsg = "Unable to find template ids list " + strtemplateidlstfilename;
                return false;
            }
            TemplateIdentifiers objtemplateids = new TemplateIdentifiers();
            if (!objtemplateids.Read(strtemplateidlstfilename, ref errmsg))
            {
                strerrmsg = "read error on " + strtemplateidlstfilename;
                Globals.LogServerEvent(errmsg, false, 1);
                return false;
            }
            TemplateIdentifier objtplid = objtemplateids.FindByReference(secondaryid);
            if (objtplid == null)
            {
                strerrmsg = "Unable to find template identifier " + secondaryid;
                return false;
            }
            objtemplateids.References.Remove(objtplid);
            if (objtemplateids.References.Count == 0)
            {
                try
                {
                    File.Delete(strtemplateidlstfilename);
                }
                catch (Exception ex)
                {
                    Globals.LogServerEvent(ex.ToString(), false, 1);
                }
                ;

            }
            else if (!objtemplateids.Write(strtemplateidlstfilename, ref errmsg))
            {
                strerrmsg = "write error on " + strtemplateidlstfilename;
                Globals.LogServerEvent(errmsg, false, 1);
                return false;
            }
            try
            {
                File.Delete(templatename);
            }
            catch (Exception ex)
            {
                Globals.LogServerEvent(ex.ToString(), false, 1);
            }
            try
            {
                // This delete is not recursive, so it throws on a non-empty folder. The exception
                // is logged and the method still reports success.
                System.IO.Directory.Delete(secondaryfolder);
            }
            catch (Exception ex)
            {
                Globals.LogServerEvent(ex.ToString(), false, 1);
            }
            // Logged with the secondary's detection string from the removed list entry and an
            // empty primary text.
            LogMessage(strusername, objprofile.Name, strtemplatetype, primaryid, "", secondaryid, objtplid.DetectionString, "DELETE");
            return true;
        }

    }
}
