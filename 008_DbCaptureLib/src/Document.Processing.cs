 /*
  * Moves document data between this object's .NET collections and the COM engine held in
  * m_comengine, and runs the document actions built on that engine: OCR processing, validation,
  * accept, hold, reinstate, delete, filtering and line-level extraction. Line rows are flattened
  * into parallel lists for callers and written back either as whole rows or one cell at a time.
  * Most actions follow the same order: check that the engine and queue entry (and the template,
  * where needed) exist, log document state, call the engine, re-read results with a RefreshFromCOM
  * method, and then write an audit record. The shared state is the partial class's fields, chiefly
  * m_comengine, m_queueentry, m_template, the dirty flags and the m_permissions bit mask.
  */
 using System;
using System.Collections.Generic;
using System.Linq;
using DbCapCommon;
using DbCapRemote;

namespace DbCaptureLib
{
    public partial class Document : DocumentDef
    {     

        #region definition

        /// <summary>
        /// Flattens every line row into parallel lists, so entry k of each output list describes
        /// the same row. The callee appends to rowcelldataentrytype, rowindex, rowcelloptionsfrom,
        /// rowcelloptionsto, optionnames and optionvalues, but this method does not replace those
        /// lists, so the caller must pass non-null lists. Whatever those lists already hold stays
        /// in front of the new entries.
        /// </summary>
        public override void GetLineData(ref List<string[]> rownames, ref List<string[]> rowvalues, ref List<int[]> rowcellstatus, ref List<string[]> rowcellstatusmessage, ref List<int[]> rowcelldataentrytype, ref List<int> rowstatus, ref List<string> rowstatusmessage,
            ref List<int> rowlocation, ref List<int> rowleft, ref List<int> rowtop, ref List<int> rowwidth, ref List<int> rowheight, ref List<int> rowindex, ref List<int[]> rowcelloptionsfrom, ref List<int[]> rowcelloptionsto, ref List<string> optionnames, ref List<string> optionvalues)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetLineData", true, 1);

            // Row index 0 is kept for m_lineentryrow, so the rows in m_linedata are numbered from
            // 1. If m_lineentryrow is null, rowindex still starts at 1, not 0.
            int i = 1;
            // These eleven outputs are replaced with fresh lists, so any contents the caller
            // passed in are discarded rather than appended to.
            rownames = new List<string[]>();
            rowvalues = new List<string[]>();
            rowcellstatus = new List<int[]>();
            rowcellstatusmessage = new List<string[]>();
            rowstatus = new List<int>();
            rowstatusmessage = new List<string>();
            rowlocation = new List<int>();
            rowleft = new List<int>();
            rowtop = new List<int>();
            rowwidth = new List<int>();
            rowheight = new List<int>();

            // The entry row is optional. When present it is emitted first, so it sits at position
            // 0 of every output list.
            if (m_lineentryrow != null)
            {
                GetLineRow(m_lineentryrow, 0, ref rownames, ref rowvalues, ref rowcellstatus, ref rowcellstatusmessage, ref rowcelldataentrytype, ref rowstatus, ref rowstatusmessage,
                ref rowlocation, ref rowleft, ref rowtop, ref rowwidth, ref rowheight, ref rowindex, ref rowcelloptionsfrom, ref rowcelloptionsto, ref optionnames, ref optionvalues);

                
            }

            // Data rows are emitted in m_linedata order, and i numbers them 1, 2, 3 and so on.
            foreach (LineData objlinedata in m_linedata)
            {

                GetLineRow(objlinedata, i++, ref rownames, ref rowvalues, ref rowcellstatus, ref rowcellstatusmessage, ref rowcelldataentrytype, ref rowstatus, ref rowstatusmessage,
                    ref rowlocation, ref rowleft, ref rowtop, ref rowwidth, ref rowheight, ref rowindex, ref rowcelloptionsfrom, ref rowcelloptionsto, ref optionnames, ref optionvalues);
            }

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetLineData successfully completed", true, 1);
        }

        /// <summary>
        /// Returns the first item whose Name matches name, comparing both in upper case, so "qty"
        /// matches "QTY". Returns null when no item matches or the list is empty. Neither Name nor
        /// name may be null.
        /// </summary>
        private LineItemData FindLineItem(List<LineItemData> objlineitems, string name)
        {
            LineItemData val = null;

            foreach (LineItemData objlineitem in objlineitems)
            {
                // Both sides are upper-cased on every pass. With duplicate names, the earliest
                // item wins because of the break.
                if (objlineitem.Name.ToUpper() == name.ToUpper())
                {
                    val = objlineitem;
                    break;
                }
            }


            return val;
        }

