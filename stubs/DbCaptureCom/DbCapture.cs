// Stands in for the background processor: the out-of-process COM server (ActiveX EXE, ProgId
// DbCaptureCom.DbCapture) that DbCaptureLib.EngineIf calls late-bound. The engine is not rebuilt:
// this class has the members EngineIf calls, with the same names and argument shapes, and keeps
// what it is given in one store keyed by object kind, index and item (indexes 1-based). It reads
// the profiles (*.dbcp in ProfileDir) when created, loads a queue entry (QueueDir\<docid>\<docid>.id)
// when a document is opened, makes one tag and template extraction per profile field, and writes
// the entry back when the document is closed or its state is changed. Extraction, OCR and scripts
// find nothing; its licence validation always answers "not licensed".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using DbCapCommon;
using DbCaptureLib;
using QuaneRo;

namespace DbCaptureCom
{
    [ProgId("DbCaptureCom.DbCapture")]
    public class DbCapture
    {
        private const string Settings = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default";

        // Items of a profile, field (pseudo fields use the first 10) and line header, numbered as
        // ClientInteractive reads them.
        private static readonly string[] ProfileItems = { "Name", "DisplayName", "TemplateDir", "Version",
            "ValidateScript", "ExportScript", "TemplateConfig", "InternalValidateLevel", "FlattenDuplex",
            "OCRAllPages", "LineLevel", "DocEndMarkInclusive", "DocEndMarkSideMode", "ExpectedAttachments",
            "LineDataRowSpaceMax", "LineDataEntitySpaceMax", "DeleteScript", "RejectScript", "DeletePrompt",
            "OnEntryScript", "InvalidState", "OCREnabled", "LineLevelEnabled" };
        private static readonly string[] FieldItems = { "Name", "DisplayName", "DataType", "DataLocation",
            "Candidate", "InternalValidateLevel", "DefaultValue", "CaptionSearch", "Catagory", "Hidden",
            "Pattern", "Patternmode", "PatternAllowOverride" };
        private static readonly string[] LineHeaderItems = { "Name", "DisplayName", "DataType", "Flags",
            "InternalValidationLevel", "Hidden", "ReadOnlyData", "Pattern", "PatternMode", "PatternAllowOverride" };
        private static readonly string[] StateItems = { "State", "TbcDisplayMessage", "OnHoldDisplayMessage" };

        // Template items that start as the profile's: { template item, profile item }.
        private static readonly int[,] TemplateDefaults = { { 12, 9 }, { 13, 10 }, { 14, 11 }, { 15, 12 },
            { 16, 13 }, { 17, 14 }, { 21, 15 }, { 22, 16 } };

        // Kinds that outlive a document (profiles, settings, hold messages), and the template's kinds.
        private static readonly string[] SessionKinds = { "pr", "fd", "pf", "lh", "us", "ds", "oh", "dr", "set", "rej" };
        private static readonly string[] TemplateKinds = { "tpl", "ex", "exz", "exa", "tp", "tpz", "ldr", "ldc",
            "lde", "ldp", "tdm", "te", "tec", "tea" };

        private static int s_lastsid;

        private readonly Dictionary<string, object> m_store = new Dictionary<string, object>();
        private Dictionary<string, object> m_savedtemplate = new Dictionary<string, object>();
        private int m_profileidx;
        private int m_docid;
        private int m_lastdocid;

        public DbCapture()
        {
            string dir = RegEdit.GetSetting(Settings, "ProfileDir", "");
            if (!Directory.Exists(dir)) return;
            foreach (string file in Directory.GetFiles(dir, "*.dbcp").OrderBy(f => f))
            {
                Profile profile = new Profile();
                string err = "";
                if (!profile.Read(file, ref err)) continue;
                int p = Add("pr");
                Load(profile, ProfileItems, "pr", p);
                foreach (Field field in profile.Fields) Load(field, FieldItems, "fd", p, Add("fd", p));
                foreach (Field field in profile.PseudoFields) Load(field, FieldItems, "pf", p, Add("pf", p));
                foreach (LineHeader header in profile.LineHeaders) Load(header, LineHeaderItems, "lh", p, Add("lh", p));
                foreach (dbcState state in profile.DbcStates) Load(state, StateItems, "ds", p, Add("ds", p));
                foreach (string user in profile.UsersAllowed) Put(user, "us", p, Add("us", p));
                foreach (string reason in profile.OnHoldReasons) Put(reason, "oh", p, Add("oh", p));
                foreach (string reason in profile.DeleteReasons) Put(reason, "dr", p, Add("dr", p));
            }
        }

        #region The store

        private static string Key(string kind, int[] at)
        {
            return kind + string.Concat(at.Select(i => "|" + i));
        }

        private object V(string kind, params int[] at)
        {
            object value;
            return m_store.TryGetValue(Key(kind, at), out value) ? value : null;
        }

        private string S(string kind, params int[] at)
        {
            return Convert.ToString(V(kind, at));
        }

        private int N(string kind, params int[] at)
        {
            object value = V(kind, at);
            int n = 0;
            if (value is int) return (int)value;
            int.TryParse(Convert.ToString(value), out n);
            return n;
        }

        private void Put(object value, string kind, params int[] at)
        {
            m_store[Key(kind, at)] = value;
        }

        private int Count(string kind, params int[] owner)
        {
            return N("#" + kind, owner);
        }

        // A new item of kind under owner: its index, and the count follows.
        private int Add(string kind, params int[] owner)
        {
            int n = Count(kind, owner) + 1;
            Put(n, "#" + kind, owner);
            return n;
        }

        // Puts items 1.. of a new item of kind under owner.
        private void Append(string kind, object[] items, params int[] owner)
        {
            int[] at = owner.Concat(new[] { Add(kind, owner), 0 }).ToArray();
            for (int k = 0; k < items.Length; k++)
            {
                at[at.Length - 1] = k + 1;
                Put(items[k], kind, at);
            }
        }

        // Empties kind under owner, counts included.
        private void Init(string kind, params int[] owner)
        {
            string key = Key(kind, owner);
            foreach (string k in m_store.Keys.Where(k => k.TrimStart('#') == key || k.TrimStart('#').StartsWith(key + "|")).ToList())
            {
                m_store.Remove(k);
            }
        }

