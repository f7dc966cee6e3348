/*
 * Holds the state of one capture queue entry and moves it between two stores: a COM engine object,
 * reached through EngineIf getters and setters, and a two-line text file. RefreshFromCOM_DLLMethod
 * pulls every engine field into the private m_ fields, and UpdateToCOM_DLLMethod pushes back only
 * a subset of them. Read checks the file's version stamp. SetStatuses then splits the
 * comma-separated second line and hands each item, by position, to the ApplyProperty variant for
 * that version. Write emits the stamp "ver0.946" and the 41-item layout that ApplyProperty0946
 * reads. The engine path and the file path share the same fields but do not cover the same set of
 * them.
 */
using System;
using System.Text;
using DbCaptureLib;
using System.IO;

namespace DbCaptureLib
{
    public class QueueEntry
    {
        /// <summary>
        /// Creates a detached entry. m_comengine stays null, so both engine sync methods return at
        /// once, and the fields can only be filled through the properties or Read.
        /// </summary>
        public QueueEntry()
        {
        }
        /// <summary>
        /// Binds the entry to an engine object and loads all of its engine-backed fields at once,
        /// so the properties are valid right after construction. Passing null gives the same result
        /// as the parameterless constructor.
        /// </summary>
        public QueueEntry(object comengine)
        {
            m_comengine = comengine;
            RefreshFromCOM_DLLMethod();
        }

