/*
 * Holds one name/value pair with an integer status and a status message. The constructor sets
 * status to zero and name and value to empty strings, and the message also starts empty.
 */
using V1DocumentList; 

namespace DbCapExport
{
	public class Tag
	{
		public Tag()
		{
			m_status = 0;
			m_value = "";
			m_name = "";
		}

		private int m_status;
	
		private string m_value;
		
		private string m_name;
		
		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		
		public int Status
		{
			get { return m_status; }
			set { m_status = value; }
		}

	
		public string StatusMessage
		{
			get { return m_statusmessage; }
			set { m_statusmessage = value; }
		}
		private string m_statusmessage = "";
		
	}
}