        private Dictionary<string, object> Part(string[] kinds)
        {
            return m_store.Where(e => kinds.Contains(e.Key.TrimStart('#').Split('|')[0])).ToDictionary(e => e.Key, e => e.Value);
        }

        private void Load(object obj, string[] items, string kind, params int[] at)
        {
            for (int k = 0; k < items.Length; k++)
            {
                PropertyInfo property = obj.GetType().GetProperty(items[k]);
                Put(property == null ? null : property.GetValue(obj, null), kind, at.Concat(new[] { k + 1 }).ToArray());
            }
        }

        #endregion

        #region Queue entries (files)

        private static string QueueDir
        {
            get { return RegEdit.GetSetting(Settings, "QueueDir", ""); }
        }

        private static string EntryFile(int docid)
        {
            return Path.Combine(QueueDir, docid.ToString(), docid + ".id");
        }

        private static IEnumerable<int> QueuedIds()
        {
            int docid = 0;
            return Directory.Exists(QueueDir)
                ? Directory.GetDirectories(QueueDir).Where(d => int.TryParse(Path.GetFileName(d), out docid) && File.Exists(EntryFile(docid)))
                    .Select(d => int.Parse(Path.GetFileName(d))).OrderBy(d => d).ToList()
                : new List<int>();
        }

        private static QueueEntry ReadEntry(int docid, ref string strerrmsg)
        {
            QueueEntry qe = new QueueEntry();
            return qe.Read(EntryFile(docid), ref strerrmsg) ? qe : null;
        }

        // The QueueEntry property of an engine queue entry item.
        private static PropertyInfo EntryProperty(QeDataIndex item)
        {
            string name = item == QeDataIndex.RejectExtract ? "Reject" : item == QeDataIndex.Status ? "DBCState" : item.ToString().Replace("_", "");
            return typeof(QueueEntry).GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        }

        // Reads the entry file, lets change alter it and writes it back.
        private static bool Change(int docid, Action<QueueEntry> change, ref string strerrmsg)
        {
            QueueEntry qe = ReadEntry(docid, ref strerrmsg);
            if (qe == null) return false;
            change(qe);
            qe.DateModified = DateTime.Now;
            return qe.Write(EntryFile(docid), ref strerrmsg);
        }

        private static void Accept(QueueEntry qe)
        {
            qe.ManuallyAccepted = true;
            qe.Reject = false;
            qe.DBCState = 3;
        }

        private bool Open(int docid, ref string strerrmsg, ref string strrejectmsg)
        {
            QueueEntry qe = ReadEntry(docid, ref strerrmsg);
            if (qe == null) return false;
            int p = Enumerable.Range(1, Count("pr")).FirstOrDefault(i => string.Equals(S("pr", i, 1), qe.DbCaptureProfile, StringComparison.OrdinalIgnoreCase));
            if (p == 0)
            {
                strerrmsg = "Cannot find profile " + qe.DbCaptureProfile + " of document " + docid;
                return false;
            }
            foreach (string key in m_store.Keys.Where(k => !SessionKinds.Contains(k.TrimStart('#').Split('|')[0])).ToList())
            {
                m_store.Remove(key);
            }
            m_docid = docid;
            m_profileidx = p;
            foreach (QeDataIndex item in Enum.GetValues(typeof(QeDataIndex)))
            {
                PropertyInfo property = EntryProperty(item);
                Put(property == null ? null : property.GetValue(qe, null), "qe", (int)item);
            }
            Put(qe.ScannerProfile, "tpl", 5);
            Put(qe.DbCaptureProfile, "tpl", 6);
            for (int k = 0; k < TemplateDefaults.GetLength(0); k++)
            {
                Put(V("pr", p, TemplateDefaults[k, 1]), "tpl", TemplateDefaults[k, 0]);
            }
            // One tag per profile field, holding its default value, and a template extraction that
            // takes every setting from the field.
            for (int f = 1; f <= Count("fd", p); f++)
            {
                Append("tag", new object[] { S("fd", p, f, 1), S("fd", p, f, 7), 0, "", 0, 0, 0, 0, N("fd", p, f, 3), N("fd", p, f, 4), 0 });
                Append("ex", new object[] { S("fd", p, f, 1), -100, -100, "", 0, 1, "##USE_DEFAULT_PROPERTY##", -100 });
            }
            V1DocumentList.DListBase pages = new V1DocumentList.DListBase();
            string dlfile = Path.Combine(QueueDir, docid.ToString(), docid + ".dl");
            string dlerr = "";
            if (File.Exists(dlfile) && pages.LoadPages(dlfile, ref dlerr))
            {
                foreach (V1DocumentList.Page page in pages.Pages)
                {
                    Append("pg", new object[] { page.FrontName, page.FrontPosition, page.FrontRotation, page.BackName ?? "", page.BackPosition, page.BackRotation });
                }
            }
            Put(Count("pg"), "doc", 3);    // the last sheet index, 1-based
            m_savedtemplate = Part(TemplateKinds);
            strrejectmsg = S("rej", docid);
            return true;
        }

        // A queue listing: the doc ids, "<state>\n<hold message>" and the profile of each entry.
        private bool List(ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg)
        {
            List<string> ids = new List<string>(), docs = new List<string>(), names = new List<string>();
            foreach (int docid in QueuedIds())
            {
                QueueEntry qe = ReadEntry(docid, ref strerrmsg);
                if (qe == null) continue;
                ids.Add(qe.DocId);
                docs.Add(qe.DBCState + "\n" + (qe.Reject ? S("rej", docid) : ""));
                names.Add(qe.DbCaptureProfile);
            }
            queue = ids.ToArray();
            documents = docs.ToArray();
            profiles = names.ToArray();
            return true;
        }

        #endregion

        #region Session, profiles, licence

        public int ProfileIndex
        {
            get { return m_profileidx; }
        }

        public int dbcsLogin(ref string username, ref string password, ref int perms, ref string strerrmsg)
        {
            return System.Threading.Interlocked.Increment(ref s_lastsid);
        }

        // The licence check stays in force: this engine holds no licence, so it always answers "not licensed".
        public int dbcsLicenseValidation3(ref string licensenumber, ref string companyname, ref bool linelevelenabled,
            ref bool ocrenabled, ref bool pdfsupport, ref string strerrmsg)
        {
            licensenumber = "";
            companyname = "";
            linelevelenabled = ocrenabled = pdfsupport = false;
            strerrmsg = "Not licensed";
            return 0;
        }