        /// <summary>
        /// Overwrites every engine-backed field with the engine's current value, one EngineIf call
        /// per QeDataIndex. Priority, Unpacked and DepositType have no engine index here, so they
        /// keep whatever was last set or read from a file. Any local edits to the other fields are
        /// lost.
        /// </summary>
        public void RefreshFromCOM_DLLMethod()
        {
            if(m_comengine == null) return;

            m_version = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.Version);
            m_docid = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.Docid);
            m_scannerprofile = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.ScannerProfile);
            m_dbcaptureprofile = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.DbCaptureProfile);
            m_ocrperformed = EngineIf.COMGetQueueEntryDataBool(m_comengine, (int)QeDataIndex.OcrPerformed);
            m_ocrconfidence = EngineIf.COMGetQueueEntryDataInt(m_comengine, (int)QeDataIndex.OcrConfidence);
            m_ocrminconfidence = EngineIf.COMGetQueueEntryDataInt(m_comengine, (int)QeDataIndex.OcrMinConfidence);
            m_datescanned = EngineIf.COMGetQueueEntryDataDate(m_comengine, (int)QeDataIndex.DateScanned);
            m_datemodified = EngineIf.COMGetQueueEntryDataDate(m_comengine, (int)QeDataIndex.DateModified);
            // The seconds fields are derived, not fetched, so they are recomputed after both dates
            // arrive to keep each pair in step.
            m_datescannedseconds = DbCapCommon.V1Date.ConvertDateToSeconds(m_datescanned);
            m_datemodifiedseconds = DbCapCommon.V1Date.ConvertDateToSeconds(m_datemodified);
            m_templateidentified = EngineIf.COMGetQueueEntryDataBool(m_comengine, (int)QeDataIndex.TemplateIdentified);
            m_pagecount = EngineIf.COMGetQueueEntryDataInt(m_comengine, (int)QeDataIndex.PageCount);
            m_validationscript = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.ValidationScript);
            m_exportscript = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.ExportScript);
            m_templatedisplayname = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.Template_DisplayName);
            m_templateidformat = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.TemplateIdFormat);
            m_templatecountry = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.TemplateCountry);
            m_templatetype = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.TemplateType);
            m_templatesubtype = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.TemplateSubType);
            m_templateidentifier = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.TemplateIdentifier);
            m_primaryleft = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.PrimaryLeft);
            m_primarytop = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.PrimaryTop);
            m_primarywidth = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.PrimaryWidth);
            m_primaryheight = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.PrimaryHeight);
            m_primarypage = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.PrimaryPage);
            m_primarytext = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.PrimaryText);
            m_secondaryleft = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryLeft);
            m_secondarytop = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryTop);
            m_secondarywidth = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryWidth);
            m_secondaryheight = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryHeight);
            m_secondarypage = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryPage);
            m_secondarytext = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryText);
            m_secondaryidentifier = EngineIf.COMGetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryIdentifier);
            m_dataextracted = EngineIf.COMGetQueueEntryDataBool(m_comengine, (int)QeDataIndex.DataExtracted);
            m_datavalid = EngineIf.COMGetQueueEntryDataInt(m_comengine, (int)QeDataIndex.DataValid);
            m_manualcheckneeded = EngineIf.COMGetQueueEntryDataBool(m_comengine, (int)QeDataIndex.ManualCheckNeeded);
            m_manuallyaccepted = EngineIf.COMGetQueueEntryDataBool(m_comengine, (int)QeDataIndex.ManuallyAccepted);
            m_reject = EngineIf.COMGetQueueEntryDataBool(m_comengine, (int)QeDataIndex.RejectExtract);
            // DBCState is backed by the engine's Status index, not by an index of its own name.
            m_dbcstate = EngineIf.COMGetQueueEntryDataInt(m_comengine, (int)QeDataIndex.Status);
            // Slot, Version and SecondaryIdentifier come only from the engine. Write does not
            // store them, and no file layout reads them.
            m_slot = EngineIf.COMGetQueueEntryDataInt(m_comengine, (int)QeDataIndex.Slot);
            m_ocrrequest = EngineIf.COMGetQueueEntryDataInt(m_comengine, (int)QeDataIndex.OcrRequest);
            m_capturestate = EngineIf.COMGetQueueEntryDataInt(m_comengine, (int)QeDataIndex.CaptureState);
        }

        /// <summary>
        /// Pushes twelve fields back to the engine. Changes made through the setters of any other
        /// property, such as SecondaryPage or PrimaryText, stay local and are overwritten by the
        /// next RefreshFromCOM_DLLMethod call.
        /// </summary>
        public void UpdateToCOM_DLLMethod()
        {
            // Only update the elements that are possibly alterable.
            if(m_comengine == null) return;

            EngineIf.COMSetQueueEntryDataString(m_comengine, (int)QeDataIndex.TemplateSubType, m_templatesubtype);
            EngineIf.COMSetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryLeft, m_secondaryleft);
            EngineIf.COMSetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryTop, m_secondarytop);
            EngineIf.COMSetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryWidth, m_secondarywidth);
            EngineIf.COMSetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryHeight, m_secondaryheight);
            EngineIf.COMSetQueueEntryDataString(m_comengine, (int)QeDataIndex.SecondaryText, m_secondarytext);
            EngineIf.COMSetQueueEntryDataBool(m_comengine, (int)QeDataIndex.DataExtracted, m_dataextracted);
            EngineIf.COMSetQueueEntryDataBool(m_comengine, (int)QeDataIndex.ManuallyAccepted, m_manuallyaccepted);
            EngineIf.COMSetQueueEntryDataBool(m_comengine, (int)QeDataIndex.RejectExtract, m_reject);
            EngineIf.COMSetQueueEntryDataInt(m_comengine, (int)QeDataIndex.Status, m_dbcstate);
            EngineIf.COMSetQueueEntryDataInt(m_comengine, (int)QeDataIndex.OcrRequest, m_ocrrequest);
            EngineIf.COMSetQueueEntryDataInt(m_comengine, (int)QeDataIndex.CaptureState, m_capturestate);
        }

        private void COMToDotNetCreate()
        {

        }

        // Properties...
        public int OcrRequest
        {
            get { return m_ocrrequest; }
            set { m_ocrrequest = value; }
        }
        public int CaptureState
        {
            get { return m_capturestate; }
            set { m_capturestate = value; }
        }
        /// <summary>
        /// Defaults to 5. It is set only from item 35 of the 0.941 and 0.946 file layouts or
        /// through this setter; the engine never supplies it.
        /// </summary>
        public int Priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }
        /// <summary>
        /// Filled only from the 0.94 and later file layouts or through this setter, never from the
        /// engine.
        /// </summary>
        public bool Unpacked
        {
            get { return m_unpacked; }
            set { m_unpacked = value; }
        }
        /// <summary>
        /// Like Unpacked, this comes only from the 0.94 and later file layouts or from this setter.
        /// </summary>
        public int DepositType
        {
            get { return m_deposittype; }
            set { m_deposittype = value; }
        }
        /// <summary>
        /// Setting the date also recomputes m_datescannedseconds, so after any of the three
        /// DateScanned setters the DateTime and seconds forms describe the same moment.
        /// </summary>
        public DateTime DateScanned
        {
            get { return m_datescanned; }
            set 
            { 
                m_datescanned = value;
                m_datescannedseconds = DbCapCommon.V1Date.ConvertDateToSeconds(m_datescanned);
            }
        }
        /// <summary>
        /// Write-only. The string goes through V1Date.SetDateTime, the same routine the file reader
        /// uses for item 7, and the seconds form is then derived from the result.
        /// </summary>
        public string DateScannedByString
        {
            set
            {
                m_datescanned = DbCapCommon.V1Date.SetDateTime(value);
                m_datescannedseconds = DbCapCommon.V1Date.ConvertDateToSeconds(m_datescanned);
            }
        }
        /// <summary>
        /// Write-only. It stores the seconds as given and derives the DateTime from them, the
        /// reverse direction of the other two setters; no getter exposes the seconds.
        /// </summary>
        public double DateScannedBySeconds
        {
            set
            {
                m_datescannedseconds = value;
                m_datescanned = DbCapCommon.V1Date.ConvertSecondsToDate(value);
            }
        }
        /// <summary>
        /// Mirrors DateScanned: each of the three DateModified setters keeps m_datemodified and
        /// m_datemodifiedseconds in step.
        /// </summary>
        public DateTime DateModified
        {
            get { return m_datemodified; }
            set 
            { 
                m_datemodified = value;
                m_datemodifiedseconds = DbCapCommon.V1Date.ConvertDateToSeconds(m_datemodified);
            }
        }
        public string DateModifiedByString
        {
            set
            {
                m_datemodified = DbCapCommon.V1Date.SetDateTime(value);
                m_datemodifiedseconds = DbCapCommon.V1Date.ConvertDateToSeconds(m_datemodified);
            }
        }
        public double DateModifiedBySeconds
        {
            set
            {
                m_datemodifiedseconds = value;
                m_datemodified = DbCapCommon.V1Date.ConvertSecondsToDate(value);
            }
        }
        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }
        /// <summary>
        /// When loaded from a file, the stored value is the integer form of item 1, so a file value
        /// of 0042 reads back as 42.
        /// </summary>
        public string DocId
        {
            get { return m_docid; }
            set { m_docid = value; }
        }
        public string ScannerProfile
        {
            get { return m_scannerprofile; }
            set { m_scannerprofile = value; }
        }
        public string DbCaptureProfile
        {
            get { return m_dbcaptureprofile; }
            set { m_dbcaptureprofile = value; }
        }
        public bool OCRPerformed
        {
            get { return m_ocrperformed; }
            set { m_ocrperformed = value; }
        }
        public int OCRConfidence
        {
            get { return m_ocrconfidence; }
            set { m_ocrconfidence = value; }
        }
        public int OCRMinConfidence
        {
            get { return m_ocrminconfidence; }
            set { m_ocrminconfidence = value; }
        }
        public bool TemplateIdentified
        {
            get { return m_templateidentified; }
            set { m_templateidentified = value; }
        }
        public int PageCount
        {
            get { return m_pagecount; }
            set { m_pagecount = value; }
        }
        public string ValidationScript
        {
            get { return m_validationscript; }
            set { m_validationscript = value; }
        }
        public string ExportScript
        {
            get { return m_exportscript; }
            set { m_exportscript = value; }
        }
        public string TemplateDisplayName
        {
            get { return m_templatedisplayname; }
            set { m_templatedisplayname = value; }
        }
        public string TemplateIdFormat
        {
            get { return m_templateidformat; }
            set { m_templateidformat = value; }
        }
        public string TemplateCountry
        {
            get { return m_templatecountry; }
            set { m_templatecountry = value; }
        }
        public string TemplateType
        {
            get { return m_templatetype; }
            set { m_templatetype = value; }
        }
        public string TemplateSubType
        {
            get { return m_templatesubtype; }
            set { m_templatesubtype = value; }
        }
        public string TemplateIdentifier
        {
            get { return m_templateidentifier; }
            set { m_templateidentifier = value; }
        }
        public string PrimaryLeft
        {
            get { return m_primaryleft; }
            set { m_primaryleft = value; }
        }
        public string PrimaryTop
        {
            get { return m_primarytop; }
            set { m_primarytop = value; }
        }
        public string PrimaryWidth
        {
            get { return m_primarywidth; }
            set { m_primarywidth = value; }
        }
        public string PrimaryHeight
        {
            get { return m_primaryheight; }
            set { m_primaryheight = value; }
        }
        public string PrimaryPage
        {
            get { return m_primarypage; }
            set { m_primarypage = value; }
        }
        public string PrimaryText
        {
            get { return m_primarytext; }
            set { m_primarytext = value; }
        }
        public string SecondaryLeft
        {
            get { return m_secondaryleft; }
            set { m_secondaryleft = value; }
        }
        public string SecondaryTop
        {
            get { return m_secondarytop; }
            set { m_secondarytop = value; }
        }
        public string SecondaryWidth
        {
            get { return m_secondarywidth; }
            set { m_secondarywidth = value; }
        }
        public string SecondaryHeight
        {
            get { return m_secondaryheight; }
            set { m_secondaryheight = value; }
        }
        public string SecondaryPage
        {
            get { return m_secondarypage; }
            set { m_secondarypage = value; }
        }
        public string SecondaryText
        {
            get { return m_secondarytext; }
            set { m_secondarytext = value; }
        }
        public string SecondaryIdentifier
        {
            get { return m_secondaryidentifier; }
            set { m_secondaryidentifier = value; }
        }
        public bool DataExtracted
        {
            get { return m_dataextracted; }
            set { m_dataextracted = value; }
        }
        public int DataValid
        {
            get { return m_datavalid; }
            set { m_datavalid = value; }
        }
        public bool ManualCheckNeeded
        {
            get { return m_manualcheckneeded; }
            set { m_manualcheckneeded = value; }
        }
        public bool ManuallyAccepted
        {
            get { return m_manuallyaccepted; }
            set { m_manuallyaccepted = value; }
        }
        /// <summary>
        /// Backed by the engine's RejectExtract index and by the second-to-last item of each file
        /// layout.
        /// </summary>
        public bool Reject
        {
            get { return m_reject; }
            set { m_reject = value; }
        }
        /// <summary>
        /// This is the last item of every file layout, so SetStatuses reads it after its loop as
        /// the unquoted remainder of the line.
        /// </summary>
        public int DBCState
        {
            get { return m_dbcstate; }
            set { m_dbcstate = value; }
        }
        public int Slot
        {
            get { return m_slot; }
            set { m_slot = value; }
        }

        // Methods...
        public bool Read(string filename, ref string strerrmsg)
        {
            // Loads the entry from a two-line file: a version stamp, then the comma-separated
            // items. Returns true only when every item parsed and the item count matched the
            // version. On false, strerrmsg carries the reason, except for the too-old-version
            // case.
            string strver = "", strstates = "", strerr = "";
            StreamReader sr = null;
            double dblver = 0.0;

            // A missing file returns this fixed message. Without the check, the StreamReader
            // constructor would throw and the catch would report the exception's own text.
            if (!File.Exists(filename))
            {
                strerrmsg = "File does not exist";
                return false;
            }

            try
            {
                // Uses the same Encoding.Default that Write uses for the file.
                sr = new StreamReader(filename, Encoding.Default);
                strver = ReadLine(sr);

                // The first line must carry a version stamp that TryGetFileStampVer accepts. An
                // empty file never gets here, because ReadLine throws at end of stream and the
                // catch reports that.
                if (!DbCapCommon.Globals.TryGetFileStampVer(strver, out dblver))
                {
                    strerrmsg = "Illegal version stamp.";
                    return false;
                }

                // 0.92 is the oldest layout ApplyProperty handles; a lower version would match no
                // branch and leave every field untouched, so it is refused here. This path logs
                // the reason and returns without setting strerrmsg.
                if (dblver < 0.92)
                {
                    // Doesn't support old format with lower version.
                    DbCapCommon.Globals.LogServerEvent("Invalid file stamp version.", true, 1);
                    return false;
                }

                // The whole state must be on the single second line; any further lines are
                // ignored.
                strstates = ReadLine(sr);

                // SetStatuses assigns fields as it goes. On failure the entry may already hold
                // some values from this file alongside older ones, and Read does not restore them.
                if (!SetStatuses(strstates, dblver, ref strerr))
                {
                    throw(new System.Exception(strerr));
                }

                return true;
            }
            catch (System.Exception err)
            {
                // Covers reader errors, a read past the end of the file, and the exception raised
                // from a failed SetStatuses; each reports its message and returns false.
                strerrmsg = err.Message;
                return false;
            }
            finally
            {
                // Runs on every return path, including the early returns inside the try, so the
                // file handle is released in each case.
                if(sr!= null) sr.Close();
            }
        }

        /// <summary>
        /// Turns end of stream, where StreamReader.ReadLine returns null, into an exception, so a
        /// truncated file fails through Read's catch with the message Read operation failed.
        /// </summary>
        private string ReadLine(StreamReader sr)
        {
            string strline = sr.ReadLine();
            if (null == strline)
            {
                throw (new Exception("Read operation failed"));
            }

            return strline;
        }
        /// <summary>
        /// Parses a whole item as Int32 and throws on anything else, such as an empty item, a
        /// decimal like 5.0 or a value beyond the Int32 range. The exception aborts SetStatuses.
        /// </summary>
        private int ApplyNumericProperty(string value)
        {
            int iout = 0;
            if (!Int32.TryParse(value, out iout))
            {
                throw(new System.Exception("Expected numeric value invalid."));
            }
            return iout;
        }

        private bool ApplyBooleanProperty(string value)
        {
            bool bout = false;
            // Strips the # markers that Write puts around booleans. bool.TryParse ignores case, so
            // TRUE, True and true all parse, while anything else, including an empty item, throws.
            value = value.Trim(new char[] { '#' });
            if(!bool.TryParse(value, out bout))
            {
                throw(new System.Exception("Expected boolean value invalid."));
            }
            return bout;
        }

        /// <summary>
        /// Writes the entry in the 0.946 layout whatever version it was read from. A Read of an
        /// older file followed by Write therefore upgrades it, filling the newer items from current
        /// or default values. Returns false with the exception message in strerrmsg on any failure.
        /// </summary>
        public bool Write(string filename, ref string strerrmsg)
        {
            StreamWriter sw = null;

            try
            {
                // append is false, so an existing file is truncated first. If a later step throws,
                // the file is left holding only what was written before that step.
                sw = new StreamWriter(filename, false, Encoding.Default);

                // The stamp is written in quotes. This is the line Read passes to
                // TryGetFileStampVer, and it must stay in step with the 41-item layout below and
                // with ApplyProperty0946.
                sw.WriteLine(string.Format("\"{0}\"", "ver0.946"));

                // Item order here is the index order of ApplyProperty0946, starting at 1 for the
                // document id. Inserting, removing or reordering an item shifts every later index
                // and needs a new stamp, a new ApplyProperty variant and a new count in
                // SetStatuses.
                sw.Write("\"" + m_docid + "\",");
                // String items are wrapped in quotes with no escaping, apart from the two text
                // items. SetStatuses ends a quoted item at the first quote followed by a comma, so
                // such a pair inside these values would split the item and throw off the count.
                sw.Write("\"" + m_scannerprofile + "\",");
                sw.Write("\"" + m_dbcaptureprofile + "\",");
                // Booleans are written as #TRUE# or #FALSE#, which ApplyBooleanProperty strips and
                // parses; numbers are written bare.
                sw.Write("#" + m_ocrperformed.ToString().ToUpper() + "#,");
                sw.Write(m_ocrconfidence + ",");
                sw.Write(m_ocrminconfidence + ",");
                // The date is written in DateTime's default string form and read back through
                // V1Date.SetDateTime. The seconds fields are not stored, and the reader does not
                // recompute them.
                sw.Write("\"" + m_datescanned + "\",");
                sw.Write("\"" + m_datemodified + "\",");
                sw.Write("#" + m_templateidentified.ToString().ToUpper() + "#,");
                sw.Write(m_pagecount + ",");
                sw.Write("\"" + m_validationscript + "\",");
                sw.Write("\"" + m_exportscript + "\",");
                sw.Write("\"" + m_templateidentifier + "\",");
                sw.Write("\"" + m_templatetype + "\",");
                sw.Write("\"" + m_templatesubtype + "\",");
                sw.Write("\"" + m_primaryleft + "\",");
                sw.Write("\"" + m_primarytop + "\",");
                sw.Write("\"" + m_primarywidth + "\",");
                sw.Write("\"" + m_primaryheight + "\",");
                sw.Write("\"" + m_primarypage + "\",");
                // The two OCR text items are escaped by EncodeString, so quotes inside them cannot
                // end the item early. A null text here makes Replace throw, and Write returns
                // false.
                sw.Write("\"" + EncodeString(m_primarytext) + "\",");
                sw.Write("\"" + m_templatedisplayname + "\",");
                sw.Write("\"" + m_templateidformat + "\",");
                sw.Write("\"" + m_templatecountry + "\",");
                sw.Write("\"" + m_secondaryleft + "\",");
                sw.Write("\"" + m_secondarytop + "\",");
                sw.Write("\"" + m_secondarywidth + "\",");
                sw.Write("\"" + m_secondaryheight + "\",");
                sw.Write("\"" + m_secondarypage + "\",");
                sw.Write("\"" + EncodeString(m_secondarytext) + "\",");
                sw.Write("#" + m_dataextracted.ToString().ToUpper() + "#,");
                sw.Write(m_datavalid + ",");
                sw.Write("#" + m_manualcheckneeded.ToString().ToUpper() + "#,");
                sw.Write("#" + m_manuallyaccepted.ToString().ToUpper() + "#,");
                // Priority, Unpacked and DepositType sit here as items 35 to 37 of this layout.
                sw.Write(m_priority + ",");
                sw.Write("#" + m_unpacked.ToString().ToUpper() + "#,");
                sw.Write(m_deposittype + ",");
                sw.Write(m_ocrrequest + ",");
                sw.Write(m_capturestate + ",");
                sw.Write("#" + m_reject.ToString().ToUpper() + "#,");
                // The final item, DBCState, has no trailing comma; SetStatuses treats whatever
                // follows the last comma as item 41.
                sw.Write(m_dbcstate);
                // Ends the state line; Read reads only this one line after the stamp.
                sw.WriteLine("");

                return true;
            }
            catch (System.Exception err)
            {
                strerrmsg = err.Message;
                return false;
            }
            finally
            {
                // Close flushes buffered output, so on the success path this is what puts the data
                // on disk.
                if(sw != null) sw.Close();
            }
        }

        /// <summary>
        /// Escapes a text item for the state line. Backslashes are doubled before quotes become \Q,
        /// so the backslash added for a quote is not itself doubled. Example: a"b\c becomes
        /// a\Qb\\c.
        /// </summary>
        private string EncodeString(string strin)
        {
            string tmp;
            // Encode quotes and backslashes...

            tmp = strin.Replace("\\", "\\\\");
            tmp = tmp.Replace("\"", "\\Q");

            return tmp;
        }

        /// <summary>
        /// Reverses EncodeString in the opposite order: \Q becomes a quote first, then doubled
        /// backslashes collapse. Example: a\Qb\\c becomes a"b\c.
        /// </summary>
        private string DecodeString(string strin)
        {
            string tmp;
            // decode \Q to quotes and \\ to backslashes...
            tmp = strin.Replace("\\Q", "\"");
            tmp = tmp.Replace("\\\\", "\\");

            return tmp;
        }
        /// <summary>
        /// Picks the index map of the newest layout whose version the file reaches, so a stamp
        /// between two thresholds uses the older map; 0.945, for example, falls to
        /// ApplyProperty0941. Below 0.92 nothing is applied, and Read has already refused such
        /// files.
        /// </summary>
        private void ApplyProperty(int idx, string value, double dblver)
        {
            if (dblver >= 0.946)
            {
                ApplyProperty0946(idx, value);
                return;
            }
            else if (dblver >= 0.941)
            {
                ApplyProperty0941(idx, value);
                return;
            }
            else if (dblver >= 0.94)
            {
                ApplyProperty0940(idx, value);
                return;
            }
            else if (dblver >= 0.92)
            {
                ApplyProperty0920(idx, value);
                return;
            }
        }

        /// <summary>
        /// Index map for the 0.946 layout, the one Write produces: 41 items, with OcrRequest and
        /// CaptureState at 38 and 39, ahead of Reject and DBCState. Unknown indices are ignored,
        /// and SetStatuses catches a wrong total through its count check. A parse failure in any
        /// item throws out of here and ends the read.
        /// </summary>
        private void ApplyProperty0946(int idx, string value)
        {
            if (1 == idx)
            {
                // Docid.. 
                int tmpdocid = ApplyNumericProperty(value); // Just to check valid int is passed.
                // The item is stored in the parsed integer's string form, not as it was written.
                if (1==idx) m_docid = tmpdocid.ToString();
            }
            if (2 == idx)
            {
                m_scannerprofile = value;
            }
            if (3 == idx)
            {
                m_dbcaptureprofile = value;
            }
            if (4 == idx)
            {
                m_ocrperformed = (bool)ApplyBooleanProperty(value);
            }
            if (5 == idx)
            {
                m_ocrconfidence = ApplyNumericProperty(value);
            }
            if (6 == idx)
            {
                m_ocrminconfidence = ApplyNumericProperty(value);
            }
            // Only the DateTime field is set here. m_datescannedseconds keeps its previous value
            // until a DateScanned setter or RefreshFromCOM_DLLMethod recomputes it.
            if (7 == idx)
            {
                // Validate new format...
                m_datescanned = DbCapCommon.V1Date.SetDateTime(value);
            }
            if (8 == idx)
            {
                // Validate new format...
                m_datemodified = DbCapCommon.V1Date.SetDateTime(value);
            }
            if (9 == idx)
            {
                m_templateidentified = (bool)ApplyBooleanProperty(value);
            }
            if (10 == idx)
            {
                m_pagecount = ApplyNumericProperty(value);
            }
            if (11 == idx)
            {
                m_validationscript = value;
            }
            if (12 == idx)
            {
                m_exportscript = value;
            }
            if (13 == idx)
            {
                m_templateidentifier = value;
            }
            if (14 == idx)
            {
                m_templatetype = value;
            }
            if (15 == idx)
            {
                m_templatesubtype = value;
            }
            if (16 == idx)
            {
                m_primaryleft = value;
            }
            if (17 == idx)
            {
                m_primarytop = value;
            }
            if (18 == idx)
            {
                m_primarywidth = value;
            }
            if (19 == idx)
            {
                m_primaryheight = value;
            }
            if (20 == idx)
            {
                m_primarypage = value;
            }
            // Text items are decoded here because Write encoded them; the other string items are
            // stored exactly as read.
            if (21 == idx)
            {
                m_primarytext = DecodeString(value);
            }
            if (22 == idx)
            {
                m_templatedisplayname = value;
            }
            if (23 == idx)
            {
                m_templateidformat = value;
            }
            if (24 == idx)
            {
                m_templatecountry = value;
            }
            if (25 == idx)
            {
                m_secondaryleft = value;
            }
            if (26 == idx)
            {
                m_secondarytop = value;
            }
            if (27 == idx)
            {
                m_secondarywidth = value;
            }
            if (28 == idx)
            {
                m_secondaryheight = value;
            }
            if (29 == idx)
            {
                m_secondarypage = value;
            }
            if (30 == idx)
            {
                m_secondarytext = DecodeString(value);
            }
            if (31 == idx)
            {
                m_dataextracted = (bool)ApplyBooleanProperty(value);
            }
            if (32 == idx)
            {
                m_datavalid = ApplyNumericProperty(value);
            }
            if (33 == idx)
            {
                m_manualcheckneeded = (bool)ApplyBooleanProperty(value);
            }
            if (34 == idx)
            {
                m_manuallyaccepted = (bool)ApplyBooleanProperty(value);
            }
            // Priority exists only in this layout and the 0.941 one. Older files leave m_priority
            // at its current value, which is 5 on a fresh entry.
            if (35 == idx)
            {
                m_priority = ApplyNumericProperty(value);
            }
            if (36 == idx)
            {
                m_unpacked = (bool)ApplyBooleanProperty(value);
            }
            if (37 == idx)
            {
                m_deposittype = (int)ApplyNumericProperty(value);
            }
            // OcrRequest and CaptureState exist only in this layout, so reading an older file
            // leaves them unchanged.
            if (38 == idx)
            {
                m_ocrrequest = ApplyNumericProperty(value);
            }
            if (39 == idx)
            {
                m_capturestate = ApplyNumericProperty(value);
            }
            if (40 == idx)
            {
                m_reject = ApplyBooleanProperty(value);
            }
            if (41 == idx)
            {
                m_dbcstate = ApplyNumericProperty(value);
            }
        }

        /// <summary>
        /// Index map for 0.941 up to just below 0.946: 39 items. It matches the 0.946 map up to
        /// item 37; Reject and DBCState then follow directly as 38 and 39, without OcrRequest and
        /// CaptureState.
        /// </summary>
        private void ApplyProperty0941(int idx, string value)
        {
            if (1 == idx)
            {
                // Docid.. 
                int tmpdocid = ApplyNumericProperty(value); // Just to check valid int is passed.
                if (1 == idx) m_docid = tmpdocid.ToString();
            }
            if (2 == idx)
            {
                m_scannerprofile = value;
            }
            if (3 == idx)
            {
                m_dbcaptureprofile = value;
            }
            if (4 == idx)
            {
                m_ocrperformed = (bool)ApplyBooleanProperty(value);
            }
            if (5 == idx)
            {
                m_ocrconfidence = ApplyNumericProperty(value);
            }
            if (6 == idx)
            {
                m_ocrminconfidence = ApplyNumericProperty(value);
            }
            if (7 == idx)
            {
                // Validate new format...
                m_datescanned = DbCapCommon.V1Date.SetDateTime(value);
            }
            if (8 == idx)
            {
                // Validate new format...
                m_datemodified = DbCapCommon.V1Date.SetDateTime(value);
            }
            if (9 == idx)
            {
                m_templateidentified = (bool)ApplyBooleanProperty(value);
            }
            if (10 == idx)
            {
                m_pagecount = ApplyNumericProperty(value);
            }
            if (11 == idx)
            {
                m_validationscript = value;
            }
            if (12 == idx)
            {
                m_exportscript = value;
            }
            if (13 == idx)
            {
                m_templateidentifier = value;
            }
            if (14 == idx)
            {
                m_templatetype = value;
            }
            if (15 == idx)
            {
                m_templatesubtype = value;
            }
            if (16 == idx)
            {
                m_primaryleft = value;
            }
            if (17 == idx)
            {
                m_primarytop = value;
            }
            if (18 == idx)
            {
                m_primarywidth = value;
            }
            if (19 == idx)
            {
                m_primaryheight = value;
            }
            if (20 == idx)
            {
                m_primarypage = value;
            }
            if (21 == idx)
            {
                m_primarytext = DecodeString(value);
            }
            if (22 == idx)
            {
                m_templatedisplayname = value;
            }
            if (23 == idx)
            {
                m_templateidformat = value;
            }
            if (24 == idx)
            {
                m_templatecountry = value;
            }
            if (25 == idx)
            {
                m_secondaryleft = value;
            }
            if (26 == idx)
            {
                m_secondarytop = value;
            }
            if (27 == idx)
            {
                m_secondarywidth = value;
            }
            if (28 == idx)
            {
                m_secondaryheight = value;
            }
            if (29 == idx)
            {
                m_secondarypage = value;
            }
            if (30 == idx)
            {
                m_secondarytext = DecodeString(value);
            }
            if (31 == idx)
            {
                m_dataextracted = (bool)ApplyBooleanProperty(value);
            }
            if (32 == idx)
            {
                m_datavalid = ApplyNumericProperty(value);
            }
            if (33 == idx)
            {
                m_manualcheckneeded = (bool)ApplyBooleanProperty(value);
            }
            if (34 == idx)
            {
                m_manuallyaccepted = (bool)ApplyBooleanProperty(value);
            }
            if (35 == idx)
            {
                m_priority = ApplyNumericProperty(value);
            }
            if (36 == idx)
            {
                m_unpacked = (bool)ApplyBooleanProperty(value);
            }
            if (37 == idx)
            {
                m_deposittype = (int)ApplyNumericProperty(value);
            }
            if (38 == idx)
            {
                m_reject = ApplyBooleanProperty(value);
            }
            if (39 == idx)
            {
                m_dbcstate = ApplyNumericProperty(value);
            }
        }

        /// <summary>
        /// Index map for 0.94 up to just below 0.941: 38 items. Priority is absent, so Unpacked and
        /// DepositType move up to 35 and 36, and Reject and DBCState end the line as 37 and 38.
        /// </summary>
        private void ApplyProperty0940(int idx, string value)
        {
            if (1 == idx)
            {
                // Docid.. 
                int tmpdocid = ApplyNumericProperty(value); // Just to check valid int is passed.
                if (1 == idx) m_docid = tmpdocid.ToString();
            }
            if (2 == idx)
            {
                m_scannerprofile = value;
            }
            if (3 == idx)
            {
                m_dbcaptureprofile = value;
            }
            if (4 == idx)
            {
                m_ocrperformed = (bool)ApplyBooleanProperty(value);
            }
            if (5 == idx)
            {
                m_ocrconfidence = ApplyNumericProperty(value);
            }
            if (6 == idx)
            {
                m_ocrminconfidence = ApplyNumericProperty(value);
            }
            if (7 == idx)
            {
                // Validate new format...
                m_datescanned = DbCapCommon.V1Date.SetDateTime(value);
            }
            if (8 == idx)
            {
                // Validate new format...
                m_datemodified = DbCapCommon.V1Date.SetDateTime(value);
            }
            if (9 == idx)
            {
                m_templateidentified = (bool)ApplyBooleanProperty(value);
            }
            if (10 == idx)
            {
                m_pagecount = ApplyNumericProperty(value);
            }
            if (11 == idx)
            {
                m_validationscript = value;
            }
            if (12 == idx)
            {
                m_exportscript = value;
            }
            if (13 == idx)
            {
                m_templateidentifier = value;
            }
            if (14 == idx)
            {
                m_templatetype = value;
            }
            if (15 == idx)
            {
                m_templatesubtype = value;
            }
            if (16 == idx)
            {
                m_primaryleft = value;
            }
            if (17 == idx)
            {
                m_primarytop = value;
            }
            if (18 == idx)
            {
                m_primarywidth = value;
            }
            if (19 == idx)
            {
                m_primaryheight = value;
            }
            if (20 == idx)
            {
                m_primarypage = value;
            }
            if (21 == idx)
            {
                m_primarytext = DecodeString(value);
            }
            if (22 == idx)
            {
                m_templatedisplayname = value;
            }
            if (23 == idx)
            {
                m_templateidformat = value;
            }
            if (24 == idx)
            {
                m_templatecountry = value;
            }
            if (25 == idx)
            {
                m_secondaryleft = value;
            }
            if (26 == idx)
            {
                m_secondarytop = value;
            }
            if (27 == idx)
            {
                m_secondarywidth = value;
            }
            if (28 == idx)
            {
                m_secondaryheight = value;
            }
            if (29 == idx)
            {
                m_secondarypage = value;
            }
            if (30 == idx)
            {
                m_secondarytext = DecodeString(value);
            }
            if (31 == idx)
            {
                m_dataextracted = (bool)ApplyBooleanProperty(value);
            }
            if (32 == idx)
            {
                m_datavalid = ApplyNumericProperty(value);
            }
            if (33 == idx)
            {
                m_manualcheckneeded = (bool)ApplyBooleanProperty(value);
            }
            if (34 == idx)
            {
                m_manuallyaccepted = (bool)ApplyBooleanProperty(value);
            }
            if (35 == idx)
            {
                m_unpacked = (bool)ApplyBooleanProperty(value);
            }
            if (36 == idx)
            {
                m_deposittype = (int)ApplyNumericProperty(value);
            }
            if (37 == idx)
            {
                m_reject = ApplyBooleanProperty(value);
            }
            if (38 == idx)
            {
                m_dbcstate = (int)ApplyNumericProperty(value);
            }
        }

        /// <summary>
        /// Index map for 0.92 up to just below 0.94, the oldest layout accepted: 36 items.
        /// Priority, Unpacked and DepositType are all absent, so item 35 is Reject and item 36 is
        /// DBCState.
        /// </summary>
        private void ApplyProperty0920(int idx, string value)
        {
            if (1 == idx)
            {
                // Docid.. 
                int tmpdocid = ApplyNumericProperty(value); // Just to check valid int is passed.
                if (1 == idx) m_docid = tmpdocid.ToString();
            }
            if (2 == idx)
            {
                m_scannerprofile = value;
            }
            if (3 == idx)
            {
                m_dbcaptureprofile = value;
            }
            if (4 == idx)
            {
                m_ocrperformed = (bool)ApplyBooleanProperty(value);
            }
            if (5 == idx)
            {
                m_ocrconfidence = ApplyNumericProperty(value);
            }
            if (6 == idx)
            {
                m_ocrminconfidence = ApplyNumericProperty(value);
            }
            if (7 == idx)
            {
                // Validate new format...
                m_datescanned = DbCapCommon.V1Date.SetDateTime(value);
            }
            if (8 == idx)
            {
                // Validate new format...
                m_datemodified = DbCapCommon.V1Date.SetDateTime(value);
            }
            if (9 == idx)
            {
                m_templateidentified = (bool)ApplyBooleanProperty(value);
            }
            if (10 == idx)
            {
                m_pagecount = ApplyNumericProperty(value);
            }
            if (11 == idx)
            {
                m_validationscript = value;
            }
            if (12 == idx)
            {
                m_exportscript = value;
            }
            if (13 == idx)
            {
                m_templateidentifier = value;
            }
            if (14 == idx)
            {
                m_templatetype = value;
            }
            if (15 == idx)
            {
                m_templatesubtype = value;
            }
            if (16 == idx)
            {
                m_primaryleft = value;
            }
            if (17 == idx)
            {
                m_primarytop = value;
            }
            if (18 == idx)
            {
                m_primarywidth = value;
            }
            if (19 == idx)
            {
                m_primaryheight = value;
            }
            if (20 == idx)
            {
                m_primarypage = value;
            }
            if (21 == idx)
            {
                m_primarytext = DecodeString(value);
            }
            if (22 == idx)
            {
                m_templatedisplayname = value;
            }
            if (23 == idx)
            {
                m_templateidformat = value;
            }
            if (24 == idx)
            {
                m_templatecountry = value;
            }
            if (25 == idx)
            {
                m_secondaryleft = value;
            }
            if (26 == idx)
            {
                m_secondarytop = value;
            }
            if (27 == idx)
            {
                m_secondarywidth = value;
            }
            if (28 == idx)
            {
                m_secondaryheight = value;
            }
            if (29 == idx)
            {
                m_secondarypage = value;
            }
            if (30 == idx)
            {
                m_secondarytext = DecodeString(value);
            }
            if (31 == idx)
            {
                m_dataextracted = (bool)ApplyBooleanProperty(value);
            }
            if (32 == idx)
            {
                m_datavalid = ApplyNumericProperty(value);
            }
            if (33 == idx)
            {
                m_manualcheckneeded = (bool)ApplyBooleanProperty(value);
            }
            if (34 == idx)
            {
                m_manuallyaccepted = (bool)ApplyBooleanProperty(value);
            }
            if (35 == idx)
            {
                m_reject = ApplyBooleanProperty(value);
            }
            if (36 == idx)
            {
                m_dbcstate = (int)ApplyNumericProperty(value);
            }

        }

        /// <summary>
        /// Splits the state line into items and applies each by its 1-based position, then requires
        /// the total to equal the item count for the version. Quoted items end at a quote followed
        /// by a comma; other items end at the next comma. Returns false with the exception message
        /// on any parse error, short line or wrong count.
        /// </summary>
        private bool SetStatuses(string statuses, double dblver, ref string strerrmsg)
        {
            int pos = 0;
            string tmpstates = "", id = "";
            int tokensize = statuses.Length;
            bool bIsString = false;
            int count = 0;
            int nDataItemCount = 0;

            tmpstates = statuses;

            // Set the known number of data items for the relevant template version.
            if (dblver >= 0.946)
            {
                // These counts must match the highest index in the matching ApplyProperty variant:
                // 41, 39, 38 and 36 for the 0.946, 0.941, 0.94 and 0.92 layouts.
                nDataItemCount = 41;
            }
            else if (dblver >= 0.941)
            {
                nDataItemCount = 39;
            }
            else if (dblver >= 0.94)
            {
                nDataItemCount = 38;
            }
            else if (dblver >= 0.92)
            {
                nDataItemCount = 36;
            }
            try
            {
                do
                {
                    bIsString = false;

                    // An item's type is decided by its first character alone. An empty line, or an
                    // empty remainder after a trailing comma, makes this index throw, and the
                    // catch reports that as a failure.
                    if (tmpstates[0] == '"') bIsString = true;

                    if (bIsString == true)
                    {
                        // The search starts after the opening quote so that this quote cannot be
                        // matched; a quoted item ends at the first quote-comma pair.
                        pos = tmpstates.IndexOf("\",", 1);
                    }
                    else
                    {
                        // Starting at 1 means an unquoted item is taken to be at least one
                        // character long.
                        pos = tmpstates.IndexOf(',', 1);
                    }

                    if (pos >= 0)
                    {
                        if (bIsString == true)
                        {
                            // Takes the text between the quotes, and the rest begins after the
                            // closing quote and its comma. Example: for "42",#TRUE#,5 the pair is
                            // found at 3, the item is 42 and the rest is #TRUE#,5.
                            id = tmpstates.Substring(1, pos - 1);
                            tmpstates = tmpstates.Substring(pos + 2);
                            count++;

                            // Test id to see what we're doing.
                            ApplyProperty(count, id, dblver);
                        }
                        else
                        {
                            // Continuing that example: #TRUE# has its comma at 6, so the item is
                            // #TRUE# and the rest is 5. The next search then finds no comma, which
                            // ends the loop.
                            id = tmpstates.Substring(0, pos);
                            tmpstates = tmpstates.Substring(pos + 1);
                            count++;

                            // Test id to see what we're doing.
                            ApplyProperty(count, id, dblver);
                        }
                    }
                }
                while (pos != -1);

                // Remains of tmpstates is the last id..
                if (bIsString)
                {
                    // When the loop stops, bIsString describes the remaining item. A quoted final
                    // item loses its opening quote here and all of its trailing quotes on the next
                    // line.
                    id = tmpstates.Substring(1);
                    id = id.TrimEnd(new char[] { '"' });
                    count++;

                    // Test id to see what we're doing.
                    ApplyProperty(count, id, dblver);
                }
                else
                {
                    // An unquoted final item, as Write produces for DBCState, is taken whole: 5 in
                    // the example above, which brings the count to 3.
                    id = tmpstates.Substring(0);
                    count++;

                    // Test id to see what we're doing.
                    ApplyProperty(count, id, dblver);
                }
                // Made it to here, need to check nDataItemCount states were set.
                // nDataItemCount is set depending on QueueEntry version setting.
                if (count != nDataItemCount)
                {
                    // The count check runs after every item has been applied, so fields have
                    // already changed when this throws. Extra items beyond the layout are ignored
                    // by ApplyProperty and caught only here.
                    throw new System.Exception("Incorrect queue entry .id state format");
                }
                return true;
            }
            catch (System.Exception err)
            {
                strerrmsg = err.Message;
                return false;
            }

        }

        // Members...
        private string m_version = "";
        private string m_primarypage = "";
        private string m_primarytext = "";
        private string m_secondaryleft = "";
        private string m_secondarytop = "";
        private string m_secondarywidth = "";
        private string m_secondaryheight = "";
        private string m_secondarypage = "";
        private string m_secondarytext = "";
        private string m_secondaryidentifier = "";
        private string m_validationscript = "";
        private string m_exportscript = "";
        private string m_templatedisplayname = "";
        private string m_templateidformat = "";
        private string m_templatecountry = "";
        private string m_templatetype = "";
        private string m_templatesubtype = "";
        private string m_templateidentifier = "";
        private string m_primaryleft = "";
        private string m_primarytop = "";
        private string m_primarywidth = "";
        private string m_primaryheight = "";
        private string m_scannerprofile = "";
        private string m_dbcaptureprofile = "";
        private string m_docid = "";

        /// <summary>
        /// The default priority for entries whose source never supplies one: the engine, and the
        /// 0.94 and 0.92 file layouts.
        /// </summary>
        private int m_priority = 5;

        private bool m_dataextracted;
        private int m_datavalid;
        private bool m_manualcheckneeded;
        private bool m_manuallyaccepted;
        private bool m_reject;

        private int m_dbcstate;
        private int m_slot;

        private bool m_ocrperformed = false;
        private int m_ocrconfidence;
        private int m_ocrminconfidence;
        private DateTime m_datescanned;
        private DateTime m_datemodified;
        /// <summary>
        /// Seconds forms of the two dates, kept beside the DateTime fields by the date setters and
        /// by RefreshFromCOM_DLLMethod.
        /// </summary>
        private double m_datescannedseconds;
        private double m_datemodifiedseconds;
        private bool m_templateidentified;
        private int m_pagecount;
        private bool m_unpacked;
        private int m_deposittype;
        private int m_ocrrequest;
        private int m_capturestate;
        /// <summary>
        /// The engine object handed to every EngineIf call; null detaches the entry and turns both
        /// sync methods into no-ops. Only the constructor sets it.
        /// </summary>
        private object m_comengine;


    }
}