        /// <summary>
        /// Appends one row to every output list. Any object that is not a LineData is cast to
        /// LineEntryRow, so only those two types may be passed. The per-cell arrays are sized to
        /// the row's item count. The row's option name/value pairs are added to the shared
        /// optionnames and optionvalues lists, and each cell records the range of indexes it
        /// occupies there.
        /// </summary>
        private void GetLineRow(object objlinedata, int rowidx, ref List<string[]> rownames, ref List<string[]> rowvalues, ref List<int[]> rowcellstatus, ref List<string[]> rowcellstatusmessage, ref List<int[]> rowcelldataentrytype, ref List<int> rowstatus, ref List<string> rowstatusmessage,
            ref List<int> rowlocation, ref List<int> rowleft, ref List<int> rowtop, ref List<int> rowwidth, ref List<int> rowheight, ref List<int> rowindex,
            ref List<int[]> rowcelloptionsfrom, ref List<int[]> rowcelloptionsto, ref List<string> optionnames, ref List<string> optionvalues)
        {
            int status = 0;
            int location = 0, x = 0, y = 0, width = 0, height = 0;
            string strstatmsg = "";
            List<LineItemData> lineitems = null;

            // Both row types expose the same members, but the code has to read them through
            // separate casts.
            if (objlinedata is LineData)
            {
              status = ((LineData)objlinedata).Status;
              strstatmsg = ((LineData)objlinedata).StatusMessage;
              lineitems = ((LineData)objlinedata).LineItems;
              location = ((LineData)objlinedata).Location;
              x = ((LineData)objlinedata).Left;
              y = ((LineData)objlinedata).Top;
              width = ((LineData)objlinedata).Width;
              height = ((LineData)objlinedata).Height;
            }
            else
            {
                status = ((LineEntryRow)objlinedata).Status;
                strstatmsg = ((LineEntryRow)objlinedata).StatusMessage;
                lineitems = ((LineEntryRow)objlinedata).LineItems;
                location = ((LineEntryRow)objlinedata).Location;
                x = ((LineEntryRow)objlinedata).Left;
                y = ((LineEntryRow)objlinedata).Top;
                width = ((LineEntryRow)objlinedata).Width;
                height = ((LineEntryRow)objlinedata).Height;
            }

            // These seven arrays run in parallel: position i in each describes the i-th line item.
            string[] names = new string[lineitems.Count];
            string[] values = new string[lineitems.Count];
            int[] cellstatus = new int[lineitems.Count];
            string[] cellstatusmsgs = new string[lineitems.Count];
            int[] celldataenttypes = new int[lineitems.Count];
            int[] optionsfrom = new int[lineitems.Count];
            int[] optionsto = new int[lineitems.Count];

            int i = 0;

            foreach (LineItemData objlineitem in lineitems )
            {
                names[i] = objlineitem.Name;
                values[i] = objlineitem.Value;
                cellstatus[i] = objlineitem.Status;
                cellstatusmsgs[i] = objlineitem.StatusMessage;
                celldataenttypes[i] = objlineitem.LineEntryType;
                // A cell with no options gets -1 for both bounds. Otherwise it gets an inclusive
                // range into the shared option lists. For example, if optionnames already holds 4
                // entries and the item has 3 options, the range is 4 to 6.
                if (objlineitem.OptionItems.Count == 0)
                {
                    optionsfrom[i] = -1;
                    optionsto[i] = -1;
                }
                else
                {
                    // The bounds must be computed before the options are appended below, because
                    // they depend on the list's current count.
                    optionsfrom[i] = ((List<string>)optionnames).Count;
                    optionsto[i] = ((List<string>)optionnames).Count + objlineitem.OptionItems.Count - 1;
                }

                // Options are appended in the item's own order, so they fill exactly the range
                // recorded above.
                foreach (KeyPair objoption in objlineitem.OptionItems)
                {
                    ((List<string>)optionnames).Add(objoption.Name);
                    ((List<string>)optionvalues).Add(objoption.Value);
                }

                i++;
            }

            ((List<string[]>)rownames).Add(names);
            ((List<string[]>)rowvalues).Add(values);
            ((List<int[]>)rowcellstatus).Add(cellstatus);
            ((List<int>)rowstatus).Add(status);
            ((List<string>)rowstatusmessage).Add(strstatmsg);
            ((List<int>)rowlocation).Add(location);
            ((List<int>)rowleft).Add(x);
            ((List<int>)rowtop).Add(y);
            ((List<int>)rowwidth).Add(width);
            ((List<int>)rowheight).Add(height);
            ((List<int>)rowindex).Add(rowidx);
            ((List<string[]>)rowcellstatusmessage).Add(cellstatusmsgs);
            ((List<int[]>)rowcelldataentrytype).Add(celldataenttypes);
            ((List<int[]>)rowcelloptionsfrom).Add(optionsfrom);
            ((List<int[]>)rowcelloptionsto).Add(optionsto);
        }


