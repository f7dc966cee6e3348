/*
 * Runs a worker thread that claims OCR-requested rows from the Queue table, unpacks PDF, TIFF or
 * JPEG deposits into per-page images with FREngine, OCRs the selected pages and writes each page's
 * layout beside its image as .OCR files. The loop in OCRProcessorUnpackIfRequired locks a batch
 * through GetDocumentsToUnpackThenOCR and hands each id to ProcessDocument, whose exits all pass
 * through an Apply...AndUnlock method that rewrites the .id file and releases the row. Licence
 * counters in NISLicenseLocalStorage.LicenseData are shared by every instance: the static loader
 * fills them, OCRPages adds usage, and nisCall reports it, falling back to a local grace
 * allowance.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.IO;
using System.Globalization;
using System.Configuration;
using System.Net;

using FREngine;
using DbCaptureLib;
using DbCapCommon;
using OCRData;
using ScanServiceLib;
using DbAuditDLL;
using V1DocumentList;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DbCapOCRServer
{
    /// <summary>
    /// Each instance owns one worker thread and one engine created inside that thread. Assign the
    /// queue, profile and template directories, the connection string, ProfileNames,
    /// MaxDocsInBatchCapture and m_LicenseAlerter before starting ThdProcessor, because the thread
    /// reads them from its first loop pass onward without any locking.
    /// </summary>
    public class DocProcessor
    {
        /// <summary>
        /// Passed as the first argument to GetEngineObjectEx both by the startup licence check and
        /// by every CreateEngineInstance call, so the same value governs every engine this class
        /// loads.
        /// </summary>
        private const string ABBYY_PROJECT_ID = "YOUR-ABBYY-PROJECT-ID";
        /// <summary>
        /// When false, GetDocumentsToUnpackThenOCR runs one claim query with no profile filter;
        /// when true it runs one query per entry in m_profilenames, each restricted to that
        /// profile, so an empty list claims nothing.
        /// </summary>
        private bool m_profileshare = true;     // Profile locality - nonshared indicates a queue for a single profile.
        private string m_databaseconnection = "";
        private List<string> m_profilenames = new List<string>();
        private string m_queuedir = "";
        private string m_profiledir = "";
        private string m_templatedir = "";
        /// <summary>
        /// Written as the first line of every .reject file by WriteRejectFile, ahead of the on-hold
        /// message.
        /// </summary>
        private string VersionFileStamp = "ver0.946";
        private Thread m_thdprocessor;
        /// <summary>
        /// Used as the TOP limit of each claim query. In the per-profile branch the limit applies
        /// to each profile separately, so three profiles with a limit of 5 can lock up to 15
        /// documents in one batch.
        /// </summary>
        private int m_maxdocsinbatchcapture;
        /// <summary>
        /// Seconds the worker sleeps when a claim fails or returns no ids; it is multiplied by 1000
        /// for Thread.Sleep, so 10 gives a 10000 ms pause.
        /// </summary>
        private int m_idletime = 10; // In seconds
        private string m_loglevel = "";

        /// <summary>
        /// Handed to PrepareImageFile as the password callback during unpacking. Its WasCalled flag
        /// is read and reset only after an unpack failure, where it turns the error into the
        /// password-protected PDF message.
        /// </summary>
        private HandlePassword _handlePassword = new HandlePassword();

        /// <summary>
        /// Must be set before the thread starts: the worker calls CheckLicenseState on it once per
        /// non-empty batch, passing the thread's engine.
        /// </summary>
        public LicenseAlerter m_LicenseAlerter;
        /// <summary>
        /// Raised by any catch block that sees OutOfMemoryException from the engine. The worker
        /// loop checks it after each document, rebuilds the engine and clears it, so later
        /// documents in the same batch use the new instance.
        /// </summary>
        private bool m_restartEngine;

        public string LogLevel { get { return m_loglevel; } set { m_loglevel = value;} }
        public int IdleTime { get { return m_idletime; } set { m_idletime = value;} }
        public int MaxDocsInBatchCapture { get { return m_maxdocsinbatchcapture; } set { m_maxdocsinbatchcapture = value;} }
        public string TemplateDir { get { return m_templatedir; } set { m_templatedir = value;} }
        public string QueueDir { get { return m_queuedir; } set { m_queuedir = value;} }
        public string ProfileDir { get { return m_profiledir; } set { m_profiledir = value;} }
        public List<string> ProfileNames { get { return m_profilenames; } set { m_profilenames = value;} }
        public string DatabaseConnection { get { return m_databaseconnection; } set { m_databaseconnection = value;} }
        public bool ProfileShare { get { return m_profileshare; } set { m_profileshare = value;} }
        public Thread ThdProcessor { get { return m_thdprocessor; } set { m_thdprocessor = value;} }
        /// <summary>
        /// These four statics are filled by LoadEngineForLicensedCoreCount and read by every
        /// CreateEngineInstance, so that method must have succeeded before any worker thread
        /// starts; otherwise engines are requested with null licence values and empty folders.
        /// </summary>
        private static string PathToABBYYLocalLicense = null;
        private static string ABBYYLocalLicensePassword = null;
        private static String FREngineDataFolder = "";
        private static String FREngineTempFolder = "";
        /// <summary>
        /// Static so that one lock serialises updates to the shared licence counters in OCRPages
        /// across all DocProcessor instances and their threads.
        /// </summary>
        private static readonly object LockObj = new object();

        /// <summary>
        /// Only creates and names the thread; the caller starts it through ThdProcessor once the
        /// properties are set.
        /// </summary>
        public DocProcessor(string thdname)
        {
            m_thdprocessor = new Thread(this.OCRProcessorUnpackIfRequired);
            m_thdprocessor.Name = thdname;
        }

        /// <summary>
        /// Asks the integration server for licence data, stores it in
        /// NISLicenseLocalStorage.LicenseData, merges any counts saved locally in usedCount.json,
        /// then loads an engine once so the alerter can check the engine licence state. Returns 999
        /// after that check and -1 on every failure, including a non-200 code, missing
        /// configuration or any exception; the finally block forces collection on every path so the
        /// temporary engine is released.
        /// </summary>
        public static int LoadEngineForLicensedCoreCount(LicenseAlerter alerter)
        {
            try
            {
                Globals.LogMessage("OCRServer about to query NIS/License Server Details");
                // ClientID and IntegrationServerUrl come from the application config; the request
                // goes to <IntegrationServerUrl>/api/license/ocrLicenseVerification/<ClientID>.
                string clientID = ConfigurationManager.AppSettings["ClientID"];
                string baseUrl = ConfigurationManager.AppSettings["IntegrationServerUrl"] + "/api/license/ocrLicenseVerification/";
                // A missing ClientID setting lands in the final else, which nulls LicenseData and
                // returns -1.
                if (clientID != null && baseUrl != null)
                {
                    string url = baseUrl + clientID;
                    var request = (HttpWebRequest)WebRequest.Create(url);
                    var response = (HttpWebResponse)request.GetResponse();
                    // GetResponse throws WebException for non-success HTTP statuses, so only a
                    // successful response reaches the JSON parse; the licence code tested below is
                    // the one inside the body.
                    var responseString = new StreamReader(response.GetResponseStream()).ReadToEnd();

                    JObject o = JObject.Parse(responseString);
                    // code and errorMessage are stored before branching, so the rejecting path
                    // still leaves them in LicenseData. A body without a code field converts to 0
                    // and falls to the final else.
                    NISLicenseLocalStorage.LicenseData.code = Convert.ToInt32(o["code"]);
                    NISLicenseLocalStorage.LicenseData.errorMessage = Convert.ToString(o["errorMessage"]);


                    // Three outcomes: a non-zero code other than 200 is logged and rejected with
                    // LicenseData kept; 200 loads the full record; 0 clears LicenseData and
                    // rejects.
                    if (NISLicenseLocalStorage.LicenseData.code != 200 && NISLicenseLocalStorage.LicenseData.code != 0)
                    {
                        Globals.LogMessage(NISLicenseLocalStorage.LicenseData.code + ": " + NISLicenseLocalStorage.LicenseData.errorMessage);
                        return -1;
                    }

                    else if (NISLicenseLocalStorage.LicenseData.code == 200 && NISLicenseLocalStorage.LicenseData.code != 0)
                    {
                        // Both dates must be in dd-MM-yyyy form under the invariant culture;
                        // anything else throws FormatException, which the catch below turns into
                        // -1.
                        NISLicenseLocalStorage.LicenseData.expirationDate = Convert.ToDateTime(DateTime.ParseExact(Convert.ToString(o["result"]["expirationDate"]), "dd-MM-yyyy", CultureInfo.InvariantCulture));
                        // A JSON null gracePeriod leaves the previous value in place. The key
                        // itself must be present: a missing key makes the Type lookup throw, which
                        // also ends in -1.
                        if (o["result"]["gracePeriod"].Type != JTokenType.Null)
                        {
                            NISLicenseLocalStorage.LicenseData.gracePeriod = Convert.ToInt32(o["result"]["gracePeriod"]);
                        }

                        NISLicenseLocalStorage.LicenseData.countValue = Convert.ToInt32(o["result"]["countValue"]);
                        NISLicenseLocalStorage.LicenseData.usedCount = Convert.ToInt32(o["result"]["usedCount"]);
                        NISLicenseLocalStorage.LicenseData.countType = Convert.ToInt32(o["result"]["countType"]);
                        NISLicenseLocalStorage.LicenseData.countValueWithTopup = Convert.ToInt32(o["result"]["countValueWithTopup"]);
                        NISLicenseLocalStorage.LicenseData.usedPageCountForDoc = Convert.ToInt32(o["result"]["usedPageCountForDoc"]);
                        NISLicenseLocalStorage.LicenseData.generationDate = Convert.ToDateTime(DateTime.ParseExact(Convert.ToString(o["result"]["generationDate"]), "dd-MM-yyyy", CultureInfo.InvariantCulture));

                        // v1servicecode becomes the password for the local licence file used by
                        // every engine load in this class.
                        NISLicenseLocalStorage.LicenseData.v1servicecode = Convert.ToString(o["v1servicecode"]);
                        FREngine.IEngineLoader loader = null;

                        // usedCount.json beside the executable holds counts kept while the server
                        // could not be reached. If its usedCount is non-zero the local total
                        // becomes usedCount plus usedCountBeforeGrace, e.g. 12 and 30 give 42; if
                        // only usedCountBeforeGrace is non-zero that alone is used; if both are
                        // zero the server's value stays. The file is deleted after reading so the
                        // merge happens once.
                        String filename = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
                        String filepath = Path.Combine(filename, "usedCount.json");

                        if (File.Exists(filepath))
                        {
                            string json = File.ReadAllText(filepath);
                            JObject allusedCountFromFile = JObject.Parse(json);
                            if (Convert.ToInt32(allusedCountFromFile["usedCount"]) != 0)
                            {
                                NISLicenseLocalStorage.LicenseData.usedCount = Convert.ToInt32(allusedCountFromFile["usedCount"]) + Convert.ToInt32(allusedCountFromFile["usedCountBeforeGrace"]);
                            }
                            else if (Convert.ToInt32(allusedCountFromFile["usedCountBeforeGrace"]) != 0)
                            {
                                NISLicenseLocalStorage.LicenseData.usedCount = Convert.ToInt32(allusedCountFromFile["usedCountBeforeGrace"]);
                            }
                            Globals.LogMessage("Used Count value updated. As count was not updated to Integration Server because communication to server was broken.");
                            File.Delete(filepath);
                        }


                        // Engine data and temp folders come from the registry, defaulting to empty
                        // strings when the value is absent; the same statics are reused by every
                        // worker engine.
                        FREngineDataFolder = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbCapture Server\ABBYY", "FREngineDataFolder", "");
                        FREngineTempFolder = QuaneRo.RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\Version One\DbCapture Server\ABBYY", "FREngineTempFolder", "");

                        // This engine exists only for the startup licence check. It is loaded with
                        // true as the fourth argument, whereas worker engines pass false, and it
                        // goes out of scope when the method returns, leaving the finally block's
                        // forced collections to release it.
                        loader = new FREngine.OutprocLoaderClass();
                        FREngine.IEngine engine;

                        string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

                        // The licence file path is built under the machine's common program files
                        // folder.
                        PathToABBYYLocalLicense = Path.Combine(path, @"JALVERIA\V1DM.ABBYY.LocalLicense");
                        ABBYYLocalLicensePassword = NISLicenseLocalStorage.LicenseData.v1servicecode;

                        engine = loader.GetEngineObjectEx(ABBYY_PROJECT_ID, FREngineDataFolder, FREngineTempFolder, true, PathToABBYYLocalLicense, ABBYYLocalLicensePassword);
                        // The second argument is true here and false in the worker loop's
                        // per-batch check.
                        alerter.CheckLicenseState(ref engine, true);
                        // The value is fixed; nothing in the response or the engine sets it.
                        return 999;
                    }

                    else
                    {
                        NISLicenseLocalStorage.LicenseData = null;
                        Globals.LogMessage("Error in querying NIS/License Server Details");
                        return -1;
                    }
                }

                else
                {
                    NISLicenseLocalStorage.LicenseData = null;
                    Globals.LogMessage("There is problem in fetching clientID or IntegrationURL set in configuration file. Please contact administrator.");
                    return -1;
                } 
            }
            catch (Exception ex)
            {
                // The friendly log line appears only when the exception text matches this message
                // exactly; any other text logs the full exception. Both paths return -1.
                if (ex.Message == "Unable to connect to the remote server")
                {
                    Globals.LogMessage("OCR service failed to communicate with the Node integration server (NIS). So OCR service will not be able to start.");

                }

                else
                {
                    Globals.LogMessage(ex.ToString());

                }

                return -1;
            }
            finally
            {
                // Two collect-and-wait rounds: the first runs finalizers of released engine
                // wrappers, the second reclaims objects those finalizers freed, so COM references
                // held by the temporary engine are let go before returning.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Claims up to m_maxdocsinbatchcapture documents per query by setting locked_state to
        /// eDBCLocked_OCR and reading the ids back through OUTPUT INSERTED, so selection and
        /// locking happen in one statement. Only rows with dbc_state 0, ocr_request 1, on_hold
        /// False and unlocked qualify, lowest doc_id first. Returns false on a SQL error or a
        /// result with no tables; true with an empty list means nothing was waiting.
        /// </summary>
        private bool GetDocumentsToUnpackThenOCR(out List<string> docids)
        {
            bool bret = false;
            string strsql = "";
            string strerrmsg = "";
            DataSet dsresultset = null;
            int i, j;

            docids = new List<string>();

            if (!m_profileshare)
            {
                strsql = String.Format(
                    @"UPDATE Queue SET locked_state={0} OUTPUT INSERTED.doc_id WHERE doc_id IN (
                        SELECT TOP {1} Queue.doc_id FROM Queue
                        WHERE Queue.dbc_state=0 AND 
                           Queue.ocr_request=1 AND
                           Queue.on_hold='False' AND 
                           Queue.locked_state={2}
                           ORDER BY Queue.doc_id ASC)", (int)DBaseApi.LockState.eDBCLocked_OCR, m_maxdocsinbatchcapture, (int)DBaseApi.LockState.eDBCUnlocked);

                // Globals.dbaseupdatelock serialises these claim statements among the threads of
                // this process.
                lock (Globals.dbaseupdatelock)
                {
                    bret = DbCaptureLib.DBaseApi.SQLExecuteQueryData(m_databaseconnection, strsql, ref dsresultset, ref strerrmsg);
                }

                if (!bret)
                {
                    Globals.LogMessage("SQL error attempting to retrieve documents to process");
                    Globals.LogMessage(strerrmsg);
                    return false;
                }
                // A successful call that returns no tables is treated as a failure rather than as
                // an empty queue.
                if (dsresultset.Tables.Count == 0)
                {
                    Globals.LogMessage("Unable to query queue to process documents.");
                    return false;
                }
                // Column 0 is the doc_id returned by OUTPUT; ids are kept as strings and later
                // spliced into SQL statements and file paths.
                for (i = 0; i < dsresultset.Tables[0].Rows.Count; i++)
                {
                    docids.Add(dsresultset.Tables[0].Rows[i].ItemArray[0].ToString());  // doc_id
                }
            }

            else
            {
                // Profiles are claimed in list order, each with its own TOP limit. An error on any
                // profile returns false, and the caller then treats the whole pass as idle and
                // sleeps.
                foreach (string strprofile in m_profilenames)
                {
                    // Single quotes in the profile name are doubled so the name stays one SQL
                    // string literal; a null name becomes an empty string.
                    strsql = String.Format(
                       @"UPDATE Queue SET locked_state={0} OUTPUT INSERTED.doc_id WHERE doc_id IN (
                        SELECT TOP {1} Queue.doc_id FROM Queue
                        WHERE Queue.dbc_state=0 AND Queue.profile='{2}' AND
                           Queue.ocr_request=1 AND
                           Queue.on_hold='False' AND
                           Queue.locked_state={3}
                           ORDER BY Queue.doc_id ASC)", (int)DBaseApi.LockState.eDBCLocked_OCR, m_maxdocsinbatchcapture, (strprofile ?? "").Replace("'", "''"), (int)DBaseApi.LockState.eDBCUnlocked);

                    lock (Globals.dbaseupdatelock)
                    {
                        bret = DbCaptureLib.DBaseApi.SQLExecuteQueryData(m_databaseconnection, strsql, ref dsresultset, ref strerrmsg);
                    }

                    if (!bret)
                    {
                        Globals.LogMessage("SQL error attempting to retrieve documents to process");
                        Globals.LogMessage(strerrmsg);
                        return false;
                    }
                    if (dsresultset.Tables.Count == 0)
                    {
                        Globals.LogMessage("Unable to query queue to process documents.");
                        return false;
                    }
                    for (j = 0; j < dsresultset.Tables[0].Rows.Count; j++)
                    {
                        docids.Add(dsresultset.Tables[0].Rows[j].ItemArray[0].ToString());  // doc_id
                    }
                }
            }
            return true;
        }

        class ReloadAbbyyException : Exception
        {
            public ReloadAbbyyException(string msg) : base(msg) { }
            public ReloadAbbyyException(string msg, Exception ex) : base(msg, ex) { }
        }

        /// <summary>
        /// Builds the engine for the calling thread. With shutdownFirst, the old engine reference
        /// is dropped and collected before ExplicitlyUnload, so no live wrapper still points into
        /// the loader being unloaded; the loader is then replaced. Worker engines pass false as the
        /// fourth GetEngineObjectEx argument, unlike the startup check, and reuse the static
        /// folders and licence values.
        /// </summary>
        private void CreateEngineInstance(ref FREngine.IEngineLoader engineLoader, ref FREngine.IEngine engine, bool shutdownFirst)
        {
            if (shutdownFirst)
            {
                Globals.LogMessage(Thread.CurrentThread.Name + " Shutting down OCR Engine");
                engine = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // Shut down engine loader.
                engineLoader.ExplicitlyUnload();
                engineLoader = null;
            }

            // Load OCR Engine...
            engineLoader = new FREngine.OutprocLoaderClass();

            // Initialize the engine object.
            engine = engineLoader.GetEngineObjectEx(
                ABBYY_PROJECT_ID,
                FREngineDataFolder,
                FREngineTempFolder,
                false,
                PathToABBYYLocalLicense,
                ABBYYLocalLicensePassword);

            // Engine logging is enabled only when the registry LogFile value exists and is
            // non-empty; a missing key or value yields null and skips it.
            string abbyyLogFile = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Version One\DbCapture Server\ABBYY", "LogFile", null);
            if (!string.IsNullOrEmpty(abbyyLogFile))
            {
                engine.StartLogging(abbyyLogFile, true);
            }

            // Logging the thread name and engine version marks each creation and each restart in
            // the log.
            Globals.LogMessage(Thread.CurrentThread.Name + " Created OCR Engine instance: " + engine.Version);
        }

        /// <summary>
        /// Thread body: builds the engine, then loops until Globals.gbterminateapp is set. Each
        /// pass claims a batch, sleeps when it is empty or the claim failed, checks the licence
        /// once for the batch, and processes ids in order. An exception from one document puts only
        /// that document on hold; an exception elsewhere ends the loop, and the finally block
        /// unloads the engine on every exit, including the early return after termination.
        /// </summary>
        private void OCRProcessorUnpackIfRequired()
        {
            string docid = "";
            DListBase dlstruct = new DListBase();
            DListBase dlDMstruct = new DListBase();
            List<string> docids;
            bool bret = false;
            FREngine.IEngineLoader engineLoader = null;
            FREngine.IEngine engine = null;
            // The engine is created before the try, so the finally that unloads it only runs once
            // a loader exists.
            CreateEngineInstance(ref engineLoader, ref engine, false);
            try
            {
                try
                {
                    Globals.LogMessage("Data fetched successfully.");
                    while (!Globals.gbterminateapp)
                    {
                        bret = GetDocumentsToUnpackThenOCR(out docids);

                        // A failed claim and an empty queue are handled alike: wait m_idletime
                        // seconds and try again.
                        if (!bret || docids.Count == 0)
                        {
                            Thread.Sleep(m_idletime * 1000);
                            continue;
                        }

                        // Passing engine by ref lets the alerter replace the instance this thread
                        // goes on to use.
                        m_LicenseAlerter.CheckLicenseState(ref engine, false);

                        for (int i = 0; i < docids.Count; i++)
                        {
                            docid = docids[i];
                            try
                            {
                                // ProcessDocument handles its own expected failures by putting the
                                // document on hold; this catch covers exceptions it lets escape,
                                // such as the one UnpackImages throws when prepare-image settings
                                // cannot be applied.
                                ProcessDocument(engine, docid);
                            }
                            catch (Exception ex)
                            {
                                ApplyErrorStateAndUnlock(docid, "OCR process failed", ex.ToString());
                            }
                            // Checked after every document, success or failure, so a document that
                            // ran out of memory is already on hold before the engine is rebuilt
                            // for the next one.
                            if (m_restartEngine)
                            {
                                // Out of memory sometimes gets triggered by Abbyy, higher up the stack from here.
                                // When the OCR server process goes out of memory the engine instance usually needs to be
                                // shut down and re-created to restore service health.
                                CreateEngineInstance(ref engineLoader, ref engine, true);
                                m_restartEngine = false;
                            }
                            // Termination is checked between documents. The remaining claimed ids,
                            // from i + 1 on, are reset to unlocked so another run can claim them;
                            // with five ids and termination seen after index 1, the ids at indexes
                            // 2, 3 and 4 are released.
                            if (Globals.gbterminateapp)
                            {
                                //Thread intention to lock, reset to unlocked on exit...
                                ClearIntendToLocks(i + 1, docids);
                                return;
                            }
                        }
                        // After a batch, once nisCallCount reaches 10 (pages or documents,
                        // depending on countType), the server is probed with a GET on
                        // /api/license/<ClientID>; only if that succeeds does nisCall post the
                        // counts. nisCall catches its own errors, so the catch below handles
                        // failures of the probe itself.
                        if (NISLicenseLocalStorage.LicenseData.nisCallCount >= 10)
                        {
                            try
                            {
                                string clientID = ConfigurationManager.AppSettings["ClientID"];
                                string baseUrl = ConfigurationManager.AppSettings["IntegrationServerUrl"] + "/api/license/";
                                if (clientID != null && baseUrl != null)
                                {
                                    string url = baseUrl + clientID;
                                    var request = (HttpWebRequest)WebRequest.Create(url);
                                    var response = (HttpWebResponse)request.GetResponse();
                                    response.Close();
                                    nisCall(baseUrl + "ocrLicenseVerification/" + clientID);
                                }
                            }

                            catch (Exception ex)
                            {
                                // Already in grace: the counters are reset so the next probe waits
                                // for another 10 units, and the remaining grace balance is logged,
                                // with a warning at 10 or fewer and an exhausted notice at 0 or
                                // below. Refusing pages when nothing is left happens per page in
                                // OCRPackedImage and OCRImage.
                                if (NISLicenseLocalStorage.LicenseData.isUnderGrace)
                                {
                                    NISLicenseLocalStorage.LicenseData.nisCallCount = 0;
                                    NISLicenseLocalStorage.LicenseData.nisCallDocPage = 0;
                                    Globals.LogMessage("Serving under grace period. Page Count left: " + (NISLicenseLocalStorage.LicenseData.countValueWithTopup - NISLicenseLocalStorage.LicenseData.usedCount));
                                    if (NISLicenseLocalStorage.LicenseData.countValueWithTopup - NISLicenseLocalStorage.LicenseData.usedCount <= 10)
                                    {
                                        if (NISLicenseLocalStorage.LicenseData.countValueWithTopup - NISLicenseLocalStorage.LicenseData.usedCount <= 0)
                                        {
                                            Globals.LogMessage("Grace pages/documents exhausted.");
                                        }

                                        else
                                        {
                                            Globals.LogMessage("You are about to finish grace pages/documents.");
                                        }
                                    }
                                }

                                else
                                {
                                    // Entering grace: the server-side totals are saved in the
                                    // BeforeGrace fields before being overwritten, and usedCount
                                    // restarts at 0 against a grace allowance. With more than 50
                                    // units left the allowance is 50 minus the units counted since
                                    // the last report, e.g. 12 gives 38; otherwise it is whatever
                                    // is left, e.g. countValueWithTopup 1000 and usedCount 980
                                    // give 20.
                                    int pageLeft = NISLicenseLocalStorage.LicenseData.countValueWithTopup - NISLicenseLocalStorage.LicenseData.usedCount;
                                    Globals.LogMessage(ex.Message);
                                    if (pageLeft > 50)
                                    {
                                        Globals.LogMessage("50 number of pages/documents provided as Grace Page/document, till your Integration Server is up and running.");
                                        Globals.LogMessage("Number of pages/documents used under Grace: " + NISLicenseLocalStorage.LicenseData.nisCallCount);
                                        NISLicenseLocalStorage.LicenseData.isUnderGrace = true;
                                        // Save before overwrite: nisCall later restores
                                        // countValueWithTopup from countWithTopUpBeforeGrace and
                                        // adds usedCountBeforeGrace back into usedCount when it
                                        // reports.
                                        NISLicenseLocalStorage.LicenseData.countWithTopUpBeforeGrace = NISLicenseLocalStorage.LicenseData.countValueWithTopup;
                                        NISLicenseLocalStorage.LicenseData.usedCountBeforeGrace = NISLicenseLocalStorage.LicenseData.usedCount;
                                        NISLicenseLocalStorage.LicenseData.countValueWithTopup = 50 - NISLicenseLocalStorage.LicenseData.nisCallCount;
                                        NISLicenseLocalStorage.LicenseData.usedCount = 0;

                                    }
                                    else
                                    {
                                        Globals.LogMessage(pageLeft + " number of pages/documents provided as Grace Page/document, till your Integration Server is up and running.");
                                        Globals.LogMessage("Number of pages/documents used under Grace: " + NISLicenseLocalStorage.LicenseData.nisCallCount);
                                        NISLicenseLocalStorage.LicenseData.isUnderGrace = true;
                                        NISLicenseLocalStorage.LicenseData.countWithTopUpBeforeGrace = NISLicenseLocalStorage.LicenseData.countValueWithTopup;
                                        NISLicenseLocalStorage.LicenseData.countValueWithTopup = pageLeft;
                                        NISLicenseLocalStorage.LicenseData.usedCountBeforeGrace = NISLicenseLocalStorage.LicenseData.usedCount;
                                        NISLicenseLocalStorage.LicenseData.usedCount = 0;
                                    }
                                    // Resetting after entering grace means the next probe comes
                                    // only after another 10 counted units.
                                    NISLicenseLocalStorage.LicenseData.nisCallCount = 0;
                                    NISLicenseLocalStorage.LicenseData.nisCallDocPage = 0;
                                }                               
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception outside the per-document catch, such as one from the claim or
                    // the licence check, ends the worker loop after logging; the thread is not
                    // restarted here.
                    Globals.LogMessage(ex.ToString());
                }
            }
            finally
            {
                // Runs on every exit path, including the return after termination, so the loader
                // is unloaded before the thread ends.
                engineLoader.ExplicitlyUnload();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Takes one claimed document through validation, optional unpacking, page selection and
        /// OCR. It first moves the row to eDBCLocked_OCRToUnlocked, the state every
        /// Apply...AndUnlock update requires in its WHERE clause, so the final unlock only matches
        /// rows that reached this step. Each failure writes a reject file and an error.log entry,
        /// puts the row on hold and returns; success stores capture_state 1 without a template or 2
        /// with one.
        /// </summary>
        private void ProcessDocument(FREngine.IEngine engine, string strdocid)
        {
            bool bunpackneeded = false;
            bool bret = false;
            string strsql = "";
            string strerrmsg = "";
            string f_filename = "";
            string g_filename = "";
            Template objtemplate = null;
            int extracttype = 0;
            string templatepath = "";
            string templatefile = "";
            DListBase dlstruct = new DListBase();
            DListBase dlDMstruct = new DListBase();
            string abbyyerrlog = "";

            // All per-document files sit in <queuedir><docid>\: .id holds the queue entry, .dl the
            // page list, error.log accumulates error text. m_queuedir must therefore end with a
            // separator.
            f_filename = m_queuedir + strdocid + "\\" + strdocid + ".id";
            abbyyerrlog = m_queuedir + strdocid + "\\error.log"; // Should migrate to LogError in near future.
            g_filename = m_queuedir + strdocid + "\\" + strdocid + ".dl";
            string reject_filename = m_queuedir + strdocid + "\\" + strdocid + ".reject";

            // We need all the profile data we can get, however, QueueEntry.Read is the least intrusive method of confirming the doc is intended for us.
            // Note, local file system has the potential to be clobbered, via other processes with more updated payloads,
            // However, any new payload should not contain TemplateIdentifier, nor TemplateType,
            // OCR server should apply profile OCR settings at this point...
            //
            strsql = Convert.ToString(string.Format(@"UPDATE Queue SET locked_state={0}, locked_owner='' WHERE (locked_state = {1} OR locked_state = {2}) AND doc_id = {3}", (int)DBaseApi.LockState.eDBCLocked_OCRToUnlocked, (int)DBaseApi.LockState.eDBCUnlocked, (int)DBaseApi.LockState.eDBCLocked_OCR, strdocid));
            // The unlock updates only act on this intermediate state; if this statement fails the
            // row stays in eDBCLocked_OCR and the method returns without touching it.
            bret = DbCaptureLib.DBaseApi.SQLExecuteStatement(m_databaseconnection, strsql, ref strerrmsg);
            if (!bret)
            {
                Globals.LogMessage("Failed to lock document " + strdocid);
                return;
            }
            DbCaptureLib.QueueEntry qeo = new DbCaptureLib.QueueEntry();
            if (!File.Exists(f_filename))
            {
                ApplyErrorStateAndUnlock(strdocid, "OCR process failed", "Unable to access queue entry id " + f_filename);
                return;
            }
            // The string overload of ApplyErrorStateAndUnlock used here leaves the .id file
            // untouched; the QueueEntry overload used at some later steps also saves the entry
            // with Reject set.
            if (!qeo.Read(f_filename, ref strerrmsg))
            {
                ApplyErrorStateAndUnlock(strdocid, "OCR process failed", "Unable to read queue entry id " + f_filename);
                return;
            }
            // The .id file must agree with the claim: valid DBC state, OCR requested and not
            // rejected.
            if (qeo.DBCState != (int)DBaseApi.DBCState.eDBCValid || qeo.OcrRequest != 1 || qeo.Reject)
            {
                ApplyErrorStateAndUnlock(strdocid, "OCR process failed", "Database mismatch detected in OCR process, qeo.id conveys document is not at the required state for OCR");
                return;
            }

            // Only the none, failed and force_ocr capture states may enter; any other state is put
            // on hold with its value in the message.
            if (qeo.CaptureState != (int)DbCaptureConstants.CaptureState.Capture_none &&
                qeo.CaptureState != (int)DbCaptureConstants.CaptureState.Capture_failed &&
                qeo.CaptureState != (int)DbCaptureConstants.CaptureState.Capture_force_ocr)  // Allow a retry on failed OCR.
            {
                ApplyErrorStateAndUnlock(strdocid, "OCR process failed", "Illegal capture state passed into OCR server. capturestate:" + qeo.CaptureState);
                return;
            }


            ScanProfile scanprofile = new ScanProfile();
            ABFRProperties ocrproperties = new ABFRProperties();
            ABFRProperties dotmatrixproperties = new ABFRProperties();

            // GetLaserOCRSettings returns defaults for missing files and fails only when an
            // existing file cannot be read.
            if (!GetLaserOCRSettings(qeo, out scanprofile, out ocrproperties, ref strerrmsg))
            {
                ApplyErrorStateAndUnlock(strdocid, "OCR process failed", "Failed to get laser OCR properties. " + strerrmsg);
                return;
            }

            // The profile file is <profiledir><DbCaptureProfile>.dbcp; unlike the scan settings it
            // is mandatory.
            string profilefile = m_profiledir + qeo.DbCaptureProfile + ".dbcp";
            DbCapCommon.Profile objprofile = new DbCapCommon.Profile();
            if (!objprofile.Read(profilefile, ref strerrmsg))
            {
                ApplyErrorStateAndUnlock(strdocid, "OCR process failed", "Unable to read profile " + profilefile);
                return;
            }
            Document objdoc = null;

            // Always yields a document object, a new one when the .DAT file is missing; it is used
            // only for the unpack and OCR audit records.
            GetDocumentData(qeo, objprofile, out objdoc);

            // Now unpack the document if we need top...
            if (qeo.Unpacked == false)
            {
                // Only not-yet-unpacked deposits of the Abbyy, Tiff and Jpeg types are unpacked;
                // other types go straight to OCR of the images already listed in the .dl file.
                if (qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Abbyy ||
                    qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Tiff ||
                    qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Jpeg)
                {
                    Globals.LogMessage(Thread.CurrentThread.Name + " About to unpack document " + strdocid);
                    if (!UnpackImages(engine, qeo, objdoc, scanprofile, ocrproperties, ref strerrmsg))
                    {
                        ApplyErrorStateAndUnlock(strdocid, strerrmsg, strerrmsg);
                        return;
                    }
                    Globals.LogMessage(Thread.CurrentThread.Name + " Finished unpack process " + strdocid);

                    if (qeo.CaptureState == (int)DbCaptureConstants.CaptureState.Capture_force_ocr)
                    {
                        ApplyUnpackedOCRSuccessAndUnlock(qeo, (int)DbCaptureConstants.CaptureState.Capture_none);
                        return; // Were done unpacking, client just wanted us to do an unpack, and nothing else...
                        // Note: Force OCR sets capturestate to eCapture_none
                    }
                    // For a normal request the in-memory entry is updated and bunpackneeded
                    // remembers to store unpacked=1 after OCR; the database flag is written only
                    // on success.
                    qeo.Unpacked = true;
                    qeo.CaptureState = (int)DbCaptureConstants.CaptureState.Capture_none; // reset capture state back to normal, redo_ocr state will be cleared on successful ocr.
                    qeo.OcrRequest = 1;
                    bunpackneeded = true;
                }
            }

            DateTime dt1, dt2;
            dt1 = DateTime.Now;
            Globals.LogMessage(string.Format("{0} About to OCR document {1} (pages {2})", Thread.CurrentThread.Name, strdocid, qeo.PageCount));

            // The .dl page list is written by UnpackImages for unpacked documents and must already
            // exist for other deposit types.
            if (!File.Exists(g_filename))
            {
                ApplyErrorStateAndUnlock(qeo, "OCR process failed", "Unable to access document list " + g_filename);
                return;
            }
            try
            {
                // LoadPages returning false and LoadPages throwing both put the document on hold,
                // with different messages in error.log.
                if (!dlstruct.LoadPages(g_filename, ref strerrmsg))
                {
                    ApplyErrorStateAndUnlock(qeo, "OCR process failed", "Failed to read document list " + g_filename);
                    return;
                }
            }
            catch
            {
                ApplyErrorStateAndUnlock(qeo, "OCR process failed", "Error occurred reading document list " + g_filename);
                return;
            }

            // Template folder: the profile's own TemplateDir with trailing separators, otherwise
            // <templatedir><profile name>\ for any profile except DBCAPTURE (case-insensitive),
            // which uses the base template directory itself.
            if (!string.IsNullOrEmpty(objprofile.TemplateDir))
            {
                templatepath = objprofile.TemplateDir;
                DbCapCommon.Globals.AppendTrailingDirSeparators(ref templatepath);
            }

            else if (!objprofile.Name.Equals("DBCAPTURE", StringComparison.OrdinalIgnoreCase))
            {
                templatepath = m_templatedir + objprofile.Name + "\\";
            }

            else
            {
                templatepath = m_templatedir;
            }

            objtemplate = null;
            // GetDocumentTemplateRef returns 2 for a subtype template, 1 for a root template and 0
            // for none; any positive value loads the file it found, and an unreadable template
            // puts the document on hold.
            if (GetDocumentTemplateRef(qeo, templatepath, out templatefile) > 0)
            {
                objtemplate = new Template();
                if (!objtemplate.Read(templatefile, ref strerrmsg))
                {
                    ApplyErrorStateAndUnlock(strdocid, "OCR process failed", "Unable to read template " + templatefile);
                    return;
                }
            }
            // extracttype here is only ever 1 or 2 and becomes the capture_state written on
            // success; it is unrelated to the extracttype parameter of the OCR methods, where 1
            // marks the dot-matrix pass.
            if (objtemplate != null)
            {
                extracttype = 2;
            }
            else
            {
                extracttype = 1;
            }

            
            bool change_ocr_server_settings_for_template_override = false;
            // extracttype=0, no templates, not devdef, don't bother with dm extraction work, just OCR the pages in the document file.
            // extracttype=1, locateded devdef or Default DEVICE, OCR the pages front and back...
            // extracttype=2, we've got a template, we don't need to extract from all pages, just the pages the template requires.

            // Open and extract data from Dot-matrix specific properties, if specified in the template, do some reprocessing later if its different from laser
            if (objtemplate != null && objtemplate.ExtractType > 0)
            {
                // Dot-matrix settings are read only for templates asking for a second extraction
                // pass and only when the named file exists; otherwise dotmatrixproperties keeps
                // its defaults.
                string strdotmatrixprop = m_profiledir + scanprofile.DotMatrixPropertiesName;
                if (File.Exists(strdotmatrixprop))
                {
                    if (!dotmatrixproperties.Read(strdotmatrixprop, ref strerrmsg))
                    {
                        ApplyErrorStateAndUnlock(strdocid, "OCR process failed", "Error reading " + strdotmatrixprop + " " + strerrmsg);
                        return;
                    }
                }
            }

            // A DA-for-invoices override sets the flag on both property sets, while the content
            // reuse override below changes only the laser settings. Setting "FALSE" relies on the
            // engine default, because SetPageProcessingProperties can only switch that option on.
            // Any override sets change_ocr_server_settings_for_template_override, which stops
            // DeduceImagesthatRequireOCR from pruning template pages so all of them are OCRed
            // under the new settings.
            if (objtemplate != null) 
            {
               // Check for various template overrides to the processor objects.
                if (objtemplate.DAInvoicesOverride == Template.DAInvoicesMode.DAInvoices_off)
                {
                    ocrproperties.PAFlexiFormsDA = "FALSE";
                    dotmatrixproperties.PAFlexiFormsDA = "FALSE";
                    Globals.LogMessage("Reprocessing with 'DA for Invoices' turned off.");
                    change_ocr_server_settings_for_template_override = true;
                }
                else if (objtemplate.DAInvoicesOverride == Template.DAInvoicesMode.DAInvoices_on)
                {
                    ocrproperties.PAFlexiFormsDA = "TRUE";
                    dotmatrixproperties.PAFlexiFormsDA = "TRUE";
                    Globals.LogMessage("Reprocessing with 'DA for Invoices' turned on.");
                    change_ocr_server_settings_for_template_override = true;
                }
                // Override values other than these three leave m_crm_mode unchanged and do not
                // force a full pass.
                switch (objtemplate.AbbyyCRMOverride)
                {
                    case Template.AbbyyCRMMode.CRM_Auto:
                        Globals.LogMessage("Setting ContentReuseMode to Auto");
                        ocrproperties.m_crm_mode = SourceContentReuseModeEnum.SCRM_Auto;
                        change_ocr_server_settings_for_template_override = true;
                        break;
                                                
                    case Template.AbbyyCRMMode.CRM_ContentOnly:
                        Globals.LogMessage("Setting ContentReuseMode to ContentOnly");
                        ocrproperties.m_crm_mode = SourceContentReuseModeEnum.SCRM_StrictContentReuse;
                        change_ocr_server_settings_for_template_override = true;
                        break;
                                                
                    case Template.AbbyyCRMMode.CRM_DoNotReuse:
                        Globals.LogMessage("Setting ContentReuseMode to DoNotReuse");
                        ocrproperties.m_crm_mode = SourceContentReuseModeEnum.SCRM_DoNotReuse;
                        change_ocr_server_settings_for_template_override = true;
                        break;
                }
            }

            // Pruning runs on the freshly loaded lists before any OCR; OCRPages then skips every
            // page entry whose name was blanked.
            DeduceImagesthatRequireOCR(objprofile, objtemplate, ref dlstruct, ref dlDMstruct, change_ocr_server_settings_for_template_override);
            if (!OCRPages(engine, qeo, objprofile, objtemplate, objdoc, dlstruct, dlDMstruct, scanprofile, ocrproperties, dotmatrixproperties, ref strerrmsg))
            {
                ApplyErrorStateAndUnlock(qeo, "OCR process failed", strerrmsg);
                return;
            }
            // When the document was unpacked here, both success updates run with the same capture
            // state. After a successful first update the row is already unlocked with unpacked=1,
            // so the second's WHERE clause no longer matches and its effect is to rewrite the .id
            // file.
            if (bunpackneeded)
            {
                ApplyUnpackedOCRSuccessAndUnlock(qeo, extracttype);
            }
            ApplyOCRSuccessAndUnlock(qeo, extracttype);
            dt2 = DateTime.Now;
            // Elapsed time is cast to whole seconds, so a 2.9 s run logs 2s.
            Globals.LogMessage(string.Format("{0} Finished OCR process {1}, {2}s.", Thread.CurrentThread.Name, strdocid, (int)(dt2 - dt1).TotalSeconds));


        }
        /// <summary>
        /// Read laser and dotmatrix properties files defined in the queue entry
        /// </summary>
        /// <param name="qeo"></param>        
        /// <param name="scanprofile"></param>
        /// <param name="abfrprops"></param>
        /// <param name="strerrmsg"></param>
        /// <returns></returns>
        private bool GetLaserOCRSettings(DbCaptureLib.QueueEntry qeo, out ScanProfile scanprofile, out ABFRProperties abfrprops, ref string strerrmsg)
        {
            // Both files are optional: a missing .dbcs leaves a default ScanProfile, and a missing
            // laser properties file leaves default properties. Only an existing file that fails to
            // read returns false, with the file name prefixed to the reader's message. File.Exists
            // is false for a directory, so an empty LaserPropertiesName also yields defaults.
            abfrprops = new ABFRProperties();
            scanprofile = new ScanProfile();

            string strscanprofile = m_profiledir + qeo.ScannerProfile + ".dbcs";
            string strlaserprop = "";

            // Load OCR specific properties...
            if (File.Exists(strscanprofile))
            {
                if (!scanprofile.Read(strscanprofile, ref strerrmsg))
                {
                    strerrmsg = "Error reading " + strscanprofile + " " + strerrmsg;
                    return false;
                }
            }
            strlaserprop = m_profiledir + scanprofile.LaserPropertiesName;
            if (File.Exists(strlaserprop))
            {
                if (!abfrprops.Read(strlaserprop, ref strerrmsg))
                {
                    strerrmsg = "Error reading " + strlaserprop + " " + strerrmsg;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Decides which page entries each pass will OCR by blanking names. With a dot-matrix
        /// template, dlDMstruct is handed to Copy before the laser list is pruned, so the
        /// dot-matrix list starts from every page. redoEverything skips template pruning only;
        /// without a template the profile rules always apply.
        /// </summary>
        private void DeduceImagesthatRequireOCR(DbCapCommon.Profile objprofile, Template objtemplate, ref DListBase dlstruct, ref DListBase dlDMstruct, bool redoEverything)
        {
            if (objtemplate != null)
            {
                if (objtemplate.ExtractType > 0)
                {
                    dlstruct.Copy(ref dlDMstruct);
                    if (!redoEverything)
                        IlliminateDMOCRs(dlDMstruct, objtemplate, objprofile); // cheaper method...
                                                                               // Should consolidate this method and the other Illuminate method with single properties settings method.
                                                                               // Note: will redo the laser in the parent method.
                }
                if (!redoEverything)
                    IlliminateOCRsFromTemplate(dlstruct, objtemplate, objprofile);
            }
            else
            {

                IlliminateOCRsFromProfile(dlstruct, objprofile);
            }
        }

        /// <summary>
        /// Releases claimed documents that were never started, from indexform to the end of docids.
        /// The update has no locked_state condition, so it resets whatever state the row holds;
        /// each failure is logged and the loop carries on.
        /// </summary>
        private void ClearIntendToLocks(int indexform, List<string> docids)
        {
            string strerrmsg = "";
            string strsql = "";
            bool bret = false;

            for (int i = indexform; i < docids.Count; i++)
            {
                strsql = Convert.ToString(
                    string.Format(@"UPDATE Queue SET locked_state={0}, locked_owner='' WHERE doc_id = {1}", (int)DBaseApi.LockState.eDBCUnlocked, docids[i]));

                bret = DbCaptureLib.DBaseApi.SQLExecuteStatement(m_databaseconnection, strsql, ref strerrmsg);

                if (!bret)
                {
                    Globals.LogMessage("Failed to reset lock of document " + docids[i]);
                }
            }
        }



        /// <summary>
        /// Copies unpack resolution settings onto a PrepareImageMode. Text flags accept 1 or TRUE
        /// and 0 or FALSE, with TRUE and FALSE matched case-insensitively; any other text leaves
        /// the engine default. Resolution overrides apply only when the text parses as an integer.
        /// A null flag string makes ToUpper throw, and the catch returns false with strcontext
        /// naming the step.
        /// </summary>
        private bool SetPrepareImageMode(PrepareImageMode frprepareimagemode, ABFRProperties ocrproperties, ref string strerrmsg)
        {
            string strcontext = "";

            try
            {
                // First painful heap of parameters that someone really thought should be exposed to the client, can't fathom why...
                strcontext = "Overwrite resolution.";
                if (ocrproperties.UnpackOverwriteResolution == "1" || ocrproperties.UnpackOverwriteResolution.ToUpper() == "TRUE")
                {
                    frprepareimagemode.OverwriteResolution = true;
                }
                else if (ocrproperties.UnpackOverwriteResolution == "0" || ocrproperties.UnpackOverwriteResolution.ToUpper() == "FALSE")
                {
                    frprepareimagemode.OverwriteResolution = false;
                }

                int iraster;
                strcontext = "Apply X Resolution Override.";
                if (Int32.TryParse(ocrproperties.UnpackXResolutionToOverwrite, out iraster))
                {
                    frprepareimagemode.XResolutionToOverwrite = iraster;
                }

                strcontext = "Apply Y Resolution Override.";
                if (Int32.TryParse(ocrproperties.UnpackYResolutionToOverwrite, out iraster))
                {
                    frprepareimagemode.YResolutionToOverwrite = iraster;
                }
                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = strcontext + " " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Shrinks an oversized page to fit a target box while keeping its aspect ratio, then sets
        /// its resolution. Size is read from the black-and-white image when it is black and white,
        /// otherwise from the colour image. maxDimension 0 turns clamping off; otherwise only pages
        /// whose longer side exceeds it are changed. Returns true on every path that does not
        /// throw; engine errors propagate as exceptions.
        /// </summary>
        private bool ClampDocumentSize(FREngine.IEngine engine, FREngine.ImageDocument imageDocument, int targetResolution, int maxDimension, int targetShortDimenion, int targetLongDimension)
        {
            int currentWidth;
            int currentHeight;
            int destinationWidth;
            int destinationHeight;
            bool proceed;

            if (imageDocument.BlackWhiteImage.ImageColorType == ImageColorTypeEnum.ICT_BlackAndWhite)
            {
                FREngine.BlackWhiteImage bwimage = imageDocument.BlackWhiteImage;
                currentWidth = bwimage.Width;
                currentHeight = bwimage.Height;

            }
            else
            {
                FREngine.ColorImage colorImage = imageDocument.ColorImage;
                currentWidth = colorImage.Width;
                currentHeight = colorImage.Height;
            }
            Globals.LogMessage(Thread.CurrentThread.Name + " Image size: " + currentWidth + " x " + currentHeight + " (max=" + maxDimension + ")");

            if (maxDimension == 0)
            {
                //Clamping turned off
                return true;
            }

            // Width greater than height counts as landscape and is matched to long x short; a
            // square or portrait page is matched to short x long.
            if (currentWidth > currentHeight)
            {
                proceed = currentWidth > maxDimension;
                destinationWidth = targetLongDimension;
                destinationHeight = targetShortDimenion;
            }
            else
            {
                proceed = currentHeight > maxDimension;
                destinationWidth = targetShortDimenion;
                destinationHeight = targetLongDimension;
            }
            if (proceed)
            {
                Globals.LogMessage(Thread.CurrentThread.Name + "   Clamping to: " + destinationWidth + " x " + destinationHeight);

                // The larger factor wins so both sides fit. Example: 5000 x 3000 with max 4000 and
                // targets 2480 and 3508 gives a 3508 x 2480 box; the factors are about 1.425 and
                // 1.210, so the stretch is about 0.702, giving roughly 3508 x 2105.
                double wFactor = 1.0 * currentWidth / destinationWidth;
                double hFactor = 1.0 * currentHeight / destinationHeight;
                Globals.LogMessage(Thread.CurrentThread.Name + "  Width factor: " + wFactor);
                Globals.LogMessage(Thread.CurrentThread.Name + " Height factor: " + hFactor);

                double scaler = wFactor > hFactor ? wFactor : hFactor;

                Globals.LogMessage(Thread.CurrentThread.Name + "    Scaling by: 1/" + scaler + " = " + (1.0d / scaler));

                // With no target resolution the page keeps its current horizontal resolution after
                // the stretch.
                if (targetResolution == 0)
                {
                    targetResolution = imageDocument.BlackWhiteImage.XResolution;
                }

                FREngine.ImageModification modification = engine.CreateImageModification();
                modification.StretchRatio = 1.0d / scaler;
                imageDocument.Modify(modification);
                imageDocument.ChangeResolution(targetResolution);

                Globals.LogMessage(Thread.CurrentThread.Name + "      New size: " + imageDocument.BlackWhiteImage.Width + " x " + imageDocument.BlackWhiteImage.Height);
                Globals.LogMessage(Thread.CurrentThread.Name + "       New DPI: " + imageDocument.BlackWhiteImage.XResolution + " x " + imageDocument.BlackWhiteImage.YResolution);
            }
            return true;
        }

        /// <summary>
        /// Rescales the page so its pixel size matches targetResolution at its current horizontal
        /// DPI, then stamps the new DPI; 0 leaves the image alone. Example: a 150 DPI page with
        /// target 300 gets a stretch of 2.0, doubling both dimensions. Callers run this before
        /// ClampDocumentSize, so clamping sees the rescaled size.
        /// </summary>
        private bool ApplyFixedResolutionIfNeeded(FREngine.IEngine engine, FREngine.ImageDocument imageDocument, int targetResolution)
        {
            if (targetResolution != 0)
            {
                Globals.LogMessage(Thread.CurrentThread.Name + " X:" + imageDocument.ColorImage.XResolution + " Y:" + imageDocument.ColorImage.YResolution);

                int current = imageDocument.ColorImage.XResolution;

                FREngine.ImageModification modification = engine.CreateImageModification();
                modification.StretchRatio = (double)targetResolution / (double)(current);
                Globals.LogMessage(Thread.CurrentThread.Name + " Stretch: " + modification.StretchRatio);
                imageDocument.Modify(modification);

                imageDocument.ChangeResolution(targetResolution);
            }
            return true;
        }

        /// <summary>
        /// Splits the deposited source file into one image per page, writes them as pg1, pg2 and so
        /// on in the document folder, and writes a .dl page list naming them. Returns false with
        /// strerrmsg set for any failure inside the main try; a failure applying the prepare-image
        /// settings is thrown instead and reaches the worker loop. The engine's intermediate files
        /// are purged in finally whether or not the unpack succeeded.
        /// </summary>
        private bool UnpackImages(FREngine.IEngine engine, DbCaptureLib.QueueEntry qeo, Document objdoc, ScanProfile scanprofile, ABFRProperties ocrproperties, ref string strerrmsg)
        {
            string strerrmsg2 = "";
            int ivalue = 0;
            ImageDocument frimagedoc = null;
            FREngine.Layout frlayout = engine.CreateLayout();
            FREngine.DocumentInfo frdocumentinfo = engine.CreateDocumentInfo();
            FREngine.DocumentProcessingParams frdocrocessingparams = engine.CreateDocumentProcessingParams();

            // Set up OCR specific parameters.
            FREngine.PageProcessingParams frpageprocessingparams = frdocrocessingparams.PageProcessingParams;

            PrepareImageMode frprepareimagemode = engine.CreatePrepareImageMode();

            FREngine.StringsCollection unpackedimages = null;

            // Rotation and skew are accepted only when they parse and fall in range: rotation from
            // 0 to the RT_CounterClockwise value, skew from 0 to 63. An out-of-range skew becomes
            // 0, while a bad rotation leaves the engine default.
            int rotation = -1;
            if (Int32.TryParse(ocrproperties.UnpackPIRotation, out rotation) && rotation >= 0 && rotation <= (int)RotationTypeEnum.RT_CounterClockwise)
            {
                frprepareimagemode.Rotation = (RotationTypeEnum)rotation;
            }

            string strskew = ocrproperties.UnpackPICorrectSkewMode;
            int iskew = 0;
            if (Int32.TryParse(strskew, out ivalue) && ivalue >= 0 && ivalue <= 63)
            {
                iskew = ivalue;
            }
            frprepareimagemode.CorrectSkewMode = iskew;


            if (!SetPrepareImageMode(frprepareimagemode, ocrproperties, ref strerrmsg))
            {
                throw new Exception(strerrmsg);
            }

            // For TIFF G4 output the colour image is discarded unless the setting is explicitly 0
            // or FALSE; an empty setting discards it too.
            if (scanprofile.UnpackedFormat == (int)DbCaptureConstants.UnpackedImageFormat.eTIFFG4)
            {
                if (!String.IsNullOrEmpty(ocrproperties.UnpackPIDiscardColorImage))
                {
                    if (ocrproperties.UnpackPIDiscardColorImage == "0" || ocrproperties.UnpackPIDiscardColorImage.ToUpper() == "FALSE")
                    {
                        frprepareimagemode.DiscardColorImage = false;
                    }
                    else
                    {
                        frprepareimagemode.DiscardColorImage = true;
                    }
                }
                else
                {
                    frprepareimagemode.DiscardColorImage = true;
                }
            }


            string unpacksourcefilename = GetUnpackedSourceFileName(qeo);
            string thdworkingdirectory = m_queuedir + qeo.DocId;
            //
            // Proprietary note: developers have noticed the size of unpacked files is considerably large resulting from this operation.
            // For future developments it is desirous to streamline the pipeline, such that the unpack to bmp, then open to OCR,
            // is removed and instead just prepared for one pass, one OCR operation, in one pass, and release the in-memory data post.
            // To achieve this, the next step is where the unpacked bmps are re-openeded for OCR to take place, that step then
            // needs to take effect alongside this step and then commit ONLY ocr data to disc, when thats done, (but not before) remove the unpacked material.
            //
            // The operation will then also streamline the 8GB page limit as well.
            //
            try
            {

                try
                {
                    // -1 is passed as the page index here, while OCRPackedImage passes a single
                    // index; each returned path is treated as one page, and their count becomes
                    // the document's page count.
                    unpackedimages = engine.PrepareImageFile(unpacksourcefilename, thdworkingdirectory, frprepareimagemode, -1, _handlePassword, frdocumentinfo);
                }

                catch (Exception ex)
                {
                    // OutOfMemoryException only flags an engine restart; the document still fails
                    // with a generic message, and WasCalled is reset so it does not carry over to
                    // the next document.
                    if (ex is System.OutOfMemoryException)
                    {
                        m_restartEngine = true;
                    }

                    string failedToUnpack = "Failed to unpack";

                    Globals.LogMessage(Thread.CurrentThread.Name + " Exception in UnpackImages().PrepareImageFile():\r\n" + ex.ToString());
                    if(_handlePassword.WasCalled)
                    {
                        failedToUnpack += " - Password protected PDF.";
                        _handlePassword.WasCalled = false;
                    }
                    throw new Exception(failedToUnpack);
                }
                if (unpackedimages == null)
                {
                    throw new Exception("Failed to unpack document, process returned null " + unpacksourcefilename);
                }

                // You'd know if your document had never been unpacked, so why do we even hit this region of the source?
                if (unpackedimages.Count == 0)
                {
                    throw new Exception("Failed to unpack document, zero pages extracted " + unpacksourcefilename);
                }


                // Create a dl string representation of the packed document...
                // Positions and orientations are to be qualified..
                DListBase dlstruct = new DListBase();
                dlstruct.Header = "\"DbCapture\"";

                // Pages are loaded, adjusted and written one at a time, dropping each image
                // reference before the next load.
                for (int i = 0; i < unpackedimages.Count; i++)
                {

                    try
                    {
                        frimagedoc = engine.LoadImageDoc(unpackedimages.Item(i));
                    }
                    catch (Exception ex)
                    {
                        if (ex is System.OutOfMemoryException)
                        {
                            m_restartEngine = true;
                        }
                        Globals.LogMessage(Thread.CurrentThread.Name + " Exception in UnpackImages().LoadImageDoc():\r\n" + ex.ToString());
                        throw new Exception("Unable top open unpacked temporary file " + unpackedimages.Item(i));
                    }

                    // Write out page as a tiff image.
                    string pageextension = "";
                    FREngine.ImageFileFormatEnum pageformat;
                    // Output format: the profile's G4 or JPEG choice when set, otherwise G4 .tif
                    // for black-and-white pages and .jpg for everything else.
                    if (scanprofile.UnpackedFormat == (int)DbCaptureConstants.UnpackedImageFormat.eTIFFG4)
                    {
                        pageformat = FREngine.ImageFileFormatEnum.IFF_TIFF_G4;
                        pageextension = ".tif";
                    }
                    else if (scanprofile.UnpackedFormat == (int)DbCaptureConstants.UnpackedImageFormat.eTIFFJPG)
                    {
                        pageformat = FREngine.ImageFileFormatEnum.IFF_JPEG;
                        pageextension = ".jpg";
                    }
                    else
                    {
                        // Detect the input image and store unpack it as the native format image type, for minimmal loss in quality. 
                        if (frimagedoc.ColorImage.ImageColorType == ImageColorTypeEnum.ICT_BlackAndWhite)
                        {
                            pageformat = FREngine.ImageFileFormatEnum.IFF_TIFF_G4;
                            pageextension = ".tif";
                        }
                        else
                        {
                            pageformat = FREngine.ImageFileFormatEnum.IFF_JPEG;
                            pageextension = ".jpg";
                        }
                    }
                    // Page files are numbered from 1 in the order the engine returned them, so pgN
                    // matches source page index N - 1 as OCRPackedImage later uses it.
                    string pagefilename = "pg" + (i + 1) + pageextension;
                    string destinationfilename = m_queuedir + qeo.DocId + "\\" + pagefilename;
                    try
                    {
                        //
                        // Well this seems to be one of the key stages to lower down the heap.
                        // This call is most definitely the property holder that will blow up the 
                        // Engine's allowable runspace.  As its been shown once it's blown, it doesnt
                        // reload and respawn for the next batch. In such frame of reference, the process needs to be
                        // compartmentalised and restarted at regular intervals during the PF.Engine lifetime.
                        //

                        ApplyFixedResolutionIfNeeded(engine, frimagedoc, ocrproperties.RescaleImageDPI);
                        // Rescaling and clamping happen before the write, so the stored page
                        // image, not only the OCR input, carries the new size and DPI.
                        ClampDocumentSize(engine, frimagedoc, ocrproperties.RescaleImageDPI, ocrproperties.MaxDimension, ocrproperties.TargetShortDimension, ocrproperties.TargetLongDimension);

                        frimagedoc.ColorImage.WriteToFile(destinationfilename, pageformat, null, null);
                    }
                    catch (Exception ex)
                    {
                        if (ex is System.OutOfMemoryException)
                        {
                            m_restartEngine = true;
                        }
                        Globals.LogMessage(Thread.CurrentThread.Name + " Exception in UnpackImages().WriteToFile():\r\n" + ex.ToString());
                        frimagedoc = null;
                        throw new Exception("Unable save unpacked file " + destinationfilename);
                    }

                    // Each unpacked page becomes a front-only entry with rotation 0; FrontPosition
                    // keeps its 1-based place once pruning blanks some names.
                    Page oPage = new Page();

                    oPage.FrontName = pagefilename;
                    oPage.FrontRotation = 0; // Unpacked file will have its orientation corrected, should it require it.

                    // Alas, to duplex the assumed front front-facing page is relative to its position.
                    oPage.FrontPosition = i + 1;
                    dlstruct.Pages.Add(oPage);        // Yes the FrontPosition is redundancy, as not every image in this list needs to be OCR'd , we need to track the unpacked data list page references somehow.
                    frimagedoc = null;

                }

                // if the OCR process from image fails and the D/L is not fixed, it will reattempt from the PDF, not too bad but causes unnecessary overhead,
                // we don't really know if the OCR process will be successful, at this time, hopefully soon.
                string g_filename = m_queuedir + @"\" + qeo.DocId + @"\" + qeo.DocId + ".dl";
                if (!dlstruct.Write(m_queuedir + @"\" + qeo.DocId + @"\" + qeo.DocId + ".dl", ref strerrmsg2))
                {
                    throw new Exception("Failed to write unpacked dl file " + g_filename);
                }
                // PageCount is set on the in-memory entry only; it reaches the database through
                // the page_count column of the success update.
                qeo.PageCount = unpackedimages.Count;

                // The unpack audit is written before returning; an exception from it is caught
                // below and reported as an unpack failure.
                DbAuditHelper.DbAuditUnpack(qeo, objdoc);

                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = ex.Message;
                return false;
            }
            finally
            {
                // See enquiry note, pertaining to a possible rogue method which takes living ownership of the objects after dereferenced.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // The purge deletes only the paths listed in unpackedimages, the engine's
                // intermediate output.
                PurgeUnpackedTemporaryFiles(unpackedimages);
                frprepareimagemode = null;

            }
        }

        /// <summary>
        /// Deletes each path the engine returned: plain files directly, folders by deleting their
        /// top-level files and then the folder. Paths whose attributes cannot be read, such as ones
        /// already gone, are skipped; a folder that still holds subfolders stays because its
        /// Directory.Delete exception is swallowed. A null or empty collection does nothing.
        /// </summary>
        private void PurgeUnpackedTemporaryFiles(StringsCollection unpackedimages)
        {
            string dirpath = "";

            if (unpackedimages == null || unpackedimages.Count == 0)
            {
                return;
            }
            dirpath = Path.GetDirectoryName(unpackedimages.Item(0));
            for (int i = 0; i < unpackedimages.Count; i++)
            {
                FileAttributes attr;
                try
                {
                    attr = File.GetAttributes(unpackedimages.Item(i));
                }
                catch
                {
                    continue;
                }
                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    // its a directory, read in the files, delete, then the directory
                    string[] files = null;
                    dirpath = unpackedimages.Item(i);
                    try
                    {
                        files = Directory.GetFiles(dirpath);
                    }
                    catch
                    {
                        continue;
                    }
                    if (files != null)
                    {
                        foreach (var file in files)
                        {
                            DbCapCommon.FileHandler.DeleteFile(file);
                        }
                    }
                    try
                    {
                        Directory.Delete(dirpath + @"\");
                    }
                    catch
                    {
                    }
                }
                else
                {
                    DbCapCommon.FileHandler.DeleteFile(unpackedimages.Item(i));
                }


            }
        }

        /// <summary>
        /// Source name by deposit type: .TIF for Tiff, .JPG for Jpeg, .PDF for every other type
        /// including Abbyy. Windows file names ignore case, so these match the lower-case names
        /// OCRPackedImages builds.
        /// </summary>
        private string GetUnpackedSourceFileName(DbCaptureLib.QueueEntry qeo)
        {
            if (qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Tiff)
            {
                return m_queuedir + qeo.DocId + "\\" + qeo.DocId + ".TIF";
            }

            else if (qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Jpeg)
            {
                return m_queuedir + qeo.DocId + "\\" + qeo.DocId + ".JPG";
            }

            else
            {
                return m_queuedir + qeo.DocId + "\\" + qeo.DocId + ".PDF";
            }
        }

        /// <summary>
        /// Loads &lt;queuedir&gt;\&lt;docid&gt;\&lt;docid&gt;.DAT into a Document bound to the
        /// profile. A missing file is logged and replaced by DataMaint.NewDocument; a read failure
        /// is only logged, leaving whatever Read produced, so the audits always receive a document
        /// object.
        /// </summary>
        private void GetDocumentData(DbCaptureLib.QueueEntry qeo, DbCapCommon.Profile objprofile, out Document objdoc)
        {
            string strerrmsg = "";
            string queuedir = Path.Combine(m_queuedir, qeo.DocId);
            string filename = qeo.DocId + ".DAT";
            string fqn = Path.Combine(queuedir, filename);

            objdoc = new Document(objprofile);
            if (!File.Exists(fqn))
            {
                Globals.LogMessage(string.Format("Attempt to access DocGUID, dat file missing {0}", fqn));
                objdoc = DataMaint.NewDocument(objprofile);
                return;
            }
            else
            {
                objdoc = new Document(objprofile);
                if (!objdoc.Read(fqn, ref strerrmsg))
                {
                    Globals.LogMessage(string.Format("Attempt to access DocGUID, failed to read data {0}, message {1}", fqn, strerrmsg));
                }
                return;
            }
        }

        /// <summary>
        /// Runs the laser pass and, for dot-matrix templates, a second pass tagged 1 whose results
        /// go to _1 files. With OCRFromMaster set and a packed deposit type, pages are read
        /// straight from the original source file, fronts only; otherwise each listed front and
        /// back image is opened. The first failing page stops the run. On success the processed
        /// pages are audited and added to the shared licence counters.
        /// </summary>
        private bool OCRPages(FREngine.IEngine engine, DbCaptureLib.QueueEntry qeo, DbCapCommon.Profile objprofile, Template objtemplate, Document objdoc, DListBase dlstruct, DListBase dlDMstruct, ScanProfile scanprofile, ABFRProperties laserproperties, ABFRProperties dotmatrixproperties, ref string strerrmsg)
        {
            int ocrpagecount = 0;
            if (scanprofile.OCRFromMaster == 1 &&
                (qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Abbyy ||
                 qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Tiff ||
                 qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Jpeg))
            {
                // Normal operation...
                if (!OCRPackedImages(engine, qeo, dlstruct, 0, objprofile.OutputPagesText, laserproperties, ref ocrpagecount, ref strerrmsg))
                {
                    return false;
                }
                if (objtemplate != null && 
                    objtemplate.ExtractType > 0)
                {
                    if (!OCRPackedImages(engine, qeo, dlDMstruct, 1, objprofile.OutputPagesText, dotmatrixproperties, ref ocrpagecount, ref strerrmsg))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // OCRImages takes outputtext before extracttype, the reverse of OCRPackedImages;
                // the arguments here follow each signature.
                if (!OCRImages(engine, qeo, dlstruct, objprofile.OutputPagesText, 0, laserproperties, ref ocrpagecount, ref strerrmsg))
                {
                    return false;
                }
                if (objtemplate != null && 
                    objtemplate.ExtractType > 0 && 
                    !OCRImages(engine, qeo, dlDMstruct , objprofile.OutputPagesText, 1, dotmatrixproperties, ref ocrpagecount, ref strerrmsg))
                {
                    return false;
                }
            }
            DbAuditOCR(engine, qeo, objdoc, ocrpagecount);

            // Usage is charged only after the whole document succeeds. Example: 7 pages with
            // countType 0 add 7 to nisCallCount and usedCount; any other countType adds 1 to each,
            // adds 7 to usedPageCountForDoc and sets nisCallDocPage to 7.
            lock (LockObj)
            {
                if (NISLicenseLocalStorage.LicenseData.countType == 0)
                {
                    Globals.LogMessage("Considering page count.");
                    NISLicenseLocalStorage.LicenseData.nisCallCount += ocrpagecount;
                    NISLicenseLocalStorage.LicenseData.usedCount += ocrpagecount;
                }
                else
                {
                    Globals.LogMessage("Considering document count.");
                    NISLicenseLocalStorage.LicenseData.nisCallCount += 1;
                    NISLicenseLocalStorage.LicenseData.usedCount += 1;
                    NISLicenseLocalStorage.LicenseData.usedPageCountForDoc += ocrpagecount;
                    NISLicenseLocalStorage.LicenseData.nisCallDocPage = ocrpagecount;
                }
            }
 

            return true;
        }

        /// <summary>
        /// The balance sent to the audit is countValueWithTopup minus usedCount from the shared
        /// licence data; if anything in the try throws, -1 is sent.
        /// </summary>
        private void DbAuditOCR(FREngine.IEngine engine, DbCaptureLib.QueueEntry qeo, Document doc, int ocrcount)
        {
            int countleft = -1;
            try
            {
                countleft = engine.CurrentLicense.get_VolumeRemaining(LicenseCounterTypeEnum.LCT_Pages);
                countleft = NISLicenseLocalStorage.LicenseData.countValueWithTopup - NISLicenseLocalStorage.LicenseData.usedCount;
            }
            catch
            {
                countleft = -1;
            }
            DbAuditHelper.DbAuditOCR(qeo, doc, ocrcount, countleft);
        }

        /// <summary>
        /// Resolves the template file for the entry. Folders are named by the template type in
        /// lower-case hex, e.g. 26 becomes 1a; forms templates use the identifier as the folder
        /// name, others pass it through ConvertToFilePath. The root template is
        /// &lt;folder&gt;&lt;identifier&gt;.000 and a subtype is &lt;folder&gt;&lt;subtype
        /// hex&gt;\&lt;subtype hex&gt;.000. A subtype file wins, then the root, returning 2, 1 or
        /// 0, with filename empty for 0.
        /// </summary>
        private int GetDocumentTemplateRef(DbCaptureLib.QueueEntry qeo, string templatedir, out string filename)
        {
            int itemplatetype = 0;
            int itemplatesubtype = 0;
            int ivalue = 0;

            string abbyyrootdir = "";
            string abbyydevdefdir = "";
            string abbyysubtypedir = "";

            string abbyyrootfilename = "";
            string abbyysubtypefilename = "";

            bool bfoundsubtemplate = false;
            bool bfoundrootdevdef = false;

            int template = 0;

            filename = "";

            // A type is used only with a non-empty identifier; an unparsable or zero type means no
            // template. A subtype without a type is parsed but never used.
            if (!string.IsNullOrEmpty(qeo.TemplateIdentifier) && Int32.TryParse(qeo.TemplateType, out ivalue))
            {
                itemplatetype = ivalue;
            }
            if (!string.IsNullOrEmpty(qeo.TemplateSubType) && Int32.TryParse(qeo.TemplateSubType, out ivalue))
            {
                itemplatesubtype = ivalue;
            }

            if (itemplatetype > 0)
            {
                string fullMgrDoctypeID = (itemplatetype).ToString("x");
                if (itemplatetype == (int)DbCaptureConstants.AnalysisType.eDataCapture_Forms)
                {
                    abbyydevdefdir = templatedir + fullMgrDoctypeID + "\\" + qeo.TemplateIdentifier + "\\";
                }
                else
                {
                    abbyydevdefdir = templatedir + fullMgrDoctypeID + "\\" + DbCaptureLib.Common.ConvertToFilePath(qeo.TemplateIdentifier) + "\\";
                }
                abbyyrootdir = abbyydevdefdir;
                abbyyrootfilename = abbyyrootdir + qeo.TemplateIdentifier + ".000";

                if (itemplatesubtype > 0)
                {
                    fullMgrDoctypeID = (itemplatesubtype).ToString("x");
                    abbyysubtypedir = (abbyydevdefdir + fullMgrDoctypeID + "\\");
                    abbyysubtypefilename = abbyysubtypedir + fullMgrDoctypeID + ".000";
                }

                // With no subtype the subtype filename stays empty, and File.Exists returns false
                // for it.
                bfoundsubtemplate = File.Exists(abbyysubtypefilename);
                bfoundrootdevdef = File.Exists(abbyyrootfilename);
            }

            //
            // New Structure:
            //   if subtype exists, use that, if not attempt to use root DevDef, which should be defaulted to use with DLs.
            //   if root device def exists use that, accept that the template has definitions which will be used for all pages.
            if (bfoundsubtemplate)
            {
                filename = abbyysubtypefilename;
                template = 2;                   // scanners may have alternative ID's to devdefs?
            }
            else if (bfoundrootdevdef)
            {
                filename = abbyyrootfilename;
                template = 1;                   // eSELECT_ID... developed template style
            }
            return template;
        }

        /// <summary>
        /// OCRs pages from the original deposit rather than the unpacked images, one engine page at
        /// a time. The position in the list is the source page index, so blanked entries are
        /// skipped without shifting later pages, and output files are still named after the
        /// unpacked page image. Back names are ignored. Stops at the first failure.
        /// </summary>
        private bool OCRPackedImages(FREngine.IEngine engine, DbCaptureLib.QueueEntry qeo, DListBase dlstruct, int extracttype, int outputtext, ABFRProperties ocrproperties, ref int ocrcount, ref string strerrmsg)
        {
            string docid = qeo.DocId;
            string unpackedfilename = "";
            string sourcename = "";

            if (qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Abbyy)
            {
                sourcename = m_queuedir + qeo.DocId + @"\" + qeo.DocId + ".pdf";
            }

            else if (qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Tiff)
            {
                sourcename = m_queuedir + qeo.DocId + @"\" + qeo.DocId + ".tif";
            }

            else if (qeo.DepositType == (int)DbCaptureConstants.DocType.dType_Jpeg)
            {
                sourcename = m_queuedir + qeo.DocId + @"\" + qeo.DocId + ".jpg";
            }
            
            // i counts every entry, pruned or not, so it stays aligned with the source page order.
            for (int i = 0; i < dlstruct.Pages.Count; i++)
            {
                unpackedfilename = m_queuedir + docid + "\\" + dlstruct.Pages[i].FrontName;
                if (!String.IsNullOrEmpty(dlstruct.Pages[i].FrontName))
                {
                    if (!OCRPackedImage(engine, sourcename, unpackedfilename, i, dlstruct.Pages[i].FrontRotation.ToString(), extracttype, outputtext, ocrproperties, ref ocrcount, ref strerrmsg))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// OCRs the listed image files, each non-empty front and back separately, with the rotation
        /// stored for that side; output lands beside each image. Stops at the first failure,
        /// leaving strerrmsg from OCRImage.
        /// </summary>
        private bool OCRImages(FREngine.IEngine engine, DbCaptureLib.QueueEntry qeo, DListBase dlstruct, int outputtext, int extracttype, ABFRProperties ocrproperties, ref int ocrcount, ref string strerrmsg)
        {
            string imagefilename = "";
            string backimagefilename = "";

            string docid = qeo.DocId;

            for (int i = 0; i < dlstruct.Pages.Count; i++)
            {
                if (!String.IsNullOrEmpty(dlstruct.Pages[i].FrontName))
                {
                    imagefilename = m_queuedir + docid + "\\" + dlstruct.Pages[i].FrontName;
                    if (!OCRImage(engine, imagefilename, dlstruct.Pages[i].FrontRotation.ToString(), outputtext, extracttype, ocrproperties, ref ocrcount, ref strerrmsg))
                    {
                        return false;
                    }
                }
                if (!String.IsNullOrEmpty(dlstruct.Pages[i].BackName) && !string.IsNullOrEmpty(dlstruct.Pages[i].BackName))
                {
                    backimagefilename = m_queuedir + docid + "\\" + dlstruct.Pages[i].BackName;
                    if (!OCRImage(engine, backimagefilename, dlstruct.Pages[i].BackRotation.ToString(), outputtext, extracttype, ocrproperties, ref ocrcount, ref strerrmsg))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Maps a page-range name to bit flags, case-insensitively: 1 front, 2 back, 4 mid and 8
        /// reverse, e.g. FRONT_BACK_MID_REVERSE is 1 + 2 + 4 + 8 = 15. Unknown text maps to 2, and
        /// a null string throws.
        /// </summary>
        private int EnumeratePageRangeProperty(string strvalue)
        {
            if (strvalue.ToUpper() == "FRONT")
            {
                return 1;
            }
            if (strvalue.ToUpper() == "FRONT_REVERSE")
            {
                return 9;
            }

            if (strvalue.ToUpper() == "BACK")
            {
                return 2;
            }
            if (strvalue.ToUpper() == "BACK_REVERSE")
            {
                return 10;
            }

            if (strvalue.ToUpper() == "FRONT_BACK")
            {
                return 3;
            }
            if (strvalue.ToUpper() == "FRONT_BACK_REVERSE")
            {
                return 11;
            }

            if (strvalue.ToUpper() == "FRONT_BACK_MID")
            {
                return 7;
            }
            if (strvalue.ToUpper() == "FRONT_BACK_MID_REVERSE")
            {
                return 15;
            }
            return 2;
        }

        /// <summary>
        /// Starts from the profile's OCRAllPages and FlattenDuplex and forces either to 1 from the
        /// page-range flags: bit 4 sets OCR-all, bit 8 sets flatten. Example: FRONT_BACK_REVERSE
        /// gives 11, which has bit 8 but not 4, so only flatten is forced.
        /// </summary>
        private void EvaluatePropertiesFromProfile(DbCapCommon.Profile objprofile, out int nocrall, out int nflattenduplex)
        {
            nocrall = objprofile.OCRAllPages;
            nflattenduplex = objprofile.FlattenDuplex;
            int ivalue = EnumeratePageRangeProperty(objprofile.TemplateDetectPages);
            if ((ivalue & 4) > 0)
            {
                nocrall = 1;
            }
            if ((ivalue & 8) > 0)
            {
                nflattenduplex = 1;
            }
        }

        /// <summary>
        /// Profile pruning when no template applies. First and last pages keep their front, and
        /// their back only when flattening. Middle pages lose both sides unless OCR-all is on, and
        /// then keep the back only when flattening. Example: four pages with both options off leave
        /// only the fronts of pages 1 and 4. A one-page list takes the first-page rule. Nothing is
        /// pruned when page text output is on.
        /// </summary>
        private void IlliminateOCRsFromProfile(DListBase dlstruct, DbCapCommon.Profile objprofile)
        {
            int nocrall;
            int nflattenduplex;

            EvaluatePropertiesFromProfile(objprofile, out nocrall, out nflattenduplex);

            // Do not illiminate if output to text option is set.
            if (objprofile.OutputPagesText == (int)DbCapCommon.Profile.OutputPagesTextStates.eON)
            {
                return;
            }

            for (int i = 0; i < dlstruct.Pages.Count; i++)
            {
                if (i == 0)
                {
                    if (nflattenduplex == 0)
                    {
                        dlstruct.Pages[i].BackName = "";
                    }
                }
                else if (i == dlstruct.Pages.Count - 1)
                {
                    if (nflattenduplex == 0)
                    {
                        dlstruct.Pages[i].BackName = "";
                    }
                }
                else if (nocrall == 0)
                {
                    dlstruct.Pages[i].FrontName = "";
                    dlstruct.Pages[i].BackName = "";
                }
                else if (nflattenduplex == 0)
                {
                    dlstruct.Pages[i].BackName = "";
                }
            }
        }

        /// <summary>
        /// Same rules as the profile pruning, but driven by the template's FlattenDuplex and
        /// OCRPages and applied to the dot-matrix list.
        /// </summary>
        private void IlliminateDMOCRs(DListBase dlstruct, Template objtemplate, DbCapCommon.Profile objprofile)
        {
            // Do not illiminate if output to text option is set.
            if (objprofile.OutputPagesText == (int)DbCapCommon.Profile.OutputPagesTextStates.eON)
            {
                return;
            }

            for (int i = 0; i < dlstruct.Pages.Count; i++)
            {
                if (i == 0)
                {
                    if (objtemplate.FlattenDuplex == 0)
                    {
                        dlstruct.Pages[i].BackName = "";
                    }
                }
                else if (i == dlstruct.Pages.Count - 1)
                {
                    if (objtemplate.FlattenDuplex == 0)
                    {
                        dlstruct.Pages[i].BackName = "";
                    }
                }
                else if (objtemplate.OCRPages == 0)
                {
                    dlstruct.Pages[i].FrontName = "";
                    dlstruct.Pages[i].BackName = "";
                }
                else if (objtemplate.FlattenDuplex == 0)
                {
                    dlstruct.Pages[i].BackName = "";
                }
            }
        }

        /// <summary>
        /// Template pruning of the laser list. First and last pages lose their front, and also
        /// their back unless the profile does not flatten while the template does. Middle pages are
        /// cleared when the template's OCRPages is 0; otherwise OCR-all clears the front, and the
        /// back too when the profile flattens, and a template without flattening clears the back.
        /// With page text output on, every name is cleared.
        /// </summary>
        private void IlliminateOCRsFromTemplate(DListBase dlstruct, Template objtemplate, DbCapCommon.Profile objprofile)
        {
            int nocrall;
            int nflattenduplex;

            EvaluatePropertiesFromProfile(objprofile, out nocrall, out nflattenduplex);
            for (int i = 0; i < dlstruct.Pages.Count; i++)
            {
                // Output to text option set, process all pages!
                if (objprofile.OutputPagesText == (int)DbCapCommon.Profile.OutputPagesTextStates.eON)
                {
                    dlstruct.Pages[i].FrontName = "";
                    dlstruct.Pages[i].BackName = "";
                }
                else if (i == 0)
                {
                    dlstruct.Pages[i].FrontName = "";
                    if (nflattenduplex > 0 || objtemplate.FlattenDuplex == 0)
                    {
                        dlstruct.Pages[i].BackName = "";
                    }
                }
                else if (i == dlstruct.Pages.Count - 1)
                {
                    dlstruct.Pages[i].FrontName = "";
                    if (nflattenduplex > 0 || objtemplate.FlattenDuplex == 0)
                    {
                        dlstruct.Pages[i].BackName = "";
                    }
                }
                else if (objtemplate.OCRPages == 0)
                {
                    dlstruct.Pages[i].FrontName = "";
                    dlstruct.Pages[i].BackName = "";
                }
                else
                {
                    if (nocrall > 0)
                    {
                        dlstruct.Pages[i].FrontName = "";
                        if (nflattenduplex > 0)
                        {
                            dlstruct.Pages[i].BackName = "";
                        }
                    }
                    if (objtemplate.OCRPages == 0)
                    {
                        dlstruct.Pages[i].FrontName = "";
                        dlstruct.Pages[i].BackName = "";
                    }
                    else if (objtemplate.FlattenDuplex == 0)
                    {
                        dlstruct.Pages[i].BackName = "";
                    }
                }
            }
        }

        /// <summary>
        /// Stores a successful unpack: the .id file gets ocr_request 0, the given capture state and
        /// Unpacked, then the row is updated to match and unlocked, but only while it is still in
        /// eDBCLocked_OCRToUnlocked. A failed .id write puts the document on hold instead; a failed
        /// update is only logged.
        /// </summary>
        private void ApplyUnpackedOCRSuccessAndUnlock(DbCaptureLib.QueueEntry qeo, int capturestate)
        {
            bool bret = false;
            string strsql = "";
            string strerrmsg = "";
            string docid = qeo.DocId;
            string errfilename = m_queuedir + docid + "\\error.log";
            string g_filename = m_queuedir + docid + "\\" + docid + ".dl";
            string f_filename = m_queuedir + docid + "\\" + docid + ".id";
            string reject_filename = m_queuedir + docid + "\\" + docid + ".reject";

            //Modify the queue entry...

            qeo.OcrRequest = 0;

            qeo.CaptureState = capturestate;
            qeo.Unpacked = true;
            if (!qeo.Write(f_filename, ref strerrmsg))
            {
                ApplyErrorStateAndUnlock(docid, "OCR process failed", "Failed to write  queue entry id " + f_filename);
                return;
            }

            //
            // Apply and then unlock the DbCaptureClient..
            //
            strsql = Convert.ToString(
                string.Format(@"UPDATE Queue SET locked_state={0}, locked_owner='', dbc_state={1}, unpacked=1, ocr_request={2}, capture_state={3}, page_count={4} WHERE locked_state={5} AND doc_id={6}", (int)DBaseApi.LockState.eDBCUnlocked, qeo.DBCState, qeo.OcrRequest, qeo.CaptureState, qeo.PageCount, (int)DBaseApi.LockState.eDBCLocked_OCRToUnlocked, docid));

            bret = DbCaptureLib.DBaseApi.SQLExecuteStatement(m_databaseconnection, strsql, ref strerrmsg);

            if (!bret)
            {
                Globals.LogMessage("Failed apply successful OCR state to document " + docid);
            }
        }

        /// <summary>
        /// Same as the unpack variant without touching the unpacked flag: .id first, then the
        /// conditional unlock with the new ocr_request, capture_state and page_count.
        /// </summary>
        private void ApplyOCRSuccessAndUnlock(DbCaptureLib.QueueEntry qeo, int capturestate)
        {
            bool bret = false;
            string strsql = "";
            string strerrmsg = "";
            string docid = qeo.DocId;
            string errfilename = m_queuedir + docid + "\\error.log";
            string g_filename = m_queuedir + docid + "\\" + docid + ".dl";
            string f_filename = m_queuedir + docid + "\\" + docid + ".id";
            string reject_filename = m_queuedir + docid + "\\" + docid + ".reject";

            //Modify the queue entry...

            // Ready for indexing or reading based on capturestate.
            // obviously from this point we need to check for for further DMOCR processing...
            qeo.OcrRequest = 0;

            qeo.CaptureState = capturestate;
            if (!qeo.Write(f_filename, ref strerrmsg))
            {
                ApplyErrorStateAndUnlock(docid, "OCR process failed", "Failed to write  queue entry id " + f_filename);
                return;
            }

            //
            // Apply and then unlock the DbCaptureClient..
            //
            strsql = Convert.ToString(
                string.Format(@"UPDATE Queue SET locked_state={0}, locked_owner='', dbc_state={1}, ocr_request={2}, capture_state={3}, page_count={4} WHERE locked_state={5} AND doc_id={6}", (int)DBaseApi.LockState.eDBCUnlocked, qeo.DBCState, qeo.OcrRequest, qeo.CaptureState, qeo.PageCount, (int)DBaseApi.LockState.eDBCLocked_OCRToUnlocked, docid));

            bret = DbCaptureLib.DBaseApi.SQLExecuteStatement(m_databaseconnection, strsql, ref strerrmsg);

            if (!bret)
            {
                Globals.LogMessage("Failed apply successful OCR state to document " + docid);
            }
        }

        /// <summary>
        /// Puts a document on hold without rewriting its .id file: writes the .reject file, appends
        /// the error to error.log, then unlocks with on_hold=1 and the message, quote-escaped for
        /// SQL. The database update runs even when the reject file could not be written, and like
        /// the success updates it only matches rows in eDBCLocked_OCRToUnlocked.
        /// </summary>
        private void ApplyErrorStateAndUnlock(string strdocid, string onholdmessage, string error)
        {
            bool bret = false;
            string strsql;
            string strerrmsg = "";
            string errfilename = m_queuedir + strdocid + "\\error.log";
            string reject_filename = m_queuedir + strdocid + "\\" + strdocid + ".reject";

            Globals.LogMessage(Thread.CurrentThread.Name + " docid:" + strdocid + " " + error);

            if (!WriteRejectFile(reject_filename, onholdmessage))
            {
                Globals.LogMessage("Failed to write reject message file " + reject_filename);
                Globals.AppendTextToFile(errfilename, "Failed to write reject message file " + reject_filename);
            }

            Globals.AppendTextToFile(errfilename, error);

            strsql = Convert.ToString(
                string.Format(@"UPDATE Queue SET locked_state={0}, locked_owner='', on_hold=1, on_hold_message='{1}' WHERE locked_state={2} AND doc_id={3}",
                (int)DBaseApi.LockState.eDBCUnlocked, (onholdmessage ?? "").Replace("'", "''"), (int)DBaseApi.LockState.eDBCLocked_OCRToUnlocked, strdocid));

            bret = DbCaptureLib.DBaseApi.SQLExecuteStatement(m_databaseconnection, strsql, ref strerrmsg);

            if (!bret)
            {
                Globals.LogMessage("Failed apply reject state to document " + strdocid);
                Globals.AppendTextToFile(errfilename, "Failed apply reject state to document " + strdocid);
            }
        }

        /// <summary>
        /// Like the id-based overload but also saves the entry with Reject set. Here a failed .id
        /// or reject file write returns before the database update, so the row keeps locked_state
        /// eDBCLocked_OCRToUnlocked and its on_hold value.
        /// </summary>
        private void ApplyErrorStateAndUnlock(DbCaptureLib.QueueEntry qeo, string onholdmessage, string error)
        {
            bool bret = false;
            string strsql;
            string strerrmsg = "";
            string docid = qeo.DocId;
            string errfilename = m_queuedir + docid + "\\error.log";
            string g_filename = m_queuedir + docid + "\\" + docid + ".dl";
            string f_filename = m_queuedir + docid + "\\" + docid + ".id";
            string reject_filename = m_queuedir + docid + "\\" + docid + ".reject";

            qeo.Reject = true;

            Globals.LogMessage(Thread.CurrentThread.Name + " docid:" + docid + " " + error);

            if (!qeo.Write(f_filename, ref strerrmsg))
            {
                Globals.LogMessage("Failed to write queue entry id " + f_filename);
                Globals.AppendTextToFile(errfilename, "Failed to write queue entry id " + f_filename);
                return;
            }

            if (!WriteRejectFile(reject_filename, onholdmessage))
            {
                Globals.LogMessage("Failed to write reject message file " + reject_filename);
                Globals.AppendTextToFile(errfilename, "Failed to write reject message file " + reject_filename);
                return;
            }

            Globals.AppendTextToFile(errfilename, error);

            strsql = Convert.ToString(
                string.Format(@"UPDATE Queue SET locked_state={0}, locked_owner='', on_hold=1, on_hold_message='{1}' WHERE locked_state={2} AND doc_id={3}", (int)DBaseApi.LockState.eDBCUnlocked, (onholdmessage ?? "").Replace("'", "''"), (int)DBaseApi.LockState.eDBCLocked_OCRToUnlocked, docid));

            bret = DbCaptureLib.DBaseApi.SQLExecuteStatement(m_databaseconnection, strsql, ref strerrmsg);

            if (!bret)
            {
                Globals.LogMessage("Failed apply reject state to document " + docid);
            }
        }

        /// <summary>
        /// OCRs one page of the original source file. It first checks the shared licence balance
        /// and, when it is used up, reports to the server and refuses the page if the refreshed
        /// balance is still used up. It then prepares only page pageidx into the source folder,
        /// applies rescaling and clamping, recognises it and writes the layout beside the unpacked
        /// page image. Errors return false with strerrmsg; the prepared file is purged in finally.
        /// </summary>
        private bool OCRPackedImage(FREngine.IEngine engine, string strfilename, string unpackedfilename, int pageidx, string dlrot, int extracttype, int outputtext, ABFRProperties ocrproperties, ref int ocrcount, ref string strerrmsg)
        {
            string strerrmsg2 = "";
            ImageDocument frimagedoc = null;
            FREngine.Layout frlayout = engine.CreateLayout();
            FREngine.DocumentInfo frdocumentinfo = engine.CreateDocumentInfo();
            FREngine.DocumentProcessingParams frdocrocessingparams = engine.CreateDocumentProcessingParams();
            FREngine.PageProcessingParams frpageprocessingparams = frdocrocessingparams.PageProcessingParams;
            Globals.LogMessage("OCRPackedImage: Setting crm=" + ocrproperties.m_crm_mode.ToString());

            // The content reuse mode comes from the properties, where a template override may have
            // changed it for the laser pass.
            frpageprocessingparams.ObjectsExtractionParams.SourceContentReuseMode = ocrproperties.m_crm_mode;

            PrepareImageMode frprepareimagemode = engine.CreatePrepareImageMode();
            FREngine.StringsCollection OCRimages = null;

            // Every exception in the licence block below, including the two exhausted messages
            // thrown inside it and an unreachable server, is replaced by the same
            // licence-exhausted exception, which the outer catch turns into the page's error. With
            // no ClientID setting nothing is checked and the page proceeds.
            try
            {
                // NIS Call Count
                if (isCountExhausted())
                {
                    // NIS Call
                    try
                    {
                        // NIS Call: Supply UsedCount
                        string clientID = ConfigurationManager.AppSettings["ClientID"];
                        string baseUrl = ConfigurationManager.AppSettings["IntegrationServerUrl"] + "/api/license/ocrLicenseVerification/";
                        if (clientID != null && baseUrl != null)
                        {
                            string url = baseUrl + clientID;
                            var request = (HttpWebRequest)WebRequest.Create(url);
                            var response = (HttpWebResponse)request.GetResponse();
                            response.Close();
                            // nisCall handles its own errors, so the balance test below sees
                            // either the refreshed server counts or the local counts it restored.
                            nisCall(baseUrl + clientID);
                            //
                            // Droping Un-Packed document to OCR service at this point
                            //
                            if (NISLicenseLocalStorage.LicenseData.usedCount >= NISLicenseLocalStorage.LicenseData.countValueWithTopup)
                            {
                                if (NISLicenseLocalStorage.LicenseData.isUnderGrace)
                                {
                                    throw new Exception("OCR Failed: Your Grace pages/documemt is exhausted.");
                                }
                                else
                                {
                                    throw new Exception("OCR Failed: Your license is exhausted.");
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        Globals.LogMessage("OCR server failed to update value to Integration Server.");
                        Globals.LogMessage("Total used count (Including grace used count): " + (NISLicenseLocalStorage.LicenseData.usedCount + NISLicenseLocalStorage.LicenseData.usedCountBeforeGrace));
                        
                        throw new Exception("OCR Failed: Your license is exhausted.");
                    }
                }

                // The .dl rotation codes map 1 to clockwise, 2 to counter-clockwise and 3 to
                // upside down; anything else, including 0, means no rotation.
                if (dlrot == "1")           // RFM_Portrait:
                {
                    frprepareimagemode.Rotation = RotationTypeEnum.RT_Clockwise;
                }
                else if (dlrot == "2")      // RFM_Landscape:
                {
                    frprepareimagemode.Rotation = RotationTypeEnum.RT_CounterClockwise;
                }
                else if (dlrot == "3")      // RFM_RPortrait:
                {
                    frprepareimagemode.Rotation = RotationTypeEnum.RT_Upsidedown;
                }
                else
                {
                    frprepareimagemode.Rotation = RotationTypeEnum.RT_NoRotate;
                }

                // Do not attempt to correct, should be handled by the scanner.
                frprepareimagemode.CorrectSkewMode = 0;

                // Apply the image mode setting to the engine, as for the unpack operation...
                if (!SetPrepareImageMode(frprepareimagemode, ocrproperties, ref strerrmsg))
                {
                    throw new Exception(strerrmsg);
                }

                // Check for a valid OCR type is being requested.
                if (!ValidOCRTextType(ocrproperties.OCRType))
                {
                    throw new Exception("Illegal OCR text type specified, " + ocrproperties.OCRType);
                }

                // Set the OCR text type to be created by the OCR engine
                if (extracttype == 1)
                {
                    // OCRType is only validated on this path; the text types actually used come
                    // from extracttype, 4 for the dot-matrix pass and 1 otherwise.
                    frpageprocessingparams.RecognizerParams.TextTypes = 4;
                }
                else
                {
                    frpageprocessingparams.RecognizerParams.TextTypes = 1;
                }

                string thdworkingdirectory = Path.GetDirectoryName(strfilename);

                // Apply any addtional OCR settings from the laser/dot matrix scanprofiles
                if (!SetPageProcessingProperties(engine, frpageprocessingparams, ocrproperties, ref strerrmsg2))
                {
                    throw new Exception(strerrmsg2);
                }
                // Assumption is this shuts down the un-requisite processes. NO USER INTERFACE.

                // Harden the file input/output process...
                // Presently on unpacked TIFF images, we detect the correct buffer to allocate over whats given by the filesystem (p1 x p2)
                // Apparently some larger images cannot be blocked off, and normalization requires more buffer, also allowing some
                // tolerance in the dimension per page overair would go a long way in the patch process.
                //
                try
                {
                    // Only the requested page is prepared, without the password callback; the
                    // result is taken to hold that single image at index 0.
                    OCRimages = engine.PrepareImageFile(strfilename, thdworkingdirectory, frprepareimagemode, pageidx, null, frdocumentinfo);
                }
                catch (System.Exception ex)
                {
                    if(ex is System.OutOfMemoryException)
                    {
                        m_restartEngine = true;
                    }
                    Globals.LogMessage(Thread.CurrentThread.Name + " Exception in OCRPackedImage().PrepareImageFile():\r\n" + ex.ToString());
                    throw new Exception("Failed to access page from unpacked file " + strfilename);
                }
                // IMPORTANT: Assumption is we're dealing with a single image held in the PrepareImageFile StringsCollection -
                // REFACTORING should acknowledge this by dissociating from a loop in the main thread, and process the next value from QueueEntry (as apposed to ReadHeader)
                try
                {
                    frimagedoc = engine.LoadImageDoc(OCRimages.Item(0));
                }

                catch (Exception ex)
                {
                    if (ex is System.OutOfMemoryException)
                    {
                        m_restartEngine = true;
                    }
                    Globals.LogMessage(Thread.CurrentThread.Name + " Exception in OCRPackedImage().LoadImageDoc():\r\n" + ex.ToString());
                    throw new Exception("Failed to open page from unpacked file " + strfilename);
                }

                // Optionally alter the resolution of the loaded unpacked source file, before procesing. 
                // Note that image will be modified before OCR and also if we output PDF/TIFF to include the modified image.
                try
                {
                    // Rescaling happens before recognition, so character coordinates in the .OCR
                    // file refer to the modified image.
                    ApplyFixedResolutionIfNeeded(engine, frimagedoc, ocrproperties.RescaleImageDPI);
                    ClampDocumentSize(engine, frimagedoc, ocrproperties.RescaleImageDPI, ocrproperties.MaxDimension, ocrproperties.TargetShortDimension, ocrproperties.TargetLongDimension);
                    engine.ProcessPage(frimagedoc, frdocrocessingparams, frlayout, frdocumentinfo);
                    // ocrcount rises only after recognition succeeds; it feeds the licence
                    // counters and the audit.
                    ocrcount++;

                }
                catch (Exception ex)
                {
                    if (ex is System.OutOfMemoryException)
                    {
                        m_restartEngine = true;
                    }
                    Globals.LogMessage(Thread.CurrentThread.Name + " Exception in OCRPackedImage().ProcessPage():\r\n" + ex.ToString());
                    throw new Exception("Failed to analyse page from unpacked file " + strfilename);
                }

                // Get the layout of the OCR recognition, import into our own objects, and then serialize to file...
                OCRData.Layout objlayout = GetLayoutData(engine, frlayout);

                // Write out the OCR data in with precalculated path.
                string streamfilename = "";
                string textstream = "";

                // The unpacked image is always the source, we are to write out results in their local directory.
                string dirpath = Path.GetDirectoryName(unpackedfilename);
                
                // Must differentiate above the calculated paths which are inheriting the extension of the passed in engine file,
                // which will be TIFF - precalculate OCR extensions in final store.
                string filename = Path.GetFileNameWithoutExtension(unpackedfilename);

                // Result names come from the unpacked page name: for pg3.tif the laser pass writes
                // pg3.OCR and pg3Text.OCR, the dot-matrix pass pg3_1.OCR and pg3Text_1.OCR.
                string ocrext = ".OCR";
                if (extracttype == 1)
                {
                    ocrext = "_1.OCR";
                }
                streamfilename = dirpath + "\\" + filename + ocrext;

                string txtext = "Text.OCR";
                if (extracttype == 1)
                {
                    txtext = "Text_1.OCR";
                }
                textstream = dirpath + "\\" + filename + txtext;

                // Serialize the OCR object data, and then cache it in a local file, we'll call that a parking area for the purposes of this code exercise.
                string errmsg = "";
                if (!objlayout.Write(streamfilename, ref errmsg))
                {
                    throw new Exception("Failed to write OCR file " + streamfilename);
                }

                // Yet another redundant text file, to hold the raw data, of which all of this could be discerned.
                string txt = frlayout.TextAsString;
                // The plain text file is written only when the profile's page text output is on;
                // WriteText's result is not checked.
                if (outputtext == (int)DbCapCommon.Profile.OutputPagesTextStates.eON)
                {
                    WriteText(textstream, txt);
                }
                frimagedoc = null;          // Set to NULL, for the core unmanaged engine, to free up its memory of this resource - its tied to the process and heap. 
                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = ex.Message;
                return false;
            }
            finally
            {
                // See enquiry note, pertaining to a possible rogue method which takes living ownership of the objects after dereferenced.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();

                // Deletes the engine's prepared file for this page; the unpacked page image the
                // results sit beside is not in that collection.
                PurgeUnpackedTemporaryFiles(OCRimages);
                frimagedoc = null;
                frpageprocessingparams = null;
                frprepareimagemode = null;
                frlayout = null;
            }
        }

        /// <summary>
        /// Accepts exactly one single-bit value from 1 to 512; combinations such as 3, and 0, are
        /// rejected.
        /// </summary>
        private bool ValidOCRTextType(int nval)
        {
            if (nval == 1)
                return true;
            if (nval == 2)
                return true;
            if (nval == 4)
                return true;
            if (nval == 8)
                return true;
            if (nval == 16)
                return true;
            if (nval == 32)
                return true;
            if (nval == 64)
                return true;
            if (nval == 128)
                return true;
            if (nval == 256)
                return true;
            if (nval == 512)
                return true;
            return false;
        }

        /// <summary>
        /// OCRs one listed image file. The licence gate and rotation handling match OCRPackedImage,
        /// but this path does not call SetPrepareImageMode, rescaling or clamping, and it uses
        /// OCRType directly as the text types, with the default value mapped to 1. Results are
        /// written beside the image, with _1 names for the dot-matrix pass.
        /// </summary>
        private bool OCRImage(FREngine.IEngine engine, string filename, string dlrot, int outputtext, int extracttype, ABFRProperties ocrproperties, ref int ocrcount, ref string strerrmsg)
        {
            string strerrmsg2 = "";
            ImageDocument frimagedoc = null;
            FREngine.Layout frlayout = engine.CreateLayout();
            FREngine.DocumentInfo frdocumentinfo = engine.CreateDocumentInfo();
            FREngine.DocumentProcessingParams frdocrocessingparams = engine.CreateDocumentProcessingParams();

            // Set up the content reuse mode for OCRing image files
            FREngine.PageProcessingParams frpageprocessingparams = frdocrocessingparams.PageProcessingParams;
            Globals.LogMessage("OCRImage: Setting crm=" + ocrproperties.m_crm_mode.ToString());

            frpageprocessingparams.ObjectsExtractionParams.SourceContentReuseMode = ocrproperties.m_crm_mode;

            PrepareImageMode frprepareimagemode = engine.CreatePrepareImageMode();
            try
            {
                // NIS Call Count
                if (isCountExhausted())
                {
                    // NIS Call
                    try
                    {
                        // NIS Call: Supply UsedCount
                        string clientID = ConfigurationManager.AppSettings["ClientID"];
                        string baseUrl = ConfigurationManager.AppSettings["IntegrationServerUrl"] + "/api/license/ocrLicenseVerification/";
                        if (clientID != null && baseUrl != null)
                        {
                            string url = baseUrl + clientID;
                            var request = (HttpWebRequest)WebRequest.Create(url);
                            var response = (HttpWebResponse)request.GetResponse();
                            response.Close();
                            nisCall(baseUrl + clientID);
                            //
                            // Droping Un-Packed document to OCR service at this point
                            //
                            if (NISLicenseLocalStorage.LicenseData.usedCount >= NISLicenseLocalStorage.LicenseData.countValueWithTopup)
                            {
                                if (NISLicenseLocalStorage.LicenseData.isUnderGrace)
                                {
                                    throw new Exception("OCR Failed: Your Grace pages/documemt is exhausted.");
                                }
                                else
                                {
                                    throw new Exception("OCR Failed: Your license is exhausted.");
                                }
                            }
                        }
                    }       
                    catch (Exception)
                    {
                        Globals.LogMessage("OCR server failed to update value to Integration Server.");
                        Globals.LogMessage("Total used count (Including grace used count): " + (NISLicenseLocalStorage.LicenseData.usedCount + NISLicenseLocalStorage.LicenseData.usedCountBeforeGrace));
                        throw new Exception("OCR Failed: Your license is exhausted.");
                    }
                }

                if (dlrot == "1")           // RFM_Portrait:
                {
                    frprepareimagemode.Rotation = RotationTypeEnum.RT_Clockwise;
                }
                else if (dlrot == "2")      // RFM_Landscape:
                {
                    frprepareimagemode.Rotation = RotationTypeEnum.RT_CounterClockwise;
                }
                else if (dlrot == "3")      // RFM_RPortrait:
                {
                    frprepareimagemode.Rotation = RotationTypeEnum.RT_Upsidedown;
                }
                else
                {
                    frprepareimagemode.Rotation = RotationTypeEnum.RT_NoRotate;
                }

                // Do not attempt to correct, should be handled by the scanner.
                frprepareimagemode.CorrectSkewMode = 0;

                // Check for a valid OCR type is being requested.
                if (!ValidOCRTextType(ocrproperties.OCRType))
                {
                    throw new Exception("Illegal OCR text type specified, " + ocrproperties.OCRType);
                }

                // Set the OCR text type to be created by the OCR engine
                if (ocrproperties.OCRType == (int)DbCaptureConstants.OCRMode.TextTypes_Default)
                {
                    frpageprocessingparams.RecognizerParams.TextTypes = 1;
                }
                else
                {
                    frpageprocessingparams.RecognizerParams.TextTypes = ocrproperties.OCRType;
                }

                // Apply any addtional OCR settings from the laser/dot matrix scanprofiles
                if (!SetPageProcessingProperties(engine, frpageprocessingparams, ocrproperties, ref strerrmsg2))
                {
                    throw new Exception(strerrmsg2);
                }

                // Assumption is this shuts down the un-requisite processes. NO USER INTERFACE.
                try
                {
                    // For this method , then no need to specify '{' '}' in the prepareimagemode class above.
                    // in fact for this method, the page index is ignored.
                    // Use a harder method for opening the file, such that it is not presently being used, eg. a EDMS return which has the file still being held open, or issues with share/lock.
                    frimagedoc = engine.OpenImageFile(filename, frprepareimagemode, null, frdocumentinfo);
                }
                catch (Exception ex)
                {
                    if (ex is System.OutOfMemoryException)
                    {
                        m_restartEngine = true;
                    }
                    Globals.LogMessage(Thread.CurrentThread.Name + " Exception in OCRImage().OpenImageFile():\r\n" + ex.ToString());
                    throw new Exception("Failed to prepare and open from unpacked file " + filename);
                }
                try
                {
                    // ocrcount counts each side processed, so a duplex page with both names set
                    // adds 2.
                    engine.ProcessPage(frimagedoc, frdocrocessingparams, frlayout, frdocumentinfo);
                    ocrcount++;
                }
                catch (Exception ex)
                {
                    if (ex is System.OutOfMemoryException)
                    {
                        m_restartEngine = true;
                    }
                    Globals.LogMessage(Thread.CurrentThread.Name + " Exception in OCRImage().ProcessPage():\r\n" + ex.ToString());
                    throw new Exception("Failed to analyse page from unpacked file " + filename);
                }
                // Get the layout of the OCR recognition, import into our own objects, and then serialize to file...
                OCRData.Layout objlayout = GetLayoutData(engine, frlayout);

                // Write out the OCR data in with precalculated path.
                string streamfilename = "";
                string textstream = "";

                // The unpacked image is always the source, we are to write out results in their local directory.
                string dirpath = Path.GetDirectoryName(filename);

                // Must differentiate above the calculated paths which are inheriting the extension of the passed in engine file,
                // which will be TIFF - precalculate OCR extensions in final store.
                string nameandext = Path.GetFileNameWithoutExtension(filename);

                string ocrext = ".OCR";
                if (extracttype == 1)
                {
                    ocrext = "_1.OCR";
                }
                streamfilename = dirpath + "\\" + nameandext + ocrext;

                string txtext = "Text.OCR";
                if (extracttype == 1)
                {
                    txtext = "Text_1.OCR";
                }
                textstream = dirpath + "\\" + nameandext + txtext;

                // Serialize the OCR object data, and then cache it in a local file, we'll call that a parking area for the purposes of this code exercise.
                string errmsg = "";
                if (!objlayout.Write(streamfilename, ref errmsg))
                {
                    throw new Exception("Failed to write OCR file " + streamfilename);
                }
                // Yet another redundant text file, to hold the raw data, of which all of this could be discerned.
                string txt = frlayout.TextAsString;
                if (outputtext == (int)DbCapCommon.Profile.OutputPagesTextStates.eON)
                {
                    WriteText(textstream, txt);
                }
                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = ex.Message;
                return false;
            }
            finally
            {
                // See enquiry note, pertaining to a possible rogue method which takes living ownership of the objects after dereferenced.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                frimagedoc = null;
                frpageprocessingparams = null;
                frprepareimagemode = null;
                frlayout = null;
            }
        }
        /// <summary>
        /// Reports the local licence record to the server and takes back its view. Before posting,
        /// grace figures are folded back: the saved allowance is restored and usedCountBeforeGrace
        /// is added to usedCount, e.g. 980 before grace plus 15 in grace posts 995. Every error is
        /// caught here; the catch subtracts usedCountBeforeGrace again so local counts return to
        /// their split form.
        /// </summary>
        private void nisCall(string url)
        {
            string fooResult = null;
            try
            {
                
                if (NISLicenseLocalStorage.LicenseData.isUnderGrace)
                {
                    NISLicenseLocalStorage.LicenseData.countValueWithTopup = NISLicenseLocalStorage.LicenseData.countWithTopUpBeforeGrace;
                }
                NISLicenseLocalStorage.LicenseData.usedCount = NISLicenseLocalStorage.LicenseData.usedCount + NISLicenseLocalStorage.LicenseData.usedCountBeforeGrace;
                string requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(NISLicenseLocalStorage.LicenseData);
                var data = System.Text.Encoding.UTF8.GetBytes(requestBody);
                var fooRequest = (HttpWebRequest)WebRequest.Create(url);
                fooRequest.Method = "POST";
                fooRequest.ContentType = "application/json";
                fooRequest.ContentLength = data.Length;
                var stream = fooRequest.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                var fooResponse = (HttpWebResponse)fooRequest.GetResponse();
                var responseStream = fooResponse.GetResponseStream();
                var fooReader = new StreamReader(responseStream);
                 fooResult = fooReader.ReadToEnd();
                JObject o = JObject.Parse(fooResult);
                // On 200 the counts are replaced only when the result carries a renewed field;
                // otherwise the folded usedCount stays. Either way the BeforeGrace fields are
                // zeroed, grace ends and the call counters restart.
                if (Convert.ToInt32(o["code"]) == 200)
                {
                    if (o["result"]["renewed"] != null)
                    {
                        NISLicenseLocalStorage.LicenseData.countValue = Convert.ToInt32(o["result"]["countValue"]);
                        NISLicenseLocalStorage.LicenseData.usedCount = Convert.ToInt32(o["result"]["usedCount"]);
                        NISLicenseLocalStorage.LicenseData.countType = Convert.ToInt32(o["result"]["countType"]);
                        NISLicenseLocalStorage.LicenseData.countValueWithTopup = Convert.ToInt32(o["result"]["countValueWithTopup"]);
                        NISLicenseLocalStorage.LicenseData.usedPageCountForDoc = Convert.ToInt32(o["result"]["usedPageCountForDoc"]);
                    }
                        // Zeroing usedCountBeforeGrace here also makes the catch's subtraction a
                        // no-op if parsing the dates below throws.
                        NISLicenseLocalStorage.LicenseData.usedCountBeforeGrace = 0;
                        NISLicenseLocalStorage.LicenseData.countWithTopUpBeforeGrace = 0;
                    NISLicenseLocalStorage.LicenseData.expirationDate = Convert.ToDateTime(DateTime.ParseExact(Convert.ToString(o["result"]["expirationDate"]), "dd-MM-yyyy", CultureInfo.InvariantCulture));
                    NISLicenseLocalStorage.LicenseData.generationDate = Convert.ToDateTime(DateTime.ParseExact(Convert.ToString(o["result"]["generationDate"]), "dd-MM-yyyy", CultureInfo.InvariantCulture));
                    if (o["result"]["gracePeriod"].Type != JTokenType.Null)
                    {
                        NISLicenseLocalStorage.LicenseData.gracePeriod = Convert.ToInt32(o["result"]["gracePeriod"]);
                    }
                    NISLicenseLocalStorage.LicenseData.isUnderGrace = false;
                    NISLicenseLocalStorage.LicenseData.nisCallCount = 0;
                    NISLicenseLocalStorage.LicenseData.nisCallDocPage = 0;

                    Globals.LogMessage("Successfully updated Page/Document count on NIS Server.");
                }

                else
                {
                    // 402 and 419 are rethrown so the catch applies the shared rollback; other
                    // codes only reset the counters and log the server's message.
                    if(Convert.ToInt32(o["code"]) == 402 || Convert.ToInt32(o["code"])== 419)
                    {
                        NISLicenseLocalStorage.LicenseData.nisCallCount = 0;
                        NISLicenseLocalStorage.LicenseData.nisCallDocPage = 0;
                        Globals.LogMessage(Convert.ToString(o["errorMessage"]));
                        throw new Exception(Convert.ToString(o["errorMessage"]));
                    }
                    else
                    {
                        NISLicenseLocalStorage.LicenseData.nisCallCount = 0;
                        NISLicenseLocalStorage.LicenseData.nisCallDocPage = 0;
                        Globals.LogMessage(Convert.ToString(o["errorMessage"]));
                    }
                }
            }
            
            catch (Exception ex)
            {
                NISLicenseLocalStorage.LicenseData.nisCallCount = 0;
                NISLicenseLocalStorage.LicenseData.nisCallDocPage = 0;
                NISLicenseLocalStorage.LicenseData.usedCount = NISLicenseLocalStorage.LicenseData.usedCount - NISLicenseLocalStorage.LicenseData.usedCountBeforeGrace;
                Globals.LogMessage(ex.Message);
                Globals.LogMessage("Error in updating Page/Document count on NIS Server.");
            }
        }

        /// <summary>
        /// True when the balance is zero or negative, e.g. 100 allowed and 100 used.
        /// </summary>
        private bool isCountExhausted()
        {
            bool exhausted = false;
            int value = NISLicenseLocalStorage.LicenseData.countValueWithTopup - NISLicenseLocalStorage.LicenseData.usedCount;
            if (value <= 0)
            {
                exhausted = true;
            }
            return exhausted;
        }


        /// <summary>
        /// Copies recognition options from the property strings onto the page parameters. Flags
        /// follow the same 1 or TRUE, 0 or FALSE rule as SetPrepareImageMode and leave other text
        /// at the engine default; DA for invoices can only be switched on here. A null property
        /// string or an engine error returns false with strcontext naming the step that failed.
        /// </summary>
        private bool SetPageProcessingProperties(FREngine.IEngine engine, PageProcessingParams frpageprocessingparams, ABFRProperties ocrproperties, ref string strerrmsg)
        {
            string strcontext = "";

            try
            {
                strcontext = "Set language for dictionary.";
                if (!String.IsNullOrEmpty(ocrproperties.Language))
                {
                    // Language builds a custom language from the named predefined one through
                    // MakeTextLanguage; PredefinedLanguage, applied next, comes after it when both
                    // are present.
                    frpageprocessingparams.RecognizerParams.TextLanguage = MakeTextLanguage(engine, ocrproperties.Language);
                }

                strcontext = "Set predefined text language.";
                if (!String.IsNullOrEmpty(ocrproperties.PredefinedLanguage))
                {
                    frpageprocessingparams.RecognizerParams.SetPredefinedTextLanguage(ocrproperties.PredefinedLanguage);
                }

                strcontext = "DA for invoices.";
                if (ocrproperties.PAFlexiFormsDA == "1" || ocrproperties.PAFlexiFormsDA.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.FlexiFormsDA = true;
                }

                strcontext = "Fast mode.";
                if (ocrproperties.FastMode == "1" || ocrproperties.FastMode.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.RecognizerParams.FastMode = true;
                }
                else if (ocrproperties.FastMode == "0" || ocrproperties.FastMode.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.RecognizerParams.FastMode = false;
                }

                strcontext = "Balanced mode.";
                if (ocrproperties.BalancedMode == "1" || ocrproperties.BalancedMode.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.RecognizerParams.BalancedMode = true;
                }
                else if (ocrproperties.BalancedMode == "0" || ocrproperties.BalancedMode.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.RecognizerParams.BalancedMode = false;
                }
                strcontext = "Detect barcodes.";
                if (ocrproperties.PADetectBarcodes == "1" || ocrproperties.PADetectBarcodes.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectBarcodes = true;
                }
                else if (ocrproperties.PADetectBarcodes == "0" || ocrproperties.PADetectBarcodes.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectBarcodes = false;
                }

                strcontext = "Remove texture.";
                if (ocrproperties.PARemoveTexture == "1" || ocrproperties.PARemoveTexture.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.RemoveTexture = true;
                }
                else if (ocrproperties.PARemoveTexture == "0" || ocrproperties.PARemoveTexture.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.RemoveTexture = false;
                }

                strcontext = "Fast objects extraction.";
                if (ocrproperties.PAFastObjectsExtraction == "1" || ocrproperties.PAFastObjectsExtraction.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.FastObjectsExtraction = true;
                }
                else if (ocrproperties.PAFastObjectsExtraction == "0" || ocrproperties.PAFastObjectsExtraction.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.FastObjectsExtraction = false;
                }

                strcontext = "Full text invoice DA";
                if (ocrproperties.PAFullTextIndexDA == "1" || ocrproperties.PAFullTextIndexDA.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.FullTextIndexDA = true;
                }
                else if (ocrproperties.PAFullTextIndexDA == "0" || ocrproperties.PAFullTextIndexDA.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.FullTextIndexDA = false;
                }

                strcontext = "Remove garbage";
                if (ocrproperties.PARemoveGarbage == "1" || ocrproperties.PARemoveGarbage.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.RemoveGarbage = true;
                }
                else if (ocrproperties.PARemoveGarbage == "0" || ocrproperties.PARemoveGarbage.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.RemoveGarbage = false;
                }

                strcontext = "Prohibit color image";
                if (ocrproperties.PAProhibitColorImage == "1" || ocrproperties.PAProhibitColorImage.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.ProhibitColorImage = true;
                }
                else if (ocrproperties.PAProhibitColorImage == "0" || ocrproperties.PAProhibitColorImage.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.ProhibitColorImage = false;
                }

                strcontext = "Detect porous text";
                if (ocrproperties.PADetectPorousText == "1" || ocrproperties.PADetectPorousText.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.DetectPorousText = true;
                }
                else if (ocrproperties.PADetectPorousText == "0" || ocrproperties.PADetectPorousText.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.DetectPorousText = false;
                }

                strcontext = "Detect matrix printer";
                if (ocrproperties.PADetectMatrixPrinter == "1" || ocrproperties.PADetectMatrixPrinter.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.DetectMatrixPrinter = true;
                }
                else if (ocrproperties.PADetectMatrixPrinter == "0" || ocrproperties.PADetectMatrixPrinter.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.ObjectsExtractionParams.DetectMatrixPrinter = false;
                }

                strcontext = "Remove geometrical distortions";
                if (ocrproperties.PARemoveGeometricalDistortions == "1" || ocrproperties.PARemoveGeometricalDistortions.ToUpper() == "TRUE")
                {
                    // Removing geometrical distortions maps to GCM_Shear; turning it off maps to
                    // GCM_None.
                    frpageprocessingparams.PagePreprocessingParams.GeometryCorrectionMode = GeometryCorrectionModeEnum.GCM_Shear;
                }
                else if (ocrproperties.PARemoveGeometricalDistortions == "0" || ocrproperties.PARemoveGeometricalDistortions.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PagePreprocessingParams.GeometryCorrectionMode = GeometryCorrectionModeEnum.GCM_None;
                }

                strcontext = "Detect pictures";
                if (ocrproperties.PADetectPictures == "1" || ocrproperties.PADetectPictures.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectPictures = true;
                }
                else if (ocrproperties.PADetectPictures == "0" || ocrproperties.PADetectPictures.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectPictures = false;
                }

                strcontext = "Detect tables";
                if (ocrproperties.PADetectTables == "1" || ocrproperties.PADetectTables.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectTables = true;
                }

                else if (ocrproperties.PADetectTables == "0" || ocrproperties.PADetectTables.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectTables = false;
                }

                strcontext = "Detect vector graphics";
                if (ocrproperties.PADetectVectorGraphics == "1" || ocrproperties.PADetectVectorGraphics.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectVectorGraphics = true;
                }
                else if (ocrproperties.PADetectVectorGraphics == "0" || ocrproperties.PADetectVectorGraphics.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectVectorGraphics = false;
                }


                strcontext = "Detect separators";
                if (ocrproperties.PADetectSeparators == "1" || ocrproperties.PADetectSeparators.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectSeparators = true;
                }
                else if (ocrproperties.PADetectSeparators == "0" || ocrproperties.PADetectSeparators.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.DetectSeparators = false;
                }


                strcontext = "Prohibit model analyses";
                if (ocrproperties.PAProhibitModelAnalyses == "1" || ocrproperties.PAProhibitModelAnalyses.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.ProhibitModelAnalysis = true;
                }
                else if (ocrproperties.PAProhibitModelAnalyses == "0" || ocrproperties.PAProhibitModelAnalyses.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.ProhibitModelAnalysis = false;
                }

                strcontext = "Prohibit double page mode";
                if (ocrproperties.PAProhibitDoublePageMode == "1" || ocrproperties.PAProhibitDoublePageMode.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.ProhibitDoublePageMode = true;
                }
                else if (ocrproperties.PAProhibitDoublePageMode == "0" || ocrproperties.PAProhibitDoublePageMode.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.ProhibitDoublePageMode = false;
                }

                strcontext = "No shadow mode";
                if (ocrproperties.PANoShadowMode == "1" || ocrproperties.PANoShadowMode.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.NoShadowsMode = true;
                }
                else if (ocrproperties.PANoShadowMode == "0" || ocrproperties.PANoShadowMode.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.NoShadowsMode = false;
                }

                strcontext = "Table split only on separators";
                if (ocrproperties.PATableSplitOnlyBySeparators == "1" || ocrproperties.PATableSplitOnlyBySeparators.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.TableAnalysisParams.SplitOnlyBySeparators = true;
                }
                else if (ocrproperties.PATableSplitOnlyBySeparators == "0" || ocrproperties.PATableSplitOnlyBySeparators.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.TableAnalysisParams.SplitOnlyBySeparators = false;
                }

                strcontext = "Table single line per cell";
                if (ocrproperties.PTtableSingleLinePerCell == "1" || ocrproperties.PTtableSingleLinePerCell.ToUpper() == "TRUE")
                {
                    frpageprocessingparams.PageAnalysisParams.TableAnalysisParams.SingleLinePerCell = true;
                }
                else if (ocrproperties.PTtableSingleLinePerCell == "0" || ocrproperties.PTtableSingleLinePerCell.ToUpper() == "FALSE")
                {
                    frpageprocessingparams.PageAnalysisParams.TableAnalysisParams.SingleLinePerCell = false;
                }

                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = strcontext + " " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Converts the engine layout into the OCRData model: page size, full text, and text and
        /// table blocks in block order. Other block types, such as pictures, are not copied.
        /// </summary>
        private OCRData.Layout GetLayoutData(FREngine.IEngine engine, FREngine.Layout frlayout)
        {
            OCRData.Layout objlayout = new OCRData.Layout();

            objlayout.Width = frlayout.Width;
            objlayout.Height = frlayout.Height;
            objlayout.Value = frlayout.TextAsString;

            for (int i = 0; i < frlayout.Blocks.Count; i++)
            {
                if (frlayout.Blocks[i].Type == FREngine.BlockTypeEnum.BT_Text)
                {
                    GetTextBlockData(engine, frlayout.Blocks[i], objlayout);
                }
                else if (frlayout.Blocks[i].Type == FREngine.BlockTypeEnum.BT_Table)
                {
                    GetTableBlockData(engine, frlayout.Blocks[i], objlayout);
                }
            }
            return objlayout;
        }

        /// <summary>
        /// Reads a table cell's text through its block; the cell receives paragraphs the same way a
        /// text block does.
        /// </summary>
        private void GetCellData(FREngine.IEngine engine, FREngine.TableCell frcell, OCRData.Layout objlayout, OCRData.Cell objcell)
        {
            FREngine.Text text = frcell.Block.GetAsTextBlock().Text;
            for (int i = 0; i < text.Paragraphs.Count; i++)
            {
                GetParagraphData(engine, text.Paragraphs[i], objcell);
            }
        }

        private void GetTableBlockData(FREngine.IEngine engine, FREngine.IBlock frblock, OCRData.Layout objlayout)
        {
            // Cell borders are copied first, then content dimensions are derived from the
            // paragraphs read into the cell.
            OCRData.TableBlock objtblock = new OCRData.TableBlock();
            FREngine.TableBlock frtblock = frblock.GetAsTableBlock();
            for (int i = 0; i < frtblock.Cells.Count; i++)
            {
                OCRData.Cell objcell = new OCRData.Cell();
                objcell.BorderLeft = frtblock.Cells[i].Left;
                objcell.BorderTop = frtblock.Cells[i].Top;
                objcell.BorderRight = frtblock.Cells[i].Right;
                objcell.BorderBottom = frtblock.Cells[i].Bottom;

                GetCellData(engine, frtblock.Cells[i], objlayout, objcell);
                objcell.ApplyDimensionsFromParts();
                objtblock.Cells.Add(objcell);

            }
            objlayout.TableBlocks.Add(objtblock);
        }

        private void GetTextBlockData(FREngine.IEngine engine, FREngine.IBlock frblock, OCRData.Layout objlayout)
        {
            OCRData.TextBlock objtxtblock = new OCRData.TextBlock();


            FREngine.Text text = frblock.GetAsTextBlock().Text;
            for (int i = 0; i < text.Paragraphs.Count; i++)
            {
                GetParagraphData(engine, text.Paragraphs[i], objtxtblock);
            }
            // Block dimensions are derived only after all paragraphs are added.
            objtxtblock.ApplyDimensionsFromParts();
            objlayout.TextBlocks.Add(objtxtblock);
        }

        /// <summary>
        /// Builds a paragraph from its lines, flagging only the last line so GetLineData keeps its
        /// final character. objblock must be a TextBlock or a Cell; anything else is cast to Cell
        /// and throws.
        /// </summary>
        private void GetParagraphData(FREngine.IEngine engine, FREngine.IParagraph frparagraph, object objblock)
        {
            OCRData.Paragraph objparagraph = new OCRData.Paragraph();
            for (int j = 0; j < frparagraph.Lines.Count; j++)
            {
                if ( j < frparagraph.Lines.Count-1)
                    GetLineData(engine, frparagraph, frparagraph.Lines[j], objparagraph, false);
                else
                    GetLineData(engine, frparagraph, frparagraph.Lines[j], objparagraph, true);
            }
            objparagraph.ApplyDimensionsFromParts();
            if (objblock.GetType() == typeof(OCRData.TextBlock))
            {
                ((OCRData.TextBlock)objblock).Paragraphs.Add(objparagraph);
            }
            else
            {
                ((OCRData.Cell)objblock).Paragraphs.Add(objparagraph);
            }
        }

        /// <summary>
        /// Splits one line into words with per-character boxes. The line text is cut from the
        /// paragraph text at FirstCharIndex; for every line but the last the count drops by one to
        /// leave out the line's terminating character. Word starts come from the engine's
        /// IsWordStart flag, and each word runs to the last character before the next start that is
        /// not a tab, space or one of the listed separators. The paragraph text is assigned to the
        /// paragraph on every call.
        /// </summary>
        private void GetLineData(FREngine.IEngine engine, FREngine.IParagraph frparagraph, FREngine.IParagraphLine frline, OCRData.Paragraph objparagraph, bool blastline)
        {
            int icharidx = frline.FirstCharIndex;
            int icharcount = frline.CharactersCount;
            int iends = 0, istart = 0, iscaniterate = 0;

            // Note - Outpath of this text layout is not portable across language locales.
            string strcurrentline = frparagraph.Text;
            // An empty paragraph text adds no line at all.
            if (strcurrentline.Length == 0)
            {
                return;
            }
            if ( ! blastline)
                icharcount--;
            string strcurrentlinetrimmed = strcurrentline.Substring(icharidx, icharcount);
            OCRData.Line objline = new OCRData.Line();
            objline.Value = strcurrentlinetrimmed;
            istart = FindWordStart(engine, icharidx, frparagraph);
            // No word start inside the line: the line is added with its text but no words.
            if (istart >= icharidx + icharcount)
            {
                objparagraph.Value = strcurrentline;

                objline.ApplyDimensionsFromParts();
                objparagraph.Lines.Add(objline);
                return;
            }
            iscaniterate = istart;
            while (iscaniterate >= 0)
            {
                iscaniterate = FindWordStart(engine, iscaniterate + 1, frparagraph);
                // A word start on one of the two listed separator characters is skipped; the
                // search continues past it without moving istart.
                if ((iscaniterate < strcurrentline.Length) && (strcurrentline[iscaniterate] == (char)0x2028 || strcurrentline[iscaniterate] == (char)0xFFFC))
                {
                    continue;
                }
                // Scans back from just before the next start. If every character back to istart is
                // whitespace, iends stops at istart and the word is that single character.
                // Example: in "ab cd" with starts 0 and 3, the scan from 2 passes the space and
                // stops at 'b', giving "ab".
                for (int jidx = iscaniterate - 1; jidx >= istart; jidx--)
                {
                    if (strcurrentline[jidx] != '\t' && strcurrentline[jidx] != (char)0xac && strcurrentline[jidx] != (char)0x2028 && strcurrentline[jidx] != (char)0xFFFC && strcurrentline[jidx] != ' ')
                    {
                        iends = jidx;
                        break;
                    }
                    // No word on the line, mop up any trailing tabs etc,
                    iends = jidx;
                }
                OCRData.Word objword = new OCRData.Word();
                // Word text includes iends, hence the + 1.
                objword.Value = strcurrentline.Substring(istart, (iends - istart) + 1);
                if (!String.IsNullOrEmpty(objword.Value))
                {
                    for (int kidx = istart; kidx <= iends; kidx++)
                    {
                        FREngine.CharParams frcharparams = engine.CreateCharParams();
                        frparagraph.GetCharParams(kidx, frcharparams);
                        OCRData.CharData objchar = new OCRData.CharData();
                        objchar.Left = frcharparams.Left;
                        objchar.Top = frcharparams.Top;
                        // Size is the right and bottom edges minus left and top.
                        objchar.Width = frcharparams.Right - frcharparams.Left;  // NOT frchardetails.Width;
                        objchar.Height = frcharparams.Bottom - frcharparams.Top;  // NOT frchardetails.Width;
                        objchar.Value = objword.Value.Substring((kidx - istart), 1);
                        // Beginner model is to print out the first variant, if there is one:
                        FREngine.CharacterRecognitionVariant frchvariant = frcharparams.SelectedCharacterRecognitionVariant;
                        // Confidence stays at its default when the engine gives no selected
                        // variant.
                        if (frchvariant != null)
                        {
                            objchar.Confidence = frchvariant.CharConfidence;
                        }
                        objword.Chars.Add(objchar);
                    }
                    objword.ApplyDimensionsFromParts();
                    objline.Words.Add(objword);
                }
                istart = iscaniterate;
                // Stops once the next start is at or past the line end; FindWordStart returns the
                // paragraph length when none remains, so the loop ends.
                if (istart >= icharidx + icharcount)
                {
                    break;
                }
            }
            objparagraph.Value = strcurrentline;
            objline.ApplyDimensionsFromParts();
            objparagraph.Lines.Add(objline);
        }

        /// <summary>
        /// Linear scan from ifrom for the next character flagged as a word start, reusing one
        /// CharParams; returns frparagraph.Length when there is none, or ifrom itself when ifrom is
        /// already at or past the end.
        /// </summary>
        private int FindWordStart(FREngine.IEngine engine, int ifrom, FREngine.IParagraph frparagraph)
        {
            int icharidx = -1;
            FREngine.CharParams frcharparams = engine.CreateCharParams();
            icharidx = ifrom;
            while (icharidx < frparagraph.Length)
            {
                frparagraph.GetCharParams(icharidx, frcharparams);
                if (frcharparams.IsWordStart == true)
                {
                    break;
                }
                icharidx++;
            }
            return icharidx;
        }

        /// <summary>
        /// Creates or overwrites the file with the value and a newline; failures go to the console
        /// and return false.
        /// </summary>
        private bool WriteText(string filename, string value)
        {
            try
            {
                using (StreamWriter file =
                     File.CreateText(filename))
                {
                    file.WriteLine(value);
                }
                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to write to " + filename);
                return false;
            }
        }

        /// <summary>
        /// The .reject file is overwritten each time with two lines: VersionFileStamp, then the
        /// on-hold message.
        /// </summary>
        private bool WriteRejectFile(string filename, string value)
        {
            try
            {
                using (StreamWriter file =
                     File.CreateText(filename))
                {
                    file.WriteLine(this.VersionFileStamp);
                    file.WriteLine(value);
                }
                return true;
            }
            catch (Exception)
            {
                Console.WriteLine("Failed to write to " + filename);
                return false;
            }
        }

        /// <summary>
        /// Copies the predefined language found by name, renames it and its first base language to
        /// SampleTL, and deletes that base language's dictionary descriptions. Any engine error
        /// here surfaces in SetPageProcessingProperties under its language step.
        /// </summary>
        private FREngine.TextLanguage MakeTextLanguage(FREngine.IEngine engine, string strlanguage)
        {
            FREngine.LanguageDatabase langDb = engine.CreateLanguageDatabase();
            FREngine.TextLanguage textlanguage = langDb.CreateTextLanguage();
            FREngine.PredefinedLanguage predefinedlanguage = engine.PredefinedLanguages.Find(strlanguage);
            FREngine.TextLanguage predefinedEngLanguage = predefinedlanguage.TextLanguage;

            textlanguage.CopyFrom(predefinedEngLanguage);
            textlanguage.InternalName = "SampleTL";

            // We remove all the dictionary descriptions from filtered text language.
            // Now textlanguage text language is the same as predefined "eng" text language except internal name.
            // We use filtered language only to mark words in conformance or mismatch with dictionary.
            // There are no user dictionaries in this case.
            FREngine.BaseLanguage baseLanguage = textlanguage.BaseLanguages[0];
            baseLanguage.InternalName = "SampleTL";
            baseLanguage.DictionaryDescriptions.DeleteAll();
            return textlanguage;
        }

        
    }
}
