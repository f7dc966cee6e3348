/*
 * Sends audit events about documents to an audit server through one shared AuditClient held in a
 * static field. A connect method, called with a server and port or reading them from two registry
 * values, must run first. Until it stores a client, each document-audit method returns true
 * without sending anything, so processing goes on with auditing off. Each audit method looks up
 * the document's DocGUID tag and builds an XML payload describing the document's profile, status
 * and tags. It then hands the payload to AuditEvent, which sends one event at a time under a lock
 * and turns failures into a logged false. The deposit path creates a GUID when the tag is absent,
 * while the other methods skip the send.
 */
using System;
using System.Linq;
using System.Security;
using System.ServiceModel;
using DbCapCommon;
using DbAuditDLL;
using DbAuditServer;

namespace DbCaptureLib
{
    /// <summary>
    /// Helper module to wrap the DbAudit client into a client in the dbCapture system.
    /// </summary>
    public static class DbAuditHelper
    {
        /// <summary>
        /// lock object to lock any audit (log) writes.
        /// </summary>
        public static Object dbauditlock = new Object(); 

        /// <summary>
        /// The DbAudit instance we will use in the system to log audit messages.
        /// </summary>
        public static AuditClient dbaudit = null;

        /// <summary>
        /// Helper module to intiailize the DbAudit Client control.
        /// </summary>
        public static Boolean ConnectAuditServer(string auditserver,int auditport )
        {
            // Replaces any client stored earlier, so a second call points every later audit send
            // at the new server; nothing here catches an exception from the constructor, so it
            // passes to the caller.
            dbaudit = new AuditClient(auditserver, auditport, 2);
            if (dbaudit == null)
                return false;

            // True only means a client object now sits in dbaudit; no event has been sent to test
            // the connection.
            return true;
        }

        public static void ConnectAuditServer()
        {
            // Both settings come from the same registry key with an empty-string default, so a
            // missing value arrives as empty and is handled by the checks below.
            string auditserver = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "AuditServer", "");
            string auditPortAsStr = QuaneRo.RegEdit.GetSetting("HKEY_LOCAL_MACHINE\\SOFTWARE\\ElviRa\\DbCapture Server\\Default", "AuditPort", "");
            Int32 auditport = 0;
            // A missing setting, or a port that does not parse as an Int32 (for example "abc"),
            // returns without touching dbaudit, which leaves auditing off if no client was stored
            // before; the caller gets no signal either way.
            if (String.IsNullOrEmpty(auditserver)
                || String.IsNullOrEmpty(auditPortAsStr)
                || false == Int32.TryParse(auditPortAsStr, out auditport))
                return;

            // The Boolean result of the two-argument overload is dropped, since this overload
            // returns void.
            ConnectAuditServer(auditserver, auditport);
        }

        /// <summary>
        /// Audit an event in the dbcapture system.
        /// </summary>
        public static bool AuditEvent(
		    DbAuditServer.MessageType messageID, 
		    System.DateTime eventTime, 
		    string component, 
		    string internalUser, 
		    string externalUser, 
		    AuditClient.ActionTypes action, 
		    string subAction, 
		    string remoteID, 
		    string environment, 
		    string message,
            string DocGUID,
            string payload)
        {
	        bool bRetVal = false;
	        // The lock makes sends from all threads go through the shared client one at a time;
	        // the audit methods in this class reach the server only through here.
	        lock (dbauditlock)
	        {
                try
                {
                    // If no client has been stored, dbaudit is null here and the resulting
                    // exception is caught below, so the caller gets false rather than an
                    // exception.
                    bRetVal = dbaudit.AddEvent(messageID, eventTime, component, internalUser, externalUser, action, subAction, remoteID, environment, message, DocGUID, payload);
                }
                catch (Exception e)
                {
                    bRetVal = false;
                    // Failures are logged and swallowed so that a broken audit link does not stop
                    // document processing; only the false return tells the caller.
                    Globals.LogServerEvent("DbAudit log message failed: " + e.Message, true, 1);
                }

	        }

	        return bRetVal;
        }

