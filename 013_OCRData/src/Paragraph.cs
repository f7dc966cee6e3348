/*
 * Holds one paragraph: its lines, a text value and a bounding box. ApplyDimensionsFromParts
 * derives the box from the lines. Left and right are the minimum and maximum over all lines, but
 * top comes from the first line and bottom from the last line's bottom edge. Line boxes need to be
 * set before it runs.
 */
using System.Collections.Generic;

namespace OCRData
{
	public class Paragraph
	{
				
		private int m_left;
		private int m_top;
		private int m_width;
		private int m_height;
		
		private List<Line> m_lines = new List<Line>();				
		private string m_value = "";
		
		public string Value
		{			
			get { return m_value; }
			set { m_value = value; }
		}
		
		public List<Line> Lines
		{
			get { return m_lines; }
			set { m_lines = value; }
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
		/// Example: lines (left 12, top 100, width 200, height 20) and (left 8, top 125, width 180,
		/// height 22) give left 8, width 212 - 8 = 204, top 100, bottom 147 and height 47.
		/// </summary>
		public void ApplyDimensionsFromParts()
		{
			int right = 0;
			int bottom = 0;
			m_left = GetLeftExtent(m_lines);
			// Relies on the lines being ordered top to bottom. With no lines, Top and Height stay
			// unchanged while Left and Width become 0.
			if (m_lines.Count > 0) {
				m_top = m_lines[0].Top;
				bottom = m_lines[m_lines.Count-1].Top + m_lines[m_lines.Count-1].Height;
				m_height = bottom - m_top;
			}
			right = GetRightExtent(m_lines);			
			m_width = right - m_left;
		}
		
		private int GetLeftExtent(List<Line> entities)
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
		
		private int GetTopExtent(List<Line> entities)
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
		
		private int GetRightExtent(List<Line> entities)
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
		
		private int GetBottomExtent(List<Line> entities)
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
