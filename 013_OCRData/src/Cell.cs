/*
 * Holds one table cell: four border positions, a text value, its paragraphs and a bounding box.
 * ApplyDimensionsFromParts recomputes Left, Top, Width and Height as the smallest box enclosing
 * every paragraph, using the four extent helpers. It reads only the paragraphs' stored boxes, so
 * those must be set first. The border fields and Value are set only by callers and are never
 * derived.
 */
using System.Collections.Generic;

namespace OCRData
{		
	public class Cell
	{		
		private int m_left;
		private int m_top;
		private int m_width;
		private int m_height;
		// Cell border positions
		private int m_borderleft;
		private int m_bordertop;
		private int m_borderright;
		private int m_borderbottom;
		
		
		private List<Paragraph> m_paragraphs = new List<Paragraph>();
		private string m_value = "";
		
		public int BorderLeft
		{
			get { return m_borderleft; }
			set { m_borderleft = value; }
		}
		
		public int BorderTop
		{
			get { return m_bordertop; }
			set { m_bordertop = value; }
		}
		
		public int BorderRight
		{
			get { return m_borderright; }
			set { m_borderright = value; }
		}
		
		public int BorderBottom
		{
			get { return m_borderbottom; }
			set { m_borderbottom = value; }
		}
		
		public string Value
		{			
			get { return m_value; }
			set { m_value = value; }
		}
		
		public List<Paragraph> Paragraphs
		{
			get { return m_paragraphs; }
			set { m_paragraphs = value; }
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
		/// Example: paragraphs (left 10, top 20, width 30, height 5) and (left 5, top 40, width 20,
		/// height 10) give left 5, top 20, right max(40, 25) = 40 and bottom max(25, 50) = 50, so
		/// width 35 and height 30. With no paragraphs all four values become 0.
		/// </summary>
		public void ApplyDimensionsFromParts()
		{
			int right = 0;
			int bottom = 0;			
			m_left = GetLeftExtent(m_paragraphs);
			m_top = GetTopExtent(m_paragraphs);				
			right = GetRightExtent(m_paragraphs);
			bottom = GetBottomExtent(m_paragraphs);			
			m_width = right - m_left;
			m_height = bottom - m_top;
		}
		
		private int GetLeftExtent(List<Paragraph> entities)
		{
			int extent = 0;
			if (entities.Count == 0)
			{
				return 0;
			}
			// Seeded from the first element rather than 0, so a set of positive coordinates still
			// yields its true minimum.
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
		
		private int GetTopExtent(List<Paragraph> entities)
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
		
		private int GetRightExtent(List<Paragraph> entities)
		{
			// Starting at 0 keeps the result at or above 0, and an empty list yields 0.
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
		
		private int GetBottomExtent(List<Paragraph> entities)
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
