/*
 * Holds the details of one service entry as eight string properties, each reading and writing its
 * own backing field with no checks or conversion.
 */
namespace DbCapCommsConfig
{
    public class DbCapCommsService
    {
        #region private string
        /// <summary>
        /// Every field starts as an empty string, so a new instance reports "" for each property
        /// until something is assigned.
        /// </summary>
        private string m_name = "";
        private string m_displayname = "";
        private string m_state = "";
        private string m_startuptype = "";
        private string m_port = "";
        private string m_logonas = "";
        private string m_executablepath = "";
        private string m_description = "";
        #endregion

        #region public property

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public string ExecutablePath
        {
            get { return m_executablepath; }
            set { m_executablepath = value; }
        }
        
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string DisplayName
        {
            get { return m_displayname; }
            set { m_displayname = value; }
        }

        public string State
        {
            get { return m_state; }
            set { m_state = value; }
        }

        public string StartupType
        {
            get { return m_startuptype; }
            set { m_startuptype = value; }
        }

        /// <summary>
        /// Port is kept as text, so any parsing or range check falls to whoever sets or reads it.
        /// </summary>
        public string Port
        {
            get { return m_port; }
            set { m_port = value; }
        }

        public string LogOnAs
        {
            get { return m_logonas; }
            set { m_logonas = value; }
        }

        #endregion public property
    }
}
