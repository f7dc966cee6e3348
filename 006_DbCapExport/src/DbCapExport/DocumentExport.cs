/*
 * Holds one row of export data: an export flag, the document, server and profile names, status
 * text, a log file path and the Document itself.
 */
using DbCapCommon;

namespace DbCapExport
{
    public class DocumentExport
    {
        public DocumentExport()
        {
        }

        public bool Export { get; set; }
        public string DocumentName { get; set; }
        public string Server { get; set; }
        public string Profile { get; set; }
        public string Status { get; set; }
        public string LogFilePath { get; set; }
        public Document Document { get; set; }
    }
}
