/*
 * Holds a table's cells as one flat list, with no geometry of its own.
 */
using System.Collections.Generic;

namespace OCRData
{	
	public class TableBlock
	{
		private List<Cell> m_cells = new List<Cell>();
		
		public List<Cell> Cells
		{
			get { return m_cells; }
			set { m_cells = value; }
		}
	}
}
