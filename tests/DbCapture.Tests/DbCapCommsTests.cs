/*
 * Runs a whole client session against the DbCapComms server classes over .NET Remoting TCP and
 * over WCF net.tcp, both on 127.0.0.1. It also runs DbCapComms.exe under mono to install and
 * remove a service. The constructor builds a temporary folder with profile INV and a queue folder,
 * points the DbCapture Server registry values at them, sets the DbLogin field answers, and names
 * the service table through SERVICE_TABLE. Dispose clears the variable and deletes the folder.
 * Session is the shared script both transport tests feed; each test closes its channel or host in
 * finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.ServiceModel;
using DbCapCommon;
using DbCapRemote;
using Microsoft.Win32;
using Xunit;

// DbCapComms (004): client sessions through the server classes the program hosts, on 127.0.0.1, and
// -install / -remove through the service-manager stand-in (stubs/ServiceTable).
[Collection("Registry")]
public class DbCapCommsTests : IDisposable
{
    const string Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbCapture Server\Default";
    const string Fields = @"HKEY_LOCAL_MACHINE\SOFTWARE\ElviRa\DbLogin\Fields";
    /// <summary>
    /// A GUID keeps each test instance's folder apart, since xUnit builds a new instance for every
    /// test.
    /// </summary>
    readonly string m_dir = Path.Combine(Path.GetTempPath(), "comms_" + Guid.NewGuid().ToString("N"));

    public DbCapCommsTests()
    {
        string err = "";
        Directory.CreateDirectory(Path.Combine(m_dir, "profiles"));
        Directory.CreateDirectory(Path.Combine(m_dir, "queue"));
        new Profile { DisplayName = "Invoices" }.Write(Path.Combine(m_dir, "profiles", "INV.dbcp"), ref err);
        Registry.SetValue(Key, "QueueDir", Path.Combine(m_dir, "queue"));
        Registry.SetValue(Key, "ProfileDir", Path.Combine(m_dir, "profiles"));
        Registry.SetValue(Key, "UseDatabase", "0");
        Registry.SetValue(Key, "CheckBackProcessor", "0");
        // What the DbLogin stand-in answers for the signed-in user.
        Registry.SetValue(Fields, "ProfilesAllowed", "INV");
        Registry.SetValue(Fields, "AccessLevel", "Level4");
        // The table file lies inside the test folder, so Dispose removes it with the rest.
        Environment.SetEnvironmentVariable("SERVICE_TABLE", Path.Combine(m_dir, "services.tsv"));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SERVICE_TABLE", null);
        Directory.Delete(m_dir, true);
    }

    /// <summary>
    /// Binding to port 0 lets the system pick a free port, which is read and released; another
    /// process could still take it before the test binds it.
    /// </summary>
    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0); l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return port;
    }

    // A client's session as DbCapUtil runs it, from behind the licence check; over WCF a page is
    // uploaded into the queue folder too.
    void Session(object session, object filetransfer)
    {
        string err = "";
        int perms = 0, docid = 0;
        string[] data = null;
        // Any version above zero passes; the exact value is not checked.
        Assert.True(ClientIf.TryGetVersion(session, ref err) > 0, err);
        Assert.True(ClientIf.TryEngineInit(session, 104, false, "127.0.0.1", 0, ref err), err);
        Assert.True(ClientIf.TrySetLogonToken(session, "", "127.0.0.1", "32000", "clerk", 0, 0, ref perms, ref err), err);
        // 6141 is the permission value expected back for the Level4 access level set in the
        // constructor.
        Assert.Equal(6141, perms);
        Assert.False(ClientIf.TryDbLISelectProfileByName(session, "Orders", ref data, ref err));
        // Orders has no profile file in the profiles folder, so selection fails with this exact
        // text.
        Assert.Equal("Cannot find profile Orders", err);
        // err is cleared so the next assertion's message shows only text from the calls that
        // follow.
        err = "";
        Assert.True(ClientIf.TryDbLISelectProfileByName(session, "INV", ref data, ref err), err);
        // The profile data begins with the profile's name and then the display name read from
        // INV.dbcp.
        Assert.Equal(new[] { "INV", "Invoices" }, data.Take(2));
        // The id is allocated first because the upload and the queue entry both name it.
        Assert.True(ClientIf.TryAllocateQueueID(session, ref docid, ref err), err);
        if (filetransfer != null)
            Assert.True(FileTransfer.UploadFile(filetransfer, docid, new MemoryStream(new byte[] { 73, 73 }), "pg1.tif", ref err), err);
        Assert.True(ClientIf.TryAddQueueEntry(session, docid, "Scan1", "INV", 1, "", ref err), err);
        List<string[]> queue = new List<string[]>(), documents = new List<string[]>(), profiles = new List<string[]>();
        Assert.True(ClientIf.TryGetQueue(session, ref queue, ref documents, ref profiles, ref err), err);
        // Exactly one document is expected: the one just added.
        Assert.Single(documents);
        Assert.True(ClientIf.TryCloseSession(session, ref err), err);
        // Each document gets a queue subfolder named by its id, holding an id-named .id file.
        string folder = Path.Combine(m_dir, "queue", docid.ToString());
        Assert.True(File.Exists(Path.Combine(folder, docid + ".id")));
        // The page file exists only when a file transfer object was passed, which only the WCF
        // test does.
        Assert.Equal(filetransfer != null, File.Exists(Path.Combine(folder, "pg1.tif")));
    }

    [Fact]
    public void ClientSessionOverRemoting()
    {
        int port = FreePort();
        // The factory registered as Program.ServerRemoting does, on a channel bound to 127.0.0.1.
        var channel = new TcpChannel(new Hashtable { { "name", "DbCapComms" }, { "port", port }, { "bindTo", "127.0.0.1" } }, null, null);
        ChannelServices.RegisterChannel(channel, false);
        try
        {
            // With SingleCall, a new DbCapClassFactory serves each call, so no state carries over
            // between calls through the factory.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(DbCapComms.DbCapClassFactory), "DbCaptureClientURI", WellKnownObjectMode.SingleCall);
            // GetObject returns a proxy without connecting; the first call below opens the
            // connection.
            var factory = (DbCapClassFactoryDef)Activator.GetObject(typeof(DbCapClassFactoryDef), "tcp://127.0.0.1:" + port + "/DbCaptureClientURI");
            string err = "";
            Session(factory.CreateClientInteractive(ref err), null);
        }
        finally
        {
            // Unregistering frees the channel name DbCapComms and the port, so a later
            // registration under that name can succeed.
            ChannelServices.UnregisterChannel(channel);
        }
    }

    [Fact]
    public void ClientSessionOverWcfNetTcp()
    {
        int port = FreePort(), version = 0;
        ServiceHost host = null;
        object session = null, filetransfer = null;
        string err = "";
        // protocol TCP comes from the test App.config.
        Assert.True(DbCaptureLib.wcfServerService.ServerWcf("127.0.0.1", port, ref host, ref err), err);
        var connection = new wcfClientService();
        try
        {
            // ConnectWcf fills both the session and the file transfer object, and Session uses
            // both.
            Assert.True(connection.ConnectWcf("127.0.0.1", ref session, ref filetransfer, port, ref version, ref err), err);
            Session(session, filetransfer);
        }
        finally
        {
            // The client connection is closed before the host it talks to.
            connection.Close();
            host.Close();
        }
    }

    /// <summary>
    /// The executable is expected in the test output folder itself.
    /// </summary>
    static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DbCapComms.exe");

    // The program run as its user runs it (its P/Invokes reach libservicetable.so beside it).
    static string Run(string args)
    {
        // The path is quoted so a folder with spaces stays one argument, and only standard output
        // is redirected.
        var si = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        // MONO_IOMAP set to all makes Mono map Windows-style paths and file-name case when the
        // program touches files.
        si.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (var proc = System.Diagnostics.Process.Start(si))
        {
            // Output is read to the end before WaitForExit so a full pipe cannot leave the child
            // blocked.
            string output = proc.StandardOutput.ReadToEnd();
            proc.WaitForExit();
            return output;
        }
    }

    [Fact]
    public void InstallThenRemoveThroughTheServiceTable()
    {
        // A fresh name on each run keeps leftovers from an earlier run from clashing with this
        // install.
        string name = "DbcT" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // Listed from the registry's folders: this process keeps the keys it has opened.
        Func<bool> listed = () => Registry.LocalMachine.OpenSubKey(@"Software\JALVERIA Limited\Manifest\Services\DbCapComms")
            .GetSubKeyNames().Contains(name, StringComparer.OrdinalIgnoreCase);
        string service = @"SYSTEM\CurrentControlSet\Services\" + name;
        string table = Path.Combine(m_dir, "services.tsv");

        // The -name switch takes its value glued on, and the display name is quoted as one
        // argument before the port.
        Assert.Contains("Capture One installed", Run("-name" + name + " -install \"Capture One\" 31462@ANY"));
        // Single requires the table to hold exactly one row; its tab-separated columns start with
        // name, display name and quoted executable path.
        string[] row = File.ReadAllLines(table).Single().Split('\t');
        Assert.Equal(new[] { name, "Capture One", "\"" + Exe + "\"" }, row.Take(3));
        // The port is stored as given, in the service's Settings key.
        Assert.Equal("31462@ANY", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + service + @"\Settings", "port", null));
        Assert.True(listed());

        // The name is taken: the service manager's error is reported and nothing is added.
        // With no display name given, the default one is used.
        string output = Run("-name" + name + " -install");
        Assert.Contains("Failed to create service. 1073", output);
        Assert.Contains("Display name will be 'DbCapture Communications Server'", output);
        // The table still has just the first row.
        Assert.Single(File.ReadAllLines(table));

        Assert.Contains("successfully removed", Run("-name" + name + " -remove"));
        Assert.Empty(File.ReadAllLines(table));
        Assert.False(listed());
        // Removing a service that is no longer there reports the failure with code 6.
        Assert.Contains("operation failed. 6", Run("-name" + name + " -remove"));
        // Without a second argument DeleteSubKeyTree throws if the key is missing, so this also
        // asserts that the Services key outlived -remove.
        Registry.LocalMachine.DeleteSubKeyTree(service);
    }
}
