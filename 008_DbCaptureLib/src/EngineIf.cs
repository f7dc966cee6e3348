/*
 * Wraps an engine object behind static methods so that callers work with typed arguments. Each
 * public wrapper packs its arguments into an object array and hands it to Invoke with a pattern
 * string marking the by-reference slots. It then copies the possibly changed slots back into its
 * own ref parameters through As, and converts the return value the same way. The wrappers keep no
 * state of their own: whatever persists between calls lives in the engine object passed to each.
 * TryGetDocumentChangeFlag is the one method that goes to the database layer instead of an engine,
 * initialising that layer on first use.
 */
using QuaneRo;
using System;
using System.ServiceModel;
using System.Windows;
using System.Net.Sockets;
using System.Windows.Forms;
using DbCapCommon;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace DbCaptureLib
{
    /// <summary>
    /// The calls into the background processor engine (the object ClientInteractive creates): each
    /// wrapper is a late-bound call of the same name on the engine it is handed, its ref arguments
    /// passed back. Indexes of engine lists are 1-based.
    /// </summary>
    public class EngineIf
    {
        public enum DataTypes { AlphaNumericUndefined = 0 }

        /// <summary>
        /// The permission bits of a session (ClientInteractive.m_permissions) that the engine checks.
        /// </summary>
        public enum DocumentAccessRights { UpdateDataFlag = 1, ExtractTags = 4, SaveTemplateFlag = 65536 }

        /// <summary>
        /// Which identifier a template's user data is tied to (Template.UserDataPrimary).
        /// </summary>
        public enum DocumentIdTypes { NoId = 0, PrimaryDocumentId = 1, SecondaryDocumentId = 2 }

        /// <summary>
        /// Template.ExtractType: laser (image) or dot matrix.
        /// </summary>
        public enum ExtractTypes { Image = 0, DotMatrix = 1 }

        /// <summary>
        /// A table extract's side selector (0 both) and first sheet.
        /// </summary>
        public enum PageExtractions { FrontSIDE = 1, Back = 2 }

        /// <summary>
        /// Table extract locations, as Document.GetTableExtract reads them: 0 first sheet, -1 last
        /// sheet, -6 every sheet, -7 body sheets, -11 the chosen sheet (SheetNo).
        /// </summary>
        public enum DataLocationTypes { Active = 0, LastPage = -1, Once = -2, Needed = -3, AnchoredNeeded = -6, IterativeNeeded = -7, Iterative = -11 }

        /// <summary>
        /// InvokeMethod together with GetProperty lets one name resolve either to a method or to a
        /// readable property, so argumentless wrappers such as ProfileIndex work whichever way the
        /// engine exposes the member. Public and Instance keep the lookup to public instance
        /// members.
        /// </summary>
        private const BindingFlags LateBound = BindingFlags.InvokeMethod | BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Calls the engine member named as the calling wrapper; byref holds an 'r' for each
        /// argument passed by reference, which the call may change in args. An error the engine
        /// raises is thrown on as it is.
        /// </summary>
        private static object Invoke(object engine, object[] args, string byref = "", [CallerMemberName] string name = null)
        {
            // With an empty byref, no modifier is passed and every argument goes by value.
            // Otherwise byref is read character by character against args: for "--rrr" with five
            // arguments, slots 0 and 1 go by value and slots 2 to 4 by reference. Any character
            // other than 'r' means by value, so '-' only holds a place. ParameterModifier is what
            // lets a late-bound COM call write by-reference results back into args.
            ParameterModifier[] modifiers = null;
            if (byref.Length > 0)
            {
                ParameterModifier modifier = new ParameterModifier(args.Length);
                for (int i = 0; i < byref.Length; i++) modifier[i] = byref[i] == 'r';
                modifiers = new ParameterModifier[] { modifier };
            }
            try
            {
                // The member name comes from CallerMemberName, so the wrapper's own method name is
                // the engine member reached. Renaming a wrapper changes its target. Overloads with
                // one name, like the two dbcsExportPost methods, both reach the same engine member
                // with different argument counts.
                return engine.GetType().InvokeMember(name, LateBound, null, engine, args, modifiers, null, null);
            }
            catch (TargetInvocationException exc) when (exc.InnerException != null)
            {
                // Reflection wraps an error raised inside the called member in
                // TargetInvocationException. Rethrowing the inner exception through
                // ExceptionDispatchInfo keeps its original stack trace, so callers catch the
                // engine's own exception type.
                ExceptionDispatchInfo.Capture(exc.InnerException).Throw();
                // Never reached, because the line above always throws. It only gives the catch
                // block the exit the language requires.
                throw;
            }
        }

        /// <summary>
        /// An engine value as T; nothing gives T's default, and "" for a string.
        /// </summary>
        private static T As<T>(object value)
        {
            // String is checked first so that null and DBNull both come back as "" through
            // Convert.ToString, never as null. Other values become their text: an int 7 gives "7".
            if (typeof(T) == typeof(string)) return (T)(object)Convert.ToString(value);
            // For value types this gives 0, false or DateTime.MinValue. For Array and
            // VBA.Collection it gives null, so ref arrays the engine clears come back null.
            if (value == null || value is DBNull) return default(T);
            // A reply already of type T, such as an int for As<int> or an array for As<Array>, is
            // cast without conversion.
            if (value is T) return (T)value;
            // Otherwise ChangeType converts through IConvertible: a short 3 becomes int 3, a
            // nonzero int becomes true, and the string "12" becomes 12. A value it cannot convert
            // throws InvalidCastException or FormatException to the caller.
            return (T)Convert.ChangeType(value, typeof(T));
        }

        /// <summary>
        /// The index of the engine's selected profile, 0 when none is selected.
        /// </summary>
        public static int ProfileIndex(object engine) { return As<int>(Invoke(engine, new object[0])); }

        /// <summary>
        /// Asks the database layer whether a document's change flag is set, for the given document
        /// id, state and reject flag.
        /// </summary>
        public static bool TryGetDocumentChangeFlag(int docid, int dbcstate, bool reject, ref string errmessage)
        {
            // The database layer is set up on first use from a connection string in a registry
            // value. Init runs outside the try below, so an error there reaches the caller instead
            // of errmessage.
            if (DBaseApi.INITIALISED == false)
            {
                DBaseApi.Init(RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\Version One\DbCapture Server\Database", ".NETConnectionToDatabase", ""));
            }

            try
            {
                // The database call takes the reject flag as an integer, so true is sent as 1 and
                // false as 0.
                int _Reject = (reject) ? 1 : 0;
                return DBaseApi.TryGetDocumentChangeFlag(docid, dbcstate, _Reject, ref errmessage);
            }
            catch (Exception ex)
            {
                // An exception is appended to whatever errmessage already holds, after the marker
                // text, and true is returned in that case too. A failure therefore shows only in
                // errmessage, not in the result.
                errmessage = errmessage + "caught in engineif " + ex.Message;
                return true;
            }
        }

        /// <summary>
        /// Name, operation and value go by value in that order, and nothing comes back. The three
        /// COMAddLineData*Condition wrappers differ only in the engine member they reach, which is
        /// their own name.
        /// </summary>
        public static void COMAddLineDataCondition(object engine, string name, string operation, string value)
        {
            Invoke(engine, new object[] { name, operation, value });
        }
        public static void COMAddLineDataEndCondition(object engine, string name, string operation,
            string value)
        {
            Invoke(engine, new object[] { name, operation, value });
        }
        public static void COMAddLineDataRptCondition(object engine, string name, string operation,
            string value)
        {
            Invoke(engine, new object[] { name, operation, value });
        }
        /// <summary>
        /// The three propagate strings go in the order from, to, rows. COMGetLineDataRuleData hands
        /// them back in the same order.
        /// </summary>
        public static void COMAddLineDataRuleData(object engine, string propagatefrom, string propagateto,
            string propagaterows)
        {
            Invoke(engine, new object[] { propagatefrom, propagateto, propagaterows });
        }
        /// <summary>
        /// tableidx selects the table extract, and the column is given by name, left edge and
        /// width. COMGetTableExtractColumn returns those same three fields through its ref
        /// parameters.
        /// </summary>
        public static void COMAddTableExtractColumn(object engine, int tableidx, string name, int left,
            int width)
        {
            Invoke(engine, new object[] { tableidx, name, left, width });
        }
        /// <summary>
        /// Adds a named option value to the tag at tagidx. COMGetTagOptionItemData reads option
        /// items back as name and value pairs.
        /// </summary>
        public static void COMAddTagOptionItemData(object engine, int tagidx, string name, string value)
        {
            Invoke(engine, new object[] { tagidx, name, value });
        }
        /// <summary>
        /// A named mark with its x and y offsets, in the order COMGetTemplateDocEndMarks returns
        /// them.
        /// </summary>
        public static void COMAddTemplateDocEndMark(object engine, string name, int xoffset, int yoffset)
        {
            Invoke(engine, new object[] { name, xoffset, yoffset });
        }
        /// <summary>
        /// These argumentless calls return nothing and send no data. Their whole effect is inside
        /// the engine, and any error it raises reaches the caller unchanged through Invoke.
        /// </summary>
        public static void COMCreateDocDocEndMarks(object engine) { Invoke(engine, new object[0]); }
        public static void COMCreateDocLinePseudoData(object engine) { Invoke(engine, new object[0]); }
        public static void COMCreateDocPseudoData(object engine) { Invoke(engine, new object[0]); }
        public static void COMCreateExtraction(object engine) { Invoke(engine, new object[0]); }
        public static void COMCreateLineData(object engine) { Invoke(engine, new object[0]); }
        public static void COMCreateTableExtraction(object engine) { Invoke(engine, new object[0]); }
        public static void COMCreateTemplatePseudo(object engine) { Invoke(engine, new object[0]); }
        /// <summary>
        /// idx and idx2 address the candidate, and item picks the field. The Int and String
        /// variants send identical arguments and differ only in how As converts the reply: a
        /// missing value gives 0 in one and "" in the other.
        /// </summary>
        public static int COMGetCandidateDataInt(object engine, int idx, int idx2, int item)
        {
            return As<int>(Invoke(engine, new object[] { idx, idx2, item }));
        }
        public static string COMGetCandidateDataString(object engine, int idx, int idx2, int item)
        {
            return As<string>(Invoke(engine, new object[] { idx, idx2, item }));
        }
        /// <summary>
        /// Candidate groups are addressed by one index plus an item code. The group count comes
        /// from COMGetNumCandidateGroups.
        /// </summary>
        public static string COMGetCandidateGroupsDataString(object engine, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { idx, item }));
        }
        public static void COMGetDbcStateData(object engine, int comprofileidx, int i, ref int dbcstate,
            ref string strmsg, ref string stronholdmsg)
        {
            // Pattern "--rrr": comprofileidx and i go by value, and the last three by reference.
            // The current values of dbcstate, strmsg and stronholdmsg are sent in and replaced
            // with what the engine leaves in a[2] to a[4]. A slot it leaves untouched keeps the
            // caller's value, while one it clears becomes 0 or "".
            object[] a = { comprofileidx, i, dbcstate, strmsg, stronholdmsg };
            object r = Invoke(engine, a, "--rrr");
            dbcstate = As<int>(a[2]); strmsg = As<string>(a[3]); stronholdmsg = As<string>(a[4]);
        }
        /// <summary>
        /// The end-mark, line-pseudo and pseudo getters below share one shape: an index and an item
        /// code by value, with the reply converted to int or string.
        /// </summary>
        public static int COMGetDocDocEndMarkDataInt(object engine, int idx, int item) { return As<int>(Invoke(engine, new object[] { idx, item })); }
        public static string COMGetDocDocEndMarkDataString(object engine, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { idx, item }));
        }
        /// <summary>
        /// Pseuodo is spelled as the engine member is. Because the name is passed through
        /// CallerMemberName, correcting the spelling here would call a different engine member.
        /// </summary>
        public static int COMGetDocLinePseuodoDataInt(object engine, int idx, int item)
        {
            return As<int>(Invoke(engine, new object[] { idx, item }));
        }
        public static string COMGetDocLinePseuodoDataString(object engine, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { idx, item }));
        }
        public static int COMGetDocPseuodoDataInt(object engine, int idx, int item) { return As<int>(Invoke(engine, new object[] { idx, item })); }
        public static string COMGetDocPseuodoDataString(object engine, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { idx, item }));
        }
        /// <summary>
        /// Only an item code is sent, with no index. The Int and String pair for document data
        /// share this shape and differ in reply conversion only.
        /// </summary>
        public static int COMGetDocumentDataInt(object engine, int item) { return As<int>(Invoke(engine, new object[] { item })); }
        public static string COMGetDocumentDataString(object engine, int item) { return As<string>(Invoke(engine, new object[] { item })); }
        public static int COMGetDocumentLineHeaders(object engine, ref Array ptv_results)
        {
            // The single slot is by reference: the array passed in is replaced by the array the
            // engine leaves there. The method result is converted to int separately. A null reply
            // in the slot leaves ptv_results null.
            object[] a = { ptv_results };
            object r = Invoke(engine, a, "r");
            ptv_results = As<Array>(a[0]);
            return As<int>(r);
        }
        public static bool COMGetExtractAnchorData(object engine, int comextridx, ref string textsection,
            ref int xoffset, ref int yoffset)
        {
            // Pattern "-rrr": the extract index goes by value, and text section, x offset and y
            // offset come back by reference. The boolean reply is the method result, with a
            // missing reply giving false.
            object[] a = { comextridx, textsection, xoffset, yoffset };
            object r = Invoke(engine, a, "-rrr");
            textsection = As<string>(a[1]); xoffset = As<int>(a[2]); yoffset = As<int>(a[3]);
            return As<bool>(r);
        }
        public static int COMGetExtractInt(object engine, int idx, int item) { return As<int>(Invoke(engine, new object[] { idx, item })); }
        public static string COMGetExtractString(object engine, int idx, int item) { return As<string>(Invoke(engine, new object[] { idx, item })); }
        public static bool COMGetExtractZoneData(object engine, int comextridx, ref string loczoneleft,
            ref string loczonetop, ref string loczonewidth, ref string loczoneheight)
        {
            // Pattern "-rrrr": the four zone values travel as strings, not numbers, both in and
            // out. COMSetExtractZoneData sends the same four strings by value.
            object[] a = { comextridx, loczoneleft, loczonetop, loczonewidth, loczoneheight };
            object r = Invoke(engine, a, "-rrrr");
            loczoneleft = As<string>(a[1]); loczonetop = As<string>(a[2]); loczonewidth = As<string>(a[3]);
            loczoneheight = As<string>(a[4]);
            return As<bool>(r);
        }
        /// <summary>
        /// Field getters take the profile index first, then the field index, then the item code.
        /// COMGetNumFields gives the count for that profile.
        /// </summary>
        public static int COMGetFieldDataInt(object engine, int profileidx, int idx, int item)
        {
            return As<int>(Invoke(engine, new object[] { profileidx, idx, item }));
        }
        public static string COMGetFieldDataString(object engine, int profileidx, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { profileidx, idx, item }));
        }
        public static void COMGetLineDataCondition(object engine, int loopcnt, ref string name,
            ref string operation, ref string arg4)
        {
            // Pattern "-rrr": loopcnt picks which condition to read, and name, operation and arg4
            // are overwritten with the engine's values. The end and repeat condition getters below
            // use the identical layout.
            object[] a = { loopcnt, name, operation, arg4 };
            object r = Invoke(engine, a, "-rrr");
            name = As<string>(a[1]); operation = As<string>(a[2]); arg4 = As<string>(a[3]);
        }
        public static void COMGetLineDataEndCondition(object engine, int loopcnt, ref string name,
            ref string operation, ref string arg4)
        {
            object[] a = { loopcnt, name, operation, arg4 };
            object r = Invoke(engine, a, "-rrr");
            name = As<string>(a[1]); operation = As<string>(a[2]); arg4 = As<string>(a[3]);
        }
        /// <summary>
        /// Line data root values are addressed by an index and an item code, like the pseudo
        /// getters above.
        /// </summary>
        public static int COMGetLineDataRootInt(object engine, int idx, int item) { return As<int>(Invoke(engine, new object[] { idx, item })); }
        public static string COMGetLineDataRootString(object engine, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { idx, item }));
        }
        public static void COMGetLineDataRptCondition(object engine, int loopcnt, ref string name,
            ref string operation, ref string arg4)
        {
            object[] a = { loopcnt, name, operation, arg4 };
            object r = Invoke(engine, a, "-rrr");
            name = As<string>(a[1]); operation = As<string>(a[2]); arg4 = As<string>(a[3]);
        }
        public static void COMGetLineDataRuleData(object engine, int loopcnt, ref string propagatefrom,
            ref string propagateto, ref string propagaterows)
        {
            object[] a = { loopcnt, propagatefrom, propagateto, propagaterows };
            // Reads back one rule's from, to and rows strings into the ref parameters, in the
            // order COMAddLineDataRuleData sends them.
            object r = Invoke(engine, a, "-rrr");
            propagatefrom = As<string>(a[1]); propagateto = As<string>(a[2]); propagaterows = As<string>(a[3]);
        }
        public static void COMGetLineEntryRow(object engine, ref Array arrlineentryname,
            ref Array arrlineentryvalue, ref Array arrlineentrystatus, ref Array arrlineentrystatusmessage,
            ref Array arrlineentryleft, ref Array arrlineentrytop, ref Array arrlineentrywidth,
            ref Array arrlineentryheight, ref Array arrlineentryextra, ref Array arrlineentrytype,
            ref Array arrlineentryoptionminindex, ref Array arrlineentryoptionmaxindex,
            ref Array arroptionkeyname, ref Array arroptionvalue, ref Array arrstatus,
            ref Array arrstatusmessage, ref Array arrlocation, ref Array arrleft, ref Array arrtop,
            ref Array arrwidth, ref Array arrheight)
        {
            // Twenty-one arrays travel by reference, a[0] to a[20], each read back as Array.
            // Adding or removing an array means changing the args list, the byref pattern and the
            // read-back index together, or later slots shift onto the wrong parameters.
            object[] a = { arrlineentryname, arrlineentryvalue, arrlineentrystatus, arrlineentrystatusmessage,
                arrlineentryleft, arrlineentrytop, arrlineentrywidth, arrlineentryheight, arrlineentryextra,
                arrlineentrytype, arrlineentryoptionminindex, arrlineentryoptionmaxindex, arroptionkeyname,
                arroptionvalue, arrstatus, arrstatusmessage, arrlocation, arrleft, arrtop, arrwidth,
                arrheight };
            object r = Invoke(engine, a, "rrrrrrrrrrrrrrrrrrrrr");
            arrlineentryname = As<Array>(a[0]); arrlineentryvalue = As<Array>(a[1]);
            arrlineentrystatus = As<Array>(a[2]); arrlineentrystatusmessage = As<Array>(a[3]);
            arrlineentryleft = As<Array>(a[4]); arrlineentrytop = As<Array>(a[5]);
            arrlineentrywidth = As<Array>(a[6]); arrlineentryheight = As<Array>(a[7]);
            arrlineentryextra = As<Array>(a[8]); arrlineentrytype = As<Array>(a[9]);
            arrlineentryoptionminindex = As<Array>(a[10]); arrlineentryoptionmaxindex = As<Array>(a[11]);
            arroptionkeyname = As<Array>(a[12]); arroptionvalue = As<Array>(a[13]);
            arrstatus = As<Array>(a[14]); arrstatusmessage = As<Array>(a[15]); arrlocation = As<Array>(a[16]);
            arrleft = As<Array>(a[17]); arrtop = As<Array>(a[18]); arrwidth = As<Array>(a[19]);
            arrheight = As<Array>(a[20]);
        }
        /// <summary>
        /// Line headers are profile-scoped: profile index, header index, then item code.
        /// </summary>
        public static int COMGetLineHeaderInt(object engine, int profileidx, int idx, int item)
        {
            return As<int>(Invoke(engine, new object[] { profileidx, idx, item }));
        }
        public static string COMGetLineHeaderString(object engine, int profileidx, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { profileidx, idx, item }));
        }
        public static int COMGetLineItemDataInt(object engine, int idx, int idx2, int item)
        {
            return As<int>(Invoke(engine, new object[] { idx, idx2, item }));
        }
        public static string COMGetLineItemDataString(object engine, int idx, int idx2, int item)
        {
            return As<string>(Invoke(engine, new object[] { idx, idx2, item }));
        }
        public static void COMGetLineItemOptionData(object engine, int rowidx, int colidx, int ncollineidx,
            ref string name, ref string arg5)
        {
            // Pattern "---rr": row, column and line index go by value, and name and arg5 come back
            // by reference.
            object[] a = { rowidx, colidx, ncollineidx, name, arg5 };
            object r = Invoke(engine, a, "---rr");
            name = As<string>(a[3]); arg5 = As<string>(a[4]);
        }
        public static void COMGetLineRows(object engine, ref Array arrlinename, ref Array arrlinevalue,
            ref Array arrlinestatus, ref Array arrlinestatusmessage, ref Array arrlineleft,
            ref Array arrlinetop, ref Array arrlinewidth, ref Array arrlineheight, ref Array arrlineextra,
            ref Array arrlinetype, ref Array arrlineoptionminindex, ref Array arrlineoptionmaxindex,
            ref Array arroptionkeyname, ref Array arroptionvalue, ref Array arrstatus,
            ref Array arrstatusmessage, ref Array arrlocation, ref Array arrleft, ref Array arrtop,
            ref Array arrwidth, ref Array arrheight)
        {
            // Same twenty-one by-reference layout as COMGetLineEntryRow, with line arrays in the
            // first twelve slots and option, status and position arrays after them.
            object[] a = { arrlinename, arrlinevalue, arrlinestatus, arrlinestatusmessage, arrlineleft,
                arrlinetop, arrlinewidth, arrlineheight, arrlineextra, arrlinetype, arrlineoptionminindex,
                arrlineoptionmaxindex, arroptionkeyname, arroptionvalue, arrstatus, arrstatusmessage,
                arrlocation, arrleft, arrtop, arrwidth, arrheight };
            object r = Invoke(engine, a, "rrrrrrrrrrrrrrrrrrrrr");
            arrlinename = As<Array>(a[0]); arrlinevalue = As<Array>(a[1]); arrlinestatus = As<Array>(a[2]);
            arrlinestatusmessage = As<Array>(a[3]); arrlineleft = As<Array>(a[4]); arrlinetop = As<Array>(a[5]);
            arrlinewidth = As<Array>(a[6]); arrlineheight = As<Array>(a[7]); arrlineextra = As<Array>(a[8]);
            arrlinetype = As<Array>(a[9]); arrlineoptionminindex = As<Array>(a[10]);
            arrlineoptionmaxindex = As<Array>(a[11]); arroptionkeyname = As<Array>(a[12]);
            arroptionvalue = As<Array>(a[13]); arrstatus = As<Array>(a[14]);
            arrstatusmessage = As<Array>(a[15]); arrlocation = As<Array>(a[16]); arrleft = As<Array>(a[17]);
            arrtop = As<Array>(a[18]); arrwidth = As<Array>(a[19]); arrheight = As<Array>(a[20]);
        }
        /// <summary>
        /// The count getters below convert their reply through As&lt;int&gt;, so a null or DBNull
        /// reply reads as 0. Some take a profile index, others nothing.
        /// </summary>
        public static int COMGetNumCandidateGroups(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumDbcStates(object engine, int profileidx) { return As<int>(Invoke(engine, new object[] { profileidx })); }
        /// <summary>
        /// Despite returning a string, this takes a profile index and an item index and returns the
        /// engine's value at that position as text. COMGetNumDeleteReasons gives the count.
        /// </summary>
        public static string COMGetNumDeleteReason(object engine, int profileidx, int idx)
        {
            return As<string>(Invoke(engine, new object[] { profileidx, idx }));
        }
        public static int COMGetNumDeleteReasons(object engine, int profileidx) { return As<int>(Invoke(engine, new object[] { profileidx })); }
        public static int COMGetNumDocDocEndMarks(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumDocLinePseudos(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumDocPseudos(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumExtractions(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumFields(object engine, int profileidx) { return As<int>(Invoke(engine, new object[] { profileidx })); }
        public static int COMGetNumGroupCandidates(object engine, int idx) { return As<int>(Invoke(engine, new object[] { idx })); }
        public static int COMGetNumLineDataConditions(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumLineDataEndConditions(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumLineDataRptConditions(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumLineDataRules(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumLineHeaders(object engine, int profileidx) { return As<int>(Invoke(engine, new object[] { profileidx })); }
        public static int COMGetNumLineItemOptionItems(object engine, int idx, int idx2)
        {
            return As<int>(Invoke(engine, new object[] { idx, idx2 }));
        }
        /// <summary>
        /// Same shape as COMGetNumDeleteReason, for on-hold reasons: profile index, then index,
        /// with the reply as text.
        /// </summary>
        public static string COMGetNumOnHoldReason(object engine, int profileidx, int idx)
        {
            return As<string>(Invoke(engine, new object[] { profileidx, idx }));
        }
        public static int COMGetNumOnHoldReasons(object engine, int profileidx) { return As<int>(Invoke(engine, new object[] { profileidx })); }
        public static int COMGetNumPages(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumProfiles(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumPseudoFields(object engine, int profileidx) { return As<int>(Invoke(engine, new object[] { profileidx })); }
        public static int COMGetNumTableExtractColumns(object engine, int idx) { return As<int>(Invoke(engine, new object[] { idx })); }
        public static int COMGetNumTableExtractions(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumTagOptionItems(object engine, int idx) { return As<int>(Invoke(engine, new object[] { idx })); }
        public static int COMGetNumTags(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumTemplateDocEndMarks(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumTemplatePseudos(object engine) { return As<int>(Invoke(engine, new object[0])); }
        public static int COMGetNumUsers(object engine, int profileidx) { return As<int>(Invoke(engine, new object[] { profileidx })); }
        public static bool COMGetPageData(object engine, int page, ref string frontname, ref int frontpos,
            ref int frontrotation, ref string backname, ref int backpos, ref int backrotation)
        {
            // Pattern "-rrrrrr": the page number goes by value. The front name, position and
            // rotation come back in slots 1 to 3, and the back ones in slots 4 to 6, with a
            // boolean result.
            object[] a = { page, frontname, frontpos, frontrotation, backname, backpos, backrotation };
            object r = Invoke(engine, a, "-rrrrrr");
            frontname = As<string>(a[1]); frontpos = As<int>(a[2]); frontrotation = As<int>(a[3]);
            backname = As<string>(a[4]); backpos = As<int>(a[5]); backrotation = As<int>(a[6]);
            return As<bool>(r);
        }
        /// <summary>
        /// Profile data is addressed by profile index and item code. The Int and String variants
        /// differ only in reply conversion.
        /// </summary>
        public static int COMGetProfileDataInt(object engine, int profileidx, int item)
        {
            return As<int>(Invoke(engine, new object[] { profileidx, item }));
        }
        public static string COMGetProfileDataString(object engine, int profileidx, int item)
        {
            return As<string>(Invoke(engine, new object[] { profileidx, item }));
        }
        public static int COMGetPseudoFieldDataInt(object engine, int profileidx, int idx, int item)
        {
            return As<int>(Invoke(engine, new object[] { profileidx, idx, item }));
        }
        public static string COMGetPseudoFieldDataString(object engine, int profileidx, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { profileidx, idx, item }));
        }
        /// <summary>
        /// Queue entry data is read by item code alone. The Date variant turns a null or DBNull
        /// reply into DateTime.MinValue, and the Bool variant turns it into false.
        /// </summary>
        public static bool COMGetQueueEntryDataBool(object engine, int item) { return As<bool>(Invoke(engine, new object[] { item })); }
        public static DateTime COMGetQueueEntryDataDate(object engine, int item) { return As<DateTime>(Invoke(engine, new object[] { item })); }
        public static int COMGetQueueEntryDataInt(object engine, int item) { return As<int>(Invoke(engine, new object[] { item })); }
        public static string COMGetQueueEntryDataString(object engine, int item) { return As<string>(Invoke(engine, new object[] { item })); }
        public static bool COMGetTableExtractAnchorData(object engine, int ComTableExtractIdx, int anchoridx,
            ref string name, ref int xoffset, ref int yoffset)
        {
            // Pattern "--rrr": table extract index and anchor index by value; name and x, y
            // offsets by reference, and a boolean result.
            object[] a = { ComTableExtractIdx, anchoridx, name, xoffset, yoffset };
            object r = Invoke(engine, a, "--rrr");
            name = As<string>(a[2]); xoffset = As<int>(a[3]); yoffset = As<int>(a[4]);
            return As<bool>(r);
        }
        public static void COMGetTableExtractColumn(object engine, int ComTableExtractIdx, int colidx,
            ref string name, ref int left, ref int width)
        {
            // Same "--rrr" layout for a column: name, left and width come back, with no result
            // value.
            object[] a = { ComTableExtractIdx, colidx, name, left, width };
            object r = Invoke(engine, a, "--rrr");
            name = As<string>(a[2]); left = As<int>(a[3]); width = As<int>(a[4]);
        }
        /// <summary>
        /// Table extract and tag data are addressed by index and item code. Only the tag data has a
        /// string variant here.
        /// </summary>
        public static int COMGetTableExtractInt(object engine, int idx, int item) { return As<int>(Invoke(engine, new object[] { idx, item })); }
        public static int COMGetTagDataInt(object engine, int idx, int item) { return As<int>(Invoke(engine, new object[] { idx, item })); }
        public static string COMGetTagDataString(object engine, int idx, int item) { return As<string>(Invoke(engine, new object[] { idx, item })); }
        public static void COMGetTagOptionItemData(object engine, int num, int i, ref string ptv_name,
            ref string ptv_value)
        {
            // Pattern "--rr": the tag number and option index go by value, and name and value come
            // back by reference.
            object[] a = { num, i, ptv_name, ptv_value };
            object r = Invoke(engine, a, "--rr");
            ptv_name = As<string>(a[2]); ptv_value = As<string>(a[3]);
        }
        /// <summary>
        /// Template data takes only an item code, with no index.
        /// </summary>
        public static int COMGetTemplateDataInt(object engine, int item) { return As<int>(Invoke(engine, new object[] { item })); }
        public static string COMGetTemplateDataString(object engine, int item) { return As<string>(Invoke(engine, new object[] { item })); }
        public static void COMGetTemplateDocEndMarks(object engine, int loopcnt, ref string name,
            ref int xoffset, ref int yoffset)
        {
            // Pattern "-rrr": one end mark's name and offsets, in the order
            // COMAddTemplateDocEndMark sends them.
            object[] a = { loopcnt, name, xoffset, yoffset };
            object r = Invoke(engine, a, "-rrr");
            name = As<string>(a[1]); xoffset = As<int>(a[2]); yoffset = As<int>(a[3]);
        }
        /// <summary>
        /// Template pseudos are addressed by index and item code, like the document pseudos.
        /// </summary>
        public static int COMGetTemplatePseudoInt(object engine, int idx, int item) { return As<int>(Invoke(engine, new object[] { idx, item })); }
        public static string COMGetTemplatePseudoString(object engine, int idx, int item)
        {
            return As<string>(Invoke(engine, new object[] { idx, item }));
        }
        public static bool COMGetTemplatePseudoZoneData(object engine, int pseudocomidx, ref string loczoneleft,
            ref string loczonetop, ref string loczonewidth, ref string loczoneheight)
        {
            // Pattern "-rrrr", matching COMGetExtractZoneData: the four zone values are strings in
            // both directions.
            object[] a = { pseudocomidx, loczoneleft, loczonetop, loczonewidth, loczoneheight };
            object r = Invoke(engine, a, "-rrrr");
            loczoneleft = As<string>(a[1]); loczonetop = As<string>(a[2]); loczonewidth = As<string>(a[3]);
            loczoneheight = As<string>(a[4]);
            return As<bool>(r);
        }
        public static string COMGetUser(object engine, int idx, int profileidx)
        {
            // The order here is index, then profile index, the reverse of the other profile-scoped
            // getters. A caller must pass them in this order.
            return As<string>(Invoke(engine, new object[] { idx, profileidx }));
        }
        /// <summary>
        /// Argumentless Init calls, sending nothing and returning nothing. Only the table extract
        /// column and tag option item versions take an index.
        /// </summary>
        public static void COMInitDocDocEndMarks(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitDocLinePseudos(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitDocPseudos(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitExtractions(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitLineData(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitLineDataConditions(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitLineDataEndConditions(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitLineDataRptConditions(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitLineDataRules(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitTableExtractColumns(object engine, int idx) { Invoke(engine, new object[] { idx }); }
        public static void COMInitTableExtractions(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitTagOptionItems(object engine, int idx) { Invoke(engine, new object[] { idx }); }
        public static void COMInitTemplateDocEndMarks(object engine) { Invoke(engine, new object[0]); }
        public static void COMInitTemplatePseudos(object engine) { Invoke(engine, new object[0]); }
        /// <summary>
        /// Setters mirror the getters: the same index arguments, then the item code, then the
        /// value, all by value and with nothing read back.
        /// </summary>
        public static void COMSetDocDocEndMarkDataInt(object engine, int idx, int item, int value)
        {
            Invoke(engine, new object[] { idx, item, value });
        }
        public static void COMSetDocDocEndMarkDataString(object engine, int idx, int item, string value)
        {
            Invoke(engine, new object[] { idx, item, value });
        }
        public static void COMSetDocLinePseuodoDataInt(object engine, int idx, int item, int value)
        {
            Invoke(engine, new object[] { idx, item, value });
        }
        public static void COMSetDocLinePseuodoDataString(object engine, int idx, int item, string value)
        {
            Invoke(engine, new object[] { idx, item, value });
        }
        public static void COMSetDocPseuodoDataInt(object engine, int idx, int item, int value) { Invoke(engine, new object[] { idx, item, value }); }
        public static void COMSetDocPseuodoDataString(object engine, int idx, int item, string value)
        {
            Invoke(engine, new object[] { idx, item, value });
        }
        public static void COMSetDocumentDataInt(object engine, int item, int value) { Invoke(engine, new object[] { item, value }); }
        public static void COMSetDocumentDataString(object engine, int item, string value) { Invoke(engine, new object[] { item, value }); }
        /// <summary>
        /// The string array is wrapped in an object array, so it travels as one argument. Passed
        /// alone as args, its elements would each become a separate argument.
        /// </summary>
        public static void COMSetDocumentLineHeaders(object engine, string[] lineheadersdata) { Invoke(engine, new object[] { lineheadersdata }); }
        public static void COMSetExtractAnchorData(object engine, int comextridx, string arg2, int arg3,
            int arg4)
        {
            // Sends the anchor fields by value in the order COMGetExtractAnchorData returns them:
            // text section, x offset, y offset.
            Invoke(engine, new object[] { comextridx, arg2, arg3, arg4 });
        }
        public static void COMSetExtractInt(object engine, int idx, int item, int value) { Invoke(engine, new object[] { idx, item, value }); }
        public static void COMSetExtractString(object engine, int idx, int item, string value) { Invoke(engine, new object[] { idx, item, value }); }
        public static void COMSetExtractZoneData(object engine, int comextridx, string arg2, string arg3,
            string arg4, string arg5)
        {
            Invoke(engine, new object[] { comextridx, arg2, arg3, arg4, arg5 });
        }
        public static void COMSetLineDataRootInt(object engine, int idx, int item, int value) { Invoke(engine, new object[] { idx, item, value }); }
        public static void COMSetLineDataRootString(object engine, int idx, int item, string value)
        {
            Invoke(engine, new object[] { idx, item, value });
        }
        /// <summary>
        /// Line items take two indexes before the item code, matching COMGetLineItemDataInt and
        /// COMGetLineItemDataString.
        /// </summary>
        public static void COMSetLineItemDataInt(object engine, int idx, int idx2, int item, int value)
        {
            Invoke(engine, new object[] { idx, idx2, item, value });
        }
        public static void COMSetLineItemDataString(object engine, int idx, int idx2, int item, string value)
        {
            Invoke(engine, new object[] { idx, idx2, item, value });
        }
        public static void COMSetLineRows(object engine, ref Array arrcellnames, ref Array arrcellvalues,
            ref Array arrstring1, ref Array arrcellstatushelps, ref Array arrstates, ref Array arrstatemessages,
            ref Array arrrowlocations, ref Array arrrowlefts, ref Array arrrowtops, ref Array arrrowwidths,
            ref Array arrrowheights)
        {
            // Even though it is a setter, all eleven arrays go by reference and are read back. Any
            // array the engine changes or clears is what the caller holds afterwards.
            object[] a = { arrcellnames, arrcellvalues, arrstring1, arrcellstatushelps, arrstates,
                arrstatemessages, arrrowlocations, arrrowlefts, arrrowtops, arrrowwidths, arrrowheights };
            object r = Invoke(engine, a, "rrrrrrrrrrr");
            arrcellnames = As<Array>(a[0]); arrcellvalues = As<Array>(a[1]); arrstring1 = As<Array>(a[2]);
            arrcellstatushelps = As<Array>(a[3]); arrstates = As<Array>(a[4]);
            arrstatemessages = As<Array>(a[5]); arrrowlocations = As<Array>(a[6]);
            arrrowlefts = As<Array>(a[7]); arrrowtops = As<Array>(a[8]); arrrowwidths = As<Array>(a[9]);
            arrrowheights = As<Array>(a[10]);
        }
        /// <summary>
        /// Queue entry setters take an item code and a value by value, one for each type the
        /// getters return, except dates.
        /// </summary>
        public static void COMSetQueueEntryDataBool(object engine, int item, bool value) { Invoke(engine, new object[] { item, value }); }
        public static void COMSetQueueEntryDataInt(object engine, int item, int value) { Invoke(engine, new object[] { item, value }); }
        public static void COMSetQueueEntryDataString(object engine, int item, string value) { Invoke(engine, new object[] { item, value }); }
        public static void COMSetTableExtractAnchorData(object engine, int ComTableExtractIdx, int arg2,
            string arg3, int arg4, int arg5)
        {
            // The argument order is index, anchor index, name, x offset, y offset, the same order
            // COMGetTableExtractAnchorData uses.
            Invoke(engine, new object[] { ComTableExtractIdx, arg2, arg3, arg4, arg5 });
        }
        public static void COMSetTableExtractInt(object engine, int idx, int item, int value) { Invoke(engine, new object[] { idx, item, value }); }
        public static void COMSetTagDataInt(object engine, int idx, int item, int value) { Invoke(engine, new object[] { idx, item, value }); }
        public static void COMSetTagDataString(object engine, int idx, int item, string value) { Invoke(engine, new object[] { idx, item, value }); }
        public static void COMSetTemplateDataInt(object engine, int item, int value) { Invoke(engine, new object[] { item, value }); }
        public static void COMSetTemplateDataString(object engine, int item, string value) { Invoke(engine, new object[] { item, value }); }
        public static void COMSetTemplatePseudoInt(object engine, int idx, int item, int value) { Invoke(engine, new object[] { idx, item, value }); }
        public static void COMSetTemplatePseudoString(object engine, int idx, int item, string value)
        {
            Invoke(engine, new object[] { idx, item, value });
        }
        /// <summary>
        /// Sends the four zone strings by value for the pseudo at pseudocnt.
        /// </summary>
        public static void COMSetTemplatePseudoZoneData(object engine, int pseudocnt, string arg2, string arg3,
            string arg4, string arg5)
        {
            Invoke(engine, new object[] { pseudocnt, arg2, arg3, arg4, arg5 });
        }
        public static bool dbcsAddQueueEntry(object engine, ref int docid, ref string scannerprofile,
            ref string dbcprofile, ref int pagecount, ref string tags, ref string strerrmsg)
        {
            // All six slots go by reference, docid included, so the engine can write back an id
            // and a message. strerrmsg carries its error text, and the boolean reply is the
            // result.
            object[] a = { docid, scannerprofile, dbcprofile, pagecount, tags, strerrmsg };
            object r = Invoke(engine, a, "rrrrrr");
            docid = As<int>(a[0]); scannerprofile = As<string>(a[1]); dbcprofile = As<string>(a[2]);
            pagecount = As<int>(a[3]); tags = As<string>(a[4]); strerrmsg = As<string>(a[5]);
            return As<bool>(r);
        }
        public static bool dbcsAddQueueEntryEx(object engine, ref int docid, ref string scannerprofile,
            ref string dbcprofile, ref int pagecount, ref string tags, ref int priority, ref int dbtype,
            ref string password, ref string strerrmsg)
        {
            // Same as dbcsAddQueueEntry, with priority, database type and password inserted before
            // strerrmsg, which stays last. Nine slots, all by reference.
            object[] a = { docid, scannerprofile, dbcprofile, pagecount, tags, priority, dbtype, password,
                strerrmsg };
            object r = Invoke(engine, a, "rrrrrrrrr");
            docid = As<int>(a[0]); scannerprofile = As<string>(a[1]); dbcprofile = As<string>(a[2]);
            pagecount = As<int>(a[3]); tags = As<string>(a[4]); priority = As<int>(a[5]);
            dbtype = As<int>(a[6]); password = As<string>(a[7]); strerrmsg = As<string>(a[8]);
            return As<bool>(r);
        }
        public static bool dbcsAllocateQueueID(object engine, ref int docid, ref string strerrmsg)
        {
            // Two by-reference slots: the id the engine gives back lands in docid, and any message
            // in strerrmsg.
            object[] a = { docid, strerrmsg };
            object r = Invoke(engine, a, "rr");
            docid = As<int>(a[0]); strerrmsg = As<string>(a[1]);
            return As<bool>(r);
        }
        public static void dbcsAuditTemplateDelete(object engine) { Invoke(engine, new object[0]); }
        public static void dbcsCandidatesSearch(object engine) { Invoke(engine, new object[0]); }
        public static bool dbcsChangeStateOfDocument(object engine, ref int ndocid, ref int nslot,
            ref int newstate, ref Array lockedoutdata, ref string lockedoutmsg)
        {
            // Five by-reference slots. Besides the id, slot and state, the engine can return an
            // array and a message in lockedoutdata and lockedoutmsg.
            object[] a = { ndocid, nslot, newstate, lockedoutdata, lockedoutmsg };
            object r = Invoke(engine, a, "rrrrr");
            ndocid = As<int>(a[0]); nslot = As<int>(a[1]); newstate = As<int>(a[2]);
            lockedoutdata = As<Array>(a[3]); lockedoutmsg = As<string>(a[4]);
            return As<bool>(r);
        }
        public static bool dbcsCloseDocument(object engine, ref string strcloseerrmsg)
        {
            // The wrappers from here to dbcsValidateDocument that take only strerrmsg pass it as a
            // single by-reference slot and return the engine's reply as a boolean.
            object[] a = { strcloseerrmsg };
            object r = Invoke(engine, a, "r");
            strcloseerrmsg = As<string>(a[0]);
            return As<bool>(r);
        }
        public static void dbcsCloseSession(object engine) { Invoke(engine, new object[0]); }
        public static bool dbcsDbFormValidationScript(object engine, ref string strerrmsg)
        {
            object[] a = { strerrmsg };
            object r = Invoke(engine, a, "r");
            strerrmsg = As<string>(a[0]);
            return As<bool>(r);
        }
        public static bool dbcsDeleteDocument(object engine, ref int nval, ref string strdeleteerrmsg)
        {
            // nval and the message both go by reference, with a boolean result.
            object[] a = { nval, strdeleteerrmsg };
            object r = Invoke(engine, a, "rr");
            nval = As<int>(a[0]); strdeleteerrmsg = As<string>(a[1]);
            return As<bool>(r);
        }
        public static bool dbcsDeleteDocumentProcess(object engine, ref int docid, ref int state,
            ref string message, ref Array lockedoutdata, ref string strerrmsg, ref int dbcstate,
            ref int nstatus, ref string strstatus)
        {
            // Eight by-reference slots in the order id, state, message, lockedoutdata, error text,
            // dbcstate, status, status text.
            object[] a = { docid, state, message, lockedoutdata, strerrmsg, dbcstate, nstatus, strstatus };
            object r = Invoke(engine, a, "rrrrrrrr");
            docid = As<int>(a[0]); state = As<int>(a[1]); message = As<string>(a[2]);
            lockedoutdata = As<Array>(a[3]); strerrmsg = As<string>(a[4]); dbcstate = As<int>(a[5]);
            nstatus = As<int>(a[6]); strstatus = As<string>(a[7]);
            return As<bool>(r);
        }
        public static bool dbcsDeleteUnlockedDocument(object engine, ref string message, ref string strerrmsg,
            ref int deletestatus, ref string deletestatusmsg)
        {
            // Four by-reference slots. The delete status comes back as an int and its message as a
            // string.
            object[] a = { message, strerrmsg, deletestatus, deletestatusmsg };
            object r = Invoke(engine, a, "rrrr");
            message = As<string>(a[0]); strerrmsg = As<string>(a[1]); deletestatus = As<int>(a[2]);
            deletestatusmsg = As<string>(a[3]);
            return As<bool>(r);
        }
        public static bool dbcsDocumentStatusInitialize(object engine, ref string strerrmsg)
        {
            object[] a = { strerrmsg };
            object r = Invoke(engine, a, "r");
            strerrmsg = As<string>(a[0]);
            return As<bool>(r);
        }
        public static bool dbcsExportPost(object engine, ref int docid, ref int slot, ref Array lockedoutdata,
            ref string strerrmsg)
        {
            // This overload and the next both reach the engine member dbcsExportPost, with four
            // and six arguments respectively. The engine member must accept whichever count is
            // used.
            object[] a = { docid, slot, lockedoutdata, strerrmsg };
            object r = Invoke(engine, a, "rrrr");
            docid = As<int>(a[0]); slot = As<int>(a[1]); lockedoutdata = As<Array>(a[2]);
            strerrmsg = As<string>(a[3]);
            return As<bool>(r);
        }
        public static bool dbcsExportPost(object engine, ref int docid, ref int dbcstate, ref int nstatus,
            ref string strstatus, ref Array lockedoutdata, ref string strerrmsg)
        {
            // Six-argument form: dbcstate and a status number and text replace the slot argument
            // of the four-argument form.
            object[] a = { docid, dbcstate, nstatus, strstatus, lockedoutdata, strerrmsg };
            object r = Invoke(engine, a, "rrrrrr");
            docid = As<int>(a[0]); dbcstate = As<int>(a[1]); nstatus = As<int>(a[2]);
            strstatus = As<string>(a[3]); lockedoutdata = As<Array>(a[4]); strerrmsg = As<string>(a[5]);
            return As<bool>(r);
        }
        public static bool dbcsExtractData(object engine, ref int datalocation, ref int iDataType, ref int left,
            ref int top, ref int width, ref int height, ref int iceptleft, ref int icepttop, ref int iceptwidth,
            ref int iceptheight, ref string arg11, ref string strerrmsg)
        {
            // Twelve by-reference slots. The location, data type and a left, top, width and height
            // box come first, then a second box in slots 6 to 9, the arg11 string in slot 10 and
            // the error text in slot 11.
            object[] a = { datalocation, iDataType, left, top, width, height, iceptleft, icepttop, iceptwidth,
                iceptheight, arg11, strerrmsg };
            object r = Invoke(engine, a, "rrrrrrrrrrrr");
            datalocation = As<int>(a[0]); iDataType = As<int>(a[1]); left = As<int>(a[2]); top = As<int>(a[3]);
            width = As<int>(a[4]); height = As<int>(a[5]); iceptleft = As<int>(a[6]); icepttop = As<int>(a[7]);
            iceptwidth = As<int>(a[8]); iceptheight = As<int>(a[9]); arg11 = As<string>(a[10]);
            strerrmsg = As<string>(a[11]);
            return As<bool>(r);
        }
        public static bool dbcsExtractDocumentTags(object engine, ref string fieldname, ref bool validate,
            ref bool reset, ref string strerrmsg)
        {
            // The field name and both flags go by reference, so the engine can change validate and
            // reset as well as read them.
            object[] a = { fieldname, validate, reset, strerrmsg };
            object r = Invoke(engine, a, "rrrr");
            fieldname = As<string>(a[0]); validate = As<bool>(a[1]); reset = As<bool>(a[2]);
            strerrmsg = As<string>(a[3]);
            return As<bool>(r);
        }
        public static bool dbcsExtractOCRRegionsLineLevel(object engine, ref bool breextractrequired,
            ref string strerrmsg)
        {
            object[] a = { breextractrequired, strerrmsg };
            // The flag comes back by reference alongside the error text, and the boolean reply is
            // the result.
            object r = Invoke(engine, a, "rr");
            breextractrequired = As<bool>(a[0]); strerrmsg = As<string>(a[1]);
            return As<bool>(r);
        }
        public static bool dbcsExtractPrimaryData(object engine, ref int datalocation, ref int left,
            ref int top, ref int width, ref int height, ref string arg6, ref string strerrmsg)
        {
            // Seven by-reference slots: location, box, the arg6 string, then the error text.
            object[] a = { datalocation, left, top, width, height, arg6, strerrmsg };
            object r = Invoke(engine, a, "rrrrrrr");
            datalocation = As<int>(a[0]); left = As<int>(a[1]); top = As<int>(a[2]); width = As<int>(a[3]);
            height = As<int>(a[4]); arg6 = As<string>(a[5]); strerrmsg = As<string>(a[6]);
            return As<bool>(r);
        }
        public static bool dbcsExtractSecondaryData(object engine, ref int datalocation, ref int x, ref int y,
            ref int width, ref int height, ref string newisid, ref string strerrmsg)
        {
            // Same seven-slot layout as dbcsExtractPrimaryData, with x and y naming the box origin
            // and newisid in slot 5.
            object[] a = { datalocation, x, y, width, height, newisid, strerrmsg };
            object r = Invoke(engine, a, "rrrrrrr");
            datalocation = As<int>(a[0]); x = As<int>(a[1]); y = As<int>(a[2]); width = As<int>(a[3]);
            height = As<int>(a[4]); newisid = As<string>(a[5]); strerrmsg = As<string>(a[6]);
            return As<bool>(r);
        }
        /// <summary>
        /// The reply is returned as text, "" when there is none.
        /// </summary>
        public static string dbcsFileDependances(object engine) { return As<string>(Invoke(engine, new object[0])); }
        public static void dbcsFilterDocument(object engine) { Invoke(engine, new object[0]); }
        public static void dbcsFloatingTextSearch(object engine, ref string caption, ref int datalocation,
            ref int left, ref int top, ref int width, ref int height, ref string strfoundtext,
            ref int ifoundleft, ref int ifoundtop, ref int ifoundwidth, ref int ifoundheight,
            ref string strerrmsg)
        {
            // No result is returned, so the outcome is only in the ref parameters. The found text
            // and its box come back in slots 6 to 10, and the error text in slot 11.
            object[] a = { caption, datalocation, left, top, width, height, strfoundtext, ifoundleft, ifoundtop,
                ifoundwidth, ifoundheight, strerrmsg };
            object r = Invoke(engine, a, "rrrrrrrrrrrr");
            caption = As<string>(a[0]); datalocation = As<int>(a[1]); left = As<int>(a[2]); top = As<int>(a[3]);
            width = As<int>(a[4]); height = As<int>(a[5]); strfoundtext = As<string>(a[6]);
            ifoundleft = As<int>(a[7]); ifoundtop = As<int>(a[8]); ifoundwidth = As<int>(a[9]);
            ifoundheight = As<int>(a[10]); strerrmsg = As<string>(a[11]);
        }
        public static void dbcsGetProfilesDataArrayOut(object engine, ref Array retarr)
        {
            // One by-reference array that the engine's array replaces.
            object[] a = { retarr };
            object r = Invoke(engine, a, "r");
            retarr = As<Array>(a[0]);
        }
        public static bool dbcsGetQueueEntriesAndSlots(object engine, ref VBA.Collection vbqslots,
            ref VBA.Collection vblockedowners, ref VBA.Collection vblockedtimes,
            ref VBA.Collection vbocrrequests, ref string strerrmsg)
        {
            // Four VBA.Collection objects and the error text, all by reference.
            // dbcsGetQueueEntriesAndSlots2 has the same layout with arrays in place of
            // collections.
            object[] a = { vbqslots, vblockedowners, vblockedtimes, vbocrrequests, strerrmsg };
            object r = Invoke(engine, a, "rrrrr");
            vbqslots = As<VBA.Collection>(a[0]); vblockedowners = As<VBA.Collection>(a[1]);
            vblockedtimes = As<VBA.Collection>(a[2]); vbocrrequests = As<VBA.Collection>(a[3]);
            strerrmsg = As<string>(a[4]);
            return As<bool>(r);
        }
        public static bool dbcsGetQueueEntriesAndSlots2(object engine, ref Array qslots, ref Array lockedowners,
            ref Array lockedtimes, ref Array ocrrequests, ref string strerrmsg)
        {
            object[] a = { qslots, lockedowners, lockedtimes, ocrrequests, strerrmsg };
            object r = Invoke(engine, a, "rrrrr");
            qslots = As<Array>(a[0]); lockedowners = As<Array>(a[1]); lockedtimes = As<Array>(a[2]);
            ocrrequests = As<Array>(a[3]); strerrmsg = As<string>(a[4]);
            return As<bool>(r);
        }
        public static bool dbcsGetQueueSlotsArrayOut(object engine, ref int serverversion, ref Array queue,
            ref Array documents, ref Array profiles, ref string strerrmsg)
        {
            // Five by-reference slots, starting with the server version number and followed by the
            // queue, documents and profiles arrays.
            object[] a = { serverversion, queue, documents, profiles, strerrmsg };
            object r = Invoke(engine, a, "rrrrr");
            serverversion = As<int>(a[0]); queue = As<Array>(a[1]); documents = As<Array>(a[2]);
            profiles = As<Array>(a[3]); strerrmsg = As<string>(a[4]);
            return As<bool>(r);
        }
        public static int dbcsGetRejectMessage(object engine, ref int docid, ref string strmsg,
            ref string strerrmsg)
        {
            // Returns the engine's reply as an int, not a boolean, with the message and error text
            // by reference.
            object[] a = { docid, strmsg, strerrmsg };
            object r = Invoke(engine, a, "rrr");
            docid = As<int>(a[0]); strmsg = As<string>(a[1]); strerrmsg = As<string>(a[2]);
            return As<int>(r);
        }
        public static int dbcsLicenseValidation(object engine, ref string licensenumber, ref string companyname,
            ref bool linelevelenabled, ref string strerrmsg)
        {
            // Returns an int. The later versions of this call add pdfsupport, then ocrenabled,
            // before strerrmsg, which stays the last slot in all three.
            object[] a = { licensenumber, companyname, linelevelenabled, strerrmsg };
            object r = Invoke(engine, a, "rrrr");
            licensenumber = As<string>(a[0]); companyname = As<string>(a[1]); linelevelenabled = As<bool>(a[2]);
            strerrmsg = As<string>(a[3]);
            return As<int>(r);
        }
        public static int dbcsLicenseValidation2(object engine, ref string licensenumber,
            ref string companyname, ref bool linelevelenabled, ref bool pdfsupport, ref string strerrmsg)
        {
            object[] a = { licensenumber, companyname, linelevelenabled, pdfsupport, strerrmsg };
            object r = Invoke(engine, a, "rrrrr");
            licensenumber = As<string>(a[0]); companyname = As<string>(a[1]); linelevelenabled = As<bool>(a[2]);
            pdfsupport = As<bool>(a[3]); strerrmsg = As<string>(a[4]);
            return As<int>(r);
        }
        public static int dbcsLicenseValidation3(object engine, ref string licensenumber,
            ref string companyname, ref bool linelevelenabled, ref bool ocrenabled, ref bool pdfsupport,
            ref string strerrmsg)
        {
            object[] a = { licensenumber, companyname, linelevelenabled, ocrenabled, pdfsupport, strerrmsg };
            object r = Invoke(engine, a, "rrrrrr");
            licensenumber = As<string>(a[0]); companyname = As<string>(a[1]); linelevelenabled = As<bool>(a[2]);
            ocrenabled = As<bool>(a[3]); pdfsupport = As<bool>(a[4]); strerrmsg = As<string>(a[5]);
            return As<int>(r);
        }
        public static int dbcsLogin(object engine, ref string username, ref string password, ref int perms,
            ref string strerrmsg)
        {
            // Both credentials and the permission value go by reference. perms receives the
            // engine's value, and the int reply is the result.
            object[] a = { username, password, perms, strerrmsg };
            object r = Invoke(engine, a, "rrrr");
            username = As<string>(a[0]); password = As<string>(a[1]); perms = As<int>(a[2]);
            strerrmsg = As<string>(a[3]);
            return As<int>(r);
        }
        public static bool dbcsManualAccept(object engine, ref bool bonhold, ref string strrejectmsg,
            ref string strerrmsg)
        {
            // The on-hold flag goes by reference, so the engine can change it along with the
            // reject and error messages.
            object[] a = { bonhold, strrejectmsg, strerrmsg };
            object r = Invoke(engine, a, "rrr");
            bonhold = As<bool>(a[0]); strrejectmsg = As<string>(a[1]); strerrmsg = As<string>(a[2]);
            return As<bool>(r);
        }
        public static bool dbcsOnHoldUnlockedDocument(object engine, ref string message, ref string strerrmsg)
        {
            object[] a = { message, strerrmsg };
            object r = Invoke(engine, a, "rr");
            message = As<string>(a[0]); strerrmsg = As<string>(a[1]);
            return As<bool>(r);
        }
        public static bool dbcsOpenDocumentEx(object engine, ref int docid, ref string dbcstatesallowed,
            ref Array lockedoutdata, ref string strerrmsg, ref string strrejectmsg)
        {
            // Five by-reference slots: the id, allowed states, lockedoutdata array, error text and
            // reject text.
            object[] a = { docid, dbcstatesallowed, lockedoutdata, strerrmsg, strrejectmsg };
            object r = Invoke(engine, a, "rrrrr");
            docid = As<int>(a[0]); dbcstatesallowed = As<string>(a[1]); lockedoutdata = As<Array>(a[2]);
            strerrmsg = As<string>(a[3]); strrejectmsg = As<string>(a[4]);
            return As<bool>(r);
        }
        public static int dbcsOpenNextDocument(object engine, ref int docid, ref bool bresetcache,
            ref string specifieddbcstate, ref string dbcstatesallowed, ref string strerrmsg,
            ref string strrejectmsg)
        {
            // Returns an int. The six slots carry the id, a reset-cache flag, the specified and
            // allowed states, and the two messages.
            object[] a = { docid, bresetcache, specifieddbcstate, dbcstatesallowed, strerrmsg, strrejectmsg };
            object r = Invoke(engine, a, "rrrrrr");
            docid = As<int>(a[0]); bresetcache = As<bool>(a[1]); specifieddbcstate = As<string>(a[2]);
            dbcstatesallowed = As<string>(a[3]); strerrmsg = As<string>(a[4]); strrejectmsg = As<string>(a[5]);
            return As<int>(r);
        }
        public static int dbcsOpenNextDocumentFilter(object engine, ref int docid, ref int nfilter,
            ref bool bresetcache, ref string specifieddbcstate, ref string dbcstatesallowed,
            ref string strerrmsg, ref string strrejectmsg)
        {
            // Same as dbcsOpenNextDocument, with nfilter inserted as the second slot.
            object[] a = { docid, nfilter, bresetcache, specifieddbcstate, dbcstatesallowed, strerrmsg,
                strrejectmsg };
            object r = Invoke(engine, a, "rrrrrrr");
            docid = As<int>(a[0]); nfilter = As<int>(a[1]); bresetcache = As<bool>(a[2]);
            specifieddbcstate = As<string>(a[3]); dbcstatesallowed = As<string>(a[4]);
            strerrmsg = As<string>(a[5]); strrejectmsg = As<string>(a[6]);
            return As<int>(r);
        }
        public static bool dbcsPatternSpecificationValid(object engine, ref string pattern)
        {
            // The pattern string goes by reference, so the engine may hand back an altered pattern
            // along with the boolean result.
            object[] a = { pattern };
            object r = Invoke(engine, a, "r");
            pattern = As<string>(a[0]);
            return As<bool>(r);
        }
        public static bool dbcsProcessOCRData(object engine, ref string strerrmsg)
        {
            object[] a = { strerrmsg };
            object r = Invoke(engine, a, "r");
            strerrmsg = As<string>(a[0]);
            return As<bool>(r);
        }
        public static bool dbcsReIdentifyAndExractDocument(object engine, ref int docid,
            ref Array lockedoutdata, ref string strerrmsg)
        {
            // Three by-reference slots: id, lockedoutdata array and error text.
            object[] a = { docid, lockedoutdata, strerrmsg };
            object r = Invoke(engine, a, "rrr");
            docid = As<int>(a[0]); lockedoutdata = As<Array>(a[1]); strerrmsg = As<string>(a[2]);
            return As<bool>(r);
        }
        public static bool dbcsReinstateDocument(object engine, ref int docid, ref int slot, ref string strmsg,
            ref Array lockedoutdata, ref string strerrmsg)
        {
            // Five by-reference slots in the order id, slot, message, lockedoutdata, error text.
            // dbcsRejectDocument uses the identical layout.
            object[] a = { docid, slot, strmsg, lockedoutdata, strerrmsg };
            object r = Invoke(engine, a, "rrrrr");
            docid = As<int>(a[0]); slot = As<int>(a[1]); strmsg = As<string>(a[2]);
            lockedoutdata = As<Array>(a[3]); strerrmsg = As<string>(a[4]);
            return As<bool>(r);
        }
        public static bool dbcsReinstateUnlockedDocument(object engine, ref string strerrmsg)
        {
            object[] a = { strerrmsg };
            object r = Invoke(engine, a, "r");
            strerrmsg = As<string>(a[0]);
            return As<bool>(r);
        }
        public static bool dbcsRejectDocument(object engine, ref int docid, ref int slot, ref string strmsg,
            ref Array lockedoutdata, ref string strerrmsg)
        {
            object[] a = { docid, slot, strmsg, lockedoutdata, strerrmsg };
            object r = Invoke(engine, a, "rrrrr");
            docid = As<int>(a[0]); slot = As<int>(a[1]); strmsg = As<string>(a[2]);
            lockedoutdata = As<Array>(a[3]); strerrmsg = As<string>(a[4]);
            return As<bool>(r);
        }
        public static bool dbcsReprocessDocumentPost(object engine, ref int ndocid, ref int nslot,
            ref string strmsg, ref Array lockedoutdata, ref string strlockedoutmsg)
        {
            // Same five-slot layout as dbcsReinstateDocument, under the engine member of this
            // name.
            object[] a = { ndocid, nslot, strmsg, lockedoutdata, strlockedoutmsg };
            object r = Invoke(engine, a, "rrrrr");
            ndocid = As<int>(a[0]); nslot = As<int>(a[1]); strmsg = As<string>(a[2]);
            lockedoutdata = As<Array>(a[3]); strlockedoutmsg = As<string>(a[4]);
            return As<bool>(r);
        }
        public static bool dbcsResetQueueArrayOut(object engine, ref int serverversion, ref Array queue,
            ref Array documents, ref Array profiles, ref int mode, ref string strerrmsg)
        {
            // The dbcsGetQueueSlotsArrayOut layout with mode inserted before strerrmsg, six slots
            // in all.
            object[] a = { serverversion, queue, documents, profiles, mode, strerrmsg };
            object r = Invoke(engine, a, "rrrrrr");
            serverversion = As<int>(a[0]); queue = As<Array>(a[1]); documents = As<Array>(a[2]);
            profiles = As<Array>(a[3]); mode = As<int>(a[4]); strerrmsg = As<string>(a[5]);
            return As<bool>(r);
        }
        public static bool dbcsRollBackTemplate(object engine, ref string strerrmsg)
        {
            object[] a = { strerrmsg };
            object r = Invoke(engine, a, "r");
            strerrmsg = As<string>(a[0]);
            return As<bool>(r);
        }
        public static bool dbcsSaveTemplate(object engine, ref bool bprimaryenabled, ref bool bsecondaryenabled,
            ref string strerrmsg)
        {
            // Both enable flags go by reference with the error text, and the boolean reply is the
            // result.
            object[] a = { bprimaryenabled, bsecondaryenabled, strerrmsg };
            object r = Invoke(engine, a, "rrr");
            bprimaryenabled = As<bool>(a[0]); bsecondaryenabled = As<bool>(a[1]); strerrmsg = As<string>(a[2]);
            return As<bool>(r);
        }
        public static void dbcsSetAccessLevel(object engine, ref string name, ref int permissions)
        {
            // No result is returned. Name and permissions both go by reference, so permissions may
            // come back changed.
            object[] a = { name, permissions };
            object r = Invoke(engine, a, "rr");
            name = As<string>(a[0]); permissions = As<int>(a[1]);
        }
        /// <summary>
        /// These four setters send one value by value and read nothing back.
        /// </summary>
        public static void dbcsSetClientVersionNumber(object engine, int clientversion) { Invoke(engine, new object[] { clientversion }); }
        public static void dbcsSetEnvironmentName(object engine, string dblienvironment) { Invoke(engine, new object[] { dblienvironment }); }
        public static int dbcsSetFirstAvailableProfile(object engine, ref string name, ref string strerrmsg)
        {
            // Returns the engine's reply as an int. Name and error text go by reference, so name
            // can return the profile the engine chose. dbcsSetProfile has the same layout.
            object[] a = { name, strerrmsg };
            object r = Invoke(engine, a, "rr");
            name = As<string>(a[0]); strerrmsg = As<string>(a[1]);
            return As<int>(r);
        }
        public static void dbcsSetLogLevel(object engine, string loglevel) { Invoke(engine, new object[] { loglevel }); }
        public static int dbcsSetProfile(object engine, ref string name, ref string strerrmsg)
        {
            object[] a = { name, strerrmsg };
            object r = Invoke(engine, a, "rr");
            name = As<string>(a[0]); strerrmsg = As<string>(a[1]);
            return As<int>(r);
        }
        public static bool dbcsSetProfileName(object engine, ref string name)
        {
            object[] a = { name };
            object r = Invoke(engine, a, "r");
            name = As<string>(a[0]);
            return As<bool>(r);
        }
        public static void dbcsSetServerProcessName(object engine, string processname) { Invoke(engine, new object[] { processname }); }
        public static void dbcsSetServiceName(object engine, string servicename) { Invoke(engine, new object[] { servicename }); }
        public static int dbcsSQLGetQueue(object engine, ref int serverversion, ref int dbcstate,
            ref bool rejected, ref Array docids, ref Array dbcstates, ref Array onholds, ref Array onholdmsgs,
            ref Array pagecounts, ref Array datastates, ref Array datastatemsgs, ref Array datesscanned,
            ref Array stampcounts, ref Array stampmsgs, ref Array stampids, ref Array dbcstatemsgs,
            ref Array isocrpendings, ref Array additionaldata, ref Array docs, ref string strerrmsg)
        {
            // Nineteen by-reference slots. The server version, state and rejected flag come first
            // in a[0] to a[2], then fifteen arrays in a[3] to a[17], with the error text last in
            // a[18]. The int reply is the result.
            object[] a = { serverversion, dbcstate, rejected, docids, dbcstates, onholds, onholdmsgs,
                pagecounts, datastates, datastatemsgs, datesscanned, stampcounts, stampmsgs, stampids,
                dbcstatemsgs, isocrpendings, additionaldata, docs, strerrmsg };
            object r = Invoke(engine, a, "rrrrrrrrrrrrrrrrrrr");
            serverversion = As<int>(a[0]); dbcstate = As<int>(a[1]); rejected = As<bool>(a[2]);
            docids = As<Array>(a[3]); dbcstates = As<Array>(a[4]); onholds = As<Array>(a[5]);
            onholdmsgs = As<Array>(a[6]); pagecounts = As<Array>(a[7]); datastates = As<Array>(a[8]);
            datastatemsgs = As<Array>(a[9]); datesscanned = As<Array>(a[10]); stampcounts = As<Array>(a[11]);
            stampmsgs = As<Array>(a[12]); stampids = As<Array>(a[13]); dbcstatemsgs = As<Array>(a[14]);
            isocrpendings = As<Array>(a[15]); additionaldata = As<Array>(a[16]); docs = As<Array>(a[17]);
            strerrmsg = As<string>(a[18]);
            return As<int>(r);
        }
        public static bool dbcsSQLResetFailedEntries(object engine, ref string strerrmsg)
        {
            object[] a = { strerrmsg };
            object r = Invoke(engine, a, "r");
            strerrmsg = As<string>(a[0]);
            return As<bool>(r);
        }
        public static bool dbcsSQLUnLockDocument(object engine, ref int ndocid, ref string strmsg)
        {
            // The id and message go by reference, with a boolean result.
            object[] a = { ndocid, strmsg };
            object r = Invoke(engine, a, "rr");
            ndocid = As<int>(a[0]); strmsg = As<string>(a[1]);
            return As<bool>(r);
        }
        /// <summary>
        /// No arguments and a boolean reply; LateBound lets this read a property or call a method
        /// of that name.
        /// </summary>
        public static bool dbcsUseDatabase(object engine) { return As<bool>(Invoke(engine, new object[0])); }
        public static bool dbcsValidateDocument(object engine, ref int docid, ref int slot,
            ref Array lockedoutdata, ref string strerrmsg)
        {
            // Four by-reference slots, matching the four-argument dbcsExportPost layout: id, slot,
            // lockedoutdata, error text.
            object[] a = { docid, slot, lockedoutdata, strerrmsg };
            object r = Invoke(engine, a, "rrrr");
            docid = As<int>(a[0]); slot = As<int>(a[1]); lockedoutdata = As<Array>(a[2]);
            strerrmsg = As<string>(a[3]);
            return As<bool>(r);
        }
    }

}
