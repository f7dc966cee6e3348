/*
 * Holds the settings for one document and a set of boolean outcome flags, and derives status
 * checks from those flags. The settings are profile names, folder, server, port, name and a tag
 * container. The flags are set from outside through the properties. Incomplete, OnFileCleanupError
 * and OnDepositError only read those flags and change nothing, so they can be called in any order.
 */
namespace DbCapExport
{
	public class Document
	{
		public bool Ignore
		{
			get { return m_ignore; }
			set { m_ignore = value; }
		}
		/// <summary>
		/// Ignore starts true, so a new Document counts as ignored until something sets it to
		/// false.
		/// </summary>
		bool m_ignore = true;
		public bool DbcDepositAttempted
		{
			get { return m_dbcdepositattempted; }
			set { m_dbcdepositattempted = value; }
		}
		private bool m_dbcdepositattempted;
		public bool DbcFilesTransferred
		{
			get { return m_dbcfilestransferred; }
			set { m_dbcfilestransferred = value; }
		}
		private bool m_dbcfilestransferred;
		public bool ProfileValid
		{
			get { return m_profilevalid; }
			set { m_profilevalid = value; }
		}
		private bool m_profilevalid;
		public bool ConnectionOK
		{
			get { return m_connectionok; }
			set { m_connectionok = value; }
		}

		private bool m_connectionok;
		public bool DbcDeposited
		{
			get { return m_dbcdeposited; }
			set { m_dbcdeposited = value; }
		}

		private bool m_dbcdeposited;
		public string ScanProfile
		{
			get { return m_scanprofile; }
			set { m_scanprofile = value; }
		}
		private string m_scanprofile = "";
		public string DbcProfile
		{
			get { return m_dbcprofile; }
			set { m_dbcprofile = value; }
		}
		private string m_dbcprofile = "";
		public string Folder
		{
			get { return m_folder; }
			set { m_folder = value; }
		}
		private string m_folder = "";
		public bool Deleted
		{
			get { return m_deleted; }
			set { m_deleted = value; }
		}
		private bool m_deleted;
		public string ServerName
		{
			get { return m_servername; }
			set { m_servername = value; }
		}
		private string m_servername = "";
		public int Port
		{
			get { return m_port; }
			set { m_port = value; }
		}
		private int m_port;
		public TagContainer Tags
		{
			get { return m_tags; }
			set { m_tags = value; }
		}
		private TagContainer m_tags = new TagContainer();
		
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		private string m_name = "";

		/// <summary>
		/// Returns true when any one of five flags is still false; DbcDepositAttempted and Ignore
		/// play no part. For example, a document that is connected, deposited, profile-valid and
		/// transferred but not deleted still counts as incomplete.
		/// </summary>
		public bool Incomplete()
		{
			bool _incomplete = false;
			if(!m_connectionok || !m_dbcdeposited || !m_profilevalid || !m_deleted || !m_dbcfilestransferred)
			{
				_incomplete = true;
			}
			return _incomplete;
		}

		/// <summary>
		/// True only for a document that was deposited but not deleted; a document that was never
		/// deposited never reports a cleanup error, whatever its Deleted flag.
		/// </summary>
		public bool OnFileCleanupError()
		{
			bool _OnFileCleanupError = false;
			if(m_dbcdeposited == true && m_deleted == false)
			{
				_OnFileCleanupError = true;
			}
			return _OnFileCleanupError;
		}

		/// <summary>
		/// True only when a deposit was attempted and DbcDeposited is still false, so a document
		/// never attempted reports no deposit error.
		/// </summary>
		public bool OnDepositError()
		{
			bool _OnDepositError = false;
			if(m_dbcdepositattempted == true && m_dbcdeposited == false)
			{
				_OnDepositError = true;
			}
			return _OnDepositError;
		}
	}

	
}