        /// <summary>
        /// Audit a document event.  This function will take care of getting the document GUID from the document.
        /// documents must have GUIDS.
        /// </summary>
        static bool AuditDocumentEvent(Document doc, 
		    DbAuditServer.MessageType messageID, 
		    System.DateTime eventTime, 
		    string component, 
		    string internalUser, 
		    string externalUser, 
		    AuditClient.ActionTypes action, 
		    string subAction, 
		    string remoteID, 
		    string environment, 
		    string message,
            string payload)
        {
	        bool bRetVal = false;

	        // Returning true without a client lets callers treat auditing as optional.
	        if (dbaudit == null)
		        return true; // allow things to proceed.

	        Tag tag = null;

	        if (dbaudit != null)
		        tag = doc.FindTag("DocGUID");

	        // A document without a DocGUID tag is not sent, since the tag's value is what ties the
	        // events for one document together; true is returned so the caller carries on.
	        if( tag == null )
		        return true; // allow things to proceed.

            // The result of AuditEvent is passed back, so false here means the send itself failed.
            bRetVal = AuditEvent(messageID, eventTime, component, internalUser, externalUser, action, subAction, remoteID, environment, message,  tag.Value,  payload);

	        return bRetVal;
        }

        static string GetStateName(int stateId)
        {
	        string stateName = "Unknown";
	        // Maps status codes to names, for example 1 gives "Warning"; any other value, such as
	        // 3 or -1, gives "Unknown".
	        if (stateId == 2)
		        stateName = "Error";
	        else if (stateId == 1)
		        stateName = "Warning";
	        else if (stateId == 0)
		        stateName = "OK";

            return stateName;
        }

        static string GenerateTagData(Document DocData)
        {
            int tagCount = 0;
            string Msg = "<Tags>";
            // The tag at position i is paired with the profile field at the same position, so Tags
            // and Profile.Fields must be in the same order and Fields must have at least as many
            // entries. Otherwise ElementAt throws; the deposit path does not catch this, while the
            // other audit methods log it and return false.
            for (tagCount = 0; tagCount < DocData.Tags.Count; tagCount++)
            {
                Tag tag = (Tag)DocData.Tags.ElementAt(tagCount);
                Msg += "<Tag>";
                Msg += "<Name>" + DocData.Profile.Fields.ElementAt(tagCount).Name + "</Name>";
                // Display name, value and status message are escaped with SecurityElement.Escape,
                // which replaces characters such as < and & with entities, so free text keeps the
                // payload well formed.
                Msg += "<DisplayName>" + SecurityElement.Escape(DocData.Profile.Fields.ElementAt(tagCount).DisplayName) + "</DisplayName>";
                Msg += "<Value>" + SecurityElement.Escape(tag.Value) + "</Value>";
                Msg += "<StateId>" + tag.Status + "</StateId>";
                Msg += "<StateName>" + GetStateName(tag.Status) + "</StateName>";
                Msg += "<StateMsg>" + SecurityElement.Escape(tag.StatusMessage) + "</StateMsg>";
                Msg += "</Tag>";
            }

            // With no tags the result is just an empty element, "<Tags></Tags>".
            Msg += "</Tags>";
            
            return Msg;
        }

        static string GenerateRootOnlyPayload(Document DocData)
        {
            // Produces a DBC element with ProfileName, StateId, StateName and StateMsg, followed
            // by the Tags block; the two builders below use the same layout with one extra element
            // before the tags.
            string Msg = "<DBC>";

            Msg += "<ProfileName>" + DocData.Profile.Name + "</ProfileName>";
            Msg += "<StateId>" + DocData.Status + "</StateId>";
            Msg += "<StateName>" + GetStateName(DocData.Status) + "</StateName>";
            Msg += "<StateMsg>" + SecurityElement.Escape(DocData.StatusMessage) + "</StateMsg>";
            Msg += GenerateTagData(DocData);
            Msg += "</DBC>";

            return Msg;
        }

