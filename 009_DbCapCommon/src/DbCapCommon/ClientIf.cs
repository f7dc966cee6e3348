/*
 * Every method takes the session as a plain object and tests it with 'as IWCFClient'. A WCF proxy
 * gets the matching wcf-prefixed operation; anything else is cast to ClientInteractiveDef and gets
 * the Remoting member of the same name. Arguments, including ref outputs, pass through unchanged,
 * except that locked-out document lists are converted between Array and string[] for the WCF
 * contract. A refusal that the server reports as a normal result (false, 0, a sid of 0) returns
 * without touching ConnectionFaulted. That flag is the only state the class holds, so it marks
 * exceptions alone and not refusals.
 */
using System;
using System.Collections.Generic;
using DbCapRemote;

namespace DbCapCommon
{
    /// <summary>
    /// The client programs' calls into a server session. The session is either a WCF channel
    /// (IWCFClient, from wcfClientService) or a Remoting proxy (ClientInteractiveDef, from
    /// DbCapClassFactoryDef); each call goes through whichever it is. An exception on the way
    /// (the server cannot be reached, the channel is faulted) comes back as the call's failure
    /// value (false, 0 or null) with its text in strerrmsg, and sets ConnectionFaulted.
    /// </summary>
    public static class ClientIf
    {
        /// <summary>
        /// Set when a call failed with an exception; the callers clear it before they connect.
        /// </summary>
        public static bool ConnectionFaulted = false;

        /// <summary>
        /// This is a plain cast that runs inside each caller's try block. A session of any other
        /// type throws InvalidCastException. A null session casts to null and then throws
        /// NullReferenceException on the member call. Either way the call ends in Fault, the same
        /// as a network failure.
        /// </summary>
        private static ClientInteractiveDef Def(object session)
        {
            return (ClientInteractiveDef)session;
        }

        /// <summary>
        /// Fault always returns false, so the bool wrappers can return its result directly. The int
        /// and string wrappers call it only for its side effects and then return 0 or null
        /// themselves. It overwrites whatever strerrmsg held before.
        /// </summary>
        private static bool Fault(Exception ex, ref string strerrmsg)
        {
            // The flag is one static value for the whole process, not one per session. A fault on
            // any session sets it for every reader, and nothing in this class sets it back to
            // false.
            ConnectionFaulted = true;
            strerrmsg = Globals.FormattedErrorMessage(ex);
            return false;
        }

        public static int TryGetVersion(object session, ref string strerrmsg)
        {
            // 'as' yields null both for a Remoting proxy and for a null session, so both of those
            // take the Def path.
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfGetVersion();
                return Def(session).GetVersion();
            }
            catch (Exception ex)
            {
                Fault(ex, ref strerrmsg);
                // A result of 0 means either that the server reported version 0 or that the call
                // threw; ConnectionFaulted tells the two apart.
                return 0;
            }
        }

