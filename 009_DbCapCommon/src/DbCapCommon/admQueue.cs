namespace DbCapCommon {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using DbCapRemote;

    /// <summary>
    /// One queued document as the client lists it.
    /// </summary>
    public class admQueueEntry {
        private int m_docid;
        private string m_datescanned = "";
        private int m_dbcstate;
        private bool m_reject;
        private admDocument m_document = new admDocument();
        private admProfile m_profile = new admProfile();

        public int DocId { get { return m_docid; } set { m_docid = value; } }
        public string DateScanned { get { return m_datescanned; } set { m_datescanned = value; } }
        public int DBCState { get { return m_dbcstate; } set { m_dbcstate = value; } }
        public bool Reject { get { return m_reject; } set { m_reject = value; } }
        public admDocument Document { get { return m_document; } set { m_document = value; } }
        public admProfile Profile { get { return m_profile; } set { m_profile = value; } }
    }

    /// <summary>
    /// The server's document queue, read through a client session. Scan dates come as seconds
    /// since 1970 and are shown as GB dates, or in the local format when the locale is applied.
    /// </summary>
    public class admQueue : IEnumerable<admQueueEntry> {
        private int m_serverversion;
        private List<admQueueEntry> m_entries = new List<admQueueEntry>();

        public admQueue(int serverversion) {
            m_serverversion = serverversion;
        }

        public int Count { get { return m_entries.Count; } }

        public IEnumerator<admQueueEntry> GetEnumerator() {
            return m_entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return m_entries.GetEnumerator();
        }

        /// <summary>
        /// The file based queue (ClientIf.TryGetQueue): per document a queue row (id, scan date,
        /// dbc state, reject flag), a document row (status, status message, the count of tag
        /// values, then name, value, status and message per tag) and the profile's client data.
        /// </summary>
        public bool GetData(object session, bool bapplylocale, ref string strerrmsg) {
            List<string[]> queue = new List<string[]>();
            List<string[]> documents = new List<string[]>();
            List<string[]> profiles = new List<string[]>();
            m_entries.Clear();
            if(!ClientIf.TryGetQueue(session, ref queue, ref documents, ref profiles, ref strerrmsg)) {
                return false;
            }
            if(documents.Count != queue.Count || profiles.Count != queue.Count) {
                strerrmsg = "Incorrect queue data format, inconsistent collection sizes";
                return false;
            }
            for(int i = 0; i < queue.Count; i++) {
                admQueueEntry objentry = NewEntry(queue[i][0], queue[i][1], queue[i][2], queue[i][3], bapplylocale);
                SetTags(objentry.Document, documents[i], 2, int.Parse(documents[i][2]) / 4);
                objentry.Profile.SetData(m_serverversion, profiles[i]);
                m_entries.Add(objentry);
            }
            return true;
        }

        /// <summary>
        /// The SQL Server queue (ClientInteractiveDef.SQLGetQueue, sent no filter: state -1, not
        /// rejected): each document's data is its status, status message and tags, one value a
        /// line; on hold counts as rejected. Every entry gets the given profile. Returns the
        /// number of documents, or the server's negative code.
        /// </summary>
        public int GetSQLServerData(object session, admProfile objprofile, bool bapplylocale, ref string strerrmsg) {
            ClientInteractiveDef objdef = session as ClientInteractiveDef;
            m_entries.Clear();
            if(objdef == null) {
                strerrmsg = "The SQL Server queue is not served over this connection";
                return -1;
            }
            int dbcstate = -1;
            bool rejected = false;
            Array docids = null, dbcstates = null, onholds = null, onholdmsgs = null, pagecounts = null;
            Array datastates = null, datastatemsgs = null, datesscanned = null, docs = null;
            int nret;
            try {
                nret = objdef.SQLGetQueue(ref dbcstate, ref rejected, ref docids, ref dbcstates, ref onholds, ref onholdmsgs,
                    ref pagecounts, ref datastates, ref datastatemsgs, ref datesscanned, ref docs, ref strerrmsg);
            }
            catch(Exception ex) {
                strerrmsg = Globals.FormattedErrorMessage(ex);
                return -1;
            }
            if(nret < 0) {
                return nret;
            }
            for(int i = 0; i < docids.Length; i++) {
                admQueueEntry objentry = NewEntry(docids.GetValue(i).ToString(), (string)datesscanned.GetValue(i),
                    dbcstates.GetValue(i).ToString(), onholds.GetValue(i).ToString(), bapplylocale);
                string[] lines = ((string)docs.GetValue(i) ?? "").Split('\n');
                SetTags(objentry.Document, lines, 1, (lines.Length - 2) / 4);
                objentry.Profile = objprofile;
                m_entries.Add(objentry);
            }
            return m_entries.Count;
        }

        private admQueueEntry NewEntry(string docid, string datescanned, string dbcstate, string reject, bool bapplylocale) {
            admQueueEntry objentry = new admQueueEntry();
            objentry.DocId = int.Parse(docid);
            objentry.DBCState = int.Parse(dbcstate);
            objentry.Reject = reject == "1" || reject.ToUpper() == "TRUE";
            string strdate = "";
            if(bapplylocale) {
                Globals.DateAbsoluteToFormattedClient(datescanned, ref strdate);
            }
            else {
                Globals.DateAbsoluteToFormattedServer(datescanned, ref strdate);
            }
            objentry.DateScanned = strdate;
            return objentry;
        }

        /// <summary>
        /// Status and status message first, then from after the slot at lastidx the tags, four
        /// values each.
        /// </summary>
        private static void SetTags(admDocument objdoc, string[] data, int lastidx, int ntags) {
            int.TryParse(data[0], out int status);
            objdoc.Status = status;
            objdoc.StatusMessage = data.Length > 1 ? data[1] : "";
            for(int i = 0; i < ntags; i++) {
                int idx = lastidx + 1 + i * 4;
                admTag objtag = new admTag();
                objtag.Name = data[idx];
                objtag.Value = data[idx + 1];
                int.TryParse(data[idx + 2], out int tagstatus);
                objtag.Status = tagstatus;
                objtag.StatusMessage = data[idx + 3];
                objdoc.Tags.Add(objtag);
            }
        }
    }
}
