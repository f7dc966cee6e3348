/*
 * Holds a name with two integers, Left and Width, as a plain settable record; the name starts
 * empty rather than null, and both numbers start at zero.
 */
namespace DbCaptureLib
{
    public class ColumnExtract
    {
        private string m_name = "";
        private int m_left = 0;
        private int m_width = 0;

        public ColumnExtract()
        {
        }
        
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        
        public int Left
        {
            get { return m_left; }
            set { m_left = value; }
        }
        
        /// <summary>
        /// The setter stores any value unchecked, so zero or negative widths pass through.
        /// </summary>
        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }
    }
}
