/*
 * Holds one extraction's settings as plain get/set properties, where -100 or a marker pattern
 * string means a setting keeps its default; OverridesCount reports how many of four such settings
 * were changed.
 */
namespace DbCaptureLib
{
	public class Extraction
	{
		private string m_name = "";
		/// <summary>
		/// -100 means no override here and for data type and pattern mode, and OverridesCount tests
		/// against it.
		/// </summary>
		private int m_datalocation = -100;
		private int m_datatype = -100;
		private string m_captionsearch = "";

		private int m_autotemplate = 1;

		private int m_patternmode = -100;
		public int PatternMode
		{
			get
			{
				return m_patternmode;
			}
			set
			{
				m_patternmode = value;
			}
		}

		/// <summary>
		/// Marker meaning use the default; any other text, even empty, counts as an override.
		/// </summary>
		private string pattern = "##USE_DEFAULT_PROPERTY##";
		public string Pattern
		{
			get
			{
				return pattern;
			}
			set
			{
				pattern = value;
			}
		}

		public int AutoTemplate
		{
			get
			{
				return m_autotemplate;
			}
			set
			{
				m_autotemplate = value;
			}
		}


		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}
		public string CaptionSearch
		{
			get
			{
				return m_captionsearch;
			}
			set
			{
				m_captionsearch = value;
			}
		}

		/// <summary>
		/// Region, category and anchor have no default marker and are not counted by
		/// OverridesCount.
		/// </summary>
		private Region m_region;
		private int m_catagory;
		private AnchorRef m_anchorref;
		public int Catagory
		{
			get
			{
				return m_catagory;
			}
			set
			{
				m_catagory = value;
			}
		}
		public AnchorRef AnchorRef
		{
			get
			{
				return m_anchorref;
			}
			set
			{
				m_anchorref = value;
			}
		}
		public Region Region
		{
			get
			{
				return m_region;
			}
			set
			{
				m_region = value;
			}
		}

		public int DataLocation
		{
			get
			{
				return m_datalocation;
			}
			set
			{
				m_datalocation = value;
			}
		}


		public int DataType
		{
			get
			{
				return m_datatype;
			}
			set
			{
				m_datatype = value;
			}
		}

		public Extraction()
		{

		}

		/// <summary>
		/// Gives 0 to 4; for example, DataType set to 3 plus a changed Pattern gives 2.
		/// </summary>
		public int OverridesCount()
		{
			int c = 0;
			if (m_datatype != -100)
				c++;
			if (m_datalocation != -100)
				c++;
			if (m_patternmode != -100)
				c++;
			if (pattern != "##USE_DEFAULT_PROPERTY##")
				c++;

			return c;
		}


	}
}