        public int dbcsLicenseValidation2(ref string licensenumber, ref string companyname, ref bool linelevelenabled,
            ref bool pdfsupport, ref string strerrmsg)
        {
            bool ocrenabled = false;
            return dbcsLicenseValidation3(ref licensenumber, ref companyname, ref linelevelenabled, ref ocrenabled, ref pdfsupport, ref strerrmsg);
        }

        public int dbcsLicenseValidation(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref string strerrmsg)
        {
            bool pdfsupport = false;
            return dbcsLicenseValidation2(ref licensenumber, ref companyname, ref linelevelenabled, ref pdfsupport, ref strerrmsg);
        }

        public void dbcsSetClientVersionNumber(int clientversion) { Put(clientversion, "set", 1); }
        public void dbcsSetLogLevel(string loglevel) { Put(loglevel, "set", 2); }
        public void dbcsSetServerProcessName(string processname) { Put(processname, "set", 3); }
        public void dbcsSetServiceName(string servicename) { Put(servicename, "set", 4); }
        public void dbcsSetEnvironmentName(string dblienvironment) { Put(dblienvironment, "set", 5); }

        public void dbcsSetAccessLevel(ref string name, ref int permissions)
        {
            Put(name, "set", 6);
            Put(permissions, "set", 7);
        }

        public void dbcsCloseSession()
        {
            m_store.Clear();
            m_profileidx = m_docid = 0;
        }

        public bool dbcsUseDatabase()
        {
            string value = RegEdit.GetSetting(Settings, "UseDatabase", "1");
            return value == "1" || value.ToUpper() == "TRUE";
        }

        public string dbcsFileDependances()
        {
            AssemblyName name = typeof(DbCapture).Assembly.GetName();
            return name.Name + ".dll " + name.Version;
        }

        public bool dbcsPatternSpecificationValid(ref string pattern) { return true; }

        public int dbcsSetProfile(ref string name, ref string strerrmsg)
        {
            string wanted = name;
            int p = Enumerable.Range(1, Count("pr")).FirstOrDefault(i => string.Equals(S("pr", i, 1), wanted, StringComparison.OrdinalIgnoreCase));
            if (p == 0)
            {
                strerrmsg = "Cannot find profile " + name;
                return -1;
            }
            m_profileidx = p;
            name = S("pr", p, 1);
            return 1;
        }

        public bool dbcsSetProfileName(ref string name)
        {
            string strerrmsg = "";
            return dbcsSetProfile(ref name, ref strerrmsg) == 1;
        }

        public int dbcsSetFirstAvailableProfile(ref string name, ref string strerrmsg)
        {
            if (Count("pr") == 0)
            {
                strerrmsg = "Unable to find any DbCapture system profiles";
                return 0;
            }
            m_profileidx = 1;
            name = S("pr", 1, 1);
            return 1;
        }

        public void dbcsGetProfilesDataArrayOut(ref Array retarr)
        {
            retarr = Enumerable.Range(1, Count("pr")).Select(p => S("pr", p, 1) + "\n" + S("pr", p, 2)).ToArray();
        }

        public int COMGetNumProfiles() { return Count("pr"); }
        public string COMGetProfileDataString(int profileidx, int item) { return S("pr", profileidx, item); }
        public int COMGetProfileDataInt(int profileidx, int item) { return N("pr", profileidx, item); }
        public int COMGetNumFields(int profileidx) { return Count("fd", profileidx); }
        public string COMGetFieldDataString(int profileidx, int idx, int item) { return S("fd", profileidx, idx, item); }
        public int COMGetFieldDataInt(int profileidx, int idx, int item) { return N("fd", profileidx, idx, item); }
        public int COMGetNumPseudoFields(int profileidx) { return Count("pf", profileidx); }
        public string COMGetPseudoFieldDataString(int profileidx, int idx, int item) { return S("pf", profileidx, idx, item); }
        public int COMGetPseudoFieldDataInt(int profileidx, int idx, int item) { return N("pf", profileidx, idx, item); }
        public int COMGetNumLineHeaders(int profileidx) { return Count("lh", profileidx); }
        public string COMGetLineHeaderString(int profileidx, int idx, int item) { return S("lh", profileidx, idx, item); }
        public int COMGetLineHeaderInt(int profileidx, int idx, int item) { return N("lh", profileidx, idx, item); }
        public int COMGetNumUsers(int profileidx) { return Count("us", profileidx); }
        public string COMGetUser(int idx, int profileidx) { return S("us", profileidx, idx); }
        public int COMGetNumDbcStates(int profileidx) { return Count("ds", profileidx); }
        public int COMGetNumOnHoldReasons(int profileidx) { return Count("oh", profileidx); }
        public string COMGetNumOnHoldReason(int profileidx, int idx) { return S("oh", profileidx, idx); }
        public int COMGetNumDeleteReasons(int profileidx) { return Count("dr", profileidx); }
        public string COMGetNumDeleteReason(int profileidx, int idx) { return S("dr", profileidx, idx); }

        public void COMGetDbcStateData(int profileidx, int idx, ref int dbcstate, ref string strmsg, ref string stronholdmsg)
        {
            dbcstate = N("ds", profileidx, idx, 1);
            strmsg = S("ds", profileidx, idx, 2);
            stronholdmsg = S("ds", profileidx, idx, 3);
        }

        #endregion

        #region The queue

        public bool dbcsGetQueueSlotsArrayOut(ref int serverversion, ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg)
        {
            return List(ref queue, ref documents, ref profiles, ref strerrmsg);
        }

        // No entry of this stand-in ever fails, so a reset leaves the queue as it is.
        public bool dbcsResetQueueArrayOut(ref int serverversion, ref Array queue, ref Array documents, ref Array profiles, ref int mode, ref string strerrmsg)
        {
            return List(ref queue, ref documents, ref profiles, ref strerrmsg);
        }

        public bool dbcsGetQueueEntriesAndSlots2(ref Array qslots, ref Array lockedowners, ref Array lockedtimes, ref Array ocrrequests, ref string strerrmsg)
        {
            string err = "";
            List<QueueEntry> entries = QueuedIds().Select(id => ReadEntry(id, ref err)).Where(qe => qe != null).ToList();
            qslots = entries.Select(qe => qe.DocId).ToArray();
            lockedowners = entries.Select(qe => "").ToArray();
            lockedtimes = entries.Select(qe => "").ToArray();
            ocrrequests = entries.Select(qe => qe.OcrRequest.ToString()).ToArray();
            return true;
        }

