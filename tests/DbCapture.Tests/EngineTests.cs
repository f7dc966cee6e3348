/*
 * Drives ClientInteractive sessions against a document 101 that the constructor sets up in a
 * temporary profile and queue folder. The registry values point the session at those folders and
 * turn database use off. Every test opens a session through COMAvailable, EngineInit and fileLogon
 * in that order. The tests then act on the document and check the result by rereading its .id file
 * from disk. Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbCapCommon;
using DbCaptureLib;
using Microsoft.Win32;
using Xunit;

// ClientInteractive sessions through the background processor it creates (the DbCaptureCom stand-in),
// on a file-based queue and profile folder made here.
[Collection("Registry")]
public class EngineTests : IDisposable
{
    /// <summary>
    /// The session reads these registry values. The shared "Registry" collection stops test classes
    /// that write them from running in parallel.
    /// </summary>
    private const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default";
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "engine_" + Guid.NewGuid().ToString("N"));

    public EngineTests()
    {
        string err = "";
        Directory.CreateDirectory(Path.Combine(m_dir, "profiles"));
        Directory.CreateDirectory(Path.Combine(m_dir, "queue", "101"));
        Profile profile = new Profile { DisplayName = "Invoices" };
        profile.Fields.Add(new Field { Name = "Total", DefaultValue = "0.00" });
        profile.Fields.Add(new Field { Name = "Ref" });
        profile.Write(Path.Combine(m_dir, "profiles", "INV.dbcp"), ref err);
        // The entry names the INV profile written just above and claims one page.
        new QueueEntry { DocId = "101", DbCaptureProfile = "INV", ScannerProfile = "Scan1", PageCount = 1, DateScanned = DateTime.Now }
            .Write(EntryFile, ref err);
        File.WriteAllLines(Path.Combine(m_dir, "queue", "101", "101.dl"), new[] { "\"dbcapture\"", "\"pg1.tif\",0,\"pg2.tif\",0" });
        Registry.SetValue(Key, "QueueDir", Path.Combine(m_dir, "queue"));
        Registry.SetValue(Key, "ProfileDir", Path.Combine(m_dir, "profiles"));
        // Database use and the back-processor check are both set to "0".
        Registry.SetValue(Key, "UseDatabase", "0");
        Registry.SetValue(Key, "CheckBackProcessor", "0");
    }

    public void Dispose() { Directory.Delete(m_dir, true); }

    private string EntryFile { get { return Path.Combine(m_dir, "queue", "101", "101.id"); } }

    /// <summary>
    /// The entry is reread from disk so assertions see what the session wrote.
    /// </summary>
    private QueueEntry Entry()
    {
        string err = "";
        QueueEntry qe = new QueueEntry();
        Assert.True(qe.Read(EntryFile, ref err), err);
        return qe;
    }

    private static ClientInteractive Session()
    {
        ClientInteractive session = new ClientInteractive();
        string err = "";
        int perms = 32767;
        Assert.True(session.COMAvailable(ref err), session.GetLastErrorMessage());
        Assert.True(session.EngineInit(100, false, "127.0.0.1", 0, ref err), err);
        // fileLogon returns non-zero on success; perms is passed by reference.
        Assert.NotEqual(0, session.fileLogon("clerk", "pw", ref perms, ref err));
        return session;
    }

    [Fact]
    public void DocumentSession_OpensSetsATagClosesAndAccepts()
    {
        ClientInteractive session = Session();
        string profilename = "", rejectmsg = "", err = "";
        List<string[]> pages = null;
        string[] profile = null;

        Assert.True(session.OpenDocument(101, ref profilename, ref pages, ref profile, "", ref rejectmsg, ref err), err);
        Assert.Equal("INV", profilename);
        DbCapRemote.DocumentDef doc = session.GetDocument();
        // Tags follow the order the fields were added: 0 is Total with default 0.00, and 1 is Ref.
        Assert.Contains("0.00", doc.TagGetData(0));
        doc.TagSetValue(1, "A-17");
        Assert.Contains("A-17", doc.TagGetData(1));
        // Dot matrix on: the template's extract type is the one DbCapOCRServer reads as dot matrix (above 0).
        Assert.True(doc.SetDotMatrix(true, ref err), err);
        Assert.Equal(1, doc.GetTemplateRemote().ExtractType);
        Assert.True(session.CloseDocument(ref err), err);
        Assert.Null(session.GetDocument());

        Assert.True(session.AcceptDocument(101, 0, ref err), err);
        QueueEntry qe = Entry();
        // Accepting sets DBCState to 3 and the manual-accept flag, and leaves the profile as it
        // was.
        Assert.Equal(new object[] { 3, true, "INV" }, new object[] { qe.DBCState, qe.ManuallyAccepted, qe.DbCaptureProfile });
        session.CloseSession();
        // Once the session is closed, COM reports itself unavailable.
        Assert.False(session.COMAvailable(ref err));
    }

    [Fact]
    public void QueueActions_HoldReinstateDelete_ShowInTheEntryFileAndTheQueueView()
    {
        ClientInteractive session = Session();
        string err = "", msg = "";
        Array queue = null, documents = null, profiles = null;

        Assert.True(session.OnHoldDocumentSet(101, 0, "no order number", ref err), err);
        Assert.True(Entry().Reject);
        session.GetRejectMessage(101, ref msg, ref err);
        Assert.Equal("no order number", msg);
        Assert.True(session.GetQueue(ref queue, ref documents, ref profiles, ref err), err);
        // The first line of the queue item is the document id. The documents item joins "0" and
        // the hold message with a newline.
        Assert.Equal(new[] { "101", "0\nno order number", "INV" },
            new[] { ((string)queue.GetValue(0)).Split('\n')[0], documents.GetValue(0), profiles.GetValue(0) });

        Assert.True(session.ReinstateDocument(101, 0, "", ref err), err);
        Assert.False(Entry().Reject);
        int nstatus = 0, dbcstate = 0;
        string strstatus = "";
        Assert.True(session.DeleteDocument(101, "duplicate", ref nstatus, ref strstatus, ref dbcstate, ref err), err);
        // Deleting sets DBCState to -1 and leaves the .id file readable.
        Assert.Equal(-1, Entry().DBCState);
    }

    [Fact]
    public void LicenceValidation_AnswersNotLicensed()
    {
        ClientInteractive session = Session();
        string licence = "x", company = "x", err = "";
        bool linelevel = true, ocr = true, pdf = true;

        Assert.Equal(0, session.LicenceValidation3(ref licence, ref company, ref linelevel, ref ocr, ref pdf, ref err));
        // With no licence, the call returns 0 and resets every ref value to empty or false.
        Assert.Equal(new object[] { "", "", false, false, false }, new object[] { licence, company, linelevel, ocr, pdf });
        Assert.Equal("", session.LicenseNumber);
    }
}
