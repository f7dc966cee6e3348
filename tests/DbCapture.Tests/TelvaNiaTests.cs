using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;
using TelvaNiaInstaller = TelvaNia.TelvaNia;

[Collection("Registry")]
public class TelvaNiaTests
{
    static readonly string[] StyleFiles = { "Controls.isl", "favicon.ico", "Forms.vssf", "masterlogo.jpg" };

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
        string root = TempDir(), target = Path.Combine(root, "styles", "Current");
        MakeStyleDir(Path.Combine(root, "setup", "Styles"), 4);
        Directory.CreateDirectory(target);
        File.WriteAllText(Path.Combine(target, "Controls.isl"), "old");
        const string styleKey = @"HKEY_CURRENT_USER\Software\Version One\Style";
        object oldPath = Registry.GetValue(styleKey, "StylePath", ""), oldStyle = Registry.GetValue(styleKey, "Style", "");
        Registry.SetValue(styleKey, "StylePath", Path.Combine(root, "styles"));
        Registry.SetValue(styleKey, "Style", "Current");
        try
        {
            TelvaNiaInstaller installer = new TelvaNiaInstaller();
            installer.Context = new InstallContext(null, new[] { "LoginServerName=loginhost",
                "LoginServerPort=32123", "SourceDir=" + Path.Combine(root, "setup"), "UILevel=3" });
            installer.Install(new Hashtable());

            const string loginKey = @"HKEY_LOCAL_MACHINE\Software\Version One\DbLogin";
            Assert.Equal("loginhost", Registry.GetValue(loginKey, "ServerName", null));
            Assert.Equal("32123", Registry.GetValue(loginKey, "ServerPort", null));
            foreach (string f in StyleFiles)
                Assert.Equal("new " + f, File.ReadAllText(Path.Combine(target, f)));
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
        if (files >= 0)
            MakeStyleDir(dir, files);
        MethodInfo check = typeof(TelvaNiaInstaller).GetMethod("CheckStyleDir", BindingFlags.NonPublic | BindingFlags.Instance);
        Assert.Equal(state, check.Invoke(new TelvaNiaInstaller(), new object[] { dir }).ToString());
        if (files >= 0)
            Directory.Delete(dir, true);
    }
}