        public bool dbcsGetQueueEntriesAndSlots(ref VBA.Collection vbqslots, ref VBA.Collection vblockedowners,
            ref VBA.Collection vblockedtimes, ref VBA.Collection vbocrrequests, ref string strerrmsg)
        {
            Array qslots = null, owners = null, times = null, ocrrequests = null;
            dbcsGetQueueEntriesAndSlots2(ref qslots, ref owners, ref times, ref ocrrequests, ref strerrmsg);
            VBA.Collection[] collections = { vbqslots = new VBA.Collection(), vblockedowners = new VBA.Collection(),
                vblockedtimes = new VBA.Collection(), vbocrrequests = new VBA.Collection() };
            Array[] arrays = { qslots, owners, times, ocrrequests };
            for (int k = 0; k < 4; k++)
            {
                foreach (object item in arrays[k]) collections[k].Add(item);
            }
            return true;
        }

        // SQL Server is not reached by this stand-in: the database queue calls report it.
        public int dbcsSQLGetQueue(ref int serverversion, ref int dbcstate, ref bool rejected, ref Array docids, ref Array dbcstates,
            ref Array onholds, ref Array onholdmsgs, ref Array pagecounts, ref Array datastates, ref Array datastatemsgs,
            ref Array datesscanned, ref Array stampcounts, ref Array stampmsgs, ref Array stampids, ref Array dbcstatemsgs,
            ref Array isocrpendings, ref Array additionaldata, ref Array docs, ref string strerrmsg)
        {
            strerrmsg = "The database queue is not available, the queue is file based (UseDatabase=0)";
            return -1;
        }

        public bool dbcsSQLResetFailedEntries(ref string strerrmsg)
        {
            strerrmsg = "The database queue is not available, the queue is file based (UseDatabase=0)";
            return false;
        }

        // This stand-in locks no documents, so there is nothing to unlock.
        public bool dbcsSQLUnLockDocument(ref int ndocid, ref string strmsg) { return true; }

        public bool dbcsAllocateQueueID(ref int docid, ref string strerrmsg)
        {
            docid = QueuedIds().DefaultIfEmpty(0).Max() + 1;
            while (Directory.Exists(Path.Combine(QueueDir, docid.ToString()))) docid++;
            Directory.CreateDirectory(Path.Combine(QueueDir, docid.ToString()));
            return true;
        }

        public bool dbcsAddQueueEntryEx(ref int docid, ref string scannerprofile, ref string dbcprofile, ref int pagecount,
            ref string tags, ref int priority, ref int dbtype, ref string password, ref string strerrmsg)
        {
            QueueEntry qe = new QueueEntry();
            qe.DocId = docid.ToString();
            qe.ScannerProfile = scannerprofile;
            qe.DbCaptureProfile = dbcprofile;
            qe.PageCount = pagecount;
            qe.Priority = priority;
            qe.DepositType = dbtype;
            qe.DateScanned = qe.DateModified = DateTime.Now;
            Directory.CreateDirectory(Path.GetDirectoryName(EntryFile(docid)));
            return qe.Write(EntryFile(docid), ref strerrmsg);
        }

        public bool dbcsAddQueueEntry(ref int docid, ref string scannerprofile, ref string dbcprofile, ref int pagecount, ref string tags, ref string strerrmsg)
        {
            int priority = 0, dbtype = 0;
            string password = "";
            return dbcsAddQueueEntryEx(ref docid, ref scannerprofile, ref dbcprofile, ref pagecount, ref tags, ref priority, ref dbtype, ref password, ref strerrmsg);
        }

        public bool dbcsExportPost(ref int docid, ref int slot, ref Array lockedoutdata, ref string strerrmsg)
        {
            return Change(docid, Accept, ref strerrmsg);
        }

        public bool dbcsExportPost(ref int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref Array lockedoutdata, ref string strerrmsg)
        {
            nstatus = 0;
            strstatus = "";
            dbcstate = 3;
            return Change(docid, Accept, ref strerrmsg);
        }

        public bool dbcsRejectDocument(ref int docid, ref int slot, ref string strmsg, ref Array lockedoutdata, ref string strerrmsg)
        {
            Put(strmsg, "rej", docid);
            return Change(docid, qe => qe.Reject = true, ref strerrmsg);
        }

        public bool dbcsReinstateDocument(ref int docid, ref int slot, ref string strmsg, ref Array lockedoutdata, ref string strerrmsg)
        {
            Put("", "rej", docid);
            return Change(docid, qe => qe.Reject = false, ref strerrmsg);
        }

        public int dbcsGetRejectMessage(ref int docid, ref string strmsg, ref string strerrmsg)
        {
            strmsg = S("rej", docid);
            return 1;
        }

        public bool dbcsChangeStateOfDocument(ref int ndocid, ref int nslot, ref int newstate, ref Array lockedoutdata, ref string lockedoutmsg)
        {
            int state = newstate;
            return Change(ndocid, qe => qe.DBCState = state, ref lockedoutmsg);
        }

        public bool dbcsDeleteDocumentProcess(ref int docid, ref int state, ref string message, ref Array lockedoutdata,
            ref string strerrmsg, ref int dbcstate, ref int nstatus, ref string strstatus)
        {
            nstatus = 0;
            strstatus = "";
            dbcstate = -1;
            return Change(docid, qe => qe.DBCState = -1, ref strerrmsg);
        }

        public bool dbcsDeleteDocument(ref int nval, ref string strdeleteerrmsg)
        {
            try
            {
                Directory.Delete(Path.Combine(QueueDir, nval.ToString()), true);
                return true;
            }
            catch (Exception ex)
            {
                strdeleteerrmsg = ex.Message;
                return false;
            }
        }

        public bool dbcsValidateDocument(ref int docid, ref int slot, ref Array lockedoutdata, ref string strerrmsg) { return true; }
        public bool dbcsReprocessDocumentPost(ref int ndocid, ref int nslot, ref string strmsg, ref Array lockedoutdata, ref string strlockedoutmsg) { return true; }
        public bool dbcsReIdentifyAndExractDocument(ref int docid, ref Array lockedoutdata, ref string strerrmsg) { return true; }

