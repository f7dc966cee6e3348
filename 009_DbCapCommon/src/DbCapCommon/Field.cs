/*
 * Field holds the thirteen settings of one profile field and converts them to and from the ordered
 * string array that Profile writes as the tab-separated tail of a FIELD or PSEUDOFIELD line.
 * Reading back relies on Profile.Item and Profile.Number, so a short or malformed line still
 * yields a Field. admField is the client-side counterpart: it takes only the name and display name
 * from the flat array that Profile.GetDataForClient builds, advancing an index shared with its
 * caller.
 */
namespace DbCapCommon {
    /// <summary>
    /// A profile field (or pseudo field).
    /// </summary>
    public class Field {
        /// <summary>
        /// The string settings start as "" rather than null, so a new Field writes empty slots
        /// instead of failing.
        /// </summary>
        private string m_name = "";
        private string m_displayname = "";
        private int m_datatype;
        private int m_datalocation;
        private string m_candidate = "";
        private int m_internalvalidatelevel;
        private string m_defaultvalue = "";
        private string m_captionsearch = "";
        private int m_catagory;
        private int m_hidden;
        private string m_pattern = "";
        private int m_patternmode;
        private int m_patternallowoverride;

        public string Name { get { return m_name; } set { m_name = value; } }
        public string DisplayName { get { return m_displayname; } set { m_displayname = value; } }
        public int DataType { get { return m_datatype; } set { m_datatype = value; } }
        public int DataLocation { get { return m_datalocation; } set { m_datalocation = value; } }
        public string Candidate { get { return m_candidate; } set { m_candidate = value; } }
        public int InternalValidateLevel { get { return m_internalvalidatelevel; } set { m_internalvalidatelevel = value; } }
        public string DefaultValue { get { return m_defaultvalue; } set { m_defaultvalue = value; } }
        public string CaptionSearch { get { return m_captionsearch; } set { m_captionsearch = value; } }
        public int Catagory { get { return m_catagory; } set { m_catagory = value; } }
        public int Hidden { get { return m_hidden; } set { m_hidden = value; } }
        public string Pattern { get { return m_pattern; } set { m_pattern = value; } }
        public int Patternmode { get { return m_patternmode; } set { m_patternmode = value; } }
        public int PatternAllowOverride { get { return m_patternallowoverride; } set { m_patternallowoverride = value; } }

        /// <summary>
        /// The values in file order, as Profile writes them on one line.
        /// </summary>
        internal string[] ToValues() {
            // A setting's position in this array is its slot in the file, and FromValues reads the
            // same slots by index. A new setting must be appended at slot 13 on both sides; older
            // lines then simply lack it and read as "" or 0.
            return new string[] { m_name, m_displayname, m_datatype.ToString(), m_datalocation.ToString(), m_candidate,
                m_internalvalidatelevel.ToString(), m_defaultvalue, m_captionsearch, m_catagory.ToString(),
                m_hidden.ToString(), m_pattern, m_patternmode.ToString(), m_patternallowoverride.ToString() };
        }

        /// <summary>
        /// Reads the values written by ToValues; missing or unparsable numbers stay 0.
        /// </summary>
        internal static Field FromValues(string[] v) {
            // Each slot is read by position. For example, a line holding only "Total", "Grand
            // total" and "2" gives DataType 2, with every later string "" and every later number
            // 0.
            Field f = new Field();
            f.Name = Profile.Item(v, 0);
            f.DisplayName = Profile.Item(v, 1);
            f.DataType = Profile.Number(v, 2);
            f.DataLocation = Profile.Number(v, 3);
            f.Candidate = Profile.Item(v, 4);
            f.InternalValidateLevel = Profile.Number(v, 5);
            f.DefaultValue = Profile.Item(v, 6);
            f.CaptionSearch = Profile.Item(v, 7);
            f.Catagory = Profile.Number(v, 8);
            f.Hidden = Profile.Number(v, 9);
            f.Pattern = Profile.Item(v, 10);
            f.Patternmode = Profile.Number(v, 11);
            f.PatternAllowOverride = Profile.Number(v, 12);
            return f;
        }
    }

    /// <summary>
    /// The client's view of a profile field, read from the data Profile.GetDataForClient sends.
    /// </summary>
    public class admField {
        private string m_name = "";
        private string m_displayname = "";

        public string Name { get { return m_name; } set { m_name = value; } }
        public string DisplayName { get { return m_displayname; } set { m_displayname = value; } }

        /// <summary>
        /// Consumes two slots: the name and the display name.
        /// </summary>
        public void SetData(int serverversion, string[] strdata, ref int dataidx) {
            // The read starts at the caller's index and leaves it two further on, so the caller's
            // next reader continues at the right slot. For example, dataidx 3 reads slots 3 and 4
            // and returns with dataidx 5. An array that ends too early throws
            // IndexOutOfRangeException.
            m_name = strdata[dataidx++];
            m_displayname = strdata[dataidx++];
        }
    }
}
