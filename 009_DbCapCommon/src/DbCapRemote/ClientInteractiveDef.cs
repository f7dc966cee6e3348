/*
 * Declares the whole session contract as abstract members of a MarshalByRefObject. A client
 * holding a reference calls through a proxy, so each call runs where the object lives, and ref
 * arguments of serializable types are copied back when the call returns. The signatures report
 * outcome by value: most members return a bool or an int and carry error text back in a trailing
 * ref string. The members cover logon and engine setup, licence checks, profile selection, queue
 * listing and maintenance, document opening and closing, single and batch state changes, and
 * template search. Several operations come in numbered or extended variants that add ref outputs
 * while keeping the earlier signatures callable.
 */
using System;
using System.Collections.Generic;

namespace DbCapRemote
{
    /// <summary>
    /// The remotable client session that DbCaptureLib.ClientInteractive implements; clients reach it
    /// through DbCapClassFactoryDef over Remoting.
    /// </summary>
    public abstract class ClientInteractiveDef : MarshalByRefObject
    {
        /// <summary>
        /// Takes no id. The DocumentDef it returns is itself a MarshalByRefObject, so the caller
        /// gets a proxy to the server's object, not a copy.
        /// </summary>
        public abstract DocumentDef GetDocument();
        /// <summary>
        /// The two logon paths differ in result type. fileLogon returns an int, and
        /// DbLISetLogonToken returns a bool and takes server, port, sid, version and length instead
        /// of a password. Both pass the permission value back through perms.
        /// </summary>
        public abstract int fileLogon(string username, string password, ref int perms, ref string strerrmsg);
        public abstract bool DbLISetLogonToken(string username, string dbliservername, string dbliserverport, string sid, int version, int length, ref int perms, ref string strerrmsg);
        public abstract int GetRejectMessage(int docid, ref string strmsg, ref string strerrmsg);
        /// <summary>
        /// Hands back four Arrays by ref. The next overload returns only the slot list, as a
        /// List&lt;string&gt;.
        /// </summary>
        public abstract bool GetLockedQueueEntrySlots2(ref Array qslots, ref Array lockedowners, ref Array lockedtimes, ref Array ocrrequests, ref string strerrmsg);
        public abstract bool GetLockedQueueEntrySlots(ref List<string> qslots, ref string strerrmsg);
        /// <summary>
        /// GetQueue has an Array form here and a List&lt;string[]&gt; form further down. Both fill
        /// the same three outputs: queue, documents and profiles.
        /// </summary>
        public abstract bool GetQueue(ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg);
        public abstract int SQLGetQueue(ref int dbcstate, ref bool rejected, ref Array docids, ref Array dbcstates, ref Array onholds, ref Array onholdmsgs, ref Array pagecounts, ref Array datastates, ref Array datastatemsgs, ref Array datesscanned, ref Array docs, ref string strerrmsg);
        /// <summary>
        /// Takes every SQLGetQueue argument in the same order and inserts six template arrays
        /// between datesscanned and docs. Positional callers moving from SQLGetQueue must shift
        /// docs and strerrmsg accordingly.
        /// </summary>
        public abstract int SQLGetQueue2(ref int dbcstate, ref bool rejected, ref Array docids, ref Array dbcstates, ref Array onholds, ref Array onholdmsgs, ref Array pagecounts, ref Array datastates, ref Array datastatemsgs, ref Array datesscanned, ref Array primarytplids, ref Array primarytpltexts, ref Array secondarytplids, ref Array secondarytpltexts, ref Array templatetypes, ref Array templatetypedisplays, ref Array docs, ref string strerrmsg);
        public abstract bool TryGetDocumentChangeFlag(int docid, int dbcstate, bool reject, ref string errmessage);
        public abstract bool SQLResetFailedEntries(ref string strerrmsg);
        /// <summary>
        /// Both reset variants fill the same queue, documents and profiles outputs as the Array
        /// form of GetQueue.
        /// </summary>
        public abstract bool ResetQueueFailedEntries(ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg);
        public abstract bool ResetQueueAllEntries(ref Array queue, ref Array documents, ref Array profiles, ref string strerrmsg);
        public abstract bool GetQueue(ref List<string[]> queue, ref List<string[]> documents, ref List<string[]> profiles, ref string strerrmsg);
        public abstract bool fileGetProfiles(ref List<string[]> profiles, ref string strerrmsg);
        public abstract bool DbLIGetProfiles(ref List<string[]> profiles, ref string strerrmsg);
        public abstract string FileDependances(ref string strerrmsg);
        /// <summary>
        /// Each numbered version adds one ref flag. Version 3 inserts ocrenabled before pdfsupport
        /// rather than after it, so its argument order is not version 2's order with a flag
        /// appended.
        /// </summary>
        public abstract int LicenceValidation(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref string strerrmsg);
        public abstract int LicenceValidation2(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool pdfsupport, ref string strerrmsg);
        public abstract int LicenceValidation3(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool ocrenabled, ref bool pdfsupport, ref string strerrmsg);
        /// <summary>
        /// Profiles are selected through two parallel families, file and DbLI. SelectProfile takes
        /// the name by ref and returns bool. SelectProfileByName takes it by value and returns int.
        /// Each has an overload that also returns profiledata.
        /// </summary>
        public abstract bool fileSelectProfile(ref string name, ref string strerrmsg);
        public abstract bool fileSelectProfile(ref string name, ref string[] profiledata, ref string strerrmsg);
        public abstract bool DbLISelectProfile(ref string name, ref string strerrmsg);
        public abstract bool DbLISelectProfile(ref string name, ref string[] profiledata, ref string strerrmsg);
        public abstract int fileSelectProfileByName(string name, ref string strerrmsg);
        public abstract int fileSelectProfileByName(string name, ref string[] profiledata, ref string strerrmsg);
        public abstract int DbLISelectProfileByName(string name, ref string strerrmsg);
        public abstract int DbLISelectProfileByName(string name, ref string[] profiledata, ref string strerrmsg);
        public abstract bool OpenDocument(int docid, ref string profilename, ref List<string[]> pages, ref string[] profile, string dbcstatesallowed, ref string strrejectmsg, ref string strerrmsg);
        /// <summary>
        /// Same as OpenDocument, with lockedoutdata inserted before strrejectmsg.
        /// </summary>
        public abstract bool OpenDocumentEx(int docid, ref string profilename, ref List<string[]> pages, ref string[] profile, string dbcstatesallowed, ref Array lockedoutdata, ref string strrejectmsg, ref string strerrmsg);
        /// <summary>
        /// Returns an int rather than a bool and passes the opened id back in docid. The second
        /// overload inserts an int nfilter after pages.
        /// </summary>
        public abstract int OpenFirstAvailableDocument(ref int docid, ref List<string[]> pages, ref string[] profile, string dbcstatesallowed, ref string specifieddbcstate, bool bresetcache, ref string strrejectmsg, ref string strerrmsg);
        public abstract int OpenFirstAvailableDocument(ref int docid, ref List<string[]> pages, int nfilter, ref string[] profile, string dbcstatesallowed, ref string specifieddbcstate, bool bresetcache, ref string strrejectmsg, ref string strerrmsg);
        public abstract bool CloseDocument(ref string strerrmsg);
        public abstract string[] GetDateFormats();
        public abstract string[] GetNumericFormats();
        /// <summary>
        /// The overloads are told apart by their leading arguments: none, a client version, or an
        /// environment name with DbLI version. EngineInitEx matches the last shape and adds a ref
        /// usedbase output.
        /// </summary>
        public abstract bool EngineInit(bool uselocalpath, string server, int port, ref string strerrmsg);
        public abstract bool EngineInit(int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg);
        public abstract bool EngineInitEx(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref bool usedbase, ref string strerrmsg);
        public abstract bool EngineInit(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg);
        public abstract int GetVersion();
        /// <summary>
        /// The List&lt;string[]&gt; members act on a batch of entries and return a single
        /// concatenated error string. The single-document members take a docid and a slot.
        /// </summary>
        public abstract bool ChangeDocumentState(List<string[]> docids, int newstate, ref string strerrconcat);
        public abstract bool OnHoldDocumentSet(int docid, int slot, string strmsg, ref string strerrmsg);
        /// <summary>
        /// This and the other lockedoutdata overloads mirror the shorter form, adding a ref Array
        /// for lock-out data. Its position varies: before strerrmsg here, after message in
        /// DeleteDocument.
        /// </summary>
        public abstract bool OnHoldDocumentSet(int docid, int slot, string strmsg, ref Array lockedoutdata, ref string strerrmsg);
        public abstract bool OnHoldDocumentsSet(List<string[]> docids, string strmsg, ref string strerrconcat);
        public abstract bool ReinstateDocument(int docid, int slot, string strmsg, ref string strerrmsg);
        public abstract bool ReinstateDocument(int docid, int slot, string strmsg, ref Array lockedoutdata, ref string strerrmsg);
        public abstract bool ReinstateDocuments(List<string[]> docids, ref string strerrconcat);
        public abstract bool ClearLocks(List<string[]> docids, ref string strerrconcat);
        public abstract bool ReprocessDocuments(List<string[]> docids, ref string strerrconcat);
        public abstract bool ValidateDocument(int docid, int slot, ref string strerrmsg);
        public abstract bool ValidateDocument(int docid, int slot, ref Array lockedoutdata, ref string strerrmsg);
        public abstract bool ReidentifyAndExtractDocument(int docid, ref Array lockedoutdata, ref string strerrmsg);
        public abstract bool ValidateDocuments(List<string[]> docids, ref string strerrconcat);
        public abstract bool ExportDocumentPost(int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref string strerrmsg);
        public abstract bool ExportDocumentPost(int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref Array lockedoutdata, ref string strerrmsg);
        public abstract bool AcceptDocument(int docid, int slot, ref string strerrmsg);
        public abstract bool AcceptDocument(int docid, int slot, ref Array lockedoutdata, ref string strerrmsg);
        public abstract bool AcceptDocuments(List<string[]> docids, ref string strerrconcat);
        public abstract string GetRemotePath();
        /// <summary>
        /// Besides the bool result, passes back a numeric and a text status and the resulting
        /// dbcstate.
        /// </summary>
        public abstract bool DeleteDocument(int docid, string message, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg);
        public abstract bool DeleteDocument(int docid, string message, ref Array lockedoutdata, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg);
        public abstract bool DeleteDocuments(List<string[]> docids, string delmsg, ref string strerrconcat);
        /// <summary>
        /// AllocateQueueID returns an id by ref, and AddQueueEntry takes one by value.
        /// AddQueueEntryEx adds priority, dbtype and password after tags.
        /// </summary>
        public abstract bool AllocateQueueID(ref int docid, ref string strerrmsg);
        public abstract bool AddQueueEntry(int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, ref string strerrmsg);
        public abstract bool AddQueueEntryEx(int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, int priority, int dbtype, string password, ref string strerrmsg);
        public abstract bool PatternSpecificationValid(string pattern);
        /// <summary>
        /// Void, with no error channel, unlike most members.
        /// </summary>
        public abstract void CloseSession();
        public abstract bool TMDelete(string strusername, string strprofile, string strtemplatetype, string strprimaryid, string strsecondaryid, ref string strerrmsg);
        public abstract bool GetTemplateDetectionTypes(string strprofile, ref List<string[]> results, ref string strerrmsg);
        /// <summary>
        /// Search conditions arrive as three separate lists, names, ops and values. Results come
        /// back as string arrays.
        /// </summary>
        public abstract bool TMSearch(string strprofile, string strtemplatetype, List<string> names, List<string> ops, List<string> values, bool alwaysretstruct, ref List<string[]> results, ref string strerrmsg);
        /// <summary>
        /// The two DiagGetData overloads differ only in how the bytes come back: filled into a ref
        /// array, or returned. DiagPutData sends a byte array with its count.
        /// </summary>
        public abstract void DiagGetData(int numbytes, ref byte[] gotbytes);
        public abstract byte[] DiagGetData(int numbytes);
        public abstract void DiagPutData(int numbytes, byte[] putbytes);
    }
}
