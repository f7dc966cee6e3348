/*
 * A WCF service that holds one ClientInteractive object per client session and forwards each
 * IWCFClient call to it, passing the arguments and ref results through unchanged. Two overloads
 * adapt the locked-out data between the string[] used on the wire and the Array the session works
 * with. File transfer bypasses the session: uploads are written into QueueDir\<DocId>, and
 * downloads find the page image through that folder's <DocId>.dl page list. Any failure in a
 * transfer reaches the client as a FaultException carrying a DbCapWCFException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DbCapCommon;
using QuaneRo;
using V1DocumentList;

namespace DbCaptureLib
{
    /// <summary>
    /// The WCF service that wcfServerService hosts: one ClientInteractive per WCF session, each
    /// IWCFClient operation handed to the ClientInteractive member of the same name. Through
    /// IWCFFileTransfer a file goes into, or a page image comes out of, a document's folder in the
    /// queue (registry QueueDir).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class WCFClient : IWCFClient, IWCFFileTransfer
    {
        /// <summary>
        /// Created with the service instance, so under PerSession it lives as long as the client's
        /// WCF session, and every call in that session reaches the same object.
        /// </summary>
        private readonly ClientInteractive m_session = new ClientInteractive();

        public int wcfGetVersion() { return m_session.GetVersion(); }

        public int wcfGetTemplateExtractType() { return m_session.GetDocument().GetTemplateRemote().ExtractType; }

        public int wcffileLogon(string username, string password, ref int perms, ref string strerrmsg)
        {
            return m_session.fileLogon(username, password, ref perms, ref strerrmsg);
        }

        public bool wcfDbLISetLogonToken(string username, string dbliservername, string dbliserverport, string sid, int version, int length, ref int perms, ref string strerrmsg)
        {
            return m_session.DbLISetLogonToken(username, dbliservername, dbliserverport, sid, version, length, ref perms, ref strerrmsg);
        }

        /// <summary>
        /// Same logon as wcfDbLISetLogonToken, but the rights come back as an AccessLevel object
        /// instead of the int perms.
        /// </summary>
        public bool wcfDbLISetLogonTokenEx(string username, string dbliservername, string dbliserverport, string sid, int version, int length, ref AccessLevel accesslevel, ref string strerrmsg)
        {
            return m_session.DbLISetLogonTokenEx(username, dbliservername, dbliserverport, sid, version, length, ref accesslevel, ref strerrmsg);
        }

        public bool wcfEngineInit(int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg)
        {
            return m_session.EngineInit(cliversion, uselocalpath, server, port, ref strerrmsg);
        }

        public bool wcfEngineInit(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg)
        {
            return m_session.EngineInit(dblienvironment, dbliversion, cliversion, uselocalpath, server, port, ref strerrmsg);
        }

        /// <summary>
        /// Same as the DbLI wcfEngineInit overload, with usedbase returned by ref as well.
        /// </summary>
        public bool wcfEngineInitEx(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref bool usedbase, ref string strerrmsg)
        {
            return m_session.EngineInitEx(dblienvironment, dbliversion, cliversion, uselocalpath, server, port, ref usedbase, ref strerrmsg);
        }

        public int wcfLicenceValidation(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref string strerrmsg)
        {
            return m_session.LicenceValidation(ref licensenumber, ref companyname, ref linelevelenabled, ref strerrmsg);
        }

        /// <summary>
        /// Same as wcfLicenceValidation, with pdfsupport returned by ref as well.
        /// </summary>
        public int wcfLicenceValidation2(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool pdfsupport, ref string strerrmsg)
        {
            return m_session.LicenceValidation2(ref licensenumber, ref companyname, ref linelevelenabled, ref pdfsupport, ref strerrmsg);
        }

        public int wcffileSelectProfileByName(string name, ref string strerrmsg)
        {
            return m_session.fileSelectProfileByName(name, ref strerrmsg);
        }

        public int wcfDbLISelectProfileByName(string name, ref string strerrmsg)
        {
            return m_session.DbLISelectProfileByName(name, ref strerrmsg);
        }

        /// <summary>
        /// Same lookup as the previous overload, with profiledata returned by ref.
        /// </summary>
        public int wcfDbLISelectProfileByName(string name, ref string[] profiledata, ref string strerrmsg)
        {
            return m_session.DbLISelectProfileByName(name, ref profiledata, ref strerrmsg);
        }

        public bool wcfGetQueue(ref List<string[]> queue, ref List<string[]> documents, ref List<string[]> profiles, ref string strerrmsg)
        {
            return m_session.GetQueue(ref queue, ref documents, ref profiles, ref strerrmsg);
        }

        public string wcfGetRemotePath() { return m_session.GetRemotePath(); }

        public bool wcfAllocateQueueID(ref int docid, ref string strerrmsg)
        {
            return m_session.AllocateQueueID(ref docid, ref strerrmsg);
        }

        public bool wcfAddQueueEntry(int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, ref string strerrmsg)
        {
            return m_session.AddQueueEntry(docid, scannerprofile, dbcprofile, pagecount, tags, ref strerrmsg);
        }

        public bool wcfAddQueueEntryEx(int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, int priority, int dbtype, string password, ref string strerrmsg)
        {
            return m_session.AddQueueEntryEx(docid, scannerprofile, dbcprofile, pagecount, tags, priority, dbtype, password, ref strerrmsg);
        }

        public bool wcfExportDocumentPost(int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref string strerrmsg)
        {
            return m_session.ExportDocumentPost(docid, ref dbcstate, ref nstatus, ref strstatus, ref strerrmsg);
        }

        public bool wcfExportDocumentPost(int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref string[] lockedoutdata, ref string strerrmsg)
        {
            // string[] converts to Array implicitly, so the session gets the client's values and
            // may replace them through the ref. The result is turned back into strings; for
            // example, an Array of ints {3, 7} reaches the client as {"3", "7"}, and null stays
            // null.
            Array locked = lockedoutdata;
            bool ret = m_session.ExportDocumentPost(docid, ref dbcstate, ref nstatus, ref strstatus, ref locked, ref strerrmsg);
            lockedoutdata = Strings(locked);
            return ret;
        }

        public bool wcfDeleteDocument(int docid, string message, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg)
        {
            return m_session.DeleteDocument(docid, message, ref nstatus, ref strstatus, ref dbcstate, ref strerrmsg);
        }

        /// <summary>
        /// Same conversion as the ExportDocumentPost overload, but here lockedoutdata comes before
        /// nstatus in the argument list.
        /// </summary>
        public bool wcfDeleteDocument(int docid, string message, ref string[] lockedoutdata, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg)
        {
            Array locked = lockedoutdata;
            bool ret = m_session.DeleteDocument(docid, message, ref locked, ref nstatus, ref strstatus, ref dbcstate, ref strerrmsg);
            lockedoutdata = Strings(locked);
            return ret;
        }

        public bool wcfValidateDocument(int docid, int slot, ref string strerrmsg)
        {
            return m_session.ValidateDocument(docid, slot, ref strerrmsg);
        }

        public bool wcfReprocessDocuments(List<string[]> docids, ref string strerrconcat)
        {
            return m_session.ReprocessDocuments(docids, ref strerrconcat);
        }

        public void wcfCloseSession() { m_session.CloseSession(); }

        public void wcfPutFile(RemoteFileInfo info)
        {
            try
            {
                // The folder is QueueDir\<DocId>, for example QueueDir\1234. CreateDirectory does
                // nothing if the folder already exists.
                string folder = Path.Combine(QueueDir(), info.DocId.ToString());
                Directory.CreateDirectory(folder);
                // Path.GetFileName keeps only the name the client sent, so "C:\scan\p1.tif" is
                // stored as p1.tif inside the document's folder. File.Create overwrites any file
                // already there with that name.
                using (FileStream file = File.Create(Path.Combine(folder, Path.GetFileName(info.FileName))))
                {
                    // Copies the client's stream to its end. The using block closes the new file
                    // even if the copy throws, and the catch then turns the exception into a
                    // fault.
                    info.FileByteStream.CopyTo(file);
                }
            }
            catch (Exception ex)
            {
                throw Fault(ex.Message);
            }
        }

        /// <summary>The page image at side position PageIndex of the document's page list (.dl).</summary>
        public RemoteFileInfo wcfGetFile(DocumentImageRequest pageidx)
        {
            // The page list is read from the document's own folder, for example
            // QueueDir\1234\1234.dl for document 1234.
            string folder = Path.Combine(QueueDir(), pageidx.DocId.ToString());
            string strerrmsg = "";
            bool back = false;
            DListBase pages = new DListBase();
            if (!pages.LoadPages(Path.Combine(folder, pageidx.DocId + ".dl"), ref strerrmsg))
                throw Fault(strerrmsg);
            // back comes out true when PageIndex lands on the back side of a page, and page is
            // null when no page has that side position.
            Page page = pages.GetPageBySidePosition(pageidx.PageIndex, ref back);
            if (page == null)
                throw Fault("Document " + pageidx.DocId + " has no page " + pageidx.PageIndex);
            // The image name is taken from the page entry and resolved against the same document
            // folder.
            string file = Path.Combine(folder, back ? page.BackName : page.FrontName);
            try
            {
                // The stream is not closed here because the reply carries it, and WCF reads from
                // it after this method returns.
                FileStream stream = File.OpenRead(file);
                return new RemoteFileInfo { DocId = pageidx.DocId, FileName = Path.GetFileName(file), Length = stream.Length, FileByteStream = stream };
            }
            catch (Exception ex)
            {
                throw Fault(ex.Message);
            }
        }

        /// <summary>
        /// If QueueDir is not set, the empty default makes the paths relative: Path.Combine("",
        /// "12") gives "12", which resolves against the process's current directory.
        /// </summary>
        private static string QueueDir()
        {
            return RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", "QueueDir", "");
        }

        private static FaultException<DbCapWCFException> Fault(string message)
        {
            // The same text goes into the DbCapWCFException detail and the fault reason, so
            // clients catching FaultException<DbCapWCFException> can read it from either.
            return new FaultException<DbCapWCFException>(new DbCapWCFException { Message = message }, message);
        }

        private static string[] Strings(Array values)
        {
            // Convert.ToString(object) turns each element into text, and a null element becomes an
            // empty string. A null array gives null, not an empty array.
            return values == null ? null : values.Cast<object>().Select(Convert.ToString).ToArray();
        }
    }

    /// <summary>The session service over http (wsHttpBinding).</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class WcfHttpClient : WCFClient
    {
    }

    /// <summary>The session service over https.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class WcfHttpsClient : WCFClient
    {
    }
}
