/*
 * Drives the export window's code through reflection. Call and Field reach frmDocumentList's
 * private methods and fields, Files lays out batch folders of .dl, .sl, .pl and .tag text files
 * under a fresh temp folder, and each test then runs the steps the window itself runs. The static
 * constructor points MessageFactory's resource manager at the en-GB language assembly, so asserted
 * texts such as "Invalid server port." come from there. The export test writes registry values and
 * hosts a WCF server on a free loopback port. xUnit runs tests that share the "Registry"
 * collection one after another, not in parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using DbCapCommon;
using DbCapExport;
using Infragistics.Win.UltraWinGrid;
using Microsoft.Win32;
using Xunit;

/// <summary>
/// DbCapExport (006): the export window's jobs through frmDocumentList's own code. Messages come
/// from the language assembly built beside the program, as MessageFactory loads it there.
/// </summary>
[Collection("Registry")]
public class DbCapExportTests
{
    /// <summary>
    /// Covers every member kind, so one flag set finds private and public, instance and static
    /// members; GetField with it also finds the static resourceManager field.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
    /// <summary>
    /// A quoted header line, then one page line naming pg1.tif; most .dl files reuse it, while doc2
    /// in the export test writes its own naming pg2.tif.
    /// </summary>
    private const string PageList = "\"header\"\npg1.tif,0,,\n";

    /// <summary>
    /// Runs once, before the class is first used, so every form the tests create sees the replaced
    /// resource manager.
    /// </summary>
    static DbCapExportTests()
    {
        string dll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "DbCapExport", "en-GB", "DbCapExport.Language.resources.dll");
        // The field is static, so SetValue takes a null target; LoadFile needs an absolute path,
        // hence GetFullPath to resolve the "..".
        typeof(ZALBEREN.Globalization.MessageFactory).GetField("resourceManager", Any).SetValue(null,
            new ResourceManager("DbCapExport.Language.Messages.en-GB", Assembly.LoadFile(Path.GetFullPath(dll))));
    }

    private static object Call(object form, string name, params object[] args)
    {
        // Takes the first method whose name and parameter count match, so same-count overloads are
        // not told apart; Invoke copies ref and out results back into args, which later asserts
        // read.
        MethodInfo method = typeof(frmDocumentList).GetMethods(Any).First(m => m.Name == name && m.GetParameters().Length == args.Length);
        return method.Invoke(form, args);
    }

    private static object Field(object form, string name, object value = null)
    {
        FieldInfo field = typeof(frmDocumentList).GetField(name, Any);
        // A null value means read only, so this helper cannot set a field to null.
        if (value != null)
            field.SetValue(form, value);
        return field.GetValue(form);
    }

    private static string Files(string root, params string[] nameAndText)
    {
        // Arguments come in pairs of relative path and content, e.g. "b1/doc1.dl" then its text;
        // each file's parent folder is created first.
        for (int i = 0; i < nameAndText.Length; i += 2)
        {
            string path = Path.Combine(root, nameAndText[i]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, nameAndText[i + 1]);
        }
        return root;
    }

    private static string CommandLine(Process process)
    {
        // /proc/<pid>/cmdline exists only on Linux-like systems and separates arguments with NUL
        // characters, which is why the last test splits on '\0'.
        try { return File.ReadAllText("/proc/" + process.Id + "/cmdline"); }
        catch (IOException) { return ""; } // the process has ended since it was listed
    }

    private static string NewDir()
    {
        // The "N" format gives 32 hex digits without hyphens, so each test gets its own folder.
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dbcapexport" + Guid.NewGuid().ToString("N"))).FullName;
    }

    [Fact]
    public void PropertiesSwapTheDepositAndPostDepositFolders()
    {
        // Real folders are created, then removed at the end.
        string deposit = NewDir(), postdeposit = NewDir();
        using (var form = new frmProperties { ExportDir = deposit, ExportedDir = postdeposit })
        {
            typeof(frmProperties).GetMethod("frmProperties_Shown", Any).Invoke(form, new object[] { form, EventArgs.Empty });
            ((Control)typeof(frmProperties).GetField("txtExport", Any).GetValue(form)).Text = postdeposit;
            ((Control)typeof(frmProperties).GetField("txtExported", Any).GetValue(form)).Text = deposit;
            // OK must take the text boxes' values, set after Shown filled them, back into
            // ExportDir and ExportedDir, here swapped.
            typeof(frmProperties).GetMethod("btnOK_Click", Any).Invoke(form, new object[] { form, EventArgs.Empty });
            Assert.Equal(new[] { postdeposit, deposit }, new[] { form.ExportDir, form.ExportedDir });
        }
        Directory.Delete(deposit);
        Directory.Delete(postdeposit);
    }

    [Fact]
    public void BatchesListTheDocumentsWithAReadableServerFile()
    {
        // b1 holds two good documents and b2 one; "bad" has doc4 without a .sl and doc5 whose port
        // line is not a number; "empty" has none, and neither of the last two becomes a batch.
        string root = Files(NewDir(),
            "b1/doc1.dl", PageList, "b1/doc1.sl", "127.0.0.1\n31450\n", "b1/doc1.tag", "Invoices\nInvoiceNo:42\nNote:a:b\nno colon\n:unnamed\n",
            "b1/doc2.dl", PageList, "b1/doc2.sl", "srv2\n31451\n", "b1/doc2.pl", "scan1\nprof1\n", "b1/pg1.tif", "page",
            "b2/doc3.dl", PageList, "b2/doc3.sl", "127.0.0.1\n31450\n",
            "bad/doc4.dl", PageList,
            "bad/doc5.dl", PageList, "bad/doc5.sl", "srv\nport\n");
        Directory.CreateDirectory(Path.Combine(root, "empty"));
        using (frmDocumentList form = new frmDocumentList(new string[0]))
        {
            Field(form, "m_exportdir", root + @"\");
            Call(form, "LoadAvailableBatches");

            // Sorted by name because the order in which folders are listed is not fixed.
            List<Batch> batches = ((List<Batch>)Field(form, "m_batches")).OrderBy(b => b.Name).ToList();
            Assert.Equal(new[] { "b1", "b2" }, batches.Select(b => b.Name));
            Document[] docs = batches[0].Documents.OrderBy(d => d.Name).ToArray();
            Assert.Equal(new[] { "doc1", "doc2" }, docs.Select(d => d.Name));
            // No .pl: the "dbcapture" profile, scanned under the tag set's name; tags split at the first colon.
            Assert.Equal(new object[] { "127.0.0.1", 31450, "dbcapture", "Invoices" }, new object[] { docs[0].ServerName, docs[0].Port, docs[0].DbcProfile, docs[0].ScanProfile });
            // "no colon" has no separator and ":unnamed" an empty name, so neither becomes a tag,
            // while "Note:a:b" keeps "a:b" as its value.
            Assert.Equal(new[] { "InvoiceNo=42", "Note=a:b" }, docs[0].Tags.Tags.Select(t => t.Name + "=" + t.Value));
            // With a .pl file, its first line "scan1" becomes ScanProfile and its second "prof1"
            // DbcProfile.
            Assert.Equal(new object[] { "srv2", 31451, "prof1", "scan1" }, new object[] { docs[1].ServerName, docs[1].Port, docs[1].DbcProfile, docs[1].ScanProfile });

            // A document whose .sl is missing or holds no port number is left out, with the reason.
            object[] args = { "doc5", Path.Combine(root, "bad"), new Document(), "" };
            // The error text is the fourth parameter; Invoke writes it back into args[3].
            Assert.False((bool)Call(form, "LoadDocument", args));
            // "\r\n" separates the file path from the reason.
            Assert.EndsWith("doc5.sl\r\nInvalid server port.", (string)args[3]);
            args = new object[] { "doc4", Path.Combine(root, "bad"), new Document(), "" };
            Assert.False((bool)Call(form, "LoadDocument", args));
            Assert.Contains("Cannot obtain the server location", (string)args[3]);
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void DocumentsAreExportedFromBehindTheLicenceCheckAndTheBatchArchived()
    {
        // queue is the server's file queue, export holds the batches, exported receives the
        // archived batch.
        string root = NewDir(), err = "", queue = Path.Combine(root, "queue"), export = Path.Combine(root, "export"), exported = Path.Combine(root, "exported");
        const string Server = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default", Client = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture\Settings",
            Settings = @"HKEY_CURRENT_USER\Software\ElviRa\DbCaptureExport\Settings";
        // Port 0 lets the system choose a free port; the listener stops at once so the WCF host
        // can bind that port.
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The server DbCapComms runs (file-based queue, profile INV), and what DbLogin answers for the user.
        Directory.CreateDirectory(queue);
        Directory.CreateDirectory(Path.Combine(root, "profiles"));
        // The file name INV matches ProfilesAllowed and the second line of each .pl.
        new Profile { DisplayName = "Invoices" }.Write(Path.Combine(root, "profiles", "INV.dbcp"), ref err);
        // Values for the hosted server: queue and profile folders, with UseDatabase and
        // CheckBackProcessor set to "0".
        Registry.SetValue(Server, "QueueDir", queue);
        Registry.SetValue(Server, "ProfileDir", Path.Combine(root, "profiles"));
        Registry.SetValue(Server, "UseDatabase", "0");
        Registry.SetValue(Server, "CheckBackProcessor", "0");
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbLogin\Fields", "ProfilesAllowed", "INV");
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbLogin\Fields", "AccessLevel", "Level4");
        // Host and port on separate lines, so every document points at the server started below.
        string sl = "127.0.0.1\n" + port + "\n";
        Files(export, "b1/doc1.dl", PageList, "b1/doc1.sl", sl, "b1/doc1.pl", "Scan1\nINV\n", "b1/doc2.dl", "\"header\"\npg2.tif,0,,\n", "b1/doc2.sl", sl, "b1/doc2.pl", "Scan1\nINV\n", "b1/pg1.tif", "page1", "b1/pg2.tif", "page2");
        ServiceHost host = null;
        // err is the assert message if hosting fails; host comes back by ref and is closed in the
        // finally block.
        Assert.True(DbCaptureLib.wcfServerService.ServerWcf("127.0.0.1", port, ref host, ref err), err);
        using (frmDocumentList form = new frmDocumentList(new string[0]))
        {
            try
            {
                Field(form, "m_exportdir", export + @"\");
                Field(form, "m_exporteddir", exported + @"\");
                Call(form, "LoadAvailableBatches");
                Batch batch = ((List<Batch>)Field(form, "m_batches")).Single();
                Document doc1 = batch.Documents.Single(d => d.Name == "doc1"), doc2 = batch.Documents.Single(d => d.Name == "doc2");

                // As Process runs it: the engine stand-in's licence check refuses, nothing is deposited.
                Call(form, "ProcessDocument", doc1, "b1");
                Assert.False(doc1.ConnectionOK);
                // The refusal is written to doc1.LOG beside doc1.dl.
                Assert.Contains("LicenseValidation: Not licensed", File.ReadAllText(Path.Combine(export, "b1", "doc1.LOG")));
                Call(form, "CloseSessions");

                // Past the check: the session connected, initialised and logged on (DbLogin SID) as
                // GetServerConnection does; then doc1 is copied into the queue folder, doc2 uploaded.
                var dblogin = (DbLoginLib.Session)Field(form, "m_dblilogon");
                // The numeric arguments are passed as they stand; err is shown if connecting or
                // granting fails.
                Assert.True(dblogin.Connect("127.0.0.1", "32000", 513u, 1073742080u, ref err) && dblogin.GrantSession("clerk", "", null, true, ref err), err);
                // After the call, connect[2] holds the WCF client, [3] the session, [4] the file
                // transfer object, and [5] an int passed on to EngineInit.
                object[] connect = { "127.0.0.1", port, null, null, null, 0 };
                Assert.True((bool)Call(form, "Connect", connect));
                object[] init = { connect[3], "127.0.0.1", port, connect[5] };
                Assert.True((bool)Call(form, "EngineInit", init) && (bool)Call(form, "SetLogonToken", connect[3]));
                // FindConnection looks connections up by server name and port, as in the check
                // further down.
                Field(form, "m_connections", new Connections { new Connection { ServerName = "127.0.0.1", Port = port, WCFConnection = (wcfClientService)connect[2], Session = connect[3], FileTransfer = connect[4] } });
                // Clears the flags left by the refused attempt, so doc1 is processed from the
                // start again.
                doc1.DbcDepositAttempted = doc1.ConnectionOK = false;
                Call(form, "ProcessDocument", doc1, "b1");
                // Set only around doc2's call and deleted afterwards, so doc1's result and later
                // runs see no such value.
                Registry.SetValue(Client, "ForceUpload", "1");
                Call(form, "ProcessDocument", doc2, "b1");
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\ElviRa\DbCapture\Settings", true).DeleteValue("ForceUpload");
                // The document's log is the assert message, shown if it stays incomplete.
                Assert.False(doc1.Incomplete(), File.ReadAllText(Path.Combine(export, "b1", "doc1.LOG")));
                Assert.False(doc2.Incomplete(), File.ReadAllText(Path.Combine(export, "b1", "doc2.LOG")));
                // Folders are named by number and sorted as integers, so "9" comes before "10";
                // doc1 was deposited first, so its id comes first.
                string[] ids = Directory.GetDirectories(queue).Select(Path.GetFileName).OrderBy(i => int.Parse(i)).ToArray();
                Assert.Equal(2, ids.Length);
                Assert.Equal("page1", File.ReadAllText(Path.Combine(queue, ids[0], "pg1.tif")));
                Assert.Equal("page2", File.ReadAllText(Path.Combine(queue, ids[1], "pg2.tif")));
                // Each queue folder holds files named after its id, e.g. 7/7.dl and 7/7.id.
                Assert.True(ids.All(i => File.Exists(Path.Combine(queue, i, i + ".dl")) && File.Exists(Path.Combine(queue, i, i + ".id"))));

                // A change of environment closes the sessions and reloads the list (a new batch b2);
                // the closed session leaves the cache, so GetSession connects anew for its document.
                Files(export, "b2/doc3.dl", PageList, "b2/doc3.sl", sl);
                // The user settings key gets the same folders, so the reload after
                // ChangeEnvironment still looks in export.
                Registry.SetValue(Settings, "exportdir", export);
                Registry.SetValue(Settings, "exporteddir", exported);
                Call(form, "ChangeEnvironment", "Test");
                Assert.Equal("doc3", ((List<Batch>)Field(form, "m_batches")).Single().Documents.Single().Name);
                // Null means the connection added above was dropped when the sessions closed.
                Assert.Null(((Connections)Field(form, "m_connections")).FindConnection("127.0.0.1", port));

                // The batch is archived to the exported folder with the documents' logs, as DoWork ends it.
                Assert.True((bool)Call(form, "PurgeBatchFolder", exported + @"\b1", batch));
                Assert.False(Directory.Exists(Path.Combine(export, "b1")));
                // Ordinal order puts "doc1.LOG" before "doc1.dl", because 'L' (76) sorts before
                // 'd' (100).
                Assert.Equal(new[] { "doc1.LOG", "doc1.dl", "doc1.pl", "doc1.sl", "doc2.LOG", "doc2.dl", "doc2.pl", "doc2.sl", "pg1.tif", "pg2.tif" },
                    Directory.GetFiles(Path.Combine(exported, "b1")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));
            }
            finally
            {
                // Runs even when an assert fails, so sessions and the WCF host do not outlive the
                // test.
                Call(form, "CloseSessions");
                host.Close();
            }
        }
        Directory.Delete(root, true);
    }

    [Fact]
    public void DoubleClickOnAFailedRowOpensItsLogInTheNotepadStandIn()
    {
        // The document's log already exists; the document is marked below as attempted, so its row
        // shows as failed.
        string root = Files(NewDir(), "b1/doc1.dl", PageList, "b1/doc1.sl", "127.0.0.1\n31450\n", "b1/doc1.LOG", "Cannot connect");
        // The notepad folder beside the output folder is put first on PATH, so a launch of notepad
        // finds the one there.
        string path = Environment.GetEnvironmentVariable("PATH"), notepad = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "notepad"));
        // Process ids taken now, so that only a process started later can match.
        int[] before = Process.GetProcesses().Select(p => p.Id).ToArray();
        using (frmDocumentList form = new frmDocumentList(new string[0]))
        {
            try
            {
                Environment.SetEnvironmentVariable("PATH", notepad + Path.PathSeparator + path);
                Field(form, "m_exportdir", root + @"\");
                Call(form, "LoadAvailableBatches");
                ((List<Batch>)Field(form, "m_batches")).Single().Documents.Single().DbcDepositAttempted = true; // failed: "No server connection"
                UltraGrid grid = (UltraGrid)Field(form, "gridDocList");
                // A grid that is never shown gets no BindingContext from a parent, so one is set
                // for UpdateDocuments' data binding to produce rows.
                grid.BindingContext = new BindingContext();
                Call(form, "UpdateDocuments");
                Call(form, "gridDocList_DoubleClickRow", grid, new DoubleClickRowEventArgs(grid.Rows.Single()));
            }
            finally
            {
                // PATH is restored even if the double-click throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }
        // The process started runs the stand-in's window on the row's log.
        Process started = null;
        // Checks up to 50 times, 100 ms apart (about 5 seconds), for a new process whose command
        // line mentions NotepadWindow.exe.
        for (int tries = 0; started == null && tries < 50; tries++, Thread.Sleep(100))
            started = Process.GetProcesses().FirstOrDefault(p => !before.Contains(p.Id) && CommandLine(p).Contains("NotepadWindow.exe"));
        // The NUL-separated command line, split into arguments, must contain the row's full log
        // path.
        Assert.Contains(Path.Combine(root, "b1", "doc1.LOG"), CommandLine(started).Split('\0'));
        // The process does not end by itself, so it is killed before its folder is deleted.
        started.Kill();
        Directory.Delete(root, true);
    }
}
