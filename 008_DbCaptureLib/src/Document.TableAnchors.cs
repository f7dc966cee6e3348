using DbCaptureCom;
using DbCapCommon;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using DbCapRemote;
using System.Data.SqlClient;

namespace DbCaptureLib
{
    //**********************************************************//
    public partial class Document : DocumentDef
    {
        /// <summary>
        /// Builds the list of tags and pseudos that may serve as the top or bottom anchor of a
        /// table, each packed as eight strings, with the entry that is the table's current anchor
        /// flagged as selected.
        /// </summary>
        private string[] GetExtractTableAvailableAnchors(TableExtract objtableextract, bool btop)
        {
            int retcount = 0;
            List<Tag> availtags = new List<Tag>();
            List<DocumentPseudo> availpseudos = new List<DocumentPseudo>();
            // Stays empty when the chosen side has no anchor reference, which makes every entry's
            // selected flag "False".
            string currentref = "";
            if (btop)
            {
                if (objtableextract.TopAnchorRef != null)
                {
                    currentref = objtableextract.TopAnchorRef.Name;
                }
            }
            else
            {
                if (objtableextract.BottomAnchorRef != null)
                {
                    currentref = objtableextract.BottomAnchorRef.Name;
                }
            }
            foreach (Tag objtag in m_tags)
            {
                // Only tags whose DataLocation is -1 or higher, or exactly -10 or -11, are offered
                // as anchors; for example a tag at -5 is left out.
                if ((objtag.DataLocation >= -1) || (objtag.DataLocation == -10) 
                          || (objtag.DataLocation == -11))
                {
                    availtags.Add(objtag);
                }
            }
            // Pseudos for which FindDocEndMarkPseudo returns a match are skipped, so the
            // filter-mark pseudo is never offered as a table anchor.
            foreach (DocumentPseudo objdpseudo in m_pseudos)
            {
                //Dont want DEM added to our list
                if (this.FindDocEndMarkPseudo(objdpseudo.Name) == null)
                {
                    availpseudos.Add(objdpseudo);
                }
            }
            // The size is eight slots per entry plus one count slot for each of the two groups;
            // for example 3 tags and 2 pseudos give 3*8 + 2*8 + 2 = 42 strings, filled exactly by
            // the writes below.
            int arrlen = (availtags.Count * 8);
            arrlen += ((availpseudos.Count * 8) + 2);
            string[] retarr = new string[arrlen];
            // Layout: slot 0 holds the tag count, then per tag Name, Value, Left, Top, Width,
            // Height, DataLocation and the selected flag, then the pseudo count and the same eight
            // fields per pseudo.
            retarr[retcount] = availtags.Count.ToString();
            retcount++;
            foreach (Tag objtag in availtags)
            {
                retarr[retcount] = objtag.Name;
                retcount++;
                retarr[retcount] = objtag.Value;
                retcount++;
                retarr[retcount] = objtag.Left.ToString();
                retcount++;
                retarr[retcount] = objtag.Top.ToString();
                retcount++;
                retarr[retcount] = objtag.Width.ToString();
                retcount++;
                retarr[retcount] = objtag.Height.ToString();
                retcount++;
                retarr[retcount] = objtag.DataLocation.ToString();
                retcount++;
                bool bselected = false;
                // Names are compared after ToUpper, so an anchor reference "Total" marks a tag
                // named "TOTAL" as selected.
                if ((currentref != "") && (currentref.ToUpper() == objtag.Name.ToUpper()))
                {
                    bselected = true;
                }
                retarr[retcount] = bselected.ToString();
                retcount++;
            }


            // This count slot lands right after the last tag entry, at index 1 + 8 * tag count,
            // which is how a reader finds where the pseudo group starts.
            retarr[retcount] = availpseudos.Count.ToString();
            retcount++;
            foreach (DocumentPseudo objdpseudo in availpseudos)
            {
                retarr[retcount] = objdpseudo.Name;
                retcount++;
                retarr[retcount] = objdpseudo.Value;
                retcount++;
                retarr[retcount] = objdpseudo.Left.ToString();
                retcount++;
                retarr[retcount] = objdpseudo.Top.ToString();
                retcount++;
                retarr[retcount] = objdpseudo.Width.ToString();
                retcount++;
                retarr[retcount] = objdpseudo.Height.ToString();
                retcount++;
                retarr[retcount] = objdpseudo.DataLocation.ToString();
                retcount++;
                bool bselected = false;
                if ((currentref != "") && (currentref.ToUpper() == objdpseudo.Name.ToUpper()))
                {
                    bselected = true;
                }
                retarr[retcount] = bselected.ToString();
                retcount++;
            }
            return retarr;
        }

