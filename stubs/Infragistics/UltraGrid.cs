// Stands in for the Infragistics Win controls: UltraGrid over a WinForms DataGridView. Rows show the
// bound list's objects (ListObject); the band's columns set each bound column's position, width and
// visibility; clicks come as ClickCell and DoubleClickRow. Cells are never edited by the grid itself
// (the application changes the bound objects and calls DataBind); the other layout settings are kept
// and not drawn (no filter row, no group-by box).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinGrid
{
    public enum AllowColMoving { WithinBand }
    public enum AutoFitStyle { None, ResizeAllColumns }
    public enum CellClickAction { Default, Edit, RowSelect }
    public enum FilterUIType { FilterRow }
    public enum HeaderClickAction { SortMulti }
    public enum ScrollBounds { ScrollToFill }
    public enum ScrollStyle { Immediate }
    public enum ViewStyleBand { OutlookGroupBy }

    public delegate void ClickCellEventHandler(object sender, ClickCellEventArgs e);
    public delegate void DoubleClickRowEventHandler(object sender, DoubleClickRowEventArgs e);

    public class ClickCellEventArgs : EventArgs
    {
        public ClickCellEventArgs(UltraGridCell cell) { Cell = cell; }
        public UltraGridCell Cell { get; private set; }
    }

    public class DoubleClickRowEventArgs : EventArgs
    {
        public DoubleClickRowEventArgs(UltraGridRow row) { Row = row; }
        public UltraGridRow Row { get; private set; }
    }

    public class UltraGrid : DataGridView
    {
        private readonly UltraGridLayout layout = new UltraGridLayout();

        public UltraGrid()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            ReadOnly = true;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            CellClick += delegate(object s, DataGridViewCellEventArgs e)
            {
                if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && ClickCell != null)
                    ClickCell(this, new ClickCellEventArgs(new UltraGridCell(base.Rows[e.RowIndex].Cells[e.ColumnIndex])));
            };
            CellDoubleClick += delegate(object s, DataGridViewCellEventArgs e)
            {
                if (e.RowIndex >= 0 && DoubleClickRow != null)
                    DoubleClickRow(this, new DoubleClickRowEventArgs(new UltraGridRow(base.Rows[e.RowIndex])));
            };
            DataBindingComplete += delegate { layout.Apply(this); };
        }

        public event ClickCellEventHandler ClickCell;
        public event DoubleClickRowEventHandler DoubleClickRow;

        public UltraGridLayout DisplayLayout { get { return layout; } }

        public new RowsCollection Rows { get { return new RowsCollection(base.Rows); } }

        public SelectedItems Selected { get { return new SelectedItems(new RowsCollection(SelectedRows)); } }

        /// <summary>Reads the bound list again, showing changes made to its objects.</summary>
        public void DataBind()
        {
            // Setting DataSource to null and back makes DataGridView rebuild its rows and columns.
            // That fires DataBindingComplete, so the band layout is laid on again.
            object source = DataSource;
            DataSource = null;
            DataSource = source;
        }
    }

    public class SelectedItems
    {
        internal SelectedItems(RowsCollection rows) { Rows = rows; }
        public RowsCollection Rows { get; private set; }
    }

    public class RowsCollection : IEnumerable<UltraGridRow>
    {
        private readonly IList rows;
        internal RowsCollection(IList rows) { this.rows = rows; }
        public int Count { get { return rows.Count; } }

        public IEnumerator<UltraGridRow> GetEnumerator()
        {
            foreach (DataGridViewRow row in rows)
                yield return new UltraGridRow(row);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class UltraGridRow
    {
        private readonly DataGridViewRow row;
        internal UltraGridRow(DataGridViewRow row) { this.row = row; }
        public object ListObject { get { return row.DataBoundItem; } }
        public CellsCollection Cells { get { return new CellsCollection(row); } }
    }

    public class CellsCollection
    {
        private readonly DataGridViewRow row;
        internal CellsCollection(DataGridViewRow row) { this.row = row; }
        public UltraGridCell this[string key] { get { return new UltraGridCell(row.Cells[key]); } }
    }

    public class UltraGridCell
    {
        private readonly DataGridViewCell cell;
        internal UltraGridCell(DataGridViewCell cell) { this.cell = cell; }
        /// <summary>
        /// Gives the raw value through Convert.ToString, which is an empty string for null, not the
        /// formatted text UltraGrid displays.
        /// </summary>
        public string Text { get { return Convert.ToString(cell.Value); } }
        public UltraGridRow Row { get { return new UltraGridRow(cell.OwningRow); } }
    }

    public class UltraGridLayout
    {
        private readonly BandsCollection bands = new BandsCollection();
        public BandsCollection Bands { get { return bands; } }
        public BandsCollection BandsSerializer { get { return bands; } }
        public Appearance Appearance { get; set; }
        public AutoFitStyle AutoFitStyle { get; set; }
        public UIElementBorderStyle BorderStyle { get; set; }
        public DefaultableBoolean CaptionVisible { get; set; }
        public int MaxColScrollRegions { get; set; }
        public int MaxRowScrollRegions { get; set; }
        public ScrollBounds ScrollBounds { get; set; }
        public ScrollStyle ScrollStyle { get; set; }
        public ViewStyleBand ViewStyleBand { get; set; }
        private readonly GroupByBox groupByBox = new GroupByBox();
        public GroupByBox GroupByBox { get { return groupByBox; } }
        private readonly UltraGridOverride over = new UltraGridOverride();
        public UltraGridOverride Override { get { return over; } }

        /// <summary>Lays the first band's columns on the grid's bound columns of the same name.</summary>
        internal void Apply(DataGridView grid)
        {
            if (AutoFitStyle == AutoFitStyle.ResizeAllColumns)
                grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            if (bands.Count == 0)
                return;
            // Only the first band is laid out, so child bands never show, whereas UltraGrid shows
            // a hierarchy of bands.
            List<UltraGridColumn> columns = new List<UltraGridColumn>(bands[0].Columns);
            columns.Sort(delegate(UltraGridColumn a, UltraGridColumn b) { return a.Header.VisiblePosition.CompareTo(b.Header.VisiblePosition); });
            foreach (UltraGridColumn column in columns)
            {
                DataGridViewColumn bound = grid.Columns[column.Key];
                if (bound == null)
                    continue;
                bound.Visible = !column.Hidden;
                // The clamp is there because DataGridView rejects a DisplayIndex past the last
                // column. For example, with three bound columns a VisiblePosition of 5 gives
                // DisplayIndex 2.
                bound.DisplayIndex = Math.Min(column.Header.VisiblePosition, grid.Columns.Count - 1);
                if (column.Width > 0)
                    bound.FillWeight = bound.Width = column.Width;
            }
        }
    }

    public class GroupByBox
    {
        public Appearance Appearance { get; set; }
        public Appearance BandLabelAppearance { get; set; }
        public Appearance PromptAppearance { get; set; }
        public UIElementBorderStyle BorderStyle { get; set; }
        public bool Hidden { get; set; }
    }

    public class UltraGridOverride
    {
        public Appearance ActiveCellAppearance { get; set; }
        public Appearance ActiveRowAppearance { get; set; }
        public Appearance CardAreaAppearance { get; set; }
        public Appearance CellAppearance { get; set; }
        public Appearance GroupByRowAppearance { get; set; }
        public Appearance HeaderAppearance { get; set; }
        public Appearance RowAppearance { get; set; }
        public Appearance TemplateAddRowAppearance { get; set; }
        public AllowColMoving AllowColMoving { get; set; }
        public DefaultableBoolean AllowRowFiltering { get; set; }
        public DefaultableBoolean AllowUpdate { get; set; }
        public UIElementBorderStyle BorderStyleCell { get; set; }
        public UIElementBorderStyle BorderStyleRow { get; set; }
        public CellClickAction CellClickAction { get; set; }
        public int CellPadding { get; set; }
        public FilterUIType FilterUIType { get; set; }
        public HeaderClickAction HeaderClickAction { get; set; }
        public HeaderStyle HeaderStyle { get; set; }
        public DefaultableBoolean RowSelectors { get; set; }
    }

    public class BandsCollection : List<UltraGridBand>
    {
    }

    public class UltraGridBand
    {
        private readonly ColumnsCollection columns = new ColumnsCollection();
        /// <summary>
        /// parentIndex is ignored and every band stays flat, unlike UltraGrid, where it links a
        /// child band to its parent.
        /// </summary>
        public UltraGridBand(string key, int parentIndex) { Key = key; }
        public string Key { get; private set; }
        public ColumnsCollection Columns { get { return columns; } }
    }

    public class ColumnsCollection : List<UltraGridColumn>
    {
        public void AddRange(object[] columns)
        {
            foreach (object column in columns)
                Add((UltraGridColumn)column);
        }

        public UltraGridColumn this[string key] { get { return Find(delegate(UltraGridColumn c) { return c.Key == key; }); } }
    }

    public class UltraGridColumn
    {
        private readonly ColumnHeader header = new ColumnHeader();
        public UltraGridColumn(string key) { Key = key; }
        public string Key { get; private set; }
        public ColumnHeader Header { get { return header; } }
        public AutoCompleteMode AutoCompleteMode { get; set; }
        public CellClickAction CellClickAction { get; set; }
        public bool Hidden { get; set; }
        public int Width { get; set; }
    }

    public class ColumnHeader
    {
        public int VisiblePosition { get; set; }
    }
}