        public static string TryGetRemotePath(object session, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfGetRemotePath();
                return Def(session).GetRemotePath();
            }
            catch (Exception ex)
            {
                Fault(ex, ref strerrmsg);
                // Null is the failure value here. Callers must check for it before using the path.
                return null;
            }
        }

        public static bool TryFileLogon(object session, string username, string password, ref int sid, ref int perms, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    sid = wcf.wcffileLogon(username, password, ref perms, ref strerrmsg);
                else
                    sid = Def(session).fileLogon(username, password, ref perms, ref strerrmsg);
                // The server's session id decides the result. For example, a reply of 17 stores 17
                // in sid and returns true, while a reply of 0 returns false with the server's own
                // strerrmsg and leaves ConnectionFaulted alone. If the call throws, the assignment
                // never runs, so sid keeps the caller's value.
                return sid != 0;
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TrySetLogonToken(object session, string username, string dbliservername, string dbliserverport, string sid, int version, int length, ref int perms, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfDbLISetLogonToken(username, dbliservername, dbliserverport, sid, version, length, ref perms, ref strerrmsg);
                return Def(session).DbLISetLogonToken(username, dbliservername, dbliserverport, sid, version, length, ref perms, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TrySetLogonTokenEx(object session, string username, string dbliservername, string dbliserverport, string sid, int version, int length, ref AccessLevel accesslevel, ref string strerrmsg)
        {
            // ClientInteractiveDef has no such member: only a WCF session answers it.
            try
            {
                // The direct cast means a Remoting session throws InvalidCastException here. That
                // lands in Fault, so the call returns false and sets ConnectionFaulted, just as a
                // lost connection would.
                return ((IWCFClient)session).wcfDbLISetLogonTokenEx(username, dbliservername, dbliserverport, sid, version, length, ref accesslevel, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        /// <summary>
        /// This overload and the next share one C# name here but reach two WCF operations,
        /// wcfEngineInit and wcfEngineInitEnvironment, through the Name values on the contract.
        /// </summary>
        public static bool TryEngineInit(object session, int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfEngineInit(cliversion, uselocalpath, server, port, ref strerrmsg);
                return Def(session).EngineInit(cliversion, uselocalpath, server, port, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryEngineInit(object session, string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfEngineInit(dblienvironment, dbliversion, cliversion, uselocalpath, server, port, ref strerrmsg);
                return Def(session).EngineInit(dblienvironment, dbliversion, cliversion, uselocalpath, server, port, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryEngineInitEx(object session, string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref bool usedbase, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfEngineInitEx(dblienvironment, dbliversion, cliversion, uselocalpath, server, port, ref usedbase, ref strerrmsg);
                // usedbase is both sent and returned; the caller sees the value the server leaves
                // in it.
                return Def(session).EngineInitEx(dblienvironment, dbliversion, cliversion, uselocalpath, server, port, ref usedbase, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static int TryLicenceValidation(object session, ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfLicenceValidation(ref licensenumber, ref companyname, ref linelevelenabled, ref strerrmsg);
                return Def(session).LicenceValidation(ref licensenumber, ref companyname, ref linelevelenabled, ref strerrmsg);
            }
            catch (Exception ex)
            {
                Fault(ex, ref strerrmsg);
                // As with TryGetVersion, 0 is both the fault value and a possible server answer;
                // only ConnectionFaulted separates them.
                return 0;
            }
        }

        public static int TryLicenceValidation2(object session, ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool pdfsupport, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfLicenceValidation2(ref licensenumber, ref companyname, ref linelevelenabled, ref pdfsupport, ref strerrmsg);
                return Def(session).LicenceValidation2(ref licensenumber, ref companyname, ref linelevelenabled, ref pdfsupport, ref strerrmsg);
            }
            catch (Exception ex)
            {
                Fault(ex, ref strerrmsg);
                return 0;
            }
        }

        public static bool TryfileSelectProfileByName(object session, string name, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                // The server's int becomes a bool by testing for a value above zero. For example,
                // 3 gives true, while 0 or -1 gives false without setting ConnectionFaulted.
                if (wcf != null)
                    return wcf.wcffileSelectProfileByName(name, ref strerrmsg) > 0;
                return Def(session).fileSelectProfileByName(name, ref strerrmsg) > 0;
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryDbLISelectProfileByName(object session, string name, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfDbLISelectProfileByName(name, ref strerrmsg) > 0;
                return Def(session).DbLISelectProfileByName(name, ref strerrmsg) > 0;
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryDbLISelectProfileByName(object session, string name, ref string[] profiledata, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                // profiledata travels by ref in both directions, so the caller's variable is
                // replaced by whatever array the server returns.
                if (wcf != null)
                    return wcf.wcfDbLISelectProfileByName(name, ref profiledata, ref strerrmsg) > 0;
                return Def(session).DbLISelectProfileByName(name, ref profiledata, ref strerrmsg) > 0;
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryGetQueue(object session, ref List<string[]> queue, ref List<string[]> documents, ref List<string[]> profiles, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfGetQueue(ref queue, ref documents, ref profiles, ref strerrmsg);
                // All three lists come back through ref. On an exception none of them is assigned,
                // so the caller keeps the lists it passed in.
                return Def(session).GetQueue(ref queue, ref documents, ref profiles, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryAllocateQueueID(object session, ref int docid, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfAllocateQueueID(ref docid, ref strerrmsg);
                // docid is an output that the server fills in. On failure it keeps the caller's
                // value.
                return Def(session).AllocateQueueID(ref docid, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryAddQueueEntry(object session, int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfAddQueueEntry(docid, scannerprofile, dbcprofile, pagecount, tags, ref strerrmsg);
                return Def(session).AddQueueEntry(docid, scannerprofile, dbcprofile, pagecount, tags, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryAddQueueEntryEx(object session, int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, int priority, int dbtype, string password, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfAddQueueEntryEx(docid, scannerprofile, dbcprofile, pagecount, tags, priority, dbtype, password, ref strerrmsg);
                // This differs from TryAddQueueEntry only by priority, dbtype and password, which
                // are forwarded unchanged.
                return Def(session).AddQueueEntryEx(docid, scannerprofile, dbcprofile, pagecount, tags, priority, dbtype, password, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryExportDocumentPost(object session, int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfExportDocumentPost(docid, ref dbcstate, ref nstatus, ref strstatus, ref strerrmsg);
                return Def(session).ExportDocumentPost(docid, ref dbcstate, ref nstatus, ref strstatus, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryExportDocumentPost(object session, int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref Array lockedoutdata, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                {
                    // The WCF contract carries the list as string[], so the caller's Array is cast
                    // first. A null Array casts to null; an array of another element type throws
                    // InvalidCastException and ends in Fault.
                    string[] lockedout = (string[])lockedoutdata;
                    bool ret = wcf.wcfExportDocumentPost(docid, ref dbcstate, ref nstatus, ref strstatus, ref lockedout, ref strerrmsg);
                    // The list is copied back because the WCF call fills the local string[], not
                    // the caller's Array. Without this line the server's locked-out list would
                    // never reach the caller.
                    lockedoutdata = lockedout;
                    return ret;
                }
                // The Remoting member takes the Array by ref itself, so no conversion is needed on
                // this path.
                return Def(session).ExportDocumentPost(docid, ref dbcstate, ref nstatus, ref strstatus, ref lockedoutdata, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryDeleteDocument(object session, int docid, string message, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfDeleteDocument(docid, message, ref nstatus, ref strstatus, ref dbcstate, ref strerrmsg);
                return Def(session).DeleteDocument(docid, message, ref nstatus, ref strstatus, ref dbcstate, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryDeleteDocument(object session, int docid, string message, ref Array lockedoutdata, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                {
                    // This is the same Array-to-string[] round trip as in the locked-out
                    // TryExportDocumentPost: the cast goes in, and after the call the local array
                    // is copied back to the caller.
                    string[] lockedout = (string[])lockedoutdata;
                    bool ret = wcf.wcfDeleteDocument(docid, message, ref lockedout, ref nstatus, ref strstatus, ref dbcstate, ref strerrmsg);
                    lockedoutdata = lockedout;
                    return ret;
                }
                return Def(session).DeleteDocument(docid, message, ref lockedoutdata, ref nstatus, ref strstatus, ref dbcstate, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryValidateDocument(object session, int docid, int slot, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfValidateDocument(docid, slot, ref strerrmsg);
                return Def(session).ValidateDocument(docid, slot, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }

        public static bool TryReprocessDocuments(object session, List<string[]> docids, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    return wcf.wcfReprocessDocuments(docids, ref strerrmsg);
                // On the WCF contract this ref parameter is named strerrconcat; it is passed by
                // position, so the caller's strerrmsg receives it.
                return Def(session).ReprocessDocuments(docids, ref strerrmsg);
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }
        public static bool TryCloseSession(object session, ref string strerrmsg)
        {
            IWCFClient wcf = session as IWCFClient;
            try
            {
                if (wcf != null)
                    wcf.wcfCloseSession();
                else
                    Def(session).CloseSession();
                // Neither close call returns a value, so true only means that no exception was
                // thrown.
                return true;
            }
            catch (Exception ex)
            {
                return Fault(ex, ref strerrmsg);
            }
        }
    }
}
