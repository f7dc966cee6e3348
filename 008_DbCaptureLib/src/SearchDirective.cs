/*
 * Holds a set of search criteria, one optional SearchTriplet per searchable attribute, each
 * pairing a field name, an operation and a value as strings.
 */
namespace DbCaptureLib
{
    public class SearchDirective
    {
        /// <summary>
        /// Every criterion starts null, so an unset criterion is null rather than an empty triplet,
        /// and code reading these must check for null.
        /// </summary>
        private SearchTriplet m_primaryid = null;
        private SearchTriplet m_secondaryid = null;
        private SearchTriplet m_userdata = null;
        private SearchTriplet m_creationdate = null;
        private SearchTriplet m_user = null;
        private SearchTriplet m_numberofsecondaries = null;
        private SearchTriplet m_detectiontext = null;

        public SearchTriplet DetectionText
        {
            get { return m_detectiontext; }
            set { m_detectiontext = value; }
        }

        public SearchTriplet PrimaryId
        {
            get { return m_primaryid; }
            set { m_primaryid = value; }
        }

        public SearchTriplet SecondaryId
        {
            get { return m_secondaryid; }
            set { m_secondaryid = value; }
        }

        public SearchTriplet UserData
        {
            get { return m_userdata; }
            set { m_userdata = value; }
        }

        public SearchTriplet CreationDate
        {
            get { return m_creationdate; }
            set { m_creationdate = value; }
        }

        public SearchTriplet User
        {
            get { return m_user; }
            set { m_user = value; }
        }

        public SearchTriplet NumberOfSecondaries
        {
            get { return m_numberofsecondaries; }
            set { m_numberofsecondaries = value; }
        }
    }

    /// <summary>
    /// All three parts are plain strings with no validation here. They start as empty strings and
    /// are only null if a caller assigns null.
    /// </summary>
    public class SearchTriplet
    {
        private string m_name = "";
        private string m_operation = "";
        private string m_value = "";

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// The operation is stored as text rather than a fixed set of values, so any string is
        /// accepted.
        /// </summary>
        public string Operation
        {
            get { return m_operation; }
            set { m_operation = value; }
        }

        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }
}
