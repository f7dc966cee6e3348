/*
 * Mirrors one row of line data held by the capture engine: a row status and message, plus an
 * ordered list of LineItemData columns, each with its option name/value pairs. The row is
 * addressed by the index given to the constructor, and the engine by Document.COMEngine, so
 * Document must be set before either transfer method runs. UpdateToCOM_DLLMethod pushes the row
 * out and RefreshFromCOM_DLLMethod reads it back. Both use the same numbered field slots, so the
 * two maps must be kept in step.
 */
using System.Collections.Generic;


namespace DbCaptureLib
{
    public class LineData
    {
        private int m_status = 0;
        private string m_statusmessage = null;

        private Document m_document = null;
        private List<LineItemData> m_lineitems = null;

        /// <summary>
        /// Engine row index used for every get and set; it stays 0 when the parameterless
        /// constructor is used.
        /// </summary>
        private int m_comlinedataidx = 0;

        #region Public properties



        public int Location
        {
            get { return m_location; }
            set { m_location = value; }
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
        /// Row rectangle and location; neither transfer method sends or reads these, so they live
        /// only on this object.
        /// </summary>
        private int m_location = 0;
        private int m_left = 0;
        private int m_top = 0;
        private int m_width = 0;
        private int m_height = 0;



        public Document Document
        {
            get { return m_document; }
            set { m_document = value; }
        }

        public List<LineItemData> LineItems
        {
            get { return m_lineitems; }
            set { m_lineitems = value; }
        }

        public int Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public string StatusMessage
        {
            get { return m_statusmessage; }
            set { m_statusmessage = value; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Leaves Document null and the row index 0, so Document must be assigned before any engine
        /// method is called.
        /// </summary>
        public LineData()
        {
            m_lineitems = new List<LineItemData>();

        }

        public LineData(Document document, int comlinedataidx)
        {
            m_lineitems = new List<LineItemData>();

            m_comlinedataidx = comlinedataidx;

            m_document = document;
        }
        #endregion

        public void UpdateToCOM_DLLMethod()
        {
            // Columns are numbered from 1 in list order, so the third item in LineItems is written
            // to column 3. Option items are not written.
            int ncollineidx = 1;

            // Root slot 1 holds the status and slot 2 the message; RefreshFromCOM_DLLMethod reads
            // the same slots.
            EngineIf.COMSetLineDataRootInt(m_document.COMEngine, m_comlinedataidx, 1, m_status);
            EngineIf.COMSetLineDataRootString(m_document.COMEngine, m_comlinedataidx, 2, m_statusmessage);

            foreach (LineItemData obj in m_lineitems)
            {

                // Item slots 1 to 11 in order: name, value, left, top, width, height, flags, data
                // type, status, status message, line entry type.
                EngineIf.COMSetLineItemDataString(m_document.COMEngine, m_comlinedataidx, ncollineidx, 1, obj.Name);
                EngineIf.COMSetLineItemDataString(m_document.COMEngine, m_comlinedataidx, ncollineidx, 2, obj.Value);
                EngineIf.COMSetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 3, obj.Left);
                EngineIf.COMSetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 4, obj.Top);
                EngineIf.COMSetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 5, obj.Width);
                EngineIf.COMSetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 6, obj.Height);
                EngineIf.COMSetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 7, obj.Flags);
                EngineIf.COMSetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 8, obj.DataType);
                EngineIf.COMSetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 9, obj.Status);
                EngineIf.COMSetLineItemDataString(m_document.COMEngine, m_comlinedataidx, ncollineidx, 10, obj.StatusMessage);
                EngineIf.COMSetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 11, obj.LineEntryType);
                ncollineidx++;
            }
        }

        /// <summary>
        /// ncolcount comes from the caller. Columns 1 to ncolcount are read and appended to
        /// LineItems without clearing it, so existing items stay ahead of the new ones. A count of
        /// 0 or less only refreshes the root status and message.
        /// </summary>
        public void RefreshFromCOM_DLLMethod(int ncolcount)
        {

            m_status = EngineIf.COMGetLineDataRootInt(m_document.COMEngine, m_comlinedataidx, 1);
            m_statusmessage = EngineIf.COMGetLineDataRootString(m_document.COMEngine, m_comlinedataidx, 2);

            for (int ncollineidx = 1; ncollineidx <= ncolcount; ncollineidx++)
            {
                LineItemData obj = new LineItemData();

                obj.Name = EngineIf.COMGetLineItemDataString(m_document.COMEngine, m_comlinedataidx, ncollineidx, 1);
                obj.Value = EngineIf.COMGetLineItemDataString(m_document.COMEngine, m_comlinedataidx, ncollineidx, 2);
                obj.Left = EngineIf.COMGetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 3);
                obj.Top = EngineIf.COMGetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 4);
                obj.Width = EngineIf.COMGetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 5);
                obj.Height = EngineIf.COMGetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 6);
                obj.Flags = EngineIf.COMGetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 7);
                obj.DataType = EngineIf.COMGetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 8);
                obj.Status = EngineIf.COMGetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 9);
                obj.StatusMessage = EngineIf.COMGetLineItemDataString(m_document.COMEngine, m_comlinedataidx, ncollineidx, 10);
                obj.LineEntryType = EngineIf.COMGetLineItemDataInt(m_document.COMEngine, m_comlinedataidx, ncollineidx, 11);

                // Passes the row index and this column so that options are looked up for this
                // exact cell.
                RefreshLineItOptionsFromCOM_DLLMethod(obj, m_comlinedataidx, ncollineidx);


                m_lineitems.Add(obj);
            }
        }

        private void RefreshLineItOptionsFromCOM_DLLMethod(LineItemData objlineitemdata, int rowidx, int colidx)
        {

            // Options are numbered from 1. The item's option list is cleared first, so refreshing
            // the same item again does not duplicate its options. Each option's name and value are
            // copied into a new KeyPair.
            int opcnt = EngineIf.COMGetNumLineItemOptionItems(m_document.COMEngine, rowidx, colidx);
            objlineitemdata.OptionItems.Clear();
            for (int ncollineidx = 1; ncollineidx <= opcnt; ncollineidx++)
            {
                KeyPair keypair = new KeyPair();
                string name = "";
                string value = "";

                EngineIf.COMGetLineItemOptionData(m_document.COMEngine, rowidx, colidx, ncollineidx, ref name, ref value);

                keypair.Name = name;
                keypair.Value = value;

                objlineitemdata.OptionItems.Add(keypair);

            }
        }

    }
}
