/*
 * Holds three settable strings, Name, Operation and Value; each starts empty rather than null, and
 * no setter checks what it is given.
 */
namespace DbCaptureLib
{
    public class Expression
    {
        private string m_name = "";
        private string m_operation = "";
        private string m_value = "";   

        public Expression()
        {
        }
        
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        
        /// <summary>
        /// Stored as free text; nothing here restricts it to a fixed set of operators.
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
