using System.Collections.Generic;

namespace DbCaptureLib
{
    /// <summary>
    /// One cell of a line row: its name, value, type, status and place on the page, and the
    /// options a combo or check box cell offers.
    /// </summary>
    public class LineItemData
    {
        public string Name { get; set; } = "";
        public string Value { get; set; } = "";
        public int DataType { get; set; }
        public int Flags { get; set; }
        public int LineEntryType { get; set; }
        public List<KeyPair> OptionItems { get; set; } = new List<KeyPair>();
        public int Status { get; set; }
        public string StatusMessage { get; set; } = "";
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// The line entry row of a document (the row a user keys new line data into), read from the
    /// engine by Document.RefreshLineEntryRowFromCOM_DLLMethod.
    /// </summary>
    public class LineEntryRow
    {
        private Document m_document;

        public LineEntryRow(Document document)
        {
            m_document = document;
        }

        public List<LineItemData> LineItems { get; set; } = new List<LineItemData>();
        public int Location { get; set; }
        public int Status { get; set; }
        public string StatusMessage { get; set; } = "";
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
