/*
 * Profile loads a profile file into its fields and lists (Read), saves them back (Write), and
 * flattens part of them into the string array sent to the client (GetDataForClient). Read splits
 * each line at its first colon into a key and a value, cuts the value at tabs, and passes the
 * pieces through Item and Number so that short or non-numeric entries become "" or 0.
 * Field.FromValues uses those same two helpers. Write goes through Add, which turns tabs and line
 * breaks into spaces so that every entry stays one line Read can split again. Read must come
 * before the getters mean anything; a Profile built in code starts with empty strings, zeros and
 * empty lists.
 */
namespace DbCapCommon {
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// A capture profile, kept in &lt;ProfileDir&gt;\&lt;name&gt;.dbcp. The file holds one
    /// KEY:value line per setting, the TEMPLATEDIR line first (CompressTemplates reads it), then
    /// one line per field, pseudo field, line header, user, dbc state and reason, with the values
    /// of an entry separated by tabs. The name is the file's name.
    /// </summary>
    public class Profile {
        /// <summary>
        /// These are the values stored as an int in OutputPagesText; the property does not check
        /// the range.
        /// </summary>
        public enum OutputPagesTextStates {
            eOFF = 0,
            eON = 1,
        }

        /// <summary>
        /// The name is set from the file name by Read and never written as a line, so renaming the
        /// file renames the profile.
        /// </summary>
        private string m_name = "";
        private string m_displayname = "";
        private string m_templatedir = "";
        private string m_version = "";
        private string m_templateconfig = "";
        private string m_validatescript = "";
        private string m_exportscript = "";
        private string m_deletescript = "";
        private string m_rejectscript = "";
        private string m_onentryscript = "";
        private int m_internalvalidatelevel;
        private int m_flattenduplex;
        private int m_ocrallpages;
        private int m_linelevel;
        private int m_docendmarkinclusive;
        private int m_docendmarksidemode;
        private int m_expectedattachments;
        private string m_linedatarowspacemax = "";
        private string m_linedataentityspacemax = "";
        private int m_deleteprompt;
        private int m_invalidstate;
        private int m_ocrenabled;
        private int m_linelevelenabled;
        private int m_outputpagestext;
        private string m_templatedetectpages = "";
        /// <summary>
        /// The lists are created once and cleared by Read, so a reread does not add a second copy
        /// of each entry. Assigning a list through a setter replaces it outright.
        /// </summary>
        private List<Field> m_fields = new List<Field>();
        private List<Field> m_pseudofields = new List<Field>();
        private List<LineHeader> m_lineheaders = new List<LineHeader>();
        private List<string> m_usersallowed = new List<string>();
        private List<dbcState> m_dbcstates = new List<dbcState>();
        private List<string> m_onholdreasons = new List<string>();
        private List<string> m_deletereasons = new List<string>();

        public string Name { get { return m_name; } set { m_name = value; } }
        public string DisplayName { get { return m_displayname; } set { m_displayname = value; } }
        public string TemplateDir { get { return m_templatedir; } set { m_templatedir = value; } }
        public string Version { get { return m_version; } set { m_version = value; } }
        public string TemplateConfig { get { return m_templateconfig; } set { m_templateconfig = value; } }
        public string ValidateScript { get { return m_validatescript; } set { m_validatescript = value; } }
        public string ExportScript { get { return m_exportscript; } set { m_exportscript = value; } }
        public string DeleteScript { get { return m_deletescript; } set { m_deletescript = value; } }
        public string RejectScript { get { return m_rejectscript; } set { m_rejectscript = value; } }
        public string OnEntryScript { get { return m_onentryscript; } set { m_onentryscript = value; } }
        public int InternalValidateLevel { get { return m_internalvalidatelevel; } set { m_internalvalidatelevel = value; } }
        public int FlattenDuplex { get { return m_flattenduplex; } set { m_flattenduplex = value; } }
        public int OCRAllPages { get { return m_ocrallpages; } set { m_ocrallpages = value; } }
        public int LineLevel { get { return m_linelevel; } set { m_linelevel = value; } }
        public int DocEndMarkInclusive { get { return m_docendmarkinclusive; } set { m_docendmarkinclusive = value; } }
        public int DocEndMarkSideMode { get { return m_docendmarksidemode; } set { m_docendmarksidemode = value; } }
        public int ExpectedAttachments { get { return m_expectedattachments; } set { m_expectedattachments = value; } }
        public string LineDataRowSpaceMax { get { return m_linedatarowspacemax; } set { m_linedatarowspacemax = value; } }
        public string LineDataEntitySpaceMax { get { return m_linedataentityspacemax; } set { m_linedataentityspacemax = value; } }
        public int DeletePrompt { get { return m_deleteprompt; } set { m_deleteprompt = value; } }
        public int InvalidState { get { return m_invalidstate; } set { m_invalidstate = value; } }
        public int OCREnabled { get { return m_ocrenabled; } set { m_ocrenabled = value; } }
        public int LineLevelEnabled { get { return m_linelevelenabled; } set { m_linelevelenabled = value; } }
        /// <summary>
        /// An OutputPagesTextStates value: eON writes the text of every page.
        /// </summary>
        public int OutputPagesText { get { return m_outputpagestext; } set { m_outputpagestext = value; } }
        /// <summary>
        /// The page range keyword for template detection (FRONT, BACK, FRONT_BACK_MID ...).
        /// </summary>
        public string TemplateDetectPages { get { return m_templatedetectpages; } set { m_templatedetectpages = value; } }
        public List<Field> Fields { get { return m_fields; } set { m_fields = value; } }
        public List<Field> PseudoFields { get { return m_pseudofields; } set { m_pseudofields = value; } }
        public List<LineHeader> LineHeaders { get { return m_lineheaders; } set { m_lineheaders = value; } }
        public List<string> UsersAllowed { get { return m_usersallowed; } set { m_usersallowed = value; } }
        public List<dbcState> DbcStates { get { return m_dbcstates; } set { m_dbcstates = value; } }
        public List<string> OnHoldReasons { get { return m_onholdreasons; } set { m_onholdreasons = value; } }
        public List<string> DeleteReasons { get { return m_deletereasons; } set { m_deletereasons = value; } }

