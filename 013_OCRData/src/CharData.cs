using System;

namespace OCRData
{
	/// <summary>
	/// This class models a single character recognized by an OCR Engine, including it's value, bounding box and other relevant data.
	/// </summary>
	public class CharData
	{
		/// <summary>
		/// Value is a string, not a char, so one recognised glyph may hold more than one character.
		/// </summary>
		private String m_value = "";
		private int m_left;
		private int m_top;
		private int m_width;
		private int m_height;
		/// <summary>
		/// Written out as is; the code sets no range for it.
		/// </summary>
		private int m_confidence;
		private int m_fontsize;
	
		/// <summary>
		/// Defaults to empty so that writing never meets a null.
		/// </summary>
		private String m_fonttype = "";
		
		public int FontSize
		{
			get { return m_fontsize; }
			set { m_fontsize = value; }
		}
		
		public string FontType
		{
			get { return m_fonttype; }
			set { m_fonttype = value; }
		}
		
		public int Confidence
		{
			get { return m_confidence; }
			set { m_confidence = value; }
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
	}
}
