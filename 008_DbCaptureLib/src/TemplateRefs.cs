using System.Collections.Generic;

using System.Windows.Forms;
using System.Data.OleDb;

using System.Collections;//for arraylist
using System.ServiceModel;

using DbCapCommon;

namespace DbCaptureLib
{
    /// <summary>
    /// The TemplateRefs class is used to store all the information related to
    /// templates and templates class.  It's used as an output of the template
    /// detection sequence.  In the process of the PAIR SCAN operation, more than
    /// one TemplateRefs object can(will) be created.  When the detection sequence
    /// completes successfully, this object along with the computed file name (and 
    /// associated info) can be used later to interpret a TIFF page for data to be 
    /// recorded in the database
    /// 
    /// There is access to various pieces of data usuall used by the forms to
    /// allow them to operate in ignorant of the actual route to the data
    ///
    /// The implementation requires all AP, when processed keep these data members updated
    /// </summary>
    public class TemplateRefs
    {
        /// <summary>
        /// Starts as an empty string, not null, so readers can use it before detection sets a
        /// primary text.
        /// </summary>
        private string  m_primarytext = ""; //this was a separate resource on the rest server
        private List<string> m_secondarytexts = new List<string>(); //this was a separate resource on the rest server

        /// <summary>
        /// Every list field starts empty rather than null, but the public setters can replace a
        /// list with null.
        /// </summary>
        private List<Template> m_secondaries = new List<Template>();

        //included for the Person Added apv
        private List<string> m_secondaryfiles = new List<string>();

        private string m_folder = "";

        /// <summary>
        /// Set on its own and never computed from Secondaries, so it can differ from
        /// Secondaries.Count.
        /// </summary>
        public int TotalNumberOfSecondaries { get {return m_totalnumberofsecondaries;} set { m_totalnumberofsecondaries = value; }}
        /// <summary>
        /// Only stored here; whatever skips the primary page when this is true has to read this
        /// flag.
        /// </summary>
        public bool DiscardPrimary { get { return m_discardprimary; } set { m_discardprimary = value; } }
        public TemplateDetectType TplDetectType { get { return m_tpldetecttype; } set { m_tpldetecttype = value; } }
        public string PrimaryText { get { return m_primarytext; } set { m_primarytext = value; } }
        public List<string> Secondarytexts { get { return m_secondarytexts; } set { m_secondarytexts = value; } }
        public string Folder { get { return m_folder; } set { m_folder = value; } }

        /// <summary>
        /// Left at the enum's default value until detection sets it.
        /// </summary>
        TemplateDetectType m_tpldetecttype;  

        //pointer to the primary within our list
        private Template m_primary;

        private bool m_discardprimary;
        private int m_totalnumberofsecondaries;

        

        /// <summary>
        /// Null until assigned; a Primary may be set while DiscardPrimary is true.
        /// </summary>
        public Template Primary
        {
            get { return m_primary; }
            set { m_primary = value; }
        }

        public List<Template> Secondaries
        {
            get { return m_secondaries; }
            set { m_secondaries = value; }
        }

        /// <summary>
        /// Not tied to Secondaries or Secondarytexts by index; nothing here keeps the three lists
        /// the same length.
        /// </summary>
        public List<string> SecondaryFiles
        {
            get { return m_secondaryfiles; }
            set { m_secondaryfiles = value; }
        }

        public TemplateRefs()
            : base()
        {

        }
    }
}
