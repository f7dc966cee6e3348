/*
 * Tag holds one extracted value of a parent Document: its name, value, status, box on the page,
 * data type and data location, plus a list of option items. Each holds an index into the document
 * template's extraction list and a matching 1-based tag slot in the document's COM engine. Most
 * setters update the local copy and then push the same value to that slot. The bulk update and
 * refresh methods copy everything at once in either direction. Type, location and pattern resolve
 * first from the template extraction's override, then from the field definition. GetData and
 * GetAnchorData flatten the tag into positional string arrays, and the editing methods change the
 * template extraction and its anchor, push the template to the engine, re-run ExtractDocumentTags
 * and mark the template dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ServiceModel;

namespace DbCaptureLib
{
    /// <summary>
    /// An instance is tied to one template extraction through m_extractidx and to one engine tag
    /// through m_comtagidx. Every property setter that pushes to the engine skips the push when the
    /// document has no COM engine, so the local value still changes in that case.
    /// </summary>
    public class Tag : IDocumentData
    {
        private Extraction m_extraction;
        private DbCapCommon.Field m_field;
        /// <summary>
        /// Setters and most methods read this without a null check, so it must be set, by the
        /// four-argument constructor or the Document property, before any of them is used.
        /// </summary>
        private Document m_document;//Parent Document
        private string m_name = "";
        private string m_value = "";
        private int m_status;
        private string m_statusmessage = "";
        private int m_left;
        private int m_top;
        private int m_width;
        private int m_height;

        /// <summary>
        /// Zero means not yet resolved: the DataLocation getter replaces a 0 with
        /// DefaultDataLocation on its next read and caches the result here.
        /// </summary>
        private int m_datalocation;
        /// <summary>
        /// Zero means not yet resolved, as for m_datalocation. SetValue and GetData test this field
        /// directly, while other code reads it through the DataType property.
        /// </summary>
        private int m_datatype;

        /// <summary>
        /// Index into m_document.Template.Extractions. The value -1, which the parameterless
        /// constructor leaves in place, makes GetExtraction return null.
        /// </summary>
        private int m_extractidx = -1;

        /// <summary>
        /// Engine slots are 1-based: the four-argument constructor sets this to m_extractidx + 1,
        /// so extraction 0 is engine tag 1.
        /// </summary>
        private int m_comtagidx;

        /// <summary>
        /// Gates the client format. At 101 and above, GetData adds Pattern and PatternMode. Below
        /// 102, SetValue and GetData convert date values between the absolute and the formatted
        /// server forms.
        /// </summary>
        private int m_clientversion = 100;

        public int ClientVersion
        {
            get { return m_clientversion; }
            set { m_clientversion = value; }
        }

        /// <summary>
        /// Bit mask tested by the anchor, type, pattern, auto-template and delete methods, which
        /// require bits 1, 8 and 16 all to be set.
        /// </summary>
        private int m_permissions;
        /// <summary>
        /// Mirrored to the engine's option item list by UpdateToCOM_DLLMethod and
        /// RefreshFromCOM_DLLMethod, and appended as name/value pairs at the end of GetData's
        /// output.
        /// </summary>
        private List<KeyPair> m_optionitems;

        private bool bdatatypeset = false;

        /// <summary>
        /// Exchanged with the engine as dbepDataEntryType in the bulk update and refresh methods.
        /// </summary>
        private int m_dataentrytype;

        public int DataEntryType
        {
            get { return m_dataentrytype; }
            set { m_dataentrytype = value;}
        }

        public int COMTagIdx
        {
            get { return m_comtagidx; }
            set { m_comtagidx = value; }
        }
        public int Permissions
        {
            get { return m_permissions; }
            set { m_permissions = value; }
        }
        /// <summary>
        /// Setting the name writes it to the engine slot at once. The anchor lookups and
        /// GetAvailableAnchors compare names upper-cased, so two names that differ only in case
        /// count as the same tag there.
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set 
            { 
                m_name = value;
                if (m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepName, value);
                }
            }
        }
        /// <summary>
        /// Stores the text exactly as given, with no date conversion. SetValue is the path that
        /// converts dates for older clients.
        /// </summary>
        public string Value
        {
            get { return m_value; }
            set
            {
                m_value = value;
                if (m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepValue, value);
                }
            }
        }
        /// <summary>
        /// Stores a value coming from a client, converting date types for clients below version
        /// 102, then pushes the stored text to the engine slot.
        /// </summary>
        public void SetValue(string strvalue)
        {
            // Only the default date type and the eight USA date types are converted. This reads
            // m_datatype directly, so while it is still 0, not yet resolved by the DataType
            // getter, the text passes through unconverted.
            if (m_datatype == (int)(DbCapCommon.DataEntryTypes.edtDefaultDate) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate1) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate2) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate3) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate4) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate5) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate6) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate7) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate8))
            {
                // strsource keeps the incoming text because strvalue is passed by ref and receives
                // the converted result.
                string strsource = strvalue;
                // For client version 102 and above the text is stored unchanged.
                if (m_clientversion < 102)
                {
                    // Converts from the absolute form to the formatted server form. GetData
                    // applies the reverse conversion when it sends the value back to a client.
                    DbCapCommon.Globals.DateAbsoluteToFormattedServer(strsource, ref strvalue);
                }
            }
            // The text that is cached here is the same text sent to the engine, so both sides hold
            // the converted form.
            m_value = strvalue;
            if (m_document.COMEngine != null)
            {
                EngineIf.COMSetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepValue, strvalue);
            }
        }
        /// <summary>
        /// Status and StatusMessage are pushed to the engine separately. Setting one does not touch
        /// the other.
        /// </summary>
        public int Status
        {
            get { return m_status; }
            set 
            { 
                m_status = value;
                if (m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepStatus, value);
                }
            }
        }
        public string StatusMessage
        {
            get { return m_statusmessage; }
            set 
            { 
                m_statusmessage = value;
                if (m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepStatusMessage, value);
                }
            }
        }
        /// <summary>
        /// Each of the four box setters pushes only its own coordinate. UpdateToCOM_DLLMethod
        /// pushes all four at once.
        /// </summary>
        public int Left
        {
            get { return m_left; }
            set 
            { 
                m_left = value;
                if(m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepLeft, value);
                }
            }
        }
        public int Top
        {
            get { return m_top; }
            set 
            { 
                m_top = value;
                if (m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepTop, value);
                }
            }
            
        }
        public int Width
        {
            get { return m_width; }
            set 
            { 
                m_width = value; 
                if (m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepWidth, value);
                }
            }
        }
        public int Height
        {
            get { return m_height; }
            set
            {
                m_height = value;
                if(m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepHeight, value);
                }
            }            
        }

        /// <summary>
        /// Walks from the document to the template, its extraction list and the index bounds, and
        /// returns null at the first missing link, so callers need only one null check. For
        /// example, m_extractidx 5 with five extractions returns null.
        /// </summary>
        private Extraction GetExtraction()
        {
            if (m_document == null)
            {
                return null;
            }
            if (m_document.Template == null)
            {
                return null;
            }
            if (m_document.Template.Extractions == null)
            {
                return null;
            }
            if (m_extractidx < 0)
            {
                return null;
            }
            if (m_extractidx >= m_document.Template.Extractions.Count)
            {
                return null;
            }
            // Returns the live list entry, so changes made by the editing methods below are seen
            // on the next call.
            return m_document.Template.Extractions[m_extractidx];
        }

        /// <summary>
        /// Resolves the default location in two steps. The extraction's DataLocation wins unless it
        /// is the dbdlUseDefaultProperty sentinel; otherwise the field's DataLocation is used.
        /// </summary>
        public int DefaultDataLocation
        {
            get 
            {
                Extraction objx = GetExtraction();
                if (objx != null)
                {
                    if (objx.DataLocation != (int)eDbEngineDataLocation.dbdlUseDefaultProperty)
                    {
                        return objx.DataLocation;
                    }
                }
                if (m_field != null)
                {
                    return m_field.DataLocation;
                }
                // Returns 0 when neither source applies. DataLocation then stays unresolved and
                // tries again on its next read.
                return 0;
            }
        }
        /// <summary>
        /// A non-zero stored value, whether set directly or cached from the default, takes
        /// precedence over the template and the field.
        /// </summary>
        public int DataLocation
        {
            get 
            {
                // The resolved default is cached but not pushed to the engine. Later changes to
                // the extraction or field do not alter a cached non-zero value.
                if (m_datalocation == 0)
                {
                    m_datalocation = this.DefaultDataLocation;
                }
                return m_datalocation; 
            }
            // The setter stores any value, including 0, which puts the getter back into resolving
            // from defaults.
            set 
            { 
                m_datalocation = value;
                if (m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepDataLocation, value);
                }
            }
        }

        /// <summary>
        /// Uses the same order as DefaultDataLocation: the extraction's DataType unless it equals
        /// edtUseDefault, then the field's DataType, then 0.
        /// </summary>
        public int DefaultDataType 
        {
            get
            {
                Extraction objx = GetExtraction();
                if (objx != null)
                {
                    if (objx.DataType != (int)DbCapCommon.DataEntryTypes.edtUseDefault)
                    {
                        return objx.DataType;
                    }
                }
                if (m_field != null)
                {
                    return m_field.DataType;
                }
                return 0;
            }
        }
        /// <summary>
        /// The extraction's PatternMode counts as an override unless it equals
        /// DataEntryTypes.edtUseDefault; otherwise the field's Patternmode applies.
        /// </summary>
        public int PatternMode 
        {
            get 
            {
                Extraction objx = GetExtraction();
                if (objx != null)
                {
                    if (objx.PatternMode != (int)DbCapCommon.DataEntryTypes.edtUseDefault)
                    {
                        return objx.PatternMode;
                    }
                }
                if (m_field != null)
                {
                    return m_field.Patternmode;
                }
                return 0;
            }
        }
        /// <summary>
        /// The extraction's Pattern counts as an override unless it is the
        /// "##USE_DEFAULT_PROPERTY##" marker, which SetPattern writes when the pattern matches the
        /// field's. With neither source, the result is an empty string.
        /// </summary>
        public string Pattern 
        {
            get 
            {
                Extraction objx = GetExtraction();
                if (objx != null)
                {
                    if (objx.Pattern != "##USE_DEFAULT_PROPERTY##")
                    {
                        return objx.Pattern;
                    }
                }
                if (m_field != null)
                {
                    return m_field.Pattern;
                }
                return "";
            }
        }

        /// <summary>
        /// Resolves lazily like DataLocation. Reading it can therefore change m_datatype, which in
        /// turn affects the date checks in SetValue and GetData.
        /// </summary>
        public int DataType
        {
            get 
            {
                // Caches the default only locally; the engine keeps whatever value was last pushed
                // or refreshed.
                if (m_datatype == 0)
                {
                    m_datatype = this.DefaultDataType;
                }
                return m_datatype;
            }
            set 
            {
                m_datatype = value;
                if (m_document.COMEngine != null)
                {
                    EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepDataType, value);
                }
            }
        }
        /// <summary>
        /// The default resolution, SetDataType, SetPattern and CreateAnchor read this field
        /// definition. SetDataType and SetPattern dereference it without a null check.
        /// </summary>
        public DbCapCommon.Field Field
        {
            get { return m_field; }
            set { m_field = value; }
        }
        /// <summary>
        /// Looked up again through GetExtraction on each read rather than stored, so it follows the
        /// current template list.
        /// </summary>
        public Extraction Extraction
        {
            get 
            {
                return this.GetExtraction();
            }
        }
        public List<KeyPair> OptionItems
        {
            get { return m_optionitems; }
            set { m_optionitems = value; }
        }
        public Document Document
        {
            get { return m_document; }
            set { m_document = value; }
        }
        /// <summary>
        /// Leaves the document null and m_extractidx at -1, so Document must be assigned before any
        /// setter runs, and GetExtraction returns null until the index is set.
        /// </summary>
        public Tag()
        {
            m_optionitems = new List<KeyPair>();
        }
        /// <summary>
        /// Links the tag to its document, field and template extraction index, and derives the
        /// engine slot from that index.
        /// </summary>
        public Tag(Document document, DbCapCommon.Field field, int extractidx, Extraction extraction)
        {
            m_optionitems = new List<KeyPair>();
            m_document = document;
            m_field = field;
            m_extraction = extraction;
            m_extractidx = extractidx;
            // The engine numbers tags from 1, so extraction index 3 maps to engine tag 4.
            m_comtagidx = m_extractidx + 1;
        }
        /// <summary>
        /// Pushes every cached value to the engine slot in one pass and does nothing when the
        /// document has no engine. The raw m_datatype and m_datalocation are sent, so an unresolved
        /// 0 is sent as 0.
        /// </summary>
        public void UpdateToCOM_DLLMethod()
        {
            if (m_document.COMEngine == null)
            {
                return;
            }
            EngineIf.COMSetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepName, m_name);
            EngineIf.COMSetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepValue, m_value);
            EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepStatus, m_status);
            EngineIf.COMSetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepStatusMessage, m_statusmessage);
            EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepLeft, m_left);
            EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepTop, m_top);
            EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepWidth, m_width);
            EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepHeight, m_height);
            
            EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepDataType, m_datatype);
            EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepDataLocation, m_datalocation);
            EngineIf.COMSetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepDataEntryType, m_dataentrytype);

            // Resets the engine's option list for this tag before re-adding the items in list
            // order, so items removed locally do not linger in the engine.
            EngineIf.COMInitTagOptionItems(m_document.COMEngine, m_comtagidx);
            foreach(KeyPair kp in m_optionitems)
            {
                EngineIf.COMAddTagOptionItemData(m_document.COMEngine, m_comtagidx, kp.Name, kp.Value);
            }
        }
        /// <summary>
        /// Overwrites all cached fields from the engine slot; it is the inverse of
        /// UpdateToCOM_DLLMethod. Values read back replace any locally resolved defaults.
        /// </summary>
        public void RefreshFromCOM_DLLMethod()
        {
            if (m_document.COMEngine == null)
            {
                return;
            }
            m_name = EngineIf.COMGetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepName);
            m_value = EngineIf.COMGetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepValue);
            m_status = EngineIf.COMGetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepStatus);
            m_statusmessage = EngineIf.COMGetTagDataString(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepStatusMessage);
            m_left = EngineIf.COMGetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepLeft);
            m_top = EngineIf.COMGetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepTop);
            m_width = EngineIf.COMGetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepWidth);
            m_height = EngineIf.COMGetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepHeight);
            
            m_datatype = EngineIf.COMGetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepDataType);
            m_datalocation = EngineIf.COMGetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepDataLocation);
            m_dataentrytype = EngineIf.COMGetTagDataInt(m_document.COMEngine, m_comtagidx, (int)eDbEngineTagDataParam.dbepDataEntryType);
            
            int numitems = 0;
            // The count is read before the local list is cleared, so the list is rebuilt from
            // exactly what the engine reports.
            numitems = EngineIf.COMGetNumTagOptionItems(m_document.COMEngine, m_comtagidx);
            
            m_optionitems.Clear();
            // Engine option items are 1-based, so items 1 to numitems are read. A count of 0 or
            // less leaves the list empty.
            for(int i = 1; i <= numitems; i++)
            {
                KeyPair kp = new KeyPair();
                string strname = "";
                string strvalue = "";
                EngineIf.COMGetTagOptionItemData(m_document.COMEngine,m_comtagidx, i, ref strname, ref strvalue);
                kp.Name = strname;
                kp.Value = strvalue;
                m_optionitems.Add(kp);
            }
        }

        /// <summary>
        /// Builds a new list of two-element arrays, name then value, on each call. Changing the
        /// result does not change the tag.
        /// </summary>
        public List<string[]> GetOptionItems()
        {
            List<string[]> objkeyvaluepairlist = new List<string[]>();
            foreach (KeyPair kp in m_optionitems)
            {
                objkeyvaluepairlist.Add(new string[] { kp.Name, kp.Value });
            }
            return objkeyvaluepairlist;
        }
        /// <summary>
        /// Appends this tag's flattened data to a caller's list. A null list is ignored rather than
        /// allocated.
        /// </summary>
        public void GetData(ref List<string> lstdata)
        {
            if (lstdata == null)
            {
                return;
            }
            string[] strlist = GetData();
            lstdata.AddRange(strlist);
        }

        /// <summary>
        /// Flattens the tag into a fixed positional string array for a client. The layout is: name,
        /// display name, value, status, message, box, location and type; then pattern and mode for
        /// clients at 101 or above; then an eight-slot extraction block, an eight-slot anchor
        /// block, two descriptions, the hidden flag, the option count and the option pairs.
        /// </summary>
        public string[] GetData()
        {
            // Example: a version-101 client with two option items gets 33 + 2 * 2 = 37 entries,
            // while a version-100 client with none gets 31, because it lacks the two pattern
            // entries.
            int maxindex = 0;
            if (m_clientversion >= 101)
            {
                maxindex = 33;
            }
            else
            {
                maxindex = 31;
            }
            maxindex = maxindex + (m_optionitems.Count * 2);

            string[] strData = new string[maxindex];
            string strextractionname = "";
            string strextractiondisplayname = "";
            int iextractionregleft = 0;
            int iextractionregtop = 0;
            int iextractionregwidth = 0;
            int iextractionregheight = 0;
            int iextractioncatagory = -1;
            string strextractionvalue = "";
            int counter = 0;
            strData[counter++] = m_name;
            if (m_field != null)
            {
                // The field's display name is preferred. Without a field, the tag name fills this
                // slot too.
                strData[counter++] = m_field.DisplayName;
            }
            else
            {
                strData[counter++] = m_name;
            }
            
            // A copy is converted so that m_value keeps its stored form while the client receives
            // the absolute form.
            string strsendvalue = m_value;
            if (m_datatype == (int)(DbCapCommon.DataEntryTypes.edtDefaultDate) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate1) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate2) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate3) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate4) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate5) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate6) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate7) ||
                m_datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate8))
            {
                if (m_clientversion < 102)
                {
                    // The converted text goes only into the outgoing copy, so the stored value
                    // keeps the formatted server form.
                    DbCapCommon.Globals.DateFormattedToAbsoluteServer(m_value, ref strsendvalue);
                }
            }
            strData[counter++] = strsendvalue;
            strData[counter++] = m_status.ToString();
            strData[counter++] = m_statusmessage;
            strData[counter++] = m_left.ToString();
            strData[counter++] = m_top.ToString();
            strData[counter++] = m_width.ToString();
            strData[counter++] = m_height.ToString();
            // Reading the DataLocation and DataType properties here may resolve and cache their
            // defaults as a side effect.
            strData[counter++] = this.DataLocation.ToString();
            strData[counter++] = this.DataType.ToString();
            // Only clients at version 101 or above get these two entries. The array size chosen
            // above accounts for them.
            if (m_clientversion >= 101)
            {
                strData[counter++] = Pattern;
                strData[counter++] = PatternMode.ToString();
            }
            // The extraction block always takes eight slots: a has-region flag, four region
            // numbers, then location, type and AutoTemplate.
            Extraction obje = GetExtraction();
            if (obje != null)
            {
                if (obje.Region != null)
                {
                    strData[counter++] = "true";
                    strData[counter++] = obje.Region.Left.ToString();
                    strData[counter++] = obje.Region.Top.ToString();
                    strData[counter++] = obje.Region.Width.ToString();
                    strData[counter++] = obje.Region.Height.ToString();
                }
                else
                {
                    strData[counter++] = "false";
                    // Skipping four slots leaves the region entries null but keeps later positions
                    // fixed.
                    counter = counter + 4;
                }
                strData[counter++] = obje.DataLocation.ToString();
                strData[counter++] = obje.DataType.ToString();
                strData[counter++] = obje.AutoTemplate.ToString();
            }
            else
            {
                strData[counter++] = "false";
                // With no extraction, only the "false" flag is written and the other seven slots
                // stay null.
                counter = counter + 7;
            }
            int iextractlef = 0;
            int iextracttop = 0;
            int iextractwid = 0;
            int iextracthei = 0;
            int idataloc = 0;
            // Arguments are matched by position. The anchor's own box comes back in the
            // iextractionreg variables, which are the ones written below. The anchor extraction's
            // region and the location land in iextract and idataloc, which this array does not
            // include.
            GetAnchorData(ref strextractionname, ref strextractiondisplayname, ref idataloc, ref iextractlef, ref iextracttop, ref iextractwid,
                        ref iextracthei, ref iextractionregleft, ref iextractionregtop, ref iextractionregwidth, ref iextractionregheight,
                        ref strextractionvalue, ref iextractioncatagory);

            strData[counter++] = strextractionname;
            strData[counter++] = strextractiondisplayname;
            strData[counter++] = iextractionregleft.ToString();
            strData[counter++] = iextractionregtop.ToString();
            strData[counter++] = iextractionregwidth.ToString();
            strData[counter++] = iextractionregheight.ToString();
            strData[counter++] = strextractionvalue;
            // Category 1 is a tag anchor, 2 a pseudo anchor, 3 the secondary identification and 0
            // the primary identification, as set by GetAnchorData.
            strData[counter++] = iextractioncatagory.ToString();
            strData[counter++] = FlagDescription();
            strData[counter++] = TypeDescription();
            // Without a field the tag is reported as not hidden.
            strData[counter++] = (m_field != null) ? m_field.Hidden.ToString() : bool.FalseString;
            
            // The count is written before the pairs so a reader knows how many name/value entries
            // follow.
            strData[counter++] = m_optionitems.Count.ToString();
            foreach (KeyPair kp in m_optionitems)
            {
                strData[counter++] = kp.Name;
                strData[counter++] = kp.Value;
            }
            return strData;
        }
        /// <summary>
        /// Describes where the tag's value comes from. Symbolic first/last page locations are first
        /// replaced by concrete page numbers, then the result is matched against the entry and
        /// expert locations.
        /// </summary>
        private string FlagDescription()
        {
            string strflagdescription = "Unspecified";
            int datalocation = this.DataLocation;
            // GetDocPage is asked for the first and last sheets, with false and true selecting the
            // non-archive and the archive page. The last sheet is LastSheetIndex - 1.
            int idocpagence = m_document.GetDocPage(0, false);
            int idocpagearc = m_document.GetDocPage(0, true);
            int idoclastpagence = m_document.GetDocPage(m_document.LastSheetIndex - 1, false);
            int idoclastpagearc = m_document.GetDocPage(m_document.LastSheetIndex - 1, true);
            if (datalocation == (int)(DbCapCommon.eDocumentDataLocation.dlFirstPage))
            {
                datalocation = idocpagence;
            }
            else
            {
                if (datalocation == (int)(DbCapCommon.eDocumentDataLocation.dlLastPage))
                {
                    datalocation = idoclastpagence;
                }
                else
                {
                    if (datalocation == (int)(DbCapCommon.eDocumentDataLocation.dlFirstPageArchive))
                    {
                        datalocation = idocpagearc;
                    }
                    else
                    {
                        if (datalocation == (int)(DbCapCommon.eDocumentDataLocation.dlLastPageArchive))
                        {
                            datalocation = idoclastpagearc;
                        }
                    }
                }
            }
            // This runs on the value after page substitution, so a symbolic page location always
            // reaches the page-number branch below.
            if (datalocation == (int)(DbCapCommon.eDocumentDataLocation.dlEntry))
            {
                strflagdescription = "External or keyed";
            }
            else
            {
                if (datalocation == (int)(DbCapCommon.eDocumentDataLocation.dlExpertAll))
                {
                    strflagdescription = "External, keyed or DbCapture knowledgebase (-3)";
                }
                else
                {
                    if (datalocation == (int)(DbCapCommon.eDocumentDataLocation.dlExpertPage))
                    {
                        strflagdescription = "External, keyed or DbCapture knowledgebase (-4)";
                    }
                    else
                    {
                        if (datalocation == (int)(DbCapCommon.eDocumentDataLocation.dlExpertSingle))
                        {
                            strflagdescription = "External or keyed. Read only";
                        }
                        else
                        {
                            // Any other value is taken as a page number. For example, a location
                            // resolved to 2 gives "OCR extraction from page 2".
                            strflagdescription = "OCR extraction from page " + datalocation;
                        }
                    }
                }
            }
            return strflagdescription;
        }
        /// <summary>
        /// Maps the resolved data type to a readable label. Any type not listed here gives an empty
        /// string.
        /// </summary>
        private string TypeDescription()
        {
            string strtypedescription = "";
            // Uses the DataType property, so an unresolved type is first taken from the extraction
            // or field.
            int datatype = this.DataType;
            if (datatype == (int)(DbCapCommon.DataEntryTypes.edtString))
            {
                strtypedescription = "String";
            }
            else
            {
                if (datatype == (int)(DbCapCommon.DataEntryTypes.edtNumeric))
                {
                    strtypedescription = "Numeric";
                }
                else
                {
                    if (datatype == (int)(DbCapCommon.DataEntryTypes.edtDefaultDate))
                    {
                        strtypedescription = "Date Default";
                    }
                    else
                    {
                        if (datatype == (int)(DbCapCommon.DataEntryTypes.edtDefaultAmount))
                        {
                            strtypedescription = "Amount";
                        }
                        else
                        {
                            if (datatype == (int)(DbCapCommon.DataEntryTypes.edtPostcode))
                            {
                                strtypedescription = "Post Code";
                            }
                            else
                            {
                                if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate1))
                                {
                                    strtypedescription = "Date 'dd/mm/yyyy'";
                                }
                                else
                                {
                                    if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate2))
                                    {
                                        strtypedescription = "Date 'mm/dd/yyyy'";
                                    }
                                    else
                                    {
                                        if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate3))
                                        {
                                            strtypedescription = "Date 'yyyy/mm/dd'";
                                        }
                                        else
                                        {
                                            if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate4))
                                            {
                                                strtypedescription = "Date 'FR'";
                                            }
                                            else
                                            {
                                                if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate5))
                                                {
                                                    strtypedescription = "Date 'PT'";
                                                }
                                                else
                                                {
                                                    if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate6))
                                                    {
                                                        strtypedescription = "Date 'ES'";
                                                    }
                                                    else
                                                    {
                                                        if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate7))
                                                        {
                                                            strtypedescription = "Date 'DE'";
                                                        }
                                                        else
                                                        {
                                                            if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSADate8))
                                                            {
                                                                strtypedescription = "Date 'IT'";
                                                            }
                                                            else
                                                            {
                                                                if (datatype == (int)(DbCapCommon.DataEntryTypes.edtUSAAmount))
                                                                {
                                                                    strtypedescription = "Amount United States";
                                                                }
                                                                else
                                                                {
                                                                    if (datatype == (int)(DbCapCommon.DataEntryTypes.edtAlphaNumeric))
                                                                    {
                                                                        strtypedescription = "Numeric 123,00";
                                                                    }
                                                                    else
                                                                    {
                                                                        strtypedescription = "";
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return strtypedescription;
        }
        /// <summary>
        /// Returns true when the other tag's extraction is anchored on this tag, comparing names
        /// case-insensitively. Offering that tag as an anchor would make each tag anchored on the
        /// other.
        /// </summary>
        private bool CyclicCondition(Tag objtag)
        {
            if (objtag.Extraction.AnchorRef != null)
            {
                if (objtag.Extraction.AnchorRef.Name.ToUpper() == m_name.ToUpper())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Lists the tags and pseudos that this tag may use as an anchor, and marks the one it
        /// currently uses.
        /// </summary>
        public string[] GetAvailableAnchors()
        {
            int counter = 0;
            List<Tag> objoktags = new List<Tag>();
            List<DocumentPseudo> objokpseudos = new List<DocumentPseudo>();
            
            Extraction objextraction = GetExtraction();
            foreach(Tag objtag in m_document.Tags)
            {
                // The comparison is case-insensitive, so a tag whose name differs from this one
                // only in case is also skipped.
                if (m_name.ToUpper() != objtag.Name.ToUpper())//must not be this tag
                {
                    // Only tags whose DataLocation is at or above dlLastPage, or is one of the two
                    // archive locations, qualify. Reading DataLocation may resolve and cache each
                    // tag's default.
                    if (objtag.DataLocation >= (int)DbCapCommon.eDocumentDataLocation.dlLastPage ||
                        objtag.DataLocation == (int)DbCapCommon.eDocumentDataLocation.dlFirstPageArchive ||
                        objtag.DataLocation == (int)DbCapCommon.eDocumentDataLocation.dlLastPageArchive)
                    {
                        if (!(CyclicCondition(objtag)))
                        {
                            objoktags.Add(objtag);
                        }
                    }
                }
            }
            foreach (DocumentPseudo pseudo in m_document.Pseudos)
            {
                // Pseudos that FindDocEndMarkPseudo recognises by name are left out; all others
                // qualify.
                if (m_document.FindDocEndMarkPseudo(pseudo.Name) == null)//is not end mark
                {
                    objokpseudos.Add(pseudo);
                }
            }
            // Layout: tag count, eight entries per tag, pseudo count, eight per pseudo. Example:
            // two tags and one pseudo give 26 entries, with "2" at 0, tags at 1 to 16, "1" at 17
            // and the pseudo at 18 to 25.
            int maxindex = (objoktags.Count * 8) + (objokpseudos.Count * 8) + 2;
            string[] strData = new string[maxindex];
            counter = 0;
            strData[counter] = objoktags.Count.ToString();
            counter += 1;
            foreach (Tag objtag in objoktags)
            {
                strData[counter] = objtag.Name;
                counter += 1;
                strData[counter] = objtag.Value;
                counter += 1;
                strData[counter] = objtag.Left.ToString();
                counter += 1;
                strData[counter] = objtag.Top.ToString();
                counter += 1;
                strData[counter] = objtag.Width.ToString();
                counter += 1;
                strData[counter] = objtag.Height.ToString();
                counter += 1;
                strData[counter] = objtag.DataLocation.ToString();
                counter += 1;
                // At most one entry per list can be true: the one whose name matches this tag's
                // AnchorRef, ignoring case.
                bool isanchor = false;
                if (objextraction != null)
                {
                    if (objextraction.AnchorRef != null)
                    {
                        if (objextraction.AnchorRef.Name.ToUpper() == objtag.Name.ToUpper())
                        {
                            isanchor = true;
                        }
                    }
                }
                strData[counter] = isanchor.ToString();
                counter += 1;
            }
            strData[counter] = objokpseudos.Count.ToString();
            counter += 1;
            foreach (DocumentPseudo objpseudo in objokpseudos)
            {
                strData[counter] = objpseudo.Name;
                counter += 1;
                strData[counter] = objpseudo.Value;
                counter += 1;
                strData[counter] = objpseudo.Left.ToString();
                counter += 1;
                strData[counter] = objpseudo.Top.ToString();
                counter += 1;
                strData[counter] = objpseudo.Width.ToString();
                counter += 1;
                strData[counter] = objpseudo.Height.ToString();
                counter += 1;
                strData[counter] = objpseudo.DataLocation.ToString();
                counter += 1;
                bool isanchor = false;
                if (objextraction != null)
                {
                    if (objextraction.AnchorRef != null)
                    {
                        if (objextraction.AnchorRef.Name.ToUpper() == objpseudo.Name.ToUpper())
                        {
                            isanchor = true;
                        }
                    }
                }
                strData[counter] = isanchor.ToString();
                counter += 1;
            }
            return strData;
        }

        /// <summary>
        /// Creates or overwrites this tag's extraction region in the template, then pushes that
        /// single extraction to the engine at its 1-based index. Unlike the anchor and type
        /// methods, this one does not check permissions.
        /// </summary>
        public void SetExtractionRegion(int left, int top, int width, int height)
        {
            Extraction objextraction = GetExtraction();
            if (objextraction != null)
            {
                // The GetExtraction check above has already confirmed that m_extractidx is within
                // the list, so indexing directly is in range.
                if (m_document.Template.Extractions[m_extractidx] != null)
                {
                    if (m_document.Template.Extractions[m_extractidx].Region == null)
                    {
                        // A missing region is created first so the four coordinates below always
                        // have a target.
                        m_document.Template.Extractions[m_extractidx].Region = new Region();
                    }
                    m_document.Template.Extractions[m_extractidx].Region.Left = left;
                    m_document.Template.Extractions[m_extractidx].Region.Top = top;
                    m_document.Template.Extractions[m_extractidx].Region.Width = width;
                    m_document.Template.Extractions[m_extractidx].Region.Height = height;
                    // The template's engine calls use 1-based extraction indexes, as the tag slots
                    // do.
                    int extractionidx = m_extractidx + 1;
                    m_document.Template.UpdateExtractionToCOM_DLLMethod(m_document.Template.Extractions[m_extractidx], extractionidx);
                }
            }
        }
        /// <summary>
        /// Sets only the extraction's location override and pushes that one extraction to the
        /// engine. The tag's cached m_datalocation is not changed.
        /// </summary>
        public void SetExtractionDataLocation(int value)
        {
            Extraction objextraction = GetExtraction();
            if (objextraction != null)
            {
                if (m_document.Template.Extractions[m_extractidx] != null)
                {
                    m_document.Template.Extractions[m_extractidx].DataLocation = value;
                    int extractionidx = m_extractidx + 1;
                    m_document.Template.UpdateExtractionToCOM_DLLMethod(m_document.Template.Extractions[m_extractidx], extractionidx);
                }
            }
        }
        /// <summary>
        /// Returns the anchor description as 13 strings: name, value, display name, the anchor
        /// extraction's region (3 to 6), the anchor's own box (7 to 10), data location (11) and
        /// category (12).
        /// </summary>
        public string[] GetAnchorData()
        {
            string strextractionname = "";
            string strextractiondisplayname = "";
            int iextractionregleft = 0;
            int iextractionregtop = 0;
            int iextractionregwidth = 0;
            int iextractionregheight = 0;
            int iextractichtleft = 0;
            int iextractionchttop = 0;
            int iextractionchtwidth = 0;
            int iextractionchtheight = 0;
            string strextractionvalue = "";
            int iextractioncatagory = -1;
            int idataloc = 0;
            string[] strData = new string[13];
            // The third argument fills the anchor's location, the next four the region, and the
            // following four the anchor's own box, which is the order the array below expects.
            GetAnchorData(ref strextractionname, ref strextractiondisplayname, ref idataloc, ref iextractionregleft, ref iextractionregtop, ref iextractionregwidth,
                        ref iextractionregheight, ref iextractichtleft, ref iextractionchttop, ref iextractionchtwidth, ref iextractionchtheight,
                        ref strextractionvalue, ref iextractioncatagory);
            strData[0] = strextractionname;
            strData[1] = strextractionvalue;
            strData[2] = strextractiondisplayname;
            strData[3] = iextractionregleft.ToString();
            strData[4] = iextractionregtop.ToString();
            strData[5] = iextractionregwidth.ToString();
            strData[6] = iextractionregheight.ToString();
            strData[7] = iextractichtleft.ToString();
            strData[8] = iextractionchttop.ToString();
            strData[9] = iextractionchtwidth.ToString();
            strData[10] = iextractionchtheight.ToString();
            strData[11] = idataloc.ToString();
            strData[12] = iextractioncatagory.ToString();
            return strData;

        }
        /// <summary>
        /// Finds the anchor of this tag's extraction and fills the outputs from it. It tries the
        /// tag named by AnchorRef, then a pseudo of that name. If neither is found, it falls back
        /// to the secondary identification box when that box is fully set, and otherwise to the
        /// primary one.
        /// </summary>
        private void GetAnchorData(ref string name, ref string displayname, ref int datalocation, ref int extractleft, ref int extracttop, ref int extractwidth, ref int extractheight,
                                ref int iceptleft, ref int icepttop, ref int iceptwidth, ref int iceptheight, ref string value, ref int catagory)
        {
            int pseudoextractionidx = 0;
            Extraction objextract;
            Extraction objextraction;
            
            objextraction = GetExtraction();
            name = "";
            displayname = "";
            iceptleft = 0;
            icepttop = 0;
            iceptwidth = 0;
            iceptheight = 0;
            extractleft = 0;
            extracttop = 0;
            extractwidth = 0;
            extractheight = 0;
            // Category -1 and the cleared values are returned only when the document is null.
            // datalocation is not reset, so in that case it comes back as the caller passed it.
            catagory = -1;
            value = "";
            if (m_document == null)
            {
                return;
            }
            if (objextraction != null)
            {
                if (objextraction.AnchorRef != null)
                {
                    // Tags are searched before pseudos, so a tag and a pseudo with the same name
                    // resolve to the tag.
                    Tag objtag = m_document.FindTag(objextraction.AnchorRef.Name);
                    if (objtag != null)
                    {
                        objextract = objtag.Extraction;
                        if (objextract != null)
                        {
                            if (objextract.Region != null)
                            {
                                extractleft = objextract.Region.Left;
                                extracttop = objextract.Region.Top;
                                extractwidth = objextract.Region.Width;
                                extractheight = objextract.Region.Height;
                            }
                        }
                        name = objtag.Name;
                        if (objtag.Field != null)
                        {
                            displayname = objtag.Field.DisplayName;
                        }
                        else
                        {
                            displayname = name;
                        }
                        iceptleft = objtag.Left;
                        icepttop = objtag.Top;
                        iceptwidth = objtag.Width;
                        iceptheight = objtag.Height;
                        datalocation = objtag.DataLocation;
                        value = objtag.Value;
                        // Category 1 marks a tag anchor. The location is the tag's resolved
                        // DataLocation, with no page substitution.
                        catagory = 1;
                        return;
                    }
                    else
                    {
                        DocumentPseudo objpseudo = m_document.FindPseudo(objextraction.AnchorRef.Name);
                        if (objpseudo != null)
                        {
                            // The pseudo's region and location come from the template's pseudo
                            // extraction of the same name when one exists.
                            objextract = m_document.Template.FindPseudoExtraction(objextraction.AnchorRef.Name, ref pseudoextractionidx);
                            if (objextract != null)
                            {
                                if (objextract.Region != null)
                                {
                                    extractleft = objextract.Region.Left;
                                    extracttop = objextract.Region.Top;
                                    extractwidth = objextract.Region.Width;
                                    extractheight = objextract.Region.Height;
                                }
                            }
                            name = objpseudo.Name;
                            // For pseudos the display name is the pseudo's Value, the caption
                            // text, rather than a field display name.
                            displayname = objpseudo.Value;
                            iceptleft = objpseudo.Left;
                            icepttop = objpseudo.Top;
                            iceptwidth = objpseudo.Width;
                            iceptheight = objpseudo.Height;
                            value = objpseudo.Value;
                            int iceptfirstpagence = m_document.GetDocPage(0, false);
                            int iceptfirstpagearc = m_document.GetDocPage(0, true);
                            int iceptlastpagence = m_document.GetDocPage(m_document.LastSheetIndex - 1, false);
                            int iceptlastpagearc = m_document.GetDocPage(m_document.LastSheetIndex - 1, true);
                            // The pseudo extraction's location is preferred over the pseudo's own.
                            // Symbolic first/last page values are then replaced by concrete page
                            // numbers, the reverse of the mapping in CreateAnchor.
                            datalocation = (objextract != null) ? objextract.DataLocation : objpseudo.DataLocation;
                            if (datalocation == (int)DbCapCommon.eDocumentDataLocation.dlFirstPage)
                            {
                                datalocation = iceptfirstpagence;
                            }
                            else
                            {
                                if (datalocation == (int)DbCapCommon.eDocumentDataLocation.dlLastPage)
                                {
                                    datalocation = iceptlastpagence;
                                }
                                else
                                {
                                    if (datalocation == (int)DbCapCommon.eDocumentDataLocation.dlFirstPageArchive)
                                    {
                                        datalocation = iceptfirstpagearc;
                                    }
                                    else
                                    {
                                        if (datalocation == (int)DbCapCommon.eDocumentDataLocation.dlLastPageArchive)
                                        {
                                            datalocation = iceptlastpagearc;
                                        }
                                        else
                                        {
                                            // A concrete page below 1 or beyond the last archive
                                            // page is replaced by dlLastPage.
                                            if (datalocation < 1 ||
                                                datalocation > iceptlastpagearc)
                                            {
                                                datalocation = (int)(DbCapCommon.eDocumentDataLocation.dlLastPage);
                                            }
                                        }
                                    }
                                }
                            }
                            catagory = 2;
                            return;
                        }
                    }
                }
            }
            // The secondary identification is used only when all four of its box values are
            // non-zero; a single zero falls back to the primary identification.
            if ((m_document.SecondaryId.Left != 0) &&
                (m_document.SecondaryId.Top != 0) &&
                (m_document.SecondaryId.Width != 0) &&
                (m_document.SecondaryId.Height != 0))
            {
                name = "Secondary_Identification";
                displayname = "Secondary_Identification";
                iceptleft = m_document.SecondaryId.Left;
                icepttop = m_document.SecondaryId.Top;
                iceptwidth = m_document.SecondaryId.Width;
                iceptheight = m_document.SecondaryId.Height;
                // For identification anchors the region and the box are the same rectangle.
                extractleft = iceptleft;
                extracttop = icepttop;
                extractwidth = iceptwidth;
                extractheight = iceptheight;
                // An empty Text falls back to Value; the primary identification below follows the
                // same rule.
                if (m_document.SecondaryId.Text != "")
                {
                    value = m_document.SecondaryId.Text;
                }
                else
                {
                    value = m_document.SecondaryId.Value;
                }
                datalocation = m_document.SecondaryId.DataLocation;
                catagory = 3;
            }
            else
            {
                name = "Primary_Identification";
                displayname = "Primary_Identification";
                iceptleft = m_document.PrimaryId.Left;
                icepttop = m_document.PrimaryId.Top;
                iceptwidth = m_document.PrimaryId.Width;
                iceptheight = m_document.PrimaryId.Height;
                extractleft = iceptleft;
                extracttop = icepttop;
                extractwidth = iceptwidth;
                extractheight = iceptheight;

                if (m_document.PrimaryId.Text != "")
                {
                    value = m_document.PrimaryId.Text;
                }
                else
                {
                    value = m_document.PrimaryId.Value;
                }
                datalocation = m_document.PrimaryId.DataLocation;

                catagory = 0;
            }
        }
        /// <summary>
        /// Sets the AutoTemplate value of this tag's extraction, pushes the whole template to the
        /// engine and marks it dirty. It returns false with a message when permission or the
        /// extraction is missing.
        /// </summary>
        public bool ApplyAutoTemplate(int value, ref string strerrmsg)
        {
            // Example: permissions 25 (1 + 8 + 16) pass, while 24 fails because bit 1 is missing.
            if ((m_permissions & 1) == 0 || (m_permissions & 8) == 0 || (m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }
            Extraction objex = GetExtraction();
            if (objex == null)
            {
                strerrmsg = "Unable to find extraction to set auto template";
                return false;
            }
            objex.AutoTemplate = value;
            m_document.Template.UpdateToCOM_DLLMethod();
            m_document.SetTemplateIsDirty(true);
            return true;
        }
        /// <summary>
        /// Resets this tag's extraction to use field defaults, removes its region and anchor,
        /// pushes the changes, and re-extracts the document's tags.
        /// </summary>
        public bool DeleteExtraction(ref string strerrmsg)
        {
            if ((m_permissions & 1) == 0 || (m_permissions & 8) == 0 || (m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }
            Extraction objex = GetExtraction();
            if (objex == null)
            {
                strerrmsg = "Unable to find extraction to delete";
                return false;
            }
            // The sentinels make DefaultDataType and DefaultDataLocation fall through to the field
            // again.
            objex.DataType = (int)DbCapCommon.eDocumentDataType.dtUseDefault;
            objex.DataLocation = (int)DbCapCommon.eDocumentDataLocation.dlUseDefaultProperty;
            objex.Region = null;
            if (objex.AnchorRef != null)
            {
                if (!String.IsNullOrEmpty(objex.AnchorRef.Name))
                {
                    string strpseudoname = objex.AnchorRef.Name;
                    // AnchorRef is cleared before PurgeAnchorIfNotUsed runs, so the purge check
                    // sees this extraction without the reference. Pseudos and pseudo extractions
                    // are then pushed to reflect any purge.
                    objex.AnchorRef = null;
                    m_document.PurgeAnchorIfNotUsed(strpseudoname);
                    m_document.UpdatePseudosToCOM_DLLMethod();
                    m_document.Template.UpdatePseudoExtractionsToCOM_DLLMethod();
                }
            }
            // Extractions are pushed before re-extraction, so ExtractDocumentTags works from the
            // updated template.
            m_document.Template.UpdateExtractionsToCOM_DLLMethod();
            // ExtractDocumentTags is called with the same arguments by each anchor and delete
            // method here. On failure its message is returned through strerrmsg and the template
            // is not marked dirty.
            if (m_document.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg) == false)
            {
                return false;
            }
            m_document.SetTemplateIsDirty(true);
            return true;
        }
        /// <summary>
        /// Removes this tag's anchor reference, purges the anchor if nothing else uses it, pushes
        /// the template and document, and re-extracts. With no anchor it returns true without
        /// changes.
        /// </summary>
        public bool DeleteAnchor(ref string strerrmsg)
        {
            if ((m_permissions & 1) == 0 || (m_permissions & 8) == 0 || (m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }
            // This indexes the extraction list directly, so m_extractidx must be a valid index
            // here.
            if (m_document.Template.Extractions[m_extractidx].AnchorRef != null)
            {
                string pseudoname = m_document.Template.Extractions[m_extractidx].AnchorRef.Name;
                m_document.Template.Extractions[m_extractidx].AnchorRef = null;
                m_document.PurgeAnchorIfNotUsed(pseudoname);
                m_document.Template.UpdateToCOM_DLLMethod();
                m_document.UpdateToCOM_DLLMethod(false);
                if (m_document.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg) == false)
                {
                    return false;
                }
                m_document.SetTemplateIsDirty(true);
            }
            return true;
        }

        /// <summary>
        /// Moves or recaptions the pseudo anchor of this tag, creating one through CreateAnchor if
        /// there is none. An empty caption or an all-zero region returns true without changing
        /// anything.
        /// </summary>
        public bool UpdateAnchor(string caption, int datalocation,
            int left, int top, int width, int height,
            int iceptleft, int icepttop, int iceptwidth, int iceptheight, ref string strerrmsg)
        {
            if ((m_permissions & 1) == 0 || (m_permissions & 8) == 0 || (m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }
            if (caption == "")
            {
                return true;
            }
            if ((left == 0) && (top == 0) && (width == 0) && (height == 0))
            {
                return true;
            }
            if (m_document.Template.Extractions[m_extractidx].AnchorRef == null)
            {
                 return CreateAnchor(caption, datalocation,
                    left, top, width, height,
                    iceptleft, icepttop, iceptwidth, iceptheight, ref strerrmsg);
            }
            string strfoundtext = "";
            int ifoundleft = 0;
            int ifoundtop = 0;
            int ifoundwidth = 0;
            int ifoundheight = 0;
            // The engine searches for the caption within the given region on the given page. The
            // coordinate arguments and datalocation are passed by ref, so any values it leaves
            // there are the ones stored below.
            EngineIf.dbcsFloatingTextSearch(m_document.COMEngine, ref caption, ref datalocation, ref left, ref top, ref width, ref height,
                                        ref strfoundtext, ref ifoundleft, ref ifoundtop, ref ifoundwidth, ref ifoundheight, ref strerrmsg);
            // An all-zero found box means the caption was not located; the method then returns
            // true and leaves the anchor unchanged.
            if (ifoundleft == 0 && ifoundtop == 0 && ifoundwidth == 0 && ifoundheight == 0)
            {
                return true;
            }

            bool pseudoextractionexists = false;
            bool pseudoexists = false;
            string pseudoname = m_document.Template.Extractions[m_extractidx].AnchorRef.Name;
            Tag objtag;
            // Anchors that are tags are refused, because only pseudo anchors are rebuilt here.
            objtag = m_document.FindTag(pseudoname);
            if (objtag != null)
            {
                strerrmsg = "Anchor is read-only, possibly a tag field anchor";
                return false;
            }
           
            DocumentPseudo objpseudo = null;
            int pseudoextractionidx = 0;
            objpseudo = m_document.FindPseudo(pseudoname, ref pseudoextractionidx);
            if (objpseudo == null)
            {
                // pseudoexists is set true when no pseudo was found and a new one is created. Only
                // then is it added to Pseudos below.
                pseudoexists = true;
                objpseudo = m_document.COMCreatePseudo_DLLMethod();
            }
            Extraction objextract = m_document.Template.FindPseudoExtraction(pseudoname, ref pseudoextractionidx);
            if (objextract == null)
            {
                // As above, a newly created pseudo extraction is added to PseudoExtractions only
                // when this flag is set.
                pseudoextractionexists = true;
                objextract = m_document.Template.CreatePseudoExtraction_DLLMethod();
            }
            // The pseudo takes the anchor box and the caption as its value, while the extraction
            // keeps the search region.
            objpseudo.Name = pseudoname;
            objpseudo.DataLocation = datalocation;
            objpseudo.Left = iceptleft;//* the pseudo is the adjuster
            objpseudo.Top = icepttop;
            objpseudo.Width = iceptwidth;
            objpseudo.Height = iceptheight;
            objpseudo.Value = caption;

            // A new Region object replaces any existing one, so no old coordinates carry over.
            objextract.CaptionSearch = caption;
            objextract.Name = pseudoname;
            objextract.Region = new Region();
            objextract.Region.Left = left;
            objextract.Region.Top = top;
            objextract.Region.Width = width;
            objextract.Region.Height = height;
            if (pseudoexists == true)
            {
                m_document.Pseudos.Add(objpseudo);
            }
            if (pseudoextractionexists == true)
            {
                m_document.Template.PseudoExtractions.Add(objextract);
            }
            // Pseudos are pushed before the template so the engine has both before re-extraction.
            m_document.UpdatePseudosToCOM_DLLMethod();
                
            m_document.Template.UpdateToCOM_DLLMethod();
            if (m_document.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg) == false)
            {
                return false;
            }
            m_document.SetTemplateIsDirty(true);
            return true;
        }


        /// <summary>
        /// Creates a new pseudo anchor for this tag. It searches for the caption, makes a pseudo
        /// and a pseudo extraction under a new name from the document, converts the page location
        /// to a symbolic one where it can, and points this tag's extraction at the new pseudo.
        /// </summary>
        public bool CreateAnchor(string caption, int datalocation,
            int left, int top, int width, int height,
            int iceptleft, int icepttop, int iceptwidth, int iceptheight, ref string strerrmsg)
        {
            if ((m_permissions & 1) == 0 || (m_permissions & 8) == 0 || (m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }
            if (caption == "")
            {
                return true;
            }
            if ((left == 0) && (top == 0) && (width == 0) && (height == 0))
            {
                return true;
            }
            string strfoundtext = "";
            int ifoundleft = 0;
            int ifoundtop = 0;
            int ifoundwidth = 0;
            int ifoundheight = 0;
            // Same search as in UpdateAnchor: an all-zero found box ends the method with true and
            // creates nothing.
            EngineIf.dbcsFloatingTextSearch(m_document.COMEngine, ref caption, ref datalocation, ref left, ref top, ref width, ref height,
                                            ref strfoundtext, ref ifoundleft, ref ifoundtop, ref ifoundwidth, ref ifoundheight, ref strerrmsg);
            if (ifoundleft == 0 && ifoundtop == 0 && ifoundwidth == 0 && ifoundheight == 0)
            {
                return true;
            }
            
            string pseudoname = m_document.GetPseudoName();
            DocumentPseudo objpseudo = m_document.COMCreatePseudo_DLLMethod();
            objpseudo.Name = pseudoname;
            objpseudo.DataLocation = datalocation;

            objpseudo.Left = iceptleft;
            objpseudo.Top = icepttop;
            objpseudo.Width = iceptwidth;
            objpseudo.Height = iceptheight;
            objpseudo.Value = caption;
            m_document.Pseudos.Add(objpseudo);
            // The pseudo is added and pushed before its extraction exists, so the pseudo is
            // registered even if later steps fail.
            m_document.UpdatePseudosToCOM_DLLMethod();
            Extraction objextraction = m_document.Template.CreatePseudoExtraction_DLLMethod();
            int idocfirstpence = m_document.GetDocPage(0, false);
            int idocfirstpagearc = m_document.GetDocPage(0, true);
            int idoclastpageence = m_document.GetDocPage(m_document.LastSheetIndex - 1, false);
            int idoclastpagearc = m_document.GetDocPage(m_document.LastSheetIndex - 1, true);
            int doccount = m_document.Pages.GetSidesCount();
            int doctotalpagecount = m_document.Pages.Pages.Count;

            // For a one-page document a concrete page number is replaced only when it is the first
            // page. The tag's own location override decides the result: the field's location when
            // the override is the default sentinel, or the override itself when it is a matching
            // first/last page value.
            if (doctotalpagecount == 1)
            {
                int tagdataloc = m_document.Template.Extractions[m_extractidx].DataLocation;
                if (datalocation == idocfirstpence)
                {
                    if (tagdataloc == (int)(DbCapCommon.eDocumentDataLocation.dlUseDefaultProperty))
                    {
                        // m_field is dereferenced here, so a tag without a field definition must
                        // not reach this branch.
                        datalocation = this.m_field.DataLocation;
                    }
                    else
                    {
                        if (tagdataloc == (int)(DbCapCommon.eDocumentDataLocation.dlFirstPage) ||
                            tagdataloc == (int)(DbCapCommon.eDocumentDataLocation.dlLastPage))
                        {
                            datalocation = tagdataloc;
                        }
                    }
                }
                else
                {
                    if (datalocation == idocfirstpagearc)
                    {
                        if (tagdataloc == (int)(DbCapCommon.eDocumentDataLocation.dlUseDefaultProperty))
                        {
                            datalocation = this.m_field.DataLocation;
                        }
                        else
                        {
                            if (tagdataloc == (int)(DbCapCommon.eDocumentDataLocation.dlFirstPageArchive) ||
                                tagdataloc == (int)(DbCapCommon.eDocumentDataLocation.dlLastPageArchive))
                            {
                                datalocation = tagdataloc;
                            }
                        }
                    }
                }
            }
            else
            {
                // For multi-page documents, concrete page numbers that match the first or last
                // page are turned into symbolic values. Example, if pages are first 1, last 3,
                // first archive 4 and last archive 6: 3 becomes dlLastPage, 4 becomes
                // dlFirstPageArchive and 2 stays 2.
                if (datalocation == idocfirstpence)
                {
                    datalocation = (int)(DbCapCommon.eDocumentDataLocation.dlFirstPage);
                }
                else
                {
                    if (datalocation == idoclastpageence)
                    {
                        datalocation = (int)(DbCapCommon.eDocumentDataLocation.dlLastPage);
                    }
                    else
                    {
                        if (datalocation == idocfirstpagearc)
                        {
                            datalocation = (int)(DbCapCommon.eDocumentDataLocation.dlFirstPageArchive);
                        }
                        else
                        {
                            if (datalocation == idoclastpagearc)
                            {
                                datalocation = (int)(DbCapCommon.eDocumentDataLocation.dlLastPageArchive);
                            }
                            else
                            {
                                // Continuing that example, 9 is beyond the last archive page 6 and
                                // becomes dlLastPage. Values between the first page and the last
                                // archive page that match none of the four pages are kept.
                                if (datalocation < (int)(idocfirstpence) || datalocation > idoclastpagearc)
                                {
                                    datalocation = (int)(DbCapCommon.eDocumentDataLocation.dlLastPage);
                                }
                            }
                        }
                    }
                }
            }
            objextraction.DataLocation = datalocation;
            objextraction.CaptionSearch = caption;
            objextraction.Name = pseudoname;
            objextraction.Region = new Region();
            objextraction.Region.Left = left;
            objextraction.Region.Top = top;
            objextraction.Region.Width = width;
            objextraction.Region.Height = height;
            m_document.Template.PseudoExtractions.Add(objextraction);
            // Any existing anchor reference on this tag's extraction is replaced by a new one
            // naming the new pseudo.
            m_document.Template.Extractions[m_extractidx].AnchorRef = new AnchorRef();
            m_document.Template.Extractions[m_extractidx].AnchorRef.Name = pseudoname;
            m_document.Template.UpdateToCOM_DLLMethod();
            if (m_document.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg) == false)
            {
                return false;
            }
            m_document.SetTemplateIsDirty(true);
            return true;
        }
        /// <summary>
        /// Points this tag's extraction at an existing tag or pseudo by name, or clears the anchor
        /// when the name is empty, then pushes the extractions and re-extracts.
        /// </summary>
        public bool SetAnchor(string name, ref string strerrmsg)
        {
            if ((m_permissions & 1) == 0 || (m_permissions & 8) == 0 || (m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }

            Tag objtag = null;
            DocumentPseudo objpseudo = null;
            string strname = "";
            Extraction objex = GetExtraction();
            if (objex == null)
            {
                strerrmsg = "Unable to find extraction to set anchor";
                return false;
            }
            // An empty name clears the anchor without checking whether the old pseudo is still
            // used elsewhere.
            if (name == "")
            {
                m_document.Template.Extractions[m_extractidx].AnchorRef = null;
            }
            else
            {
                // Tags are searched before pseudos, matching the order used by GetAnchorData.
                objtag = m_document.FindTag(name);
                if (objtag == null)
                {
                    objpseudo = m_document.FindPseudo(name);
                }
                if (objtag == null && objpseudo == null)
                {
                    strerrmsg = "Unable to find anchor";
                    return false;
                }
                else
                {
                    if (objtag != null)
                    {
                        strname = objtag.Name;
                    }
                    else
                    {
                        strname = objpseudo.Name;
                    }
                    if (m_document.Template.Extractions[m_extractidx].AnchorRef == null)
                    {
                        m_document.Template.Extractions[m_extractidx].AnchorRef = new AnchorRef();
                    }
                    // The stored name is the found object's own Name, not the argument as passed.
                    m_document.Template.Extractions[m_extractidx].AnchorRef.Name = strname;
                }
            }
            m_document.Template.UpdateExtractionsToCOM_DLLMethod();
            if (m_document.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg) == false)
            {
                return false;
            }
            m_document.SetTemplateIsDirty(true);
            return true;
        }
        /// <summary>
        /// Changes this tag's data type and saves it to the template only as an override of the
        /// field's type. Without permission it returns silently with no message.
        /// </summary>
        public void SetDataType(int value)
        {
            if ((m_permissions & 1) == 0 || (m_permissions & 8) == 0 || (m_permissions & 16) == 0)
            {
                return;
            }
            this.m_datatype = value;
            int compareval = 0;
            // Example: if the field is String and value is String, the template gets dtUseDefault;
            // if value is Numeric, Numeric is stored. m_field must be non-null here.
            if (value == m_field.DataType)
            {
                compareval = (int)(DbCapCommon.eDocumentDataType.dtUseDefault);
            }
            else
            {
                compareval = value;
            }
            m_datatype = value;
            // All of the document's tags are pushed, so the engine receives the new m_datatype
            // before the template is updated.
            this.m_document.UpdateTagsToCOM_DLLMethod();
            //tag setting if not equal to field settings it is a property that should be saved in the template
            m_document.Template.Extractions[m_extractidx].DataType = compareval;
            m_document.Template.UpdateToCOM_DLLMethod();
            m_document.SetTemplateIsDirty(true);
        }
        /// <summary>
        /// Returns -1 when permission is missing, 0 when the engine rejects the pattern, and 1 on
        /// success; strerrmsg is set for the first two.
        /// </summary>
        public int SetPattern(string pattern,int patternmode, ref string strerrmsg)
        {
            if ((m_permissions & 1) == 0 || (m_permissions & 8) == 0 || (m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return -1;
            }
            // The pattern is passed by ref, so whatever text the validity check leaves is what is
            // compared and stored below.
            if (EngineIf.dbcsPatternSpecificationValid(m_document.COMEngine, ref pattern) == false)
            {
                strerrmsg = "Invalid pattern specification";
                return 0;
            }
            // A pattern equal to the field's is saved as the "##USE_DEFAULT_PROPERTY##" marker, so
            // the Pattern property falls back to the field.
            if (pattern == m_field.Pattern)
            {
                m_document.Template.Extractions[m_extractidx].Pattern = "##USE_DEFAULT_PROPERTY##";
            }
            else
            {
                m_document.Template.Extractions[m_extractidx].Pattern = pattern;
            }
            // The pattern mode is stored as given, even when the pattern itself falls back to the
            // field's.
            m_document.Template.Extractions[m_extractidx].PatternMode = patternmode;
            m_document.Template.UpdateToCOM_DLLMethod();
            m_document.SetTemplateIsDirty(true);
            return 1;
        }
    }
}