        /// <summary>
        /// Returns the line header of that name (any case) and its index, or null and -1.
        /// </summary>
        public LineHeader FindLineHeader(string name, ref int idx) {
            // The match ignores case because both sides are upper-cased, and the first match wins
            // if names repeat. For example, looking up "qty" in the list [Item, QTY] returns QTY
            // with idx 1. A null name throws NullReferenceException.
            for(int i = 0; i < m_lineheaders.Count; i++) {
                if(m_lineheaders[i].Name.ToUpper() == name.ToUpper()) {
                    idx = i;
                    return m_lineheaders[i];
                }
            }
            idx = -1;
            return null;
        }

        /// <summary>
        /// The profile as the client reads it (admProfile.SetData): name, display name, the field
        /// count and each field's name and display name, the state count and each state's number
        /// and two messages, then the on-hold and the delete reasons, each list after its count.
        /// The reasons are always sent, as this server is past version 109.
        /// </summary>
        public string[] GetDataForClient(int clientversion) {
            // For example, profile "Inv" with display name "Invoices", two fields, one state, no
            // on-hold reasons and one delete reason gives 14 items. They are "Inv", "Invoices",
            // "2", two name/display pairs, "1", the state number and its two messages, "0", "1"
            // and the delete reason. The client has to read the counts to find where each list
            // ends.
            List<string> data = new List<string>();
            data.Add(m_name);
            data.Add(m_displayname);
            data.Add(m_fields.Count.ToString());
            foreach(Field objfield in m_fields) {
                data.Add(objfield.Name);
                data.Add(objfield.DisplayName);
            }
            data.Add(m_dbcstates.Count.ToString());
            foreach(dbcState objstate in m_dbcstates) {
                data.Add(objstate.State.ToString());
                data.Add(objstate.TbcDisplayMessage);
                data.Add(objstate.OnHoldDisplayMessage);
            }
            data.Add(m_onholdreasons.Count.ToString());
            data.AddRange(m_onholdreasons);
            data.Add(m_deletereasons.Count.ToString());
            data.AddRange(m_deletereasons);
            return data.ToArray();
        }

        /// <summary>
        /// The selected profile goes to the same client reader, so it has the same layout.
        /// </summary>
        public string[] GetData(int clientversion) {
            // GetData returns exactly GetDataForClient's array, so a change to that layout reaches
            // both callers.
            return GetDataForClient(clientversion);
        }

