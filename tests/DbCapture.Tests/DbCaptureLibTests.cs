/*
 * Round-trips the capture library's file formats through a per-test temporary folder. Each test
 * writes an object (queue entry, template, document list, template identifiers, profile), reads it
 * into a fresh instance and compares fields. It then corrupts or removes the file to check the
 * failure path and its error text. Other tests cover loading profiles from a folder, audit logging
 * through a static helper whose server field is reset afterwards, the candidates ini reader, and
 * late-bound engine calls on a plain object. xUnit builds a new instance per test, so the
 * constructor and Dispose give each test its own empty folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbCapCommon;
using DbCaptureLib;
using V1DocumentList;
using Xunit;

public class DbCaptureLibTests : IDisposable
{
    /// <summary>
    /// A GUID suffix keeps test instances from sharing a folder; Dispose deletes it recursively
    /// with everything the test wrote.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dbcapturelib_" + Guid.NewGuid().ToString("N"));

    public DbCaptureLibTests() { Directory.CreateDirectory(m_dir); }

    public void Dispose() { Directory.Delete(m_dir, true); }

    private string PathOf(string name) { return Path.Combine(m_dir, name); }

    /// <summary>
    /// PrimaryText holds a quote and a comma so the round trip exercises quoting in the
    /// comma-separated record; every flag and number is non-default, so a field lost on write shows
    /// up as a mismatch.
    /// </summary>
    private static QueueEntry SampleEntry()
    {
        return new QueueEntry
        {
            DocId = "101", DbCaptureProfile = "INV", ScannerProfile = "Scan1", PageCount = 3,
            DateScanned = new DateTime(2024, 3, 5, 10, 20, 30), TemplateType = "1a", PrimaryText = "Ref \"A\", 7",
            OcrRequest = 1, CaptureState = 2, Reject = true, DBCState = 100, Priority = 4, Unpacked = true,
        };
    }

    [Fact]
    public void QueueEntry_WriteThenRead_KeepsTheEntry()
    {
        string err = "";
        // Write and Read report failure through their return value and put the message in err, so
        // passing err as the assert message shows it when a step fails.
        Assert.True(SampleEntry().Write(PathOf("101.id"), ref err), err);

        QueueEntry qe = new QueueEntry();
        Assert.True(qe.Read(PathOf("101.id"), ref err), err);
        Assert.Equal(new object[] { "101", "INV", "Scan1", 3, "1a", "Ref \"A\", 7", 1, 2, true, 100, 4, true },
            new object[] { qe.DocId, qe.DbCaptureProfile, qe.ScannerProfile, qe.PageCount, qe.TemplateType, qe.PrimaryText,
                qe.OcrRequest, qe.CaptureState, qe.Reject, qe.DBCState, qe.Priority, qe.Unpacked });
        // Checks that the date and time survive to the second.
        Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), qe.DateScanned);
    }

    [Fact]
    public void QueueEntry_ReadsOlderStampsAndRejectsBadOnes()
    {
        string err = "";
        QueueEntry entry = SampleEntry();
        entry.PrimaryText = "Ref";
        entry.Write(PathOf("new.id"), ref err);
        // The record sits on the second line after the version stamp; PrimaryText was set to a
        // plain word above, so splitting on commas gives exactly one element per field.
        List<string> fields = File.ReadAllLines(PathOf("new.id"))[1].Split(',').ToList();
        // RemoveRange works on zero-based indexes, so 37 and 38 are the one-based fields named
        // here.
        fields.RemoveRange(37, 2);   // 0.941 has no OCR request and capture state (fields 38, 39)
        File.WriteAllLines(PathOf("old.id"), new[] { "\"ver0.941\"", string.Join(",", fields) });

        // OcrRequest is preset to 9 so the assertion below shows that reading an old record leaves
        // fields it lacks untouched rather than resetting them.
        QueueEntry qe = new QueueEntry { OcrRequest = 9 };
        Assert.True(qe.Read(PathOf("old.id"), ref err), err);
        Assert.Equal(new object[] { "101", true, 100, 9, 4 }, new object[] { qe.DocId, qe.Reject, qe.DBCState, qe.OcrRequest, qe.Priority });

        // A two-field record with a non-numeric value where a number is expected fails with this
        // exact message; a file that does not exist also returns false.
        File.WriteAllLines(PathOf("bad.id"), new[] { "\"ver0.946\"", "\"x1\",\"Scan1\"" });
        Assert.False(qe.Read(PathOf("bad.id"), ref err));
        Assert.Equal("Expected numeric value invalid.", err);
        Assert.False(qe.Read(PathOf("none.id"), ref err));
    }

    [Fact]
    public void Template_WriteThenRead_KeepsFieldsTablesAndRules_AndReadsOverrideFlags()
    {
        // Fills each section the format carries: a field extraction with anchor and region, a
        // pseudo extraction, a table with a top anchor and one column, a line data rule and a
        // header condition.
        Template t = new Template { TemplateIdentifier = "INV1", ExtractType = 1, LineLevel = 1 };
        t.Extractions.Add(new Extraction { Name = "Total", DataType = 3, Pattern = "[0-9.]+", AnchorRef = new AnchorRef { Name = "TOTAL" },
            Region = new DbCaptureLib.Region { Left = 10, Top = 20, Width = 30, Height = 40 } });
        t.PseudoExtractions.Add(new Extraction { Name = "PSEUDO1", CaptionSearch = "Invoice", DataLocation = -1 });
        TableExtract table = new TableExtract(t, 1) { Left = 5, Top = 6, Width = 700, Height = 800, DataLocation = -6, PageExtract = 1, SheetNo = 2,
            TopAnchorRef = new AnchorRef { Name = "Qty", XOffset = 1, YOffset = -2 } };
        table.Columns.Add(new ColumnExtract { Name = "Qty", Left = 5, Width = 50 });
        t.TableExtractions.Add(table);
        t.LineDataRules.Add(new LineDataRule { PropagateFrom = "Qty", PropagateTo = "Code", PropagateRows = "2" });
        t.LineDataHdrConditions.Add(new Expression { Name = "Qty", Operation = "NOT EMPTY" });
        string err = "", file = PathOf("t.000");
        Assert.True(t.Write(file, ref err), err);
        // The override flags live outside the template file: empty side files named after it with
        // these suffixes are what Read turns into DAInvoices_on and CRM_ContentOnly.
        File.WriteAllText(file + ".alwaysDA", "");
        File.WriteAllText(file + ".crm_content", "");

        Template r = new Template();
        Assert.True(r.Read(file, ref err), err);
        // Version comes back as the stamp Write put on the first line.
        Assert.Equal(new object[] { "INV1", 1, 1, "ver0.946" }, new object[] { r.TemplateIdentifier, r.ExtractType, r.LineLevel, r.Version });
        Extraction x = r.Extractions.Single();
        Assert.Equal(new object[] { "Total", 3, "[0-9.]+", "TOTAL", 10, 40 }, new object[] { x.Name, x.DataType, x.Pattern, x.AnchorRef.Name, x.AnchorRef.XOffset, x.Region.Height });
        Assert.Equal(new object[] { "PSEUDO1", "Invoice", -1 }, new object[] { r.PseudoExtractions[0].Name, r.PseudoExtractions[0].CaptionSearch, r.PseudoExtractions[0].DataLocation });
        TableExtract rt = r.TableExtractions.Single();
        Assert.Equal(new object[] { 5, 800, -6, 1, 2, "Qty", -2 }, new object[] { rt.Left, rt.Height, rt.DataLocation, rt.PageExtract, rt.SheetNo, rt.TopAnchorRef.Name, rt.TopAnchorRef.YOffset });
        // A table written without a bottom anchor reads back as null, not as an empty anchor.
        Assert.Null(rt.BottomAnchorRef);
        Assert.Equal(1, rt.ComTableExtractIdx);   // the engine's slots count from 1
        // FindColumn matches the name regardless of case.
        Assert.Equal(50, rt.FindColumn("QTY").Width);
        Assert.Equal("Code", r.LineDataRules.Single().PropagateTo);
        Assert.Equal("NOT EMPTY", r.LineDataHdrConditions.Single().Operation);
        Assert.Equal(Template.DAInvoicesMode.DAInvoices_on, r.DAInvoicesOverride);
        Assert.Equal(Template.AbbyyCRMMode.CRM_ContentOnly, r.AbbyyCRMOverride);

        // Replaces the template with the header lines alone and no sections after them; Read must
        // then return false.
        File.WriteAllText(file, "\"ver0.946\"\nINV1\n0\nScan\nINV\nTemplateIDDatumX:\nTemplateIDDatumY:\nUserData:\nUserDataPrimary:x\n");
        Assert.False(r.Read(file, ref err));
    }

    [Fact]
    public void DListBase_LoadsPagesAndCountsSides()
    {
        // Each record holds front name, front rotation, back name, back rotation; quotes are
        // optional, as the last line shows, and an empty back name makes a one-sided page.
        File.WriteAllLines(PathOf("101.dl"), new[] { "\"DocList\"", "\"pg1.tif\",0,\"pg2.tif\",1", "\"pg3.tif\",2,\"\",0", "pg4.tif,0,pg5.tif,3" });
        DListBase dl = new DListBase();
        string err = "";
        Assert.True(dl.LoadPages(PathOf("101.dl"), ref err), err);
        Assert.Equal(3, dl.Pages.Count);
        // Sides: 2 + 1 + 2 = 5, since the second page has no back.
        Assert.Equal(5, dl.GetSidesCount());
        bool back = false;
        // Positions run front then back through the pages, skipping empty backs: pg1 is 1, pg2 is
        // 2, pg3 is 3, pg4 is 4, pg5 is 5. So 3 is the front of page 2 and 5 is the back of page
        // 3, which sets back to true.
        Assert.Equal("pg3.tif", dl.GetPageBySidePosition(3, ref back).FrontName);
        Assert.Equal(new object[] { "pg5.tif", 3, 5, true }, new object[] { dl.Pages[2].BackName, dl.Pages[2].BackRotation, dl.Pages[2].BackPosition, dl.GetPageBySidePosition(5, ref back) != null && back });

        // Writing and loading again must give pages that EqualPages accepts.
        Assert.True(dl.Write(PathOf("copy.dl"), ref err), err);
        DListBase copy = new DListBase();
        Assert.True(copy.LoadPages(PathOf("copy.dl"), ref err), err);
        Assert.True(copy.EqualPages(dl));

        // A rotation of 4 is refused, so loading fails with the generator message.
        File.WriteAllLines(PathOf("bad.dl"), new[] { "DocList", "pg1.tif,4,,0" });
        Assert.False(dl.LoadPages(PathOf("bad.dl"), ref err));
        Assert.Equal("Illegal data input to document list generator", err);
    }

    [Fact]
    public void TemplateIdentifiers_WriteThenRead_EscapesTheDetectionText()
    {
        TemplateIdentifiers ids = new TemplateIdentifiers();
        // The detection string holds a comma, quotes and a backslash, each of which must be
        // escaped to survive the comma-separated file.
        ids.References.Add(new TemplateIdentifier { DetectionString = "Invoice, \"No\" \\ 1", Left = 1, Top = 2, Width = 3, Height = 4, Reference = "INV1" });
        ids.References.Add(new TemplateIdentifier { DetectionString = "Credit", Reference = "CRN" });
        string err = "";
        Assert.True(ids.Write(PathOf("refs.txt"), ref err), err);

        TemplateIdentifiers r = new TemplateIdentifiers();
        Assert.True(r.Read(PathOf("refs.txt"), ref err), err);
        Assert.Equal(2, r.References.Count);
        // FindByReference ignores case and returns null when nothing matches.
        TemplateIdentifier id = r.FindByReference("inv1");
        Assert.Equal(new object[] { "Invoice, \"No\" \\ 1", 1, 4 }, new object[] { id.DetectionString, id.Left, id.Height });
        Assert.Null(r.FindByReference("none"));

        // A five-field record among the six-field ones written above makes the whole read fail.
        File.AppendAllText(PathOf("refs.txt"), "\"x\",1,2,3,\"INV2\"\n");
        Assert.False(r.Read(PathOf("refs.txt"), ref err));
        Assert.Equal("Illegal file format.", err);
    }

    [Fact]
    public void DataMaint_LoadsTheProfilesOfAFolder_AndReportsOnesThatFail()
    {
        string err = "";
        // Name is left unset because LoadProfiles derives it from the file name: INV.dbcp gives
        // INV.
        Profile p = new Profile { DisplayName = "Invoices", TemplateDir = PathOf("tpl") };
        p.Fields.Add(new Field { Name = "DocGUID" });
        p.Fields.Add(new Field { Name = "Total", DataType = 3 });
        Assert.True(p.Write(PathOf("INV.dbcp"), ref err), err);
        // A file with another extension in the folder is skipped, so the count stays 1.
        File.WriteAllText(PathOf("notes.txt"), "");

        List<Profile> profiles = new List<Profile>();
        Assert.Equal(1, DataMaint.LoadProfiles(m_dir, ref profiles, ref err));
        Assert.Equal("INV", profiles.Single().Name);
        Assert.Equal(new[] { "DocGUID", "Total" }, profiles[0].Fields.Select(f => f.Name));

        // The list overload appends to the same list (1 + 1 = 2) and returns 0 here with one of
        // two files missing, naming it in err. A folder that does not exist gives -1.
        Assert.Equal(0, DataMaint.LoadProfiles(new[] { PathOf("INV.dbcp"), PathOf("GONE.dbcp") }, ref profiles, ref err));
        Assert.Contains("GONE.dbcp", err);
        Assert.Equal(2, profiles.Count);
        Assert.Equal(-1, DataMaint.LoadProfiles(PathOf("none"), ref profiles, ref err));

        // NewDocument makes one tag per profile field in order and keeps DataType; FindTag matches
        // case-insensitively.
        Document doc = DataMaint.NewDocument(profiles[0]);
        Assert.Equal(new[] { "DocGUID", "Total" }, doc.Tags.Cast<Tag>().Select(t => t.Name));
        Assert.Equal(3, doc.FindTag("total").DataType);
    }

    [Fact]
    public void DbAuditHelper_AuditsUnpackAndOcrOfADocumentWithAGuid()
    {
        Profile p = new Profile { Name = "INV" };
        p.Fields.Add(new Field { Name = "DocGUID" });
        Document doc = DataMaint.NewDocument(p);
        doc.FindTag("DocGUID").Value = "guid-7";
        QueueEntry qe = new QueueEntry { DocId = "101", PageCount = 2 };
        // Audit records go to the client's log file; counting its lines first lets the test read
        // only what this test adds.
        string log = DbAuditDLL.AuditClient.LogFile;
        int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;
        try
        {
            Assert.True(DbAuditHelper.DbAuditUnpack(qe, doc));   // no audit server: nothing is sent
            // Connecting sets the static DbAuditHelper.dbaudit, which the finally block clears so
            // later tests see no server.
            DbAuditHelper.ConnectAuditServer("127.0.0.1", 31460);
            Assert.True(DbAuditHelper.DbAuditUnpack(qe, doc));
            Assert.True(DbAuditHelper.DbAuditOCR(qe, doc, 2, 998));
        }
        finally
        {
            DbAuditHelper.dbaudit = null;
        }
        // Two lines are expected: the unpack before connecting adds none, and the unpack and OCR
        // after it add one each.
        string[] lines = File.ReadAllLines(log).Skip(before).ToArray();
        Assert.Equal(2, lines.Length);
        // Lines are tab-separated; after the first field come address and port, the fixed fields
        // shown, the action name and the DocId.
        Assert.Equal(new[] { "127.0.0.1:31460", "DbAudit", "DbCapture", "", "", "UnpackDocument", "101" }, lines[0].Split('\t').Skip(1).Take(7));
        Assert.Contains("\tguid-7\t<DBC><ProfileName>INV</ProfileName>", lines[0]);
        // The 998 passed to DbAuditOCR appears as CountLeft in the XML payload.
        Assert.Contains("<PageCount>2</PageCount><CountLeft>998</CountLeft>", lines[1]);
    }

    [Fact]
    public void Candidates_ReadsTheReferencesOfCandidatesIni()
    {
        // The ini holds a section header, a comment, a padded name and a blank line; only the two
        // names, trimmed, are expected, and Candidates enumerates them directly.
        File.WriteAllLines(PathOf("candidates.ini"), new[] { "[Candidates]", "; references", "InvoiceNo", "  Total  ", "" });
        Candidates c = new Candidates();
        string err = "";
        Assert.True(c.Read(PathOf("candidates.ini"), ref err), err);
        Assert.Equal(new[] { "InvoiceNo", "Total" }, c);
        // A missing file returns false with some message in err.
        Assert.False(c.Read(PathOf("none.ini"), ref err));
        Assert.NotEqual("", err);
    }

    /// <summary>
    /// A plain class with no shared interface: EngineIf reaches its members at run time by name, so
    /// names and signatures must match exactly.
    /// </summary>
    public class FakeEngine
    {
        public int ProfileIndex { get { return 3; } }
        public bool dbcsCloseDocument(ref string err) { err = "closed"; return true; }
        /// <summary>
        /// Returns false while still setting docid, so the test proves ref values come back even on
        /// failure.
        /// </summary>
        public bool dbcsAllocateQueueID(ref int docid, ref string err) { docid = 102; return false; }
        /// <summary>
        /// Throws so the test can check that EngineIf passes the engine's own exception on, not a
        /// reflection wrapper.
        /// </summary>
        public void dbcsCandidatesSearch() { throw new InvalidOperationException("engine fault"); }
    }

    [Fact]
    public void EngineIf_CallsTheEngineLateBound_PassingRefsBack()
    {
        object engine = new FakeEngine();
        string err = "";
        int docid = 0;
        Assert.True(EngineIf.dbcsCloseDocument(engine, ref err));
        Assert.Equal("closed", err);
        Assert.False(EngineIf.dbcsAllocateQueueID(engine, ref docid, ref err));
        Assert.Equal(102, docid);
        Assert.Equal(3, EngineIf.ProfileIndex(engine));
        Assert.Equal("engine fault", Assert.Throws<InvalidOperationException>(() => EngineIf.dbcsCandidatesSearch(engine)).Message);
        // FakeEngine has no dbcsFilterDocument, so the late-bound call throws
        // MissingMethodException.
        Assert.Throws<MissingMethodException>(() => EngineIf.dbcsFilterDocument(engine));
    }
}