        /// <summary>
        /// Sends a full set of row data to the engine in one call. When bsyncdotnet is true, the
        /// .NET line data is then re-read from the engine.
        /// </summary>
        public override void SetLineDataCOMSupport(bool bsyncdotnet, List<string[]> rownames, List<string[]> rowvalues, List<int[]> rowcellstatuses, List<string[]> rowcellstatusmessages,
            List<int> rowstates, List<string> rowstatusmessages, List<int> rowlocations, List<int> rowlefts, List<int> rowtops, List<int> rowwidths, List<int> rowheights)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetLineDataCOMSupport", true, 1);

            UpdateLineDataBulk_DLLMethod(bsyncdotnet, rownames, rowvalues, rowcellstatuses, rowcellstatusmessages,
                 rowstates, rowstatusmessages, rowlocations, rowlefts, rowtops, rowwidths, rowheights);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetLineDataCOMSupport successfully completed", true, 1);
        }


        /// <summary>
        /// Packs each row's cells into strings joined by character 12 and passes them to
        /// COMSetLineRows. For example, names ["A","B"] with statuses [0,3] become "A", char 12,
        /// "B" and "0", char 12, "3". Row-level values pass through unchanged as arrays.
        /// </summary>
        private void UpdateLineDataBulk_DLLMethod(bool bsyncdotnet, List<string[]> lstarrnames, List<string[]> lstarrvalues, List<int[]> lstarrcellstatuses, List<string[]> lstarrcellstatusmessages,
            List<int> lstarrstates, List<string> lstarrstatemessages, List<int> lstarrlocations, List<int> lstarrlefts, List<int> lstarrtops, List<int> lstarrwidths, List<int> lstarrheights)
        {
          
            
            // All eleven lists must have the same number of rows. If any count differs, the method
            // returns with no engine call and no sign of failure to the caller.
            if (((List<string[]>)lstarrnames).Count != ((List<string[]>)lstarrvalues).Count || ((List<string[]>)lstarrnames).Count != ((List<int[]>)lstarrcellstatuses).Count ||((List<string[]>)lstarrnames).Count != ((List<string[]>)lstarrcellstatusmessages).Count ||((List<string[]>)lstarrnames).Count != ((List<int>)lstarrstates).Count ||((List<string[]>)lstarrnames).Count != ((List<string>)lstarrstatemessages).Count ||((List<string[]>)lstarrnames).Count != ((List<int>)lstarrlocations).Count ||((List<string[]>)lstarrnames).Count != ((List<int>)lstarrlefts).Count ||((List<string[]>)lstarrnames).Count != ((List<int>)lstarrtops).Count ||((List<string[]>)lstarrnames).Count != ((List<int>)lstarrwidths).Count ||((List<string[]>)lstarrnames).Count != ((List<int>)lstarrheights).Count)
            {
                return;
            }
            // One packed string per row, indexed like the input lists.
            string[] names = new string[lstarrnames.Count];
            string[] values = new string[lstarrnames.Count];
            string[] cellstatuses = new string[lstarrnames.Count];
            string[] cellstatusmsgs = new string[lstarrnames.Count];

            for (int i =0;i<lstarrnames.Count;i++)
            {
                    
                string[] thenames = lstarrnames[i];
                string[] thevalues = lstarrvalues[i];
                int[] thecellstatuses = lstarrcellstatuses[i];
                string[] thecellstatusmsgs = lstarrcellstatusmessages[i];

                // A row whose four cell arrays differ in length is skipped. Its slots in the four
                // packed arrays stay null, but its row-level values are still sent.
                if (thenames.Length != thevalues.Length || thenames.Length != thecellstatuses.Length || thenames.Length != thecellstatusmsgs.Length)
                {
                    continue;
                }

              

                for (int j =0;j<thenames.Length;j++)
                {
                    // The separator goes before every cell except the first, so a row of n cells
                    // has n-1 separators. Because names[i] starts as null, concatenating the first
                    // cell yields just that cell's text.
                    if (j > 0)
                    {
                        names[i] = names[i] + (char)12;
                        values[i] = values[i] + (char)12;
                        cellstatuses[i] = cellstatuses[i] + (char)12;
                        cellstatusmsgs[i] = cellstatusmsgs[i] + (char)12;
                    }

                    names[i] = names[i] + thenames[j];
                    values[i] = values[i] + thevalues[j];
                    // The integer status is added as its decimal text form.
                    cellstatuses[i] = cellstatuses[i] + thecellstatuses[j];
                    cellstatusmsgs[i] = cellstatusmsgs[i] + thecellstatusmsgs[j];
                }
            }

            // The engine call takes Array references, so each packed string array and list copy is
            // converted to Array first.
            Array arrcellnames = names;
            Array arrcellvalues = values;
            Array arrstring1 = cellstatuses;
            Array arrcellstatushelps = cellstatusmsgs;
            Array arrstates = lstarrstates.ToArray();
            Array arrstatemessages = lstarrstatemessages.ToArray();
            Array arrrowlocations = lstarrlocations.ToArray();
            Array arrrowlefts = lstarrlefts.ToArray();
            Array arrrowtops = lstarrtops.ToArray();
            Array arrrowwidths = lstarrwidths.ToArray();
            Array arrrowheights = lstarrheights.ToArray();

            EngineIf.COMSetLineRows(  m_comengine,  ref   arrcellnames, ref arrcellvalues, ref arrstring1,   ref  arrcellstatushelps,  ref  arrstates, ref arrstatemessages, ref arrrowlocations, ref arrrowlefts,
                ref arrrowtops, ref arrrowwidths, ref arrrowheights);



            // The refresh is optional. Skipping it leaves the .NET line data as it was before the
            // write, until the next refresh.
            if (bsyncdotnet)
            {
                RefreshLineDataFromCOM_DLLMethod();
            }
        }


        /// <summary>
        /// Rebuilds the engine's line data from names and values only, one cell at a time.
        /// </summary>
        public override void SetLineDataCOMSupport(List<string[]> rownames, List<string[]> rowvalues)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetLineDataCOMSupport", true, 1);

            SyncLineDataWithDotNetAndCOM_DLLMethod(rownames, rowvalues);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetLineDataCOMSupport successfully completed", true, 1);
        }


        /// <summary>
        /// Clears the .NET line rows, resets the engine's line data, and then creates one engine
        /// row per entry in rownames. Each name is resolved to a profile line header, and the
        /// matching value is written at 1-based row i+1 and 1-based column headeridx+1. If there is
        /// no engine, the method returns before clearing anything.
        /// </summary>
        private void SyncLineDataWithDotNetAndCOM_DLLMethod(List<string[]> rownames, List<string[]> rowvalues)
        {
            int i = 0;
            int headeridx = 0;

            if (m_comengine == null)
            {
                return;
            }

            ((List<LineData>)m_linedata).Clear();
            


            // The engine's line data is reset before any rows are created, so rows from earlier
            // calls are not kept.
            EngineIf.COMInitLineData(m_comengine);


            foreach (string[] names in rownames)
            {
                int j = 0;
                EngineIf.COMCreateLineData( m_comengine);
                // rowvalues must have an entry for every row in rownames, and each values array
                // needs at least as many items as its names array.
                string[] values = (string[])((List<string[]>)rowvalues)[i];
                foreach (string name in names)
                {
                    LineHeader objlineheader = m_profile.FindLineHeader(name, ref headeridx);
                    
                    

                    // A name with no matching header is skipped. j still advances past it, so
                    // later values stay paired with their own names.
                    if(objlineheader != null)
                    {
                       EngineIf.COMSetLineItemDataString(m_comengine, i + 1, headeridx + 1, 2, values[j]);
                       
                    }

                    j++;

                }

                 i++;
                 
            }

            


        }

        #endregion definition

        #region methods

        /// <summary>
        /// Reports whether an engine reference exists, filling strerrmsg with a message when it
        /// does not. Most actions below call this first.
        /// </summary>
        public bool COMAvailable(ref string strerrmsg)
        {
            if (m_comengine == null)
            {
                strerrmsg = "Unable to reference server object, check DbCapture installation";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Guard used before any action that needs the queue entry. It sets strerrmsg when the
        /// entry is missing.
        /// </summary>
        private bool QueueEntryAvailable(ref string strerrmsg)
        {
            if (m_queueentry == null)
            {
                strerrmsg = "Cannot set property, no queue entry header is assigned.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Guard used by actions that read or save the template. It sets strerrmsg when no template
        /// is assigned.
        /// </summary>
        private bool TemplateAvailable(ref string strerrmsg)
        {
            if (m_template == null)
            {
                strerrmsg = "Cannot set property, document does not have template assigned.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the engine's validation script and re-reads all document data. Returns false with
        /// the engine's message if the script fails. Validation is audited with final argument 0,
        /// which Accept uses as 1 after a manual accept.
        /// </summary>
        public override bool Validate(ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.Validate", true, 1);

            bool bstatus = false;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            // Document state is logged before and after the engine call, so the log shows both
            // states.
            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about COM:dbcsDbFormValidationScript",
                false, 1);
            bstatus = EngineIf.dbcsDbFormValidationScript(m_comengine, ref strerrmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsDbFormValidationScript complete",
                false, 1);

            if (!bstatus)
            {
                return false;
            }

            // The full refresh runs only after the script succeeds. On failure, the .NET side
            // keeps its pre-validation data.
            RefreshFromCOM_DLLMethod(true);

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);


            DbAuditHelper.DbAuditValidationMessage(this, m_username, m_username,
                m_dblienvironment, m_queueentry.DocId, 0);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.Validate successfully completed", true, 1);

            return true;
        }

        /// <summary>
        /// This overload passes true as bpresavetemplate to the shared implementation.
        /// </summary>
        public override bool ProcessOCRData(ref string strerrmsg)
        {
            bool status = false;

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ProcessOCRData", true, 1);

            status = _ProcessOCRData(true, ref strerrmsg);


            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ProcessOCRData completed", true, 1);
            return status;
        }

        public override bool ProcessOCRData(bool bpresavetemplate, ref string strerrmsg)
        {
            bool status = false;

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ProcessOCRData", true, 1);

            status = _ProcessOCRData(bpresavetemplate, ref strerrmsg);


            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ProcessOCRData completed", true, 1);
            return status;
        }


        /// <summary>
        /// Saves a dirty template (when permitted), clears the dirty flags, checks permission bits
        /// 1 and 4, runs engine OCR processing, and then re-reads data, rebuilds primary and
        /// secondary IDs, and extracts identifiers and tags. Any failing step returns false at
        /// once, so the steps after it do not run.
        /// </summary>
        private bool _ProcessOCRData(bool bpresavetemplate, ref string strerrmsg)
        {

            bool bstatus = false;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!TemplateAvailable(ref strerrmsg))
            {
                return false;
            }

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            // The template is saved here, before OCR, so processing runs against the edited
            // template.
            if ((bool)m_templateisdirty)
            {
                if ((bool)m_primaryisdirty || (bool)m_secondaryisdirty)
                {
                    // When the primary or secondary ID changed and the queue entry has a subtype
                    // other than empty or "0", the secondary is also marked dirty and the
                    // template's Disambiguate is set to 1 before the save.
                    if (!string.IsNullOrEmpty(m_queueentry.TemplateSubType) && m_queueentry.TemplateSubType != "0")
                    {
                        m_secondaryisdirty = true;
                        m_template.Disambiguate = 1;
                    }
                }

                // The save needs permission bit 65536. Without that bit, template edits are not
                // saved, yet the dirty flags below are still cleared.
                if ((m_permissions & 65536) != 0)
                {
                    Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "_ProcessOCRData:about to COM:dbcsSaveTemplate",
                        false, 1);

                    // A failed save returns before the flags are cleared, so the template stays
                    // dirty for a later attempt.
                    if (!SaveTemplate(ref strerrmsg))
                    {
                        return false;
                    }

                }


            }

            // These flags are reached and cleared after a successful save, when the bit-65536 save
            // was not attempted, or when nothing was dirty.
            SetTemplateIsDirty(false);
            SetPrimaryIsDirty(false);
            SetSecondaryIsDirty(false);

            if (m_comengine == null)
            {
                strerrmsg = "Unable perform operation, missing COM reference";
                return false;
            }

            if (m_clientsession == null)
            {
                strerrmsg = "Unable perform operation, missing session reference";
                return false;
            }

            // Both permission bits 1 and 4 must be set. Each missing bit gives the same message.
            if ((m_permissions & 1) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }


            if ((m_permissions & 4) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsProcessOCRData",
                false, 1);
            bstatus = EngineIf.dbcsProcessOCRData(m_comengine, ref strerrmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsProcessOCRData complete",
                false, 1);


            if (!bstatus)
            {
                return false;
            }

            // The full refresh must come before the ID rebuild and extraction, because those read
            // the refreshed document.
            RefreshFromCOM_DLLMethod(true);



            CreatePrimaryID();
            CreateSecondaryID();

            if (!ExtractDocumentIdentifiers(ref strerrmsg))
            {
                return false;
            }

            // Tags are extracted with "#~NONE~#" as the first argument and both flags false.
            if (!ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
            {
                return false;
            }

            DbAuditHelper.DbAuditValidationMessage(this, m_username, m_username,
                 m_dblienvironment, m_queueentry.DocId, 0);

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            return bstatus;
        }

       /// <summary>
       /// Converts the DataLocation of each ID into a page number and extracts the primary and then
       /// the secondary data from it. Special values are mapped as follows: 0 maps to
       /// firstsheetfirstpagenum, -1 to lastsheetfirstpagenum, -10 to firstsheetsecondpagenum and
       /// -11 to lastsheetsecondpagenum. Any other value is used as given, so 3 stays 3.
       /// </summary>
       public bool ExtractDocumentIdentifiers(ref string strerrmsg)
        {
            int datalocation = 0;

            // The last sheet is addressed as m_lastsheetindex - 1, and the first sheet as index 0.
            int lastsheetfirstpagenum = GetDocPage(m_lastsheetindex - 1, false);
            int lastsheetsecondpagenum = GetDocPage(m_lastsheetindex - 1, true);
            int firstsheetfirstpagenum = GetDocPage(0, false);
            int firstsheetsecondpagenum = GetDocPage(0, true);

            if (m_primaryid.DataLocation == 0)
            {
                datalocation = firstsheetfirstpagenum;
            }
            else if (m_primaryid.DataLocation == -1)
            {
                datalocation = lastsheetfirstpagenum;
            }
            else if (m_primaryid.DataLocation == -10)
            {
                datalocation = firstsheetsecondpagenum;
            }
            else if (m_primaryid.DataLocation == -11)
            {
                datalocation = lastsheetsecondpagenum;
            }
            else
            {
                datalocation = m_primaryid.DataLocation;
            }

            // An extraction that returns false counts as failure only when it also set strerrmsg.
            // A silent false, such as ExtractSecondaryData when SecondaryConfigurationAllowed() is
            // false, lets processing continue.
            if (!ExtractPrimaryData(datalocation, ref strerrmsg) && strerrmsg != "")
            {
                return false;
            }

            if (m_secondaryid.DataLocation == 0)
            {
                datalocation = firstsheetfirstpagenum;
            }
            else if (m_secondaryid.DataLocation == -1)
            {
                datalocation = lastsheetfirstpagenum;
            }
            else if (m_secondaryid.DataLocation == -10)
            {
                datalocation = firstsheetsecondpagenum;
            }
            else if (m_secondaryid.DataLocation == -11)
            {
                datalocation = lastsheetsecondpagenum;
            }
            else
            {
                datalocation = m_secondaryid.DataLocation;
            }

            
            if ( !ExtractSecondaryData(datalocation, ref strerrmsg) && strerrmsg != "")
            {
                return false;
            }

            return true;
        }

       
       


        /// <summary>
        /// Puts the document on hold through the engine, passing message by reference. Afterwards
        /// it re-reads the queue entry and writes a reject audit with true and the message.
        /// </summary>
        public override bool OnHold(string message, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.OnHold", true, 1);

            bool bstatus = false;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsOnHoldUnlockedDocument",
                false, 1);
            bstatus = EngineIf.dbcsOnHoldUnlockedDocument(m_comengine, ref message, ref strerrmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsOnHoldUnlockedDocument complete",
                false, 1);

            // The queue entry is refreshed even when the engine call failed, so its state matches
            // the engine either way.
            m_queueentry.RefreshFromCOM_DLLMethod();

            if (!bstatus)
            {
                return false;
            }

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);


            DbAuditHelper.DbAuditRejectMessage(this, m_username, m_username, m_dblienvironment,
                m_queueentry.DocId, true, message);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.OnHold successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Reinstates the document through the engine. On success it writes two audits: a reject
        /// audit with false and an empty message, then a validation audit with 0.
        /// </summary>
        public override bool Reinstate(ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.Reinstate", true, 1);

            bool bstatus = false;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsReinstateUnlockedDocument", false, 1);
            bstatus = EngineIf.dbcsReinstateUnlockedDocument(m_comengine, ref strerrmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsReinstateUnlockedDocument complete", false, 1);

            if (bstatus)
            {
                DbAuditHelper.DbAuditRejectMessage(this, m_username, m_username, m_dblienvironment,
                m_queueentry.DocId, false, "");

                DbAuditHelper.DbAuditValidationMessage(this, m_username, m_username, m_dblienvironment,
                        m_queueentry.DocId, 0);
            }

            // As in OnHold, the queue entry is refreshed whether or not the engine call succeeded.
            m_queueentry.RefreshFromCOM_DLLMethod();

            if (!bstatus)
            {
                return false;
            }

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.Reinstate successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Deletes the document through the engine and merges the outcome into strerrmsg. A
        /// deletestatus of 1 or 2 adds a warning or error line, and deletestatusmsg is appended
        /// after that. For example, with status 2, an empty strerrmsg and deletestatusmsg "x", the
        /// result is "Delete script error", a newline, then "x". Even when the engine call
        /// succeeds, the method returns false unless the refreshed queue entry's DBCState is -1.
        /// </summary>
        public override bool Delete(string message, ref int deletestatus, ref string deletestatusmsg, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.Delete", true, 1);
            bool bstatus = false;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsDeleteUnlockedDocument", false, 1);
            bstatus = EngineIf.dbcsDeleteUnlockedDocument(m_comengine, ref message, ref strerrmsg, ref deletestatus, ref deletestatusmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsDeleteUnlockedDocument", false, 1);

            m_queueentry.RefreshFromCOM_DLLMethod();

            if (!bstatus)
            {
                return false;
            }

            // Each message part is joined to the text before it with a newline, and only when that
            // text is non-empty, so there is never a leading newline.
            if (deletestatus == 1)
            {
                if (strerrmsg != "")
                {
                    strerrmsg = strerrmsg + "\n";
                }
                strerrmsg = strerrmsg + "Delete script warning";
            }

            if (deletestatus == 2)
            {
                if (strerrmsg != "")
                {
                    strerrmsg = strerrmsg + "\n";
                }
                strerrmsg = strerrmsg + "Delete script error";
            }

            if (deletestatusmsg != "")
            {
                if (strerrmsg != "")
                {
                    strerrmsg = strerrmsg + "\n";
                }
                strerrmsg = strerrmsg + deletestatusmsg;
            }

            // The state check puts its own message first and keeps the script messages after it,
            // on the following lines.
            if (m_queueentry.DBCState != -1)
            {
                string olderrmsg = strerrmsg;
                strerrmsg = "DbCapture state has not been set to delete status";
                if (olderrmsg != "")
                {
                    strerrmsg = strerrmsg + "\n" + olderrmsg;
                }

                return false;
            }

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);
            DbAuditHelper.DbAuditDeleteMessage(this, m_username, m_username, m_dblienvironment,
                m_queueentry.DocId, message);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.Delete successfully completed", true, 1);
            return true;
        }

        /// <summary>
        /// Runs a manual accept and returns a state code. For nstate below 5, the engine accept
        /// decides the result: a failure gives 1, on hold gives 2, and otherwise StatusAbsolute()
        /// gives 0, 1 or another value, which map to 5, 3 and 4. Any result other than 5 restores
        /// the template's user data and returns that code. For example, with no hold and a
        /// StatusAbsolute() result of 1, the method returns 3. A caller passing 5 skips the engine
        /// and goes straight to the accept branch, while 6 or more is returned as is.
        /// </summary>
        public override int Accept(ref string strrejectmsg, int nstate, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.Accept", true, 1);

            bool bstatus = false;
            bool bonhold = false;

            bool _bReextractRequired = false;

            

            if (!COMAvailable(ref strerrmsg))
            {
                // Guard failures return 0, a code the state logic below never produces.
                return 0;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return 0;
            }

            if (!TemplateAvailable(ref strerrmsg))
            {
                return 0;
            }

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            // The template's user data is saved so the change made by UserDataAssignFromDocument
            // can be undone when the accept does not complete.
            string olduserdata = m_template.UserData;
            int olduserdataprimary = m_template.UserDataPrimary;

            UserDataAssignFromDocument(ref _bReextractRequired);

            if (nstate < 5)
            {
                // The updated user data is pushed to the engine before dbcsManualAccept, so the
                // accept sees it.
                m_template.UpdateUserDataToCOM_DLLMethod(m_template.UserData, m_template.UserDataPrimary);

                Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about COM:dbcsManualAccept",
                    false, 1);
                bstatus = EngineIf.dbcsManualAccept(m_comengine, ref bonhold, ref strrejectmsg, ref strerrmsg);
                Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsManualAccept complete", false, 1);


                if (bstatus)
                {
                    DbAuditHelper.DbAuditValidationMessage(this, m_username, m_username, m_dblienvironment,
                        m_queueentry.DocId, 1);
                }

                // The refresh runs whether or not the accept succeeded, so the .NET data reflects
                // the engine after the attempt.
                RefreshFromCOM_DLLMethod(true);

                if (!bstatus)
                {
                    nstate = 1;
                }
                else if (bonhold)
                {
                    nstate = 2;
                }
                else
                {
                    int mandatoryresult = StatusAbsolute();
                    if (mandatoryresult == 0)
                    {
                        nstate = 5;
                    }
                    else if (mandatoryresult == 1)
                    {
                        nstate = 3;
                    }
                    else
                    {
                        nstate = 4;
                    }
                }
            }


            if (nstate != 5)
            {
                m_template.UserData = olduserdata;
                m_template.UserDataPrimary = olduserdataprimary;

                Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);
                return nstate;
            }

            // The flags are set on the queue entry and then written back to the engine with
            // UpdateToCOM_DLLMethod.
            m_queueentry.ManuallyAccepted = true;
            m_queueentry.Reject = false;
            m_queueentry.DBCState = 3;
            m_queueentry.UpdateToCOM_DLLMethod();

            // When UserDataAssignFromDocument reported that re-extraction is needed, the template
            // is marked dirty so a later save or process picks it up.
            if (_bReextractRequired)
            {
                SetTemplateIsDirty(true);
            }

            CandidatesToTemplateZones();
            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.Accept successfully completed", true, 1);

            return 5;
        }


        /// <summary>
        /// Turns OCR candidates into template extraction zones for tags that want automatic
        /// templating. This requires permission bits 1, 8 and 16, and returns silently if any is
        /// missing. Any error text from _AddTagExtraction is discarded.
        /// </summary>
        private void CandidatesToTemplateZones()
          {
             

            string strerrmsg = "";
            if ((m_permissions & 1) == 0)
            {
                return;
            }

            if ((m_permissions & 8) == 0)
            {
                return;
            }


            if ((m_permissions & 16) == 0)
            {
                return;
            }

            OCRText objcandidate;

            foreach (Tag objtag in m_tags)
            {
                // Only tags with an Extraction set to AutoTemplate 1, a data type other than
                // Table, and no Region yet qualify, so tags that already have a region are left
                // unchanged.
                if (objtag.Extraction != null && objtag.Extraction.AutoTemplate == 1 && objtag.DataType != (int)DbCapCommon.DataTypes.Table && objtag.Extraction.Region == null)
                {

                    objcandidate = FindBestCandidate(objtag);

                    if (objcandidate != null)
                    {
                        // The candidate's rectangle becomes the zone, on the tag's own
                        // DataLocation.
                        _AddTagExtraction(objtag,  objtag.DataLocation, objcandidate.Left,
                            objcandidate.Top, objcandidate.Width, objcandidate.Height, ref strerrmsg);
                    }
                }

            }


        }


        /// <summary>
        /// Returns the first candidate in the group keyed by the tag's name, or null when no group
        /// exists or the group is empty.
        /// </summary>
        private OCRText FindBestCandidate(Tag objtag)
        {
            OCRText ocrcandidate = null;


            CandidatesGroup objgrp = m_candidates.FindByRef(objtag.Name);

            if (objgrp == null)
            {
                return null;
            }

      

            if (objgrp.Count > 0)
            {
                ocrcandidate = objgrp[0];
            }

            return ocrcandidate;
        }

        /// <summary>
        /// Runs the engine's document filter and re-reads data with false as the refresh flag. The
        /// result of dbcsFilterDocument is not checked, so this returns true whenever both guards
        /// pass.
        /// </summary>
        public bool FilterDocument(ref string strerrmsg)
        {
            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            EngineIf.dbcsFilterDocument(m_comengine);
            RefreshFromCOM_DLLMethod(false);
            return true;
        }


        /// <summary>
        /// Runs line-level region extraction with breextractrequired set to true, then validates
        /// the document. It needs permission bits 1 and 4. Validate already refreshes fully on
        /// success, and a second full refresh follows.
        /// </summary>
        public override bool ExtractLineLevelData(ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ExtractLineLevelData", true, 1);

            bool bstatus = false;
            bool breextractrequired = true;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            if ((m_permissions & 1) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }


            if ((m_permissions & 4) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }

            bstatus = EngineIf.dbcsExtractOCRRegionsLineLevel(m_comengine, ref breextractrequired, ref strerrmsg);

            if (!bstatus)
            {
                return false;
            }

            // A validation failure returns false after extraction has already been applied in the
            // engine.
            if (!Validate(ref strerrmsg))
            {
                return false;
            }

            RefreshFromCOM_DLLMethod(true);

            return true;
        }


        /// <summary>
        /// Same engine extraction as ExtractLineLevelData, but with breextractrequired false, no
        /// permission check, no validation, and a refresh with false.
        /// </summary>
        private bool CalculateLineLevelData(ref string strerrmsg)
        {
            bool bstatus = false;
            bool breextractrequired = false;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }


            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            bstatus = EngineIf.dbcsExtractOCRRegionsLineLevel(m_comengine, ref breextractrequired, ref strerrmsg);

            if (!bstatus)
            {
                return false;
            }

            RefreshFromCOM_DLLMethod(false);

            return true;
        }

        /// <summary>
        /// Returns false only when TemplateType parses as an integer from 1 to 255. For example,
        /// "3" gives false, while "0", "256", "abc" or an empty string give true.
        /// </summary>
        public bool FloatingTextIdRequired()
        {
            int idx = 0;
            bool val = true;

            if (int.TryParse(m_queueentry.TemplateType, out idx))
            {
                if (idx > 0 && idx < 256)
                {
                    val = false;
                }
            }

            return val;
        }

        /// <summary>
        /// Extracts the secondary ID from the given page, using m_secondaryid's rectangle, then
        /// refreshes with false. Returns false without setting strerrmsg when
        /// SecondaryConfigurationAllowed() is false, which ExtractDocumentIdentifiers treats as
        /// success.
        /// </summary>
        public bool ExtractSecondaryData(int datalocation, ref string strerrmsg)
        {
            string newisid = "";
            bool bstatus = false;

            if (!COMAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!QueueEntryAvailable(ref strerrmsg))
            {
                return false;
            }

            if (!SecondaryConfigurationAllowed())
            {
                return false;
            }

            int x = m_secondaryid.Left;
            int y = m_secondaryid.Top;
            int width = m_secondaryid.Width;
            int height = m_secondaryid.Height;

            string sCanUseDBSecureID = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "QueueTable2250", "1");
            // The engine extraction is skipped only when the registry setting (default "1") is "1"
            // and m_secondaryid.Text is already non-empty. In that case the method returns true
            // and the existing text is kept.
            if ((sCanUseDBSecureID != "1")
                || ((sCanUseDBSecureID == "1") && (String.IsNullOrEmpty(m_secondaryid.Text))
                ))
            {
                // Position and size are passed by reference, so the engine may return adjusted
                // values in these locals. newisid is not used afterwards.
                bstatus = EngineIf.dbcsExtractSecondaryData(m_comengine, ref  datalocation, ref x, ref y, ref width, ref height, ref newisid, ref strerrmsg);

                if (!bstatus)
                {
                    return false;
                }

                RefreshFromCOM_DLLMethod(false);
            }
            
            return true;
        }






        #endregion methods




    }


}
