/*
 * Holds one recognized word: its characters, a text value and a bounding box.
 * ApplyDimensionsFromParts sets the box from the characters, taking the horizontal span from the
 * first and last character and the vertical span from the smallest top and largest bottom across
 * all of them. Character boxes must therefore be filled in beforehand.
 */
using System.Collections.Generic;

namespace OCRData
{		
	public class Word
	{		
		private int m_left;
		private int m_top;
		private int m_width;
		private int m_height;
		
		private List<CharData> m_chars = new List<CharData>();
		private string m_value = "";
		
		public string Value
		{			
			get { return m_value; }
			set { m_value = value; }
		}
		
		public List<CharData> Chars
		{
			get { return m_chars; }
			set { m_chars = value; }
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
		
		/// <summary>
		/// Example: characters (left 3, top 7, width 5, height 9) and (left 9, top 5, width 4,
		/// height 11) give left 3, right 13, width 10, top 5, bottom max(16, 16) = 16 and height
		/// 11.
		/// </summary>
		public void ApplyDimensionsFromParts()
		{
			int right = 0;
			int bottom = 0;
			// Assumes the characters are stored left to right. With none, Left and Width stay as
			// they were, while Top and Height are reset to 0.
			if (m_chars.Count > 0) {
				m_left = m_chars[0].Left;							
				right = m_chars[m_chars.Count-1].Left + m_chars[m_chars.Count-1].Width;							
				m_width = right - m_left;
			}
			m_top = GetTopExtent(m_chars);			
			bottom = GetBottomExtent(m_chars);			
			m_height = bottom - m_top;
		}
		
		private int GetLeftExtent(List<CharData> entities)
		{
			int extent = 0;
			if (entities.Count == 0)
			{
				return 0;
			}
			extent = entities[0].Left;
			for (int i=0; i<entities.Count; i++)
			{
				if (entities[i].Left < extent)
				{
					extent = entities[i].Left;
				}
			}
			return extent;
		}
		
		private int GetTopExtent(List<CharData> entities)
		{
			int extent = 0;
			if (entities.Count == 0)
			{
				return 0;
			}
			extent = entities[0].Top;
			for (int i=0; i<entities.Count; i++)
			{
				if (entities[i].Top < extent)
				{
					extent = entities[i].Top;
				}
			}
			return extent;
		}
		
		private int GetRightExtent(List<CharData> entities)
		{
			int extent = 0;
			int nextent = 0;
			for (int i=0; i<entities.Count; i++)
			{
				nextent = entities[i].Left + entities[i].Width;
				if (nextent > extent)
				{
					extent = nextent;
				}
			}
			return extent;
		}
		
		private int GetBottomExtent(List<CharData> entities)
		{
			int extent = 0;
			int nextent = 0;
			for (int i=0; i<entities.Count; i++)
			{
				nextent = entities[i].Top + entities[i].Height;
				if (nextent > extent)
				{
					extent = nextent;
				}
			}
			return extent;
		}		
	}
}
