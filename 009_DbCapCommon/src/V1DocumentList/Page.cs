/*
 * Page describes one sheet with a front side and a back side, each with a position, name, file
 * name and rotation. Its string properties start as null and its numbers as 0 until set. It only
 * stores values and does no checking or conversion.
 */
namespace V1DocumentList {
    using DbCapCommon;

    public class Page {
        private int m_frontposition;
        private string m_frontname;
        private string m_frontfilename;
        private int m_frontrotation;
        private int m_backposition;
        /// <summary>
        /// The back-side fields mirror the front-side ones and are set separately, so a
        /// single-sided page can leave them at their defaults.
        /// </summary>
        private string m_backname;
        private string m_backfilename;
        private int m_backrotation;

        public int FrontPosition {
           get { return m_frontposition; }
           set { m_frontposition = value; }
        }
        public string FrontName {
           get { return m_frontname; }
           set { m_frontname = value; }
        }
        public string FrontFileName {
           get { return m_frontfilename; }
           set { m_frontfilename = value; }
        }
        public int FrontRotation {
            get { return m_frontrotation; }
            set { m_frontrotation = value; }
        }
        public int BackPosition {
            get { return m_backposition; }
            set { m_backposition = value; }
        }
        public string BackName {
            get { return m_backname; }
            set { m_backname = value; }
        }
        public string BackFileName {
            get { return m_backfilename; }
            set { m_backfilename = value; }
        }
        public int BackRotation {
            get { return m_backrotation; }
            set { m_backrotation = value; }
        }
    }
}