        #endregion

        #region The open document

        public bool dbcsOpenDocumentEx(ref int docid, ref string dbcstatesallowed, ref Array lockedoutdata, ref string strerrmsg, ref string strrejectmsg)
        {
            return Open(docid, ref strerrmsg, ref strrejectmsg);
        }

        // Opens the next entry after the last one opened (from the start with bresetcache) that is
        // of the selected profile, not on hold, and in the given state, or in one of the allowed
        // states (a list of numbers; none allows any state but deleted, -1): 1, or 0 when none is left.
        public int dbcsOpenNextDocument(ref int docid, ref bool bresetcache, ref string specifieddbcstate, ref string dbcstatesallowed,
            ref string strerrmsg, ref string strrejectmsg)
        {
            string[] states = (string.IsNullOrEmpty(specifieddbcstate) ? dbcstatesallowed ?? "" : specifieddbcstate)
                .Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string err = "";
            if (bresetcache) m_lastdocid = 0;
            foreach (int id in QueuedIds().Where(id => id > m_lastdocid))
            {
                QueueEntry qe = ReadEntry(id, ref err);
                if (qe == null || qe.Reject || !string.Equals(qe.DbCaptureProfile, S("pr", m_profileidx, 1), StringComparison.OrdinalIgnoreCase)
                    || (states.Length == 0 ? qe.DBCState == -1 : !states.Contains(qe.DBCState.ToString())))
                {
                    continue;
                }
                docid = m_lastdocid = id;
                return Open(id, ref strerrmsg, ref strrejectmsg) ? 1 : -1;
            }
            return 0;
        }

        public int dbcsOpenNextDocumentFilter(ref int docid, ref int nfilter, ref bool bresetcache, ref string specifieddbcstate,
            ref string dbcstatesallowed, ref string strerrmsg, ref string strrejectmsg)
        {
            return dbcsOpenNextDocument(ref docid, ref bresetcache, ref specifieddbcstate, ref dbcstatesallowed, ref strerrmsg, ref strrejectmsg);
        }

        // Writes the open document's queue entry back to its file.
        public bool dbcsCloseDocument(ref string strcloseerrmsg)
        {
            int docid = m_docid;
            m_docid = 0;
            return docid == 0 || Change(docid, qe =>
            {
                foreach (QeDataIndex item in Enum.GetValues(typeof(QeDataIndex)))
                {
                    PropertyInfo property = EntryProperty(item);
                    if (property != null && property.CanWrite && V("qe", (int)item) != null) property.SetValue(qe, V("qe", (int)item), null);
                }
            }, ref strcloseerrmsg);
        }

        public bool dbcsManualAccept(ref bool bonhold, ref string strrejectmsg, ref string strerrmsg)
        {
            bonhold = false;
            return true;
        }

        public bool dbcsOnHoldUnlockedDocument(ref string message, ref string strerrmsg)
        {
            Put(true, "qe", (int)QeDataIndex.RejectExtract);
            Put(message, "rej", m_docid);
            return true;
        }

        public bool dbcsReinstateUnlockedDocument(ref string strerrmsg)
        {
            Put(false, "qe", (int)QeDataIndex.RejectExtract);
            Put("", "rej", m_docid);
            return true;
        }

        public bool dbcsDeleteUnlockedDocument(ref string message, ref string strerrmsg, ref int deletestatus, ref string deletestatusmsg)
        {
            Put(-1, "qe", (int)QeDataIndex.Status);
            deletestatus = 0;
            deletestatusmsg = "";
            return true;
        }

        public bool dbcsDocumentStatusInitialize(ref string strerrmsg)
        {
            Put(0, "doc", 1);
            Put("", "doc", 2);
            return true;
        }

        // With reset, the named tag (every tag for "#~NONE~#") goes back to its field's default value.
        public bool dbcsExtractDocumentTags(ref string fieldname, ref bool validate, ref bool reset, ref string strerrmsg)
        {
            for (int t = 1; reset && t <= Count("tag"); t++)
            {
                if (fieldname == "#~NONE~#" || fieldname == S("tag", t, 1)) Put(S("fd", m_profileidx, t, 7), "tag", t, 2);
            }
            return true;
        }

        public bool dbcsSaveTemplate(ref bool bprimaryenabled, ref bool bsecondaryenabled, ref string strerrmsg)
        {
            m_savedtemplate = Part(TemplateKinds);
            return true;
        }

        public bool dbcsRollBackTemplate(ref string strerrmsg)
        {
            foreach (string key in Part(TemplateKinds).Keys) m_store.Remove(key);
            foreach (KeyValuePair<string, object> entry in m_savedtemplate) m_store[entry.Key] = entry.Value;
            return true;
        }

        // There is no recognition behind this stand-in: extraction and searches succeed and find no text.
        public bool dbcsExtractData(ref int datalocation, ref int iDataType, ref int left, ref int top, ref int width, ref int height,
            ref int iceptleft, ref int icepttop, ref int iceptwidth, ref int iceptheight, ref string value, ref string strerrmsg)
        {
            value = "";
            return true;
        }

        public bool dbcsExtractPrimaryData(ref int datalocation, ref int left, ref int top, ref int width, ref int height, ref string value, ref string strerrmsg)
        {
            value = "";
            return true;
        }

        public bool dbcsExtractSecondaryData(ref int datalocation, ref int left, ref int top, ref int width, ref int height, ref string value, ref string strerrmsg)
        {
            value = "";
            return true;
        }

        public void dbcsFloatingTextSearch(ref string caption, ref int datalocation, ref int left, ref int top, ref int width, ref int height,
            ref string strfoundtext, ref int ifoundleft, ref int ifoundtop, ref int ifoundwidth, ref int ifoundheight, ref string strerrmsg)
        {
            strfoundtext = "";
            ifoundleft = ifoundtop = ifoundwidth = ifoundheight = 0;
        }

        public bool dbcsExtractOCRRegionsLineLevel(ref bool breextractrequired, ref string strerrmsg)
        {
            breextractrequired = false;
            return true;
        }

        public void dbcsCandidatesSearch()
        {
            Init("cg");
            Init("cd");
        }

