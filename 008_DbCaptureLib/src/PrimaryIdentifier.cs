/*
 * Holds one item's details as a plain settable record: six strings (name, display name, value,
 * country, format, text) and six integers (left, top, width, height, data location, data type).
 * The strings start empty rather than null, and the integers start at zero. Name, Value, Left,
 * Top, Width, Height and DataLocation match the members of IDocumentData, but the class does not
 * implement that interface. The properties only store and return their fields, so nothing is
 * derived or checked.
 */
namespace DbCaptureLib
{
    public class PrimaryIdentifier
    {
        private string m_name = "";
        private string m_displayname = "";
        private string m_value = "";
        private string m_country = "";
        private string m_format = "";
        private string m_text = "";
        /// <summary>
        /// Position and size accept any value, including negatives, with no check that they fit on
        /// a page.
        /// </summary>
        private int m_left = 0;
        private int m_top = 0;
        private int m_width = 0;
        private int m_height = 0;
        /// <summary>
        /// Plain integers; nothing here maps them to named values.
        /// </summary>
        private int m_datalocation = 0;
        private int m_datatype = 0;

        public string Text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public string Country
        {
            get { return m_country; }
            set { m_country = value; }
        }

        public int DataType
        {
            get { return m_datatype; }
            set { m_datatype = value; }
        }

        public string Format
        {
            get { return m_format; }
            set { m_format = value; }
        }

        public string DisplayName
        {
            get { return m_displayname; }
            set { m_displayname = value; }
        }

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

        public int DataLocation
        {
            get { return m_datalocation; }
            set { m_datalocation = value; }
        }
    }
}
