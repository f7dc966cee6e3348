/*
 * Holds one sheet with a front and a back side, each described by a position, name, file name and
 * rotation, through plain read-write properties.
 */
using System.Xml.Serialization;

namespace V1DocumentList
{
    public class Page
    {
        /// <summary>
        /// Until set, the int fields read as zero and the string fields as null; no setter checks
        /// or converts its value, so negative ints or empty names are stored as given.
        /// </summary>
        private int m_frontposition;
        private string m_frontname;
        private string m_frontfilename;
        private int m_frontrotation;

        /// <summary>
        /// The back-side fields mirror the front-side ones one to one.
        /// </summary>
        private int m_backposition;
        private string m_backname;
        private string m_backfilename;
        private int m_backrotation;

        public int FrontPosition
        {
            set { m_frontposition = value; }
            get { return m_frontposition; }
        }
        public string FrontName
        {
            set { m_frontname = value; }
            get { return m_frontname; }
        }
        public string FrontFileName
        {
            set { m_frontfilename = value; }
            get { return m_frontfilename; }
        }
        /// <summary>
        /// Rotation is a raw int with no range or unit enforced here.
        /// </summary>
        public int FrontRotation
        {
            set { m_frontrotation = value; }
            get { return m_frontrotation; }
        }
        public int BackPosition
        {
            set { m_backposition = value; }
            get { return m_backposition; }
        }
        public string BackName
        {
            set { m_backname = value; }
            get { return m_backname; }
        }
        public string BackFileName
        {
            set { m_backfilename = value; }
            get { return m_backfilename; }
        }
        public int BackRotation
        {
            set { m_backrotation = value; }
            get { return m_backrotation; }
        }
    }
}