        public bool dbcsProcessOCRData(ref string strerrmsg) { return true; }
        public bool dbcsDbFormValidationScript(ref string strerrmsg) { return true; }
        public void dbcsFilterDocument() { }
        public void dbcsAuditTemplateDelete() { }

        public int COMGetDocumentDataInt(int item) { return N("doc", item); }
        public string COMGetDocumentDataString(int item) { return S("doc", item); }
        public void COMSetDocumentDataInt(int item, int value) { Put(value, "doc", item); }
        public void COMSetDocumentDataString(int item, string value) { Put(value, "doc", item); }

        public string COMGetQueueEntryDataString(int item) { return S("qe", item); }
        public int COMGetQueueEntryDataInt(int item) { return N("qe", item); }
        public bool COMGetQueueEntryDataBool(int item) { return V("qe", item) as bool? ?? false; }
        public DateTime COMGetQueueEntryDataDate(int item) { return V("qe", item) as DateTime? ?? DateTime.MinValue; }
        public void COMSetQueueEntryDataString(int item, string value) { Put(value, "qe", item); }
        public void COMSetQueueEntryDataInt(int item, int value) { Put(value, "qe", item); }
        public void COMSetQueueEntryDataBool(int item, bool value) { Put(value, "qe", item); }

        public int COMGetNumTags() { return Count("tag"); }
        public string COMGetTagDataString(int idx, int item) { return S("tag", idx, item); }
        public int COMGetTagDataInt(int idx, int item) { return N("tag", idx, item); }
        public void COMSetTagDataString(int idx, int item, string value) { Put(value, "tag", idx, item); }
        public void COMSetTagDataInt(int idx, int item, int value) { Put(value, "tag", idx, item); }
        public void COMInitTagOptionItems(int idx) { Init("to", idx); }
        public void COMAddTagOptionItemData(int tagidx, string name, string value) { Append("to", new object[] { name, value }, tagidx); }
        public int COMGetNumTagOptionItems(int idx) { return Count("to", idx); }

        public void COMGetTagOptionItemData(int tagidx, int i, ref string name, ref string value)
        {
            name = S("to", tagidx, i, 1);
            value = S("to", tagidx, i, 2);
        }

        public void COMInitDocPseudos() { Init("dp"); }
        public void COMCreateDocPseudoData() { Add("dp"); }
        public int COMGetNumDocPseudos() { return Count("dp"); }
        public string COMGetDocPseuodoDataString(int idx, int item) { return S("dp", idx, item); }
        public int COMGetDocPseuodoDataInt(int idx, int item) { return N("dp", idx, item); }
        public void COMSetDocPseuodoDataString(int idx, int item, string value) { Put(value, "dp", idx, item); }
        public void COMSetDocPseuodoDataInt(int idx, int item, int value) { Put(value, "dp", idx, item); }

        public void COMInitDocLinePseudos() { Init("dlp"); }
        public void COMCreateDocLinePseudoData() { Add("dlp"); }
        public int COMGetNumDocLinePseudos() { return Count("dlp"); }
        public string COMGetDocLinePseuodoDataString(int idx, int item) { return S("dlp", idx, item); }
        public int COMGetDocLinePseuodoDataInt(int idx, int item) { return N("dlp", idx, item); }
        public void COMSetDocLinePseuodoDataString(int idx, int item, string value) { Put(value, "dlp", idx, item); }
        public void COMSetDocLinePseuodoDataInt(int idx, int item, int value) { Put(value, "dlp", idx, item); }

        public void COMInitDocDocEndMarks() { Init("dem"); }
        public void COMCreateDocDocEndMarks() { Add("dem"); }
        public int COMGetNumDocDocEndMarks() { return Count("dem"); }
        public string COMGetDocDocEndMarkDataString(int idx, int item) { return S("dem", idx, item); }
        public int COMGetDocDocEndMarkDataInt(int idx, int item) { return N("dem", idx, item); }
        public void COMSetDocDocEndMarkDataString(int idx, int item, string value) { Put(value, "dem", idx, item); }
        public void COMSetDocDocEndMarkDataInt(int idx, int item, int value) { Put(value, "dem", idx, item); }

        public void COMSetDocumentLineHeaders(string[] lineheadersdata) { Put(lineheadersdata, "dlh"); }

        // Ten strings a header.
        public int COMGetDocumentLineHeaders(ref Array results)
        {
            string[] headers = V("dlh") as string[] ?? new string[0];
            results = headers;
            return headers.Length / 10;
        }

        public int COMGetNumPages() { return Count("pg"); }

        public bool COMGetPageData(int page, ref string frontname, ref int frontpos, ref int frontrotation, ref string backname,
            ref int backpos, ref int backrotation)
        {
            frontname = S("pg", page, 1);
            frontpos = N("pg", page, 2);
            frontrotation = N("pg", page, 3);
            backname = S("pg", page, 4);
            backpos = N("pg", page, 5);
            backrotation = N("pg", page, 6);
            return page >= 1 && page <= Count("pg");
        }

        public int COMGetNumCandidateGroups() { return Count("cg"); }
        public string COMGetCandidateGroupsDataString(int idx, int item) { return S("cg", idx, item); }
        public int COMGetNumGroupCandidates(int idx) { return Count("cd", idx); }
        public string COMGetCandidateDataString(int idx, int idx2, int item) { return S("cd", idx, idx2, item); }
        public int COMGetCandidateDataInt(int idx, int idx2, int item) { return N("cd", idx, idx2, item); }

        #endregion

        #region Line data

        public void COMInitLineData()
        {
            Init("ld");
            Init("li");
        }

        public void COMCreateLineData() { Add("ld"); }
        public string COMGetLineDataRootString(int idx, int item) { return S("ld", idx, item); }
        public int COMGetLineDataRootInt(int idx, int item) { return N("ld", idx, item); }
        public void COMSetLineDataRootString(int idx, int item, string value) { Put(value, "ld", idx, item); }
        public void COMSetLineDataRootInt(int idx, int item, int value) { Put(value, "ld", idx, item); }
        public string COMGetLineItemDataString(int idx, int idx2, int item) { return S("li", idx, idx2, item); }
        public int COMGetLineItemDataInt(int idx, int idx2, int item) { return N("li", idx, idx2, item); }
        public void COMSetLineItemDataString(int idx, int idx2, int item, string value) { Cell(value, idx, idx2, item); }
        public void COMSetLineItemDataInt(int idx, int idx2, int item, int value) { Cell(value, idx, idx2, item); }
        public int COMGetNumLineItemOptionItems(int idx, int idx2) { return Count("lo", idx, idx2); }

