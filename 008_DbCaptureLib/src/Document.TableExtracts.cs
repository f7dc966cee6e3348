/*
 * Resolves, positions and validates table extracts, the line-item grids placed on document sides,
 * and also holds template reset, page rotation and dirty-flag helpers. Two codes on each
 * TableExtract drive everything: DataLocation picks sheets (0 first, -1 last, a positive side
 * position, -6 to -11 for sheet groups) and PageExtract picks sides (0 either, 1 front, 2 back).
 * GetTableExtract decides which template extract governs a side position. AnchorTableExtract and
 * RecalculateGridOffsets convert between absolute table geometry and offsets from a top or bottom
 * anchor tag or line pseudo. SetTableExtractLocation checks permissions, removes rival extracts,
 * and tests every sheet side with the two page predicates before pushing the change to the COM
 * layer and marking the template dirty.
 */
using System;
using System.Linq;
using DbCapRemote;
using DbCapCommon;
using System.Data.SqlClient;
using DbAuditDLL;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DbCaptureLib
{
    public partial class Document : DocumentDef
    {
        /// <summary>
        /// Reports the geometry, name, value and data location of whatever the table extract's top
        /// anchor (btop true) or bottom anchor refers to. It takes the first source that exists, in
        /// this order: a tag of the anchor's name, a line pseudo extraction of that name, the
        /// secondary identification region when all four of its dimensions are nonzero, and finally
        /// the primary identification. Every output is reset first, so each branch only fills what
        /// it knows. The extract box stays zero when the source has no region. pos is the side
        /// position used to find the line pseudo.
        /// </summary>
        private void GetTableExtractAnchorData(int pos, TableExtract objtableextract, bool btop, ref string name, ref string displayname,
                           ref int datalocation,
                           ref int extractleft, ref int extracttop, ref int extractwidth, ref int extractheight,
                           ref int iceptleft, ref int icepttop, ref int iceptwidth, ref int iceptheight, ref string value,
                           ref int catagory)
        {
            int lineindex = 0;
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
            catagory = -1; //0 for primary, 1 for tag, 2 for line, 3 for secondary, -1 for none
            value = "";

            Extraction extraction = null;
            AnchorRef objanchor = null;
            if (btop)
            {
                objanchor = objtableextract.TopAnchorRef;
            }
            else
            {
                objanchor = objtableextract.BottomAnchorRef;
            }

            if (objanchor != null)
            {
                // A tag of the anchor's name wins over a pseudo of the same name, because this
                // branch always returns once a tag is found.
                Tag objtag = FindTag(objanchor.Name);
                if (objtag != null)
                {
                    extraction = objtag.Extraction;
                    if (extraction != null)
                    {
                        if (extraction.Region != null)
                        {
                            extractleft = extraction.Region.Left;
                            extracttop = extraction.Region.Top;
                            extractwidth = extraction.Region.Width;
                            extractheight = extraction.Region.Height;
                        }
                    }
                    // Name and intercept box come from the tag even when it has no extraction,
                    // which leaves the extract box at zero. A tag without a Field reports its own
                    // name as the display name.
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
                    catagory = 1;
                    return;
                }
                extraction = this.m_template.FindPseudoExtraction(objanchor.Name, ref lineindex);
                if (extraction != null)
                {
                    if (extraction.Region != null)
                    {
                        extractleft = extraction.Region.Left;
                        extracttop = extraction.Region.Top;
                        extractwidth = extraction.Region.Width;
                        extractheight = extraction.Region.Height;
                    }
                    // For a pseudo, the value is the caption search text and the name is the
                    // extraction's name, not the found instance's.
                    value = extraction.CaptionSearch;
                    name = extraction.Name;
                    // The pseudo instance found on side pos supplies the intercept box, and its
                    // Value becomes the display name. If no instance is found on that side,
                    // displayname stays empty and the intercept box stays zero.
                    DocumentPseudo dp = this.FindLinePseudo(objanchor.Name, pos);
                    if (dp != null)
                    {
                        displayname = dp.Value;
                        iceptleft = dp.Left;
                        icepttop = dp.Top;
                        iceptwidth = dp.Width;
                        iceptheight = dp.Height;
                    }
                    // The front and back side positions of the last sheet bound the accepted
                    // range. m_lastsheetindex is one-based, which is why one is subtracted.
                    int _DlocFront = this.GetDocPage(this.m_lastsheetindex - 1, false);
                    int _DlocBack = this.GetDocPage(this.m_lastsheetindex - 1, true);

                    // Normalizes the pseudo's location. 0 (first sheet) becomes side 1, -1 (last
                    // sheet) becomes the last sheet's front position, and any other value below 1
                    // or beyond the last sheet's back position becomes -1. Example: if the last
                    // sheet's sides are 5 and 6, -1 gives 5, 3 stays 3, and both 7 and -6 give -1.
                    datalocation = extraction.DataLocation;
                    if (datalocation == 0)
                    {
                        datalocation = 1;
                    }
                    else if (datalocation == -1)
                    {
                        datalocation = _DlocFront;
                    }
                    else if ((datalocation < 1) || (datalocation > _DlocBack))
                    {
                        datalocation = -1;
                    }
                    catagory = 2;
                    return;
                }
            }
            // The secondary region is used only when left, top, width and height are all nonzero,
            // so a region starting at x 0 counts as absent. For both identification fallbacks the
            // extract and intercept boxes are identical.
            if (this.m_secondaryid.Left != 0 && this.m_secondaryid.Top != 0 && this.m_secondaryid.Width != 0 && this.m_secondaryid.Height != 0)
            {
                name = "Secondary_Identification";
                displayname = "Secondary_Identification";
                iceptleft = this.m_secondaryid.Left;
                icepttop = this.m_secondaryid.Top;
                iceptwidth = this.m_secondaryid.Width;
                iceptheight = this.m_secondaryid.Height;
                extractleft = iceptleft;
                extracttop = icepttop;
                extractwidth = iceptwidth;
                extractheight = iceptheight;
                // Text is preferred; Value is used only when Text is exactly the empty string.
                if (this.m_secondaryid.Text != "")
                {
                    value = this.m_secondaryid.Text;
                }
                else
                {
                    value = this.m_secondaryid.Value;
                }
                datalocation = this.m_secondaryid.DataLocation;
                catagory = 3;
                return;
            }

            // This is the unconditional last resort, so every call ends with some source. Primary
            // data is copied even when its box is all zero.
            name = "Primary_Identification";
            displayname = "Primary_Identification";
            iceptleft = this.m_primaryid.Left;
            icepttop = this.m_primaryid.Top;
            iceptwidth = this.m_primaryid.Width;
            iceptheight = this.m_primaryid.Height;
            extractleft = iceptleft;
            extracttop = icepttop;
            extractwidth = iceptwidth;
            extractheight = iceptheight;
            if (this.m_primaryid.Text != "")
            {
                value = this.m_primaryid.Text;
            }
            else
            {
                value = this.m_primaryid.Value;
            }
            datalocation = this.m_primaryid.DataLocation;
            catagory = 0;
        }

        /// <summary>
        /// Returns the extract that governs side pos, moved onto its anchors when it has any, or
        /// null when no extract covers pos. The returned object is the template's own list entry,
        /// so AnchorTableExtract rewrites its Left, Top, Height and column lefts inside the
        /// template itself.
        /// </summary>
        public TableExtract GetAnchoredTableExtract(int pos)
        {
            TableExtract objtableextract = this.GetTableExtract(pos);
            if (objtableextract == null)
            {
                return null;
            }
            if (objtableextract.TopAnchorRef != null || objtableextract.BottomAnchorRef != null)
            {
                this.AnchorTableExtract(ref objtableextract, pos);
            }

            return objtableextract;
        }

        /// <summary>
        /// Moves the table extract governing side pos to a new placement. newdatalocation takes the
        /// location codes, newsheetidx is the one-based sheet that only code -11 consults, and
        /// newpageextract is the side filter. Returns false with strerrmsg set at the first failing
        /// check. On success, the template and document are pushed to the COM layer and the
        /// template is flagged dirty.
        /// </summary>
        public override bool SetTableExtractLocation(int pos, int newdatalocation, int newsheetidx, int newpageextract, ref string strerrmsg)
        {
            // Logged on entry for every call, before any check.
            Globals.LogServerEvent(this.m_remoteaddress, this.m_sidstring, this.m_username, "DocumentDef.SetTableExtractLocation", true, 1);
            bool conflictions = false;
            bool pagedata = false;
            TableExtract objactivetableextract = this.GetTableExtract(pos);

            // Bits 1, 8 and 16 must all be set. The permission test comes before the null test, so
            // a user without rights gets the permission message even for a side with no extract.
            if ((this.m_permissions & 1) == 0 || (this.m_permissions & 8) == 0 || (this.m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions";
                return false;
            }
            if (objactivetableextract == null)
            {
                strerrmsg = "Unable to set table extract location";
                return false;
            }
            // For every code except -11 (each sheet), the moved extract must be the only one, so
            // all other table extracts are removed before conflicts are tested. With -11, several
            // per-sheet extracts can coexist and the conflict scan decides. The removal stays in
            // effect even when a later check returns false.
            if (newdatalocation != -11)
            {
                if (!this.DeleteTableExtractionsExceptCurrent(objactivetableextract))
                {
                    strerrmsg = "Unable to set extraction table location, error while deleting";
                    return false;
                }
            }
            // pagedata starts false and comes back true only if at least one existing sheet side
            // falls inside the proposed placement. Conflicts are reported before the range result
            // is looked at.
            conflictions = this.TableExtractConflictions(newdatalocation, newsheetidx, newpageextract, ref pagedata, objactivetableextract);
            if (conflictions)
            {
                strerrmsg = "Unable to set extraction table location, confliction with another table";
                return false;
            }
            // Reached when no existing side matched the placement. Example: a back-only
            // first-sheet placement on a document whose first sheet has no back side.
            if (pagedata == false)
            {
                strerrmsg = "Unable to set table extract location, current document does not contain page range";
                return false;
            }
            // The fields are written only after every check passes. Table extracts and document
            // state are then sent to the COM layer before the dirty flag is set.
            objactivetableextract.DataLocation = newdatalocation;
            objactivetableextract.PageExtract = newpageextract;
            objactivetableextract.SheetNo = newsheetidx;
            this.m_template.UpdateTableExtractsToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            this.SetTemplateIsDirty(true);

            return true;
        }

        /// <summary>
        /// Wraps the template deletion so that any exception is logged and turned into a false
        /// result instead of propagating. SetTableExtractLocation then turns that false into an
        /// error message.
        /// </summary>
        private bool DeleteTableExtractionsExceptCurrent(TableExtract objactivetableextract)
        {
            bool ret = false;
            try
            {
                this.m_template.DeleteTableExtractionsExceptCurrent(objactivetableextract);
                ret = true;
            }
            catch (Exception ex)
            {
                Globals.LogServerEvent(this.m_remoteaddress, this.m_sidstring, this.m_username, "DocumentDef.SetTableExtractLocation: Error while deleting: " + ex.Message, true, 1);
            }
            return ret;
        }

        /// <summary>
        /// Compares by reference identity, not by value: two distinct TableExtract objects with
        /// equal fields are unequal. Null on either side gives false, so an empty side never counts
        /// as the active extract.
        /// </summary>
        private bool TableExtractionsEqual(TableExtract obj1, TableExtract obj2)
        {
            if (obj1 == null || obj2 == null)
            {
                return false;
            }
            if (obj1 == obj2)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scans sheets 1 through m_lastsheetindex, front then back (back only when BackName is not
        /// null). Returns true at the first side holding a table extract, other than
        /// objactivetableextract, that the proposed placement would cover. bpagesavailable is
        /// latched: it is only assigned while false, so one matching side keeps it true. Callers
        /// must pass it in as false, and after an early break it reflects only the sides scanned so
        /// far.
        /// </summary>
        private bool TableExtractConflictions(int newdatalocation, int newsheetidx, int newdataextract, ref bool bpagesavailable, TableExtract objactivetableextract)
        {
            bool ret = false;
            bool pagesavailable = false;
            bool itemexists = false;
            TableExtract objtableextract = null;
            V1DocumentList.Page objpage = null;

            for (int _pageorder = 1; _pageorder <= m_lastsheetindex; _pageorder++)
            {
                // m_pages.Pages is zero-based. _pageorder is the one-based sheet number that the
                // page predicates compare with 1 and m_lastsheetindex.
                objpage = this.m_pages.Pages[_pageorder - 1];
                //front side
                objtableextract = GetTableExtract(objpage.FrontPosition);
                // A side whose extract is the active one is skipped for conflicts, since moving an
                // extract cannot clash with itself. An empty side also sets itemexists, but
                // TableExtractConflictionOnPage then finds null there and returns false.
                itemexists = false;
                if (!this.TableExtractionsEqual(objactivetableextract, objtableextract))
                {
                    itemexists = true;
                }
                // Availability is computed for every side, conflicting or not, to learn whether
                // the placement lands anywhere in this document.
                pagesavailable = PageAvailableForProposedExtractTable(objpage.FrontPosition, _pageorder, false, newdatalocation, newsheetidx, newdataextract);
                if (bpagesavailable == false)
                {
                    bpagesavailable = pagesavailable;
                }
                if (itemexists)
                {
                    ret = TableExtractConflictionOnPage(objpage.FrontPosition, _pageorder, false, newdatalocation, newsheetidx, newdataextract);
                }
                // ret is only assigned when itemexists is true, and a true value always breaks the
                // loop, so a skipped side leaves ret false.
                if (ret == true)
                {
                    break;
                }
                //back side
                if (objpage.BackName != null)
                {
                    objtableextract = GetTableExtract(objpage.BackPosition);
                    itemexists = false;
                    if (!TableExtractionsEqual(objactivetableextract, objtableextract))
                    {
                        itemexists = true;
                    }
                    // The back side uses the same sheet number as the front, with bback true, so
                    // only filters 0 and 2 can accept it.
                    pagesavailable = PageAvailableForProposedExtractTable(objpage.BackPosition, _pageorder, true, newdatalocation, newsheetidx, newdataextract);
                    if (bpagesavailable == false)
                    {
                        bpagesavailable = pagesavailable;
                    }
                    if (itemexists)
                    {
                        ret = TableExtractConflictionOnPage(objpage.BackPosition, _pageorder, true, newdatalocation, newsheetidx, newdataextract);
                    }
                    if (ret == true)
                    {
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Decides whether side pageidx on sheet sheetidx (bback true for a back side) falls inside
        /// a proposed placement. newdataextract filters sides: 0 accepts either, 1 only fronts, 2
        /// only backs. Location codes: 0 first sheet, -1 last, -6 every sheet, -7 sheets strictly
        /// between first and last, -8 first plus body, -9 body plus last, -10 first and last, -11
        /// only sheet newsheetidx. Any other value matches just the side whose position equals it,
        /// ignoring the side filter. Unlisted negative values match nothing.
        /// </summary>
        private bool PageAvailableForProposedExtractTable(int pageidx, int sheetidx, bool bback, int newdatalocation, int newsheetidx, int newdataextract)
        {
            if (newdatalocation == 0)//first page front header
            {
                if (sheetidx == 1)
                {
                    if (!bback)
                    {
                        if (newdataextract == 0 || newdataextract == 1)
                        {
                            return true;
                        }
                    }
                    if (bback)
                    {
                        if (newdataextract == 0 || newdataextract == 2)
                        {
                            return true;
                        }
                    }
                }
            }
            else if (newdatalocation == -1)//- last page front footer
            {
                // Example with four sheets: sheetidx 4 with bback true and newdataextract 2
                // returns true. The same side with newdataextract 1 falls through to false.
                if (sheetidx == this.m_lastsheetindex)
                {
                    if (!bback)
                    {
                        if (newdataextract == 0 || newdataextract == 1)
                        {
                            return true;
                        }
                    }
                    if (bback)
                    {
                        if (newdataextract == 0 || newdataextract == 2)
                        {
                            return true;
                        }
                    }
                }
            }
            else //not header / footer
            {
                if (newdatalocation == pageidx)//exact page
                {
                    return true;
                }
                if (newdatalocation == -6)//all pages front
                {
                    if (!bback)
                    {
                        if (newdataextract == 0 || newdataextract == 1)
                        {
                            return true;
                        }
                    }
                    if (bback)
                    {
                        if (newdataextract == 0 || newdataextract == 2)
                        {
                            return true;
                        }
                    }
                }
                else if (newdatalocation == -7)//only body pages front
                {
                    // Body sheets exclude both ends. With m_lastsheetindex 3 only sheet 2
                    // qualifies, and with one or two sheets no side qualifies.
                    if (sheetidx > 1 && sheetidx < this.m_lastsheetindex)
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                return true;
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (newdatalocation == -8)//first body pages front
                {
                    // Every sheet except the last qualifies. On a single-sheet document, sheet 1
                    // still matches through the first clause.
                    if ((sheetidx == 1) || (sheetidx > 1 && sheetidx < this.m_lastsheetindex))
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                return true;
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (newdatalocation == -9)//last body pages front
                {
                    // Mirror of -8: every sheet except the first qualifies. On a single-sheet
                    // document, sheet 1 matches as the last sheet.
                    if ((sheetidx == this.m_lastsheetindex) || (sheetidx > 1 && sheetidx < this.m_lastsheetindex))
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                return true;
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (newdatalocation == -10)//first and last page front
                {
                    if ((sheetidx == 1) || (sheetidx == this.m_lastsheetindex))
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                return true;
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (newdatalocation == -11)//each page
                {
                    // Uses the caller's target sheet rather than a fixed range. With newsheetidx
                    // 2, only sheet 2's sides can match.
                    if (newsheetidx == sheetidx)
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                return true;
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same placement tests as PageAvailableForProposedExtractTable, but a match
        /// counts only when side pageidx already resolves to a table extract through
        /// GetTableExtract. That extract may come from any placement rule, including a sheet-group
        /// code, not only one stored for this exact side. The caller has already excluded the side
        /// holding the extract being moved.
        /// </summary>
        private bool TableExtractConflictionOnPage(int pageidx, int sheetidx, bool bback, int newdatalocation, int newsheetidx, int newdataextract)
        {
            TableExtract objtableextract = this.GetTableExtract(pageidx);
            if (newdatalocation == 0)//first page front header
            {
                if (sheetidx == 1)
                {
                    if (!bback)
                    {
                        if (newdataextract == 0 || newdataextract == 1)
                        {
                            if (objtableextract != null)
                            {
                                return true;
                            }
                        }
                    }
                    if (bback)
                    {
                        if (newdataextract == 0 || newdataextract == 2)
                        {
                            if (objtableextract != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else if (newdatalocation == -1)//- last page front footer
            {
                if (sheetidx == this.m_lastsheetindex)
                {
                    if (!bback)
                    {
                        if (newdataextract == 0 || newdataextract == 1)
                        {
                            if (objtableextract != null)
                            {
                                return true;
                            }
                        }
                    }
                    if (bback)
                    {
                        if (newdataextract == 0 || newdataextract == 2)
                        {
                            if (objtableextract != null)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            else //not header / footer
            {
                // An exact side position counts as a conflict only when the caller checks this
                // side and an extract is present.
                if (newdatalocation == pageidx)//exact page
                {
                    if (objtableextract != null)
                    {
                        return true;
                    }
                }
                // Example: moving to -6 with side filter 1 on a two-sheet document conflicts if
                // either front resolves to another extract. A back side holding an extract is
                // ignored, because the filter excludes backs.
                if (newdatalocation == -6)//all pages front
                {
                    if (!bback)
                    {
                        if (newdataextract == 0 || newdataextract == 1)
                        {
                            if (objtableextract != null)
                            {
                                return true;
                            }
                        }
                    }
                    if (bback)
                    {
                        if (newdataextract == 0 || newdataextract == 2)
                        {
                            if (objtableextract != null)
                            {
                                return true;
                            }
                        }
                    }
                }
                else if (newdatalocation == -7)//only body pages front
                {
                    if (sheetidx > 1 && sheetidx < this.m_lastsheetindex)
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else if (newdatalocation == -8)//first body pages front
                {
                    if ((sheetidx == 1) || (sheetidx > 1 && sheetidx < this.m_lastsheetindex))
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else if (newdatalocation == -9)//last body pages front
                {
                    if ((sheetidx == this.m_lastsheetindex) || (sheetidx > 1 && sheetidx < this.m_lastsheetindex))
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else if (newdatalocation == -10)//first and last page front
                {
                    if ((sheetidx == 1) || (sheetidx == this.m_lastsheetindex))
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                else if (newdatalocation == -11)//each page
                {
                    if (newsheetidx == sheetidx)
                    {
                        if (!bback)
                        {
                            if (newdataextract == 0 || newdataextract == 1)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                        if (bback)
                        {
                            if (newdataextract == 0 || newdataextract == 2)
                            {
                                if (objtableextract != null)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the extract resolved for side pageidx is a different object from
        /// objactivetableextract, including when exactly one of the two is null. bback has no
        /// effect on the result.
        /// </summary>
        private bool ExtractionExistsOnCurrentPage(int pageidx, bool bback, TableExtract objactivetableextract)
        {
            TableExtract objtableextract = this.GetTableExtract(pageidx);
            if (objtableextract != objactivetableextract)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Convenience overload that discards the list index of the matched extract.
        /// </summary>
        public TableExtract GetTableExtract(int pos)
        {
            int _foundidx = 0;
            return GetTableExtract(pos, ref _foundidx);
        }

        /// <summary>
        /// Resolves which template table extract governs side position pos, and returns its index
        /// in m_template.TableExtractions through foundidx. foundidx is -1 when nothing matches and
        /// is left untouched when pos is not a known side. Extracts are scanned in list order. An
        /// extract whose DataLocation equals pos wins outright and stops the scan, and a -11
        /// extract for this sheet also stops it. Every other rule only fills an empty result, so
        /// the first matching group rule wins unless a later exact or per-sheet entry overrides it.
        /// </summary>
        public TableExtract GetTableExtract(int pos, ref int foundidx)
        {
            TableExtract retextract = null;
            int _foundindex = 0;
            bool bback = false;
            V1DocumentList.Page objpage = null;
            int itableindex = 0;
            // GetPageBySidePosition reports whether pos is a back side and gives the page's index.
            // Adding one makes _foundindex the one-based sheet number that is compared with 1 and
            // m_lastsheetindex.
            objpage = m_pages.GetPageBySidePosition(pos, ref bback, ref _foundindex);
            _foundindex = _foundindex + 1;
            if (objpage == null)
            {
                return null;
            }
            foundidx = -1;
            foreach (TableExtract t_extract in m_template.TableExtractions)
            {
                // Example with three sheets and pos on sheet 2's back: a first-sheet extract (0)
                // is passed over. A -7 extract matches if its PageExtract is 0 or 2; with
                // PageExtract 1 it does not, and later entries get a turn.
                if (t_extract.DataLocation == 0 && retextract == null)//First Page  header
                {
                    if (_foundindex == 1)
                    {
                        if (t_extract.PageExtract == 0)
                        {
                            retextract = t_extract;
                        }
                        else if (t_extract.PageExtract == 1)
                        {
                            if (!bback)
                            {
                                retextract = t_extract;
                            }
                        }
                        else if (t_extract.PageExtract == 2)
                        {
                            if (bback)
                            {
                                retextract = t_extract;
                            }
                        }
                        if (retextract != null)
                        {
                            foundidx = itableindex;
                        }
                    }
                }
                else if (t_extract.DataLocation == -1 && retextract == null)//last Page  footer
                {
                    if (_foundindex == this.m_lastsheetindex)
                    {
                        if (t_extract.PageExtract == 0)
                        {
                            retextract = t_extract;
                        }
                        else if (t_extract.PageExtract == 1)
                        {
                            if (!bback)
                            {
                                retextract = t_extract;
                            }
                        }
                        else if (t_extract.PageExtract == 2)
                        {
                            if (bback)
                            {
                                retextract = t_extract;
                            }
                        }
                        if (retextract != null)
                        {
                            foundidx = itableindex;
                        }
                    }
                }
                else //not the header / footer
                {

                    // An exact-position entry overrides any earlier group match, including one
                    // already stored in retextract.
                    if (t_extract.DataLocation == pos)
                    {
                        retextract = t_extract;
                        foundidx = itableindex;

                        break;
                    }
                    else if (t_extract.DataLocation == -6 && retextract == null)//all pages  front
                    {
                        // Every real sheet lies in 1..m_lastsheetindex, so -6 is limited only by
                        // the side filter.
                        if (_foundindex >= 1 && _foundindex <= this.m_lastsheetindex)
                        {
                            if (t_extract.PageExtract == 0)
                            {
                                retextract = t_extract;
                            }
                            else if (t_extract.PageExtract == 1)
                            {
                                if (!bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                            else if (t_extract.PageExtract == 2)
                            {
                                if (bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                            if (retextract != null)
                            {
                                foundidx = itableindex;
                            }
                        }
                    }
                    else if (t_extract.DataLocation == -7 && retextract == null)//all Body pages  front
                    {
                        if (_foundindex > 1 && _foundindex < this.m_lastsheetindex)
                        {
                            if (t_extract.PageExtract == 0)
                            {
                                retextract = t_extract;
                            }
                            else if (t_extract.PageExtract == 1)
                            {
                                if (!bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                            else if (t_extract.PageExtract == 2)
                            {
                                if (bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                        }
                        if (retextract != null)
                        {
                            foundidx = itableindex;
                        }
                    }
                    else if (t_extract.DataLocation == -8 && retextract == null)//first Body pages  front
                    {
                        if (_foundindex == 1 || (_foundindex > 1 && _foundindex < this.m_lastsheetindex))
                        {
                            if (t_extract.PageExtract == 0)
                            {
                                retextract = t_extract;
                            }
                            else if (t_extract.PageExtract == 1)
                            {
                                if (!bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                            else if (t_extract.PageExtract == 2)
                            {
                                if (bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                        }
                        if (retextract != null)
                        {
                            foundidx = itableindex;
                        }
                    }
                    else if (t_extract.DataLocation == -9 && retextract == null)//last Body pages  front
                    {
                        if (_foundindex == this.m_lastsheetindex || (_foundindex > 1 && _foundindex < this.m_lastsheetindex))
                        {
                            if (t_extract.PageExtract == 0)
                            {
                                retextract = t_extract;
                            }
                            else if (t_extract.PageExtract == 1)
                            {
                                if (!bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                            else if (t_extract.PageExtract == 2)
                            {
                                if (bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                        }
                        if (retextract != null)
                        {
                            foundidx = itableindex;
                        }
                    }
                    else if (t_extract.DataLocation == -10 && retextract == null)//first and last page  front
                    {
                        if (_foundindex == 1 || _foundindex == this.m_lastsheetindex)
                        {
                            if (t_extract.PageExtract == 0)
                            {
                                retextract = t_extract;
                            }
                            else if (t_extract.PageExtract == 1)
                            {
                                if (!bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                            else if (t_extract.PageExtract == 2)
                            {
                                if (bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                        }
                        if (retextract != null)
                        {
                            foundidx = itableindex;
                        }
                    }
                    else if (t_extract.DataLocation == -11)//each pages
                    {
                        // SheetNo holds the one-based sheet chosen for this extract. The break
                        // happens as soon as the sheet matches, even if the side filter rejects
                        // the extract, so later entries are not consulted for that sheet.
                        if (t_extract.SheetNo == _foundindex)
                        {
                            if (t_extract.PageExtract == 0)
                            {
                                retextract = t_extract;
                            }
                            else if (t_extract.PageExtract == 1)
                            {
                                if (!bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                            else if (t_extract.PageExtract == 2)
                            {
                                if (bback)
                                {
                                    retextract = t_extract;
                                }
                            }
                            if (retextract != null)
                            {
                                foundidx = itableindex;
                            }
                            break;
                        }
                    }
                }
                // itableindex counts every entry scanned, so foundidx is the matched entry's
                // position within TableExtractions.
                itableindex = itableindex + 1;
            }
            return retextract;
        }

        /// <summary>
        /// Inverse of AnchorTableExtract: after the table's absolute box has been edited, stores
        /// its distance from each anchor as found on side datalocation. The top anchor keeps
        /// XOffset (table left minus anchor left) and YOffset (table top minus anchor top). The
        /// bottom anchor keeps only YOffset, measured from the table's bottom edge. Example: table
        /// top 500 and height 300, with the top anchor at 420 and the bottom anchor at 760, give
        /// offsets 80 and 40.
        /// </summary>
        private void RecalculateGridOffsets(int datalocation, TableExtract objtableextract)
        {
            DocumentPseudo dp = null;
            Tag objtag = null;
            if (objtableextract.TopAnchorRef != null)
            {
                // A line pseudo found on that side takes precedence over a tag of the same name. A
                // pseudo with an all-zero box leaves the offsets unchanged and the tag is not
                // consulted.
                dp = this.FindLinePseudo(objtableextract.TopAnchorRef.Name, datalocation);
                if (dp != null)
                {
                    if (dp.Left != 0 || dp.Top != 0 || dp.Width != 0 || dp.Height != 0)
                    {
                        objtableextract.TopAnchorRef.XOffset = objtableextract.Left - dp.Left;
                        objtableextract.TopAnchorRef.YOffset = objtableextract.Top - dp.Top;
                    }
                }
                else
                {
                    objtag = FindTag(objtableextract.TopAnchorRef.Name);
                    if (objtag != null)
                    {
                        objtableextract.TopAnchorRef.XOffset = objtableextract.Left - objtag.Left;
                        objtableextract.TopAnchorRef.YOffset = objtableextract.Top - objtag.Top;
                    }
                }
            }
            // The bottom offset is measured from the table's bottom edge rather than its top, so
            // the table's height can be rebuilt when re-anchoring.
            int tablebottom = objtableextract.Top + objtableextract.Height;
            if (objtableextract.BottomAnchorRef != null)
            {
                dp = this.FindLinePseudo(objtableextract.BottomAnchorRef.Name, datalocation);
                if (dp != null)
                {
                    if (dp.Left != 0 || dp.Top != 0 || dp.Width != 0 || dp.Height != 0)
                    {
                        objtableextract.BottomAnchorRef.YOffset = tablebottom - dp.Top;
                    }
                }
                else
                {
                    objtag = FindTag(objtableextract.BottomAnchorRef.Name);
                    if (objtag != null)
                    {
                        objtableextract.BottomAnchorRef.YOffset = tablebottom - objtag.Top;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the table onto its anchors for side datalocation. The new left and top come from
        /// the top anchor plus its offsets. The bottom edge comes from the bottom anchor's top plus
        /// its YOffset, and the height is that bottom minus the new top. Without a resolved top
        /// anchor the original left and top remain; without a resolved bottom anchor the height is
        /// unchanged, so the table shifts without resizing. The object passed in is modified in
        /// place.
        /// </summary>
        public void AnchorTableExtract(ref TableExtract objtableextract, int datalocation)
        {
            DocumentPseudo dp = null;
            Tag objtag = null;
            int origleft = objtableextract.Left;
            int anchorleft = objtableextract.Left;
            int anchortop = objtableextract.Top;
            int anchorheight = objtableextract.Height;
            // Same precedence as RecalculateGridOffsets: the line pseudo comes first, and the tag
            // is used only when no pseudo is found.
            if (objtableextract.TopAnchorRef != null)
            {
                dp = this.FindLinePseudo(objtableextract.TopAnchorRef.Name, datalocation);
                if (dp != null)
                {
                    if (dp.Left != 0 || dp.Top != 0 || dp.Width != 0 || dp.Height != 0)
                    {
                        anchorleft = dp.Left + objtableextract.TopAnchorRef.XOffset;
                        anchortop = dp.Top + objtableextract.TopAnchorRef.YOffset;
                    }
                }
                else
                {
                    objtag = FindTag(objtableextract.TopAnchorRef.Name);
                    if (objtag != null)
                    {
                        anchorleft = objtag.Left + objtableextract.TopAnchorRef.XOffset;
                        anchortop = objtag.Top + objtableextract.TopAnchorRef.YOffset;
                    }
                }
            }
            // If only the top anchor resolves, tablebottom goes unused and the height carries
            // over. If only the bottom anchor resolves, the height is measured from the original
            // top.
            int tablebottom = objtableextract.Top + objtableextract.Height;
            if (objtableextract.BottomAnchorRef != null)
            {
                dp = this.FindLinePseudo(objtableextract.BottomAnchorRef.Name, datalocation);
                if (dp != null)
                {
                    if (dp.Left != 0 || dp.Top != 0 || dp.Width != 0 || dp.Height != 0)
                    {
                        // Example: a top anchor found at 420 with YOffset 80 gives top 500. A
                        // bottom anchor at 760 with YOffset 40 gives bottom 800 and height 300.
                        tablebottom = dp.Top + objtableextract.BottomAnchorRef.YOffset;
                        anchorheight = tablebottom - anchortop;
                    }
                }
                else
                {
                    objtag = FindTag(objtableextract.BottomAnchorRef.Name);
                    if (objtag != null)
                    {
                        tablebottom = objtag.Top + objtableextract.BottomAnchorRef.YOffset;
                        anchorheight = tablebottom - anchortop;
                    }
                }
            }
            objtableextract.Left = anchorleft;
            objtableextract.Top = anchortop;
            objtableextract.Height = anchorheight;
            // origleft was captured before Left was overwritten, which is what allows each
            // column's offset to be measured. Example: the table moves from 100 to 160, so a
            // column at 130 moves to 190.
            foreach (ColumnExtract objcoloffset in objtableextract.Columns)
            {
                int coloffset = objcoloffset.Left - origleft;
                objcoloffset.Left = objtableextract.Left + coloffset;
            }
        }

        /// <summary>
        /// Maps a tag's proposed side position ndatalocationin to the location code to store in
        /// npagelocation. Returns false when the side is on the first sheet, the tag's
        /// DefaultDataLocation is 0 or -10, and that sheet has no back; the same applies on the
        /// last sheet for -1 or -11. Following its comments, this mapping treats 0 and -1 as front
        /// header and footer and -10 and -11 as back header and footer. npagelocation becomes -100
        /// when the side already corresponds to the field's current DataLocation. At least one page
        /// must exist.
        /// </summary>
        public bool EvaluateGeneralExtractionPage(int ndatalocationin,
                                                  Tag objtag,
                                                  int lastsheetindex,
                                                  ref int npagelocation)
        {
            // These are the front and back side positions of the first sheet and of the last
            // sheet. On a one-sheet document, both pairs name the same sides.
            int _DlocFront = this.GetDocPage(0, false);
            int _DlocBack = this.GetDocPage(0, true);
            int _LDlocFront = this.GetDocPage(this.m_lastsheetindex - 1, false);
            int _LDlocBack = this.GetDocPage(this.m_lastsheetindex - 1, true);
            int lSides = this.m_pages.GetSidesCount();
            int lpagescount = this.m_pages.Pages.Count;
            V1DocumentList.Page firstpage = this.m_pages.Pages[0];
            bool bfirstpagehasback = !string.IsNullOrEmpty(firstpage.BackName);
            V1DocumentList.Page lastpage = this.m_pages.Pages[(this.m_lastsheetindex - 1)];
            bool blastpagehasback = !string.IsNullOrEmpty(lastpage.BackName);
            
            // The sheet-end checks use DefaultDataLocation, while the mapping below uses
            // Field.DataLocation.
            if (ndatalocationin == _DlocFront || ndatalocationin == _DlocBack)
            {
                if (objtag.DefaultDataLocation == 0 || objtag.DefaultDataLocation == -10)
                {
                    if (bfirstpagehasback == false)
                    {
                        return false;
                    }
                }
            }
            if (ndatalocationin == _LDlocFront || ndatalocationin == _LDlocBack)
            {
                if (objtag.DefaultDataLocation == -1 || objtag.DefaultDataLocation == -11)
                {
                    if (blastpagehasback == false)
                    {
                        return false;
                    }
                }
            }
            // objtag.Field must be present from here on.
            int ntagdloc = objtag.Field.DataLocation;
            npagelocation = ndatalocationin;
            // On a one-sheet document, the front can only duplicate a 0 or -1 code and the back a
            // -10 or -11 code. Any other combination returns the input position unchanged.
            if (lpagescount == 1)
            {
                if (ndatalocationin == _DlocFront)
                {
                    if (ntagdloc == 0 || ntagdloc == -1)
                    {
                        npagelocation = -100;
                        return true;
                    }
                }
                if (ndatalocationin == _DlocBack)
                {
                    if (ntagdloc == -10 || ntagdloc == -11)
                    {
                        npagelocation = -100;
                        return true;
                    }
                }
                return true;
            }
            // Order matters: the duplicate checks run first, then a direct match with the field's
            // location, and only then the conversion of first- and last-sheet sides to header and
            // footer codes. Example on several sheets: input equal to the first sheet's front
            // while the field holds 3 gives 0, and a middle side position stays as given.
            if (ndatalocationin == _DlocFront && ntagdloc == 0)
            {//front location is header, check for dupe
                npagelocation = -100;
            }
            else if (ndatalocationin == _LDlocFront && ntagdloc == -1)
            {//front location is footer, check for dupe
                npagelocation = -100;
            }
            else if (ndatalocationin == _DlocBack && ntagdloc == -10)
            {//back location is header, check for dupe
                npagelocation = -100;
            }
            else if (ndatalocationin == _LDlocBack && ntagdloc == -11)
            {//back location is footer, check for dupe
                npagelocation = -100;
            }
            else if (ndatalocationin == ntagdloc)
            {
                npagelocation = -100;
            }
            else if (ndatalocationin == _DlocFront)
            {//front location is header
                npagelocation = 0;
            }
            else if (ndatalocationin == _LDlocFront)
            {//front location is footer
                npagelocation = -1;
            }
            else if (ndatalocationin == _DlocBack)
            {//back location is header
                npagelocation = -10;
            }
            else if (ndatalocationin == _LDlocBack)
            {//back location is footer
                npagelocation = -11;
            }
            return true;
        }

        /// <summary>
        /// Stores value as the rotation of whichever side posidx names, front or back. Only the
        /// page object changes: no permission test, dirty flag or COM update happens here. Returns
        /// false with a message when posidx is not a known side.
        /// </summary>
        public override bool SetRotation(int posidx, int value, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetRotation", true, 1);
            bool bisback = false;
            V1DocumentList.Page page = this.m_pages.GetPageBySidePosition(posidx, ref bisback);
            if (page == null)
            {
                strerrmsg = "Unable to set page rotation, invalid page index";
                return false;
            }
            if (bisback == true)
            {
                page.BackRotation = value;
            }
            else
            {
                page.FrontRotation = value;
            }
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetRotation successfully completed", true, 1);
            return true;
        }
        
        
        /// <summary>
        /// Returns the cell at column colidx and row rowidx of the extracted line data as seven
        /// strings. In order: item name, column display name from the profile's line header at the
        /// same index, item value, item status, item message, row status and row message. An
        /// out-of-range row or column yields a single "0" element instead, so callers must check
        /// the array length.
        /// </summary>
        public override string[] GetLineItemData(int colidx, int rowidx)
         {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetLineItemData", true, 1);
            
            string[] retvals = null;
            // rowidx is validated against m_linedata before colidx is validated against that row's
            // items.
            if (rowidx < 0 || rowidx >= m_linedata.Count)
            {
                retvals = new string[1];
                retvals[0] = "0";
                return (retvals);
            }
            LineData linedata = m_linedata[rowidx];
            if (colidx < 0 || colidx >= linedata.LineItems.Count)
            {
                retvals = new string[1];
                retvals[0] = "0";
                return (retvals);
            }
            LineItemData lineitem = linedata.LineItems[colidx];
            retvals = new string[7];
            retvals[0] = lineitem.Name;
            // Line headers are indexed by the same column number, so the profile's header order is
            // taken to match the item order in every row.
            LineHeader lineheader = m_profile.LineHeaders[colidx];
            retvals[1] = lineheader.DisplayName;
            retvals[2] = lineitem.Value;
            retvals[3] = lineitem.Status.ToString();
            retvals[4] = lineitem.StatusMessage;
            retvals[5] = linedata.Status.ToString();
            retvals[6] = linedata.StatusMessage;

            return (retvals);
        }

        /// <summary>
        /// Clears every field extraction zone and every table extract, then flags and pushes both
        /// the template and the document. Bits 1, 8 and 16 are checked one at a time with the same
        /// message, so the caller cannot tell which one is missing.
        /// </summary>
        public override  bool ResetExtractions(ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ResetExtractions", true, 1);
            if ((this.m_permissions & 1) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            if ((this.m_permissions & 8) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            if ((this.m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            // Zones are removed before table extracts are cleared. Both changes stay in memory
            // until the two COM updates below.
            this.RemoveAllExtractionZones();
            this.m_template.TableExtractions.Clear();
            this.SetTemplateIsDirty(true);
            this.m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            return true;
        }

        /// <summary>
        /// Detaches each template extraction from its anchor, sets its type and location to -100,
        /// and drops its region. It then hands the anchor name to PurgeAnchorIfNotUsed, which is
        /// called only after this extraction's AnchorRef has been cleared.
        /// </summary>
        private void RemoveAllExtractionZones()
        {
            string _anchorname = "";
            foreach (Extraction _extraction in this.m_template.Extractions)
            {
                if (_extraction.AnchorRef != null)
                {
                    _anchorname = _extraction.AnchorRef.Name;
                    _extraction.AnchorRef = null;
                }
                _extraction.AnchorRef = null;
                _extraction.DataType = -100;
                _extraction.DataLocation = -100;
                _extraction.Region = null;
                if (!string.IsNullOrEmpty(_anchorname))
                {
                    this.PurgeAnchorIfNotUsed(_anchorname);
                }
            }
        }

        /// <summary>
        /// Clears only the table extracts; field zones remain. Unlike ResetExtractions, only the
        /// template is pushed to the COM layer.
        /// </summary>
        public override bool ResetLineLevelExtractions(ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ResetLineLevelExtractions", true, 1);
            if ((this.m_permissions & 1) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            if ((this.m_permissions & 8) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            if ((this.m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            this.m_template.TableExtractions.Clear();
            this.SetTemplateIsDirty(true);
            this.m_template.UpdateToCOM_DLLMethod();
            return true;
        }

        /// <summary>
        /// Clears the field extraction zones but keeps the table extracts, then pushes both the
        /// template and the document.
        /// </summary>
        public override bool ResetTagExtractions(ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ResetTagExtractions", true, 1);
            if ((this.m_permissions & 1) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            if ((this.m_permissions & 8) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            if ((this.m_permissions & 16) == 0)
            {
                strerrmsg = "You do not have the required permissions.";
                return false;
            }
            this.RemoveAllExtractionZones();
            this.SetTemplateIsDirty(true);
            this.m_template.UpdateToCOM_DLLMethod();
            this.UpdateToCOM_DLLMethod(false);
            return true;
        }

        /// <summary>
        /// Rolls the template back in the engine, then rebuilds local state. The document is
        /// refreshed from the COM layer first, so tag extraction runs against the rolled-back
        /// template, and an audit validation message is recorded last. Each availability check and
        /// the engine call can stop the sequence; strerrmsg is passed through to them.
        /// </summary>
        public override bool RollBackTemplate(ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.RollBackTemplate", true, 1);
            bool bval = false;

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

            // The engine call works on m_comengine. On failure, its message is returned unchanged
            // and no local state is refreshed.
            bval = EngineIf.dbcsRollBackTemplate(this.m_comengine, ref strerrmsg);
            if (!bval)
            {
                return false;
            }
            
            RefreshFromCOM_DLLMethod(true);
            
            // The literal first argument and the two false flags are passed as they stand. A
            // failed extraction returns false before the audit message is written.
            if (!ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
            {
                return false;
            }
            DbAuditHelper.DbAuditValidationMessage(this, m_username, m_username, m_dblienvironment, m_queueentry.DocId, 0);
            
            return (true);
        }

        /// <summary>
        /// The flag can be raised only when permission bits 1 and 8 are both set; otherwise any
        /// call clears it, so a user lacking them never leaves it set. Bit 16 is not required here.
        /// </summary>
        public void SetTemplateIsDirty(bool bval)
        {
            if ((this.m_permissions & 1) != 0 && (this.m_permissions & 8) != 0)
            {
                this.m_templateisdirty = bval;
            }
            else
            {
                this.m_templateisdirty = false;
            }
        }
        /// <summary>
        /// Same permission rule as SetTemplateIsDirty, applied to the primary identification flag.
        /// </summary>
        public void SetPrimaryIsDirty(bool bval)
        {
            if ((this.m_permissions & 1) != 0 && (this.m_permissions & 8) != 0)
            {
                this.m_primaryisdirty = bval;
            }
            else
            {
                this.m_primaryisdirty = false;
            }
        }
        /// <summary>
        /// Same permission rule as SetTemplateIsDirty, applied to the secondary identification
        /// flag.
        /// </summary>
        public void SetSecondaryIsDirty(bool bval)
        {
            if ((this.m_permissions & 1) != 0 && (this.m_permissions & 8) != 0)
            {
                this.m_secondaryisdirty = bval;
            }
            else
            {
                this.m_secondaryisdirty = false;
            }
        }
    }
}
