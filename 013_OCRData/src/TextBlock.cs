/*
 * Holds one top-level block of text: its paragraphs, a text value and a bounding box.
 * ApplyDimensionsFromParts recomputes the box as the smallest rectangle enclosing every paragraph.
 * It takes the minimum left and top and the maximum right and bottom edges over all of them, so
 * the paragraphs' boxes should be computed first.
 */
using System.Collections.Generic;

namespace OCRData
{		
	/// <summary>
	/// Description of a Text Block which is a topmost level grouping of layout characteristics.  Typically a Text Block can have many Paragraph sub-units.
	/// </summary>
	public class TextBlock
	{				
		private int m_left;
		private int m_top;
		private int m_width;
		private int m_height;
		
		private List<Paragraph> m_paragraphs = new List<Paragraph>();
		private string m_value = "";
		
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
		/// Example: paragraphs (left 50, top 30, width 100, height 40) and (left 40, top 80, width
		/// 90, height 20) give left 40, top 30, right max(150, 130) = 150 and bottom max(70, 100) =
		/// 100, so width 110 and height 70. With no paragraphs all four values become 0.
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
			// Seeded from the first element rather than 0, so positive coordinates still yield
			// their true minimum.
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