        public void COMGetLineItemOptionData(int rowidx, int colidx, int optionidx, ref string name, ref string value)
        {
            name = S("lo", rowidx, colidx, optionidx, 1);
            value = S("lo", rowidx, colidx, optionidx, 2);
        }

        // A line cell's item; the row's cell count follows the highest cell set.
        private void Cell(object value, int row, int col, int item)
        {
            Put(value, "li", row, col, item);
            if (col > Count("li", row)) Put(col, "#li", row);
        }

        // Rows from the packed arrays DbCaptureLib sends: per row one string of cells for names,
        // values, statuses and status messages (cells joined by form feeds), then the row's state,
        // message, location and coordinates. Row items: 1 state, 2 message, 3 location, 4-7 left, top,
        // width, height; cell items: 1 name, 2 value, 3-6 left, top, width, height, 7 flags, 8 data
        // type, 9 status, 10 status message, 11 entry type.
        public void COMSetLineRows(ref Array names, ref Array values, ref Array statuses, ref Array statusmessages, ref Array states,
            ref Array statemessages, ref Array locations, ref Array lefts, ref Array tops, ref Array widths, ref Array heights)
        {
            COMInitLineData();
            Array[] cells = { names, values, statuses, statusmessages };
            int[] cellitems = { 1, 2, 9, 10 };
            Array[] rowdata = { states, statemessages, locations, lefts, tops, widths, heights };
            for (int i = 0; i < names.Length; i++)
            {
                int row = Add("ld");
                for (int k = 0; k < rowdata.Length; k++) Put(rowdata[k].GetValue(i), "ld", row, k + 1);
                for (int k = 0; k < cells.Length; k++)
                {
                    string[] parts = Convert.ToString(cells[k].GetValue(i)).Split('\f');
                    for (int col = 0; names.GetValue(i) != null && col < parts.Length; col++) Cell(parts[col], row, col + 1, cellitems[k]);
                }
            }
        }

        // The rows back in the same packing, each array with an empty last element; no cell has
        // option items (min index -1).
        public void COMGetLineRows(ref Array names, ref Array values, ref Array statuses, ref Array statusmessages, ref Array lefts,
            ref Array tops, ref Array widths, ref Array heights, ref Array extras, ref Array types, ref Array optionminindexes,
            ref Array optionmaxindexes, ref Array optionnames, ref Array optionvalues, ref Array rowstatuses, ref Array rowmessages,
            ref Array rowlocations, ref Array rowlefts, ref Array rowtops, ref Array rowwidths, ref Array rowheights)
        {
            int rows = Count("ld");
            int[] cellitems = { 1, 2, 9, 10, 3, 4, 5, 6, 0, 11, -1, -1 };
            string[][] packed = cellitems.Select(item => Enumerable.Range(1, rows + 1).Select(row => row > rows ? ""
                : string.Join("\f", Enumerable.Range(1, Count("li", row)).Select(col => item < 0 ? "-1" : item == 0 ? "" : S("li", row, col, item)))).ToArray()).ToArray();
            int[][] rowints = new[] { 1, 3, 4, 5, 6, 7 }.Select(item => Enumerable.Range(1, rows + 1).Select(row => N("ld", row, item)).ToArray()).ToArray();
            names = packed[0]; values = packed[1]; statuses = packed[2]; statusmessages = packed[3];
            lefts = packed[4]; tops = packed[5]; widths = packed[6]; heights = packed[7];
            extras = packed[8]; types = packed[9]; optionminindexes = packed[10]; optionmaxindexes = packed[11];
            optionnames = new string[0];
            optionvalues = new string[0];
            rowmessages = Enumerable.Range(1, rows + 1).Select(row => S("ld", row, 2)).ToArray();
            rowstatuses = rowints[0]; rowlocations = rowints[1]; rowlefts = rowints[2];
            rowtops = rowints[3]; rowwidths = rowints[4]; rowheights = rowints[5];
        }

        // No entry row is ever given to this engine: every array comes back empty.
        public void COMGetLineEntryRow(ref Array names, ref Array values, ref Array statuses, ref Array statusmessages, ref Array lefts,
            ref Array tops, ref Array widths, ref Array heights, ref Array extras, ref Array types, ref Array optionminindexes,
            ref Array optionmaxindexes, ref Array optionnames, ref Array optionvalues, ref Array rowstatuses, ref Array rowmessages,
            ref Array rowlocations, ref Array rowlefts, ref Array rowtops, ref Array rowwidths, ref Array rowheights)
        {
            names = values = statuses = statusmessages = lefts = tops = widths = heights = extras = types = new string[0];
            optionminindexes = optionmaxindexes = optionnames = optionvalues = rowmessages = new string[0];
            rowstatuses = rowlocations = rowlefts = rowtops = rowwidths = rowheights = new int[0];
        }

        #endregion

        #region The template

        public string COMGetTemplateDataString(int item) { return S("tpl", item); }
        public int COMGetTemplateDataInt(int item) { return N("tpl", item); }
        public void COMSetTemplateDataString(int item, string value) { Put(value, "tpl", item); }
        public void COMSetTemplateDataInt(int item, int value) { Put(value, "tpl", item); }

        public void COMInitExtractions()
        {
            Init("ex");
            Init("exz");
            Init("exa");
        }

        public void COMCreateExtraction() { Add("ex"); }
        public int COMGetNumExtractions() { return Count("ex"); }
        public string COMGetExtractString(int idx, int item) { return S("ex", idx, item); }
        public int COMGetExtractInt(int idx, int item) { return N("ex", idx, item); }
        public void COMSetExtractString(int idx, int item, string value) { Put(value, "ex", idx, item); }
        public void COMSetExtractInt(int idx, int item, int value) { Put(value, "ex", idx, item); }

        public void COMSetExtractZoneData(int idx, string left, string top, string width, string height)
        {
            Put(new[] { left, top, width, height }, "exz", idx);
        }

        // False when the extraction has no zone.
        public bool COMGetExtractZoneData(int idx, ref string left, ref string top, ref string width, ref string height)
        {
            return Zone("exz", idx, ref left, ref top, ref width, ref height);
        }

