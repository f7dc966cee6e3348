/*
 * Tests DbCapCommon's shared types. A profile is written to a .dbcp file and read back, and its
 * client data is parsed by admProfile. Access-level presets and their XML file are checked, and
 * template detect types round-trip through an ini file and copy deeply. Globals and CommandLine
 * switch parsing, path separators and date conversions are tested. Server logging sits in a
 * separate class in the Registry collection, since it rewrites a machine-wide registry value.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using DbCapCommon;
using Xunit;

public class DbCapCommonTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets a fresh folder, which Dispose
    /// deletes with its contents.
    /// </summary>
    private readonly string m_dir = Path.Combine(Path.GetTempPath(), "dbcapcommon_" + Guid.NewGuid().ToString("N"));

    public DbCapCommonTests() { Directory.CreateDirectory(m_dir); }

    public void Dispose() { Directory.Delete(m_dir, true); }

    /// <summary>
    /// The tab in InvNo's display name and the many set fields let the round-trip test see what
    /// Write and Read keep and what they change.
    /// </summary>
    private static Profile SampleProfile()
    {
        Profile p = new Profile();
        p.DisplayName = "Invoices";
        p.TemplateDir = @"D:\tpl\inv\";
        p.TemplateConfig = "inv_template.ini";
        p.OCRAllPages = 1;
        p.OutputPagesText = (int)Profile.OutputPagesTextStates.eON;
        p.TemplateDetectPages = "FRONT_BACK";
        p.LineDataRowSpaceMax = "12";
        p.Fields.Add(new Field { Name = "InvNo", DisplayName = "Invoice\tnumber", DataType = 1, DataLocation = -1, Pattern = "[0-9]+", Hidden = 1 });
        p.Fields.Add(new Field { Name = "Total", DisplayName = "Total", DataType = 3 });
        p.PseudoFields.Add(new Field { Name = "Ref", DataLocation = -3 });
        p.LineHeaders.Add(new LineHeader { Name = "Qty", DisplayName = "Quantity", DataType = 1, Flags = 2, PatternMode = 4 });
        p.UsersAllowed.Add("fred");
        p.DbcStates.Add(new dbcState { State = 5, TbcDisplayMessage = "To check", OnHoldDisplayMessage = "Held" });
        p.OnHoldReasons.Add("No PO");
        p.DeleteReasons.Add("Duplicate");
        p.DeleteReasons.Add("Not an invoice");
        return p;
    }

    [Fact]
    public void Profile_WriteThenRead_KeepsTheProfile()
    {
        string err = "";
        string file = Path.Combine(m_dir, "INV.dbcp");
        Assert.True(SampleProfile().Write(file, ref err), err);
        Assert.Equal(@"TEMPLATEDIR:D:\tpl\inv\", File.ReadAllLines(file)[0]);

        Profile p = new Profile();
        Assert.True(p.Read(file, ref err), err);
        // Name was never set, so Read takes it from the file name: INV.dbcp gives INV.
        Assert.Equal("INV", p.Name);
        Assert.Equal(@"D:\tpl\inv\", p.TemplateDir);
        Assert.Equal("inv_template.ini", p.TemplateConfig);
        Assert.Equal(1, p.OCRAllPages);
        Assert.Equal((int)Profile.OutputPagesTextStates.eON, p.OutputPagesText);
        Assert.Equal("FRONT_BACK", p.TemplateDetectPages);
        Assert.Equal("12", p.LineDataRowSpaceMax);
        Assert.Equal(2, p.Fields.Count);
        // The tab written in "Invoice\tnumber" comes back as a space.
        Assert.Equal("Invoice number", p.Fields[0].DisplayName);
        Assert.Equal(new object[] { 1, -1, "[0-9]+", 1 }, new object[] { p.Fields[0].DataType, p.Fields[0].DataLocation, p.Fields[0].Pattern, p.Fields[0].Hidden });
        Assert.Equal(-3, p.PseudoFields[0].DataLocation);
        int idx = 0;
        // Lookup ignores letter case and returns the index through ref; a miss gives null and sets
        // the index to -1.
        LineHeader h = p.FindLineHeader("QTY", ref idx);
        Assert.Equal(new object[] { 0, "Quantity", 2, 4 }, new object[] { idx, h.DisplayName, h.Flags, h.PatternMode });
        Assert.Null(p.FindLineHeader("Price", ref idx));
        Assert.Equal(-1, idx);
        Assert.Equal("fred", p.UsersAllowed[0]);
        Assert.Equal("Held", p.DbcStates[0].OnHoldDisplayMessage);
        Assert.Equal(new[] { "Duplicate", "Not an invoice" }, p.DeleteReasons);
    }

    [Fact]
    public void Profile_ReadErrors_AreReported()
    {
        string err = "";
        Assert.False(new Profile().Read(Path.Combine(m_dir, "none.dbcp"), ref err));
        Assert.NotEqual("", err);
        err = "";
        Assert.False(SampleProfile().Write(Path.Combine(m_dir, "nodir", "x.dbcp"), ref err));
        Assert.NotEqual("", err);
    }

    [Fact]
    public void Profile_ClientData_IsReadBackByAdmProfile()
    {
        Profile p = SampleProfile();
        p.Name = "INV";
        // The same checks run on both arrays, so admProfile must read what either method produces.
        foreach (string[] data in new[] { p.GetDataForClient(104), p.GetData(104) })
        {
            admProfile a = new admProfile();
            a.SetData(111, data);
            Assert.Equal(new[] { "INV", "Invoices" }, new[] { a.Name, a.DisplayName });
            Assert.Equal(new[] { "InvNo", "Total" }, a.Fields.ConvertAll(f => f.Name));
            Assert.Equal("Total", a.Fields[1].DisplayName);
            Assert.Equal(new object[] { 5, "To check", "Held" }, new object[] { a.DbcStates[0].State, a.DbcStates[0].TbcDisplayMessage, a.DbcStates[0].OnHoldDisplayMessage });
            Assert.Equal(new[] { "No PO" }, a.OnHoldReasons);
            Assert.Equal(new[] { "Duplicate", "Not an invoice" }, a.DeleteReasons);
        }
    }

    [Fact]
    public void AccessLevels_PresetsAndXmlRoundTrip()
    {
        AccessLevels levels = new AccessLevels();
        // The presets form a ladder. Level1 is read-only. Level2 may put documents on hold but not
        // accept. Level3 accepts but does not reprocess. Level4 reprocesses and modifies
        // extraction but does not delete. Level5 deletes and administers but may neither edit
        // templates nor show exported documents.
        Assert.Equal(new[] { "Level1", "Level2", "Level3", "Level4", "Level5" }, levels.AccList.ConvertAll(a => a.Name));
        Assert.True(levels.FindAccLevel("level1").ReadOnlyAccess);
        AccessLevel l2 = levels.FindAccLevel("LEVEL2"), l3 = levels.AccList[2], l4 = levels.AccList[3], l5 = levels.AccList[4];
        Assert.Equal(new[] { false, true, false }, new[] { l2.ReadOnlyAccess, l2.OnHoldDocument, l2.AcceptDocument });
        Assert.Equal(new[] { true, false }, new[] { l3.AcceptDocument, l3.ReprocessDocument });
        Assert.Equal(new[] { true, true, false }, new[] { l4.ReprocessDocument, l4.ModifyTemplateExtraction, l4.DeleteDocument });
        Assert.Equal(new[] { true, true, false, false }, new[] { l5.DeleteDocument, l5.AdministrationAccess, l5.EditTemplate, l5.ShowExportedDocuments });
        // Full control applied after Level1 clears the read-only flag and grants template editing
        // and exported documents.
        AccessLevel full = new AccessLevel();
        full.ApplyLevel1();
        full.ApplyFullControl();
        Assert.Equal(new[] { false, true, true }, new[] { full.ReadOnlyAccess, full.EditTemplate, full.ShowExportedDocuments });
        Assert.Null(levels.FindAccLevel("Supervisor"));

        // LoadXML and SaveXML take no path; the test treats DbCapPerms.xml beside the assembly as
        // their file and deletes it before and after.
        string file = Path.Combine(Path.GetDirectoryName(typeof(AccessLevels).Assembly.Location), "DbCapPerms.xml");
        string err = "";
        try
        {
            File.Delete(file);
            // A failed load leaves the five presets in place.
            Assert.False(levels.LoadXML(ref err));
            Assert.Equal(5, levels.AccList.Count);
            AccessLevel sup = new AccessLevel { Name = "Supervisor" };
            sup.ApplyLevel3();
            sup.DeleteDocument = true;
            // Only Supervisor is saved, and a fresh AccessLevels that loads the file holds just
            // that level, so a load replaces the presets rather than adding to them.
            levels.AccList = new System.Collections.Generic.List<AccessLevel> { sup };
            Assert.True(levels.SaveXML(ref err), err);
            AccessLevels read = new AccessLevels();
            Assert.True(read.LoadXML(ref err), err);
            AccessLevel got = read.FindAccLevel("supervisor");
            Assert.Single(read.AccList);
            Assert.Equal(new[] { true, true, true, false }, new[] { got.AcceptDocument, got.OnHoldDocument, got.DeleteDocument, got.ReadOnlyAccess });
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void TemplateDetectTypes_WriteReadFindCopy()
    {
        TemplateDetectTypes types = new TemplateDetectTypes { Validate = 1 };
        TemplateDetectType vat = new TemplateDetectType { TemplateType = "1", DisplayName = "GB VAT", Format = "VAT", Country = "GB", MaxDigits = 12, SpacesAllowed = true };
        vat.SearchStrings.AddRange(new[] { "V AT", " VAT " });
        types.TemplateDetecTypes.Add(vat);
        types.TemplateDetecTypes.Add(new TemplateDetectType { TemplateType = "256", DisplayName = "Floating", Format = "FLOAT" });
        string err = "";
        string file = Path.Combine(m_dir, "template.ini");
        Assert.True(types.Write(file, ref err), err);

        TemplateDetectTypes read = new TemplateDetectTypes();
        Assert.True(read.Read(file, ref err), err);
        Assert.Equal(1, read.Validate);
        Assert.Equal(2, read.TemplateDetecTypes.Count);
        TemplateDetectType got = read.FindDetectType("1");
        // MinDigits and FloatingDistanceConst were never set, yet come back as 5 and 100.
        Assert.Equal(new object[] { "GB VAT", "GB", 12, 5, 100, true }, new object[] { got.DisplayName, got.Country, got.MaxDigits, got.MinDigits, got.FloatingDistanceConst, got.SpacesAllowed });
        Assert.Equal(new[] { "V AT", " VAT " }, got.SearchStrings);
        Assert.Equal("FLOAT", read.FindDetectType("256").Format);
        Assert.Null(read.FindDetectType("2"));

        // Copy is deep: clearing and renaming the copy's type "1" leaves got unchanged, and
        // Validate is carried over.
        TemplateDetectTypes copy = read.Copy();
        copy.FindDetectType("1").SearchStrings.Clear();
        copy.FindDetectType("1").DisplayName = "changed";
        Assert.Equal(2, got.SearchStrings.Count);
        Assert.Equal("GB VAT", got.DisplayName);
        Assert.Equal(1, copy.Validate);

        // A value that is not a number, as in MaxDigits=nine, makes Read fail, and so does a
        // missing file.
        File.WriteAllText(file, "[TemplateDetectType]\nTemplateType=3\nMaxDigits=nine\n");
        Assert.False(read.Read(file, ref err));
        Assert.False(read.Read(Path.Combine(m_dir, "none.ini"), ref err));
    }

    [Fact]
    public void Globals_SwitchForms()
    {
        // A lone -u has no value and is passed over for -ufred, whose value follows the switch in
        // any letter case; with the last argument true, the same switch gives null.
        Assert.Equal("fred", Globals.GetSwitch(new[] { "-u", "-ufred" }, "-U", false));
        Assert.Null(Globals.GetSwitch(new[] { "-ufred" }, "-U", true));
        // Three arguments begin with -s in some letter case, yet only -ssrv is expected to give a
        // value.
        Assert.Equal("srv", Globals.GetSwitch(new[] { "-STATE1", "-sid9", "-ssrv" }, "-s", false));

        string[] args = { "-dbcp", "INV", "-dbcsLaser", "-x" };
        // The switch's letter case is ignored, and with false the value is the next argument.
        Assert.Equal("INV", CommandLine.GetSwitch("-DBCP", args, false));
        // The first lookup blanked -dbcp and INV in the array, so asking again gives null.
        Assert.Null(CommandLine.GetSwitch("-dbcp", args, false));
        Assert.Equal("Laser", CommandLine.GetSwitch("-dbcs", args, true));
        // With true, the value is read from the switch itself, so -dbcsLaser gives Laser; -x has
        // nothing after it, gives null and stays in the array.
        Assert.Null(CommandLine.GetSwitch("-x", args, false));
        Assert.Equal(new[] { "", "", "", "-x" }, args);
    }

    [Fact]
    public void Globals_TrailingSeparatorsAndDates()
    {
        string path = @"C:\q", empty = "";
        // Appending twice still leaves one separator, and an empty path stays empty.
        Globals.AppendTrailingDirSeparators(ref path);
        Globals.AppendTrailingDirSeparators(ref path);
        Globals.AppendTrailingDirSeparators(ref empty);
        Assert.Equal(@"C:\q\", path);
        Assert.Equal("", empty);

        CultureInfo keep = Thread.CurrentThread.CurrentCulture;
        try
        {
            // The conversions follow the current culture, so en-US is pinned and the old culture
            // is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            string s = "";
            // GB day/month 05/03/24 becomes en-US month/day 3/5/2024, with the two-digit year
            // widened; converting back gives 05/03/2024.
            Globals.DateGBToLocale("05/03/24", ref s);
            Assert.Equal("3/5/2024", s);
            Globals.DateLocaleToGB("3/5/2024", ref s);
            Assert.Equal("05/03/2024", s);
            // A date that does not exist, 31/02, is left as it was.
            Globals.DateGBToLocale("31/02/24", ref s);
            Assert.Equal("31/02/24", s);

            string secs = "", back = "";
            Globals.DateFormattedToAbsoluteServer("02/01/1970", ref secs);
            // 86400 is the number of seconds in one day, so the server's absolute form counts
            // seconds from 01/01/1970; text that is not a number, such as "soon", passes through
            // unchanged.
            Assert.Equal("86400", secs);
            Globals.DateAbsoluteToFormattedServer(secs, ref back);
            Assert.Equal("02/01/1970", back);
            Globals.DateAbsoluteToFormattedClient(secs, ref back);
            Assert.Equal("1/2/1970", back);
            Globals.DateAbsoluteToFormattedServer("soon", ref back);
            Assert.Equal("soon", back);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = keep;
        }
    }
}

[Collection("Registry")]
public class DbCapCommonTestsRegistry
{
    [Fact]
    public void Globals_ServerLog_KeepsActionLevelsAndCallForms()
    {
        // QueueDir, LogLevel and ServiceName are saved first and restored in finally; a QueueDir
        // value that did not exist before is deleted again.
        const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Version One\DbCapture Server\Default";
        string dir = Path.Combine(Path.GetTempPath(), "dbcaplog_" + Guid.NewGuid().ToString("N"));
        object keep = Microsoft.Win32.Registry.GetValue(key, "QueueDir", null);
        string keeplevel = Globals.LogLevel, keepname = Globals.ServiceName;
        try
        {
            Microsoft.Win32.Registry.SetValue(key, "QueueDir", dir);
            // With LogLevel "1", an event of level 2 ("chatty") is left out, while the error event
            // is written; the five-argument form writes "sid:addr:fred five args".
            Globals.LogLevel = "1";
            Globals.ServiceName = "Svc";
            Globals.LogServerEvent("two args", false);
            Globals.LogServerEvent("addr", "sid", "fred", "five args", true);
            Globals.LogServerEvent("failed", true, EventType.Error);
            Globals.LogServerEvent("chatty", true, 2);
            // The log is expected at QueueDir\logs, named by today's date as ddMMyyyy followed by
            // the service name and .log.
            string log = File.ReadAllText(Path.Combine(dir, "logs", DateTime.Now.ToString("ddMMyyyy") + "Svc.log"));
            Assert.Contains("two args", log);
            Assert.Contains("sid:addr:fred five args", log);
            Assert.Contains("failed", log);
            Assert.DoesNotContain("chatty", log);
        }
        finally
        {
            Globals.LogLevel = keeplevel;
            Globals.ServiceName = keepname;
            if (keep != null)
                Microsoft.Win32.Registry.SetValue(key, "QueueDir", keep);
            else
                using (var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Version One\DbCapture Server\Default", true))
                    k.DeleteValue("QueueDir", false);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }
}
