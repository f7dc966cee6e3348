/*
 * LineHeader is a serializable description of one column or line of data: name, display name, data
 * type, visibility and read-only settings, and a pattern with its mode and override setting. The
 * class is a data contract, so only properties marked as data members cross the wire. Copy
 * duplicates every setting into a new instance. OverrideCount measures how far the header departs
 * from its "use default" sentinels.
 */
namespace DbCapCommon {
    using System;
    using System.Runtime.Serialization;

    [DataContract()]
    public class LineHeader {
        private string m_name = "";
        private string m_displayname = "";
        private int m_datatype;
        private int m_flags;
        private int m_hidden;
        private int m_readonlydata;
        /// <summary>
        /// Starts at -100 when built with new. DataContractSerializer does not run field
        /// initializers, so a deserialized instance whose data lacks this member holds 0 instead.
        /// </summary>
        private int m_internalvalidationlevel = -100;
        private string m_pattern = "";
        private int m_patternmode;
        private int m_patternallowoverride;

        [DataMember(IsRequired = false)]
        public string Pattern {
            get { return m_pattern; }
            set { m_pattern = value; }
        }
        /// <summary>
        /// PatternMode has no DataMember attribute, so DataContractSerializer neither writes nor
        /// reads it. Copy still carries it over.
        /// </summary>
        public int PatternMode {
            get { return m_patternmode; }
            set { m_patternmode = value; }
        }
        [DataMember(IsRequired = false)]
        public int PatternAllowOverride {
            get { return m_patternallowoverride; }
            set { m_patternallowoverride = value; }
        }

        [DataMember(IsRequired=false)]
        public int ReadOnlyData {
            get { return m_readonlydata; }
            set { m_readonlydata = value; }
        }

        [DataMember(IsRequired = false)]
        public int InternalValidationLevel {
            get { return m_internalvalidationlevel; }
            set { m_internalvalidationlevel = value; }
        }

        [DataMember(IsRequired = false)]
        public int Hidden {
            get { return m_hidden; }
            set { m_hidden = value; }
        }
       
        [DataMember(IsRequired = false)]
        public string Name {
            get { return m_name; }
            set { m_name = value; }
        }

        [DataMember(IsRequired = false)]
        public string DisplayName {
            get { return m_displayname; }
            set { m_displayname = value; }
        }

        [DataMember(IsRequired = false)]
        public int DataType {
            get { return m_datatype; }
            set { m_datatype = value; }
        }
        /// <summary>
        /// Flags is not a data member either, so it survives Copy but not serialization.
        /// </summary>
        public int Flags {
            get { return m_flags; }
            set { m_flags = value; }
        }

        /// <summary>
        /// Every field is set through its property, including the two that are not serialized. The
        /// copy can be edited without touching this instance's fields.
        /// </summary>
        public LineHeader Copy() {
            LineHeader objlh = new LineHeader();
            objlh.Name = m_name;
            objlh.DisplayName = m_displayname;
            objlh.DataType = m_datatype;
            objlh.Flags = m_flags;
            objlh.Hidden = m_hidden;
            objlh.ReadOnlyData = m_readonlydata;
            objlh.InternalValidationLevel = m_internalvalidationlevel;
            objlh.Pattern = m_pattern;
            objlh.PatternMode = m_patternmode;
            objlh.PatternAllowOverride = m_patternallowoverride;
            return objlh;
        }

        /// <summary>
        /// Returns the number of overridden values
        /// </summary>
        public int OverrideCount() {
            // Each of the three checks adds one when the value differs from its sentinel: -100 for
            // the data type and pattern mode, and the marker string for the pattern. A freshly
            // constructed header has data type 0, mode 0 and pattern "", so it returns 3. It
            // returns 0 only when all three hold their sentinels.
            int overrideCount = 0;
            if(m_datatype != -100) {
                overrideCount++;
            }
            if(m_patternmode != -100) {
                overrideCount++;
            }
            if(m_pattern != "##USE_DEFAULT_PROPERTY##") {
                overrideCount++;
            }
            return overrideCount;
        }
    }
}