        static string GeneratePayloadWithMsg(Document DocData, string msg)
        {
	        string Msg = "<DBC>";

            Msg += "<ProfileName>" + DocData.Profile.Name + "</ProfileName>";
            Msg += "<StateId>" + DocData.Status + "</StateId>";
            Msg += "<StateName>" + GetStateName(DocData.Status) + "</StateName>";
            Msg += "<StateMsg>" + SecurityElement.Escape(DocData.StatusMessage) + "</StateMsg>";
            // The caller's free text, such as a reject or delete reason, goes in its own escaped
            // Msg element between the status fields and the tags.
            Msg += "<Msg>" + SecurityElement.Escape(msg) + "</Msg>";
            Msg += GenerateTagData(DocData);
            Msg += "</DBC>";

	        return Msg;
        }


        static string GenerateReprocessPayload(Document DocData, Int32 pagecount)
        {
	        string Msg = "<DBC>";

            Msg += "<ProfileName>" + DocData.Profile.Name + "</ProfileName>";
            Msg += "<StateId>" + DocData.Status + "</StateId>";
            Msg += "<StateName>" + GetStateName(DocData.Status) + "</StateName>";
            Msg += "<StateMsg>" + SecurityElement.Escape(DocData.StatusMessage) + "</StateMsg>";
            // The page count is written as a plain integer; DbAuditOCRServerEvent relies on this
            // closing PageCount tag being here to insert further elements after it.
            Msg += "<PageCount>" + pagecount + "</PageCount>";
            Msg += GenerateTagData(DocData);
            Msg += "</DBC>";

	        return Msg;
        }

        /// <summary>
        /// Audit a deposit of a document into the system.
        /// </summary>
        public static bool DbAuditDeposit(Document doc,
            string internalUser,
            string externalUser,
            string environment,
            string docid,
            bool createdInCapture)
        {
	        if (dbaudit == null)
		        return true;

	        // Unlike the other audit methods, a missing DocGUID does not skip the send: a new Tag
	        // with a fresh GUID string is built instead.
	        Tag tag = doc.FindTag("DocGUID");
	        if( tag == null )
	        {
		        // This tag is not added to doc here, so the new GUID is carried only by the events
		        // sent from this call.
		        tag = new Tag();
                tag.Name = "DocGUID";
		        tag.Value = Guid.NewGuid().ToString();
	        }

	        // One payload is built and shared by both events below; this call sits outside any
	        // try, so an exception while building it reaches the caller.
	        string Msg = GenerateRootOnlyPayload(doc);

            if (createdInCapture == true)
            {
                // For documents created inside the capture system, a CreateDocument event is sent
                // before the deposit event, with the same GUID and payload; its result is dropped.
                AuditEvent(DbAuditServer.MessageType.DbAudit,
                          DateTime.Now,
                          "DbCapture",
                          internalUser,
                          externalUser,
                          DbAuditDLL.AuditClient.ActionTypes.CreateDocument,
                          docid,
                          null,
                          environment,
                          "Document created in DbCapture system " + docid,
                          tag.Value,
                          Msg);
            }

            // Only the deposit event's result is returned, so a failed CreateDocument send shows
            // up only in the server log.
            return AuditEvent(DbAuditServer.MessageType.DbAudit,
                              DateTime.Now,
                              "DbCapture",
                              internalUser,
                              externalUser,
                              DbAuditDLL.AuditClient.ActionTypes.DepositDocument,
                              docid,
                              null,
                              environment,
                              "Document entered DbCapture system " + docid,
                              tag.Value,
                              Msg);
        }

