/*
 * Holds one recognized text line: its words, a text value and a bounding box.
 * ApplyDimensionsFromParts sets the box from the words, taking the horizontal span from the first
 * and last word and the vertical span from the highest top and lowest bottom over all words. The
 * words' own boxes must be filled in before it is called.
 */
using System.Collections.Generic;

namespace OCRData
{		
	/// <summary>
	/// Class to model a single line of text.
	/// </summary>
	public class Line
	{		
		private int m_left;
		private int m_top;
		private int m_width;
		private int m_height;
		
		private List<Word> m_words = new List<Word>();				
		private string m_value = "";
		
		public string Value
		{			
			get { return m_value; }
			set { m_value = value; }
		}
		
		public List<Word> Words
		{
			get { return m_words; }
			set { m_words = value; }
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
		/// Example: words (left 10, top 50, width 40, height 12) and (left 60, top 48, width 30,
		/// height 15) give left 10, right 90, width 80, top 48, bottom max(62, 63) = 63 and height
		/// 15.
		/// </summary>
		public void ApplyDimensionsFromParts()
		{
			int right = 0;
			int bottom = 0;
			// The horizontal span relies on the words being stored left to right. With no words,
			// Left and Width keep their previous values while Top and Height become 0.
			if (m_words.Count > 0) {
				m_left = m_words[0].Left;							
				right = m_words[m_words.Count-1].Left + m_words[m_words.Count-1].Width;							
				m_width = right - m_left;
			}
			m_top = GetTopExtent(m_words);			
			bottom = GetBottomExtent(m_words);			
			m_height = bottom - m_top;
		}
		
		private int GetLeftExtent(List<Word> entities)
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
		
		private int GetTopExtent(List<Word> entities)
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
		
		private int GetRightExtent(List<Word> entities)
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
		
		private int GetBottomExtent(List<Word> entities)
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
