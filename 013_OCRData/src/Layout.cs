using System;
using System.Text;
using System.IO;
using System.Collections.Generic;


namespace OCRData
{	
	/// <summary>
	/// This class will contain the layout of a page of a document.  It uses the TextBlock, Paragraph, etc. class
	/// to divide the page into a set of hierarchical units.  Each TextBlock corresponds to a contiguous set of connected
	/// characters on the page. Each TextBlock can contain 1 to n Paragraphs.  Each Paragraph can contain 1 to n Lines, and 
	/// Each Line can contain 1 to n Words.
	/// </summary>	
	public class Layout
	{
		/// <summary>
		/// Written as the first line of every file so a reader can detect the format; change it
		/// whenever the field order below changes.
		/// </summary>
		private const string VersionString = "ver0.946";
		
		private List<TextBlock> m_textblocks = new List<TextBlock>();
		private List<TableBlock> m_tableblocks = new List<TableBlock>();
		private int m_width;
		private int m_height;
		private string m_value = "";
		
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
		
		public string Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
		
		public List<TextBlock> TextBlocks
		{
			get { return m_textblocks; }
			set { m_textblocks = value; }
		}
		
		public List<TableBlock> TableBlocks
		{
			get { return m_tableblocks; }
			set { m_tableblocks = value; }
		}
		
		/// <summary>
		/// Always reports success without loading anything.
		/// </summary>
		public bool Read(string filename)
		{
			return true;			
		}
		
	
		/// <summary>
		/// Writes Layout to filename.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public bool Write(string filename, ref string strerrmsg)
		{
			StreamWriter sw=null;
			bool success=true;
			try
			{	
				// Overwrites any existing file and uses the system default code page, so
				// characters outside it may not survive.
				sw = new StreamWriter(filename,false, System.Text.Encoding.Default);												
				
				// Write out version string				
				sw.WriteLine (VersionString);
				
				// Write General Layout Information
				sw.WriteLine ("\"" + OCRCommon.EncodeString(m_value) + "\"");
				// Page width precedes height here, while every nested element writes height before
				// width.
				sw.WriteLine (m_width);
				sw.WriteLine (m_height);				
				
				// Write out the text blocks
				WriteTextBlocks(sw);					
				
				// Write out table blocks
				WriteTableBlocks(sw);				

				// Write a finished string and value 0 to mark end of file.  The finished string is not needed,
				// but it is a hook to see what is and is not being read by the OCR Service when the requests are passed
				// in piecemeal.
				sw.WriteLine("#######%%%%%%%%%%%% FINISHED %%%%%%%%%#########");
				// A trailing count of 0 after the marker line ends the file.
				sw.WriteLine("0");
				return success;
			}
			catch (Exception re)
			{				
				strerrmsg = re.Message;
				return false;
			}
			finally
			{
				// Closing in finally flushes the buffered output on success and frees the file
				// handle on failure.
				if (sw != null)
				{
					sw.Close ();
				}
			}						
		}
		
		/// <summary>
		/// Writes the table count, then each table's cells; tables have no box or value of their
		/// own.
		/// </summary>
		private void WriteTableBlocks(StreamWriter sw)
		{
			sw.WriteLine(m_tableblocks.Count);
			for (int i=0; i<m_tableblocks.Count; i++)
			{
				WriteCells (sw, m_tableblocks[i].Cells);
			}						
		}
		
