/*
 * Turns the rows of a DataTable into a list of queue items that can be serialized.
 * hydrateFromDataTable replaces the list and sets totalRecords to the row count. It then copies a
 * fixed set of named columns into each QueueItem, casting each one to its property's type. Every
 * column whose name starts with "TAG_" goes into that item's tags collection, keyed by the name
 * without the prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections.Specialized;
using System.Runtime.Serialization.Formatters.Binary;

namespace DbCaptureLib {
    [Serializable]
    public class CaptureQueue {

        List<QueueItem> _queueItems = new List<QueueItem>();

        public int totalRecords { get; set; }

        public List<QueueItem> queueItems { get { return _queueItems; } }

        /// <summary>
        /// Returns false instead of throwing if a column is missing or a cast fails, for example on
        /// DBNull in an int column. By then totalRecords already holds the row count, and
        /// _queueItems may hold the items built before the failure.
        /// </summary>
        public bool hydrateFromDataTable(DataTable dt) {
            bool retVal = true;
            try {
                // Resetting the list first means a second call never appends to earlier results.
                _queueItems = new List<QueueItem>();
                totalRecords = dt.Rows.Count;

                if (totalRecords > 0) {
                    var dtColumns = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName);
                    // The tag column names are found once for the whole table, not once per row.
                    var TAG_columnNames = dtColumns.Where(c => c.StartsWith("TAG_")).ToList();
                    foreach (DataRow dr in dt.Rows) {
                        QueueItem q = new QueueItem();
                        q.doc_id = (int)dr["doc_id"];
                        q.dbc_state = (int)dr["dbc_state"];
                        q.on_hold = (bool)(dr["on_hold"]);
                        q.on_hold_message = dr["on_hold_message"].ToString();
                        q.page_count = (int)dr["page_count"];
                        q.data_state = (int)dr["data_state"];
                        q.data_state_message = dr["data_state_message"].ToString();
                        // Direct casts like this throw on DBNull, while the ToString calls turn
                        // DBNull into an empty string.
                        q.date_scanned = (string)dr["date_scanned"];
                        q.primary_template_id = dr["primary_template_id"].ToString();
                        q.primary_template_text = dr["primary_template_text"].ToString();
                        q.secondary_template_id = dr["secondary_template_id"].ToString();
                        q.secondary_template_text = dr["secondary_template_text"].ToString();
                        q.template_type = (int)dr["template_type"];
                        q.template_type_display = dr["template_type_display"].ToString();
                        var kvps = new NameValueCollection();
                        foreach (string col in TAG_columnNames) {
                            // Substring(4) drops the "TAG_" prefix, so a column named TAG_Vendor
                            // becomes the key "Vendor".
                            kvps.Add(col.Substring(4), dr[col].ToString());
                        }
                        q.tags = kvps;
                        _queueItems.Add(q);
                    }
                }
            } catch (Exception) { retVal = false; }
            return retVal;
        }

        [Serializable]
        public class QueueItem {
            public System.Int32 doc_id { get; set; }
            public System.Int32 dbc_state { get; set; }
            public System.Boolean on_hold { get; set; }
            public System.String on_hold_message { get; set; }
            public System.Int32 page_count { get; set; }
            public System.Int32 data_state { get; set; }
            public System.String data_state_message { get; set; }
            public System.String date_scanned { get; set; }
            public System.String primary_template_id { get; set; }
            public System.String primary_template_text { get; set; }
            public System.String secondary_template_id { get; set; }
            public System.String secondary_template_text { get; set; }
            public System.Int32 template_type { get; set; }
            public System.String template_type_display { get; set; }
            public NameValueCollection tags { get; set; }
        }
    }
}
