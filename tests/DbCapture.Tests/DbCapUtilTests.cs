/*
 * Tests the DbCapUtil command-line program in-process, by reflection on its static Program type.
 * It covers switch parsing into static fields, the licence refusal through Main, and each
 * command's worker method against a WCF host on 127.0.0.1. Behind replays Main's steps up to the
 * command without the licence check and leaves version and profile in Program's static fields.
 * Deposit, Job and the command calls therefore run after Behind. Each Parse overwrites the static
 * state an earlier one left, and assertions read it back through Field.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using DbCapCommon;
using DbLoginInterface;
using Microsoft.Win32;
using Xunit;

namespace DbCapture.Tests
{
    // DbCapUtil (009): its switch rules, and each command against a DbCapComms WCF host on 127.0.0.1 that
    // the test opens and closes (protocol TCP from the test App.config).
    [Collection("Registry")]
    public class DbCapUtilTests : IDisposable
    {
        const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default";
        const string Fields = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbLogin\Fields";
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "dbcaputil_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The port is picked once per test instance, but the host is started only by tests that
        /// reach it.
        /// </summary>
        readonly int m_port;
        ServiceHost m_host;
        wcfClientService m_connection;

        public DbCapUtilTests()
        {
            string err = "";
            Directory.CreateDirectory(Path.Combine(m_dir, "queue"));
            Directory.CreateDirectory(Path.Combine(m_dir, "profiles"));
            Profile profile = new Profile { DisplayName = "Invoices" };
            profile.Fields.Add(new Field { Name = "Invoice", DisplayName = "Invoice number" });
            profile.Write(Path.Combine(m_dir, "profiles", "INV.dbcp"), ref err);
            // The tag line Invoice:INV-42 gives the value for the profile's Invoice field, which
            // the deposit and query tests check.
            File.WriteAllText(Path.Combine(m_dir, "scan.tag"), "scan\nInvoice:INV-42\n");
            File.WriteAllText(Path.Combine(m_dir, "p1.tif"), "II*");
            File.WriteAllText(Path.Combine(m_dir, "p2.tif"), "II*");
            // The page list has a header line, then rows naming a page and another page with a
            // number after each.
            File.WriteAllText(Path.Combine(m_dir, "pages.dl"), "\"dbcapture\"\n\"p1.tif\",0,\"p2.tif\",1\n\"p2.tif\",0,\"\",0\n");
            Registry.SetValue(Key, "QueueDir", Path.Combine(m_dir, "queue"));
            Registry.SetValue(Key, "ProfileDir", Path.Combine(m_dir, "profiles"));
            Registry.SetValue(Key, "UseDatabase", "0");
            Registry.SetValue(Key, "CheckBackProcessor", "0");
            Registry.SetValue(Fields, "ProfilesAllowed", "INV");
            Registry.SetValue(Fields, "AccessLevel", "Level5");
            var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
            // The same free-port technique as in the other tests: bind to port 0, read the port,
            // release it.
            m_port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop();
        }

        // The server, for the tests that reach it (Mono's net.tcp host can take its close timeout to
        // close when no client ever came).
        void StartServer()
        {
            string err = "";
            // ServerWcf stores the host in m_host, which is what lets Dispose close it.
            Assert.True(DbCaptureLib.wcfServerService.ServerWcf("127.0.0.1", m_port, ref m_host, ref err), err);
        }

        public void Dispose()
        {
            // The connection is closed before the host, and both only if they were created.
            if (m_connection != null) m_connection.Close();
            if (m_host != null) m_host.Close();
            Directory.Delete(m_dir, true);
        }

        string[] Args(string command, params string[] more)
        {
            // The command word comes first, then the server, user, password and profile INV, then
            // the caller's extra switches.
            string[] args = { command, "-s", "127.0.0.1", "-o", m_port.ToString(), "-u", "clerk", "-p", "pw", "-dbcp", "INV" };
            string[] all = new string[args.Length + more.Length];
            args.CopyTo(all, 0); more.CopyTo(all, args.Length);
            return all;
        }

        // The program as its user runs it.
        static string Run(params string[] args)
        {
            object result;
            // Main is private and static, and its console output is captured while it runs.
            return Captured(() => Program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }), out result);
        }

        // Main's and DbCaptureProcess' steps up to the command, past the licence check (GetServerConnection
        // without LicenceValidation): parse, sign on, connect, EngineInit, SetLogonToken, select the profile.
        object[] Behind(string command, params string[] more)
        {
            bool ok;
            string err = "";
            // Parsing fills the static fields read just below, m_username and m_password; its own
            // result is not checked here.
            Parse(out ok, Args(command, more));
            if (m_host == null) StartServer();
            Assert.True(DbLoginCmdClient.Connect("127.0.0.1", "32000", 66048u, 33024u, ref err) &&
                DbLoginCmdClient.GrantSession((string)Field("m_username"), (string)Field("m_password"), null, ref err), err);
            object session = null, filetransfer = null;
            int version = 0;
            m_connection = new wcfClientService();
            Assert.True(m_connection.ConnectWcf("127.0.0.1", ref session, ref filetransfer, m_port, ref version, ref err), err);
            // The version is stored in the static m_version, which later calls and the admQueue in
            // the query test read.
            Program.GetField("m_version", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, version);
            // The method writes its ref results back into this array, and the last slot holds the
            // error text used as the assertion message.
            object[] a = { session, "127.0.0.1", m_port, null, "" };
            Assert.True((bool)Call("EngineInit", a), (string)a[4]);
            // Arguments are evaluated left to right, so a is reassigned before (string)a[2] reads
            // the error from the new array.
            Assert.True((bool)Call("SetLogonToken", a = new object[] { session, version, "" }), (string)a[2]);
            Assert.True((bool)Call("SelectProfile", a = new object[] { session, "INV", null, "" }), (string)a[3]);
            admProfile profile = new admProfile();
            // The profile data SelectProfile wrote into a[2] fills the admProfile.
            profile.SetData(version, (string[])a[2]);
            // The parsed profile goes into the static m_profile for the command methods to use.
            Program.GetField("m_profile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, profile);
            return new[] { session, filetransfer };
        }

        // DepositDocument on a session past the licence check: the new document id, or 0 with the error.
        int Deposit(object[] link, string type, string doc, string tags, out string err)
        {
            // Documents and tags are named relative to the test folder; after the call, slot 8
            // holds the error text and slot 9 the new document id.
            object[] a = { link[0], link[1], Path.Combine(m_dir, doc), type, "INV", "", tags == null ? null : Path.Combine(m_dir, tags), null, "", 0 };
            bool ok = (bool)Call("DepositDocument", a);
            err = (string)a[8];
            return ok ? (int)a[9] : 0;
        }

        DbCaptureLib.QueueEntry Entry(int docid)
        {
            string err = "";
            var qe = new DbCaptureLib.QueueEntry();
            // An entry is read from the id-named .id file in the document's queue subfolder.
            Assert.True(qe.Read(Path.Combine(m_dir, "queue", docid.ToString(), docid + ".id"), ref err), err);
            return qe;
        }

        // Runs a command's call on a document: its result and error text.
        static bool Job(string method, out string err, params object[] args)
        {
            // One slot is appended for the error string the called method takes last, and its
            // value is read back after the call.
            object[] a = new object[args.Length + 1];
            args.CopyTo(a, 0);
            a[args.Length] = "";
            bool ok = (bool)Call(method, a);
            err = (string)a[args.Length];
            return ok;
        }

        [Fact]
        public void DepositIsRefusedByTheLicenceCheckAndTheDepositBehindItQueuesFilesAndTags()
        {
            StartServer();
            // Run goes through Main and the licence check, so the program prints Not licensed and
            // queues nothing.
            Assert.Contains("Not licensed", Run(Args("DEPOSIT", "-y", "TIF", "-doc", Path.Combine(m_dir, "p1.tif"))));
            Assert.Empty(Directory.GetDirectories(Path.Combine(m_dir, "queue")));

            object[] link = Behind("DEPOSIT", "-y", "TIF", "-doc", "p1.tif");
            string err;
            int tif = Deposit(link, "TIF", "p1.tif", "scan.tag", out err);
            Assert.True(tif > 0, err);
            // The document is stored under its id with the deposit type as its extension.
            Assert.True(File.Exists(Path.Combine(m_dir, "queue", tif.ToString(), tif + ".tif")));
            // Invoice is the profile's first field, so its tag value INV-42 is written as
            // Field1Value.
            Assert.Contains("Field1Value:INV-42", File.ReadAllText(Path.Combine(m_dir, "queue", tif.ToString(), tif + ".DAT")));
            Assert.Equal(new object[] { "INV", 3 }, new object[] { Entry(tif).DbCaptureProfile, Entry(tif).DepositType });

            // A page list: the list and its pages (named beside it) go up, sides are fronts plus backs.
            int dl = Deposit(link, "DL", "pages.dl", null, out err);
            Assert.True(dl > 0, err);
            // Where keeps only the files that exist, so equality means the renamed list and both
            // pages were all uploaded.
            Assert.Equal(new[] { dl + ".dl", "p1.tif", "p2.tif" }, new[] { dl + ".dl", "p1.tif", "p2.tif" }
                .Where(f => File.Exists(Path.Combine(m_dir, "queue", dl.ToString(), f))));
            // Two rows give two fronts, and the first row's p2.tif adds one back, so the page
            // count is 3.
            Assert.Equal(new object[] { 3, 1 }, new object[] { Entry(dl).PageCount, Entry(dl).DepositType });

            // A missing file gives id 0 and this error text.
            Assert.Equal(0, Deposit(link, "PDF", "missing.pdf", null, out err));
            Assert.Equal("Unable to find deposit file", err);
        }

        [Fact]
        public void QueryListsStatesAndTheTagPairsOfTheProfileFields()
        {
            object[] link = Behind("QUERY");
            string err;
            int docid = Deposit(link, "TIF", "p1.tif", "scan.tag", out err);
            object result;
            // The state output is printed to the console, so Captured collects it while result
            // keeps the returned flag.
            string states = Captured(() => Call("QueryQueue", link[0], "state", false, ""), out result);
            Assert.True((bool)result);
            // A count line comes first; \r? lets the match pass with Windows line endings too.
            Assert.Matches("(?m)^Documents:1\r?$", states);
            // The document line holds the id, a date as dd/dd/dddd, then 0 and False.
            Assert.Matches("(?m)^" + docid + ",\\d\\d/\\d\\d/\\d{4},0,False\r?$", states);
            // ALL prints from the same entries, after switching the console's encoding (which here ends
            // the capture), each profile field with the document's tag of that name.
            admQueue queue = new admQueue((int)Field("m_version"));
            Assert.True(queue.GetData(link[0], false, ref err), err);
            admQueueEntry entry = queue.Single();
            Assert.Equal("Invoice number", entry.Profile.Fields[0].DisplayName);
            // The tag is found by the field's Name, Invoice, while DisplayName is what the output
            // shows.
            Assert.Equal("INV-42", entry.Document.FindTag(entry.Profile.Fields[0].Name).Value);
        }

        [Fact]
        public void AcceptSetsTheAcceptedStateAndReportsAMissingDocument()
        {
            object[] link = Behind("ACCEPT", "-d", "1");
            string err;
            int docid = Deposit(link, "TIF", "p1.tif", null, out err);
            Assert.True(Job("AcceptDocument", out err, link[0], docid), err);
            // After accepting, the entry's state is 3.
            Assert.Equal(3, Entry(docid).DBCState);
            // docid + 1 was never allocated, so there is no .id file to change.
            Assert.False(Job("AcceptDocument", out err, link[0], docid + 1));
            Assert.Equal("File does not exist", err);
        }

        [Fact]
        public void ValidateIsAnsweredByTheServer()
        {
            object[] link = Behind("VALIDATE", "-d", "1");
            string err;
            int docid = Deposit(link, "TIF", "p1.tif", null, out err);
            Assert.True(Job("ValidateDocument", out err, link[0], docid), err);
            // Validation leaves the entry's state at 0.
            Assert.Equal(0, Entry(docid).DBCState);
        }

        [Fact]
        public void DeleteSetsTheDeletedStateAndReportsAMissingDocument()
        {
            object[] link = Behind("DELETE", "-d", "1", "-message", "duplicate");
            string err;
            int docid = Deposit(link, "TIF", "p1.tif", null, out err);
            Assert.True(Job("DeleteDocument", out err, link[0], docid, "duplicate"), err);
            // After deleting, the entry's state is -1.
            Assert.Equal(-1, Entry(docid).DBCState);
            Assert.False(Job("DeleteDocument", out err, link[0], docid + 1, "duplicate"));
            Assert.Equal("File does not exist", err);
        }

        [Fact]
        public void ReprocessNeedsTheRightInTheUsersAccessLevel()
        {
            object[] link = Behind("REPROCESS", "-d", "1");
            string err;
            int docid = Deposit(link, "TIF", "p1.tif", null, out err);
            Assert.True(Job("ReprocessDocument", out err, link[0], docid), err);

            // The first session is closed once the second is open: Mono's net.tcp can hang opening a
            // session on a host right after another one closed.
            wcfClientService first = m_connection;
            // Level3 is set before the second Behind, so the new session is granted with the lower
            // level.
            Registry.SetValue(Fields, "AccessLevel", "Level3");
            link = Behind("REPROCESS", "-d", "1");
            first.Close();
            // The same document now fails with this exact permissions message.
            Assert.False(Job("ReprocessDocument", out err, link[0], docid));
            Assert.Equal("You do not have the required permissions.", err);
        }

        [Fact]
        public void ChecksBeforeConnectingPrintTheirMessage()
        {
            // Leaving out -dbcp stops the run before any connection, so no server needs to listen
            // on m_port.
            Assert.StartsWith("Missing profile (dbcp)", Run("QUERY", "-s", "127.0.0.1", "-o", m_port.ToString(), "-u", "u", "-p", "p"));
            // A document id that is not a number is refused.
            Assert.StartsWith("Invalid document ID", Run(Args("ACCEPT", "-d", "x1")));
            // PURGE is not a known command word.
            Assert.StartsWith("Command has either not been stated or is unrecognized", Run(Args("PURGE")));
        }
        /// <summary>
        /// The DbCapUtil assembly is loaded by name, and every reflection helper here works on its
        /// Program type.
        /// </summary>
        static readonly Type Program = Assembly.Load("DbCapUtil").GetType("DbCapUtil.Program");

        static object Call(string method, params object[] args)
        {
            // Only static non-public methods are found; ref and out results come back in the args
            // array.
            return Program.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        static object Field(string name)
        {
            return Program.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        static string Captured(Func<object> run, out object result)
        {
            var output = new StringWriter();
            var saved = Console.Out;
            // Console.Out is swapped for a StringWriter and restored in finally, even when the
            // invoked method throws.
            Console.SetOut(output);
            try { result = run(); }
            finally { Console.SetOut(saved); }
            return output.ToString();
        }

        // Main's parsing steps, in its order: -i, the command word, then the command's switches.
        static string Parse(out bool ok, params string[] args)
        {
            object result;
            string output = Captured(() =>
            {
                // GetShowID runs first so -i is taken out before the switches are read, and
                // GetCommand's result is handed to GetSwitches.
                Call("GetShowID", new object[] { args });
                return Call("GetSwitches", Call("GetCommand", new object[] { args }), args);
            }, out result);
            ok = (bool)result;
            return output;
        }

        [Fact]
        public void SwitchesTakeGluedOrSeparateValuesAndDropTheProfileExtension()
        {
            bool ok;
            Parse(out ok, "accept", "-s127.0.0.1", "-o", "31450", "-ufred", "-p", "pw", "-dbcp", "Invoices.DBCP", "-d12");
            Assert.True(ok);
            Assert.Equal("127.0.0.1", Field("m_servername"));
            Assert.Equal(31450, Field("m_nserverport"));
            Assert.Equal("fred", Field("m_username"));
            Assert.Equal("Invoices", Field("m_dbcpname"));
            Assert.Equal(12, Field("m_ndocid"));

            // A sid stands in for the user name and password; -i is taken out before the switches.
            Assert.Equal("", Parse(out ok, "-i", "DEPOSIT", "-s", "h", "-o", "1", "-sid", "S1", "-doc", "@a.tif", "-y", "tif", "-dbcp", "P"));
            Assert.True(ok);
            Assert.Equal("S1", Field("m_sid"));
        }

        [Fact]
        public void SessionSwitchesAreCaseSensitiveAndTheRestIgnoreCase()
        {
            bool ok;
            // -S in upper case is not read as the server switch, so the server name counts as
            // missing.
            Assert.Contains("Missing server name", Parse(out ok, "QUERY", "-S", "h", "-o", "1", "-u", "u", "-p", "p", "-dbcp", "P"));
            Assert.False(ok);
            // -DBCP is still read as the profile, but -D is not the document switch, so the
            // document id counts as missing.
            Assert.Contains("Missing document ID", Parse(out ok, "REPROCESS", "-s", "h", "-o", "1", "-u", "u", "-p", "p", "-DBCP", "P", "-D", "5"));
            Assert.Equal("P", Field("m_dbcpname"));
            // The command word and the other switches match in any case.
            Parse(out ok, "Query", "-s", "h", "-o", "1", "-u", "u", "-p", "p", "-DbCp", "P", "-QRYOUT", "all", "-ApplyLocale", "true");
            Assert.True(ok);
            Assert.Equal("all", Field("m_qryouttype"));
            Assert.True((bool)Field("m_bapplylocale"));
            // A port that is not a number is refused.
            Assert.Contains("Illegal port specification.", Parse(out ok, "DELETE", "-s", "h", "-o", "x", "-u", "u", "-p", "p", "-dbcp", "P", "-d", "1"));
            Assert.Contains("Missing password", Parse(out ok, "VALIDATE", "-s", "h", "-o", "1", "-u", "u", "-dbcp", "P", "-d", "1"));
        }

        [Fact]
        public void DbLoginTagNamesTheEnvironmentAndMovesServerSwitchesToDbLogin()
        {
            bool ok;
            // Test:caputil splits at the colon into environment Test and tag caputil, and -s and
            // -o fill the DbLogin server and port.
            Parse(out ok, "QUERY", "-l", "Test:caputil", "-s", "127.0.0.1", "-o", "32001", "-u", "u", "-p", "p", "-dbcp", "P");
            Assert.True(ok);
            Assert.Equal("Test", Field("m_environment"));
            Assert.Equal("caputil", Field("m_dblitag"));
            Assert.Equal("127.0.0.1", Field("m_dbliserver"));
            Assert.Equal("32001", Field("m_dbliport"));
            // Without a colon, the environment is Live.
            Parse(out ok, "QUERY", "-l", "caputil", "-u", "u", "-p", "p", "-dbcp", "P");
            Assert.Equal("Live", Field("m_environment"));
            // An empty tag after the colon is refused.
            Assert.Contains("Invalid syntax for dblogin tag Test:", Parse(out ok, "QUERY", "-l", "Test:", "-u", "u", "-p", "p", "-dbcp", "P"));
            Assert.False(ok);
        }
    }
}