        /// <summary>
        /// Points the table's top or bottom anchor at an existing tag or pseudo by name, or clears
        /// it when name is empty, then stores the offset from the anchor to the table and
        /// recalculates grid and line-level data.
        /// </summary>
        public override bool SetTableAnchor(
                      int pageidx,                         
                      bool btop,                           
                      string name,                       
                      ref string strerrmsg)       
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetTableAnchor", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            Tag objtag = null;
            DocumentPseudo objdpseudo = null;
            TableExtract objextract = this.GetTableExtract(pageidx);
            if (objextract == null)
            {
                strerrmsg = "Unable to set table extract location";
                return false;
            }
            // A tag is looked up first and a pseudo only when no tag matches, so when a tag and a
            // pseudo share a name the tag's position is used for the offsets.
            if (name != "")
            {
                objtag = this.FindTag(name);
                if (objtag == null)
                {
                    objdpseudo = this.FindPseudo(name);
                }
                if ((objtag == null) && (objdpseudo == null))
                {
                    strerrmsg = "Unable to find anchor";
                    return false;
                }
            }
            // An empty name drops the anchor reference; the lookup above is skipped in that case,
            // so objtag and objdpseudo stay null and no offsets are computed.
            if (btop)
            {
                if (name == "")
                {
                    objextract.TopAnchorRef = null;
                }
                else
                {
                    // An existing AnchorRef is kept and only renamed, so any fields it holds
                    // besides Name and the offsets below carry over.
                    if (objextract.TopAnchorRef == null)
                    {
                        objextract.TopAnchorRef = new AnchorRef();
                    }
                    objextract.TopAnchorRef.Name = name;
                }
            }
            else
            {
                if (name == "")
                {
                    objextract.BottomAnchorRef = null;
                }
                else
                {
                    if (objextract.BottomAnchorRef == null)
                    {
                        objextract.BottomAnchorRef = new AnchorRef();
                    }
                    objextract.BottomAnchorRef.Name = name;
                }
            }
            // Top offsets are table minus anchor position; for example a table at Left 100, Top
            // 300 with a tag at Left 40, Top 250 gets XOffset 60 and YOffset 50.
            if (objtag != null)
            {
                if (btop)
                {
                    if (objextract.TopAnchorRef != null)
                    {
                        objextract.TopAnchorRef.XOffset = objextract.Left - objtag.Left;
                        objextract.TopAnchorRef.YOffset = objextract.Top - objtag.Top;
                    }
                }
                else
                {
                    // A bottom anchor only stores YOffset, measured from the table's bottom edge;
                    // a table with Top 300 and Height 200 and an anchor at Top 480 gives 300 + 200
                    // - 480 = 20, and XOffset is left as it was.
                    if (objextract.BottomAnchorRef != null)
                    {
                        objextract.BottomAnchorRef.YOffset = objextract.Top + objextract.Height - objtag.Top;
                    }
                }
            }
            if (objdpseudo != null)
            {
                if (btop)
                {
                    if (objextract.TopAnchorRef != null)
                    {
                        objextract.TopAnchorRef.XOffset = objextract.Left - objdpseudo.Left;
                        objextract.TopAnchorRef.YOffset = objextract.Top - objdpseudo.Top;
                    }
                }
                else
                {
                    if (objextract.BottomAnchorRef != null)
                    {
                        objextract.BottomAnchorRef.YOffset = objextract.Top + objextract.Height - objdpseudo.Top;
                    }
                }
            }

            // Extractions are pushed first, then grid offsets are recalculated against the changed
            // anchor, then the template and document update calls run before line-level data is
            // rebuilt.
            m_template.UpdateExtractionsToCOM_DLLMethod();
            this.RecalculateGridOffsets(pageidx, objextract);
            m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            // On failure the anchor change made above stays in memory but the template is not
            // marked dirty.
            if (!this.CalculateLineLevelData(ref strerrmsg))
            {
                return false;
            }
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Returns the anchor data for one side of the page's table as 13 strings: name, value,
        /// display name, the four extract region values, the four intercept values, data location
        /// and category; null when the lookup fails, with strerrmsg set.
        /// </summary>
        public override string[] GetTableAnchorData(int pageidx,
                          bool btop,
                          ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetTableAnchorData", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            string name = "";
            string displayname = "";
            int datalocation = 0;
            int extractleft = 0;
            int extracttop = 0;
            int extractwidth = 0;
            int extractheight = 0;
            int iceptleft = 0;
            int icepttop = 0;
            int iceptwidth = 0;
            int iceptheight = 0;
            string value = "";
            int catagory = -1;

            string[] retarr = new string[13];
            if (!this.GetTableAnchorData(pageidx, btop,
                     ref name, ref displayname, ref datalocation,
                     ref extractleft, ref extracttop, ref extractwidth, ref extractheight,
                     ref iceptleft, ref icepttop, ref iceptwidth, ref iceptheight, ref value, ref catagory, ref strerrmsg))
            {
                return null;
            }
            retarr[0] = name;
            retarr[1] = value;
            retarr[2] = displayname;
            retarr[3] = extractleft.ToString();
            retarr[4] = extracttop.ToString();
            retarr[5] = extractwidth.ToString();
            retarr[6] = extractheight.ToString();
            retarr[7] = iceptleft.ToString();
            retarr[8] = icepttop.ToString();
            retarr[9] = iceptwidth.ToString();
            retarr[10] = iceptheight.ToString();
            retarr[11] = datalocation.ToString();
            retarr[12] = catagory.ToString();

            return retarr;
        }

        /// <summary>
        /// Resets every output except datalocation to empty, zero or -1 for category, then lets
        /// GetTableExtractAnchorData fill them; datalocation keeps whatever the caller passed until
        /// that call sets it.
        /// </summary>
        private bool GetTableAnchorData(
                          int pageidx,
                          bool btop,
                          ref string name,
                          ref string displayname,
                          ref int datalocation,
                          ref int extractleft,
                          ref int extracttop,
                          ref int extractwidth,
                          ref int extractheight,
                          ref int iceptleft,
                          ref int icepttop,
                          ref int iceptwidth,
                          ref int iceptheight,
                          ref string value,
                          ref int catagory,
                          ref string strerrmsg)
        {
            
            TableExtract objextract = this.GetTableExtract(pageidx);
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
            catagory = -1;
            value = "";
            // The outputs are already reset here, so a caller that ignores the false result still
            // sees empty values rather than stale ones.
            if (objextract == null)
            {
                strerrmsg = "Unable to set table extract location";
                return false;
            }
            this.GetTableExtractAnchorData(pageidx, objextract, btop,
                     ref name, ref displayname, ref datalocation,
                     ref extractleft, ref extracttop, ref extractwidth, ref extractheight,
                     ref iceptleft, ref icepttop, ref iceptwidth, ref iceptheight, ref value, ref catagory);

            return true;
        }

