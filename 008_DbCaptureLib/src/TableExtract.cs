using System.Collections.Generic;

namespace DbCaptureLib
{
    /// <summary>
    /// One line data table of a template: its box, where it applies (DataLocation, the side
    /// selector PageExtract and SheetNo, as Document.GetTableExtract reads them), its anchors and
    /// its columns. ComTableExtractIdx is its 1-based slot among the engine's table extractions.
    /// </summary>
    public class TableExtract
    {
        private Template m_template;

        public TableExtract(Template template, int comtableextractidx)
        {
            m_template = template;
            ComTableExtractIdx = comtableextractidx;
        }

        public int ComTableExtractIdx { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int DataLocation { get; set; }
        public int PageExtract { get; set; }
        public int SheetNo { get; set; }
        public AnchorRef TopAnchorRef { get; set; }
        public AnchorRef BottomAnchorRef { get; set; }
        public List<ColumnExtract> Columns { get; set; } = new List<ColumnExtract>();

        /// <summary>
        /// The column of that name, compared case-insensitively; null when there is none.
        /// </summary>
        public ColumnExtract FindColumn(string name)
        {
            return Columns.Find(c => c.Name.ToUpper() == name.ToUpper());
        }

        /// <summary>
        /// Writes the table to its engine slot: items 1-7 are Left, Top, Width, Height,
        /// DataLocation, PageExtract and SheetNo; anchor 1 is the top anchor, 2 the bottom one.
        /// </summary>
        public void UpdateToCOM_DLLMethod()
        {
            object engine = m_template.COMEngine;
            if (engine == null) return;
            int[] values = { Left, Top, Width, Height, DataLocation, PageExtract, SheetNo };
            for (int i = 0; i < values.Length; i++)
            {
                EngineIf.COMSetTableExtractInt(engine, ComTableExtractIdx, i + 1, values[i]);
            }
            AnchorRef[] anchors = { TopAnchorRef, BottomAnchorRef };
            for (int i = 0; i < anchors.Length; i++)
            {
                if (anchors[i] != null)
                {
                    EngineIf.COMSetTableExtractAnchorData(engine, ComTableExtractIdx, i + 1, anchors[i].Name, anchors[i].XOffset, anchors[i].YOffset);
                }
            }
            EngineIf.COMInitTableExtractColumns(engine, ComTableExtractIdx);
            foreach (ColumnExtract column in Columns)
            {
                EngineIf.COMAddTableExtractColumn(engine, ComTableExtractIdx, column.Name, column.Left, column.Width);
            }
        }

        /// <summary>
        /// Reads the table back from its engine slot, with the item and anchor numbers of
        /// UpdateToCOM_DLLMethod; the columns are replaced.
        /// </summary>
        public void RefreshFromCOM_DLLMethod()
        {
            object engine = m_template.COMEngine;
            if (engine == null) return;
            Left = EngineIf.COMGetTableExtractInt(engine, ComTableExtractIdx, 1);
            Top = EngineIf.COMGetTableExtractInt(engine, ComTableExtractIdx, 2);
            Width = EngineIf.COMGetTableExtractInt(engine, ComTableExtractIdx, 3);
            Height = EngineIf.COMGetTableExtractInt(engine, ComTableExtractIdx, 4);
            DataLocation = EngineIf.COMGetTableExtractInt(engine, ComTableExtractIdx, 5);
            PageExtract = EngineIf.COMGetTableExtractInt(engine, ComTableExtractIdx, 6);
            SheetNo = EngineIf.COMGetTableExtractInt(engine, ComTableExtractIdx, 7);
            TopAnchorRef = RefreshAnchorFromCOM(engine, 1);
            BottomAnchorRef = RefreshAnchorFromCOM(engine, 2);
            Columns.Clear();
            int numcols = EngineIf.COMGetNumTableExtractColumns(engine, ComTableExtractIdx);
            for (int colidx = 1; colidx <= numcols; colidx++)
            {
                string name = "";
                int left = 0;
                int width = 0;
                EngineIf.COMGetTableExtractColumn(engine, ComTableExtractIdx, colidx, ref name, ref left, ref width);
                Columns.Add(new ColumnExtract { Name = name, Left = left, Width = width });
            }
        }

        private AnchorRef RefreshAnchorFromCOM(object engine, int anchoridx)
        {
            string name = "";
            int xoffset = 0;
            int yoffset = 0;
            if (!EngineIf.COMGetTableExtractAnchorData(engine, ComTableExtractIdx, anchoridx, ref name, ref xoffset, ref yoffset))
            {
                return null;
            }
            return new AnchorRef { Name = name, XOffset = xoffset, YOffset = yoffset };
        }
    }
}
