/*
 * This is the session-bound WCF contract that ClientIf calls when its session object is a proxy of
 * this type. Each operation mirrors a Remoting member, and ref parameters are returned in the
 * reply message, so callers read their outputs the same way on either path.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace DbCapCommon
{
    /// <summary>
    /// The WCF face of a client session (one DbCaptureLib.ClientInteractive per WCF session),
    /// hosted at net.tcp|http|https://host:port/DbCaptureWCF. Each operation hands on to the
    /// ClientInteractive member of the same name; overloads get their own operation names.
    /// The locked-out document list (ClientInteractive's ref Array) travels as a string array.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IWCFClient
    {
        /// <summary>
        /// Because the contract requires sessions, the binding must support them. All calls made
        /// through one proxy then reach the same service instance, which is how a logon or a
        /// selected profile carries over to later calls.
        /// </summary>
        [OperationContract]
        int wcfGetVersion();

        [OperationContract]
        int wcfGetTemplateExtractType();

        [OperationContract]
        int wcffileLogon(string username, string password, ref int perms, ref string strerrmsg);

        [OperationContract]
        bool wcfDbLISetLogonToken(string username, string dbliservername, string dbliserverport, string sid, int version, int length, ref int perms, ref string strerrmsg);

        [OperationContract]
        bool wcfDbLISetLogonTokenEx(string username, string dbliservername, string dbliserverport, string sid, int version, int length, ref AccessLevel accesslevel, ref string strerrmsg);

        /// <summary>
        /// WCF rejects a contract with two operations of the same name, so each overload needs its
        /// own Name. That Name is what travels on the wire, so changing it breaks clients built
        /// against the old contract.
        /// </summary>
        [OperationContract(Name = "wcfEngineInit")]
        bool wcfEngineInit(int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg);

        [OperationContract(Name = "wcfEngineInitEnvironment")]
        bool wcfEngineInit(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref string strerrmsg);

        [OperationContract]
        bool wcfEngineInitEx(string dblienvironment, int dbliversion, int cliversion, bool uselocalpath, string server, int port, ref bool usedbase, ref string strerrmsg);

        [OperationContract]
        int wcfLicenceValidation(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref string strerrmsg);

        [OperationContract]
        int wcfLicenceValidation2(ref string licensenumber, ref string companyname, ref bool linelevelenabled, ref bool pdfsupport, ref string strerrmsg);

        [OperationContract]
        int wcffileSelectProfileByName(string name, ref string strerrmsg);

        /// <summary>
        /// This pair of overloads is split into wcfDbLISelectProfileByName and
        /// wcfDbLISelectProfileByNameData for the same reason as the EngineInit pair.
        /// </summary>
        [OperationContract(Name = "wcfDbLISelectProfileByName")]
        int wcfDbLISelectProfileByName(string name, ref string strerrmsg);

        [OperationContract(Name = "wcfDbLISelectProfileByNameData")]
        int wcfDbLISelectProfileByName(string name, ref string[] profiledata, ref string strerrmsg);

        /// <summary>
        /// Each List&lt;string[]&gt; is serialised as a sequence of string arrays. Being ref, the
        /// lists go to the server and come back in the reply.
        /// </summary>
        [OperationContract]
        bool wcfGetQueue(ref List<string[]> queue, ref List<string[]> documents, ref List<string[]> profiles, ref string strerrmsg);

        [OperationContract]
        string wcfGetRemotePath();

        [OperationContract]
        bool wcfAllocateQueueID(ref int docid, ref string strerrmsg);

        [OperationContract]
        bool wcfAddQueueEntry(int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, ref string strerrmsg);

        [OperationContract]
        bool wcfAddQueueEntryEx(int docid, string scannerprofile, string dbcprofile, int pagecount, string tags, int priority, int dbtype, string password, ref string strerrmsg);

        [OperationContract(Name = "wcfExportDocumentPost")]
        bool wcfExportDocumentPost(int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref string strerrmsg);

        /// <summary>
        /// Because locked-out data is typed string[] here rather than Array, the serialiser knows
        /// the element type.
        /// </summary>
        [OperationContract(Name = "wcfExportDocumentPostLocked")]
        bool wcfExportDocumentPost(int docid, ref int dbcstate, ref int nstatus, ref string strstatus, ref string[] lockedoutdata, ref string strerrmsg);

        [OperationContract(Name = "wcfDeleteDocument")]
        bool wcfDeleteDocument(int docid, string message, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg);

        [OperationContract(Name = "wcfDeleteDocumentLocked")]
        bool wcfDeleteDocument(int docid, string message, ref string[] lockedoutdata, ref int nstatus, ref string strstatus, ref int dbcstate, ref string strerrmsg);

        [OperationContract]
        bool wcfValidateDocument(int docid, int slot, ref string strerrmsg);

        /// <summary>
        /// Operation parameter names become element names in the message, so renaming strerrconcat
        /// changes the contract even though C# callers pass it by position.
        /// </summary>
        [OperationContract]
        bool wcfReprocessDocuments(List<string[]> docids, ref string strerrconcat);

        /// <summary>
        /// This operation is not marked one-way, so the caller waits for a reply, and a server
        /// fault still surfaces as an exception in ClientIf.TryCloseSession.
        /// </summary>
        [OperationContract]
        void wcfCloseSession();
    }
}
