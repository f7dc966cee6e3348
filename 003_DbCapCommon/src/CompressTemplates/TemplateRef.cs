/*
 * Holds one profile's name and the template folder it uses; both start empty and are set without
 * checks.
 */
namespace CompressTemplates
{
    public class TemplateRef
    {

        private string m_profilename="";
        private string m_path="";

        public string ProfileName
        {
            get { return m_profilename; }
            set { m_profilename = value; }
        }

        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }
        
    }
}