        private bool Zone(string kind, int idx, ref string left, ref string top, ref string width, ref string height)
        {
            string[] zone = V(kind, idx) as string[];
            if (zone == null) return false;
            left = zone[0];
            top = zone[1];
            width = zone[2];
            height = zone[3];
            return true;
        }

        public void COMSetExtractAnchorData(int idx, string name, int xoffset, int yoffset)
        {
            Put(new object[] { name, xoffset, yoffset }, "exa", idx);
        }

        // False when the extraction has no anchor.
        public bool COMGetExtractAnchorData(int idx, ref string name, ref int xoffset, ref int yoffset)
        {
            return Anchor(V("exa", idx) as object[], ref name, ref xoffset, ref yoffset);
        }

        private static bool Anchor(object[] anchor, ref string name, ref int xoffset, ref int yoffset)
        {
            if (anchor == null) return false;
            name = (string)anchor[0];
            xoffset = (int)anchor[1];
            yoffset = (int)anchor[2];
            return true;
        }

        public void COMInitTemplatePseudos()
        {
            Init("tp");
            Init("tpz");
        }

        public void COMCreateTemplatePseudo() { Add("tp"); }
        public int COMGetNumTemplatePseudos() { return Count("tp"); }
        public string COMGetTemplatePseudoString(int idx, int item) { return S("tp", idx, item); }
        public int COMGetTemplatePseudoInt(int idx, int item) { return N("tp", idx, item); }
        public void COMSetTemplatePseudoString(int idx, int item, string value) { Put(value, "tp", idx, item); }
        public void COMSetTemplatePseudoInt(int idx, int item, int value) { Put(value, "tp", idx, item); }

        public void COMSetTemplatePseudoZoneData(int idx, string left, string top, string width, string height)
        {
            Put(new[] { left, top, width, height }, "tpz", idx);
        }

        public bool COMGetTemplatePseudoZoneData(int idx, ref string left, ref string top, ref string width, ref string height)
        {
            return Zone("tpz", idx, ref left, ref top, ref width, ref height);
        }

        public void COMInitLineDataRules() { Init("ldr"); }
        public void COMAddLineDataRuleData(string propagatefrom, string propagateto, string propagaterows) { Append("ldr", new object[] { propagatefrom, propagateto, propagaterows }); }
        public int COMGetNumLineDataRules() { return Count("ldr"); }

        public void COMGetLineDataRuleData(int idx, ref string propagatefrom, ref string propagateto, ref string propagaterows)
        {
            propagatefrom = S("ldr", idx, 1);
            propagateto = S("ldr", idx, 2);
            propagaterows = S("ldr", idx, 3);
        }

        public void COMInitLineDataConditions() { Init("ldc"); }
        public void COMInitLineDataEndConditions() { Init("lde"); }
        public void COMInitLineDataRptConditions() { Init("ldp"); }
        public void COMAddLineDataCondition(string name, string operation, string value) { Append("ldc", new object[] { name, operation, value }); }
        public void COMAddLineDataEndCondition(string name, string operation, string value) { Append("lde", new object[] { name, operation, value }); }
        public void COMAddLineDataRptCondition(string name, string operation, string value) { Append("ldp", new object[] { name, operation, value }); }
        public int COMGetNumLineDataConditions() { return Count("ldc"); }
        public int COMGetNumLineDataEndConditions() { return Count("lde"); }
        public int COMGetNumLineDataRptConditions() { return Count("ldp"); }
        public void COMGetLineDataCondition(int idx, ref string name, ref string operation, ref string value) { Condition("ldc", idx, ref name, ref operation, ref value); }
        public void COMGetLineDataEndCondition(int idx, ref string name, ref string operation, ref string value) { Condition("lde", idx, ref name, ref operation, ref value); }
        public void COMGetLineDataRptCondition(int idx, ref string name, ref string operation, ref string value) { Condition("ldp", idx, ref name, ref operation, ref value); }

        private void Condition(string kind, int idx, ref string name, ref string operation, ref string value)
        {
            name = S(kind, idx, 1);
            operation = S(kind, idx, 2);
            value = S(kind, idx, 3);
        }

        public void COMInitTemplateDocEndMarks() { Init("tdm"); }
        public void COMAddTemplateDocEndMark(string name, int xoffset, int yoffset) { Append("tdm", new object[] { name, xoffset, yoffset }); }
        public int COMGetNumTemplateDocEndMarks() { return Count("tdm"); }

        public void COMGetTemplateDocEndMarks(int idx, ref string name, ref int xoffset, ref int yoffset)
        {
            name = S("tdm", idx, 1);
            xoffset = N("tdm", idx, 2);
            yoffset = N("tdm", idx, 3);
        }

        public void COMInitTableExtractions()
        {
            Init("te");
            Init("tec");
            Init("tea");
        }

        public void COMCreateTableExtraction() { Add("te"); }
        public int COMGetNumTableExtractions() { return Count("te"); }
        public int COMGetTableExtractInt(int idx, int item) { return N("te", idx, item); }
        public void COMSetTableExtractInt(int idx, int item, int value) { Put(value, "te", idx, item); }
        public void COMInitTableExtractColumns(int idx) { Init("tec", idx); }
        public void COMAddTableExtractColumn(int tableidx, string name, int left, int width) { Append("tec", new object[] { name, left, width }, tableidx); }
        public int COMGetNumTableExtractColumns(int idx) { return Count("tec", idx); }

        public void COMGetTableExtractColumn(int tableidx, int colidx, ref string name, ref int left, ref int width)
        {
            name = S("tec", tableidx, colidx, 1);
            left = N("tec", tableidx, colidx, 2);
            width = N("tec", tableidx, colidx, 3);
        }

        public void COMSetTableExtractAnchorData(int tableidx, int anchoridx, string name, int xoffset, int yoffset)
        {
            Put(new object[] { name, xoffset, yoffset }, "tea", tableidx, anchoridx);
        }

        // False when the table has no such anchor.
        public bool COMGetTableExtractAnchorData(int tableidx, int anchoridx, ref string name, ref int xoffset, ref int yoffset)
        {
            return Anchor(V("tea", tableidx, anchoridx) as object[], ref name, ref xoffset, ref yoffset);
        }

        #endregion
    }
}
