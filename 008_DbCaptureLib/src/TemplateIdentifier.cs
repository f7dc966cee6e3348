/*
 * Plain data holders. TemplateIdentifier pairs a detection string and a rectangle with a reference
 * name, KeyPair is the name/value pair LineData fills for line-item options, and AnchorRef names
 * an anchor with x and y offsets.
 */
namespace DbCaptureLib
{
    public class TemplateIdentifier
    {
        /// <summary>
        /// Fields start as empty strings and zeros. TemplateIdentifiers.Write and Read persist
        /// every field here, encoding only the detection string.
        /// </summary>
        string m_detectionstring = "";
        string m_reference = "";
        int m_left = 0;
        int m_top = 0;
        int m_width = 0;
        int m_height = 0;

        public string DetectionString
        {
            get { return m_detectionstring; }
            set { m_detectionstring = value; }
        }

        public int Left
        {
            get { return m_left; }
            set { m_left = value; }
        }

        public int Top
        {
            get { return m_top; }
            set { m_top = value; }
        }

        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public int Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        public string Reference
        {
            get { return m_reference; }
            set { m_reference = value; }
        }
    }

    public class KeyPair
    {
        /// <summary>
        /// Both parts default to empty strings, so a new pair never reads as null unless null is
        /// assigned.
        /// </summary>
        private string m_name = "";
        private string m_value = "";

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }

    public class AnchorRef
    {
        private string m_name = "";
        private int m_xoffset = 0;
        private int m_yoffset = 0;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int XOffset
        {
            get { return m_xoffset; }
            set { m_xoffset = value; }
        }

        public int YOffset
        {
            get { return m_yoffset; }
            set { m_yoffset = value; }
        }
    }
}
