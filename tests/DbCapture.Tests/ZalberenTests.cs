using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The ZALBEREN libraries (001, 002) as DbCapExport joins them, run in tests/ZalberenHost: MessageFactory
/// looks for the language assembly under the exe's folder, and the exe's App.config holds the settings.
/// In the "Registry" collection: it starts processes, which must not overlap the tests there that set
/// environment variables (setenv beside a reading thread can lose DISPLAY).
/// </summary>
[Collection("Registry")]
public class ZalberenTests
{
    private static readonly string HostDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "ZalberenHost"));

    private static string[] Run(params string[] args)
    {
        ProcessStartInfo psi = new ProcessStartInfo("mono", "ZalberenHost.exe " + string.Join(" ", args))
        {
            WorkingDirectory = HostDir, UseShellExecute = false, RedirectStandardOutput = true,
            StandardOutputEncoding = System.Text.Encoding.UTF8,
        };
        // A culture without a language assembly: SetLocalization falls back to en-GB.
        psi.EnvironmentVariables["LANG"] = "en_US.UTF-8";
        psi.EnvironmentVariables.Remove("LC_ALL");
        using (Process p = Process.Start(psi))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            return output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

    private static string Log()
    {
        // The listener's file name gets the user's name as prefix.
        return File.ReadAllText(Directory.GetFiles(HostDir, "*trace.log").Single());
    }

    [Fact]
    public void MessageIsLookedUpInTwoCultures()
    {
        Assert.Equal(new[] { "Cancel", "Annuler" }, Run("messages"));
    }

    [Fact]
    public void MissingKeyGivesEmptyOrTheDefault()
    {
        Assert.Equal(new[] { "[]default" }, Run("missing"));
    }

    [Fact]
    public void FormTextsAndGridCaptionsFollowTheCulture()
    {
        Assert.Equal(new[] { "Export to DbCapture", "Export vers DbCapture|designer|Et" }, Run("form"));
    }

    [Fact]
    public void ExceptionIsLoggedByPolicy()
    {
        string id = Guid.NewGuid().ToString("N");
        Assert.Equal(new[] { "False" }, Run("exception", id));
        Assert.Matches("Error General: -+\\s+Message: " + id + " \\s+StackTrace:\\s+Message: inner ", Log());
    }

    [Fact]
    public void LoggingHelperWritesThroughFlatFileListener()
    {
        string id = Guid.NewGuid().ToString("N");
        Run("log", id);
        Assert.Matches("----------\r?\n\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d Error General: " + id, Log());
    }

    [Fact]
    public void CompositeFactoryCreatesFromConfiguredFactories()
    {
        Assert.Equal(new[] { "http://127.0.0.1/|True" }, Run("factory"));
    }
}