        public static bool DbAuditValidationMessage(Document doc,
            string internalUser,
            string externalUser,
            string environment,
            string docid,
            Int32 mode)
        {
            try
            {
                if (dbaudit == null)
                    return true;

                Tag tag = null;

                if (dbaudit != null)
                    tag = doc.FindTag("DocGUID");

                // Without a DocGUID tag the event is skipped and true is returned, as in
                // AuditDocumentEvent.
                if (tag == null)
                    return true;

                string abstractText = "";
                AuditClient.ActionTypes actiontype;

                string payload = GenerateRootOnlyPayload(doc);

                // Mode 0 records a validation run; every other value, for example 1 or -1, records
                // acceptance.
                if (mode == 0)
                {
                    actiontype = DbAuditDLL.AuditClient.ActionTypes.ValidateDocument;
                    abstractText = "Document validation executed  " + docid;
                }
                else
                {
                    actiontype = DbAuditDLL.AuditClient.ActionTypes.AcceptDocument;
                    abstractText = "Document accepted " + docid;
                }

                return AuditEvent(DbAuditServer.MessageType.DbAudit,
                                DateTime.Now,
                                "DbCapture",
                                internalUser,
                                externalUser,
                                actiontype,
                                docid,
                                null,
                                environment,
                                abstractText,
                                tag.Value,
                                payload);
            }

            catch (Exception e)
            {
                // Catches failures that happen before AuditEvent, such as an exception while
                // building the payload; failures inside the send are already handled there.
                Globals.LogServerEvent("DbAudit validate log message failed: " + e.Message, true, 1);
                return false;
            }
        }

        public static bool DbAuditRejectMessage(Document doc,
            string internalUser,
            string externalUser,
            string environment,
            string docid,
            bool bReject,
            string rejectMsg)
        {
            try
            {
                if (dbaudit == null)
                    return true;

                Tag tag = null;

                if (dbaudit != null)
                    tag = doc.FindTag("DocGUID");

                if (tag == null)
                    return true;

                string abstractText = "";
                AuditClient.ActionTypes actiontype;

                string payload = GeneratePayloadWithMsg(doc, rejectMsg);

                // True records the document being put on hold and false records it being restored
                // from hold; in both cases rejectMsg travels in the payload's Msg element.
                if (bReject == true)
                {
                    actiontype = DbAuditDLL.AuditClient.ActionTypes.RejectDocument;
                    abstractText = "Document placed on-hold " + docid;
                }
                else
                {
                    actiontype = DbAuditDLL.AuditClient.ActionTypes.ReactivateRejected;
                    abstractText = "Document reinstated from on-hold " + docid;
                }

                return AuditEvent(DbAuditServer.MessageType.DbAudit,
                                DateTime.Now,
                                "DbCapture",
                                internalUser,
                                externalUser,
                                actiontype,
                                docid,
                                null,
                                environment,
                                abstractText,
                                tag.Value,
                                payload);
            }

            catch (Exception e)
            {
                Globals.LogServerEvent("DbAudit reject log message failed: " + e.Message, true, 1);
                return false;
            }
        }

        public static bool DbAuditDeleteMessage(Document doc,
            string internalUser,
            string externalUser,
            string environment,
            string docid,
            string deleteMsg)
        {
            try
            {
                if (dbaudit == null)
                    return true;

                Tag tag = null;

                if (dbaudit != null)
                    tag = doc.FindTag("DocGUID");

                if (tag == null)
                    return true;

                // The delete reason goes into the payload's Msg element; the message text holds
                // only the fixed wording and docid.
                string payload = GeneratePayloadWithMsg(doc, deleteMsg);

                return AuditEvent(DbAuditServer.MessageType.DbAudit,
                                DateTime.Now,
                                "DbCapture",
                                internalUser,
                                externalUser,
                                DbAuditDLL.AuditClient.ActionTypes.DeleteDocument,
                                docid,
                                null,
                                environment,
                                "Document deleted " + docid,
                                tag.Value,
                                payload);
            }

            catch (Exception e)
            {
                Globals.LogServerEvent("DbAudit delete log message failed: " + e.Message, true, 1);
                return false;
            }
        }


