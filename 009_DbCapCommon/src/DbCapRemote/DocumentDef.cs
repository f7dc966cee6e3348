/*
 * Declares the operations a client performs on one opened document, all abstract on a
 * MarshalByRefObject, so each call is remote and ref and out arguments come back by value. It
 * covers reading and writing tag and line-item data, zonal extraction by rectangle, template
 * editing, and the document's outcome. Template editing includes tag anchors, table anchors and
 * column boundaries, document filter marks, and main and line-level properties. The outcome calls
 * are Validate, OnHold, Reinstate, Delete and Accept. Most editing calls return bool and pass
 * error text in a trailing ref string. Tag members are addressed by an integer tag index, and
 * table members by a page index.
 */
using System;
using System.Collections.Generic;

namespace DbCapRemote
{
    /// <summary>
    /// The remotable open document of a session (ClientInteractiveDef.GetDocument), implemented by
    /// DbCaptureLib.Document.
    /// </summary>
    public abstract class DocumentDef : MarshalByRefObject
    {
        /// <summary>
        /// The full read of the line table. The element types separate per-row values
        /// (List&lt;int&gt;, List&lt;string&gt;) from per-cell values (List&lt;int[]&gt;,
        /// List&lt;string[]&gt;). The overload at the end of the class returns only names, values,
        /// cell status and row status.
        /// </summary>
        public abstract void GetLineData(ref List<string[]> rownames, ref List<string[]> rowvalues, ref List<int[]> rowcellstatus, ref List<string[]> rowcellstatusmessage, ref List<int[]> rowcelldataentrytype, ref List<int> rowstatus, ref List<string> rowstatusmessage, ref List<int> rowlocation, ref List<int> rowleft, ref List<int> rowtop, ref List<int> rowwidth, ref List<int> rowheight, ref List<int> rowindex, ref List<int[]> rowcelloptionsfrom, ref List<int[]> rowcelloptionsto, ref List<string> optionnames, ref List<string> optionvalues);
        /// <summary>
        /// The long form takes a bsyncdotnet flag plus statuses, states, messages, locations and
        /// row rectangles. The short overload below takes only names and values.
        /// </summary>
        public abstract void SetLineDataCOMSupport(bool bsyncdotnet, List<string[]> rownames, List<string[]> rowvalues, List<int[]> rowcellstatuses, List<string[]> rowcellstatusmessages, List<int> rowstates, List<string> rowstatusmessages, List<int> rowlocations, List<int> rowlefts, List<int> rowtops, List<int> rowwidths, List<int> rowheights);
        public abstract void SetLineDataCOMSupport(List<string[]> rownames, List<string[]> rowvalues);
        public abstract bool Validate(ref string strerrmsg);
        public abstract bool ProcessOCRData(ref string strerrmsg);
        /// <summary>
        /// Same as ProcessOCRData, with a bpresavetemplate flag in front.
        /// </summary>
        public abstract bool ProcessOCRData(bool bpresavetemplate, ref string strerrmsg);
        public abstract bool OnHold(string message, ref string strerrmsg);
        public abstract bool Reinstate(ref string strerrmsg);
        public abstract bool Delete(string message, ref int deletestatus, ref string deletestatusmsg, ref string strerrmsg);
        /// <summary>
        /// Unlike the other outcome calls, returns an int, takes a target state nstate, and passes
        /// back a reject message.
        /// </summary>
        public abstract int Accept(ref string strrejectmsg, int nstate, ref string strerrmsg);
        public abstract bool ExtractLineLevelData(ref string strerrmsg);
        /// <summary>
        /// The Extract members share a data location plus left, top, width and height.
        /// ExtractGenericData and ExtractToNonZonalTag also pass back a second rectangle in the
        /// icept arguments alongside the value.
        /// </summary>
        public abstract bool ExtractSecondaryData(int datalocation, int left, int top, int width, int height, ref string value, ref string strerrmsg);
        public abstract bool ExtractGenericData(int datalocation, int left, int top, int width, int height, ref int iceptleft, ref int icepttop, ref int iceptwidth, ref int iceptheight, ref string value, ref string strerrmsg);
        public abstract bool ExtractToNonZonalTag(string name, int datalocation, int left, int top, int width, int height, ref int iceptleft, ref int icepttop, ref int iceptwidth, ref int iceptheight, ref string value, ref string strerrmsg);
        public abstract bool ExtractPrimaryData(int datalocation, int left, int top, int width, int height, ref string value, ref string strerrmsg);
        /// <summary>
        /// Works on a field by name, with validate and reset switches, rather than by tag index.
        /// </summary>
        public abstract bool ExtractTagData(string fieldname, bool validate, bool reset, ref string strerrmsg);
        public abstract bool SetDotMatrix(bool value, ref string strerrmsg);
        public abstract bool SetImageMode(bool benable, ref string strerrmsg);
        public abstract bool SetDisambiguateFlag(bool enabled, ref string strerrmsg);
        public abstract bool RefreshOCR(ref string strerrmsg);
        public abstract bool SetUserData(ref string strerrmsg);
        public abstract string[] GetPrimaryData();
        public abstract string[] GetSecondaryData();
        /// <summary>
        /// Records a zonal extraction for a field by name, from a data location and rectangle.
        /// </summary>
        public abstract bool AddTagExtraction(string fieldname, int datalocation, int left, int top, int width, int height, ref string strerrmsg);
        public abstract string[] GetAnchoredTableExtractData(int pos);
        public abstract bool SaveTableExtractionColumnBoundary(int pageidx, string name, int left, int top, int width, int height, ref string strerrmsg);
        /// <summary>
        /// The first overload takes only a page index. The second adds btop, which the other table
        /// anchor members also use to choose between two anchors per page.
        /// </summary>
        public abstract string[] GetExtractTableAvailableAnchors(int pageidx, ref string strerrmsg);
        public abstract string[] GetExtractTableAvailableAnchors(int pageidx, bool btop, ref string strerrmsg);
        public abstract bool SetTableAnchor(int pageidx, bool btop, string name, ref string strerrmsg);
        public abstract string[] GetTableAnchorData(int pageidx, bool btop, ref string strerrmsg);
        /// <summary>
        /// Both the delete and the update of the filter mark pass back lastsheetidx by ref.
        /// </summary>
        public abstract bool DeleteDocumentFilterMark(ref int lastsheetidx, ref string strerrmsg);
        public abstract bool UpdateDocumentFilterMark(int pageidx, string caption, int left, int top, int width, int height, int iceptleft, int icepttop, int iceptwidth, int iceptheight, int docinclusive, int pageextract, ref int lastsheetidx, ref string strerrmsg);
        public abstract string[] GetDocumentFilterMark();
        /// <summary>
        /// UpdateTableAnchor and CreateTableAnchor take identical argument lists, so only the
        /// method name decides between create and update.
        /// </summary>
        public abstract bool UpdateTableAnchor(int pageidx, bool btop, string caption, int left, int top, int width, int height, int iceptleft, int icepttop, int iceptwidth, int iceptheight, ref string strerrmsg);
        public abstract bool DeleteTableAnchor(int pageidx, bool btop, ref string strerrmsg);
        public abstract bool CreateTableAnchor(int pageidx, bool btop, string caption, int left, int top, int width, int height, int iceptleft, int icepttop, int iceptwidth, int iceptheight, ref string strerrmsg);
        public abstract bool DeleteTableExtractionBoundaryColumn(int pageidx, string name, ref string strerrmsg);
        public abstract bool DeleteTableExtractionBoundary(int pageidx, ref string strerrmsg);
        public abstract string[] GetMainProperties();
        public abstract string[] GetLineLevelProperties(ref string strerrmsg);
        /// <summary>
        /// The main and line-level properties are passed as ints and strings plus condition and
        /// rule lists of string arrays. GetMainProperties and GetLineLevelProperties read them back
        /// as string arrays.
        /// </summary>
        public abstract bool SaveMainProperties(int ocrpages, int flattenduplex, int linelevel, ref string strerrmsg);
        public abstract bool SaveLineLevelProperties(int rowpartitionmode, int discardheader, int discardfooter, string entityspacemax, string subrowspacemax, List<string[]> headerconditions, List<string[]> footerconditions, List<string[]> rules, ref string strerrmsg);
        public abstract bool SaveTableExtractionBoundary(int pageidx, int left, int top, int width, int height, ref string strerrmsg);
        /// <summary>
        /// Moves a table extraction, given by its position, to a new data location, sheet index and
        /// page-extract value.
        /// </summary>
        public abstract bool SetTableExtractLocation(int pos, int newdatalocation, int newsheetidx, int newpageextract, ref string strerrmsg);
        public abstract bool SetRotation(int posidx, int value, ref string strerrmsg);
        public abstract string[] GetLineItemData(int colidx, int rowidx);
        /// <summary>
        /// Three reset scopes: all extractions, line-level only, and tag only. RollBackTemplate is
        /// a separate call.
        /// </summary>
        public abstract bool ResetExtractions(ref string strerrmsg);
        public abstract bool ResetLineLevelExtractions(ref string strerrmsg);
        public abstract bool ResetTagExtractions(ref string strerrmsg);
        public abstract bool RollBackTemplate(ref string strerrmsg);
        public abstract bool GetCandidates(ref string[] arrcandidates, ref string strerrmsg);
        /// <summary>
        /// TagSetValue sets one tag by index. TagsSetValues takes a single string array for many.
        /// </summary>
        public abstract void TagSetValue(int tagidx, string strvalue);
        public abstract void TagsSetValues(string[] strdata);
        public abstract List<string[]> TagGetOptionItems(int tagidx);
        public abstract string[] TagGetData(int tagidx);
        public abstract string[] TagGetAvailableAnchors(int tagidx);
        public abstract bool TagApplyAutoTemplate(int tagidx, int value, ref string strerrmsg);
        public abstract bool TagDeleteExtraction(int tagidx, ref string strerrmsg);
        public abstract bool TagSetAnchor(int tagidx, string name, ref string strerrmsg);
        /// <summary>
        /// TagCreateAnchor and TagUpdateAnchor take identical argument lists, including a data
        /// location and two rectangles.
        /// </summary>
        public abstract bool TagCreateAnchor(int tagidx, string caption, int datalocation, int left, int top, int width, int height, int iceptleft, int icepttop, int iceptwidth, int iceptheight, ref string strerrmsg);
        public abstract bool TagUpdateAnchor(int tagidx, string caption, int datalocation, int left, int top, int width, int height, int iceptleft, int icepttop, int iceptwidth, int iceptheight, ref string strerrmsg);
        public abstract bool TagDeleteAnchor(int tagidx, ref string strerrmsg);
        public abstract string[] TagGetAnchorData(int tagidx);
        public abstract void TagSetDataType(int tagidx, int value);
        /// <summary>
        /// Returns an int rather than a bool, with a patternmode alongside the pattern.
        /// </summary>
        public abstract int TagSetPattern(int tagidx, string pattern, int patternmode, ref string strerrmsg);
        public abstract int GetReprocessImageMode();
        public abstract string[] GetDataEx();
        public abstract void SetLineHeadersProperties(string[] lineheadersdata);
        /// <summary>
        /// Returns a TemplateDef, a separate remotable type from the document.
        /// </summary>
        public abstract TemplateDef GetTemplateRemote();
        /// <summary>
        /// The language requires every out argument to be assigned before return, so callers need
        /// not initialise state, rowidx, colidx or name. This overload takes a starting row and
        /// column; the next one does not.
        /// </summary>
        public abstract void LineDataCellInMostError(int rowidxin, int colidxin, out int state, out int rowidx, out int colidx, out string name);
        public abstract void LineDataCellInMostError(out int state, out int rowidx, out int colidx, out string name);
        /// <summary>
        /// bincludereadonly chooses whether read-only tags take part. The out state and name
        /// describe the tag found.
        /// </summary>
        public abstract int TagInMostError(bool bincludereadonly, out int state, out string name);
        public abstract void GetLineData(ref List<string[]> rownames, ref List<string[]> rowvalues, ref List<int[]> rowcellstatus, ref List<int> rowstatus);
    }
}
