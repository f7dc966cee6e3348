/*
 * Groups a batch's documents with its name, folder and its deleted and deposit-attempt flags, and
 * counts document states by asking each Document in the list. The counting methods only read the
 * list, so they can be called in any order. Each result reflects whatever Documents holds at that
 * moment, including a list swapped in through the setter.
 */
using System;
using System.Collections.Generic;

namespace DbCapExport
{
    public class Batch
    {
        private List<Document> m_documents = new List<Document>();
        private bool m_deleted = false;
        private string m_name = "";
        private string m_folder = "";
        private bool m_dbcdepositattempted = false;

        public bool DbcDepositAttempted
        {
            get { return m_dbcdepositattempted; }
            set { m_dbcdepositattempted = value; }
        }

        public bool Deleted
        {
            get { return m_deleted; }
            set { m_deleted = value; }
        }

        public string Folder
        {
            get { return m_folder; }
            set { m_folder = value; }
        }

        public List<Document> Documents
        {
            get { return m_documents; }
            set { m_documents = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int IncompleteCount()
        {
            int count = 0;

            foreach (Document doc in m_documents)
            {
                if (doc.Incomplete())
                {
                    count++;
                }
            }
            return count;
        }

        public int OnFileCleanupErrorsCount()
        {
            int count = 0;

            foreach (Document doc in m_documents)
            {
                if (doc.OnFileCleanupError())
                {
                    count++;
                }
            }

            // Adds one more cleanup error when every document is deposited but the batch is not
            // marked deleted. DocumentsDeposited returns true for an empty list, so an undeleted
            // batch with no documents reports 1 here.
            if (DocumentsDeposited() && !m_deleted)
            {
                count++;
            }
 
            return count;
        }

        /// <summary>
        /// True unless some document has DbcDeposited false; the loop stops at the first such
        /// document.
        /// </summary>
        private Boolean DocumentsDeposited()
        {
            Boolean deposited = true;

            foreach (Document doc in m_documents)
            {
                if (!doc.DbcDeposited)
                {
                    deposited = false;
                    break;
                }
            }
            return deposited;
        }

        public int OnDepositErrorCount()
        {
            int count = 0;

            foreach (Document doc in m_documents)
            {
                if (doc.OnDepositError())
                {
                    count++;
                }
            }
            return count;
        }
    }
}