        public bool Read(string filename, ref string strerrmsg) {
            string[] lines;
            try {
                // On a read failure the method returns before touching any field, so the object
                // keeps its earlier contents.
                lines = File.ReadAllLines(filename);
            }
            catch(Exception ex) {
                strerrmsg = "Profile read error. " + ex.Message;
                return false;
            }
            // LastIndexOfAny returns -1 when there is no separator, and +1 then starts at 0, so a
            // bare file name is used whole. For example, "C:\P\Inv.dbcp" gives "Inv.dbcp".
            string strfile = filename.Substring(filename.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            // The extension is dropped only when the last dot is past the first character, so
            // "Inv.dbcp" gives "Inv" while ".dbcp" stays ".dbcp".
            m_name = strfile.LastIndexOf('.') > 0 ? strfile.Substring(0, strfile.LastIndexOf('.')) : strfile;
            // Only the lists are cleared here. Scalar settings keep their earlier values when the
            // new file lacks their keys.
            m_fields.Clear();
            m_pseudofields.Clear();
            m_lineheaders.Clear();
            m_usersallowed.Clear();
            m_dbcstates.Clear();
            m_onholdreasons.Clear();
            m_deletereasons.Clear();
            foreach(string strline in lines) {
                // Lines with no colon, or with the colon first, are skipped. Only the first colon
                // splits, so a value may contain colons: for example, "TEMPLATEDIR:C:\tpl" gives
                // key TEMPLATEDIR and value "C:\tpl".
                int pos = strline.IndexOf(':');
                if(pos <= 0) {
                    continue;
                }
                string value = strline.Substring(pos + 1);
                // The split is done for every line, but plain string settings take the whole value
                // instead. Write has already turned their tabs into spaces.
                string[] v = value.Split('\t');
                // Keys match in any case. An unknown key matches no case and the line is ignored.
                // A repeated scalar key ends with the last value read, while list keys append one
                // entry per line.
                switch(strline.Substring(0, pos).ToUpper()) {
                    case "TEMPLATEDIR": m_templatedir = value; break;
                    case "DISPLAYNAME": m_displayname = value; break;
                    case "VERSION": m_version = value; break;
                    case "TEMPLATECONFIG": m_templateconfig = value; break;
                    case "VALIDATESCRIPT": m_validatescript = value; break;
                    case "EXPORTSCRIPT": m_exportscript = value; break;
                    case "DELETESCRIPT": m_deletescript = value; break;
                    case "REJECTSCRIPT": m_rejectscript = value; break;
                    case "ONENTRYSCRIPT": m_onentryscript = value; break;
                    // Numeric settings take only the first tab-separated piece. For example, "5"
                    // gives 5, while "abc" or "" gives 0.
                    case "INTERNALVALIDATELEVEL": m_internalvalidatelevel = Number(v, 0); break;
                    case "FLATTENDUPLEX": m_flattenduplex = Number(v, 0); break;
                    case "OCRALLPAGES": m_ocrallpages = Number(v, 0); break;
                    case "LINELEVEL": m_linelevel = Number(v, 0); break;
                    case "DOCENDMARKINCLUSIVE": m_docendmarkinclusive = Number(v, 0); break;
                    case "DOCENDMARKSIDEMODE": m_docendmarksidemode = Number(v, 0); break;
                    case "EXPECTEDATTACHMENTS": m_expectedattachments = Number(v, 0); break;
                    case "LINEDATAROWSPACEMAX": m_linedatarowspacemax = value; break;
                    case "LINEDATAENTITYSPACEMAX": m_linedataentityspacemax = value; break;
                    case "DELETEPROMPT": m_deleteprompt = Number(v, 0); break;
                    case "INVALIDSTATE": m_invalidstate = Number(v, 0); break;
                    case "OCRENABLED": m_ocrenabled = Number(v, 0); break;
                    case "LINELEVELENABLED": m_linelevelenabled = Number(v, 0); break;
                    case "OUTPUTPAGESTEXT": m_outputpagestext = Number(v, 0); break;
                    case "TEMPLATEDETECTPAGES": m_templatedetectpages = value; break;
                    // Fields and pseudo fields share one layout and differ only by key, and they
                    // keep their order in the file.
                    case "FIELD": m_fields.Add(Field.FromValues(v)); break;
                    case "PSEUDOFIELD": m_pseudofields.Add(Field.FromValues(v)); break;
                    case "LINEHEADER":
                        LineHeader objheader = new LineHeader();
                        // The line header slots are read in the same order as the LINEHEADER line
                        // that Write builds. The two must change together.
                        objheader.Name = Item(v, 0);
                        objheader.DisplayName = Item(v, 1);
                        objheader.DataType = Number(v, 2);
                        objheader.Flags = Number(v, 3);
                        objheader.InternalValidationLevel = Number(v, 4);
                        objheader.Hidden = Number(v, 5);
                        objheader.ReadOnlyData = Number(v, 6);
                        objheader.Pattern = Item(v, 7);
                        objheader.PatternMode = Number(v, 8);
                        objheader.PatternAllowOverride = Number(v, 9);
                        m_lineheaders.Add(objheader);
                        break;
                    // A USER or reason line keeps its whole value, tabs included, as one entry.
                    case "USER": m_usersallowed.Add(value); break;
                    case "DBCSTATE":
                        dbcState objstate = new dbcState();
                        // A state line holds the number, then the two display messages; missing
                        // messages read as "".
                        objstate.State = Number(v, 0);
                        objstate.TbcDisplayMessage = Item(v, 1);
                        objstate.OnHoldDisplayMessage = Item(v, 2);
                        m_dbcstates.Add(objstate);
                        break;
                    case "ONHOLDREASON": m_onholdreasons.Add(value); break;
                    case "DELETEREASON": m_deletereasons.Add(value); break;
                }
            }
            return true;
        }

        /// <summary>
        /// Overwrites the file. Tabs and line breaks inside a value are written as spaces, as
        /// each entry is one line of tab-separated values.
        /// </summary>
        public bool Write(string filename, ref string strerrmsg) {
            List<string> lines = new List<string>();
            // TEMPLATEDIR is written first because CompressTemplates reads it from that position.
            // The setting order after it does not matter to Read.
            Add(lines, "TEMPLATEDIR", m_templatedir);
            Add(lines, "DISPLAYNAME", m_displayname);
            Add(lines, "VERSION", m_version);
            Add(lines, "TEMPLATECONFIG", m_templateconfig);
            Add(lines, "VALIDATESCRIPT", m_validatescript);
            Add(lines, "EXPORTSCRIPT", m_exportscript);
            Add(lines, "DELETESCRIPT", m_deletescript);
            Add(lines, "REJECTSCRIPT", m_rejectscript);
            Add(lines, "ONENTRYSCRIPT", m_onentryscript);
            Add(lines, "INTERNALVALIDATELEVEL", m_internalvalidatelevel.ToString());
            Add(lines, "FLATTENDUPLEX", m_flattenduplex.ToString());
            Add(lines, "OCRALLPAGES", m_ocrallpages.ToString());
            Add(lines, "LINELEVEL", m_linelevel.ToString());
            Add(lines, "DOCENDMARKINCLUSIVE", m_docendmarkinclusive.ToString());
            Add(lines, "DOCENDMARKSIDEMODE", m_docendmarksidemode.ToString());
            Add(lines, "EXPECTEDATTACHMENTS", m_expectedattachments.ToString());
            Add(lines, "LINEDATAROWSPACEMAX", m_linedatarowspacemax);
            Add(lines, "LINEDATAENTITYSPACEMAX", m_linedataentityspacemax);
            Add(lines, "DELETEPROMPT", m_deleteprompt.ToString());
            Add(lines, "INVALIDSTATE", m_invalidstate.ToString());
            Add(lines, "OCRENABLED", m_ocrenabled.ToString());
            Add(lines, "LINELEVELENABLED", m_linelevelenabled.ToString());
            Add(lines, "OUTPUTPAGESTEXT", m_outputpagestext.ToString());
            Add(lines, "TEMPLATEDETECTPAGES", m_templatedetectpages);
            // The lists follow the settings. Each list keeps its in-memory order, and Read appends
            // in file order, so a write and reread keeps every list's order.
            foreach(Field objfield in m_fields) {
                Add(lines, "FIELD", objfield.ToValues());
            }
            foreach(Field objfield in m_pseudofields) {
                Add(lines, "PSEUDOFIELD", objfield.ToValues());
            }
            foreach(LineHeader h in m_lineheaders) {
                Add(lines, "LINEHEADER", h.Name, h.DisplayName, h.DataType.ToString(), h.Flags.ToString(),
                    h.InternalValidationLevel.ToString(), h.Hidden.ToString(), h.ReadOnlyData.ToString(), h.Pattern,
                    h.PatternMode.ToString(), h.PatternAllowOverride.ToString());
            }
            foreach(string struser in m_usersallowed) {
                Add(lines, "USER", struser);
            }
            foreach(dbcState s in m_dbcstates) {
                Add(lines, "DBCSTATE", s.State.ToString(), s.TbcDisplayMessage, s.OnHoldDisplayMessage);
            }
            foreach(string strreason in m_onholdreasons) {
                Add(lines, "ONHOLDREASON", strreason);
            }
            foreach(string strreason in m_deletereasons) {
                Add(lines, "DELETEREASON", strreason);
            }
            try {
                // WriteAllLines creates the file or replaces all of its earlier contents.
                File.WriteAllLines(filename, lines.ToArray());
            }
            catch(Exception ex) {
                strerrmsg = "Profile write error. " + ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The values array is changed in place. Callers pass either a params array built for the
        /// call or the fresh array from Field.ToValues, so no stored data is changed. Null becomes
        /// "". For example, a user "a\tb" is written as "USER:a b" and reads back as "a b".
        /// </summary>
        private static void Add(List<string> lines, string key, params string[] values) {
            for(int i = 0; i < values.Length; i++) {
                values[i] = (values[i] ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
            }
            lines.Add(key + ":" + string.Join("\t", values));
        }

        internal static string Item(string[] values, int idx) {
            // Reads past the end give "", which is how lines written with fewer slots still load.
            return idx < values.Length ? values[idx] : "";
        }

        internal static int Number(string[] values, int idx) {
            int n = 0;
            // TryParse leaves n at 0 when it fails, so "", "x" and out-of-range input such as
            // "99999999999" all give 0.
            int.TryParse(Item(values, idx), out n);
            return n;
        }
    }
}
