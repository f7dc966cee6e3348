/*
 * TemplateDetectType is a settable record of template-detection settings. These include type,
 * format, display name, location mode, a floating distance, country data, allowed digit counts,
 * delimiters and spaces, and a list of search strings. It holds no logic of its own; every
 * property reads or writes its backing field directly.
 */
namespace DbCapCommon {
    using System.Collections.Generic;

    public class TemplateDetectType {
        private string m_templatetype = "";
        private string m_format = "";
        private string m_displayname = "";
        private int m_locate;
        /// <summary>
        /// New instances start with a floating distance of 100; every other int setting starts at
        /// 0.
        /// </summary>
        private int m_floatingdistanceconst = 100;
        private string m_country = "";

        /// <summary>
        /// The digit range defaults to 5 through 9. Nothing in this class checks that MinDigits
        /// stays at or below MaxDigits.
        /// </summary>
        private int m_mindigits = 5;
        private int m_maxdigits = 9;
        private string m_delimsallowed = "";
        private bool m_spacesallowed;
        private string m_countryformat = "";
        /// <summary>
        /// Starts as an empty list rather than null, but the setter accepts any list, including
        /// null.
        /// </summary>
        private List<string> m_searchstrings = new List<string>();

        public List<string> SearchStrings {
            get { return m_searchstrings; }
            set { m_searchstrings = value; }
        }
        public string TemplateType {
            get { return m_templatetype; }
            set { m_templatetype = value; }
        }
        public string Format {
            get { return m_format; }
            set { m_format = value; }
        }
        public string DisplayName {
            get { return m_displayname; }
            set { m_displayname = value; }
        }
        public int Locate {
            get { return m_locate; }
            set { m_locate = value; }
        }
        public int FloatingDistanceConst {
            get { return m_floatingdistanceconst; }
            set { m_floatingdistanceconst = value; }
        }
        public string Country {
            get { return m_country; }
            set { m_country = value; }
        }
        public int MinDigits {
            get { return m_mindigits; }
            set { m_mindigits = value; }
        }
        public int MaxDigits {
            get { return m_maxdigits; }
            set { m_maxdigits = value; }
        }
        public string DelimsAllowed {
            get { return m_delimsallowed; }
            set { m_delimsallowed = value; }
        }
        public bool SpacesAllowed {
            get { return m_spacesallowed; }
            set { m_spacesallowed = value; }
        }
        public string CountryFormat {
            get { return m_countryformat; }
            set { m_countryformat = value; }
        }
    }
}
