/*
 * Keeps a capture template's settings and lists in .NET form and keeps them in step with an
 * optional COM engine object and with a line-oriented text file. When an engine is attached, each
 * scalar property setter pushes its value to a numbered slot at once. The Refresh…FromCOM methods
 * rebuild fields and lists from the engine, and the Update…ToCOM methods re-create the engine's
 * lists from the .NET ones. Write and Read store the same data as a version-stamped text file;
 * Write emits the lines in a fixed order, and Read consumes them in that order, skipping sections
 * whose version threshold the stamp does not reach. The constructor that takes an engine applies
 * profile defaults first and then pulls everything from the engine, so engine values win.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DbCapCommon;
using DbCapRemote;

namespace DbCaptureLib
{
    /// <summary>
    /// Derives from TemplateDef and overrides its ExtractType. Every engine call goes through
    /// EngineIf with m_comengine as the first argument. Both constructors create every list empty,
    /// so code here iterates and clears them without null checks unless a caller assigns null
    /// through a list property.
    /// </summary>
    public class Template : TemplateDef
    {
        /// <summary>
        /// Within this class it is read only by SetDefaults, so changes made to the profile
        /// afterwards do not flow into the fields here.
        /// </summary>
        private Profile m_profile;
        /// <summary>
        /// String settings start as empty strings, so their getters and Write see a value before
        /// any Read or engine refresh replaces them.
        /// </summary>
        private string m_templateidentifier = "";
        private string m_templatedisambiguatedid = "";
        private string m_templateiddatumx = "";
        private string m_templateiddatumy = "";
        private string m_scannerprofile = "";
        private string m_dbcaptureprofile = "";
        private string m_userdata = "";
        private string m_version = "";
        private string m_linedatavertaligntol = "";
        private string m_username = "";
        private string m_timelastmodified = "";
        private string m_linedatarowspacemax = "";
        private string m_linedataentityspacemax = "";

        /// <summary>
        /// Each list has its own engine Init and Add or Create calls and its own count-prefixed
        /// section in Write and Read.
        /// </summary>
        private List<Extraction> m_extractions;
        private List<TableExtract> m_tableextractions;
        private List<Extraction> m_pseudoextractions;
        private List<LineDataRule> m_linedatarules;
        private List<Expression> m_linedataconditions;
        private List<Expression> m_linedataendconditions;
        private List<Expression> m_linedatarptconditions;
        private List<AnchorRef> m_docendmarks;
        /// <summary>
        /// Line headers are read and written only through the file; no engine call in this class
        /// touches them.
        /// </summary>
        private List<LineHeader> m_lineheaders;
        /// <summary>
        /// Integer settings start at 0 unless SetDefaults, an engine refresh or Read assigns them.
        /// </summary>
        private int m_userdataprimary;
        private int m_extracttype;
        private int m_disambiguate;
        private int m_flattenduplex;
        private int m_ocrpages;
        private int m_linelevel;
        private int m_docendmarkinclusive;
        private int m_docendmarksidemode;
        private int m_expectedattachments;
        private int m_linedatapartition;
        private int m_linedatadiscardstart;
        private int m_linedatadiscardend;

        // COM
        private object m_comengine = null;
        /// <summary>
        /// Stays -1 until Read finds a .neverDA or .alwaysDA flag file beside the template; it is
        /// exposed only through DAInvoicesOverride.
        /// </summary>
        int m_daforinvoices = -1;
        /// <summary>
        /// Stays CRM_Default until Read finds one of the .crm_* flag files; it is exposed through
        /// AbbyyCRMOverride.
        /// </summary>
        AbbyyCRMMode m_abbyy_crm_mode = AbbyyCRMMode.CRM_Default;

        /// <summary>
        /// While this handle is null, the setters change only their field, and every Refresh and
        /// Update method except UpdateUserDataToCOM_DLLMethod returns without doing anything.
        /// Assigning an engine later does not push existing fields, so UpdateToCOM_DLLMethod has to
        /// be called if the engine should receive them.
        /// </summary>
        public object COMEngine
        {
            get { return m_comengine; }
            set { m_comengine = value; }
        }

        public Profile Profile
        {
            // We'll just expose m_profile to the public interface, even though any changes
            // will not be applied.  This allows Profile Policy to feed information into the
            // Retrain wizard without retrain having to make a copy out of convenience.
            get { return m_profile; }
            set { m_profile = value; }
        }


        /// <summary>
        /// The list properties hand out the live lists, so callers edit the template in place. The
        /// engine sees those edits only after the matching Update…ToCOM_DLLMethod, and the Refresh
        /// methods clear and refill these same list objects.
        /// </summary>
        public List<AnchorRef>	DocEndMarks {get {return m_docendmarks;} set {m_docendmarks = value;}}
        public List<LineDataRule> LineDataRules {get {return m_linedatarules;} set {m_linedatarules = value;}}
        public List<Expression> LineDataHdrConditions {get {return m_linedataconditions;} set {m_linedataconditions = value;}}
        public List<Expression> LineDataEndConditions {get {return m_linedataendconditions;} set {m_linedataendconditions = value;}}
        public List<TableExtract> TableExtractions {get {return m_tableextractions;} set {m_tableextractions = value;}}
        public List<Extraction> Extractions {get {return m_extractions;} set {m_extractions = value;}}
        public List<Extraction> PseudoExtractions {get {return m_pseudoextractions;} set {m_pseudoextractions = value;}}

        /// <summary>
        /// Each scalar property below follows one pattern: the setter stores the field and, when an
        /// engine is attached, writes the value to a fixed slot through COMSetTemplateDataString or
        /// COMSetTemplateDataInt. The same slot numbers appear in
        /// UpdateRootPropertiesToCOM_DLLMethod and RefreshRootPropertiesFromCOM_DLLMethod, so
        /// changing a slot here means changing it in both.
        /// </summary>
        public string TemplateIdentifier
        { 
            get { return m_templateidentifier; }
            set 
            { 
                m_templateidentifier = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 1, value);
            }
        }
        public string TemplateDisambiguatedID 
        { 
            get { return m_templatedisambiguatedid; } 
            set 
            { 
                m_templatedisambiguatedid = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 2, value);
            }
        }
        public string TemplateIdDatumX 
        { 
            get { return m_templateiddatumx; } 
            set 
            { 
                m_templateiddatumx = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 3, value);
            }
        }
        public string TemplateIdDatumY 
        { 
            get { return m_templateiddatumy; } 
            set 
            { 
                m_templateiddatumy = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 4, value);
            }
        }
        public string ScannerProfile 
        { 
            get { return m_scannerprofile; } 
            set 
            { 
                m_scannerprofile = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 5, value);
            }
        }
        public string DbCaptureProfile 
        { 
            get { return m_dbcaptureprofile; } 
            set 
            { 
                m_dbcaptureprofile = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 6, value);
            }
        }
        public string UserData 
        { 
            get { return m_userdata; } 
            set 
            { 
                m_userdata = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 7, value);
            }
        }
        /// <summary>
        /// Slot 8 sits next to UserData's slot 7, and UpdateUserDataToCOM_DLLMethod sends both
        /// together.
        /// </summary>
        public int UserDataPrimary 
        { 
            get { return m_userdataprimary; } 
            set 
            { 
                m_userdataprimary = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 8, value);
            }
        }
		/// <summary>
		/// This overrides the base class property, so code holding a TemplateDef reference still
		/// reaches the engine push here.
		/// </summary>
		public override int ExtractType 
		{ 
			get { return m_extracttype; } 
			set 
			{ 
				m_extracttype = value; 
				if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 9, value);
			}
		}
        public int Disambiguate 
        { 
            get { return m_disambiguate; } 
            set 
            { 
                m_disambiguate = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 10, value);
            }
        }
        public string Version 
        { 
            get { return m_version; } 
            set 
            { 
                m_version = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 11, value);
            }
        }
        public int FlattenDuplex 
        { 
            get { return m_flattenduplex; } 
            set 
            { 
                m_flattenduplex = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 12, value);
            }
        }
        public int OCRPages 
        { 
            get { return m_ocrpages; } 
            set 
            { 
                m_ocrpages = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 13, value);
            }
        }
        public int LineLevel 
        { 
            get { return m_linelevel; } 
            set 
            { 
                m_linelevel = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 14, value);
            }
        }
        public int DocEndMarkInclusive 
        { 
            get { return m_docendmarkinclusive; } 
            set 
            { 
                m_docendmarkinclusive = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 15, value);
            }
        }
        public int DocEndMarkSideMode 
        { 
            get { return m_docendmarksidemode; } 
            set 
            { 
                m_docendmarksidemode = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 16, value);
            }
        }
        public int ExpectedAttachments 
        { 
            get { return m_expectedattachments; } 
            set 
            { 
                m_expectedattachments = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 17, value);
            }
        }
        public int LineDataPartition 
        { 
            get { return m_linedatapartition; } 
            set 
            { 
                m_linedatapartition = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 18, value);
            }
        }
        public int LineDataDiscardStart 
        { 
            get { return m_linedatadiscardstart; } 
            set 
            { 
                m_linedatadiscardstart = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 19, value);
            }
        }
        public int LineDataDiscardEnd 
        { 
            get { return m_linedatadiscardend; } 
            set 
            { 
                m_linedatadiscardend = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataInt(m_comengine, 20, value);
            }
        }
        public string LineDataRowSpaceMax 
        { 
            get { return m_linedatarowspacemax; } 
            set 
            { 
                m_linedatarowspacemax = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 21, value);
            }
        }
        public string LineDataEntitySpaceMax 
        { 
            get { return m_linedataentityspacemax; } 
            set 
            { 
                m_linedataentityspacemax = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 22, value);
            }
        }
        public string LineDataVertAlignTol 
        { 
            get { return m_linedatavertaligntol; } 
            set 
            { 
                m_linedatavertaligntol = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 23, value);
            }
        }
        public string UserName 
        { 
            get { return m_username; } 
            set 
            { 
                m_username = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 24, value);
            }
        }
        public string TimeLastModified 
        { 
            get { return m_timelastmodified; } 
            set 
            { 
                m_timelastmodified = value; 
                if (m_comengine != null) EngineIf.COMSetTemplateDataString(m_comengine, 25, m_timelastmodified);
            }
        }

        /// <summary>
        /// Casts the stored int directly, so the -1 start value comes back as an enum value with no
        /// named member.
        /// </summary>
        public DAInvoicesMode DAInvoicesOverride { get { return (DAInvoicesMode)m_daforinvoices; } }
        public AbbyyCRMMode AbbyyCRMOverride { get { return m_abbyy_crm_mode; } }

        /// <summary>
        /// CRM_Default (-1) means no crm flag file was found beside the template. The other values
        /// correspond to the .crm_* files checked in Read.
        /// </summary>
        /// <summary>
        /// The .neverDA / .alwaysDA flag files found beside the template; -1 (none) has no name.
        /// </summary>
        public enum DAInvoicesMode : int
        {
            DAInvoices_off = 0,
            DAInvoices_on = 1
        }

        public enum AbbyyCRMMode : int
        {
            /// <summary>
            /// Read sets these explicit values from flag files. When several .crm_* files exist,
            /// the last check wins, so CRM_DoNotReuse takes precedence.
            /// </summary>
            CRM_Default = -1,
            CRM_Auto = 0,
            CRM_ContentOnly = 1,
            CRM_DoNotReuse = 2
        }

        /// <summary>
        /// Builds an unattached template with empty lists and no engine or profile. Settings keep
        /// their initial values until Read or property assignments fill them, and no engine call is
        /// made.
        /// </summary>
        public Template()
        {
            m_extractions = new List<Extraction>();
            m_tableextractions = new List<TableExtract>();
            m_pseudoextractions = new List<Extraction>();
            m_linedatarules = new List<LineDataRule>();
            m_linedataconditions = new List<Expression>();
            m_linedataendconditions = new List<Expression>();
            m_linedatarptconditions = new List<Expression>();
            m_tableextractions = new List<TableExtract>();
            m_docendmarks = new List<AnchorRef>();
            m_lineheaders = new List<LineHeader>();
        }

        /// <summary>
        /// Builds a template bound to an engine, and the order of steps matters. The lists must
        /// exist before the refresh fills them. SetDefaults runs before COMToDotNetCreate, so with
        /// a non-null engine the profile values are overwritten by the engine's root slots. With a
        /// null engine, every refresh returns early and the profile defaults remain.
        /// </summary>
        public Template(object comengine, Profile profile)
        { 
            m_extractions = new List<Extraction>();
            m_tableextractions = new List<TableExtract>();
            m_pseudoextractions = new List<Extraction>();
            m_linedatarules = new List<LineDataRule>();
            m_linedataconditions = new List<Expression>();
            m_linedataendconditions = new List<Expression>();
            m_linedatarptconditions = new List<Expression>();
            m_docendmarks = new List<AnchorRef>();
            m_lineheaders = new List<LineHeader>();
            m_comengine = comengine; 
            m_profile = profile;
            SetDefaults();
            COMToDotNetCreate();
        }

        // Defaulting to profile - also done in COM-DLL for other entry cases.
        private void SetDefaults()
        {
            // A null profile leaves the fields at their initial values. Fields are assigned
            // directly rather than through the properties, so nothing is pushed to the engine
            // here.
            if (m_profile != null)
            {
                m_docendmarkinclusive = m_profile.DocEndMarkInclusive;
                m_docendmarksidemode = m_profile.DocEndMarkSideMode;
                m_expectedattachments = m_profile.ExpectedAttachments;
                m_flattenduplex = m_profile.FlattenDuplex;
                m_ocrpages = m_profile.OCRAllPages;
                m_linelevel = m_profile.LineLevel;
                m_linedatarowspacemax = m_profile.LineDataRowSpaceMax;
                m_linedataentityspacemax = m_profile.LineDataEntitySpaceMax;
            }
        }

		/// <summary>
		/// Pulls the root slots and every engine-backed list in one pass. Each Refresh method
		/// clears its list first, so calling this on a populated template replaces items rather
		/// than appending them.
		/// </summary>
		private void COMToDotNetCreate()
		{
			// Fill lists.
			RefreshRootPropertiesFromCOM_DLLMethod();
			RefreshExtractionsFromCOM_DLLMethod();
			RefreshPseudoExtractionsFromCOM_DLLMethod();
			RefreshLineDataRulesFromCOM_DLLMethod();
			RefreshDocEndMarksFromCOM_DLLMethod();
			RefreshLineDataConditionsFromCOM_DLLMethod();
			RefreshLineDataEndConditionsFromCOM_DLLMethod();
			RefreshLineDataRptConditionsFromCOM_DLLMethod();
			RefreshTableExtractsFromCOM_DLLMethod();
		}

		/// <summary>
		/// Pushes the whole template to the engine: root slots first, then each list section, which
		/// starts with its engine Init call before re-adding the .NET items. Line headers are not
		/// sent because they live only in the file.
		/// </summary>
		public void UpdateToCOM_DLLMethod()
		{
            UpdateRootPropertiesToCOM_DLLMethod();
            UpdateExtractionsToCOM_DLLMethod();
            UpdatePseudoExtractionsToCOM_DLLMethod();
            UpdateLineDataRulesToCOM_DLLMethod();
            UpdateLineDataConditionsToCOM_DLLMethod();
            UpdateLineDataEndConditionsToCOM_DLLMethod();
            UpdateLineDataRptConditionsToCOM_DLLMethod();
            UpdateTableExtractsToCOM_DLLMethod();
			UpdateDocEndMarksToCOM_DLLMethod();
		}

		public void UpdateExtractionsToCOM_DLLMethod()
		{
			// Update COM section
			int extcnt;
			int comextridx;
			
			extcnt = 0;
			// Without an engine nothing is sent, and extcnt stays unused.
			if (m_comengine == null) return;
			EngineIf.COMInitExtractions(m_comengine);
			foreach (Extraction objextraction in m_extractions)
			{
				// Engine extraction slots are 1-based and follow list order; for example, the item
				// at list position 0 goes to slot 1 and the one at position 2 goes to slot 3.
				// COMCreateExtraction is called for each item before that item's field calls.
				comextridx = extcnt + 1;
				EngineIf.COMCreateExtraction(m_comengine);
				UpdateExtractionToCOM_DLLMethod(objextraction, comextridx);
				extcnt++;
			}
		}

		/// <summary>
		/// Writes one extraction to engine slot comextridx using field codes 1 to 8, the same codes
		/// RefreshExtractionFromCOM_DLLMethod reads back. Region numbers are sent as strings. A
		/// null Region or AnchorRef just skips its call, so the slot keeps whatever the engine
		/// already had for it.
		/// </summary>
		public void UpdateExtractionToCOM_DLLMethod(Extraction objextraction, int comextridx)
		{
			if (m_comengine == null) return;
			EngineIf.COMSetExtractString(m_comengine, comextridx, 1, objextraction.Name);
			EngineIf.COMSetExtractInt(m_comengine, comextridx, 2, objextraction.DataLocation);
			EngineIf.COMSetExtractInt(m_comengine, comextridx, 3, objextraction.DataType);
			EngineIf.COMSetExtractString(m_comengine, comextridx, 4, objextraction.CaptionSearch);
            EngineIf.COMSetExtractInt(m_comengine, comextridx, 5, objextraction.Catagory);
            EngineIf.COMSetExtractInt(m_comengine, comextridx, 6, objextraction.AutoTemplate);
            EngineIf.COMSetExtractString(m_comengine, comextridx, 7, objextraction.Pattern);
            EngineIf.COMSetExtractInt(m_comengine, comextridx, 8, objextraction.PatternMode);
			if (objextraction.Region != null)
			{
                EngineIf.COMSetExtractZoneData(m_comengine, comextridx, 
					objextraction.Region.Left.ToString(), objextraction.Region.Top.ToString(), 
					objextraction.Region.Width.ToString(), objextraction.Region.Height.ToString());
			}


			// Anchor Reference
			if (objextraction.AnchorRef != null)
			{ 
				EngineIf.COMSetExtractAnchorData(m_comengine, comextridx, 
					objextraction.AnchorRef.Name,
					objextraction.AnchorRef.XOffset, objextraction.AnchorRef.YOffset);
			}
		}

        /// <summary>
        /// Follows the same pattern as UpdateExtractionsToCOM_DLLMethod but for pseudo fields:
        /// pseudocnt starts at 1 and rises once per item, giving 1-based slots in list order. Only
        /// codes 1 to 6 and the zone are sent; Pattern, PatternMode and anchors of pseudo items are
        /// not.
        /// </summary>
        public void UpdatePseudoExtractionsToCOM_DLLMethod()
        {
            int pseudocnt = 1;
            if (m_comengine == null) return;
            EngineIf.COMInitTemplatePseudos(m_comengine);
            foreach (Extraction objextraction in m_pseudoextractions)
            {
                EngineIf.COMCreateTemplatePseudo(m_comengine);
                EngineIf.COMSetTemplatePseudoString(m_comengine, pseudocnt, 1, objextraction.Name);
                EngineIf.COMSetTemplatePseudoInt(m_comengine, pseudocnt, 2, objextraction.DataLocation);
                EngineIf.COMSetTemplatePseudoInt(m_comengine, pseudocnt, 3, objextraction.DataType);
                EngineIf.COMSetTemplatePseudoString(m_comengine, pseudocnt, 4, objextraction.CaptionSearch);
                EngineIf.COMSetTemplatePseudoInt(m_comengine, pseudocnt, 5, objextraction.Catagory);
                EngineIf.COMSetTemplatePseudoInt(m_comengine, pseudocnt, 6, objextraction.AutoTemplate);
                if (objextraction.Region != null)
                {
                    EngineIf.COMSetTemplatePseudoZoneData(m_comengine, pseudocnt,
                        objextraction.Region.Left.ToString(), objextraction.Region.Top.ToString(),
                        objextraction.Region.Width.ToString(), objextraction.Region.Height.ToString());

                }
                pseudocnt++;
            }
        }

        /// <summary>
        /// Each condition list gets one engine Init followed by one Add per Expression carrying
        /// name, operation and value. No index is passed, so the Add calls follow list order.
        /// </summary>
        public void UpdateLineDataEndConditionsToCOM_DLLMethod()
        {
            if (m_comengine == null) return;
            EngineIf.COMInitLineDataEndConditions(m_comengine);
            foreach (Expression objexpression in m_linedataendconditions)
            {
                EngineIf.COMAddLineDataEndCondition(m_comengine,
                    objexpression.Name, objexpression.Operation, objexpression.Value);
            }
        }

        /// <summary>
        /// Repeat conditions have no public list property; they reach this method from Read or an
        /// engine refresh.
        /// </summary>
        public void UpdateLineDataRptConditionsToCOM_DLLMethod()
        {
            if (m_comengine == null) return;
            EngineIf.COMInitLineDataRptConditions(m_comengine);
            foreach (Expression objexpression in m_linedatarptconditions)
            {
                EngineIf.COMAddLineDataRptCondition(m_comengine,
                    objexpression.Name, objexpression.Operation, objexpression.Value);
            }
        }

        public void UpdateLineDataConditionsToCOM_DLLMethod()
        {
            if (m_comengine == null) return;
            EngineIf.COMInitLineDataConditions(m_comengine);
            foreach (Expression objexpression in m_linedataconditions)
            {
                EngineIf.COMAddLineDataCondition(m_comengine, 
                    objexpression.Name, objexpression.Operation, objexpression.Value);
            }
        }

        /// <summary>
        /// Rules are sent as their three propagate strings, in list order, after the engine's rule
        /// list is initialised.
        /// </summary>
        public void UpdateLineDataRulesToCOM_DLLMethod()
        {
            if (m_comengine == null) return;
            EngineIf.COMInitLineDataRules(m_comengine);
            foreach (LineDataRule objlinedatarule in m_linedatarules)
            {
                EngineIf.COMAddLineDataRuleData(m_comengine,
                    objlinedatarule.PropagateFrom,
                    objlinedatarule.PropagateTo, 
                    objlinedatarule.PropagateRows);
            }
       }

        /// <summary>
        /// Every doc end mark in the list is sent here, although Write stores only the first one in
        /// the file.
        /// </summary>
        public void UpdateDocEndMarksToCOM_DLLMethod()
        {
            if (m_comengine == null) return;
            EngineIf.COMInitTemplateDocEndMarks(m_comengine);
            foreach (AnchorRef objanchorref in m_docendmarks)
            {
                EngineIf.COMAddTemplateDocEndMark(m_comengine,
                    objanchorref.Name, objanchorref.XOffset, objanchorref.YOffset);
            }
        }

        /// <summary>
        /// Only the engine table slot is created here; each TableExtract fills it through its own
        /// UpdateToCOM_DLLMethod. Its ComTableExtractIdx is kept at its 1-based list position by
        /// Read, the table refresh and SynchronizeComIndexes.
        /// </summary>
        public void UpdateTableExtractsToCOM_DLLMethod()
        {
            if (m_comengine == null) return;
            EngineIf.COMInitTableExtractions(m_comengine);
            foreach (TableExtract objtableextract in m_tableextractions)
            {
                EngineIf.COMCreateTableExtraction(m_comengine);
                objtableextract.UpdateToCOM_DLLMethod();
            }
        }

        /// <summary>
        /// Removes the first item that List.Remove treats as equal, then renumbers the rest. The
        /// engine is not told, so an UpdateTableExtractsToCOM_DLLMethod call is needed for it to
        /// drop the table.
        /// </summary>
        public void DeleteTableExtract(TableExtract objtableextract)
        {
            m_tableextractions.Remove(objtableextract);
            SynchronizeComIndexes();
        }

        /// <summary>
        /// Gives each remaining table its 1-based list position. For example, deleting the second
        /// of tables 1, 2 and 3 leaves two tables numbered 1 and 2.
        /// </summary>
        private void SynchronizeComIndexes()
        {
            // Called after extraction deletion events.
            int cnt = 0;
            foreach (TableExtract objtableextract in m_tableextractions)
            {
                objtableextract.ComTableExtractIdx = cnt + 1;
                cnt++;
            }
        }

        public void DeleteTableExtractionsExceptCurrent(TableExtract objactivetableextract)
        {
            // Useful in the table editor after opening an existing template.  We just want to dump them except for the current.
            m_tableextractions.RemoveAll(t => !((object)t == (object)objactivetableextract));
            SynchronizeComIndexes();
        }

        /// <summary>
        /// Sends user data to slots 7 and 8 together. It does not check m_comengine itself;
        /// UpdateRootPropertiesToCOM_DLLMethod calls it only after its own check, so any other
        /// caller must check for an engine first.
        /// </summary>
        public void UpdateUserDataToCOM_DLLMethod(string userdatavalue, int unserdataprimary)
        {
            EngineIf.COMSetTemplateDataString(m_comengine, 7, userdatavalue);
            EngineIf.COMSetTemplateDataInt(m_comengine, 8, unserdataprimary);
        }

        /// <summary>
        /// Writes all 25 root slots from the fields, bypassing the setters. This brings the engine
        /// up to date after fields were changed with no engine attached or after Read loaded them
        /// from a file.
        /// </summary>
        public void UpdateRootPropertiesToCOM_DLLMethod()
        {
            if (m_comengine == null) return;
            EngineIf.COMSetTemplateDataString(m_comengine, 1, m_templateidentifier);
            EngineIf.COMSetTemplateDataString(m_comengine, 2, m_templatedisambiguatedid);
            EngineIf.COMSetTemplateDataString(m_comengine, 3, m_templateiddatumx);
            EngineIf.COMSetTemplateDataString(m_comengine, 4, m_templateiddatumy);
            EngineIf.COMSetTemplateDataString(m_comengine, 5, m_scannerprofile);
            EngineIf.COMSetTemplateDataString(m_comengine, 6, m_dbcaptureprofile);

            UpdateUserDataToCOM_DLLMethod(m_userdata, m_userdataprimary);

            EngineIf.COMSetTemplateDataInt(m_comengine, 9, m_extracttype);
            EngineIf.COMSetTemplateDataInt(m_comengine, 10, m_disambiguate);
            EngineIf.COMSetTemplateDataString(m_comengine, 11, m_version);
            EngineIf.COMSetTemplateDataInt(m_comengine, 12, m_flattenduplex);
            EngineIf.COMSetTemplateDataInt(m_comengine, 13, m_ocrpages);
            EngineIf.COMSetTemplateDataInt(m_comengine, 14, m_linelevel);
            EngineIf.COMSetTemplateDataInt(m_comengine, 15, m_docendmarkinclusive);
            EngineIf.COMSetTemplateDataInt(m_comengine, 16, m_docendmarksidemode);
            EngineIf.COMSetTemplateDataInt(m_comengine, 17, m_expectedattachments);
            EngineIf.COMSetTemplateDataInt(m_comengine, 18, m_linedatapartition);
            EngineIf.COMSetTemplateDataInt(m_comengine, 19, m_linedatadiscardstart);
            EngineIf.COMSetTemplateDataInt(m_comengine, 20, m_linedatadiscardend);
            EngineIf.COMSetTemplateDataString(m_comengine, 21, m_linedatarowspacemax);
            EngineIf.COMSetTemplateDataString(m_comengine, 22, m_linedataentityspacemax);
            EngineIf.COMSetTemplateDataString(m_comengine, 23, m_linedatavertaligntol);
            EngineIf.COMSetTemplateDataString(m_comengine, 24, m_username);
            EngineIf.COMSetTemplateDataString(m_comengine, 25, m_timelastmodified);
        }

        /// <summary>
        /// Returns a new Extraction without adding it to m_pseudoextractions. The caller adds it to
        /// the list, and GetPseudoExtractionName can supply an unused name.
        /// </summary>
        public Extraction CreatePseudoExtraction_DLLMethod()
        {
            Extraction objnewextraction = new Extraction();
            return objnewextraction;
        }

        /// <summary>
        /// Public counterpart of COMToDotNetCreate: it replaces the root fields and every
        /// engine-backed list with the engine's current data. Line headers are left as they are,
        /// since no engine call covers them.
        /// </summary>
        public void RefreshFromCOM_DLLMethod()
        {
            RefreshRootPropertiesFromCOM_DLLMethod();
            RefreshExtractionsFromCOM_DLLMethod();
            RefreshPseudoExtractionsFromCOM_DLLMethod();
            RefreshLineDataRulesFromCOM_DLLMethod();
            RefreshLineDataConditionsFromCOM_DLLMethod();
            RefreshLineDataEndConditionsFromCOM_DLLMethod();
            RefreshLineDataRptConditionsFromCOM_DLLMethod();
            RefreshDocEndMarksFromCOM_DLLMethod();
            RefreshTableExtractsFromCOM_DLLMethod();
        }

        public void RefreshRootPropertiesFromCOM_DLLMethod()
        {
            // Fields are assigned directly, not through the setters, so reading a slot does not
            // trigger a write back to the same slot.
            if (m_comengine == null) return;
            m_templateidentifier = EngineIf.COMGetTemplateDataString(m_comengine, 1);
            m_templatedisambiguatedid = EngineIf.COMGetTemplateDataString(m_comengine, 2);
            m_templateiddatumx = EngineIf.COMGetTemplateDataString(m_comengine, 3);
            m_templateiddatumy = EngineIf.COMGetTemplateDataString(m_comengine, 4);
            m_scannerprofile = EngineIf.COMGetTemplateDataString(m_comengine, 5);
            m_dbcaptureprofile = EngineIf.COMGetTemplateDataString(m_comengine, 6);
            m_userdata = EngineIf.COMGetTemplateDataString(m_comengine, 7);
            m_userdataprimary = EngineIf.COMGetTemplateDataInt(m_comengine, 8);
            m_extracttype = EngineIf.COMGetTemplateDataInt(m_comengine, 9);
            m_disambiguate = EngineIf.COMGetTemplateDataInt(m_comengine, 10);
            m_version = EngineIf.COMGetTemplateDataString(m_comengine, 11);
            m_flattenduplex = EngineIf.COMGetTemplateDataInt(m_comengine, 12);
            m_ocrpages = EngineIf.COMGetTemplateDataInt(m_comengine, 13);
            m_linelevel = EngineIf.COMGetTemplateDataInt(m_comengine, 14);
            m_docendmarkinclusive = EngineIf.COMGetTemplateDataInt(m_comengine, 15);
            m_docendmarksidemode = EngineIf.COMGetTemplateDataInt(m_comengine, 16);
            m_expectedattachments = EngineIf.COMGetTemplateDataInt(m_comengine, 17);
            m_linedatapartition = EngineIf.COMGetTemplateDataInt(m_comengine, 18);
            m_linedatadiscardstart = EngineIf.COMGetTemplateDataInt(m_comengine, 19);
            m_linedatadiscardend = EngineIf.COMGetTemplateDataInt(m_comengine, 20);
            m_linedatarowspacemax = EngineIf.COMGetTemplateDataString(m_comengine, 21);
            m_linedataentityspacemax = EngineIf.COMGetTemplateDataString(m_comengine, 22);
            m_linedatavertaligntol = EngineIf.COMGetTemplateDataString(m_comengine, 23);
            m_username = EngineIf.COMGetTemplateDataString(m_comengine, 24);
            m_timelastmodified = EngineIf.COMGetTemplateDataString(m_comengine, 25);
        }

        public void RefreshExtractionsFromCOM_DLLMethod()
        {
            if (m_comengine == null) return;
            int numextracts = 0;
            m_extractions.Clear();
            // Slots 1 to numextracts are read; a count of zero or less leaves the list empty. New
            // Extraction objects are built each time, so references callers held to old items are
            // no longer in the list.
            numextracts = EngineIf.COMGetNumExtractions(m_comengine);
            for (int loopcnt = 1; loopcnt <= numextracts; loopcnt++)
            {
                Extraction objextraction = new Extraction();
                RefreshExtractionFromCOM_DLLMethod(objextraction, loopcnt);
                m_extractions.Add(objextraction);
            }
        }

        public void RefreshExtractionFromCOM_DLLMethod(Extraction objextraction, int comextridx)
        {
            bool isok;
            int i;
            if (m_comengine == null) return;
            objextraction.Name = EngineIf.COMGetExtractString(m_comengine, comextridx, 1);
            objextraction.DataLocation = EngineIf.COMGetExtractInt(m_comengine, comextridx, 2);
            objextraction.DataType = EngineIf.COMGetExtractInt(m_comengine, comextridx, 3);
            objextraction.CaptionSearch = EngineIf.COMGetExtractString(m_comengine, comextridx, 4);
            objextraction.Catagory = EngineIf.COMGetExtractInt(m_comengine, comextridx, 5);
            objextraction.AutoTemplate = EngineIf.COMGetExtractInt(m_comengine, comextridx, 6);
            objextraction.Pattern = EngineIf.COMGetExtractString(m_comengine, comextridx, 7);
            objextraction.PatternMode = EngineIf.COMGetExtractInt(m_comengine, comextridx, 8);
            // Anchor and region are cleared first, so an object reused for a refresh cannot keep
            // values the engine no longer reports. Each is rebuilt only when its engine get call
            // returns true.
            objextraction.AnchorRef = null;
            objextraction.Region = null;

            string loczoneleft = "";
            string loczonetop = "";
            string loczonewidth = "";
            string loczoneheight = "";

			if (EngineIf.COMGetExtractZoneData(m_comengine, comextridx, 
				ref loczoneleft, ref loczonetop, ref loczonewidth, ref loczoneheight))
			{
                objextraction.Region = new Region();
				// Each zone value is parsed on its own. Text that is not an integer leaves that
				// member at whatever a new Region starts with, and the refresh does not fail.
				isok = int.TryParse(loczoneleft, out i);
				if (isok) objextraction.Region.Left = i;
				isok = int.TryParse(loczonetop, out i);
				if (isok) objextraction.Region.Top = i;
				isok = int.TryParse(loczonewidth, out i);
				if (isok) objextraction.Region.Width = i;
				isok = int.TryParse(loczoneheight, out i);
				if (isok) objextraction.Region.Height = i;
			}

			// Now the anchor
			string textsection = "";
			int xoffset = 0;
			int yoffset = 0;
			if (EngineIf.COMGetExtractAnchorData(m_comengine, comextridx, 
				ref textsection, ref xoffset, ref yoffset))
			{ 
                objextraction.AnchorRef = new AnchorRef();
                objextraction.AnchorRef.Name = textsection;
                objextraction.AnchorRef.XOffset = xoffset;
                objextraction.AnchorRef.YOffset = yoffset;
			}
		}

        /// <summary>
        /// Mirrors the extraction refresh for pseudo slots 1 to the engine count. Pattern,
        /// PatternMode and AnchorRef are not read, which matches what
        /// UpdatePseudoExtractionsToCOM_DLLMethod sends.
        /// </summary>
        public void RefreshPseudoExtractionsFromCOM_DLLMethod()
        {
            int numextracts;
            int pseudocomidx;
            if (m_comengine == null) return;
            m_pseudoextractions.Clear();
            numextracts = EngineIf.COMGetNumTemplatePseudos(m_comengine);
            for (int i = 1; i <= numextracts; i++)
            {
                Extraction objextraction = new Extraction();
                pseudocomidx = i;
                objextraction.Name = EngineIf.COMGetTemplatePseudoString(m_comengine, pseudocomidx, 1);
                objextraction.DataLocation = EngineIf.COMGetTemplatePseudoInt(m_comengine, pseudocomidx, 2);
                objextraction.DataType = EngineIf.COMGetTemplatePseudoInt(m_comengine, pseudocomidx, 3);
                objextraction.CaptionSearch = EngineIf.COMGetTemplatePseudoString(m_comengine, pseudocomidx, 4);
                objextraction.Catagory = EngineIf.COMGetTemplatePseudoInt(m_comengine, pseudocomidx, 5);
                objextraction.AutoTemplate = EngineIf.COMGetTemplatePseudoInt(m_comengine, pseudocomidx, 6);

                string loczoneleft = "";
                string loczonetop = "";
                string loczonewidth = "";
                string loczoneheight = "";
                bool isok = false;
                int j = 0;
                if (EngineIf.COMGetTemplatePseudoZoneData(m_comengine, pseudocomidx,
                    ref loczoneleft, ref loczonetop, ref loczonewidth,
                    ref loczoneheight))
                {
                    objextraction.Region = new Region();
                    isok = int.TryParse(loczoneleft, out j);
                    if (isok) objextraction.Region.Left = j;
                    isok = int.TryParse(loczonetop, out j);
                    if (isok) objextraction.Region.Top = j;
                    isok = int.TryParse(loczonewidth, out j);
                    if (isok) objextraction.Region.Width = j;
                    isok = int.TryParse(loczoneheight, out j);
                    if (isok) objextraction.Region.Height = j;
                }

                m_pseudoextractions.Add(objextraction);
            }
        }

        public void RefreshLineDataRulesFromCOM_DLLMethod()
        {
            int numitems;
            if (m_comengine == null) return;
            m_linedatarules.Clear();
            numitems = EngineIf.COMGetNumLineDataRules(m_comengine);
            for (int loopcnt = 1; loopcnt <= numitems; loopcnt++)
            {
                string propagatefrom = "";
                string propagateto = "";
                string propagaterows = "";
                LineDataRule objlinedatarule = new LineDataRule();
                // The ref strings start empty, so any one the engine call does not assign stays an
                // empty string rather than null.
                EngineIf.COMGetLineDataRuleData(m_comengine, loopcnt, ref propagatefrom, ref propagateto, ref propagaterows);
                objlinedatarule.PropagateFrom = propagatefrom;
                objlinedatarule.PropagateTo = propagateto;
                objlinedatarule.PropagateRows = propagaterows;
                m_linedatarules.Add(objlinedatarule);

            }
        }

        /// <summary>
        /// Has the same shape as the rule refresh and produces one AnchorRef per engine doc end
        /// mark, with its name and x/y offsets.
        /// </summary>
        public void RefreshDocEndMarksFromCOM_DLLMethod()
        {
            int numitems;
            if (m_comengine == null) return;
            m_docendmarks.Clear();
            numitems = EngineIf.COMGetNumTemplateDocEndMarks(m_comengine);
            for (int loopcnt = 1; loopcnt <= numitems; loopcnt++)
            {
                string name = "";
                int xoffset = 0;
                int yoffset = 0;
                AnchorRef objanchorref = new AnchorRef();
                EngineIf.COMGetTemplateDocEndMarks(m_comengine, loopcnt, ref name, ref xoffset, ref yoffset);
                objanchorref.Name = name;
                objanchorref.XOffset = xoffset;
                objanchorref.YOffset = yoffset;
                m_docendmarks.Add(objanchorref);

            }
        }

        /// <summary>
        /// Repeat conditions are rebuilt from the engine's 1-based entries; Name, Operation and
        /// Value are stored as the engine returns them, with no check of the operation.
        /// </summary>
        public void RefreshLineDataRptConditionsFromCOM_DLLMethod()
        {
            int numitems;
            if (m_comengine == null) return;
            m_linedatarptconditions.Clear();
            numitems = EngineIf.COMGetNumLineDataRptConditions(m_comengine);
            for (int loopcnt = 1; loopcnt <= numitems; loopcnt++)
            {
                string name = "";
                string operation = "";
                string value = "";
                Expression objexpression = new Expression();
                EngineIf.COMGetLineDataRptCondition(m_comengine, loopcnt, 
                    ref name, ref operation, ref value);
                objexpression.Name = name;
                objexpression.Operation = operation;
                objexpression.Value = value;
                m_linedatarptconditions.Add(objexpression);
            }
        }

        /// <summary>
        /// End conditions follow the same clear-then-rebuild path as the repeat conditions, using
        /// the engine's end-condition count and getter.
        /// </summary>
        public void RefreshLineDataEndConditionsFromCOM_DLLMethod()
        {
            int numitems;
            if (m_comengine == null) return;
            m_linedataendconditions.Clear();
            numitems = EngineIf.COMGetNumLineDataEndConditions(m_comengine);
            for (int loopcnt = 1; loopcnt <= numitems; loopcnt++)
            {
                string name = "";
                string operation = "";
                string value = "";
                Expression objexpression = new Expression();
                EngineIf.COMGetLineDataEndCondition(m_comengine, loopcnt,
                    ref name, ref operation, ref value);
                objexpression.Name = name;
                objexpression.Operation = operation;
                objexpression.Value = value;
                m_linedataendconditions.Add(objexpression);
            }
        }

        /// <summary>
        /// Start conditions are rebuilt the same way; this list is the one exposed as
        /// LineDataHdrConditions.
        /// </summary>
        public void RefreshLineDataConditionsFromCOM_DLLMethod()
        {
            int numitems;
            if (m_comengine == null) return;
            m_linedataconditions.Clear();
            numitems = EngineIf.COMGetNumLineDataConditions(m_comengine);
            for (int loopcnt = 1; loopcnt <= numitems; loopcnt++)
            {
                string name = "";
                string operation = "";
                string value = "";
                Expression objexpression = new Expression();
                EngineIf.COMGetLineDataCondition(m_comengine, loopcnt,
                    ref name, ref operation, ref value);
                objexpression.Name = name;
                objexpression.Operation = operation;
                objexpression.Value = value;
                m_linedataconditions.Add(objexpression);
            }
        }

        public void RefreshTableExtractsFromCOM_DLLMethod()
        {
            int numitems;
            if (m_comengine == null) return;
            m_tableextractions.Clear();
            numitems = EngineIf.COMGetNumTableExtractions(m_comengine);
            for (int loopcnt = 1; loopcnt <= numitems; loopcnt++)
            {
                // Each table gets this template and its 1-based engine position, then pulls its
                // own contents through that position before it is added to the list.
                TableExtract objtableextract = new TableExtract(this, loopcnt);
                objtableextract.RefreshFromCOM_DLLMethod();
                m_tableextractions.Add(objtableextract);

            }
        }

        public Extraction FindPseudoExtraction(string name, ref int idx)
        {
            // Names are matched case-insensitively by upper-casing both sides. idx returns the
            // zero-based position of the match; when nothing matches, the method returns null and
            // idx ends equal to the list's Count.
            idx = 0;
            foreach (Extraction ext in m_pseudoextractions)
            { 
                if (ext.Name.ToUpper() == name.ToUpper()) return ext;
                idx++;
            }
            return null;
        }

        public string GetPseudoExtractionName()
        {
            int largest = 0;
            string numstr = "";
            int testvalue = 0;
            bool isok;
            foreach (Extraction objextraction in m_pseudoextractions)
            {
                // Only names longer than six characters that start with PSEUDO, in any case, are
                // considered, and their remainder must parse as an integer. For example, PSEUDO3,
                // pseudo12 and PSEUDOX give a largest value of 12, so the result is PSEUDO13; an
                // empty list or no numbered names gives PSEUDO1.
                if (objextraction.Name.Length > 6)
                {
                    if (objextraction.Name.Substring(0, 6).ToUpper() == "PSEUDO")
                    {
                        numstr = objextraction.Name.Substring(6);
                        testvalue = 0;
                        isok = int.TryParse(numstr, out testvalue);
                        if (isok && testvalue > largest) largest = testvalue;
                    }
                }
            }
            largest++;
            return "PSEUDO" + largest.ToString();
        }


        /// <summary>
        /// Writes the template as text, overwriting any existing file, in the system default
        /// encoding that Read also uses. On any exception, strerrmsg gets the message and the
        /// result is false, and lines already written stay in the file. The writer is closed in
        /// finally on both paths.
        /// </summary>
        public bool Write(string filename, ref string strerrmsg)
        {
            System.IO.StreamWriter sw = null;
            try
            {
                sw = new System.IO.StreamWriter(filename, false, System.Text.Encoding.Default);
                // Write always emits every section, while Read reads each one only when the stamp
                // reaches that section's threshold (the highest is .943). The stamp written here
                // must therefore parse at or above every threshold for the file to read back
                // intact.
                sw.WriteLine("ver0.946");
                // The four values after the stamp have no key prefix; Read takes them with
                // Common.ReadLine rather than the single-value parser.
                sw.WriteLine(this.m_templateidentifier);
                sw.WriteLine(this.m_templatedisambiguatedid);
                sw.WriteLine(this.m_scannerprofile);
                sw.WriteLine(this.m_dbcaptureprofile);
                sw.WriteLine("TemplateIDDatumX:" + this.m_templateiddatumx);
                sw.WriteLine("TemplateIDDatumY:" + this.m_templateiddatumy);
                sw.WriteLine("UserData:" + this.m_userdata);
                sw.WriteLine("UserDataPrimary:" + this.m_userdataprimary);
                sw.WriteLine("ExtractType:" + this.m_extracttype);
                sw.WriteLine("Disambiguate:" + this.m_disambiguate);
                sw.WriteLine("LineLevel:" + this.m_linelevel);
                sw.WriteLine("OCRAllPages:" + this.m_ocrpages);
                sw.WriteLine("FlattenDuplex:" + this.m_flattenduplex);
                string tempstr = "";
                // Only the first doc end mark is stored, as Name:X:Y. With no marks the value
                // after the colon is empty, and Read adds no mark when the parsed name is empty.
                if (this.m_docendmarks.Count > 0)
                {
                    tempstr = this.m_docendmarks[0].Name + ":" +
                        this.m_docendmarks[0].XOffset + ":" + 
                        this.m_docendmarks[0].YOffset;
                }
                sw.WriteLine("DocEndMark:" + tempstr);
                sw.WriteLine("DocEndMarkInclusive:" + this.m_docendmarkinclusive);
                sw.WriteLine("DocEndMarkSideMode:" + this.m_docendmarksidemode);
                sw.WriteLine("ExpectedAttachments:" + this.m_expectedattachments);
                sw.WriteLine("User:" + this.m_username);
                sw.WriteLine("LastModified:" + this.m_timelastmodified);

                // Each section starts with a count line that Read uses as its loop bound, so every
                // count must equal the number of entries written after it.
                sw.WriteLine("FieldCount:" + this.m_extractions.Count);
                for (int cnt = 0; cnt < this.m_extractions.Count; cnt++)
                {
                    WriteExtraction(sw, m_extractions[cnt], cnt);
                }
                sw.WriteLine("PseudoFieldCount:" + this.m_pseudoextractions.Count);
                for (int cnt = 0; cnt < this.m_pseudoextractions.Count; cnt++)
                {
                    WritePseudoExtraction(sw, m_pseudoextractions[cnt], cnt);
                }
                sw.WriteLine("LineTableCount:" + this.m_tableextractions.Count);
                for (int cnt = 0; cnt < this.m_tableextractions.Count; cnt++)
                {
                    WriteTableExtraction(sw, m_tableextractions[cnt], cnt);
                }
                sw.WriteLine("LineLevelRules:" + this.m_linedatarules.Count);
                for (int cnt = 0; cnt < this.m_linedatarules.Count; cnt++)
                {
                    // Rule keys are numbered from 1, and Read takes the three values in this
                    // order: from, to, rows.
                    sw.WriteLine("DataPropagateFrom" + (cnt + 1).ToString()  + ":" + this.m_linedatarules[cnt].PropagateFrom);
                    sw.WriteLine("DataPropagateTo" + (cnt + 1).ToString() + ":" + this.m_linedatarules[cnt].PropagateTo);
                    sw.WriteLine("DataPropagateRows" + (cnt + 1).ToString() + ":" + this.m_linedatarules[cnt].PropagateRows);
                }
                // Partition, discard start, discard end, entity space and row space are written in
                // the order Read consumes them.
                sw.WriteLine("LineDataPartition:" + this.m_linedatapartition);
                sw.WriteLine("LineDataDiscardStart:" + this.m_linedatadiscardstart);
                sw.WriteLine("LineDataDiscardEnd:" + this.m_linedatadiscardend);
                sw.WriteLine("LineDataEntitySpaceMax:" + this.m_linedataentityspacemax);
                sw.WriteLine("LineDataRowSpaceMax:" + this.m_linedatarowspacemax);
                // The three condition sections share WriteCondition, so each restarts its Expr
                // numbering at 1.
                sw.WriteLine("LineLevelStartExpr:" + this.m_linedataconditions.Count);
                for (int cnt = 0; cnt < this.m_linedataconditions.Count; cnt++)
                {
                    WriteCondition(sw, m_linedataconditions[cnt], cnt);
                }
                sw.WriteLine("LineLevelEndExpr:" + this.m_linedataendconditions.Count);
                for (int cnt = 0; cnt < this.m_linedataendconditions.Count; cnt++)
                {
                    WriteCondition(sw, m_linedataendconditions[cnt], cnt);
                }
                sw.WriteLine("LineLevelRptExpr:" + this.m_linedatarptconditions.Count);
                for (int cnt = 0; cnt < this.m_linedatarptconditions.Count; cnt++)
                {
                    WriteCondition(sw, m_linedatarptconditions[cnt], cnt);
                }
                sw.WriteLine("LineHeaderCount:" + m_lineheaders.Count);
                for (int cnt = 0; cnt < m_lineheaders.Count; cnt++)
                {
                    sw.WriteLine("LineHeader" + (cnt + 1).ToString() + "Name:" + m_lineheaders[cnt].Name);
                    // The override count comes from LineOverrideCount, which applies the same
                    // three tests as the conditional lines below, so it always equals the number
                    // of those lines. A value of -100 or the text ##USE_DEFAULT_PROPERTY## means
                    // that line is not written.
                    sw.WriteLine("LineHeader" + (cnt + 1).ToString() + "OverrideCount:" + LineOverrideCount(m_lineheaders[cnt]).ToString());
                    if (m_lineheaders[cnt].DataType != -100)
                    {
                        sw.WriteLine("LineHeader" + (cnt + 1).ToString() + "DataType:" + m_lineheaders[cnt].DataType.ToString());
                    }
                    if (m_lineheaders[cnt].Pattern != "##USE_DEFAULT_PROPERTY##")
                    {
                        sw.WriteLine("LineHeader" + (cnt + 1).ToString() + "Pattern:" + m_lineheaders[cnt].Pattern);
                    }
                    if (m_lineheaders[cnt].PatternMode != -100)
                    {
                        sw.WriteLine("LineHeader" + (cnt + 1).ToString() + "PatternMode:" + m_lineheaders[cnt].PatternMode.ToString());
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                strerrmsg = exc.Message;
                return false;
            }
            finally
            {
                // Closing here flushes the writer on success and releases the file on failure.
                if (sw != null) sw.Close();
            }
        }

        /// <summary>
        /// Counts how many of the three optional header lines Write will emit. For example,
        /// DataType 2, Pattern left at ##USE_DEFAULT_PROPERTY## and PatternMode 1 give 2.
        /// </summary>
        private int LineOverrideCount(LineHeader objlineheader)
        {
            int retval = 0;
            if (objlineheader.DataType != -100) retval++;
            if (objlineheader.PatternMode != -100) retval++;
            if (objlineheader.Pattern != "##USE_DEFAULT_PROPERTY##") retval++;
            return retval;
        }

        private void WriteCondition(System.IO.StreamWriter sw, Expression objcondition, int idx)
        { 
            string temp = "";
            temp = objcondition.Name + ":" + objcondition.Operation;
            // EMPTY and NOT EMPTY are written without a value, as Name:Operation; any other
            // operation adds :Value. ReadCondition accepts both two and three pieces for this
            // reason.
            if (!(objcondition.Operation == "EMPTY" || objcondition.Operation == "NOT EMPTY"))
            {
                temp = temp + ":" + objcondition.Value;
            }
            // The Expr number is idx plus one, so the first condition in each section is Expr1.
            sw.WriteLine("Expr" + (idx + 1).ToString() + ":" + temp);
        }

		/// <summary>
		/// Writes one table section under keys TableN, with N one-based. The line order here must
		/// match ReadTableExtraction exactly, because Read does not look up keys.
		/// </summary>
		private void WriteTableExtraction(System.IO.StreamWriter sw, TableExtract objtableextraction, int tableextractionidx)
		{
			sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "Left:" + objtableextraction.Left);
			sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "Top:" + objtableextraction.Top);
			sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "Width:" + objtableextraction.Width);
			sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "Height:" + objtableextraction.Height);

            string textsection = "";
            string textsection2 = "";
			// A missing anchor is written as an empty value, which ReadAnchor turns back into no
			// anchor.
			if (objtableextraction.TopAnchorRef != null)
			{ 
				textsection = objtableextraction.TopAnchorRef.Name + ":" 
					+ objtableextraction.TopAnchorRef.XOffset + ":" + objtableextraction.TopAnchorRef.YOffset;
			}
			if (objtableextraction.BottomAnchorRef != null)
			{ 
				textsection2 = objtableextraction.BottomAnchorRef.Name + ":" 
					+ objtableextraction.BottomAnchorRef.XOffset + ":" + objtableextraction.BottomAnchorRef.YOffset;
			}
			sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "TopAnchorRef:" + textsection);
			sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "BottomAnchorRef:" + textsection2);

            string strfield;
            // Known locations are written as words: 0 as FRONT, -1 as BACK, -6 as ALL and -7 as
            // MID. Any other value is written as its number, which ReadTableExtraction accepts
            // through its integer check.
            if (objtableextraction.DataLocation == 0)
            {
                strfield = "FRONT";
            }else if (objtableextraction.DataLocation == -1)
            {
                strfield = "BACK";
            }else if (objtableextraction.DataLocation == -6)
            {
                strfield = "ALL";
            }else if (objtableextraction.DataLocation == -7)
            {
                strfield = "MID";
            }
            else
            {
                strfield = objtableextraction.DataLocation.ToString();

            }
			sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "Location:" + strfield);
			sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "PageExtract:" + objtableextraction.PageExtract);
            // The ignore-pages count is always 0, so for files written here Read's ignore loop
            // reads no further numbers.
            sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "IgnorePagesCount:" + 0.ToString());
            sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "SheetNo:" + objtableextraction.SheetNo);
            sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "ColsCount:" + 
                objtableextraction.Columns.Count.ToString());	

		    for (int cnt = 0; cnt < objtableextraction.Columns.Count; cnt++)
			{
				sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "Col" + (cnt + 1).ToString() + "Left:" + 
					objtableextraction.Columns[cnt].Left);
				sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "Col" + (cnt + 1).ToString() + "Width:" + 
					objtableextraction.Columns[cnt].Width);
                sw.WriteLine("Table" + (tableextractionidx + 1).ToString() + "Col" + (cnt + 1).ToString() + "Name:" + 
					objtableextraction.Columns[cnt].Name);
			}
		}

        /// <summary>
        /// Pseudo fields carry fewer lines than ordinary fields: no anchor, override lines or
        /// AutoTemplate. ZoneCount is 1 when a Region exists and 0 otherwise, and
        /// ReadPseudoExtraction reads that many groups of four numbers.
        /// </summary>
        private void WritePseudoExtraction(System.IO.StreamWriter sw, Extraction objextraction, int extractionidx)
        {
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "FieldName:" + objextraction.Name);
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "CaptionSearch:" + objextraction.CaptionSearch);
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Location:" + objextraction.DataLocation);
            int termidx = 0;
            if (objextraction.Region != null) termidx = 1;
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "ZoneCount:" + termidx);
            if (objextraction.Region != null)
            {
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Zone1Left:" + objextraction.Region.Left);
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Zone1Top:" + objextraction.Region.Top);
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Zone1Width:" + objextraction.Region.Width);
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Zone1Height:" + objextraction.Region.Height);
            }
        }

        private void WriteExtraction(System.IO.StreamWriter sw, Extraction objextraction, int extractionidx)
        {
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "FieldName:" + objextraction.Name);
            // The anchor is stored by name only; its offsets are not written, since ReadExtraction
            // rebuilds them from the zone's Left and Top.
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "AnchorRef:" + (objextraction.AnchorRef==null? "":objextraction.AnchorRef.Name));
            // Read consumes exactly this many attribute lines, so the count must equal the number
            // of optional Type, Location, Pattern and PatternMode lines this method writes below.
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "OverrideCount:" + objextraction.OverridesCount().ToString());
            if (objextraction.DataType != -100)
            {
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Type:" + objextraction.DataType);
            }
            if (objextraction.DataLocation != -100)
            {
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Location:" + objextraction.DataLocation);
            }
            if (objextraction.Pattern != "##USE_DEFAULT_PROPERTY##")
            {
             sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Pattern:" + objextraction.Pattern);
            }

            if (objextraction.PatternMode != -100)
            {
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "PatternMode:" + objextraction.PatternMode);
            }

            // AutoTemplate is written unconditionally and outside the override lines; Read takes
            // it only when the stamp is at least .939.
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "AutoTemplate:" + objextraction.AutoTemplate);

            int termidx = 0;
            if (objextraction.Region != null) termidx = 1;
            sw.WriteLine("Field" + (extractionidx + 1).ToString() + "ZoneCount:" + termidx);
            if (objextraction.Region != null)
            {
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Zone1Left:" + objextraction.Region.Left);
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Zone1Top:" + objextraction.Region.Top);
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Zone1Width:" + objextraction.Region.Width);
                sw.WriteLine("Field" + (extractionidx + 1).ToString() + "Zone1Height:" + objextraction.Region.Height);
            }

        }

        /// <summary>
        /// Loads a file in Write's layout and replaces the current lists. Every list is cleared
        /// before the file is even checked, so a missing file or a failed parse leaves empty or
        /// partly filled lists. Nothing is sent to the engine; UpdateToCOM_DLLMethod has to follow
        /// if the engine should see the loaded data.
        /// </summary>
        public bool Read(string filename, ref string strerrmsg)
        {
            double vertest = 0.0d;
            System.IO.StreamReader sr = null;
            string tempstr = "";
            int numextracts = 0;
            int numpseudos = 0;
            int numtable = 0;
            m_extractions.Clear();
            m_pseudoextractions.Clear();
            m_docendmarks.Clear();
            m_linedatarules.Clear();
            m_tableextractions.Clear();
            m_linedataconditions.Clear();
            m_linedataendconditions.Clear();
            m_linedatarptconditions.Clear();
            m_lineheaders.Clear();

            if (!System.IO.File.Exists(filename)) 
            {
                strerrmsg = "Template does not exist";
                return false;
            }

            try
            {
                sr = new System.IO.StreamReader(filename, System.Text.Encoding.Default);
                // The first line is read raw because it holds only the version stamp.
                tempstr = Common.ReadLine(sr);
                // The stamp must parse through TryGetFileStampVer, and vertest then gates each
                // optional section below.
                if (!(Globals.TryGetFileStampVer(tempstr, out vertest)))
                {
                    strerrmsg = "Illegal version stamp.";
                    return false;
                }
                // The raw stamp line, not the parsed number, is kept as the version string.
                m_version = tempstr;
                // We have to check version since the extraction type may not exist.
                if (vertest < .920)
                {
                    Globals.LogServerEvent("Invalid file stamp version.", true, 1);
                    return false;
                }
                // The four unprefixed values after the stamp are read in Write's order:
                // identifier, disambiguated ID, scanner profile, capture profile.
                this.m_templateidentifier = Common.ReadLine(sr);
                this.m_templatedisambiguatedid = Common.ReadLine(sr);
                // An empty disambiguated ID is stored as "0".
                if (string.IsNullOrEmpty(this.m_templatedisambiguatedid))
                {
                    this.m_templatedisambiguatedid = "0";
                }
                this.m_scannerprofile = Common.ReadLine(sr);
                this.m_dbcaptureprofile = Common.ReadLine(sr);
                // From here on, values carry key prefixes and are read with the single-value
                // helpers, in the same order Write emits them.
                this.m_templateiddatumx = Common.ReadSingleString(sr);
                this.m_templateiddatumy = Common.ReadSingleString(sr);
                this.m_userdata = Common.ReadSingleString(sr);
                this.m_userdataprimary = Common.ReadExpectedSingleNumber(sr);
                this.m_extracttype = Common.ReadExpectedSingleNumber(sr);
                this.m_disambiguate = Common.ReadExpectedSingleNumber(sr);
                // Each version gate matches a section older files lack. When a gate fails, the
                // field keeps its earlier value, such as a profile default or a value from an
                // earlier load.
                if (vertest >= .925)
                {
                    this.m_linelevel = Common.ReadExpectedSingleNumber(sr);
                    this.m_ocrpages = Common.ReadExpectedSingleNumber(sr);
                    this.m_flattenduplex = Common.ReadExpectedSingleNumber(sr);
                }
                if (vertest >= .927)
                {
                    AnchorRef objanchorref = new AnchorRef();
                    // A doc end mark is added only when ReadAnchor reports one item; the line is
                    // consumed either way.
                    if (this.ReadAnchor(sr, objanchorref) > 0)
                    {
                        m_docendmarks.Add(objanchorref);
                    }
                    this.m_docendmarkinclusive = Common.ReadExpectedSingleNumber(sr);
                    this.m_docendmarksidemode = Common.ReadExpectedSingleNumber(sr);
                    this.m_expectedattachments = Common.ReadExpectedSingleNumber(sr);
                }
                if (vertest >= .937)
                {
                    this.m_username = Common.ReadSingleString(sr);
                    this.m_timelastmodified = Common.ReadSingleString(sr);
                }
                // The field and pseudo field counts have no version gate. Each count drives a loop
                // that reads that many entries, so a wrong count shifts every later read.
                numextracts = Common.ReadExpectedSingleNumber(sr);
                for (int cnt = 0; cnt < numextracts; cnt++)
                {
                    Extraction objextraction = new Extraction();
                    ReadExtraction(sr, objextraction, vertest);
                    m_extractions.Add(objextraction);

                }
                numpseudos = Common.ReadExpectedSingleNumber(sr);
                for (int cnt = 0; cnt < numpseudos; cnt++)
                {
                    Extraction objextraction = new Extraction();
                    ReadPseudoExtraction(sr, objextraction, vertest);
                    m_pseudoextractions.Add(objextraction);

                }
                // Files stamped below .921 have no table section, so no count line is read for
                // them.
                if (vertest >= .921)
                {
                    numtable = Common.ReadExpectedSingleNumber(sr);
                    for (int cnt = 0; cnt < numtable; cnt++)
                    {
                        // Tables read from file are given their 1-based position as the index.
                        TableExtract objtableextract = new TableExtract(this, cnt + 1);
                        ReadTableExtraction(sr, objtableextract, vertest);
                        m_tableextractions.Add(objtableextract);
                    }
                }
                this.m_linedatarules.Clear();
                if (vertest >= .929)
                {
                    int numrules = Common.ReadExpectedSingleNumber(sr);
                    for (int cnt = 0; cnt < numrules; cnt++)
                    {
                        LineDataRule objlinedatarule = new LineDataRule();
                        objlinedatarule.PropagateFrom = Common.ReadSingleString(sr);
                        objlinedatarule.PropagateTo = Common.ReadSingleString(sr);
                        objlinedatarule.PropagateRows = Common.ReadSingleString(sr);
                        m_linedatarules.Add(objlinedatarule);
                    }
                }

                // The partition value has no version gate and is read for every accepted stamp.
                this.m_linedatapartition = Common.ReadExpectedSingleNumber(sr);
                if (vertest >= .932)
                {
                    this.m_linedatadiscardstart = Common.ReadExpectedSingleNumber(sr);
                    this.m_linedatadiscardend = Common.ReadExpectedSingleNumber(sr);
                }

                // Entity space (.935) is read before row space (.934), following Write's order.
                if (vertest >= .935)
                {
                    this.m_linedataentityspacemax = Common.ReadSingleString(sr);
                }

                if (vertest >= .934)
                {
                    this.m_linedatarowspacemax = Common.ReadSingleString(sr);
                }
                // Start conditions are always present; end conditions need .931 and repeat
                // conditions .933, each with its own count line.
                int numconditions = Common.ReadExpectedSingleNumber(sr);
                this.m_linedataconditions.Clear();
                for (int cnt = 0; cnt < numconditions; cnt++)
                {
                    Expression objcondition = new Expression();
                    ReadCondition(sr, objcondition, vertest);
                    m_linedataconditions.Add(objcondition);
                }
                if (vertest >= .931)
                {
                    int numendconditions = Common.ReadExpectedSingleNumber(sr);
                    this.m_linedataendconditions.Clear();
                    for (int cnt = 0; cnt < numendconditions; cnt++)
                    {
                        Expression objendcondition = new Expression();
                        ReadCondition(sr, objendcondition, vertest);
                        m_linedataendconditions.Add(objendcondition);
                    }
                }
                if (vertest >= .933)
                {
                    int numrptconditions = Common.ReadExpectedSingleNumber(sr);
                    this.m_linedatarptconditions.Clear();
                    for (int cnt = 0; cnt < numrptconditions; cnt++)
                    {
                        Expression objrptcondition = new Expression();
                        ReadCondition(sr, objrptcondition, vertest);
                        m_linedatarptconditions.Add(objrptcondition);
                    }
                }

                // Line headers are read only for stamps of .943 or later.
                if (vertest >= .943)
                { 
                    int numlineoverrides = Common.ReadExpectedSingleNumber(sr);
                    m_lineheaders.Clear();
                    for (int cnt = 0; cnt < numlineoverrides; cnt++)
                    {
                        LineHeader objlineheader = new LineHeader();
                        ReadLineHeader(sr, objlineheader, vertest);
                        m_lineheaders.Add(objlineheader);
                    }
                }

                // Flag files beside the template are checked only after the whole file has parsed,
                // and later checks win. If both DA files exist the value becomes 1, and among the
                // .crm_* files .crm_donotuse beats .crm_content, which beats .crm_auto. When no
                // flag file exists, the fields keep their current values.
                if (System.IO.File.Exists(filename + ".neverDA"))
                {
                    m_daforinvoices = 0;
                }

                if (System.IO.File.Exists(filename + ".alwaysDA"))
                {
                    m_daforinvoices = 1;
                }

                if (System.IO.File.Exists(filename + ".crm_auto"))
                {
                    m_abbyy_crm_mode = AbbyyCRMMode.CRM_Auto;
                }

                if (System.IO.File.Exists(filename + ".crm_content"))
                {
                    m_abbyy_crm_mode = AbbyyCRMMode.CRM_ContentOnly;
                }

                if (System.IO.File.Exists(filename + ".crm_donotuse"))
                {
                    m_abbyy_crm_mode = AbbyyCRMMode.CRM_DoNotReuse;
                }

                return true;
            
            }
            catch (Exception exc)
            {
                strerrmsg = exc.Message;
                return false;
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }

        /// <summary>
        /// Resets the three overrides to their no-override values, then reads the name, an
        /// attribute count and that many key lines. A keyword must appear after the line's start
        /// (IndexOf greater than zero), and PatternMode is tested before Pattern because a
        /// PatternMode line also contains Pattern.
        /// </summary>
        private void ReadLineHeader(System.IO.StreamReader sr, LineHeader objlineheader, double dblver)
        {
            objlineheader.DataType = -100;
            objlineheader.Pattern = "##USE_DEFAULT_PROPERTY##";
            objlineheader.PatternMode = -100;

            objlineheader.Name = Common.ReadExpectedSingleString(sr);
            int numatts = Common.ReadExpectedSingleNumber(sr);
            for (int cnt = 0; cnt < numatts; cnt++)
            {
                string nextatt = Common.ReadLine(sr);
                if (nextatt.IndexOf("Type") > 0)
                {
                    objlineheader.DataType = Common.ParseExpectedSingleNumber(nextatt);
                }
                else if (nextatt.IndexOf("PatternMode") > 0)
                {
                    objlineheader.PatternMode = Common.ParseExpectedSingleNumber(nextatt);
                }
                else if (nextatt.IndexOf("Pattern") > 0)
                {
                    objlineheader.Pattern = Common.ParseSingleString(nextatt);
                }
            }
        }

        /// <summary>
        /// From .931 the value is Name:Operation with an optional :Value. For example, A:EMPTY
        /// splits into two pieces and leaves Value unset, while A:OP:5 gives three. Any other piece
        /// count, such as a colon inside the value, throws and makes Read fail.
        /// </summary>
        private void ReadCondition(System.IO.StreamReader sr, Expression objexpression, double dblver)
        {
            string tempstr = Common.ReadSingleString(sr);
            if (dblver >= .931)
            {
                string[] tmps = tempstr.Split(':');
                int numtaken = tmps.Length;
                if (!(numtaken == 2 || numtaken == 3)) throw new Exception("Data format error in line data condition parse.");
                objexpression.Name = tmps[0];
                objexpression.Operation = tmps[1];
                if (numtaken == 3)
                {
                    objexpression.Value = tmps[2];
                }

            }
            else
            {
                // line data expressions only defined for item check 
                // before 931 - do so now if data has no value.
                objexpression.Name = tempstr;
                objexpression.Operation = "NOT EMPTY";		
            }
        }

        /// <summary>
        /// Reads one value line and discards it; the expression passed in is left untouched.
        /// </summary>
        private void ReadLineLevelConditions(System.IO.StreamReader sr, Expression objexpression)
        {
            string trashstr = Common.ReadSingleString(sr);
        }

		/// <summary>
		/// Reads one field in Write's layout: name, anchor name, override count and that many key
		/// lines, then AutoTemplate for .939 and later, then zone groups.
		/// </summary>
		private void ReadExtraction(System.IO.StreamReader sr, Extraction objextraction, double dblver)
		{
			int cnt;
			int tempcnt;
			int numatts;
			string nextatt = "";
			string tempstr;

			objextraction.Name = Common.ReadExpectedSingleString(sr);

            tempstr = Common.ReadSingleString(sr);
            // An empty anchor name means no anchor. Otherwise an AnchorRef holding only a name is
            // made here and gets its offsets at the end.
            if (!string.IsNullOrEmpty(tempstr))
            {
                objextraction.AnchorRef = new AnchorRef();
                objextraction.AnchorRef.Name = tempstr;
            }

			numatts = Common.ReadExpectedSingleNumber(sr);
			for (cnt = 0; cnt < numatts; cnt++)
			{
				nextatt = Common.ReadLine(sr);
				// Keys are matched by keyword position, with PatternMode tested before Pattern. A
				// line matching no keyword is consumed and ignored, and properties no line names
				// keep the values a new Extraction has.
				if (nextatt.IndexOf("Type") > 0)
				{
					objextraction.DataType = Common.ParseExpectedSingleNumber(nextatt);	
				}
                else if (nextatt.IndexOf("Location") > 0)
				{
					objextraction.DataLocation = Common.ParseExpectedSingleNumber(nextatt);
				}
                else if (nextatt.IndexOf("PatternMode") > 0)
                {
                    objextraction.PatternMode = Common.ParseExpectedSingleNumber(nextatt);
                }
                else if (nextatt.IndexOf("Pattern") > 0)
                {
                    objextraction.Pattern = Common.ParseSingleString(nextatt);
                }
			}

            // Not a numattribute loop.
            if (dblver >= .939)
            {
                objextraction.AutoTemplate = Common.ReadExpectedSingleNumber(sr);
            }

            // Not in attributes loop.
			tempcnt = Common.ReadExpectedSingleNumber(sr);
			for (cnt = 0; cnt < tempcnt; cnt++)
			{
                // Each zone group replaces Region, so when there is more than one group only the
                // last survives; Write emits at most one.
                objextraction.Region = new Region();
                objextraction.Region.Left = Common.ReadExpectedSingleNumber(sr);
                objextraction.Region.Top = Common.ReadExpectedSingleNumber(sr);
                objextraction.Region.Width = Common.ReadExpectedSingleNumber(sr);
                objextraction.Region.Height = Common.ReadExpectedSingleNumber(sr);

			}

            // Seek out creation scenario of Anchor Reference for an extraction.
            // Use 'objextraction.Region.Left/Top' as the x-y-offsets.
            if (objextraction.Region != null && objextraction.AnchorRef != null)
            {
                // Anchor offsets take the zone's Left and Top. With an anchor but no zone, the
                // offsets keep the values a new AnchorRef starts with.
                objextraction.AnchorRef.XOffset = objextraction.Region.Left;
                objextraction.AnchorRef.YOffset = objextraction.Region.Top;
            }
		}
		
        /// <summary>
        /// Reads WritePseudoExtraction's layout: name, caption search, location and zone groups,
        /// keeping the last group. dblver is not consulted.
        /// </summary>
        private void ReadPseudoExtraction(System.IO.StreamReader sr, Extraction objextraction, double dblver)
        {
            int tempcnt;

            objextraction.Name = Common.ReadExpectedSingleString(sr);
            objextraction.CaptionSearch = Common.ReadSingleString(sr);
            objextraction.DataLocation = Common.ReadExpectedSingleNumber(sr);
            tempcnt = Common.ReadExpectedSingleNumber(sr);

            for (int cnt = 0; cnt < tempcnt; cnt++)
            {
                objextraction.Region = new Region();
                objextraction.Region.Left = Common.ReadExpectedSingleNumber(sr);
                objextraction.Region.Top = Common.ReadExpectedSingleNumber(sr);
                objextraction.Region.Width = Common.ReadExpectedSingleNumber(sr);
                objextraction.Region.Height = Common.ReadExpectedSingleNumber(sr);
            }
		}

		private void ReadTableExtraction(System.IO.StreamReader sr, TableExtract objtableextraction, double dblver)
		{
            // Reads one table section in WriteTableExtraction's order; any format error throws and
            // fails the whole Read.
            objtableextraction.Left = Common.ReadExpectedSingleNumber(sr);
            objtableextraction.Top = Common.ReadExpectedSingleNumber(sr);
            objtableextraction.Width = Common.ReadExpectedSingleNumber(sr);
            objtableextraction.Height = Common.ReadExpectedSingleNumber(sr);

            AnchorRef objanchorref = new AnchorRef();
            // The top and bottom anchors each take one line, whether or not an anchor is present.
            if (this.ReadAnchor(sr, objanchorref) > 0)
            {
                objtableextraction.TopAnchorRef = objanchorref;
            }
            AnchorRef objanchorref2 = new AnchorRef();
            if (this.ReadAnchor(sr, objanchorref2) > 0)
            {
                objtableextraction.BottomAnchorRef = objanchorref2;
            }

			string strfield = Common.ReadSingleString(sr);
            int parseval = 0;
            // The numeric form is tried first, so both -1 and BACK give -1. The words are matched
            // case-insensitively.
            if (int.TryParse(strfield, out parseval))
            {
                // 'strfield' is the int of the data location.
                objtableextraction.DataLocation = parseval;
            }else if (strfield.ToUpper() == "FRONT")
            {
                objtableextraction.DataLocation = 0;
            }else if (strfield.ToUpper() == "BACK")
            {
                objtableextraction.DataLocation = -1;
            }else if (strfield.ToUpper() == "ALL")  
            {
                objtableextraction.DataLocation = -6;
            }else if (strfield.ToUpper() == "MID")  
            {
                objtableextraction.DataLocation = -7;
            }
            else
            {
                // Illegal enum specified - decode issue.
                throw new Exception("Illegal table extract data location.");
            }

			// From .923 the page extract value and an ignore-pages list follow; the list's numbers
			// are read only to move past them.
			if (dblver >= .923)
			{
				objtableextraction.PageExtract = Common.ReadExpectedSingleNumber(sr);
				int tablecnt;
				int tempcnt = Common.ReadExpectedSingleNumber(sr);
				for (tablecnt = 0; tablecnt < tempcnt; tablecnt++)
				{
					// 'unused element in pages to ignore'
					int ignorepgnum = Common.ReadExpectedSingleNumber(sr);
				}
			}
            // SheetNo is present only from .924; older files leave the table's SheetNo as
            // constructed.
            if (dblver >= .924)
            {
                objtableextraction.SheetNo = Common.ReadExpectedSingleNumber(sr);
                
            }
			// Columns are appended to the table's Columns list in file order.
			int numcols = Common.ReadExpectedSingleNumber(sr);
			for (int cnt = 0; cnt < numcols; cnt ++)
			{
				ColumnExtract objcolumnextraction = new ColumnExtract();
				ReadTableExtractionColumn(sr, objcolumnextraction);
				objtableextraction.Columns.Add(objcolumnextraction);
			}
        }

		/// <summary>
		/// Each column takes three lines, read in this order: left, width and name.
		/// </summary>
		private void ReadTableExtractionColumn(System.IO.StreamReader sr, ColumnExtract objcolumnextraction)
		{
            objcolumnextraction.Left = Common.ReadExpectedSingleNumber(sr);
            objcolumnextraction.Width = Common.ReadExpectedSingleNumber(sr);
            objcolumnextraction.Name = Common.ReadExpectedSingleString(sr);
        }

        /// <summary>
        /// Consumes exactly one line. An empty parsed name returns 0 and leaves objanchor
        /// untouched. Otherwise Write's colon-joined name, x and y are taken from positions 0, 1
        /// and 2, and an x or y that is not an integer throws, which fails the surrounding Read.
        /// </summary>
        private int ReadAnchor(System.IO.StreamReader sr, AnchorRef objanchor)
        {
            // Returns number of items read.
            int tempint = 0;
            string tempstr = Common.ReadLine(sr);
            string nameval = Common.ParseSingleString(tempstr);
            if (string.IsNullOrEmpty(nameval))
            {
                return 0;
            }
            string[] tempresult = new string[3];
            Common.ParseExpectedMultipleStrings(tempstr, ref tempresult, 3);
            objanchor.Name = tempresult[0];

            if (int.TryParse(tempresult[1], out tempint) == false)
            {
                throw new Exception("Data format error on multi-number parse.");
            }
            objanchor.XOffset = tempint;

            if (int.TryParse(tempresult[2], out tempint) == false)
            {
                throw new Exception("Data format error on multi-number parse.");
            }
            objanchor.YOffset = tempint;
            return 1;
        }

    }
}
