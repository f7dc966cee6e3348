/*
 * Runs the installer component through the InstallUtil entry point loaded by reflection, and
 * checks its private style folder check on prepared folders. The install test builds a setup tree
 * with four style files and a login params file. It points the current user's style registry
 * values at a target folder holding one stale file, and restores those values and deletes the tree
 * afterwards. The class is in the Registry collection so it does not run alongside the other tests
 * there.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;
using TelvaNiaInstaller = TelvaNia.TelvaNia;

[Collection("Registry")]
public class TelvaNiaTests
{
    /// <summary>
    /// The four files the style folder check requires; MakeStyleDir writes the first n of them.
    /// </summary>
    static readonly string[] StyleFiles = { "Controls.isl", "favicon.ico", "Forms.vssf", "masterlogo.jpg" };

    /// <summary>
    /// Only a fresh random name under the temp folder; the folder itself is not created here.
    /// </summary>
    static string TempDir() { return Path.Combine(Path.GetTempPath(), "telvania" + Path.GetRandomFileName()); }

    static void MakeStyleDir(string dir, int files)
    {
        Directory.CreateDirectory(dir);
        foreach (string f in StyleFiles.Take(files))
            File.WriteAllText(Path.Combine(dir, f), "new " + f);
    }

    [Fact]
    public void InstallWritesRegistryAndRepairsStyleFolder()
    {
        // Run as the README runs it: the installutil stand-in with /Name=value switches typed with capitals.
        string root = TempDir(), setup = Path.Combine(root, "Setup"), target = Path.Combine(root, "Styles", "Current");
        MakeStyleDir(Path.Combine(setup, "Styles"), 4);
        File.WriteAllText(Path.Combine(setup, "dbloginserver.params"), "OldHost\r\n31000\r\n");
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(target, "Controls.isl"), "old");
        const string styleKey = @"HKEY_CURRENT_USER\Software\Version One\Style";
        // The old style values are saved so finally can put them back; a missing key gives null,
        // written back as an empty string.
        object oldPath = Registry.GetValue(styleKey, "StylePath", ""), oldStyle = Registry.GetValue(styleKey, "Style", "");
        Registry.SetValue(styleKey, "StylePath", Path.Combine(root, "Styles"));
        Registry.SetValue(styleKey, "Style", "Current");
        try
        {
            // Main is a non-public static method, so it is found with BindingFlags and called with
            // the string array wrapped in an object array.
            MethodInfo main = Assembly.Load("InstallUtil").GetType("InstallUtil").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            // Main returns 0 on success. The switches set login server and port, source folder,
            // saving and UI level, and the last argument is the installer assembly.
            Assert.Equal(0, main.Invoke(null, new object[] { new[] { "/LoginServerName=LoginHost.Example",
                "/LoginServerPort=32123", "/SourceDir=" + setup, "/SaveSettings=1", "/UILevel=3",
                typeof(TelvaNiaInstaller).Assembly.Location } }));

            const string loginKey = @"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin";
            Assert.Equal("LoginHost.Example", Registry.GetValue(loginKey, "ServerName", null));
            Assert.Equal("32123", Registry.GetValue(loginKey, "ServerPort", null));
            // The params file in the source folder is rewritten with the new host and port in
            // place of the old ones.
            Assert.Equal(new[] { "LoginHost.Example", "32123" }, File.ReadAllLines(Path.Combine(setup, "dbloginserver.params")));
            // Every style file in the target now holds the setup copy, including the stale
            // Controls.isl.
            foreach (string f in StyleFiles)
                Assert.Equal("new " + f, File.ReadAllText(Path.Combine(target, f)));

            // Without a UI level the settings are saved all the same.
            Assert.Equal(0, main.Invoke(null, new object[] { new[] { "/LoginServerName=LoginHost.Example",
                "/LoginServerPort=32124", "/SourceDir=" + setup, "/SaveSettings=1", typeof(TelvaNiaInstaller).Assembly.Location } }));
            Assert.Equal("32124", Registry.GetValue(loginKey, "ServerPort", null));
        }
        finally
        {
            Registry.SetValue(styleKey, "StylePath", oldPath ?? "");
            Registry.SetValue(styleKey, "Style", oldStyle ?? "");
            Directory.Delete(root, true);
        }
    }

    [Theory]
    [InlineData(-1, "NotPresent")]
    [InlineData(3, "Damaged")]
    [InlineData(4, "Complete")]
    public void StyleFolderStateNeedsEveryFile(int files, string state)
    {
        string dir = TempDir();
        // -1 means the folder is never made, which must report NotPresent; three of four files
        // report Damaged.
        if (files >= 0)
            MakeStyleDir(dir, files);
        MethodInfo check = typeof(TelvaNiaInstaller).GetMethod("CheckStyleDir", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(state, check.Invoke(new TelvaNiaInstaller(), new object[] { dir }).ToString());
        if (files >= 0)
            Directory.Delete(dir, true);
    }
}