		/// <summary>
		/// For cells the border fields come first and the text value is never written, unlike the
		/// other levels.
		/// </summary>
		private void WriteCells(StreamWriter sw, List<Cell> objcells)
		{
			sw.WriteLine (objcells.Count);
			for (int i=0; i<objcells.Count; i++)
			{
				sw.WriteLine(objcells[i].BorderLeft);
				sw.WriteLine(objcells[i].BorderTop);				
				sw.WriteLine(objcells[i].BorderRight);				
				sw.WriteLine(objcells[i].BorderBottom);								
				sw.WriteLine(objcells[i].Left);				
				sw.WriteLine(objcells[i].Top);				
				// Height before Width; a reader must follow this same order.
				sw.WriteLine(objcells[i].Height);				
				sw.WriteLine(objcells[i].Width);								
				WriteParagraphs (sw,objcells[i].Paragraphs);
			}			
		}
		
		
		/// <summary>
		/// Writes out the set of text blocks in the layout object.
		/// </summary>
		/// <param name="sw"></param>		
		private void WriteTextBlocks(StreamWriter sw)
		{			
			// Every list is written as its count followed by the items, so a reader can parse the
			// nesting without delimiters.
			sw.WriteLine (m_textblocks.Count);			
			for (int i=0; i<m_textblocks.Count; i++)
			{
				sw.WriteLine (m_textblocks[i].Left);
				sw.WriteLine (m_textblocks[i].Top);
				sw.WriteLine (m_textblocks[i].Height);
				sw.WriteLine (m_textblocks[i].Width);				
				// Text values are wrapped in quotes after escaping, so an embedded quote cannot
				// end the string early.
				sw.WriteLine ("\"" + OCRCommon.EncodeString(m_textblocks[i].Value) + "\"");				
				WriteParagraphs (sw,m_textblocks[i].Paragraphs);				
			}			
		}
				
		private void WriteParagraphs(StreamWriter sw, List<Paragraph> paragraphs)
		{			
			sw.WriteLine (paragraphs.Count);			
			for (int i=0; i<paragraphs.Count; i++)
			{
				sw.WriteLine (paragraphs[i].Left);
				sw.WriteLine (paragraphs[i].Top);
				sw.WriteLine (paragraphs[i].Height);
				sw.WriteLine (paragraphs[i].Width);				
				sw.WriteLine ("\"" + OCRCommon.EncodeString(paragraphs[i].Value) + "\"");
				WriteLines (sw,paragraphs[i].Lines);											
			}			
		}
		
		
		private void WriteLines(StreamWriter sw, List<Line> objlines)
		{			
			sw.WriteLine (objlines.Count);			
			for (int i=0; i<objlines.Count; i++)
			{
				sw.WriteLine (objlines[i].Left);
				sw.WriteLine (objlines[i].Top);
				sw.WriteLine (objlines[i].Height);
				sw.WriteLine (objlines[i].Width);										
				sw.WriteLine ("\"" + OCRCommon.EncodeString(objlines[i].Value) + "\"");
				WriteWords (sw,objlines[i].Words);
			}			
		}
		
		private void WriteWords(StreamWriter sw, List<Word> objwords)
		{			
			sw.WriteLine (objwords.Count);			
			for (int i=0; i<objwords.Count; i++)
			{
				sw.WriteLine (objwords[i].Left);
				sw.WriteLine (objwords[i].Top);
				sw.WriteLine (objwords[i].Height);
				sw.WriteLine (objwords[i].Width);				
				sw.WriteLine ("\"" + OCRCommon.EncodeString(objwords[i].Value) + "\"");				
				WriteChars (sw,objwords[i].Chars);
			}			
		}
		
		private void WriteChars(StreamWriter sw, List<CharData> objchars)
		{			
			sw.WriteLine (objchars.Count);			
			for (int i=0; i<objchars.Count; i++)
			{
				sw.WriteLine (objchars[i].Left);
				sw.WriteLine (objchars[i].Top);
				sw.WriteLine (objchars[i].Height);
				sw.WriteLine (objchars[i].Width);
				// Character values are written raw, without quotes or escaping, unlike every other
				// text field.
				sw.WriteLine (objchars[i].Value);
				sw.WriteLine (objchars[i].Confidence);
				sw.WriteLine (objchars[i].FontSize);
				sw.WriteLine (objchars[i].FontType);
			}			
		}				
	}
}
