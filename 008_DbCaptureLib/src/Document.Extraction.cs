/*
 * Handles data capture for one document through the engine handle m_comengine. It extracts the
 * primary and secondary identifiers and field tags, switches between image and dot-matrix
 * processing, reruns OCR and saves the template. Most entry points log the call, check that the
 * engine, queue entry or template is available, and call an EngineIf function. They then refresh
 * local state and set or clear the template, primary and secondary dirty flags. SaveTemplate is
 * the shared save path. Mode toggles and OCR refresh finish by reinitializing document status and
 * writing an audit record. Lookup helpers search tags, pseudos and table extractions by
 * case-insensitive name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DbCapCommon;
using DbCapRemote;

namespace DbCaptureLib
{
    public partial class Document : DocumentDef
    {
        /// <summary>
        /// The extraction of the secondary field
        /// </summary>
        /// <param name="datalocation"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="value"></param>
        /// <param name="strerrmsg"></param>
        /// <returns></returns>
        public override bool ExtractSecondaryData(int datalocation, int left, int top, int width, int height, ref string value, ref string strerrmsg)
        {
            // Extracts the secondary identifier from the given region. The gates run in order:
            // engine, queue entry, then SecondaryConfigurationAllowed. The last gate returns false
            // without writing strerrmsg, so the caller sees whatever message it passed in. On
            // success the document tags are re-extracted and both the template and secondary dirty
            // flags are set, so a later SaveTemplate sends the secondary as changed.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ExtractSecondaryData", true, 1);

            bool bret = false;

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!QueueEntryAvailable(ref strerrmsg))
                return (false);

            if (!SecondaryConfigurationAllowed())
                return (false);

            // The region arguments and value travel by ref, so after this call value holds
            // whatever text the engine extracted. The engine may also adjust the locals, but they
            // are not returned to the caller.
            bret = EngineIf.dbcsExtractSecondaryData(m_comengine, ref datalocation, ref left, ref top, ref width, ref height,
                                                                 ref value, ref strerrmsg);
            if (!bret)
                return (false);

            // The refresh runs after the extraction and before tag re-extraction, so
            // ExtractDocumentTags works from the state the engine now holds.
            RefreshFromCOM_DLLMethod(false);

            // The "#~NONE~#" field name is the sentinel that ExtractTagData also uses to mean no
            // particular field; validate and reset are both false, so no validation or audit
            // record happens here.
            if (!ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
                return (false);

            SetTemplateIsDirty(true);
            SetSecondaryIsDirty(true);
            return (true);
        }

        /// <summary>
        /// Allows secondary extraction when the secondary id is enabled, or else when its Value
        /// parses as a positive integer. For example, Value "3" gives true, while "0", "", "-2" or
        /// "abc" give false. SetDisambiguateFlag(false) disables the secondary and sets Value to
        /// "0", so this check then fails until the secondary is enabled again.
        /// </summary>
        private bool SecondaryConfigurationAllowed()
        {
            int ipagecnt = 0;
            if (m_secondaryid.Enabled)
                return (true);

            if (int.TryParse(m_secondaryid.Value, out ipagecnt))
            {
                if (ipagecnt > 0)
                    return (true);
            }

            return (false);
        }

        /// <summary>
        /// Overload that extracts the primary identifier from the region already stored on
        /// m_primaryid, not from caller-supplied coordinates. Unlike the override below, it does
        /// not re-extract document tags or set any dirty flag, and the extracted value stays in a
        /// local.
        /// </summary>
        public bool ExtractPrimaryData(int datalocation, ref string strerrmsg)
        {
            string value = "";
            bool bret = false;
            int left = 0;
            int top = 0;
            int width = 0;
            int height = 0;

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!QueueEntryAvailable(ref strerrmsg))
                return (false);

            // FloatingTextIdRequired returning false stops the method with a false result and
            // leaves strerrmsg unchanged.
            if (!FloatingTextIdRequired())
                return (false);

            left = m_primaryid.Left;
            top = m_primaryid.Top;
            width = m_primaryid.Width;
            height = m_primaryid.Height;

            // The QueueTable2250 setting defaults to "1" when it is absent.
            string queuetable = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "QueueTable2250", "1");
            // The engine is called when the setting is anything other than "1" or the primary text
            // is null or empty. For example, with the setting "1" and primary Text "INV" nothing
            // is extracted and the method still returns true; with Text "" it extracts.
            if ((queuetable != "1") || (string.IsNullOrEmpty(m_primaryid.Text)))
            {
                bret = EngineIf.dbcsExtractPrimaryData(m_comengine, ref datalocation, ref left, ref top, ref width, ref height,
                                                                   ref value, ref strerrmsg);
                if (!bret)
                    return (false);

                RefreshFromCOM_DLLMethod(false);
            }

            return (true);
        }

        /// <summary>
        /// A generic extraction from the perspective that it has not been determined yet
        /// if the extraction is primary or secondary
        /// </summary>
        /// <param name="datalocation"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="value"></param>
        /// <param name="strerrmsg"></param>
        /// <returns></returns>
        public override bool ExtractGenericData(int datalocation,
                                                int left, int top, int width, int height,
                                                ref int iceptleft, ref int icepttop, 
                                                ref int iceptwidth, ref int iceptheight,
                                                ref string value, ref string strerrmsg)
        {
            // Extracts text from a region without tying it to the primary id, secondary id or any
            // tag. It only needs the engine, not a queue entry or template. The data type is fixed
            // at AlphaNumericUndefined. The intercept rectangle and value come back through the
            // ref parameters. No refresh or dirty flag follows, so nothing on the document
            // changes.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ExtractGenericData", true, 1);

            bool bret = false;
            int iDataType = (int)EngineIf.DataTypes.AlphaNumericUndefined;

            if (!COMAvailable(ref strerrmsg))
                return (false);

            bret = EngineIf.dbcsExtractData(m_comengine, ref datalocation, ref iDataType, ref left, ref top, ref width, ref height, 
                                                         ref iceptleft, ref icepttop, ref iceptwidth, ref iceptheight, 
                                                         ref value, ref strerrmsg);
            if (!bret)
                return (false);

            return (true);
        }

        public override bool ExtractToNonZonalTag(string name,
                                                  int datalocation,
                                                  int left, int top, int width, int height,
                                                  ref int iceptleft, ref int icepttop,
                                                  ref int iceptwidth, ref int iceptheight,
                                                  ref string value, ref string strerrmsg)
        {
            // Like ExtractGenericData, but the extracted text is stored on a named tag. The tag's
            // own DataType replaces the undefined default, so the engine extracts according to
            // that field's type.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ExtractToNoneZonalTag", true, 1);

            bool bret = false;
            int iDataType = (int)EngineIf.DataTypes.AlphaNumericUndefined;

            if (!COMAvailable(ref strerrmsg))
                return (false);

            // FindTag compares names case-insensitively, so "Total" finds a tag named "TOTAL"; an
            // unknown name ends the call before any engine work.
            Tag tag = FindTag(name);
            if (tag == null)
            {
                strerrmsg = "Unexpected error, unable to find keyed in/external field";
                return (false);
            }
            iDataType = tag.DataType;
            bret = EngineIf.dbcsExtractData(m_comengine, ref datalocation, ref iDataType, ref left, ref top, ref width, ref height,
                                                         ref iceptleft, ref icepttop, ref iceptwidth, ref iceptheight,
                                                         ref value, ref strerrmsg);
            if (!bret)
                return (false);

            // The value is written to the local tag first and then pushed back with
            // UpdateTagsToCOM_DLLMethod, so the engine's tag table sees the new value.
            tag.Value = value;

            UpdateTagsToCOM_DLLMethod();

            return (true);
        }

        /// <summary>
        /// Primary extraction of data for the primary identifier
        /// </summary>
        /// <param name="datalocation"></param>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="value"></param>
        /// <param name="strerrmsg"></param>
        /// <returns></returns>
        public override bool ExtractPrimaryData(int datalocation, int left, int top, int width, int height, ref string value, ref string strerrmsg)
        {
            // Extracts the primary identifier from the caller's region. It passes the same gates
            // as the local overload, then refreshes, re-extracts the document tags with the
            // "#~NONE~#" sentinel, and marks the template and primary as dirty. SaveTemplate reads
            // the primary dirty flag, so the next save reports the primary as changed.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ExtractPrimaryData", true, 1);

            bool bret = false;

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!QueueEntryAvailable(ref strerrmsg))
                return (false);

            if (!FloatingTextIdRequired())
                return (false);

            bret = EngineIf.dbcsExtractPrimaryData(m_comengine, ref datalocation, ref left, ref top, ref width, ref height,
                                                                ref value, ref strerrmsg);
            if (!bret)
                return (false);

            RefreshFromCOM_DLLMethod(false);

            if (!ExtractDocumentTags("#~NONE~#", false, false, ref strerrmsg))
                return (false);

            SetTemplateIsDirty(true);
            SetPrimaryIsDirty(true);
            return (true);
        }

        /// <summary>
        /// Return the defaults and values for the document-level fields for the specified
        /// document, this is not the mechanism to extract values from the document.
        /// This combines default processing with user-defined forms
        /// </summary>
        /// <returns></returns>
        public bool ExtractDocumentTags(string fieldname, bool validate, bool reset, ref string strerrmsg)
        {
            // Requires engine, queue entry and template, in that order; the first missing one ends
            // the call with its message in strerrmsg.
            bool bret = false;

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!QueueEntryAvailable(ref strerrmsg))
                return (false);

            if (!TemplateAvailable(ref strerrmsg))
                return (false);

            // fieldname, validate and reset are passed by ref, so the engine may change them. The
            // validate check below reads the value after this call.
            bret = EngineIf.dbcsExtractDocumentTags(m_comengine, ref fieldname, ref validate, ref reset, ref strerrmsg);
            if (!bret)
                return (false);

            // Validation runs only when requested. A failed Validate returns before the audit
            // record and before the refresh, so local state is not reloaded on that path.
            if (validate)
            {
                if (!Validate(ref strerrmsg))
                    return (false);

                // The audit record is written only after validation succeeds; the trailing 0 is
                // passed where other audit calls in this class pass the page count.
                DbAuditHelper.DbAuditValidationMessage(this, m_username, m_username, m_dblienvironment, m_queueentry.DocId, 0);
            }

            RefreshFromCOM_DLLMethod(false);

            return (true);
        }

        public override bool ExtractTagData(string fieldname, bool validate, bool reset, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.ExtractTagData", true, 1);
            // The "#~NONE~#" sentinel skips the permission check, so a general re-extraction needs
            // no rights. Any named field needs both the UpdateDataFlag and ExtractTags bits. For
            // example, permissions with only UpdateDataFlag set are refused.
            if (fieldname != "#~NONE~#")
            {
                if (((m_permissions & (int)EngineIf.DocumentAccessRights.UpdateDataFlag) == 0) ||
                    ((m_permissions & (int)EngineIf.DocumentAccessRights.ExtractTags) == 0))
                {
                    strerrmsg = "You do not have the required permissions.";
                    return (false);
                }
            }

            return(ExtractDocumentTags(fieldname, validate, reset, ref strerrmsg));
        }

        /// <summary>
        /// Convenience overload for callers that do not need to know whether the template was
        /// changed; the flag is written to a discarded local.
        /// </summary>
        private void UserDataAssignFromDocument()
        {
            bool bdummy = false;
            UserDataAssignFromDocument(ref bdummy);
        }

        private void UserDataAssignFromDocument(ref bool dirtyset)
        {
            // With no user data there is nothing to copy, and dirtyset is left as the caller
            // passed it.
            if (m_userdata == null)
                return;

            // All three branches copy the same values: user data flagged as the secondary document
            // id. They differ only in which condition triggers the copy. The first that matches
            // wins: non-empty secondary text on the queue entry, a Once data location, or
            // FloatingTextIdRequired.
            if ((m_queueentry.SecondaryText != null)&&(m_queueentry.SecondaryText != ""))
            {
                m_template.UserDataPrimary = (int)EngineIf.DocumentIdTypes.SecondaryDocumentId;
                m_template.UserData = m_userdata.Value;
                // dirtyset is only ever set to true, never cleared, so a caller can accumulate
                // changes from several steps in one flag.
                dirtyset = true;
                return;
            }

            int uddataloc = m_userdata.DataLocation;

            if (uddataloc == (int)EngineIf.DataLocationTypes.Once)
            {
                m_template.UserDataPrimary = (int)EngineIf.DocumentIdTypes.SecondaryDocumentId;
                m_template.UserData = m_userdata.Value;
                dirtyset = true;
                return;
            }

            // When none of the three conditions hold, the template's user data is left as it was
            // and dirtyset is not touched.
            if (FloatingTextIdRequired())
            {
                m_template.UserDataPrimary = (int)EngineIf.DocumentIdTypes.SecondaryDocumentId;
                m_template.UserData = m_userdata.Value;
                dirtyset = true;
            }
        }

        public override bool SetDotMatrix(bool value, ref string strerrmsg)
        {
            // Switches the template between dot-matrix and image extraction types and reprocesses
            // the document. Unlike SetImageMode and RefreshOCR, it calls SaveTemplate whether or
            // not the template is dirty and whether or not the session may save templates.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetDotMatrix", true, 1);

            bool bret = false;

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!QueueEntryAvailable(ref strerrmsg))
                return (false);

            if (!TemplateAvailable(ref strerrmsg))
                return (false);

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            // If this is a guest session or a regular session then we roll back
            // any template attributes that they may have set on the document
            // this makes guest sessions identical to regular sessions with respect
            // to the consequences of toggling to/from dot matrix or image
            // mode.

            // The logic is this: if they don't have authority to save
            // the template then any rule creations that we attributed to their
            // session will need to go by the wayside. So our solution
            // is simple. Until we hit the first template save, we rollback
            // the template to the way it is stored on the server. This also
            // means that we have to go back and refresh from the COM the internal
            // tables of the document to the way they currently are on the server
            // upon future toggles, since they may have a out-of_date cache on the
            // real server.

            if ((m_permissions & (int)EngineIf.DocumentAccessRights.SaveTemplateFlag) == 0)
            {
                // This rollback runs only for sessions without the SaveTemplateFlag bit. The
                // refresh with true afterwards reloads local tables from the rolled-back engine
                // state before the new extraction type is set.
                bret = EngineIf.dbcsRollBackTemplate(m_comengine, ref strerrmsg);
                if (!bret)
                    return(false);

                // Update our local cache from the server cache
                RefreshFromCOM_DLLMethod(true);
            }

            // Logic for setting the extraction type for the template
            // image is template extraction type 0, dot matrix template extraction type 1
            if (value)
                m_template.ExtractType = (int)EngineIf.ExtractTypes.DotMatrix;
            else
                m_template.ExtractType = (int)EngineIf.ExtractTypes.Image;

            // Save the template and flush out all rules at once

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "SetDotMatrix:about to COM:dbcsSaveTemplate", false, 1);
            // A failed save returns before the dirty flag is cleared and before status
            // reinitialization, so the document keeps its previous processing state.
            if (!SaveTemplate(ref strerrmsg))
                return(false);

            SetTemplateIsDirty(false);
            
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsDocumentStatusInitialize", 
                                   false, 1);
            // Status is reinitialized only after the template with its new extraction type has
            // been saved, so reprocessing uses that type.
            bret = EngineIf.dbcsDocumentStatusInitialize(m_comengine, ref strerrmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsDocumentStatusInitialize complete", 
                                   false, 1);
            if (!bret)
                return (false);

            // The queue entry is refreshed before the audit call because the audit reads its DocId
            // and PageCount, which reprocessing may have changed.
            m_queueentry.RefreshFromCOM_DLLMethod();
            DbAuditHelper.DbAuditReprocessMessage(this, m_username, m_username, m_dblienvironment, m_queueentry.DocId, m_queueentry.PageCount);

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);
            return (true);
        }

        public override bool SetImageMode(bool benable, ref string strerrmsg)
        {
            // Toggles image mode by adding or removing a marker file next to the document's
            // template, then reprocesses the document. Pending template edits are saved only when
            // the template is dirty and the session holds SaveTemplateFlag.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetImageMode", true, 1);

            bool bret = false;
            string templatedir = "";
            string templatefile = "";

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!QueueEntryAvailable(ref strerrmsg))
                return (false);

            if (!TemplateAvailable(ref strerrmsg))
                return (false);

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            // A user could have changed extraction criteria on a dot matrix
            // document. We don't want to persist this, since it could
            // damage the reusability of the template for future images.

            // If this dirty flag is enabled, user did something which would
            // result in changes being saved. When we toggled between image
            // and dot matrix we don't want to save these changes since
            // this just changes our "view" of the document. That is
            // the file system isn't updated, just the document is altered

            if (m_templateisdirty && ((m_permissions & (int)EngineIf.DocumentAccessRights.SaveTemplateFlag) != 0))
            {
                Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "SetImageMode:about to COM:dbcsSaveTemplate",
                                       false, 1);
                if (!SaveTemplate(ref strerrmsg))
                    return (false);
            }

            // The dirty flag is cleared even when no save happened, so edits a session could not
            // save are dropped rather than carried into the next save.
            SetTemplateIsDirty(false);

            templatedir = GetTemplateDir(m_profile);

            // The lookup fails only when the returned index is below 1 and the template file does
            // not exist. An index of 1 or more goes ahead even if the file is missing, and the
            // marker path is still built from templatefile.
            Int32 lidx = GetDocumentTemplateRef(m_queueentry, templatedir, out templatefile);
            if ((lidx < 1)&&(!File.Exists(templatefile)))
            {
                strerrmsg = "No template found!";
                return (false);
            }

            // A false result here comes from a caught file exception, which that method logs
            // without writing strerrmsg.
            bret = SetCrmdonotuseTemplate(benable, templatefile);
            if (!bret)
                return (false);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsDocumentStatusInitialize", false, 1);
            bret = EngineIf.dbcsDocumentStatusInitialize(m_comengine, ref strerrmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsDocumentStatusInitialize complete", false, 1);
            if (!bret)
                return (false);

            // As in SetDotMatrix, the queue entry is refreshed so the audit record carries the
            // page count after reprocessing.
            m_queueentry.RefreshFromCOM_DLLMethod();
            DbAuditHelper.DbAuditReprocessMessage(this, m_username, m_username, m_dblienvironment, m_queueentry.DocId, m_queueentry.PageCount);

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);
            return (true);
        }

        private bool SetCrmdonotuseTemplate(bool benable, string templatefilename)
        {
            // The marker path is the template path with ".crm_donotuse" appended. For example,
            // "a.tpl" gives "a.tpl.crm_donotuse".
            string crmdonotusefile = templatefilename + ".crm_donotuse";

            try
            {
                // File.Create returns an open stream, which is disposed at once so the file is not
                // held open; an existing marker is truncated and kept. Disabling deletes the
                // marker only when it exists, so repeated calls in either direction succeed.
                if (benable)
                    File.Create(crmdonotusefile).Dispose();
                else
                {
                    if (File.Exists(crmdonotusefile))
                        File.Delete(crmdonotusefile);
                }

            }
            catch (Exception e)
            {
                // Any file-system exception is logged and turned into false; strerrmsg is not
                // touched on this path.
                Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "SetCrmdonotuseTemplate:" + e.Message, false, 1);
                return (false);
            }

            return (true);
        }
   
        public override bool SetDisambiguateFlag(bool enabled, ref string strerrmsg)
        {
            // Turns disambiguation on or off and keeps the secondary id and queue entry in step.
            // Enabling only sets the flag and enables the secondary. Disabling also clears every
            // secondary field locally and on the queue entry, and pushes the queue entry to the
            // engine.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetDisambiguateFlag", true, 1);

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!TemplateAvailable(ref strerrmsg))
                return (false);

            if (enabled)
            {
                m_template.Disambiguate = 1;
                m_secondaryid.Enabled = true;
            }
            else
            {
                m_template.Disambiguate = 0;
                m_secondaryid.Enabled = false;

                m_secondaryid.Left = 0;
                m_secondaryid.Top = 0;
                m_secondaryid.Width = 0;
                m_secondaryid.Height = 0;
                // Value "0" together with Enabled false makes SecondaryConfigurationAllowed return
                // false, which blocks ExtractSecondaryData until disambiguation is enabled again.
                m_secondaryid.Value = "0";
                m_secondaryid.Text = "";

                SetSecondaryIsDirty(false);

                // The queue entry's secondary fields are cleared here too; otherwise non-empty
                // SecondaryText would still make UserDataAssignFromDocument treat the document as
                // having a secondary id.
                m_queueentry.TemplateSubType = "0";
                m_queueentry.SecondaryText = "";
                m_queueentry.SecondaryLeft = "";
                m_queueentry.SecondaryTop = "";
                m_queueentry.SecondaryWidth = "";
                m_queueentry.SecondaryHeight = "";
                m_queueentry.UpdateToCOM_DLLMethod();
            }

            // The change is saved only for sessions with SaveTemplateFlag. Without it, the
            // in-memory template keeps the new flag and its template dirty flag is left unchanged.
            if ((m_permissions & (int)EngineIf.DocumentAccessRights.SaveTemplateFlag) != 0)
            {
                Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "SetDisambiguateFlag:about to COM:dbcsSaveTemplate",
                                       false, 1);
                if (!SaveTemplate(ref strerrmsg))
                    return (false);

                SetTemplateIsDirty(false);

                SetPrimaryIsDirty(false);
                SetSecondaryIsDirty(false);
            }

            return (true);
        }

        public override bool RefreshOCR(ref string strerrmsg)
        {
            // Reprocesses OCR on the document. Unsaved template edits are saved first only when
            // the template is dirty and the session may save templates; either way the dirty flag
            // is cleared before reinitialization.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.RefreshOCR", true, 1);

            bool bret = false;

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!QueueEntryAvailable(ref strerrmsg))
                return (false);

            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            // If this dirty flag is enabled, user did something which would
            // result in changes being saved. OCR does not repackage, so
            // it is of no consequence returning to the history
            if (m_templateisdirty && ((m_permissions & (int)EngineIf.DocumentAccessRights.SaveTemplateFlag) != 0))
            {
                Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "RefreshOCR:about to COM:dbcsSaveTemplate", false, 1);
                if (!SaveTemplate(ref strerrmsg))
                    return (false);
            }

            SetTemplateIsDirty(false);

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsDocumentStatusInitialize", false, 1);
            bret = EngineIf.dbcsDocumentStatusInitialize(m_comengine, ref strerrmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsDocumentStatusInitialize complete", false, 1);
            if (!bret)
                return (false);

            // The queue entry is refreshed and the state is logged before the audit record, so the
            // audit and the log both reflect the reprocessed page count.
            m_queueentry.RefreshFromCOM_DLLMethod();
            Common.LogDocumentState(m_remoteaddress, m_sidstring, m_username, m_queueentry, this);

            DbAuditHelper.DbAuditReprocessMessage(this, m_username, m_username, m_dblienvironment, m_queueentry.DocId, m_queueentry.PageCount);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.RefreshOCR successfully completed", true, 1);
            return (true);
        }

        /// <summary>
        /// Assert the qualification data from the document
        /// </summary>
        /// <param name="strerrmsg"></param>
        /// <returns></returns>
        public bool SaveTemplate(ref string strerrmsg)
        {
            // The profile names are copied from the queue entry into the template before it is
            // pushed, so the saved template always carries the current queue entry's profiles.
            m_template.DbCaptureProfile = m_queueentry.DbCaptureProfile;
            m_template.ScannerProfile = m_queueentry.ScannerProfile;

            // The dirty flags are copied into locals because the engine takes them by ref; any
            // change the engine makes to them is not kept.
            bool bprimaryenabled = m_primaryisdirty;
            bool bsecondaryenabled = m_secondaryisdirty;

            // The template must be pushed to the engine before dbcsSaveTemplate, which saves what
            // the engine holds.
            m_template.UpdateToCOM_DLLMethod();

            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "about to COM:dbcsSaveTemplate", false, 1);
            bool bret = EngineIf.dbcsSaveTemplate(m_comengine, ref bprimaryenabled, ref bsecondaryenabled, ref strerrmsg);
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "COM:dbcsSaveTemplate complete", false, 1);
            // Primary and secondary dirty flags are cleared whether or not the save succeeded,
            // while the template dirty flag is left for callers, which clear it themselves after a
            // successful save.
            SetPrimaryIsDirty(false);
            SetSecondaryIsDirty(false);

            return (bret);
        }

        public override bool SetUserData(ref string strerrmsg)
        {
            // Copies the user data onto the template. "##CLEAR##" is a sentinel that removes it:
            // the id type becomes NoId and UserData becomes empty. Any other value is stored as
            // the secondary document id. With no user data object the call changes nothing and
            // still returns true; the template is marked dirty only when something was assigned.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SetUserData", true, 1);

            if (!COMAvailable(ref strerrmsg))
                return (false);

            if (!TemplateAvailable(ref strerrmsg))
                return (false);

            if (m_userdata != null)
            {
                if (m_userdata.Value == "##CLEAR##")
                {
                    m_template.UserDataPrimary = (int)EngineIf.DocumentIdTypes.NoId;
                    m_template.UserData = "";
                }
                else
                {
                    m_template.UserDataPrimary = (int)EngineIf.DocumentIdTypes.SecondaryDocumentId;
                    m_template.UserData = m_userdata.Value;
                }
                SetTemplateIsDirty(true);
            }

            return (true);
        }

        public Tag FindTag(string name)
        {
            // Scans tags in order and returns the first whose name matches ignoring case; null
            // when none match.
            foreach (Tag obj in m_tags)
            {
                if (obj.Name.ToUpper() == name.ToUpper())
                    return (obj);
            }

            return (null);
        }

        public DocumentPseudo FindPseudo(string name, ref int idx)
        {
            // idx is the zero-based position of the match. When nothing matches it ends equal to
            // the number of pseudos, for example 3 for a list of three, and null is returned.
            idx = 0;
            foreach (DocumentPseudo obj in m_pseudos)
            {
                if (obj.Name.ToUpper() == name.ToUpper())
                    return (obj);

                idx++;
            }

            return (null);
        }

        public DocumentPseudo FindPseudo(string name)
        {
            // FindAll scans the whole list and the first match in list order is returned, so with
            // duplicate names the earlier entry wins, as in the indexed overload.
            List<DocumentPseudo> pseudos = m_pseudos.FindAll(delegate(DocumentPseudo pseudotest)
            {
                return pseudotest.Name.ToUpper() == name.ToUpper();
            });

            if (pseudos.Count == 0)
                return (null);
            else
                return (pseudos[0]);
        }

        public DocumentPseudo FindLinePseudo(string name)
        {
            List<DocumentPseudo> linepseudos = m_linepseudos.FindAll(delegate(DocumentPseudo pseudotest)
            {
                return pseudotest.Name.ToUpper() == name.ToUpper();
            });

            if (linepseudos.Count == 0)
                return (null);
            else
                return (linepseudos[0]);
        }

        public DocumentPseudo FindLinePseudo(string name, int datalocation)
        {
            // Both the case-insensitive name and the exact data location must match. The same name
            // on another data location is skipped.
            List<DocumentPseudo> linepseudos = m_linepseudos.FindAll(delegate(DocumentPseudo pseudotest)
            {
                return (pseudotest.Name.ToUpper() == name.ToUpper()) && (pseudotest.DataLocation == datalocation);
            });

            if (linepseudos.Count == 0)
                return (null);
            else
                return (linepseudos[0]);
        }

        public DocumentPseudo FindDocEndMarkPseudo(string name)
        {
            // Same first-match rule as FindPseudo, applied to the document end marks.
            List<DocumentPseudo> doendmarkpseuds = m_docendmarks.FindAll(delegate(DocumentPseudo pseudotest)
            {
                return pseudotest.Name.ToUpper() == name.ToUpper();
            });

            if (doendmarkpseuds.Count == 0)
                return (null);
            else
                return (doendmarkpseuds[0]);
        }

        public override string[] GetPrimaryData()
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetPrimaryData", true, 1);

            return (_GetPrimaryData());
        }

        private string[] _GetPrimaryData()
        {
            // Fixed 11-slot layout: name, value, display name, format, left, top, width, height,
            // data location, data type, then text. A null Text becomes "" so every slot holds a
            // string.
            string[] primdata = new string[11];
            primdata[0] = m_primaryid.Name;
            primdata[1] = m_primaryid.Value;
            primdata[2] = m_primaryid.DisplayName;
            primdata[3] = m_primaryid.Format;
            primdata[4] = m_primaryid.Left.ToString();
            primdata[5] = m_primaryid.Top.ToString();
            primdata[6] = m_primaryid.Width.ToString();
            primdata[7] = m_primaryid.Height.ToString();
            primdata[8] = m_primaryid.DataLocation.ToString();
            primdata[9] = m_primaryid.DataType.ToString();
            if (m_primaryid.Text == null)
                primdata[10] = "";
            else
                primdata[10] = m_primaryid.Text;
            return (primdata);
        }

        public override string[] GetSecondaryData()
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetSecondaryData", true, 1);

            return(_GetSecondaryData());
        }

        private string[] _GetSecondaryData()
        {
            // Fixed 10-slot layout with no format slot, so from index 3 the positions differ from
            // the primary array: left, top, width, height, data location, enabled, text. Enabled
            // is written as bool.ToString, giving "True" or "False".
            string[] secdata = new string[10];
            secdata[0] = m_secondaryid.Name;
            secdata[1] = m_secondaryid.Value;
            secdata[2] = m_secondaryid.DisplayName;
            secdata[3] = m_secondaryid.Left.ToString();
            secdata[4] = m_secondaryid.Top.ToString();
            secdata[5] = m_secondaryid.Width.ToString();
            secdata[6] = m_secondaryid.Height.ToString();
            secdata[7] = m_secondaryid.DataLocation.ToString();
            secdata[8] = m_secondaryid.Enabled.ToString();
            if (m_secondaryid.Text == null)
                secdata[9] = "";
            else
                secdata[9] = m_secondaryid.Text;
            return (secdata);
        }

        public string GetPseudoName()
        {
            // Builds the next free pseudo name from the highest numbered "PSEUDO<n>" in the list.
            // For example, names PSEUDO3, pseudo10 and PSEUDOX give a highest value of 10 and
            // return "PSEUDO11". An empty list, or one with no numbered entries, returns
            // "PSEUDO1".
            int pseudonameidx = 0;

            foreach (DocumentPseudo Pager in m_pseudos)
            {
                // Names of six characters or fewer, including plain "PSEUDO", are skipped because
                // they cannot carry a number.
                if (Pager.Name.Length > 6)
                {
                    if (Pager.Name.Substring(0, 6).ToUpper() == "PSEUDO")
                    {
                        string pseudonum = Pager.Name.Substring(6);
                        int num = 0;
                        if ((int.TryParse(pseudonum, out num) == true) && (num > pseudonameidx))
                        {
                            pseudonameidx = num;
                        }
                    }
                }
            }

            pseudonameidx++;

            return ("PSEUDO" + pseudonameidx.ToString());
        }

        public override bool AddTagExtraction(string fieldname, int datalocation, int left, int top, int width, int height, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.AddTagExtraction", true, 1);
            return (_AddTagExtraction(fieldname, datalocation, left, top, width, height, ref strerrmsg));
        }

        private bool _AddTagExtraction(string fieldname, int datalocation, int left, int top, int width, int height, ref string strerrmsg)
        {
            // Tag lookup ignores case; a missing tag ends the call with an error before anything
            // is changed.
            Tag tag = FindTag(fieldname);
            if (tag == null)
            {
                strerrmsg = "Fundamental system error, unable to attach extraction zone, tag not found";
                return(false);
            }

            return (_AddTagExtraction(tag, datalocation, left, top, width, height, ref strerrmsg));
        }

        private bool _AddTagExtraction(Tag objtag, int datalocation, int left, int top, int width, int height, ref string strerrmsg)
        {
            // A tag with no Extraction object cannot receive a zone, so the call stops before any
            // location or region is set.
            if (objtag.Extraction == null)
            {
                strerrmsg = "Fundamental system error, unable to attach extraction zone, tag extraction is null";      
                return (false);
            }

            int newdatalocation = 0;
            // The data location is replaced only when EvaluateGeneralExtractionPage returns true.
            // Otherwise the tag keeps its current location, but the region below is still applied.
            bool bshouldusetable = EvaluateGeneralExtractionPage(datalocation, objtag, m_lastsheetindex, ref newdatalocation);
            if (bshouldusetable)
                objtag.SetExtractionDataLocation(newdatalocation);

            objtag.SetExtractionRegion(left, top, width, height);

            SetTemplateIsDirty(true);
            return (true);
        }

        public int GetDocPage(int shtidx, bool bback)
        {
            // shtidx is a zero-based index into the sheet list. The back position is used only
            // when asked for and the sheet has a non-empty back name; otherwise the front position
            // is returned.
            V1DocumentList.Page page = m_pages.Pages[shtidx];
            if ((bback) && (!string.IsNullOrEmpty(page.BackName)))
                return (page.BackPosition);

            return (page.FrontPosition);
        }

        public int GetLastFrontPage()
        {
            // The Needed value is only an initial value: an empty page list returns 0, and
            // otherwise the value is always replaced by a sheet position.
            int docendpg = (int)EngineIf.DataLocationTypes.Needed;

            if (m_pages.Pages.Count == 0)
                return (0);

            int shtidx = 0;
            // m_lastsheetindex is treated as one-based and converted to a list index. For example,
            // 3 reads Pages[2], and 0 or a negative value falls back to Pages[0].
            if (m_lastsheetindex > 0)
                shtidx = m_lastsheetindex - 1;
            else
                shtidx = 0;

            V1DocumentList.Page page = m_pages.Pages[shtidx];
            docendpg = page.FrontPosition;

            return (docendpg);
        }

        public int GetLastPage()
        {
            int docendpg = (int)EngineIf.DataLocationTypes.Needed;

            if (m_pages.Pages.Count == 0)
                return (0);

            int shtidx = 0;
            if (m_lastsheetindex > 0)
                shtidx = m_lastsheetindex - 1;
            else
                shtidx = 0;

            V1DocumentList.Page page = m_pages.Pages[shtidx];
            // Unlike GetDocPage, this only tests BackName for null, so an empty back name still
            // selects the back position.
            if (page.BackName != null)
                docendpg = page.BackPosition;
            else
                docendpg = page.FrontPosition;

            return (docendpg);
        }

        public override string[] GetAnchoredTableExtractData(int pos)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetAnchoredTableExtractionData", true, 1);

            string[] tabledata;

            // The flattened layout is 7 table slots, two 8-slot anchor blocks, one column count,
            // then 3 slots per column. For example, a table with 2 columns gives 7+8+8+1+6 = 30
            // strings, with columns at indices 24 to 29. A missing table yields the one-element
            // array "0".
            TableExtract table = GetAnchoredTableExtract(pos);

            string anchorname1 = "";
            string anchorname2 = "";
            int anchorleft2 = 0;
            int anchorwidth2 = 0;
            int anchorheight2 = 0;
            int anchortop2 = 0;
            int anchorleftclip = -1;
            string anchortext = "";
            int anchorleft1 = 0;
            int anchorwidth1 = 0;
            int anchorheight1 = 0;
            int anchortop1 = 0;
            int anchorclass = 0;

            if (table == null)
            {       
                // If there is no table extraction, send back "0"
                tabledata = new string[1];
                tabledata[0] = "0";
                return (tabledata);
            }

            int defaultlen = 7;
            int anchorlen = 8;
            int anchor2len = 8;
            int colcntlen = 1;
            int colinfolen = 3;
            int tabledataln = defaultlen + anchorlen + anchor2len + colcntlen + (table.Columns.Count * colinfolen);

            tabledata = new string[tabledataln];
            tabledata[0] = table.Left.ToString();
            tabledata[1] = table.Top.ToString();
            tabledata[2] = table.Width.ToString();
            tabledata[3] = table.Height.ToString();
            tabledata[4] = table.DataLocation.ToString();
            tabledata[5] = table.PageExtract.ToString();
            tabledata[6] = table.SheetNo.ToString();

            // The anchor lookup runs twice, with true then false, into the same locals. A value
            // the second call leaves unchanged keeps what the first call wrote. The class and
            // first-anchor coordinates are fetched but not placed in the array.
            GetTableExtractAnchorData(pos, table, true, 
                                      ref anchorname1, ref anchorname2, 
                                      ref anchorclass,
                                      ref anchorleft1, ref anchorwidth1, ref anchorheight1, ref anchortop1,
                                      ref anchorleft2, ref anchorwidth2, ref anchorheight2, ref anchortop2,
                                      ref anchortext, ref anchorleftclip);
            tabledata[7] = anchorname1;
            tabledata[8] = anchorname2;
            tabledata[9] = anchorleft2.ToString();
            tabledata[10] = anchorwidth2.ToString();
            tabledata[11] = anchorheight2.ToString();
            tabledata[12] = anchortop2.ToString();
            tabledata[13] = anchortext;
            tabledata[14] = anchorleftclip.ToString();

            GetTableExtractAnchorData(pos, table, false, 
                                      ref anchorname1, ref anchorname2, 
                                      ref anchorclass,
                                      ref anchorleft1, ref anchorwidth1, ref anchorheight1, ref anchortop1,
                                      ref anchorleft2, ref anchorwidth2, ref anchorheight2, ref anchortop2,
                                      ref anchortext, ref anchorleftclip);
            tabledata[15] = anchorname1;
            tabledata[16] = anchorname2;
            tabledata[17] = anchorleft2.ToString();
            tabledata[18] = anchorwidth2.ToString();
            tabledata[19] = anchorheight2.ToString();
            tabledata[20] = anchortop2.ToString();
            tabledata[21] = anchortext;
            tabledata[22] = anchorleftclip.ToString();

            // dataidx starts at the count slot and is advanced before each write, so each column
            // fills three slots in turn: name, left and width.
            tabledata[23] = table.Columns.Count.ToString();
            int dataidx = 23;
            foreach (ColumnExtract colext in table.Columns)
            {
                dataidx += 1;
                tabledata[dataidx] = colext.Name;
                dataidx += 1;
                tabledata[dataidx] = colext.Left.ToString();
                dataidx += 1;
                tabledata[dataidx] = colext.Width.ToString();
            }

            return (tabledata);
        }

        public override bool SaveTableExtractionColumnBoundary(int pageidx, string name, int left, int top, int width, int height, ref string strerrmsg)
        {
            // Records one column boundary for the extraction table on a page, creating the table
            // when the page has none. The column is found or added by name. Then the table bounds
            // and grid offsets are recalculated, template and document state are pushed to the
            // engine, and line-level data is rebuilt.
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.SaveTableExtractionColumnBoundary", true, 1);
            TableExtract table = GetTableExtract(pageidx);

            if (table == null)
            {
                int extractremlimit = 1;
                int extractsheets = 0;
                bool isback = false;

                // First extraction table will automatically be set to the default
                // data location. If people add more general table extraction locations
                // to this page the offset will automatically be calculated at that point in time
                V1DocumentList.Page page = m_pages.GetPageBySidePosition(pageidx, ref isback, ref extractsheets);
                if (page == null)
                {
                    strerrmsg = "Unexpected extraction table creation error, page reference error";
                    return (false);
                }

                // Convert to 1-indexed
                extractsheets++;
                if (isback)
                    extractremlimit = (int)EngineIf.PageExtractions.Back;   

                // The new table takes the first column's rectangle as its initial bounds;
                // AdjustTableBoundaryToColumns then runs on it like on any existing table.
                table = CreateNewExtractTable(pageidx, extractsheets, extractremlimit, ref strerrmsg);
                if (table == null)
                    return (false);

                table.Left = left;
                table.Top = top;
                table.Width = width;
                table.Height = height;
            }

            // Lookup the column
            ColumnExtract colextract = table.FindColumn(name);

            // Create it if it doesn't exist
            if (colextract == null)
            {
                colextract = new ColumnExtract();
                colextract.Name = name;
                table.Columns.Add(colextract);
            }

            // Only the horizontal position and width are stored on the column; top and height
            // affect only a newly created table's bounds.
            colextract.Left = left;
            colextract.Width = width;

            AdjustTableBoundaryToColumns(table);

            RecalculateGridOffsets(pageidx, table);

            // Assert state to memory persisted templates
            m_template.UpdateToCOM_DLLMethod();

            // Assert the state of the the template into the common persistence layer
            UpdateToCOM_DLLMethod(false);

            // Recalculate the line level template data. This must be done after 
            // asserting the information out to the template
            if (!CalculateLineLevelData(ref strerrmsg))
                return (false);

            SetTemplateIsDirty(true);
            return(true);
        }

        private TableExtract CreateNewExtractTable(int pageidx, int sheetidx, int pageextract, ref string strerrmsg)
        {
            TableExtract table = null;

            bool bconflicts = false;

            // The new table's index is one more than the number of table extractions the engine
            // reports. For example, 2 existing tables give index 3.
            int tableidx = 1;
            tableidx = EngineIf.COMGetNumTableExtractions(m_comengine);
            tableidx++;

            // First we check for the general case, creation of a table that isn't back
            // or front specific, must go on every page in the document
            bool bconflictsalone = TableExtractConflictions((int)EngineIf.DataLocationTypes.AnchoredNeeded, sheetidx, pageextract, ref bconflicts, null);
            if (!bconflictsalone)
            {
                table = new TableExtract(m_template, tableidx);
                table.DataLocation = (int)EngineIf.DataLocationTypes.AnchoredNeeded;
            }
            // Otherwise we have some conflicts, check for those conflicts
            else
            {
                // If the first extract page is the same as this page
                // then the converted back front will not be conflicting

                if (sheetidx == (int)EngineIf.PageExtractions.FrontSIDE)
                {
                    if (!TableExtractConflictions((int)EngineIf.DataLocationTypes.Active, sheetidx, pageextract, ref bconflicts, null))
                    {
                        table = new TableExtract(m_template, tableidx);
                        table.DataLocation = (int)EngineIf.DataLocationTypes.Active;
                    }
                }
                else if (sheetidx == m_lastsheetindex)
                {
                    if (!TableExtractConflictions((int)EngineIf.DataLocationTypes.LastPage, sheetidx, pageextract, ref bconflicts, null))
                    {
                        table = new TableExtract(m_template, tableidx);
                        table.DataLocation = (int)EngineIf.DataLocationTypes.LastPage;
                    }
                }
                else if ((sheetidx > (int)EngineIf.PageExtractions.FrontSIDE)&&(sheetidx < m_lastsheetindex))
                {
                    if (!TableExtractConflictions((int)EngineIf.DataLocationTypes.IterativeNeeded, sheetidx, pageextract, ref bconflicts, null))
                    {
                        table = new TableExtract(m_template, tableidx);
                        table.DataLocation = (int)EngineIf.DataLocationTypes.IterativeNeeded;
                    }
                }
            }

            // The new table is problematic, we don't do it
            if (table == null)
            {
                // A conflict at the Iterative level is the only failure path. In every other case
                // a table exists past this point, so the table added below is never null.
                if (TableExtractConflictions((int)EngineIf.DataLocationTypes.Iterative, sheetidx, pageextract, ref bconflicts, null))
                {
                    strerrmsg = "Unable to create extract table, conflict with existing table";
                    return (null);
                }
                else
                {
                    table = new TableExtract(m_template, tableidx);
                    table.DataLocation = (int)EngineIf.DataLocationTypes.Iterative;
                }
            }

            // A new table was created, start masking the extraction
            // table dimensions
            if (table != null)
            {
                table.SheetNo = sheetidx;
                table.PageExtract = pageextract;
            }

            // The table is added to the template's list but not pushed to the engine here;
            // SaveTableExtractionColumnBoundary does that with UpdateToCOM_DLLMethod after setting
            // the columns.
            m_template.TableExtractions.Add(table);

            return (table);
        }

        public override string[] GetExtractTableAvailableAnchors(int pageidx, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetExtractTableAvailableAnchors", true, 1);

            TableExtract table = null;
            table = GetTableExtract(pageidx);
            if (table == null)
            {
                strerrmsg = "Unexpected error, unable to obtain table extract";
                return (null);
            }

            // The combined array lists every top-side anchor first, then every bottom-side one, so
            // its length is the sum of both. A caller can split it only if it knows the top count,
            // which the single-side overload below returns.
            String[] topanchors = GetExtractTableAvailableAnchors(table, true);
            String[] bottomanchors = GetExtractTableAvailableAnchors(table, false);

            String[] availablelineextanchors = new string[topanchors.Length + bottomanchors.Length];
            topanchors.CopyTo(availablelineextanchors, 0);
            bottomanchors.CopyTo(availablelineextanchors, topanchors.Length);

            return (availablelineextanchors);
        }

        public override string[] GetExtractTableAvailableAnchors(int pageidx, bool btop, ref string strerrmsg)
        {
            Globals.LogServerEvent(m_remoteaddress, m_sidstring, m_username, "DocumentDef.GetExtractTableAvailableAnchors", true, 1);

            TableExtract table = null;
            table = GetTableExtract(pageidx);
            if (table == null)
            {
                strerrmsg = "Unexpected error, unable to obtain table extract";
                return (null);
            }

            // Returns anchors for one side only: true for top, false for bottom. A page without an
            // extraction table returns null with a message, as in the combined overload.
            return (GetExtractTableAvailableAnchors(table, btop));
        }
    }
}
