/*
 * Moves a document's capture data between the capture engine COM object, text files on disk and
 * the flat string arrays returned to callers. Candidates come either from engine calls or from a
 * cdt file under the queue directory, chosen by a registry setting, and are then flattened into
 * one string array. Line-entry rows and line data are pulled from the engine in bulk as
 * form-feed-delimited strings and split into LineItemData objects, while
 * UpdateLineDataToCOM_DLLMethod pushes m_linedata back to the engine. Tag methods log the call and
 * forward it to the Tag at a given position in m_tags. Write and Read save and restore the
 * document as labelled text lines, so their section order must match.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using QuaneRo;
using DbCapCommon;
using DbCapRemote;

namespace DbCaptureLib
{
    public partial class Document : DocumentDef
    {
        #region Public Methods

        /// <summary>
        /// Fills m_candidates from one of two sources and returns them flattened by
        /// CandidatesToStringArray. It returns false without touching the list when the COM check
        /// fails, and also when the cdt file exists but cannot be parsed. A missing cdt file is not
        /// an error: the list stays empty and the caller gets the one-element array {"0"}.
        /// </summary>
        public override bool GetCandidates(ref string[] arrcandidates, ref string strerrmsg)
        {
            string cdtdir = "";
            string oldcandextmethod = "";

            // COMAvailable sets strerrmsg itself, so the caller gets its message unchanged.
            if (!COMAvailable(ref strerrmsg))
                return false;

            // Clearing first means a missing cdt file or a failed read never leaves candidates
            // from an earlier call in the list.
            m_candidates.Clear();           // Should be an empty list until else filled below

            // Get the capture engine COM DLL to extract any candidates on this document
            cdtdir = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture Server\\Default", "QueueDir", "");
            // The separator must be in place before the document folder is appended. With DocId
            // 123 the path ends in 123\123cdt.dat under the queue directory.
            Globals.AppendTrailingDirSeparators(ref cdtdir);
            cdtdir = cdtdir + m_queueentry.DocId + "\\" + m_queueentry.DocId + "cdt.dat";

            // The default "0" selects the file route, so only an explicit "1" in the registry uses
            // the engine calls.
            oldcandextmethod = RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\Version One\\DbCapture Server\\Default", "oldcdtmethod", "0");

            if (oldcandextmethod == "1")
            {
                // The engine is told to search for candidates first; the refresh below then reads
                // the groups that search produced, so the two calls must stay in this order.
                EngineIf.dbcsCandidatesSearch(m_comengine);
                // This call replaces m_candidates with a new collection, so the Clear above has no
                // effect on this route.
                RefreshCandidatesFromCOM_DLLMethod(ref m_candidates);
            }
            else
            {
                if (File.Exists(cdtdir))
                {
                    // ReadCdt adds groups to the list it is given, which the Clear above has
                    // already emptied.
                    if (!ReadCdt(cdtdir, ref m_candidates, ref strerrmsg))
                    {
                        Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "Failed to read candidate extaction.", true);
                        // The parse error is logged as a separate event after the general failure
                        // message and is also returned to the caller through strerrmsg.
                        Globals.LogServerEvent(strerrmsg, false);
                        return false;
                    }
                }
            }

            // The array is built from whichever route filled m_candidates, so callers see the same
            // layout either way.
            arrcandidates = CandidatesToStringArray(m_candidates);
            if (arrcandidates == null)
            {
                strerrmsg = "Unexpected error occurred during candidates retrieval";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flattens the candidate groups into one string list. The first element is the group
        /// count. Each group then adds Reference, DataLocation and its candidate count, and each
        /// candidate adds Value, Left, Top, Width and Height. For one group holding two candidates
        /// the array holds 1 + 3 + 2 × 5 = 14 strings. Returns null only when the collection itself
        /// is null.
        /// </summary>
        private string[] CandidatesToStringArray(CandidateGroups objcandidates)
        {
            string[] arrstr = null;

            if (objcandidates == null)
                return null;

            List<String> list = new List<String>();
            // The leading count lets a reader know how many group blocks follow without scanning
            // the whole array.
            list.Add(objcandidates.Count.ToString());
            foreach (CandidatesGroup candidategroup in objcandidates)
            {
                list.Add(candidategroup.Reference);
                list.Add(candidategroup.DataLocation.ToString());
                // Each per-group count tells a reader how many five-string candidate blocks follow
                // before the next group starts.
                list.Add(candidategroup.Count.ToString());
                foreach (OCRText ocrtext in candidategroup)
                {
                    list.Add(ocrtext.Value);
                    list.Add(ocrtext.Left.ToString());
                    list.Add(ocrtext.Top.ToString());
                    list.Add(ocrtext.Width.ToString());
                    list.Add(ocrtext.Height.ToString());
                }
            }
            arrstr = list.ToArray();
            return arrstr;
        }

        // DLL-based candidate extraction data entered into cdt file format
        public bool ReadCdt(string filename, ref CandidateGroups objcandidates, ref string strerrmsg)
        {
            // The cdt layout is one ignored header line, a group count, and then per group a
            // reference line, a candidate count and five lines per candidate (value, left, top,
            // width, height). Unlike the flattened array, the file has no data location line per
            // group. Groups are appended to objcandidates, which this method does not clear.
            int index = 0;
            int candidatecount = 0;
            int candidatevalue = 0;
            int arrlength = 0;
            string strvalue = "";
            StreamReader sr = null;

            if (!File.Exists(filename))
            {
                // A missing file is reported as a failure here, but GetCandidates checks
                // File.Exists first, so that path never reaches this branch.
                strerrmsg = "File does not exist";
                return false;
            }
            try
            {
                sr = new StreamReader(filename, System.Text.Encoding.Default);
                // The first line is read and discarded; nothing in it is checked.
                Common.ReadLine(sr);

                strvalue = Common.ReadLine(sr);
                // A non-numeric group count stops the read before any group is added.
                if (!Int32.TryParse(strvalue, out arrlength))
                {
                    strerrmsg = "Illegal candidate data file format";
                    return false;
                }

                // Each iteration consumes exactly two header lines plus five lines per candidate,
                // so a wrong count throws the rest of the file out of step.
                for (index = 0; index < arrlength; index++)
                {
                    CandidatesGroup group = new CandidatesGroup();
                    // The reference is taken as read, with no check; only the numeric lines are
                    // validated.
                    group.Reference = Common.ReadLine(sr);

                    strvalue = Common.ReadLine(sr);
                    // If the candidate count line is not numeric the method returns false, but
                    // groups read before this one stay in objcandidates.
                    if (!Int32.TryParse(strvalue, out candidatecount)) 
                    {
                        strerrmsg = "Illegal candidate data file format";
                        return false;
                    }

                    for (int i = 0; i < candidatecount; i++)
                    {
                        OCRText ocrtext = new OCRText();
                        // The candidate text is taken verbatim, so it may hold any characters
                        // except a line break.
                        ocrtext.Value = Common.ReadLine(sr);

                        strvalue = Common.ReadLine(sr);
                        // The same parse-or-fail step repeats for Left, Top, Width and Height. A
                        // bad value stops the read, and the group in progress is never added
                        // because group.Add happens after all four values.
                        if (!Int32.TryParse(strvalue, out candidatevalue))
                        {
                            strerrmsg = "Illegal candidate data file format";
                            return false;
                        }
                        ocrtext.Left = candidatevalue;
                        strvalue = Common.ReadLine(sr);
                        if (!Int32.TryParse(strvalue, out candidatevalue))
                        {
                            strerrmsg = "Illegal candidate data file format";
                            return false;
                        }
                        ocrtext.Top = candidatevalue;
                        strvalue = Common.ReadLine(sr);
                        if (!Int32.TryParse(strvalue, out candidatevalue))
                        {
                            strerrmsg = "Illegal candidate data file format";
                            return false;
                        }
                        ocrtext.Width = candidatevalue;
                        strvalue = Common.ReadLine(sr);
                        if (!Int32.TryParse(strvalue, out candidatevalue))
                        {
                            strerrmsg = "Illegal candidate data file format";
                            return false;
                        }
                        ocrtext.Height = candidatevalue;
                        group.Add(ocrtext);
                    }
                    // A group is only added once all of its candidates have parsed.
                    objcandidates.Add(group);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any I/O or parse exception is reported through strerrmsg instead of being thrown
                // to the caller.
                strerrmsg = e.Message;
                return false;
            }
            finally
            {
                // The finally block closes the reader on every exit path, including the early
                // returns for bad format.
                if (sr != null)
                    sr.Close();
            }
        }
                
        /// <summary>
        /// Builds a fresh candidate collection by querying the engine item by item. Groups and the
        /// candidates inside them are indexed from 1. The last argument selects the field: 1 is the
        /// text, and 2 to 5 are Left, Top, Width and Height. Because objcandidates is replaced, a
        /// null engine leaves the caller with an empty collection rather than its old one.
        /// </summary>
        private void RefreshCandidatesFromCOM_DLLMethod(ref CandidateGroups objcandidates)
        {
            CandidatesGroup objcandidatesgroup;
            OCRText objocrtext;
            Int32 idx;
            Int32 iidx;
            Int32 numCandidateGroups;
            Int32 numGroupCandidates;

            // Assigning through the ref parameter replaces the caller's collection before the null
            // check, so an empty collection is returned even when no engine is present.
            objcandidates = new CandidateGroups();

            if (m_comengine == null)
                return;

            numCandidateGroups = EngineIf.COMGetNumCandidateGroups(m_comengine);
            // The loop runs from 1 to the reported count inclusive; zero groups leaves the
            // collection empty.
            for (idx = 1; idx <= numCandidateGroups; idx++)
            {
                objcandidatesgroup = new CandidatesGroup();
                // Only field 1 of the group data is read, and it is used as the group's Reference.
                objcandidatesgroup.Reference = EngineIf.COMGetCandidateGroupsDataString(m_comengine, idx, 1);
                
                numGroupCandidates = EngineIf.COMGetNumGroupCandidates(m_comengine, idx);
                // Candidate indices are also 1-based and inclusive, so a group count of 3 means
                // indices 1, 2 and 3.
                for (iidx = 1; iidx <= numGroupCandidates; iidx++) 
                {
                    objocrtext = new OCRText();
                    objocrtext.Value = EngineIf.COMGetCandidateDataString(m_comengine, idx, iidx, 1);
                    objocrtext.Left = EngineIf.COMGetCandidateDataInt(m_comengine, idx, iidx, 2);
                    objocrtext.Top = EngineIf.COMGetCandidateDataInt(m_comengine, idx, iidx, 3);
                    objocrtext.Width = EngineIf.COMGetCandidateDataInt(m_comengine, idx, iidx, 4);
                    objocrtext.Height = EngineIf.COMGetCandidateDataInt(m_comengine, idx, iidx, 5);

                    objcandidatesgroup.Add(objocrtext);
                }
                objcandidates.Add(objcandidatesgroup);
            }    
        }

        /// <summary>
        /// Resets m_lineentryrow and rebuilds it from the engine.
        /// </summary>
        public void RefreshLineEntryRowFromCOM_DLLMethod()
        {
            if (m_comengine == null)
                return;
            // Setting the row to null first means that when the engine returns no line entries the
            // bulk method's early return leaves null, not the previous row.
            m_lineentryrow = null;
            RefreshLineEntryRowBulk_DLLMethod();
        }

        // Purpose is to abstract the retrieval of line data to a separate process, ultimately
        //  communicating with the capture engine COM DLL
        private void RefreshLineEntryRowBulk_DLLMethod()
        {
            Int32 intvalue;
            // These zero-length arrays are placeholders for the ref parameters; the engine call is
            // expected to replace them with filled arrays.
            Array arrlineentryname = Array.CreateInstance(typeof(string), 0);
            Array arrlineentryvalue = Array.CreateInstance(typeof(string), 0);
            Array arrlineentrystatus = Array.CreateInstance(typeof(string), 0);
            Array arrlineentrystatusmessage = Array.CreateInstance(typeof(string), 0);
            Array arrlineentrywidth = Array.CreateInstance(typeof(string), 0);
            Array arrlineentryleft = Array.CreateInstance(typeof(string), 0);
            Array arrlineentrytop = Array.CreateInstance(typeof(string), 0);
            Array arrlineentryheight = Array.CreateInstance(typeof(string), 0);
            Array arrlineentryextra = Array.CreateInstance(typeof(string), 0);
            Array arrlineentrytype = Array.CreateInstance(typeof(string), 0);
            Array arrlineentryoptionminindex = Array.CreateInstance(typeof(string), 0);
            Array arrlineentryoptionmaxindex = Array.CreateInstance(typeof(string), 0);

            Array arrstatus = Array.CreateInstance(typeof(int), 0);
            Array arrstatusmessage = Array.CreateInstance(typeof(string), 0);
            Array arrlocation = Array.CreateInstance(typeof(int), 0);
            Array arrleft = Array.CreateInstance(typeof(int), 0);
            Array arrtop = Array.CreateInstance(typeof(int), 0);
            Array arrwidth = Array.CreateInstance(typeof(int), 0);
            Array arrheight = Array.CreateInstance(typeof(int), 0);

            Array arroptionkeyname = Array.CreateInstance(typeof(string), 0);
            Array arroptionvalue = Array.CreateInstance(typeof(string), 0);
            
            Int32 i = 0;

            // The argument order must match the engine's signature exactly; the line-entry arrays
            // are passed left, top, width, height even though they are declared in a different
            // order above.
            EngineIf.COMGetLineEntryRow(m_comengine,
                ref arrlineentryname, ref arrlineentryvalue, ref arrlineentrystatus, ref arrlineentrystatusmessage,
                ref arrlineentryleft, ref arrlineentrytop, ref arrlineentrywidth, ref arrlineentryheight,
                ref arrlineentryextra, ref arrlineentrytype, ref arrlineentryoptionminindex, ref arrlineentryoptionmaxindex,
                ref arroptionkeyname, ref arroptionvalue,
                ref arrstatus, ref arrstatusmessage,
                ref arrlocation, ref arrleft, ref arrtop, ref arrwidth, ref arrheight);            

            // An empty name array means the engine returned no row, so m_lineentryrow stays as the
            // caller left it.
            if (arrlineentryname.Length == 0)
                return;

            m_lineentryrow = new LineEntryRow(this);

            // Each split yields one entry per column, and the loop below indexes every split array
            // by the same column number. That only works when all of them have the same number of
            // form-feed-separated parts.
            string[] arrnames = ((string)arrlineentryname.GetValue(i)).Split(new char[]{'\f'});
            string[] arrvalues = ((string)arrlineentryvalue.GetValue(i)).Split(new char[]{'\f'});
            string[] arrstatuses = ((string)arrlineentrystatus.GetValue(i)).Split(new char[]{'\f'});
            string[] arrstatusmessages = ((string)arrlineentrystatusmessage.GetValue(i)).Split(new char[]{'\f'});
            string[] arrwidths = ((string)arrlineentrywidth.GetValue(i)).Split(new char[]{'\f'});
            string[] arrlefts = ((string)arrlineentryleft.GetValue(i)).Split(new char[]{'\f'});
            string[] arrtops = ((string)arrlineentrytop.GetValue(i)).Split(new char[]{'\f'});
            string[] arrheights = ((string)arrlineentryheight.GetValue(i)).Split(new char[]{'\f'});
            string[] arrtypes = ((string)arrlineentrytype.GetValue(i)).Split(new char[]{'\f'});
            string[] arroptionminindices = ((string)arrlineentryoptionminindex.GetValue(i)).Split(new char[]{'\f'});
            string[] arroptionmaxindices = ((string)arrlineentryoptionmaxindex.GetValue(i)).Split(new char[]{'\f'});

            // Row-level status and geometry come from the int and string arrays without splitting,
            // since they hold one value per row.
            m_lineentryrow.Status = (Int32)arrstatus.GetValue(i);
            m_lineentryrow.StatusMessage = (string)arrstatusmessage.GetValue(i);
            m_lineentryrow.Location = (Int32)arrlocation.GetValue(i);
            m_lineentryrow.Left = (Int32)arrleft.GetValue(i);
            m_lineentryrow.Top = (Int32)arrtop.GetValue(i);
            m_lineentryrow.Width = (Int32)arrwidth.GetValue(i);
            m_lineentryrow.Height = (Int32)arrheight.GetValue(i);            

            // need to build line item objects from check boxes and combo boxes
            for (int idxj = 0; idxj < arrnames.Length; idxj++)
            {
                // Both indices start at 0 for each column and only change when the parse succeeds.
                Int32 minindex = 0;
                Int32 maxindex = 0;

                LineItemData lineitemdata = new LineItemData();
                lineitemdata.Name = arrnames[idxj];
                lineitemdata.Value = arrvalues[idxj];
                // A value that does not parse leaves the property as the constructor set it
                // instead of failing the whole row.
                if (Int32.TryParse(arrstatuses[idxj], out intvalue))
                    lineitemdata.Status = intvalue;
                lineitemdata.StatusMessage = arrstatusmessages[idxj];
                if (Int32.TryParse(arrlefts[idxj], out intvalue))
                    lineitemdata.Left = intvalue;
                if (Int32.TryParse(arrtops[idxj], out intvalue))
                    lineitemdata.Top = intvalue;
                if (Int32.TryParse(arrwidths[idxj], out intvalue))
                    lineitemdata.Width = intvalue;
                if (Int32.TryParse(arrheights[idxj], out intvalue))
                    lineitemdata.Height = intvalue;
                if (Int32.TryParse(arrtypes[idxj], out intvalue))
                    lineitemdata.LineEntryType = intvalue;
                if (Int32.TryParse(arroptionminindices[idxj], out intvalue))
                    minindex = intvalue;
                if (Int32.TryParse(arroptionmaxindices[idxj], out intvalue))
                    maxindex = intvalue;

                // A negative minimum is the only way for a column to take no options. For example,
                // min 2 and max 4 add option pool entries 2, 3 and 4, while min -1 skips the pool.
                if (minindex >= 0)
                {
                    for (int idxk = minindex; idxk <= maxindex; idxk++)
                    {
                        KeyPair keypair = new KeyPair();
                        // The pool is indexed directly, so min and max must lie within the option
                        // arrays the engine returned.
                        keypair.Name = (string)arroptionkeyname.GetValue(idxk);
                        keypair.Value = (string)arroptionvalue.GetValue(idxk);
                        lineitemdata.OptionItems.Add(keypair);
                    }
                }

                m_lineentryrow.LineItems.Add(lineitemdata);
            }
        }

        /// <summary>
        /// Rebuilds m_linedata from the engine, unless there is no engine, in which case the
        /// existing lines are kept.
        /// </summary>
        public void RefreshLineDataFromCOM_DLLMethod()
        {
            if (m_comengine == null)
                return;
            RefreshLineDataBulk_DLLMethod();
        }

        /// <summary>
        /// Does for every line what RefreshLineEntryRowBulk_DLLMethod does for the single entry
        /// row. Element i of each array belongs to line i. Its string arrays are split on form
        /// feeds into columns, and its int arrays give that line's status and geometry. All lines
        /// share one option key and value pool indexed by the per-column min and max indices.
        /// </summary>
        private void RefreshLineDataBulk_DLLMethod()
        {
            Int32 intvalue;

            Array arrlinename = Array.CreateInstance(typeof(string), 0);
            Array arrlinevalue = Array.CreateInstance(typeof(string), 0);
            Array arrlinestatus = Array.CreateInstance(typeof(string), 0);
            Array arrlinestatusmessage = Array.CreateInstance(typeof(string), 0);
            Array arrlinewidth = Array.CreateInstance(typeof(string), 0);
            Array arrlineleft = Array.CreateInstance(typeof(string), 0);
            Array arrlinetop = Array.CreateInstance(typeof(string), 0);
            Array arrlineheight = Array.CreateInstance(typeof(string), 0);
            Array arrlineextra = Array.CreateInstance(typeof(string), 0);
            Array arrlinetype = Array.CreateInstance(typeof(string), 0);
            Array arrlineoptionminindex = Array.CreateInstance(typeof(string), 0);
            Array arrlineoptionmaxindex = Array.CreateInstance(typeof(string), 0);

            Array arroptionkeyname = Array.CreateInstance(typeof(string), 0);
            Array arroptionvalue = Array.CreateInstance(typeof(string), 0);
            
            Array arrstatus = Array.CreateInstance(typeof(int), 0);
            Array arrstatusmessage = Array.CreateInstance(typeof(string), 0);
            Array arrlocation = Array.CreateInstance(typeof(int), 0);
            Array arrleft = Array.CreateInstance(typeof(int), 0);
            Array arrtop = Array.CreateInstance(typeof(int), 0);
            Array arrwidth = Array.CreateInstance(typeof(int), 0);
            Array arrheight = Array.CreateInstance(typeof(int), 0);
            
            // As with the entry row, the ref arrays here are placeholders that the engine call
            // replaces; the parameter order must match the engine's signature.
            EngineIf.COMGetLineRows(m_comengine, 
                    ref arrlinename, ref arrlinevalue, ref arrlinestatus, ref arrlinestatusmessage, 
                    ref arrlineleft, ref arrlinetop, ref arrlinewidth, ref arrlineheight, ref arrlineextra, ref arrlinetype,
                    ref arrlineoptionminindex, ref arrlineoptionmaxindex,
                    ref arroptionkeyname, ref arroptionvalue,
                    ref arrstatus, ref arrstatusmessage,
                    ref arrlocation, ref arrleft, ref arrtop, ref arrwidth, ref arrheight);
            
            // The list is cleared only after the engine call, so each refresh replaces the lines
            // instead of adding to them.
            m_linedata.Clear();
            // -1 because arrays contain an empty element at their end from string parsing
            for (int i = 0; i < (arrlinename.Length - 1); i++)
            {
                // The same index i selects the line in both the string arrays and the int arrays,
                // so they must all describe lines in the same order.
                string[] arrnames = ((string)arrlinename.GetValue(i)).Split(new char[]{'\f'});
                string[] arrvalues = ((string)arrlinevalue.GetValue(i)).Split(new char[]{'\f'});
                string[] arrstatuses = ((string)arrlinestatus.GetValue(i)).Split(new char[]{'\f'});
                string[] arrstatusmessages = ((string)arrlinestatusmessage.GetValue(i)).Split(new char[]{'\f'});
                string[] arrwidths = ((string)arrlinewidth.GetValue(i)).Split(new char[]{'\f'});
                string[] arrlefts = ((string)arrlineleft.GetValue(i)).Split(new char[]{'\f'});
                string[] arrtops = ((string)arrlinetop.GetValue(i)).Split(new char[]{'\f'});
                string[] arrheights = ((string)arrlineheight.GetValue(i)).Split(new char[]{'\f'});
                string[] arrtypes = ((string)arrlinetype.GetValue(i)).Split(new char[]{'\f'});
                string[] arroptionminindices = ((string)arrlineoptionminindex.GetValue(i)).Split(new char[]{'\f'});
                string[] arroptionmaxindices = ((string)arrlineoptionmaxindex.GetValue(i)).Split(new char[]{'\f'});

                // The line's position i is passed to the constructor; for example, the third line
                // returned gets index 2.
                LineData linedata = new LineData(this, i);
                linedata.Status = (Int32)arrstatus.GetValue(i);
                linedata.StatusMessage = (string)arrstatusmessage.GetValue(i);
                linedata.Location = (Int32)arrlocation.GetValue(i);
                linedata.Left = (Int32)arrleft.GetValue(i);
                linedata.Top = (Int32)arrtop.GetValue(i);
                linedata.Width = (Int32)arrwidth.GetValue(i);
                linedata.Height = (Int32)arrheight.GetValue(i);

                // Columns follow the split of the name string, so every other split array must
                // have at least as many parts.
                for (int idxj = 0; idxj < arrnames.Length; idxj++)
                {
                    Int32 minindex = 0;
                    Int32 maxindex = 0;

                    LineItemData lineitemdata = new LineItemData();
                    lineitemdata.Name = arrnames[idxj];
                    lineitemdata.Value = arrvalues[idxj];
                    if (Int32.TryParse(arrstatuses[idxj], out intvalue))
                        lineitemdata.Status = intvalue;
                    lineitemdata.StatusMessage = arrstatusmessages[idxj];
                    if (Int32.TryParse(arrlefts[idxj], out intvalue))
                        lineitemdata.Left = intvalue;
                    if (Int32.TryParse(arrtops[idxj], out intvalue))
                        lineitemdata.Top = intvalue;
                    if (Int32.TryParse(arrwidths[idxj], out intvalue))
                        lineitemdata.Width = intvalue;
                    if (Int32.TryParse(arrheights[idxj], out intvalue))
                        lineitemdata.Height = intvalue;
                    if (Int32.TryParse(arrtypes[idxj], out intvalue))
                        lineitemdata.LineEntryType = intvalue;
                    if (Int32.TryParse(arroptionminindices[idxj], out intvalue))
                        minindex = intvalue;
                    if (Int32.TryParse(arroptionmaxindices[idxj], out intvalue))
                        maxindex = intvalue;

                    // As in the entry row, a negative minimum gives no options, and otherwise
                    // every pool index from min to max inclusive is added.
                    if (minindex >= 0)
                    {
                        for (int idxk = minindex; idxk <= maxindex; idxk++)
                        {
                            KeyPair keypair = new KeyPair();
                            keypair.Name = (string)arroptionkeyname.GetValue(idxk);
                            keypair.Value = (string)arroptionvalue.GetValue(idxk);
                            lineitemdata.OptionItems.Add(keypair);
                        }
                    }

                    linedata.LineItems.Add(lineitemdata);
                }
                m_linedata.Add(linedata);
            }
        }

        /// <summary>
        /// Sends m_linedata back to the engine. The engine's line data is reset once, and then each
        /// line gets its own create call before it pushes its fields, so every
        /// UpdateToCOM_DLLMethod call follows a matching COMCreateLineData. With an empty
        /// m_linedata the engine is only reset.
        /// </summary>
        public void UpdateLineDataToCOM_DLLMethod()
        {
            if (m_comengine == null)
                return;

            EngineIf.COMInitLineData(m_comengine);

            foreach (LineData linedata in m_linedata)
            {
                EngineIf.COMCreateLineData(m_comengine);
                linedata.UpdateToCOM_DLLMethod();
            }
        }

        #region Tag Properties and Methods

        /// <summary>
        /// Sets one tag's value. tagidx is used directly as a position in m_tags, so callers must
        /// pass a valid index; this method does no range check, unlike TagsSetValues.
        /// </summary>
        public override void TagSetValue(int tagidx, string strvalue)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagSetValue", true);

            Tag tag = (Tag)m_tags[tagidx];
            tag.SetValue(strvalue);
        }

        /// <summary>
        /// Applies values from a flat array of triplets: the first string of each triplet is
        /// ignored, the second is the tag position and the third is the new value. For example,
        /// {"x", "2", "abc", "y", "9", "def"} with five tags sets tag 2 to "abc" and skips position
        /// 9. An array whose length is not a multiple of three changes nothing.
        /// </summary>
        public override void TagsSetValues(string[] strdata)
        {
            int index = 0;
            string tagpos = "";
            string tagvalue = "";
            int i = 0;

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagsSetValues", true);
            // The document state is logged before any value is changed, so the log shows what the
            // update started from.
            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            // Need complete triplets of values
            if (strdata.Length % 3 != 0)
                return;

            for (index = 0; index < strdata.Length; index++)
            {
                // The index modulo three picks the role of each string, which is why the length
                // must be a multiple of three.
                if (index % 3 == 0)
                    continue;       // Skip line alignment status
                else if (index % 3 == 1)
                    tagpos = strdata[index];
                else
                {
                    tagvalue = strdata[index];
                    // A position that is not a number or lies outside m_tags is skipped silently,
                    // and the remaining triplets are still applied.
                    if (Int32.TryParse(tagpos, out i) && (i >= 0) && (i < m_tags.Count))
                    {
                        Tag tag = (Tag)m_tags[i];
                        tag.SetValue(tagvalue);
                    }
                    // Both holders are reset after each triplet so that one triplet's position can
                    // never be paired with another's value.
                    tagpos = "";
                    tagvalue = "";
                }
            }
            // This completion event is logged even when the triplets were skipped for being out of
            // range, though not when the length check returned early.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagsSetValues successfully completed", true);
        }

        /// <summary>
        /// Returns the option items of the tag at tagidx as the Tag builds them; the index is not
        /// range-checked here.
        /// </summary>
        public override List<string[]> TagGetOptionItems(int tagidx)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagGetOptionItems", true);

            Tag tag = (Tag)m_tags[tagidx];
            return tag.GetOptionItems();
        }
        /// <summary>
        /// Returns the tag's data array unchanged from Tag.GetData.
        /// </summary>
        public override string[] TagGetData(int tagidx)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagGetData", true);
           
            Tag tag = (Tag)m_tags[tagidx];
            return tag.GetData();
        }

        /// <summary>
        /// Lists the anchors the tag reports as available; the names it returns are what
        /// TagSetAnchor expects.
        /// </summary>
        public override string[] TagGetAvailableAnchors(int tagidx)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagGetAvailableAnchors", true);

            Tag tag = (Tag)m_tags[tagidx];
            return tag.GetAvailableAnchors();
        }

        /// <summary>
        /// Causes the specified field to apply anchor settings using the the specified anchor setting.
        /// </summary>
        /// <param name="tagidx">The field in which the anchors-related update will occur.</param>
        /// <param name="value">Possible options: 0=blank, 1=Key-value, 2=Nearest, 3=Left, 4=Right, 5=Absolute</param>
        /// <param name="strerrmsg">Error message.</param>
        public override bool TagApplyAutoTemplate(int tagidx, int value, ref string strerrmsg)
        {
            // The anchor setting value is passed through unchecked, so any validation of its range
            // happens in Tag.ApplyAutoTemplate.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagApplyAutoTemplate", true);

            Tag tag = (Tag)m_tags[tagidx];
            return tag.ApplyAutoTemplate(value, ref strerrmsg);
        }

        /// <summary>
        /// Removes the tag's extraction through the Tag itself; success and the error text come
        /// straight from Tag.DeleteExtraction.
        /// </summary>
        public override bool TagDeleteExtraction(int tagidx, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagDeleteExtraction", true);

            Tag tag = (Tag)m_tags[tagidx];
            return tag.DeleteExtraction(ref strerrmsg);
        }

        /// <summary>
        /// Selects an anchor for the tag by name; the result and error text come from the Tag.
        /// </summary>
        public override bool TagSetAnchor(int tagidx, string name, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagSetAnchor", true);
    
            Tag tag = (Tag)m_tags[tagidx];
            return tag.SetAnchor(name, ref strerrmsg);
        }

        /// <summary>
        /// All geometry is forwarded unchanged: the anchor rectangle (left, top, width, height) and
        /// the second rectangle given by the icept values.
        /// </summary>
        public override bool TagCreateAnchor(int tagidx, string caption, int datalocation, int left, int top, int width, int height, int iceptleft, int icepttop, int iceptwidth, int iceptheight, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagCreateAnchor", true);

            Tag tag = (Tag)m_tags[tagidx];
            return tag.CreateAnchor(caption, datalocation, left, top, width, height, iceptleft, icepttop, iceptwidth, iceptheight, ref strerrmsg);
        }

        /// <summary>
        /// Takes the same arguments as TagCreateAnchor and hands them to Tag.UpdateAnchor for the
        /// existing anchor.
        /// </summary>
        public override bool TagUpdateAnchor(int tagidx, string caption, int datalocation, int left, int top, int width, int height, int iceptleft, int icepttop, int iceptwidth, int iceptheight, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagUpdateAnchor", true);

            Tag tag = (Tag)m_tags[tagidx];
            return tag.UpdateAnchor(caption, datalocation, left, top, width, height, iceptleft, icepttop, iceptwidth, iceptheight, ref strerrmsg);
        }

        /// <summary>
        /// Deletes the tag's anchor; the Tag decides what happens when there is none.
        /// </summary>
        public override bool TagDeleteAnchor(int tagidx, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagDeleteAnchor", true);

            Tag tag = (Tag)m_tags[tagidx];
            return tag.DeleteAnchor(ref strerrmsg);
        }

        /// <summary>
        /// Returns the anchor data array exactly as the Tag produces it.
        /// </summary>
        public override string[] TagGetAnchorData(int tagidx)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagGetAnchorData", true);

            Tag tag = (Tag)m_tags[tagidx];
            return tag.GetAnchorData();
        }
        /// <summary>
        /// Forwards the data type value to the Tag without checking it.
        /// </summary>
        public override void TagSetDataType(int tagidx, int value)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagSetDataType", true);

            Tag tag = (Tag)m_tags[tagidx];

            // Simply assign data type
            tag.SetDataType(value);
        }

        /// <summary>
        /// Returns the Tag's integer result from setting the pattern, with any error text in
        /// strerrmsg.
        /// </summary>
        public override int TagSetPattern(int tagidx, string pattern, int patternmode, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.TagSetPattern", true);
            
            Tag tag = (Tag)m_tags[tagidx];

            // Simply assign pattern
            return tag.SetPattern(pattern, patternmode, ref strerrmsg);
        }

        #endregion
        #endregion Methods        

        #region Read/Write Methods

        /// <summary>
        /// Saves the document as text lines. The section order here (stamp, status, message,
        /// profile name, last sheet index, tags, pseudos, line anchors, end marks, line data) is
        /// the order Read consumes, so a section added or moved here must be matched there. Any
        /// exception is returned as strerrmsg, and the file is closed on every path.
        /// </summary>
        public bool Write(string filename, ref string strerrmsg)
        {
            StreamWriter sw = null;

            try
            {
                // Passing false overwrites any existing file instead of appending to it.
                sw = new StreamWriter(filename, false, System.Text.Encoding.Default);
                // The version stamp must come first, because Read checks it before anything else
                // and picks optional sections by its value.
                sw.WriteLine("ver0.946");
                sw.WriteLine("DocStatus:" + m_status);
                // The message is written after a fixed label; Read takes it as a single string and
                // does not need it to be non-empty.
                sw.WriteLine("DocMessage:" + m_statusmessage);

                // Go ahead and the profile name
                sw.WriteLine(m_profile.Name);

                // Read only expects this line from stamp version 0.926 on, and the stamp written
                // above is newer, so the line is always present in files written here.
                sw.WriteLine("LastSheetIndex:" + m_lastsheetindex);

                // Write out DbTags
                WriteTags(sw);

                // Write out pseudos
                WritePseudos(sw);

                // Write out linepseudos (a.k.a. line anchors)
                WriteLinePseudos(sw);

                // Write out docendmarks
                WriteDocEndMarks(sw);

                // Write out LineData objects
                WriteLineData(sw);
                return true;
            }
            catch(Exception e)
            {
                strerrmsg = e.Message;
                return false;
            }
            finally
            {
                if (sw != null)
                    sw.Close();
            }
        }       

        /// <summary>
        /// Writes the tag count, then seven labelled lines per tag numbered from 1. The last line
        /// packs the geometry as Left:Top:Width:Height; for example, the second tag at 10,20 sized
        /// 30×40 gives "Field2Coords:10:20:30:40".
        /// </summary>
        private void WriteTags(StreamWriter sw)
        {
            // Count written as a 1-based index
            Int32 idx = 1;

            sw.WriteLine("FieldsCount:" + m_tags.Count);
            foreach (Tag tag in m_tags)
            {
                sw.WriteLine(String.Format("Field{0}Name:{1}", idx, tag.Name));
                sw.WriteLine(String.Format("Field{0}Value:{1}", idx, tag.Value));
                sw.WriteLine(String.Format("Field{0}Status:{1}", idx, tag.Status));
                sw.WriteLine(String.Format("Field{0}Message:{1}", idx, tag.StatusMessage));
                sw.WriteLine(String.Format("Field{0}DataLocation:{1}", idx, tag.DataLocation));
                sw.WriteLine(String.Format("Field{0}DataType:{1}", idx, tag.DataType));
                sw.WriteLine(String.Format("Field{0}Coords:{1}:{2}:{3}:{4}", 
                    idx, tag.Left, tag.Top, tag.Width, tag.Height));
                idx++;
            }
        }
        
        /// <summary>
        /// Writes the pseudo count and four lines per pseudo, with the Field labels restarting at
        /// 1. ReadPseudos reads them back in the same order: name, value, data location and the
        /// four coordinates.
        /// </summary>
        private void WritePseudos(StreamWriter sw)
        {
            // Count written as a 1-based index
            Int32 idx = 1;

            sw.WriteLine("PseudoFieldsCount:" + m_pseudos.Count);
            foreach (DocumentPseudo pseudo in m_pseudos)
            {
                sw.WriteLine(String.Format("Field{0}Name:{1}", idx, pseudo.Name));
                sw.WriteLine(String.Format("Field{0}Value:{1}", idx, pseudo.Value));
                sw.WriteLine(String.Format("Field{0}DataLocation:{1}", idx, pseudo.DataLocation));
                sw.WriteLine(String.Format("Field{0}Coords:{1}:{2}:{3}:{4}", 
                    idx, pseudo.Left, pseudo.Top, pseudo.Width, pseudo.Height));
                idx++;
            }
        }
        /// <summary>
        /// Line anchors carry no value line, only name, data location and coordinates under
        /// LLAnchor labels.
        /// </summary>
        private void WriteLinePseudos(StreamWriter sw)
        {
            // Count written as a 1-based index
            Int32 idx = 1;

            sw.WriteLine("LLAnchorCount:" + m_linepseudos.Count);
            foreach (DocumentPseudo linepseudo in m_linepseudos)
            {
                sw.WriteLine(String.Format("LLAnchor{0}Name:{1}", idx, linepseudo.Name));
                sw.WriteLine(String.Format("LLAnchor{0}DataLocation:{1}", idx, linepseudo.DataLocation));
                sw.WriteLine(String.Format("LLAnchor{0}Coords:{1}:{2}:{3}:{4}",
                    idx, linepseudo.Left, linepseudo.Top, linepseudo.Width, linepseudo.Height));
                idx++;
            }
        }
        /// <summary>
        /// End marks use the same three-line layout as line anchors, under DocEndMark labels.
        /// </summary>
        private void WriteDocEndMarks(StreamWriter sw)
        {
            // Count written as a 1-based index
            Int32 idx = 1;

            sw.WriteLine("DocEndMarksCount:" + m_docendmarks.Count);
            foreach (DocumentPseudo docendmark in m_docendmarks)
            {
                sw.WriteLine(String.Format("DocEndMark{0}Name:{1}", idx, docendmark.Name));
                sw.WriteLine(String.Format("DocEndMark{0}DataLocation:{1}", idx, docendmark.DataLocation));
                sw.WriteLine(String.Format("DocEndMark{0}Coords:{1}:{2}:{3}:{4}",
                    idx, docendmark.Left, docendmark.Top, docendmark.Width, docendmark.Height));
                idx++;
            }
        }
        /// <summary>
        /// Writes line count, column count, four header lines per line and four lines per column.
        /// The column count is taken from the first line only, and Read passes that one number to
        /// ReadLineData for every line. With no lines both counts are written as 0 so that Read
        /// still finds the two numbers it expects.
        /// </summary>
        private void WriteLineData(StreamWriter sw)
        {
            if (m_linedata.Count == 0)
            {
                sw.WriteLine("LineCount:0");
                sw.WriteLine("ColumnCount:0");
            }
            else
            {
				sw.WriteLine(String.Format("LineCount:{0}", m_linedata.Count));
                // Only the first line's item count is written, so lines with different column
                // counts would be read back with the first line's count.
                sw.WriteLine(String.Format("ColumnCount:{0}", m_linedata[0].LineItems.Count));
                for (int i = 0; i < m_linedata.Count; i++)
                {
					sw.WriteLine(String.Format("Line{0}Status:{1}", (i+1), m_linedata[i].Status));
					sw.WriteLine(String.Format("Line{0}Message:{1}", (i + 1), m_linedata[i].StatusMessage));
					sw.WriteLine(String.Format("Line{0}Coords:{1}:{2}:{3}:{4}", (i + 1),
                        m_linedata[i].Left, m_linedata[i].Top, m_linedata[i].Width, m_linedata[i].Height));
                    sw.WriteLine(String.Format("Line{0}DataLocation:{1}", (i + 1),
                        m_linedata[i].Location));
                    // Each column is written as name, value, status and message; column geometry
                    // and options are not saved here.
                    for (int j = 0; j < m_linedata[i].LineItems.Count; j++)
                    {
						sw.WriteLine(String.Format("Line{0}Col{1}Name:{2}", (i + 1), (j + 1), m_linedata[i].LineItems[j].Name));
						sw.WriteLine(String.Format("Line{0}Col{1}Value:{2}", (i + 1), (j + 1), m_linedata[i].LineItems[j].Value));
						sw.WriteLine(String.Format("Line{0}Col{1}Status:{2}", (i + 1), (j + 1), m_linedata[i].LineItems[j].Status));
						sw.WriteLine(String.Format("Line{0}Col{1}Message:{2}", (i + 1), (j + 1), m_linedata[i].LineItems[j].StatusMessage));
                    }
                }
            }
        }

        /// <summary>
        /// Populate object state from text file.
        /// </summary>
        /// <param name="filename">Text file name.</param>
        /// <param name="strerrmsg">Error message.</param>
        public bool Read(string filename, ref string strerrmsg)
        {
            StreamReader sr = null;
            string filestamp = "";
            double version = 0;

            if (!File.Exists(filename))
            {
                strerrmsg = "File does not exist";
                return false;
            }
            try
            {
                sr = new StreamReader(filename, System.Text.Encoding.Default);                
                
                // Read in and check version stamp explicitly
                filestamp = Common.ReadLine(sr);
                // A stamp that cannot be parsed fails the read before any state is changed.
                if (!Globals.TryGetFileStampVer(filestamp, out version))
                {
                    strerrmsg = "Illegal version stamp.";
                    return false;
                }

                // Files older than 0.92 are rejected and the failure is logged to the server log
                // as well as returned.
                if (version < 0.92)
                {
                    strerrmsg = "Invalid file stamp version.";
                    Globals.LogServerEvent(strerrmsg, true);
                    return false;
                }

                m_status = Common.ReadExpectedSingleNumber(sr);
                m_statusmessage = Common.ReadSingleString(sr);
                // This line holds the profile name written by Write; it is skipped and the profile
                // is not changed.
                Common.ReadLine(sr);

                // Before 0.926 the file has no last sheet index line, so m_lastsheetindex keeps
                // its current value.
                if (version >= 0.926)
                    m_lastsheetindex = Common.ReadExpectedSingleNumber(sr);

                // First structured data is DbTags
                int numvalues = Common.ReadExpectedSingleNumber(sr);
                for (int idx = 1; idx <= numvalues; idx++)
                {
                    // Each tag gets the client version and a back reference to this document
                    // before its settings are read, so ReadTagSettings can already use them.
                    Tag tag = new Tag();
                    tag.ClientVersion = m_clientversion;
                    tag.Document = this;
                    ReadTagSettings(sr, tag, version);
                    m_tags.Add(tag);
                }                

                // Next, read in the DocumentPseudos
                numvalues = Common.ReadExpectedSingleNumber(sr);
                for (int idx = 1; idx <= numvalues; idx++)
                {
                    DocumentPseudo pseudo = new DocumentPseudo();
                    ReadPseudos(sr, pseudo);
                    m_pseudos.Add(pseudo);
                }                

                // Next, read in the line pseudos (a.k.a. line anchors)
                // For backwards compatibility, from a deliver perspective, LLAnchors aren't required
                if (version >= 0.922)
                {
                    numvalues = Common.ReadExpectedSingleNumber(sr);
                    for (int idx = 1; idx <= numvalues; idx++)
                    {
                        DocumentPseudo linepseudo = new DocumentPseudo();
                        ReadLinePseudos(sr, linepseudo);
                        m_linepseudos.Add(linepseudo);
                    }
                }

                // End marks exist from 0.928 on; reading this count in an older file would take
                // the line data count instead.
                if (version >= 0.928)
                {
                    numvalues = Common.ReadExpectedSingleNumber(sr);
                    for (int idx = 1; idx <= numvalues; idx++)
                    {
                        DocumentPseudo docendmark = new DocumentPseudo();
                        ReadDocEndMarks(sr, docendmark);
                        m_docendmarks.Add(docendmark);
                    }
                }


                // And then the LineData
                Int32 numlines = Common.ReadExpectedSingleNumber(sr);
                // This second number is the column count that WriteLineData took from the first
                // line, and it is passed to every ReadLineData call.
                Int32 numvalues_yinterval = Common.ReadExpectedSingleNumber(sr);
                for (int idx = 1; idx <= numlines; idx++)
                {
                    LineData line = new LineData();
                    line.Document = this;
                    ReadLineData(sr, numvalues_yinterval, line, version);
                    m_linedata.Add(line);
                }                    
                
                return true;
            }
            catch (Exception e)
            {
                strerrmsg = e.Message;
                return false;
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
        }
        /// <summary>
        /// Reads one pseudo in the order WritePseudos wrote it: name, value, data location and then
        /// the four coordinates Left, Top, Width and Height from a single Coords line. The name is
        /// read as expected data, while the value is read as a plain single string.
        /// </summary>
        private void ReadPseudos(StreamReader sr, DocumentPseudo objpseudo)
        {
            objpseudo.Name = Common.ReadExpectedSingleString(sr);
            objpseudo.Value = Common.ReadSingleString(sr);
            objpseudo.DataLocation = Common.ReadExpectedSingleNumber(sr);
            Int32[] coords = new Int32[4];
            Common.ReadExpectedMultipleNumbers(sr, ref coords, 4);
            objpseudo.Left = coords[0];
            objpseudo.Top = coords[1];
            objpseudo.Width = coords[2];
            objpseudo.Height = coords[3];
        }
        #endregion
    }
}
