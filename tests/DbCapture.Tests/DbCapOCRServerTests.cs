/*
 * Runs DbCapOCRServer two ways: as a separate Mono process refused by a local licence server, and
 * in-process by calling DocProcessor's private steps through reflection on temporary queue
 * folders. The helpers build the pieces those steps read: free ports, fresh folders, multi-page
 * TIFFs and queued .id entries. Process chains the steps and passes each step's ref/out results
 * from one argument array into the next call. The licence state those steps count against is
 * NISLicenseLocalStorage.LicenseData, and each test sets it before processing. The last test sends
 * the exhausted-licence alert through a copy of the shipped Alerts folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using DbCapCommon;
using DbCapOCRServer;
using DbCaptureLib;
using ScanServiceLib;
using V1DocumentList;
using Xunit;

// DbCapOCRServer (007): the refused start as the user runs it, and the OCR steps that the worker runs
// after its licence check and SQL claim (SQL Server cannot be had here), with the FREngine stand-in.
[Collection("Registry")]
public class DbCapOCRServerTests
{
    static int FreePort()
    {
        // Binding to port 0 lets the system choose a free port; the listener is stopped after the
        // port is read so the caller can bind it.
        var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return port;
    }

    static string NewDir()
    {
        // The trailing slash lets callers append file and folder names directly; eight hex
        // characters of a GUID keep the folders apart.
        string d = Path.Combine(Path.GetTempPath(), "ocr" + Guid.NewGuid().ToString("N").Substring(0, 8)) + "/";
        Directory.CreateDirectory(d); return d;
    }

    // A greyscale TIFF with one uncompressed 64x32 strip per page; page n has n black squares.
    static void WriteTiff(string file, int pages)
    {
        // The IFD size is 2 + 9 * 12 + 4 = 114 bytes: the entry count, nine 12-byte entries and
        // the next-IFD offset. Each page is an IFD followed by 64 * 32 = 2048 pixel bytes, so page
        // 0's IFD is at 8 and page 1's is at 8 + 114 + 2048 = 2170.
        const int w = 64, h = 32, ifd = 2 + 9 * 12 + 4;
        var o = new BinaryWriter(File.Create(file));
        // The header is followed by the offset 8, where the first IFD starts.
        o.Write(new byte[] { 73, 73, 42, 0 }); o.Write(8);
        for (int p = 0, at = 8; p < pages; p++, at += ifd + w * h)
        {
            o.Write((short)9);
            // Each entry is 2 + 2 + 4 + 4 = 12 bytes: a tag, a type, a count of 1 and the value.
            // The strip offset is at + ifd because the pixels follow the IFD immediately.
            foreach (var t in new[] { new[] { 256, 3, w }, new[] { 257, 3, h }, new[] { 258, 3, 8 }, new[] { 259, 3, 1 }, new[] { 262, 3, 1 },
                new[] { 273, 4, at + ifd }, new[] { 277, 3, 1 }, new[] { 278, 3, h }, new[] { 279, 4, w * h } })
            { o.Write((short)t[0]); o.Write((short)t[1]); o.Write(1); o.Write(t[2]); }
            // Each page links to the next page's IFD, and the last page writes 0 to end the chain.
            o.Write(p == pages - 1 ? 0 : at + ifd + w * h);
            // Row y and column x are black when y < 8, x % 16 < 8 and x / 16 <= p. For page index
            // 1 that gives 8x8 squares at x 0-7 and 16-23. A 64-pixel width allows at most four
            // squares.
            for (int y = 0; y < h; y++) for (int x = 0; x < w; x++) o.Write((byte)(y < 8 && x % 16 < 8 && x / 16 <= p ? 0 : 255));
        }
        o.Close();
    }

    // A queued document <queue>\<id>\ with its .id (deposit type 3 TIF, 2 PDF) and deposited file.
    static QueueEntry Queue(string queue, string id, int deposittype, Action<string> deposit)
    {
        Directory.CreateDirectory(queue + id);
        var qeo = new QueueEntry { DocId = id, ScannerProfile = "Scanner", DbCaptureProfile = "DbCapture", DepositType = deposittype, OcrRequest = 1 };
        string err = "";
        Assert.True(qeo.Write(queue + id + "/" + id + ".id", ref err), err);
        // The deposited file is named after the id, with .TIF for deposit type 3 and .PDF for any
        // other type.
        deposit(queue + id + "/" + id + (deposittype == 3 ? ".TIF" : ".PDF"));
        return qeo;
    }

    static object Call(DocProcessor p, string name, params object[] args)
    {
        // Overloads are told apart only by parameter count and by whether the first argument fits
        // the first parameter type; a null first argument matches any type. The first match wins.
        MethodInfo m = typeof(DocProcessor).GetMethods(BindingFlags.NonPublic | BindingFlags.Instance).First(x => x.Name == name &&
            x.GetParameters().Length == args.Length && (args[0] == null || x.GetParameters()[0].ParameterType.IsInstanceOfType(args[0])));
        // Invoke writes ref and out results back into args. Callers that pass their own object[]
        // therefore read those results from the same array afterwards.
        return m.Invoke(p, args);
    }

    // ProcessDocument's steps after the claim: settings, unpack, page list, page choice, OCR, .id.
    static string Process(DocProcessor p, FREngine.IEngine engine, QueueEntry qeo)
    {
        // Each array's slots follow the method's parameters. The nulls and empty strings are
        // filled by ref/out, and later calls take a[1], a[2], d[2], e[2] and e[3] from earlier
        // ones.
        object[] a = { qeo, null, null, "" };
        Call(p, "GetLaserOCRSettings", a);
        var profile = new Profile { Name = "DbCapture" };
        object[] d = { qeo, profile, null };
        Call(p, "GetDocumentData", d);
        object[] u = { engine, qeo, d[2], a[1], a[2], "" };
        // A failed unpack returns the error text left in the last slot. A null return from Process
        // means every step succeeded.
        if (!(bool)Call(p, "UnpackImages", u)) return (string)u[5];
        qeo.Unpacked = true;
        string err = "";
        var dl = new DListBase(); var dm = new DListBase();
        // The page list must exist in the document's queue folder once unpacking has succeeded.
        Assert.True(dl.LoadPages(p.QueueDir + qeo.DocId + "/" + qeo.DocId + ".dl", ref err), err);
        object[] e = { profile, null, dl, dm, false };
        Call(p, "DeduceImagesthatRequireOCR", e);
        object[] o = { engine, qeo, profile, null, d[2], e[2], e[3], a[1], a[2], new ABFRProperties(), "" };
        if (!(bool)Call(p, "OCRPages", o)) return (string)o[10];
        Call(p, "ApplyOCRSuccessAndUnlock", qeo, 1);
        return null;
    }

    static DocProcessor Processor(string queue)
    {
        // Each processor gets fresh profile and template folders. Its connection string names
        // loopback port 1 with a one-second connect timeout.
        return new DocProcessor("test") { QueueDir = queue, ProfileDir = NewDir(), TemplateDir = NewDir(), DatabaseConnection = "Data Source=127.0.0.1,1;Connect Timeout=1" };
    }

    [Fact]
    public void StartIsRefusedByTheLicenceServer()
    {
        // The built server folder is copied into a fresh run folder, so the rewritten config does
        // not touch the build output.
        string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "DbCapOCRServer")), run = NewDir(), dirs = NewDir();
        foreach (string f in Directory.GetFiles(bin)) File.Copy(f, run + Path.GetFileName(f));
        foreach (string d in new[] { "queue", "profiles", "templates" }) Directory.CreateDirectory(dirs + d);
        File.WriteAllText(dirs + "profiles/DbCapture.dbcp", "");
        int port = FreePort();
        // The config is rewritten so the server uses the temporary folders and this test's licence
        // server port.
        File.WriteAllText(run + "DbCapOCRServer.exe.config", File.ReadAllText(bin + "/DbCapOCRServer.exe.config")
            .Replace("/srv/dbcap/", dirs).Replace("127.0.0.1:31460", "127.0.0.1:" + port));
        HttpListener nis = NISLicenseServer.Program.Start(port);
        try
        {
            var si = new ProcessStartInfo("mono", "DbCapOCRServer.exe -debug") { WorkingDirectory = run, UseShellExecute = false, RedirectStandardOutput = true };
            // MONO_IOMAP=all lets Mono resolve paths whatever their case or slash direction.
            si.EnvironmentVariables["MONO_IOMAP"] = "all";
            var proc = System.Diagnostics.Process.Start(si);
            // Reading all output before WaitForExit keeps the child from blocking on a full output
            // pipe.
            string output = proc.StandardOutput.ReadToEnd();
            Assert.True(proc.WaitForExit(60000));
            Assert.Contains("403: Licence refused", output);
            Assert.Contains("Error retrieving license", output);
            Assert.DoesNotContain("Starting FR Instance", output);
        }
        finally { nis.Close(); }
    }

    [Fact]
    public void QueuedDocumentsAreUnpackedAndOcrdOrRejected()
    {
        string queue = NewDir();
        DocProcessor p = Processor(queue);
        FREngine.IEngine engine = new FREngine.OutprocLoaderClass().GetEngineObjectEx("", "", "", false, "", "");
        NISLicenseLocalStorage.LicenseData = new NISLicenseDetails { countValueWithTopup = 100 };

        // The scanner profile asks for JPEG pages and its laser properties for a quarter turn.
        File.WriteAllText(p.ProfileDir + "Scanner.dbcs", "UnpackedFormat=2\nLaserPropertiesName=laser.abfr\n");
        File.WriteAllText(p.ProfileDir + "laser.abfr", "[Unpack]\nUnpackPIRotation=1\n");
        QueueEntry qeo = Queue(queue, "101", 3, f => WriteTiff(f, 2));
        Assert.Null(Process(p, engine, qeo));
        foreach (string f in new[] { "pg1.jpg", "pg2.jpg", "pg1.OCR", "pg2.OCR" }) Assert.True(File.Exists(queue + "101/" + f), f);
        // The 64x32 page comes back 32 wide and 64 high after the quarter turn.
        using (var page = System.Drawing.Image.FromFile(queue + "101/pg2.jpg")) Assert.Equal(new[] { 32, 64 }, new[] { page.Width, page.Height });
        var read = new QueueEntry(); string err = "";
        Assert.True(read.Read(queue + "101/101.id", ref err), err);
        // After success the page count is 2, the capture state is 1 and the OCR request has gone
        // from 1 to 0. Two units are used, one per page.
        Assert.Equal(new[] { 2, 1, 0 }, new[] { read.PageCount, read.CaptureState, read.OcrRequest });
        Assert.Equal(2, NISLicenseLocalStorage.LicenseData.usedCount);

        // A trailer naming /Encrypt is enough for unpacking to reject the file as password
        // protected.
        qeo = Queue(queue, "102", 2, f => File.WriteAllText(f, "%PDF-1.4\ntrailer << /Encrypt 5 0 R >>\n%%EOF\n"));
        string msg = Process(p, engine, qeo);
        Assert.Equal("Failed to unpack - Password protected PDF.", msg);
        // The .reject file receives a version line and then the message, and error.log receives
        // the message as well.
        Call(p, "ApplyErrorStateAndUnlock", "102", msg, msg);
        Assert.Equal(new[] { "ver0.946", msg }, File.ReadAllLines(queue + "102/102.reject"));
        Assert.Contains(msg, File.ReadAllText(queue + "102/error.log"));
    }

    [Fact]
    public void LicenceUnitsAreCountedAndExhaustionStopsOcr()
    {
        string queue = NewDir();
        DocProcessor p = Processor(queue);
        FREngine.IEngine engine = new FREngine.OutprocLoaderClass().GetEngineObjectEx("", "", "", false, "", "");
        HttpListener nis = NISLicenseServer.Program.Start(31461); // the test App.config's IntegrationServerUrl
        try
        {
            // Per document (countType 1): one unit, the pages kept apart.
            NISLicenseLocalStorage.LicenseData = new NISLicenseDetails { countType = 1, countValueWithTopup = 5, usedCount = 3 };
            Assert.Null(Process(p, engine, Queue(queue, "201", 3, f => WriteTiff(f, 2))));
            // Worked example: under count type 1 the two-page document adds one unit (3 to 4),
            // makes one licence-server call and records 2 pages for the document.
            Assert.Equal(new[] { 4, 1, 2 }, new[] { NISLicenseLocalStorage.LicenseData.usedCount, NISLicenseLocalStorage.LicenseData.nisCallCount, NISLicenseLocalStorage.LicenseData.usedPageCountForDoc });

            // Exhausted: the licence server is asked, refuses, and the page is not OCR'd.
            NISLicenseLocalStorage.LicenseData = new NISLicenseDetails { countValueWithTopup = 10, usedCount = 10 };
            // With 10 of 10 used, OCRPages returns the exhaustion text, no .OCR file is written
            // and the count stays at 10.
            Assert.Equal("OCR Failed: Your license is exhausted.", Process(p, engine, Queue(queue, "202", 3, f => WriteTiff(f, 2))));
            Assert.False(File.Exists(queue + "202/pg1.OCR"));
            Assert.Equal(10, NISLicenseLocalStorage.LicenseData.usedCount);

            // Grace used up while the server answers: back on the licence's own count, 300 used before grace.
            NISLicenseLocalStorage.LicenseData = new NISLicenseDetails { isUnderGrace = true, countValueWithTopup = 50, usedCount = 50, countWithTopUpBeforeGrace = 1000, usedCountBeforeGrace = 300 };
            Assert.Null(Process(p, engine, Queue(queue, "203", 3, f => WriteTiff(f, 2))));
            // The count returns to the pre-grace 1000. The 352 used matches 300 before grace, plus
            // 50 under grace, plus this document's 2 pages.
            Assert.Equal(new[] { 1000, 352 }, new[] { NISLicenseLocalStorage.LicenseData.countValueWithTopup, NISLicenseLocalStorage.LicenseData.usedCount });
        }
        finally { nis.Close(); }
    }

    [Fact]
    public void ExhaustedLicenceIsMailedThroughDbMailSend()
    {
        // The alerter finds Alerts beside the running program (here the test host): it is pointed at a
        // copy of bin/DbCapOCRServer/Alerts, as shipped, instead.
        string shipped = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "DbCapOCRServer", "Alerts")), alerts = NewDir();
        Directory.CreateDirectory(alerts + "bin");
        foreach (string f in new[] { "Alert.ini", "Alert.distrib", "bin/DbMail.ini", "bin/DbMailSend.exe" }) File.Copy(shipped + "/" + f, alerts + f);
        var alerter = new LicenseAlerter(NewDir());
        // The private path fields are pointed into the copy before ReadConfig, so it reads the
        // copied files. AlertDirectory gets the copy's folder itself.
        foreach (string[] f in new[] { new[] { "AlertDirectory", "" }, new[] { "DbMailDirectory", "bin" }, new[] { "DbMailCommand", "bin/DbMailSend.exe" },
            new[] { "DbMailIniFile", "bin/DbMail.ini" }, new[] { "AlertDistribFile", "Alert.distrib" } })
            typeof(LicenseAlerter).GetField(f[0], BindingFlags.NonPublic | BindingFlags.Instance).SetValue(alerter, alerts + f[1]);
        alerter.ReadConfig();
        // All 100 units are used and the expiry date is a year away.
        NISLicenseLocalStorage.LicenseData = new NISLicenseDetails { countValueWithTopup = 100, usedCount = 100, expirationDate = DateTime.Today.AddYears(1) };
        FREngine.IEngine engine = new FREngine.OutprocLoaderClass().GetEngineObjectEx("", "", "", false, "", "");
        alerter.CheckLicenseState(ref engine, false);
        // Read once DbMailSend has written the whole mail (it ends with the closing boundary).
        string outbox = alerts + "bin/Outbox", mail = "";
        // The loop polls up to 100 times, 100 ms apart, for about ten seconds. Single fails if the
        // outbox holds more than one file.
        for (int i = 0; i < 100 && !mail.EndsWith("--DbMailSend--\r\n"); i++, System.Threading.Thread.Sleep(100))
            mail = Directory.Exists(outbox) && Directory.GetFiles(outbox).Length > 0 ? File.ReadAllText(Directory.GetFiles(outbox).Single()) : "";
        Assert.Contains("Subject: Your OCR License is Exhausted", mail);
        Assert.Contains("To: dbcapture.admin@localhost", mail);
        Assert.Contains("Remaining pages this period: 0", mail);
    }
}
