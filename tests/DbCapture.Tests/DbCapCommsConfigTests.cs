/*
 * Exercises the service configuration window's jobs. One test drives ServiceManager through
 * installing, starting, stopping, restarting, changing and removing one service, reading each
 * result back through the window's private GetManifestServices. The other test checks the window's
 * private NextPort. Call reaches private methods by reflection on a frmServicesManage built
 * without its constructor. The service table path goes through the SERVICE_TABLE environment
 * variable, and the finally block clears it and deletes the keys and file even when an assertion
 * fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using DbCapCommsConfig;
using Microsoft.Win32;
using Xunit;

// DbCapCommsConfig (005): the window's jobs through its own methods, ServiceManager, DbCapComms.exe
// (bin/DbCapComms) and the service-manager stand-in, with the service table in a temporary file.
[Collection("Registry")]
public class DbCapCommsConfigTests
{
    const string Manifest = @"Software\JALVERIA Limited\Manifest\Services\DbCapComms";

    // The window's private methods, called on a form that was never shown (they read no controls).
    static object Call(string method, params object[] args)
    {
        // GetUninitializedObject runs no constructor, so any method called this way finds every
        // field at its default and must not rely on constructor-set state.
        object form = FormatterServices.GetUninitializedObject(typeof(frmServicesManage));
        return typeof(frmServicesManage).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
    }

    static DbCapCommsService Listed(string name)
    {
        var services = new List<DbCapCommsService>();
        string err = "";
        // The array Invoke receives is built from the params list, so any error text the method
        // writes lands in that array and not in err; only the returned flag is checked.
        Assert.True((bool)Call("GetManifestServices", "DbCapComms", services, err));
        // Find gives null when no listed service matches, which the removal assertions below rely
        // on.
        return services.Find(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
    }

    [Fact]
    public void InstallListStopStartChangeRemove()
    {
        // GetTempFileName creates the file empty, so the service table starts with no rows.
        string table = Path.GetTempFileName(), name = "DbCapCommsT13", err = "";
        // The service executable is taken from the DbCapComms folder beside the test output
        // folder.
        string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "DbCapComms", "DbCapComms.exe"));
        Environment.SetEnvironmentVariable("SERVICE_TABLE", table);
        try
        {
            Assert.True(ServiceManager.InstallService(name, "T13 display", "31997@any", null, null, exe, "T13 description", ref err), err);
            DbCapCommsService s = Listed(name);
            Assert.Equal(new[] { "T13 display", "T13 description", "31997@any", "Stopped", "LocalSystem" },
                new[] { s.DisplayName, s.Description, s.Port, s.State, s.LogOnAs });

            Assert.True(ServiceManager.StartService(name, 2000, ref err));
            Assert.Equal("Running", Listed(name).State);
            // A second start on a running service must fail, as must the second stop below.
            Assert.False(ServiceManager.StartService(name, 2000, ref err));
            Assert.True(ServiceManager.RestartService(name, 2000, ref err));
            Assert.True(ServiceManager.StopService(name, 2000, ref err));
            Assert.Equal("Stopped", Listed(name).State);
            Assert.False(ServiceManager.StopService(name, 2000, ref err));

            // The read-back below expects the display name, description and log-on account all to
            // have changed.
            Assert.True(ServiceManager.ChangeServiceSettings(true, true, true, name, "New display", "New description", @"DOM\bob", "pw", ref err), err);
            s = Listed(name);
            Assert.Equal(new[] { "New display", "New description", @"DOM\bob" }, new[] { s.DisplayName, s.Description, s.LogOnAs });

            // Removal is given the executable path the listing reported.
            Assert.True(ServiceManager.RemoveService(name, s.ExecutablePath, 2000, ref err), err);
            Assert.Null(Listed(name));
            // Removal must also delete the service's key under the manifest.
            Assert.Null(Registry.LocalMachine.OpenSubKey(Manifest + "\\" + name));

            // An account name with a space reaches the service executable whole.
            Assert.True(ServiceManager.InstallService(name, "T13 display", "31997@any", @"NT AUTHORITY\NETWORK SERVICE", "pw", exe, "", ref err), err);
            Assert.Equal(@"NT AUTHORITY\NETWORK SERVICE", Listed(name).LogOnAs);
            Assert.True(ServiceManager.RemoveService(name, exe, 2000, ref err), err);
        }
        finally
        {
            Environment.SetEnvironmentVariable("SERVICE_TABLE", null);
            // With false as the second argument, DeleteSubKeyTree does not throw when the key is
            // already gone, so cleanup works whether or not the test got that far.
            Registry.LocalMachine.DeleteSubKeyTree(Manifest + "\\" + name, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services\" + name, false);
            File.Delete(table);
        }
    }

    [Fact]
    public void NextPortIsTheLowestFreeFrom31450()
    {
        var services = new List<DbCapCommsService>();
        foreach (string port in new[] { "31450@any", "31452", "x31451" })
            services.Add(new DbCapCommsService { Port = port });
        // 31450@any takes 31450 and 31452 takes 31452, but x31451 is not read as a port, so 31451
        // is the lowest free one.
        Assert.Equal(31451, Call("NextPort", services));
        services.Add(new DbCapCommsService { Port = "31451@ANY" });
        // 31451@ANY counts despite the upper-case suffix, leaving 31450 to 31452 taken and 31453
        // next.
        Assert.Equal(31453, Call("NextPort", services));
    }
}