        public static bool DbAuditReprocessMessage(Document doc,
            string internalUser,
            string externalUser,
            string environment,
            string docid,
            Int32 pagecount)
        {
                try
                {
                    if (dbaudit == null)
                        return true;

                    Tag tag = null;

                    if (dbaudit != null)
                        tag = doc.FindTag("DocGUID");

                    if (tag == null)
                        return true;

                    // The pagecount argument is written into the PageCount element of the payload
                    // sent with the ReprocessDocument event.
                    string payload = GenerateReprocessPayload(doc, pagecount);

                    return AuditEvent(DbAuditServer.MessageType.DbAudit,
                                        DateTime.Now,
                                        "DbCapture",
                                        internalUser,
                                        externalUser,
                                        DbAuditDLL.AuditClient.ActionTypes.ReprocessDocument,
                                        docid,
                                        null,
                                        environment,
                                        "Document reprocess requested " + docid,
                                        tag.Value,
                                        payload);
                }

                catch (Exception e)
                {
                    Globals.LogServerEvent("DbAudit reprocess log message failed: " + e.Message, true, 1);
                    return false;
                }
        }


        /// <summary>
        /// Audit the OCR server unpacking a queued document into its pages.
        /// </summary>
        public static bool DbAuditUnpack(QueueEntry qeo, Document doc)
        {
            // Unpacking uses the queue entry's own page count and adds no extra element.
            return DbAuditOCRServerEvent(qeo, doc, DbAuditDLL.AuditClient.ActionTypes.UnpackDocument, "Document unpacked ", qeo.PageCount, null);
        }

        /// <summary>
        /// Audit the OCR server recognising a document's pages; the payload carries the pages
        /// OCR'd and the licence count left (-1 when unknown).
        /// </summary>
        public static bool DbAuditOCR(QueueEntry qeo, Document doc, Int32 pagecount, Int32 countleft)
        {
            // The count left is wrapped in its own CountLeft element, which DbAuditOCRServerEvent
            // inserts right after PageCount; for example, pagecount 3 and countleft 97 give
            // <PageCount>3</PageCount><CountLeft>97</CountLeft> in the payload.
            return DbAuditOCRServerEvent(qeo, doc, DbAuditDLL.AuditClient.ActionTypes.OCRDocument, "Document OCR performed ", pagecount, "<CountLeft>" + countleft + "</CountLeft>");
        }

        static bool DbAuditOCRServerEvent(QueueEntry qeo, Document doc, AuditClient.ActionTypes action, string text, Int32 pagecount, string extra)
        {
            try
            {
                // Returns true before any work when auditing is off, matching the other audit
                // methods.
                if (dbaudit == null)
                    return true;

                string payload = GenerateReprocessPayload(doc, pagecount);
                // Replace inserts the extra markup after the closing PageCount tag written by
                // GenerateReprocessPayload; escaped tag values cannot contain that text, because
                // their < becomes &lt;.
                if (extra != null)
                    payload = payload.Replace("</PageCount>", "</PageCount>" + extra);

                // The event goes through AuditDocumentEvent, which supplies the DocGUID or returns
                // true when the tag is absent. Both user names and the environment are null here.
                // The queue entry's DocId serves as the sub-action and is appended to the message
                // text, so "Document unpacked " plus D7 gives "Document unpacked D7".
                return AuditDocumentEvent(doc, DbAuditServer.MessageType.DbAudit, DateTime.Now, "DbCapture", null, null,
                    action, qeo.DocId, null, null, text + qeo.DocId, payload);
            }
            catch (Exception e)
            {
                // The action enum's name goes into the log text so the failed event type can be
                // told apart.
                Globals.LogServerEvent("DbAudit " + action + " log message failed: " + e.Message, true, 1);
                return false;
            }
        }
    }
}
