/*
 * Mirrors one captured document held by an external engine object as .NET state, and serves it to
 * remote clients through the overridden DocumentDef members. The full constructor copies the
 * engine's root status values, tags (paired with profile fields and template extractions),
 * pseudos, line pseudos, end marks, line data, line entry row and line headers into local lists.
 * It then builds the primary and secondary identifiers from the queue entry.
 * RefreshFromCOM_DLLMethod re-reads the engine and UpdateToCOM_DLLMethod writes edits back. Remote
 * reads flatten this state into strings whose layout depends on the client version. The error
 * lookups treat status 3 as the worst case and stop at the first one found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DbCapCommon;
using DbCapRemote;
using System.ServiceModel;
using DbAuditDLL;
using System.Data.SqlClient;
using System.Data;

using VBA;

namespace DbCaptureLib
{
    public partial class Document : DocumentDef
    {
        /// <summary>
        /// Client session handed to the full constructor; it is only stored.
        /// </summary>
        private ClientInteractive m_clientsession;

        /// <summary>
        /// Document-level status text, read from engine document item 2 and written back to it.
        /// </summary>
        private string m_statusmessage = "";

        /// <summary>
        /// Document-level status code, read from engine document item 1. StatusAbsolute returns it
        /// whenever it is positive.
        /// </summary>
        private int m_status;

        private int m_lastsheetindex;

        /// <summary>
        /// Read from engine document item 4 but never written back by
        /// UpdateRootPropertiesToCOM_DLLMethod, so edits to it stay local.
        /// </summary>
        private int m_primaryfieldstatus;

        private string m_primaryfieldstatusmessage = "";

        private Profile m_profile;

        private Template m_template;

        /// <summary>
        /// Rebuilt from the queue entry by CreatePrimaryID. It starts as an empty instance, so the
        /// first constructor and a null queue entry leave it blank rather than null.
        /// </summary>
        private PrimaryIdentifier m_primaryid = new PrimaryIdentifier();

        private SecondaryIdentifier m_secondaryid = new SecondaryIdentifier();

        private CandidateGroups m_candidates = new CandidateGroups();

        /// <summary>
        /// Source of the identifier values and of the extra root fields sent to clients at version
        /// 103 or above.
        /// </summary>
        private QueueEntry m_queueentry;

        /// <summary>
        /// Holds Tag instances despite its element type. GetDataEx, StatusAbsolute and the refresh
        /// and update loops all cast each element to Tag, so any other object would throw
        /// InvalidCastException there.
        /// </summary>
        private List<object> m_tags;

        private List<DocumentPseudo> m_pseudos;

        private List<DocumentPseudo> m_linepseudos;

        /// <summary>
        /// End marks read from the engine. DocEndMark exposes only the first one.
        /// </summary>
        private List<DocumentPseudo> m_docendmarks;

        private List<LineData> m_linedata;

        private LineEntryRow m_lineentryrow;

        private List<LineHeader> m_lineheaders;

        /// <summary>
        /// Protocol level of the remote client, 100 unless the full constructor sets it. Level 102
        /// adds line headers to GetDataEx and level 103 adds five more root entries.
        /// </summary>
        private int m_clientversion = 100;

        /// <summary>
        /// The tag whose DataLocation is -3 or -4. If several tags match, the last one read wins;
        /// it stays null if none does.
        /// </summary>
        private Tag m_userdata;

        /// <summary>
        /// Set by SetLineHeadersProperties after line headers are pushed to the engine.
        /// </summary>
        private bool m_templateisdirty;

        private bool m_primaryisdirty;

        private bool m_secondaryisdirty;

        private string m_username = "";

        private string m_sidstring = "";

        /// <summary>
        /// Bit flags from the full constructor. They are copied into each tag at creation, and bits
        /// 1, 8 and 0x10 together gate SetLineHeadersProperties.
        /// </summary>
        private int m_permissions;

        /// <summary>
        /// Opaque engine handle passed to every EngineIf call. Most refresh and update methods do
        /// nothing when it is null.
        /// </summary>
        private object m_comengine;

        private DocumentPageList m_pages;

        private string m_dblienvironment = "";

        public string DbLoginEnviornment
        {
            get
            {
                return m_dblienvironment;
            }
            set
            {
                m_dblienvironment = value;
            }
        }

        public string SidString
        {
            get
            {
                return m_sidstring;
            }
            set
            {
                m_sidstring = value;
            }
        }

        private string m_remoteaddress = "";

        public string RemoteAddress
        {
            get
            {
                return m_remoteaddress;
            }
            set
            {
                m_remoteaddress = value;
            }
        }

        public string UserName
        {
            get
            {
                return m_username;
            }
            set
            {
                m_username = value;
            }
        }

        public int PrimaryFieldStatus
        {
            get
            {
                return m_primaryfieldstatus;
            }
            set
            {
                m_primaryfieldstatus = value;
            }
        }

        public string PrimaryFieldStatusMessage
        {
            get
            {
                return m_primaryfieldstatusmessage;
            }
            set
            {
                m_primaryfieldstatusmessage = value;
            }
        }

        /// <summary>
        /// Changing this after construction affects GetRootData and GetDataEx only; tags keep the
        /// version copied into them when they were created.
        /// </summary>
        public int ClientVersion
        {
            get
            {
                return m_clientversion;
            }
            set
            {
                m_clientversion = value;
            }
        }

        /// <summary>
        /// RefreshLineHeaderDataFromCOM_DLLMethod clears and refills this list in place, so a list
        /// assigned here is overwritten by the next refresh.
        /// </summary>
        public List<LineHeader> LineHeaders
        {
            get
            {
                return m_lineheaders;
            }
            set
            {
                m_lineheaders = value;
            }
        }

        /// <summary>
        /// The setter does not reach existing tags, which keep the permissions they were given at
        /// creation.
        /// </summary>
        public int Permissions
        {
            get
            {
                return m_permissions;
            }
            set
            {
                m_permissions = value;
            }
        }

        public DocumentPageList Pages
        {
            get
            {
                return m_pages;
            }
            set
            {
                m_pages = value;
            }
        }

        /// <summary>
        /// Returns the first end mark, or null when the engine reported none at the last refresh.
        /// </summary>
        public DocumentPseudo DocEndMark()
        {
            if (m_docendmarks.Count == 0)
            {
                return null;
            }
            return m_docendmarks[0];
        }

        public PrimaryIdentifier PrimaryId
        {
            get
            {
                return m_primaryid;
            }
            set
            {
                m_primaryid = value;
            }
        }

        public SecondaryIdentifier SecondaryId
        {
            get
            {
                return m_secondaryid;
            }
            set
            {
                m_secondaryid = value;
            }
        }

        public bool TemplateIsDirty
        {
            get
            {
                return m_templateisdirty;
            }
            set
            {
                m_templateisdirty = value;
            }
        }

        public object COMEngine
        {
            get
            {
                return m_comengine;
            }
            set
            {
                m_comengine = value;
            }
        }

        /// <summary>
        /// Builds the root section of GetDataEx. Below version 103 it has 4 entries: profile name,
        /// profile display name, status and status message. From 103 it has 9, adding primary field
        /// status, its message, last sheet index, queue DBC state and reject flag. For example,
        /// version 102 gives a 4-element array.
        /// </summary>
        private string[] GetRootData()
        {
            int num;
            if (m_clientversion >= 103)
            {
                num = 9;
            }
            else
            {
                num = 4;
            }
            string[] array = new string[num];
            // With no profile, entries 0 and 1 stay null rather than empty strings.
            if (m_profile != null)
            {
                array[0] = m_profile.Name;
            }
            if (m_profile != null)
            {
                array[1] = m_profile.DisplayName;
            }
            array[2] = m_status.ToString();
            array[3] = m_statusmessage;
            if (m_clientversion >= 103)
            {
                array[4] = m_primaryfieldstatus.ToString();
                array[5] = m_primaryfieldstatusmessage;
                array[6] = m_lastsheetindex.ToString();
                array[7] = m_queueentry.DBCState.ToString();
                array[8] = m_queueentry.Reject.ToString();
            }
            return array;
        }

        /// <summary>
        /// Flattens the whole document into one string array in a fixed order: root entries,
        /// primary identifier data, secondary identifier data, the tag count, each tag's own
        /// entries, then line header data from version 102. A reader must parse the sections in
        /// this order, using the tag count to know how many tag blocks follow.
        /// </summary>
        public override string[] GetDataEx()
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetDataEx", true, 1);
            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);
            List<string> list = new List<string>();
            string[] rootData = GetRootData();
            list.AddRange(rootData);
            string[] primaryData = _GetPrimaryData();
            list.AddRange(primaryData);
            string[] secondaryData = _GetSecondaryData();
            list.AddRange(secondaryData);
            // The count lets the receiver split the tag blocks, since each Tag appends a variable
            // run of strings.
            list.Add(m_tags.Count.ToString());
            foreach (Tag tag in m_tags)
            {
                tag.GetData(ref list);
            }
            // Clients below 102 get no line header section, so the array ends after the last tag
            // block.
            if (m_clientversion >= 102)
            {
                list.AddRange(DataProcessing.GetLineHeaderData(m_lineheaders));
            }
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, 
                "DocumentDef.GetDataEx successfully completed", true, 1);
            return list.ToArray();
        }

        /// <summary>
        /// Rebuilds the line header list from one flat string array returned by the engine. Each
        /// header takes 10 consecutive slots: name, display name, data type, flags, validation
        /// level, hidden, read-only, pattern override, pattern, pattern mode. For example, with 2
        /// headers the second header starts at slot 10 and ends at slot 19.
        /// </summary>
        private void RefreshLineHeaderDataFromCOM_DLLMethod()
        {
            Array ptv_results = Array.CreateInstance(typeof(string), 0);
            int numlineheaders = EngineIf.COMGetDocumentLineHeaders(m_comengine, ref ptv_results);
            int num = 0;
            int num2 = 0;
            // Cleared before reading so a refresh replaces the headers rather than appending
            // duplicates.
            m_lineheaders.Clear();
            string[] results = (string[])ptv_results;
            for (int i = 0; i < numlineheaders; i++)
            {
                LineHeader lineHeader = new LineHeader();
                lineHeader.Name = results[num++];
                lineHeader.DisplayName = results[num++];
                // The cursor advances even when parsing fails, so one bad slot leaves that
                // property at its default and does not shift later fields.
                if (int.TryParse(results[num++], out num2))
                {
                    lineHeader.DataType = num2;
                }
                if (int.TryParse(results[num++], out num2))
                {
                    lineHeader.Flags = num2;
                }
                if (int.TryParse(results[num++], out num2))
                {
                    lineHeader.InternalValidationLevel = num2;
                }
                if (int.TryParse(results[num++], out num2))
                {
                    lineHeader.Hidden = num2;
                }
                if (int.TryParse(results[num++], out num2))
                {
                    lineHeader.ReadOnlyData = num2;
                }
                if (int.TryParse(results[num++], out num2))
                {
                    lineHeader.PatternAllowOverride = num2;
                }
                lineHeader.Pattern = results[num++];
                if (int.TryParse(results[num++], out num2))
                {
                    lineHeader.PatternMode = num2;
                }
                m_lineheaders.Add(lineHeader);
            }
        }

        /// <summary>
        /// Pushes client-supplied line header definitions to the engine only when permission bits
        /// 1, 8 and 0x10 are all set. For example, 0x19 passes but 0x09 is silently ignored with no
        /// error returned. On success it re-reads the headers so the local list matches what the
        /// engine accepted, then flags the template as changed.
        /// </summary>
        public override void SetLineHeadersProperties(string[] lineheadersdata)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, 
                "DocumentDef.SetLineHeadersProperties", true, 1);
            if ((m_permissions & 1) != 0 && (m_permissions & 8) != 0 && (m_permissions & 0x10) != 0)
            {
                EngineIf.COMSetDocumentLineHeaders(m_comengine, lineheadersdata);
                RefreshLineHeaderDataFromCOM_DLLMethod();
                SetTemplateIsDirty(true);
            }
        }

        /// <summary>
        /// Copies the primary identifier from the queue entry, parsing its text coordinates. Left,
        /// Top, Width and Height fall back to 0 when unparsable. DataLocation and DataType instead
        /// keep their previous values on a failed parse. With no queue entry, the identifier is
        /// left as it was.
        /// </summary>
        private void CreatePrimaryID()
        {
            int result = 0;
            if (m_queueentry != null)
            {
                m_primaryid.Value = m_queueentry.TemplateIdentifier;
                if (int.TryParse(m_queueentry.PrimaryLeft, out result))
                {
                    m_primaryid.Left = result;
                }
                else
                {
                    m_primaryid.Left = 0;
                }
                if (int.TryParse(m_queueentry.PrimaryTop, out result))
                {
                    m_primaryid.Top = result;
                }
                else
                {
                    m_primaryid.Top = 0;
                }
                if (int.TryParse(m_queueentry.PrimaryWidth, out result))
                {
                    m_primaryid.Width = result;
                }
                else
                {
                    m_primaryid.Width = 0;
                }
                if (int.TryParse(m_queueentry.PrimaryHeight, out result))
                {
                    m_primaryid.Height = result;
                }
                else
                {
                    m_primaryid.Height = 0;
                }
                if (int.TryParse(m_queueentry.PrimaryPage, out result))
                {
                    m_primaryid.DataLocation = result;
                }
                if (int.TryParse(m_queueentry.TemplateType, out result))
                {
                    m_primaryid.DataType = result;
                }
                m_primaryid.Format = m_queueentry.TemplateIdFormat;
                m_primaryid.Country = m_queueentry.TemplateCountry;
                m_primaryid.DisplayName = m_queueentry.TemplateDisplayName;
                // The name is fixed here; only the display name comes from the queue entry.
                m_primaryid.Name = "Primary Identifier";
                m_primaryid.Text = m_queueentry.PrimaryText;
            }
        }

        /// <summary>
        /// Same copy as CreatePrimaryID for the secondary identifier, using the queue entry's
        /// subtype and secondary coordinates. Name and display name are fixed strings.
        /// </summary>
        private void CreateSecondaryID()
        {
            int result = 0;
            if (m_queueentry != null)
            {
                m_secondaryid.Value = m_queueentry.TemplateSubType;
                m_secondaryid.Name = "Secondary Identifier";
                m_secondaryid.DisplayName = "Secondary Identification";
                if (int.TryParse(m_queueentry.SecondaryLeft, out result))
                {
                    m_secondaryid.Left = result;
                }
                else
                {
                    m_secondaryid.Left = 0;
                }
                if (int.TryParse(m_queueentry.SecondaryTop, out result))
                {
                    m_secondaryid.Top = result;
                }
                else
                {
                    m_secondaryid.Top = 0;
                }
                if (int.TryParse(m_queueentry.SecondaryWidth, out result))
                {
                    m_secondaryid.Width = result;
                }
                else
                {
                    m_secondaryid.Width = 0;
                }
                if (int.TryParse(m_queueentry.SecondaryHeight, out result))
                {
                    m_secondaryid.Height = result;
                }
                else
                {
                    m_secondaryid.Height = 0;
                }
                if (int.TryParse(m_queueentry.SecondaryPage, out result))
                {
                    m_secondaryid.DataLocation = result;
                }
                m_secondaryid.Text = m_queueentry.SecondaryText;
                // Without a template the method returns early, so Enabled keeps whatever value it
                // had while the other fields are already updated.
                if (m_template == null)
                {
                    return;
                }
                // Only a Disambiguate value of exactly 1 enables the secondary identifier; any
                // other value disables it.
                if (m_template.Disambiguate == 1)
                {
                    m_secondaryid.Enabled = true;
                }
                else
                {
                    m_secondaryid.Enabled = false;
                }
            }
        }

        public Tag UserData
        {
            get
            {
                return m_userdata;
            }
        }

        public Template Template
        {
            get
            {
                return m_template;
            }
            set
            {
                m_template = value;
            }
        }

        /// <summary>
        /// Returns the held template instance itself, not a copy, after logging the call.
        /// </summary>
        public override TemplateDef GetTemplateRemote()
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, 
                "DocumentDef.GetTemplateRemote", true, 1);
            return m_template;
        }

        public int LastSheetIndex
        {
            get
            {
                return m_lastsheetindex;
            }
            set
            {
                m_lastsheetindex = value;
            }
        }

        public int Status
        {
            get
            {
                return m_status;
            }
            set
            {
                m_status = value;
            }
        }

        public string StatusMessage
        {
            get
            {
                return m_statusmessage;
            }
            set
            {
                m_statusmessage = value;
            }
        }

        public List<object> Tags
        {
            get
            {
                return m_tags;
            }
            set
            {
                m_tags = value;
            }
        }

        public List<DocumentPseudo> Pseudos
        {
            get
            {
                return m_pseudos;
            }
            set
            {
                m_pseudos = value;
            }
        }

        public List<DocumentPseudo> LinePseudos
        {
            get
            {
                return m_linepseudos;
            }
            set
            {
                m_linepseudos = value;
            }
        }

        public List<DocumentPseudo> DocEndMarks
        {
            get
            {
                return m_docendmarks;
            }
            set
            {
                m_docendmarks = value;
            }
        }

        public List<LineData> LineData
        {
            get
            {
                return m_linedata;
            }
            set
            {
                m_linedata = value;
            }
        }

        public LineEntryRow LineEntryRow
        {
            get
            {
                return m_lineentryrow;
            }
            set
            {
                m_lineentryrow = value;
            }
        }

        public Profile Profile
        {
            get
            {
                return m_profile;
            }
            set
            {
                m_profile = value;
            }
        }

        /// <summary>
        /// Builds a document from a profile alone: empty lists, no engine, queue entry or template,
        /// and client version 100. The refresh and update methods that check the engine handle
        /// therefore do nothing on such an instance.
        /// </summary>
        public Document(Profile objprofile)
        {
            m_profile = objprofile;
            m_tags = new List<object>();
            m_pseudos = new List<DocumentPseudo>();
            m_linepseudos = new List<DocumentPseudo>();
            m_docendmarks = new List<DocumentPseudo>();
            m_linedata = new List<LineData>();
            m_lineheaders = new List<LineHeader>();
        }

        /// <summary>
        /// Every list must exist before COMToDotNetCreate_DLLMethod fills them. The queue entry and
        /// template must be assigned before the identifier builders read them, which is why the
        /// assignments come first and the builders run last.
        /// </summary>
        public Document(object comengine, ClientInteractive clientsession, QueueEntry objqueueentry, 
            Profile profile, Template template, int permissions, int clientversion)
        {
            m_permissions = permissions;
            m_tags = new List<object>();
            m_pseudos = new List<DocumentPseudo>();
            m_linepseudos = new List<DocumentPseudo>();
            m_docendmarks = new List<DocumentPseudo>();
            m_linedata = new List<LineData>();
            m_lineheaders = new List<LineHeader>();
            m_comengine = comengine;
            m_profile = profile;
            m_template = template;
            m_queueentry = objqueueentry;
            m_clientsession = clientsession;
            m_clientversion = clientversion;
            COMToDotNetCreate_DLLMethod(m_profile, m_template);
            CreatePrimaryID();
            CreateSecondaryID();
        }

        /// <summary>
        /// Initial load from the engine. Tags are created here with their profile fields and
        /// template extractions; later refreshes only update those tag objects in place.
        /// </summary>
        private void COMToDotNetCreate_DLLMethod(Profile objprofile, Template objtemplate)
        {
            RefreshRootPropertiesFromCOM_DLLMethod();
            COMToDotNetCreateFields_DLLMethod(objprofile, objtemplate);
            RefreshPseudosFromCOM_DLLMethod();
            RefreshLinePseudosFromCOM_DLLMethod();
            RefreshDocEndMarksFromCOM_DLLMethod();
            RefreshLineDataFromCOM_DLLMethod();
            RefreshLineEntryRowFromCOM_DLLMethod();
            RefreshLineHeaderDataFromCOM_DLLMethod();
        }

        /// <summary>
        /// Creates one Tag per engine tag. Engine tag numbers run from 1, while profile fields and
        /// template extractions are indexed from 0, so engine tag n pairs with position n-1 in
        /// both. Both collections must therefore have at least as many entries as the engine
        /// reports. Tag data items 1 to 10 map to name, value, status, status message, geometry,
        /// data type and data location.
        /// </summary>
        private void COMToDotNetCreateFields_DLLMethod(Profile objprofile, Template objtemplate)
        {
            int num = 0;
            int num2 = 0;
            if (m_comengine == null)
            {
                return;
            }
            m_tags.Clear();
            num2 = EngineIf.COMGetNumTags(m_comengine);
            num = 1;
            while (num <= num2)
            {
                Field field = (Field)objprofile.Fields[num - 1];
                Extraction objextraction = objtemplate.Extractions[num - 1];
                Tag tag = new Tag(this, field, num - 1, objextraction);
                tag.ClientVersion = m_clientversion;
                tag.Permissions = m_permissions;
                tag.Name = EngineIf.COMGetTagDataString(m_comengine, num, 1);
                tag.Value = EngineIf.COMGetTagDataString(m_comengine, num, 2);
                tag.Status =EngineIf.COMGetTagDataInt(m_comengine, num, 3);
                tag.StatusMessage = EngineIf.COMGetTagDataString(m_comengine, num, 4);
                tag.Left =EngineIf.COMGetTagDataInt(m_comengine, num, 5);
                tag.Top = EngineIf.COMGetTagDataInt(m_comengine, num, 6);
                tag.Width =EngineIf.COMGetTagDataInt(m_comengine, num, 7);
                tag.Height =EngineIf.COMGetTagDataInt(m_comengine, num, 8);
                tag.DataType = EngineIf.COMGetTagDataInt(m_comengine, num, 9);
                tag.DataLocation = EngineIf.COMGetTagDataInt(m_comengine, num, 10);
                if (tag.DataLocation == -3 || tag.DataLocation == -4)
                {
                    m_userdata = tag;
                }
                int num3 = 0;
                // Option items are also numbered from 1. Each name and value pair is copied into
                // the tag's option list in engine order.
                num3 = EngineIf.COMGetNumTagOptionItems(m_comengine, num);
                for (int i = 1; i <= num3; i++)
                {
                    KeyPair keyPair = new KeyPair();
                    string ptv_name = "";
                    string ptv_value = "";
                    EngineIf.COMGetTagOptionItemData(m_comengine, num, i, ref ptv_name, ref ptv_value);
                    keyPair.Name = ptv_name;
                    keyPair.Value = ptv_value;
                    tag.OptionItems.Add(keyPair);
                }
                m_tags.Add(tag);
                // The pre-increment and the assignment together advance the tag number by exactly
                // one.
                num = ++num;
            }
        }

        /// <summary>
        /// Returns a new empty pseudo without adding it to any list. The caller must add it to
        /// DocEndMarks for UpdateDocEndMarksToCOM_DLLMethod to send it.
        /// </summary>
        public DocumentPseudo COMCreateDocEndMark_DLLMethod()
        {
            DocumentPseudo documentPseudo = new DocumentPseudo();
            return documentPseudo;
        }

        public DocumentPseudo COMCreatePseudo_DLLMethod()
        {
            DocumentPseudo documentPseudo = new DocumentPseudo();
            return documentPseudo;
        }

        public DocumentPseudo COMCreateLinePseudo_DLLMethod()
        {
            DocumentPseudo documentPseudo = new DocumentPseudo();
            return documentPseudo;
        }

        /// <summary>
        /// Re-reads the engine into this object. Tags are refreshed in place, so their count stays
        /// as it was at construction. Line data and the line entry row are re-read only when
        /// requested. The queue entry is refreshed before the identifiers are rebuilt so they use
        /// fresh values, and the template is refreshed last.
        /// </summary>
        public void RefreshFromCOM_DLLMethod(bool bincludelinedata)
        {
            RefreshRootPropertiesFromCOM_DLLMethod();
            RefreshTagsFromCOM_DLLMethod();
            if (bincludelinedata)
            {
                RefreshLineDataFromCOM_DLLMethod();
                RefreshLineEntryRowFromCOM_DLLMethod();
            }
            RefreshLineHeaderDataFromCOM_DLLMethod();
            RefreshPseudosFromCOM_DLLMethod();
            RefreshLinePseudosFromCOM_DLLMethod();
            RefreshDocEndMarksFromCOM_DLLMethod();
            if (m_queueentry != null)
            {
                m_queueentry.RefreshFromCOM_DLLMethod();
                CreatePrimaryID();
                CreateSecondaryID();
            }
            if (m_template != null)
            {
                m_template.RefreshFromCOM_DLLMethod();
            }
        }

        /// <summary>
        /// Reads engine document items 1 to 5 into status, status message, last sheet index,
        /// primary field status and its message.
        /// </summary>
        public void RefreshRootPropertiesFromCOM_DLLMethod()
        {
            if (m_comengine != null)
            {
                m_status = EngineIf.COMGetDocumentDataInt(m_comengine, 1);
                m_statusmessage = EngineIf.COMGetDocumentDataString(m_comengine, 2);
                m_lastsheetindex = EngineIf.COMGetDocumentDataInt(m_comengine, 3);
                m_primaryfieldstatus = EngineIf.COMGetDocumentDataInt(m_comengine, 4);
                m_primaryfieldstatusmessage = EngineIf.COMGetDocumentDataString(m_comengine, 5);
            }
        }

        /// <summary>
        /// The tag count returned by the engine is discarded; only the Tag objects created at
        /// construction are refreshed.
        /// </summary>
        public void RefreshTagsFromCOM_DLLMethod()
        {
            if (m_comengine != null)
            {
                EngineIf.COMGetNumTags(m_comengine);
                foreach (Tag tag in m_tags)
                {
                    tag.RefreshFromCOM_DLLMethod();
                }
            }
        }

        /// <summary>
        /// Clears and rebuilds the end mark list from the engine's 1-based entries. Data items 1 to
        /// 7 are name, value, left, top, width, height and data location.
        /// </summary>
        public void RefreshDocEndMarksFromCOM_DLLMethod()
        {
            int num = 0;
            if (m_comengine != null)
            {
                m_docendmarks.Clear();
                num = EngineIf.COMGetNumDocDocEndMarks(m_comengine);
                for (int i = 1; i <= num; i++)
                {
                    DocumentPseudo documentPseudo = new DocumentPseudo();
                    documentPseudo.Name = EngineIf.COMGetDocDocEndMarkDataString(m_comengine, i, 1);
                    documentPseudo.Value = EngineIf.COMGetDocDocEndMarkDataString(m_comengine, i, 2);
                    documentPseudo.Left = EngineIf.COMGetDocDocEndMarkDataInt(m_comengine, i, 3);
                    documentPseudo.Top = EngineIf.COMGetDocDocEndMarkDataInt(m_comengine, i, 4);
                    documentPseudo.Width = EngineIf.COMGetDocDocEndMarkDataInt(m_comengine, i, 5);
                    documentPseudo.Height = EngineIf.COMGetDocDocEndMarkDataInt(m_comengine, i, 6);
                    documentPseudo.DataLocation = EngineIf.COMGetDocDocEndMarkDataInt(m_comengine, i, 7);
                    m_docendmarks.Add(documentPseudo);
                }
            }
        }

        /// <summary>
        /// Same rebuild as the end marks, for document pseudos.
        /// </summary>
        public void RefreshPseudosFromCOM_DLLMethod()
        {
            int num = 0;
            if (m_comengine != null)
            {
                m_pseudos.Clear();
                num = EngineIf.COMGetNumDocPseudos(m_comengine);
                for (int i = 1; i <= num; i++)
                {
                    DocumentPseudo documentPseudo = new DocumentPseudo();
                    documentPseudo.Name = EngineIf.COMGetDocPseuodoDataString(m_comengine, i, 1);
                    documentPseudo.Value = EngineIf.COMGetDocPseuodoDataString(m_comengine, i, 2);
                    documentPseudo.Left = EngineIf.COMGetDocPseuodoDataInt(m_comengine, i, 3);
                    documentPseudo.Top = EngineIf.COMGetDocPseuodoDataInt(m_comengine, i, 4);
                    documentPseudo.Width = EngineIf.COMGetDocPseuodoDataInt(m_comengine, i, 5);
                    documentPseudo.Height = EngineIf.COMGetDocPseuodoDataInt(m_comengine, i, 6);
                    documentPseudo.DataLocation = EngineIf.COMGetDocPseuodoDataInt(m_comengine, i, 7);
                    m_pseudos.Add(documentPseudo);
                }
            }
        }

        /// <summary>
        /// Same rebuild as the end marks, for line pseudos.
        /// </summary>
        public void RefreshLinePseudosFromCOM_DLLMethod()
        {
            int num = 0;
            if (m_comengine != null)
            {
                m_linepseudos.Clear();
                num = EngineIf.COMGetNumDocLinePseudos(m_comengine);
                for (int i = 1; i <= num; i++)
                {
                    DocumentPseudo documentPseudo = new DocumentPseudo();
                    documentPseudo.Name = EngineIf.COMGetDocLinePseuodoDataString(m_comengine, i, 1);
                    documentPseudo.Value = EngineIf.COMGetDocLinePseuodoDataString(m_comengine, i, 2);
                    documentPseudo.Left = EngineIf.COMGetDocLinePseuodoDataInt(m_comengine, i, 3);
                    documentPseudo.Top = EngineIf.COMGetDocLinePseuodoDataInt(m_comengine, i, 4);
                    documentPseudo.Width = EngineIf.COMGetDocLinePseuodoDataInt(m_comengine, i, 5);
                    documentPseudo.Height = EngineIf.COMGetDocLinePseuodoDataInt(m_comengine, i, 6);
                    documentPseudo.DataLocation = EngineIf.COMGetDocLinePseuodoDataInt(m_comengine, i, 7);
                    m_linepseudos.Add(documentPseudo);
                }
            }
        }

        /// <summary>
        /// Writes back only items 1 to 3. The primary field status items 4 and 5 are read but never
        /// written from here.
        /// </summary>
        public void UpdateRootPropertiesToCOM_DLLMethod()
        {
            if (m_comengine != null)
            {
                EngineIf.COMSetDocumentDataInt(m_comengine, 1, m_status);
                EngineIf.COMSetDocumentDataString(m_comengine, 2, m_statusmessage);
                EngineIf.COMSetDocumentDataInt(m_comengine, 3, m_lastsheetindex);
            }
        }

        public void UpdateTagsToCOM_DLLMethod()
        {
            if (m_comengine != null)
            {
                foreach (Tag tag in m_tags)
                {
                    tag.UpdateToCOM_DLLMethod();
                }
            }
        }

        /// <summary>
        /// Resets the engine's pseudo list, then for each local pseudo creates one engine slot and
        /// fills it at index num. num must follow creation order so the nth pseudo lands in the nth
        /// slot.
        /// </summary>
        public void UpdatePseudosToCOM_DLLMethod()
        {
            if (m_comengine != null)
            {
                EngineIf.COMInitDocPseudos(m_comengine);
                int num = 1;
                foreach (DocumentPseudo pseudo in m_pseudos)
                {
                    EngineIf.COMCreateDocPseudoData(m_comengine);
                    EngineIf.COMSetDocPseuodoDataString(m_comengine, num, 1, pseudo.Name);
                    EngineIf.COMSetDocPseuodoDataString(m_comengine, num, 2, pseudo.Value);
                    EngineIf.COMSetDocPseuodoDataInt(m_comengine, num, 3, pseudo.Left);
                    EngineIf.COMSetDocPseuodoDataInt(m_comengine, num, 4, pseudo.Top);
                    EngineIf.COMSetDocPseuodoDataInt(m_comengine, num, 5, pseudo.Width);
                    EngineIf.COMSetDocPseuodoDataInt(m_comengine, num, 6, pseudo.Height);
                    EngineIf.COMSetDocPseuodoDataInt(m_comengine, num, 7, pseudo.DataLocation);
                    num++;
                }
            }
        }

        /// <summary>
        /// Same reset, create and fill sequence as UpdatePseudosToCOM_DLLMethod, for line pseudos.
        /// </summary>
        public void UpdateLinePseudosToCOM_DLLMethod()
        {
            if (m_comengine != null)
            {
                EngineIf.COMInitDocLinePseudos(m_comengine);
                int num = 1;
                foreach (DocumentPseudo linepseudo in m_linepseudos)
                {
                    EngineIf.COMCreateDocLinePseudoData(m_comengine);
                    EngineIf.COMSetDocLinePseuodoDataString(m_comengine, num, 1, linepseudo.Name);
                    EngineIf.COMSetDocLinePseuodoDataString(m_comengine, num, 2, linepseudo.Value);
                    EngineIf.COMSetDocLinePseuodoDataInt(m_comengine, num, 3, linepseudo.Left);
                    EngineIf.COMSetDocLinePseuodoDataInt(m_comengine, num, 4, linepseudo.Top);
                    EngineIf.COMSetDocLinePseuodoDataInt(m_comengine, num, 5, linepseudo.Width);
                    EngineIf.COMSetDocLinePseuodoDataInt(m_comengine, num, 6, linepseudo.Height);
                    EngineIf.COMSetDocLinePseuodoDataInt(m_comengine, num, 7, linepseudo.DataLocation);
                    num++;
                }
            }
        }

        /// <summary>
        /// Same reset, create and fill sequence as UpdatePseudosToCOM_DLLMethod, for end marks.
        /// </summary>
        public void UpdateDocEndMarksToCOM_DLLMethod()
        {
            if (m_comengine != null)
            {
                EngineIf.COMInitDocDocEndMarks(m_comengine);
                int num = 1;
                foreach (DocumentPseudo documentPseudo in m_docendmarks)
                {
                    EngineIf.COMCreateDocDocEndMarks(m_comengine);
                    EngineIf.COMSetDocDocEndMarkDataString(m_comengine, num, 1, documentPseudo.Name);
                    EngineIf.COMSetDocDocEndMarkDataString(m_comengine, num, 2, documentPseudo.Value);
                    EngineIf.COMSetDocDocEndMarkDataInt(m_comengine, num, 3, documentPseudo.Left);
                    EngineIf.COMSetDocDocEndMarkDataInt(m_comengine, num, 4, documentPseudo.Top);
                    EngineIf.COMSetDocDocEndMarkDataInt(m_comengine, num, 5, documentPseudo.Width);
                    EngineIf.COMSetDocDocEndMarkDataInt(m_comengine, num, 6, documentPseudo.Height);
                    EngineIf.COMSetDocDocEndMarkDataInt(m_comengine, num, 7, documentPseudo.DataLocation);
                    num++;
                }
            }
        }

        /// <summary>
        /// Writes local edits to the engine: root values, tags, pseudos, line pseudos, optionally
        /// line data, then end marks. Line headers and the line entry row are not sent here; line
        /// headers go through SetLineHeadersProperties.
        /// </summary>
        public void UpdateToCOM_DLLMethod(bool bincludelinedata)
        {
            UpdateRootPropertiesToCOM_DLLMethod();
            UpdateTagsToCOM_DLLMethod();
            UpdatePseudosToCOM_DLLMethod();
            UpdateLinePseudosToCOM_DLLMethod();
            if (bincludelinedata)
            {
                UpdateLineDataToCOM_DLLMethod();
            }
            UpdateDocEndMarksToCOM_DLLMethod();
        }

        /// <summary>
        /// Returns the document status when it is positive. Otherwise it returns the highest tag
        /// status, with status 3 returned at once. For example, tag statuses 1, 2, 0 give 2, while
        /// 1, 3, 4 give 3 because the scan stops at the second tag. With no tags and status 0 it
        /// returns 0.
        /// </summary>
        public int StatusAbsolute()
        {
            int num = 0;
            if (m_status > 0)
            {
                return m_status;
            }
            foreach (Tag tag2 in m_tags)
            {
                if (tag2.Status == 3)
                {
                    return tag2.Status;
                }
                if (tag2.Status > num)
                {
                    num = tag2.Status;
                }
            }
            return num;
        }

        /// <summary>
        /// Finds the worst cell in one row: the first cell with status 3, otherwise the first cell
        /// holding the highest status. An empty row, or one with all statuses 0, yields state 0,
        /// column 0 and an empty name.
        /// </summary>
        private void LineItemDataCellInMostError(LineData objlinedata, out int state, out int colidx, out string name)
        {
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            int num4 = 0;
            string text = "";
            foreach (LineItemData lineItem in objlinedata.LineItems)
            {
                if (lineItem.Status == 3)
                {
                    colidx = num;
                    state = lineItem.Status;
                    name = lineItem.Name;
                    return;
                }
                // The strict comparison keeps the earliest column when several cells tie on the
                // highest status.
                if (lineItem.Status > num3)
                {
                    num2 = lineItem.Status;
                    num4 = num;
                    text = lineItem.Name;
                    num3 = num2;
                }
                num++;
            }
            state = num2;
            colidx = num4;
            name = text;
        }

        /// <summary>
        /// Combines the document-wide worst cell with the worst cell in the requested row. An
        /// out-of-range row gives the document-wide result. Otherwise the row's result is used
        /// unless the row has no error, or the document has a status 3 cell and the row does not.
        /// For example, row worst 2 and document worst 3 picks the document cell, while row worst 2
        /// and document worst 2 elsewhere picks the requested row.
        /// </summary>
        public override void LineDataCellInMostError(int rowidxin, int colidxin, out int state, out int rowidx, out int colidx, out string name)
        {
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            string text = "";
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.LineDataCellInMostError", true, 1);
            LineDataCellInMostError(out num, out num2, out num3, out text);
            if (rowidxin < 0 || rowidxin >= m_linedata.Count)
            {
                state = num;
                rowidx = num2;
                colidx = num3;
                name = text;
                return;
            }
            string text2 = "";
            int num4 = 0;
            int num5 = 0;
            LineItemDataCellInMostError(m_linedata[rowidxin], out num5, out num4, out text2);
            if (num5 == 0 || (num5 != 3 && num == 3))
            {
                state = num;
                rowidx = num2;
                colidx = num3;
                name = text;
            }
            else
            {
                state = num5;
                rowidx = rowidxin;
                colidx = num4;
                name = text2;
            }
        }

        /// <summary>
        /// Scans all rows and cells in order. It returns the first status 3 cell at once, otherwise
        /// the earliest cell with the highest status. All zeros give state 0, row 0, column 0 and
        /// an empty name.
        /// </summary>
        public override void LineDataCellInMostError(out int state, out int rowidx, out int colidx, out string name)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.LineDataCellInMostError", true, 1);
            int num = 0;
            int num2 = 0;
            int num3 = 0;
            int num4 = 0;
            int num5 = 0;
            int num6 = 0;
            string text = "";
            foreach (LineData lineData in m_linedata)
            {
                num2 = 0;
                foreach (LineItemData lineItem in lineData.LineItems)
                {
                    if (lineItem.Status == 3)
                    {
                        colidx = num2;
                        rowidx = num;
                        state = lineItem.Status;
                        name = lineItem.Name;
                        return;
                    }
                    if (lineItem.Status > num4)
                    {
                        num3 = lineItem.Status;
                        num5 = num2;
                        num6 = num;
                        text = lineItem.Name;
                        num4 = num3;
                    }
                    num2++;
                }
                num++;
            }
            state = num3;
            colidx = num5;
            rowidx = num6;
            name = text;
        }

        /// <summary>
        /// Returns the index of the tag in worst error, or -1 when there are no tags or every
        /// status is 0. The first status 3 tag ends the search. Otherwise the earliest tag with the
        /// highest status wins. For example, statuses 0, 2, 2 return index 1 with state 2.
        /// </summary>
        public override int TagInMostError(bool bincludereadonly, out int state, out string name)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username,
                "DocumentDef.TagInMostError", true, 1);
            int result = -1;
            int num = 0;
            int num2 = 0;
            string text = "";
            int num3 = 0;
            foreach (Tag tag in m_tags)
            {
                if (tag.Status == 3)
                {
                    result = num2;
                    text = tag.Name;
                    num3 = tag.Status;
                    break;
                }
                if (tag.Status > num)
                {
                    result = num2;
                    text = tag.Name;
                    num3 = tag.Status;
                    num = tag.Status;
                }
                num2++;
            }
            name = text;
            state = num3;
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, 
                "DocumentDef.TagInMostError successfully completed", true, 1);
            return result;
        }

        /// <summary>
        /// Replaces each passed list with a new one and adds one entry per line row: cell names,
        /// values, cell statuses and the row status. Only cells whose name matches a profile line
        /// header are copied, packed toward the front of arrays sized for every cell. For example,
        /// a row with cells a, x, c where x is unknown gives names a, c, null and statuses with a
        /// trailing 0.
        /// </summary>
        public override void GetLineData(ref List<string[]> rownames, ref List<string[]> rowvalues, 
            ref List<int[]> rowcellstatus, ref List<int> rowstatus)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetLineData", true, 1);
            rownames = new List<string[]>();
            rowvalues = new List<string[]>();
            rowcellstatus = new List<int[]>();
            rowstatus = new List<int>();
            foreach (LineData linedatum in m_linedata)
            {
                int num = 0;
                string[] array = new string[linedatum.LineItems.Count];
                string[] array2 = new string[linedatum.LineItems.Count];
                int[] array3 = new int[linedatum.LineItems.Count];
                foreach (LineItemData lineItem in linedatum.LineItems)
                {
                    int pindex = 0;
                    if (m_profile.FindLineHeader(lineItem.Name, ref pindex) != null)
                    {
                        array2[num] = lineItem.Name;
                        array[num] = lineItem.Value;
                        array3[num] = lineItem.Status;
                        num++;
                    }
                }
                rownames.Add(array2);
                rowvalues.Add(array);
                rowcellstatus.Add(array3);
                rowstatus.Add(linedatum.Status);
            }
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, 
                "DocumentDef.GetLineData successfully completed", true, 1);
        }
    }
}