        /// <summary>
        /// Removes the document filter mark: the first DocEndMarks entry names the pseudo, the mark
        /// list is emptied, the pseudo is purged if nothing else uses it, and the document is
        /// refiltered and its tags re-extracted.
        /// </summary>
        public override bool DeleteDocumentFilterMark(ref int lastsheetidx, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.DeleteDocumentFilterMark", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            //takes the 0 position of DocEndMarks and uses it to delete the tag and pseudo's
            string strpseudo = "";
            // With no filter mark this returns false without setting strerrmsg.
            if (m_template.DocEndMarks.Count == 0)
            {
                return false;
            }
            strpseudo = m_template.DocEndMarks[0].Name;
            // Clearing the list before purging matters: AnchorReferenced checks DocEndMarks[0], so
            // while the mark was still listed the purge would always find it referenced and keep
            // it.
            m_template.DocEndMarks.Clear();
            //also purge if pseudo is not referenced
            this.PurgeAnchorIfNotUsed(strpseudo);
            m_template.UpdateToCOM_DLLMethod(); //ensures that DocEndMarkInclusive/SideMode get updated
            //update com structures and refilter the document
            if (!this.FilterDocument(ref strerrmsg))
            {
                return false;
            }
            this.UpdateToCOM_DLLMethod(false);
            // The refilter can change the sheet count, so tags are re-extracted before the new
            // last sheet index is handed back.
            if (!this.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
            {
                return false;
            }
            // m_lastsheetindex is read only after FilterDocument and ExtractDocumentTags have run,
            // so the caller receives the value from the refiltered document.
            lastsheetidx = m_lastsheetindex;
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Deletes a named pseudo and its pseudo extraction unless AnchorReferenced still finds the
        /// name in the filter mark, a table anchor or a tag extraction; names that match neither
        /// list remove nothing.
        /// </summary>
        public void PurgeAnchorIfNotUsed(string name)
        {
            int dummypos = 0;
            if (AnchorReferenced(name))
            {
                return;
            }
            //remove the correct anchor here
            DocumentPseudo objdocpseudoname = this.FindPseudo(name);
            if (objdocpseudoname != null)
            {
                m_pseudos.Remove(objdocpseudoname);
            }
            // FindPseudoExtraction reports the match's position through dummypos, and that
            // position drives the RemoveAt, so only the first extraction with this name is
            // removed.
            Extraction objdpseudo = m_template.FindPseudoExtraction(name, ref dummypos);
            if (objdpseudo != null)
            {
                m_template.PseudoExtractions.RemoveAt(dummypos);
            }
        }

        /// <summary>
        /// Creates or updates the single document filter mark: one pseudo holds the intercept box
        /// and caption, one pseudo extraction holds the search region, and the template's inclusive
        /// and side-mode settings are stored before the document is refiltered.
        /// </summary>
        public override bool UpdateDocumentFilterMark(
           int pageidx,             //gives number of the page the sheet pseudo should be placed on
           string caption,          //used to create Pseudo Extraction that then ...
           int left,                //sets the line extract area
           int top,
           int width,
           int height,
           int iceptleft,           //sets the intercept column, that tells the document thr to test using the captions presense and location
           int icepttop,
           int iceptwidth,
           int iceptheight,
           int docinclusive,
           int pageextract,
           ref int lastsheetidx,
           ref string strerrmsg)       
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.UpdateDocumentFilterMark", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            DocumentPseudo objdocpseudo = null;
            Extraction objdpseudo = null;
            string strpseudo = "";
            // Only the first DocEndMarks entry is used; when the list is empty a fresh pseudo name
            // from GetPseudoName is registered as the mark, so repeated calls keep updating the
            // same pseudo.
            if (m_template.DocEndMarks.Count > 0)
            {
                strpseudo = m_template.DocEndMarks[0].Name;
            }
            else
            {
                strpseudo = this.GetPseudoName();
                AnchorRef objanch = new AnchorRef();
                objanch.Name = strpseudo;
                m_template.DocEndMarks.Add(objanch);
            }
            //Block to update pseudo TAG - caption refers to the body of the pseudo tag
            objdocpseudo = FindPseudo(strpseudo);
            // A missing pseudo is created and added under the mark's name, so a mark whose pseudo
            // was removed elsewhere is rebuilt here.
            if (objdocpseudo == null)
            {
                objdocpseudo = COMCreatePseudo_DLLMethod();
                objdocpseudo.Name = strpseudo;
                m_pseudos.Add(objdocpseudo);
            }
            // The pseudo stores the raw page index as its DataLocation, while the extraction below
            // stores only 0 or -1.
            objdocpseudo.DataLocation = pageidx;
            objdocpseudo.Left = iceptleft;
            objdocpseudo.Top = icepttop;
            objdocpseudo.Width = iceptwidth;
            objdocpseudo.Height = iceptheight;
            objdocpseudo.Value = caption;
            this.UpdatePseudosToCOM_DLLMethod();
            //Block to create or update an extraction
            int dummypos = 0;
            // The extraction is located by the same name and created and listed when absent, so
            // the pseudo and its extraction stay paired one to one.
            objdpseudo = m_template.FindPseudoExtraction(strpseudo, ref dummypos);
            if (objdpseudo == null)
            {
                objdpseudo = m_template.CreatePseudoExtraction_DLLMethod();
                m_template.PseudoExtractions.Add(objdpseudo);
            }
            // The result is 0 only when pageidx is 1; every other branch, and a page that matches
            // none, leaves -1, so page 3 of a five-page document gives -1.
            int datalocation = -1;
            int actpage = this.GetDocPage(m_lastsheetindex - 1, false);
            int actsecondpage = this.GetDocPage(m_lastsheetindex - 1, true);
            if (pageidx == 1)
            {
                datalocation = 0;
            }
            else if (pageidx == actpage)
            {
                datalocation = -1;
            }
            else if (pageidx < 1 || pageidx > actsecondpage)
            {
                datalocation = -1;
            }
            objdpseudo.DataLocation = datalocation;
            objdpseudo.CaptionSearch = caption;
            objdpseudo.Name = strpseudo;
            // A new Region replaces any previous one, so the stored search region is exactly the
            // left, top, width and height passed in.
            objdpseudo.Region = new Region();
            objdpseudo.Region.Left = left;
            objdpseudo.Region.Top = top;
            objdpseudo.Region.Width = width;
            objdpseudo.Region.Height = height;
            // pageextract and docinclusive are stored on the template unchecked and are echoed in
            // slots 14 and 13 of GetDocumentFilterMark.
            m_template.DocEndMarkSideMode = pageextract;
            m_template.DocEndMarkInclusive = docinclusive;
            this.UpdateToCOM_DLLMethod(false);

            m_template.UpdateToCOM_DLLMethod();          

            // Refiltering uses the mark just stored; a failure returns false with the mark already
            // changed in memory and the template not marked dirty.
            if (!this.FilterDocument(ref strerrmsg))
            {
                return false;
            }
            
            if (!this.ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
            {
                return false;
            }
            lastsheetidx = m_lastsheetindex;
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Fills the 15 slots of an empty filter-mark reply: names blank, geometry and data
        /// location "0", slot 12 "2", and slots 13 and 14 still showing the template's current
        /// inclusive and side-mode settings; arrdata must hold at least 15 entries.
        /// </summary>
        private void SetEmptyDEM(string[] arrdata)
        {
            arrdata[0] = "";
            arrdata[1] = "";
            arrdata[2] = "";

            arrdata[3] = "0";
            arrdata[4] = "0";
            arrdata[5] = "0";
            arrdata[6] = "0";

            arrdata[7] = "0";
            arrdata[8] = "0";
            arrdata[9] = "0";
            arrdata[10] = "0";
            arrdata[11] = "0";
            // "2" matches slot 12 of the full reply in GetDocumentFilterMark, so callers see the
            // same value in that slot whether a mark exists or not.
            arrdata[12] = "2";
            arrdata[13] = m_template.DocEndMarkInclusive.ToString();
            arrdata[14] = m_template.DocEndMarkSideMode.ToString();
        }

        /// <summary>
        /// Returns the filter mark as 15 strings in the same order as the table anchor data, plus
        /// slots 13 and 14 for the inclusive and side-mode settings; the display name is always
        /// "Document Filter".
        /// </summary>
        public override string[] GetDocumentFilterMark()
        {
              Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetDocumentFilterMark", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

              //return the singular item in the array (1D index 0) 
              string strpseudo = "";
              string strdisplayname = "Document Filter";
              int leftdist = 0;
              int topdist = 0;
              int widthdist = 0;
              int heightdist = 0;
              int pleft = 0;
              int ptop = 0;
              int pheight = 0;
              int pwidth = 0;
              int datalocation = 0;
              string caption = "";
              // The empty reply is also returned below when the mark's pseudo extraction is
              // missing, so callers cannot tell those two cases apart.
              if (m_template.DocEndMarks.Count == 0) //if we arent using PageMark just return zeros
              {
                  string[] emptyarr = new string[15];
                  SetEmptyDEM(emptyarr);
                  return emptyarr;
              }
              AnchorRef objanch = m_template.DocEndMarks[0];
              strpseudo = objanch.Name;
              int dummypos = 0;
              Extraction objdpseudo = m_template.FindPseudoExtraction(strpseudo, ref dummypos);
              // The extraction lookup uses the name from DocEndMarks[0], and its own Name then
              // replaces strpseudo for the reply and the pseudo lookup below.
              if (objdpseudo == null)
              {
                  string[] emptyarr = new string[15];
                  SetEmptyDEM(emptyarr);
                  return emptyarr;
              }
              caption = objdpseudo.CaptionSearch;
              strpseudo = objdpseudo.Name;
              datalocation = objdpseudo.DataLocation;
              // A null Region leaves the four search-region values at zero instead of failing.
              if (objdpseudo.Region != null)
              {                                                               
                  leftdist = objdpseudo.Region.Left;                                        
                  topdist = objdpseudo.Region.Top;
                  widthdist = objdpseudo.Region.Width;
                  heightdist = objdpseudo.Region.Height;
              }
              // When the mark's pseudo is found, its DataLocation overrides the one from the
              // extraction, so slot 11 normally holds the page index the pseudo was given.
              DocumentPseudo objdocpseudo = this.FindDocEndMarkPseudo(strpseudo);
              if (objdocpseudo != null)
              {
                  pleft = objdocpseudo.Left;
                  ptop = objdocpseudo.Top;
                  pheight = objdocpseudo.Height;
                  pwidth = objdocpseudo.Width;
                  datalocation = objdocpseudo.DataLocation;
              }
              string[] retarr = new string[15];
              retarr[0] = strpseudo;
              retarr[1] = caption;
              retarr[2] = strdisplayname;
              retarr[3] = leftdist.ToString();
              retarr[4] = topdist.ToString();
              retarr[5] = widthdist.ToString();
              retarr[6] = heightdist.ToString();
              retarr[7] = pleft.ToString();
              retarr[8] = ptop.ToString();
              retarr[9] = pwidth.ToString();
              retarr[10] = pheight.ToString();
              retarr[11] = datalocation.ToString();
              retarr[12] = "2";
              retarr[13] = m_template.DocEndMarkInclusive.ToString();
              retarr[14] = m_template.DocEndMarkSideMode.ToString();
              return retarr;
        }

        /// <summary>
        /// Updates the text-caption anchor for one side of the page's table in place, or creates
        /// one through CreateTableAnchor when that side has no anchor yet, then stores the new
        /// offsets and recalculates grid and line-level data.
        /// </summary>
        public override bool UpdateTableAnchor(
           int pageidx,             //gives number of the page the table anchor pseudo should be placed on
           bool btop,               //determines if the anchor reference is for the top of the table, or the bottom
           string caption,          //used to create Pseudo Extraction that then ...
           int left,                //sets the line extract area
           int top,
           int width,
           int height,
           int iceptleft,           //sets the intercept column, that tells the document thr to test using the captions presense and location
           int icepttop,
           int iceptwidth,
           int iceptheight,
           ref string strerrmsg)        
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.UpdateTableAnchor", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            bool biscorePseudo = false;
            bool biscoreExtract = false;
            int dummypos = 0;
            // An empty caption or an all-zero search region is treated as nothing to do and
            // reports success without touching the table.
            if (caption == "")
            {
                return true;
            }
            if ((left == 0) && (height == 0) && (width == 0) && (height == 0))
            {
                return true;
            }
            TableExtract objextract = this.GetTableExtract(pageidx);
            if (objextract == null)
            {
                strerrmsg = "Unable to set table extract location";
                return false;
            }

            AnchorRef objref = null;
            if (btop)
            {
                objref = objextract.TopAnchorRef;
            }
            else
            {
                objref = objextract.BottomAnchorRef;
            }
            // With no existing reference the whole job moves to CreateTableAnchor, which applies
            // its own checks, including one on the intercept box.
            if (objref == null) //no prior anchor existed, create one
            {
                return this.CreateTableAnchor(pageidx, btop, caption, left, top, width, height,
                          iceptleft, icepttop, iceptwidth, iceptheight, ref strerrmsg);
            }
            string strowncorepseudo = objref.Name;
            // An anchor whose name resolves to a tag is refused, since this method rewrites pseudo
            // data only.
            if (this.FindTag(strowncorepseudo) != null)
            {
                strerrmsg = "Anchor is read-only, possibly a tag field anchor";
                return false;
            }
            DocumentPseudo objdoccorepseudo = null;
            // Missing pseudo or extraction objects are created here but only added to their lists
            // after all fields are set, as recorded by the two flags.
            objdoccorepseudo = FindPseudo(strowncorepseudo,ref dummypos);
            if (objdoccorepseudo == null)
            {
                biscorePseudo = true;
                objdoccorepseudo = COMCreatePseudo_DLLMethod();
            }
            //Block to update a corpseudo, and perhaps an extraction
            Extraction objdccorepseudo = m_template.FindPseudoExtraction(strowncorepseudo, ref dummypos);
            if (objdccorepseudo == null)
            {
                biscoreExtract = true;
                objdccorepseudo = m_template.CreatePseudoExtraction_DLLMethod();
            }
            objdoccorepseudo.Name = strowncorepseudo;
            objdoccorepseudo.DataLocation = pageidx;
            objdoccorepseudo.Left = iceptleft;
            objdoccorepseudo.Top = icepttop;
            objdoccorepseudo.Width = iceptwidth;
            objdoccorepseudo.Height = iceptheight;
            objdoccorepseudo.Value = caption;
            // Same page rule as in UpdateDocumentFilterMark: 0 when pageidx is 1, otherwise -1.
            int actpage = this.GetDocPage(m_lastsheetindex - 1, false);
            int actsecondpage = this.GetDocPage(m_lastsheetindex - 1, true);
            int datalocation = -1;

            if (pageidx == 1)
            {
                datalocation = 0;
            }
            else if (pageidx == actpage)
            {
                datalocation = -1;
            }
            else if (pageidx < 1 || pageidx > actsecondpage)
            {
                datalocation = -1;
            }
            objdccorepseudo.DataLocation = datalocation;
            objdccorepseudo.CaptionSearch = caption;
            objdccorepseudo.Name = strowncorepseudo;
            objdccorepseudo.Region = new Region();
            objdccorepseudo.Region.Left = left;
            objdccorepseudo.Region.Top = top;
            objdccorepseudo.Region.Width = width;
            objdccorepseudo.Region.Height = height;
            // Offsets come from the intercept box passed in, which equals the pseudo's new Left
            // and Top; a table at Left 100, Top 300 with icept 40, 250 gives 60 and 50.
            if (btop)
            {
                if (objextract.TopAnchorRef != null)
                {
                    objextract.TopAnchorRef.XOffset = objextract.Left - iceptleft;
                    objextract.TopAnchorRef.YOffset = objextract.Top - icepttop;
                }
            }
            else
            {
                if (objextract.BottomAnchorRef != null)
                {
                    objextract.BottomAnchorRef.YOffset = objextract.Top + objextract.Height - icepttop;
                }
            }
            // Adding the new objects now keeps half-built entries out of the lists if an earlier
            // step had thrown.
            if (biscorePseudo)
            {
                m_pseudos.Add(objdoccorepseudo);
            }
            if (biscoreExtract)
            {
                m_template.PseudoExtractions.Add(objdccorepseudo);
            }
            // Pseudos are pushed before grid offsets are recalculated so the recalculation sees
            // the moved anchor.
            this.UpdatePseudosToCOM_DLLMethod(); //ensures that changed psuedos are updated
            this.RecalculateGridOffsets(pageidx, objextract);
            m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            if (!this.CalculateLineLevelData(ref strerrmsg))
            {
                return false;
            }
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Removes the top or bottom anchor from the page's table, purges its pseudo if nothing
        /// else uses it, and recalculates grid offsets and line-level data.
        /// </summary>
        public override bool DeleteTableAnchor(int pageidx,                          
                          bool btop,                           
                          ref string strerrmsg)       
        {
            string strpseudo = "";
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.DeleteTableAnchor", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            TableExtract objextract = this.GetTableExtract(pageidx);
            if (objextract == null)
            {
                strerrmsg = "Unable to set table extract location";
                return false;
            }
            // Deleting an anchor that is not set succeeds without any update or dirty flag.
            if (btop)
            {
                if (objextract.TopAnchorRef == null)
                {
                    return true;
                }
                strpseudo = objextract.TopAnchorRef.Name;
                // The reference is dropped before PurgeAnchorIfNotUsed runs, so this table no
                // longer counts as a user of the name when the purge checks it.
                objextract.TopAnchorRef = null;
             }
            else
            {
                if (objextract.BottomAnchorRef == null)
                {
                    return true;
                }
                strpseudo = objextract.BottomAnchorRef.Name;
                objextract.BottomAnchorRef = null;
            }
            // A name still used by another table, a tag extraction or the filter mark survives the
            // purge.
            this.PurgeAnchorIfNotUsed(strpseudo);
            m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            //recalculate grid offsets here
            this.RecalculateGridOffsets(pageidx, objextract);
            // The update calls run again because RecalculateGridOffsets ran after the first pair
            // and its results must also be pushed before line-level data is rebuilt.
            m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            if (!this.CalculateLineLevelData(ref strerrmsg))
            {
                return false;
            }
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Reports whether any anchor reference uses the name, comparing case-insensitively through
        /// ToUpper.
        /// </summary>
        public bool AnchorReferenced(string name)
        {
            // Only the first filter-mark entry is checked, matching the other methods that read
            // DocEndMarks[0] alone.
            if ((m_template.DocEndMarks.Count > 0) && m_template.DocEndMarks[0].Name.ToUpper() == name.ToUpper())
            {
                return true;
            }
            // Both the top and bottom reference of every table extraction in the template are
            // checked.
            foreach (TableExtract objte in m_template.TableExtractions)
            {
                if ((objte.TopAnchorRef != null) && (objte.TopAnchorRef.Name.ToUpper() == name.ToUpper()))
                {
                    return true;
                }
                if ((objte.BottomAnchorRef != null) && (objte.BottomAnchorRef.Name.ToUpper() == name.ToUpper()))
                {
                    return true;
                }
            }
            // A tag extraction whose AnchorRef carries the name also counts, so a pseudo anchoring
            // a tag field is never purged.
            foreach (Tag objtag in m_tags)
            {
                if ((objtag.Extraction != null) && (objtag.Extraction.AnchorRef != null))
                {
                    Extraction objtagse = objtag.Extraction;
                    if ((objtagse != null) && (objtag.Extraction.AnchorRef != null) && 
                        (objtag.Extraction.AnchorRef.Name.ToUpper() == name.ToUpper()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a new caption anchor for one side of the page's table: a new pseudo with the
        /// intercept box and caption, a pseudo extraction with the search region, and a fresh
        /// AnchorRef with offsets, then recalculates grid and line-level data.
        /// </summary>
        public override bool CreateTableAnchor(int pageidx,
                          bool btop,
                          string caption,
                          int left,
                          int top,
                          int width,
                          int height,
                          int iceptleft,
                          int icepttop,
                          int iceptwidth,
                          int iceptheight,
                          ref string strerrmsg)        
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.CreateTableAnchor", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            // An empty caption, an all-zero intercept box or an all-zero search region each end
            // the call with success and no change.
            if (caption == "")
            {
                return true;
            }
            if ((iceptleft == 0) && (iceptheight == 0) && (iceptwidth == 0) && (iceptheight == 0))
            {
                return true;
            }
            if ((left == 0) && (height == 0) && (width == 0) && (height == 0))
            {
                return true;
            }
            TableExtract objextract = this.GetTableExtract(pageidx);
            if (objextract == null)
            {
                strerrmsg = "Unable to set table extract location";
                return false;
            }
            // Every call takes a new name from GetPseudoName, so calling twice for the same side
            // creates two separate pseudos.
            string strpseudo = this.GetPseudoName();
            DocumentPseudo objdocpseudo = COMCreatePseudo_DLLMethod();
            objdocpseudo.Name = strpseudo;
            objdocpseudo.DataLocation = pageidx;
            objdocpseudo.Left = iceptleft;
            objdocpseudo.Top = icepttop;
            objdocpseudo.Width = iceptwidth;
            objdocpseudo.Height = iceptheight;
            objdocpseudo.Value = caption;
            // The pseudo is added and pushed before its extraction is built.
            m_pseudos.Add(objdocpseudo);
            this.UpdatePseudosToCOM_DLLMethod();
            Extraction objdpseudo = m_template.CreatePseudoExtraction_DLLMethod();
            int actpage = this.GetDocPage(m_lastsheetindex - 1, false);
            int actsecondpage = this.GetDocPage(m_lastsheetindex - 1, true);

            // Same page rule as the other anchor methods: 0 when pageidx is 1, otherwise -1.
            int datalocation = -1;
            if (pageidx == 1)
            {
                datalocation = 0;
            }
            else if (pageidx == actpage)
            {
                datalocation = -1;
            }
            else if (pageidx < 1 || pageidx > actsecondpage)
            {
                datalocation = -1;
            }
            objdpseudo.DataLocation = datalocation;
            objdpseudo.CaptionSearch = caption;
            objdpseudo.Name = strpseudo;
            objdpseudo.Region = new Region();
            objdpseudo.Region.Left = left;
            objdpseudo.Region.Top = top;
            objdpseudo.Region.Width = width;
            objdpseudo.Region.Height = height;
            m_template.PseudoExtractions.Add(objdpseudo);
            // A new AnchorRef replaces whatever reference that side held; top anchors get XOffset
            // and YOffset, bottom anchors only YOffset from the table's bottom edge.
            if (btop)
            {
                objextract.TopAnchorRef = new AnchorRef();
                objextract.TopAnchorRef.Name = strpseudo;
                objextract.TopAnchorRef.XOffset = objextract.Left - iceptleft;
                objextract.TopAnchorRef.YOffset = objextract.Top - icepttop;
            }
            else
            {
                objextract.BottomAnchorRef = new AnchorRef();
                objextract.BottomAnchorRef.Name = strpseudo;
                objextract.BottomAnchorRef.YOffset = objextract.Top + objextract.Height - icepttop;
            }
            //recalculate grid offsets here
            this.RecalculateGridOffsets(pageidx, objextract);
            m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            if (!this.CalculateLineLevelData(ref strerrmsg))
            {
                return false;
            }
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Removes one named column from the page's table; the table boundary, grid offsets and
        /// line-level data are not recalculated here.
        /// </summary>
        public override bool DeleteTableExtractionBoundaryColumn(int pageidx,
                         string name,
                         ref string strerrmsg)   
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.DeleteTableExtractionBoundaryColumn", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            TableExtract objextract = this.GetTableExtract(pageidx);
            if (objextract == null)
            {
                strerrmsg = "Unable to set table extract location";
                return false;
            }
            // FindColumn is the only lookup, so a name it does not match fails with a message and
            // leaves the columns unchanged.
            ColumnExtract delcol = objextract.FindColumn(name);
            if (delcol == null)
            {
                strerrmsg = "Cannot find specified column name";
                return false;
            }
            objextract.Columns.Remove(delcol);
            m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Deletes the page's whole table extraction from the template, then runs the update calls
        /// and rebuilds line-level data.
        /// </summary>
        public override bool DeleteTableExtractionBoundary(int pageidx, ref string strerrmsg)  
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.DeleteTableExtractionBoundary", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            // useidx starts at 1 and is passed by reference to this GetTableExtract overload; its
            // value is not read afterwards.
            int useidx = 1;
            TableExtract objextract = this.GetTableExtract(pageidx, ref useidx);
            if (objextract == null)
            {
                strerrmsg = "Unable to set table extract location";
                return false;
            }
            m_template.DeleteTableExtract(objextract);
            m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            //UPdate com in relevant data - specifically grid subrows need update
            if (!this.CalculateLineLevelData(ref strerrmsg))
            {
                return false;
            }
            SetTemplateIsDirty(true);//line level properties need to be saved
            return true;
        }

        /// <summary>
        /// Returns three strings: OCR pages, flatten-duplex and line-level settings, in that order,
        /// the same order SaveMainProperties takes them.
        /// </summary>
        public override string[] GetMainProperties()
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetMainProperties", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            string[] retarr = new string[3];
            retarr[0] = m_template.OCRPages.ToString();
            retarr[1] = m_template.FlattenDuplex.ToString();
            retarr[2] = m_template.LineLevel.ToString();

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetMainProperties successfully completed", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);
           
            return retarr;
        }

        /// <summary>
        /// Packs line-level settings into one array: five scalar values, then the header condition
        /// count and three strings per condition, the end condition count and three per condition,
        /// and the rule count and three per rule.
        /// </summary>
        public override string[] GetLineLevelProperties(ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetLineLevelProperties", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            int hdrcnt = m_template.LineDataHdrConditions.Count;
            int footcnt = m_template.LineDataEndConditions.Count;
            int rulecnt = m_template.LineDataRules.Count;
            // For 2 header conditions, 1 end condition and 0 rules the length is 6 + 6 + 1 + 3 + 1
            // + 0 = 17.
            int valarrlen = 6 + (hdrcnt * 3) + 1 + (footcnt * 3) + 1 + (rulecnt * 3);
            string[] retarr = new string[valarrlen];
            // ptr starts on the header count slot and is increased before every write, so with 2
            // headers and 1 end condition the headers fill 6 to 11, the end count sits at 12, the
            // condition at 13 to 15 and the rule count at 16.
            int ptr = 5;
            retarr[0] = m_template.LineDataPartition.ToString();
            retarr[1] = m_template.LineDataDiscardStart.ToString();
            retarr[2] = m_template.LineDataDiscardEnd.ToString();
            retarr[3] = m_template.LineDataEntitySpaceMax;
            retarr[4] = m_template.LineDataRowSpaceMax;
            retarr[5] = m_template.LineDataHdrConditions.Count.ToString();
            foreach (Expression objexpr in m_template.LineDataHdrConditions)
            {
                ptr ++;
                retarr[ptr] = objexpr.Name;
                ptr ++;
                retarr[ptr] = objexpr.Operation;
                ptr ++;
                retarr[ptr] = objexpr.Value;
            }
            ptr ++;
            retarr[ptr] = m_template.LineDataEndConditions.Count.ToString();
            foreach (Expression objexpr in m_template.LineDataEndConditions)
            {
                ptr ++;
                retarr[ptr] = objexpr.Name;
                ptr ++;
                retarr[ptr] = objexpr.Operation;
                ptr ++;
                retarr[ptr] = objexpr.Value;
            }
            ptr ++;
            retarr[ptr] = m_template.LineDataRules.Count.ToString();
            foreach (LineDataRule objrule in m_template.LineDataRules)
            {
                ptr ++;
                retarr[ptr] = objrule.PropagateFrom;
                ptr ++;
                retarr[ptr] = objrule.PropagateTo;
                ptr ++;
                retarr[ptr] = objrule.PropagateRows;
            }

            return retarr;
        }

        /// <summary>
        /// Stores the three main template properties after the permission check and runs the
        /// template update; the document update and line-level rebuild are not run.
        /// </summary>
        public override bool SaveMainProperties(
           int ocrpages,
           int flattenduplex,
           int linelevel,
           ref string strerrmsg)       
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SaveMainProperties", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);
            // Bits 1, 8 and 128 of m_permissions must all be set; missing any one refuses the save
            // with nothing changed.
            if ((m_permissions & 1) == 0 ||
               (m_permissions & 8) == 0 ||
               (m_permissions & 128) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }

            m_template.OCRPages = ocrpages;
            m_template.FlattenDuplex = flattenduplex;
            m_template.LineLevel = linelevel;
            m_template.UpdateToCOM_DLLMethod();
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Replaces the line-level settings from the caller's values, rebuilding header conditions,
        /// end conditions and propagation rules from string arrays of three entries each.
        /// </summary>
        public override bool SaveLineLevelProperties(
           int rowpartitionmode,
           int discardheader,
           int discardfooter,
           string entityspacemax,
           string subrowspacemax,
           List<String[]> headerconditions,
           List<String[]> footerconditions,
           List<String[]> rules,
           ref string strerrmsg)       
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SaveLineLevelProperties", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);
            if ((m_permissions & 1) == 0 ||
               (m_permissions & 8) == 0 ||
               (m_permissions & 128) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }

            m_template.LineDataPartition = rowpartitionmode;
            m_template.LineDataDiscardStart = discardheader;
            m_template.LineDataDiscardEnd = discardfooter;
            m_template.LineDataEntitySpaceMax = entityspacemax;
            m_template.LineDataRowSpaceMax = subrowspacemax;
            // Each list is cleared and rebuilt, so the caller must send the complete set; an empty
            // list removes all entries of that kind.
            m_template.LineDataHdrConditions.Clear();
            foreach (string[] strarr in headerconditions)
            {
                // Arrays not exactly three long are skipped without an error, so a malformed entry
                // just disappears from the saved list.
                if (strarr.Length == 3)
                {
                    Expression objexpr = new Expression();
                    objexpr.Name = strarr[0];
                    objexpr.Operation = strarr[1];
                    objexpr.Value = strarr[2];
                    m_template.LineDataHdrConditions.Add(objexpr);
                }
            }
            m_template.LineDataEndConditions.Clear();
            foreach (string[] strarr in footerconditions)
            {
                if (strarr.Length == 3)
                {
                    Expression objexpr = new Expression();
                    objexpr.Name = strarr[0];
                    objexpr.Operation = strarr[1];
                    objexpr.Value = strarr[2];
                    m_template.LineDataEndConditions.Add(objexpr);
                }
            }
            m_template.LineDataRules.Clear();
            foreach (string[] strarr in rules)
            {
                if (strarr.Length == 3)
                {
                    LineDataRule objrule = new LineDataRule();
                    objrule.PropagateFrom = strarr[0];
                    objrule.PropagateTo = strarr[1];
                    objrule.PropagateRows = strarr[2];
                    m_template.LineDataRules.Add(objrule);
                }
            }

            m_template.UpdateToCOM_DLLMethod();
            SetTemplateIsDirty(true); //some settings like gridsubindex being assigned need to save template 
            return true;
        }

        /// <summary>
        /// Sets the page's table boundary, first creating the table extraction when the page has
        /// none, then widens it to cover its columns and recalculates grid offsets and line-level
        /// data.
        /// </summary>
        public override bool SaveTableExtractionBoundary(
           int pageidx,   
           int left,
           int top,
           int width,
           int height,
           ref string strerrmsg)   
        {
            bool biscustom = false;
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SaveTableExtractionBoundary", true, (int)Globals.EVENTLOGLEVELS.EVENTLOGALL);

            TableExtract objextract = null;
            objextract = GetTableExtract(pageidx);
            // With no table yet, the page is located by side position; a null page fails before
            // anything is created.
            if (objextract == null)
            {
                int idx = 1;
                int plist = 0;
                V1DocumentList.Page pg = m_pages.GetPageBySidePosition(pageidx, ref biscustom, ref plist);
                if (pg == null)
                {
                    strerrmsg = "Unexpected extraction table creation error, page reference error";
                    return false;
                }
                // The list position from GetPageBySidePosition is passed to CreateNewExtractTable
                // one higher than it was returned.
                plist++;
                // idx is 2 when GetPageBySidePosition reports the page as custom, and 1 otherwise.
                if (biscustom)
                {
                    idx = 2;
                }
                objextract = this.CreateNewExtractTable(pageidx, plist, idx, ref strerrmsg);
                if (objextract == null)
                {
                    return false;
                }
            } 
            objextract.Left = left;
            objextract.Top = top;
            objextract.Width  = width;
            objextract.Height = height;
            // The caller's rectangle may be widened here before grid offsets are recalculated, so
            // stored values can differ from the ones passed in.
            AdjustTableBoundaryToColumns(objextract);
            this.RecalculateGridOffsets(pageidx, objextract);
            m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            
            //force recalculate ext - clean up encompassing anchors. 
            if (!this.CalculateLineLevelData(ref strerrmsg))
            {
                return false;
            }
            SetTemplateIsDirty(true);//Template changed need to save template 
            return true;
        }

        /// <summary>
        /// Grows the table rectangle so it spans every column, never shrinking it: the left edge
        /// moves out to the leftmost column and the right edge out to the rightmost column edge.
        /// </summary>
        private void AdjustTableBoundaryToColumns(TableExtract objextract)
        {
            int minspan = 0;
            int maxspan = 0;
            int itemsharedcount = 0;
            // A table with no columns keeps its rectangle unchanged.
            if (objextract.Columns.Count == 0)
            {
                return;
            }
            int itemrightbead = objextract.Left + objextract.Width;
            int tmprightedge = 0;
            foreach (ColumnExtract objcolextr in objextract.Columns)
            {
                tmprightedge = objcolextr.Left + objcolextr.Width;
                // The first column seeds minspan and maxspan; later columns only widen them.
                if (itemsharedcount == 0)
                {
                    minspan = objcolextr.Left;
                    maxspan = tmprightedge;
                }
                else
                {
                    if (objcolextr.Left < minspan)
                    {
                        minspan = objcolextr.Left;
                    }
                    if (tmprightedge > maxspan)
                    {
                        maxspan = tmprightedge;
                    }
                }
                itemsharedcount++;
            }
            // Moving Left out to minspan while adding the same amount to Width keeps the right
            // edge still; table Left 100, Width 200 with a column at 80 becomes Left 80, Width
            // 220, right edge still 300.
            if (objextract.Left >= minspan)
            {
                int adjust = (objextract.Left - minspan);
                objextract.Left = minspan;
                objextract.Width = objextract.Width + adjust;
                itemrightbead = objextract.Left + objextract.Width;
            }
            // Continuing the example, a column ending at 320 makes Width 320 - 80 = 240; a right
            // edge already past maxspan is left alone.
            if (itemrightbead <= maxspan)
            {
                objextract.Width = (maxspan - objextract.Left);
            }
        }
    }
}
