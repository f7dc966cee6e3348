/*
 * Runs the SSLConfig console dialog in-process, feeding typed answers and reading the bindings
 * that the netsh in bin/cmd records in a temporary file. Run redirects the console, PATH and the
 * bindings-file variable for one dialog and restores them afterwards.
 */
using System;
using System.IO;
using SSLConfig;
using Xunit;

// SSLConfig (014) through its own prompts, with the cmd.exe/netsh stand-in (bin/cmd) on PATH.
[Collection("Registry")]
public class SSLConfigTests
{
    const string Hash = "0123456789abcdef0123456789abcdef01234567";

    static string Run(string input, string bindings)
    {
        // The bin/cmd folder goes first on PATH, so its commands are found before any others.
        string path = Environment.GetEnvironmentVariable("PATH"), cmd = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "cmd"));
        TextReader inp = Console.In; TextWriter outp = Console.Out;
        var output = new StringWriter();
        try
        {
            Environment.SetEnvironmentVariable("PATH", cmd + Path.PathSeparator + path);
            Environment.SetEnvironmentVariable("NETSH_SSLCERT_FILE", bindings);
            Console.SetIn(new StringReader(input)); Console.SetOut(output);
            // Constructing ConfigSSLPort runs the whole dialog against the redirected input.
            new ConfigSSLPort();
        }
        finally
        {
            // Restoring in finally keeps a failing dialog from leaving the console and PATH
            // redirected.
            Console.SetIn(inp); Console.SetOut(outp);
            Environment.SetEnvironmentVariable("PATH", path);
            Environment.SetEnvironmentVariable("NETSH_SSLCERT_FILE", null);
        }
        return output.ToString();
    }

    [Fact]
    public void BindsTwoPortsThenDeletesThem()
    {
        string file = Path.GetTempFileName();
        // The answers are: action 1, the IP, a port count of 2, both ports, then the thumbprint.
        string o = Run("1\n127.0.0.1\n2\n8443\n8444\n" + Hash + "\n", file);
        Assert.Equal(new[] { "127.0.0.1:8443 " + Hash + " {00000000-0000-0000-0000-000000000000}", "127.0.0.1:8444 " + Hash + " {00000000-0000-0000-0000-000000000000}" }, File.ReadAllLines(file));
        Assert.Contains("SSL Certificate successfully added", o);
        o = Run("2\n127.0.0.1\n2\n8443\n8444\n", file);
        Assert.Empty(File.ReadAllLines(file));
        Assert.Contains("SSL Certificate successfully deleted", o);
        // A thumbprint in capitals, as certificate viewers show it, is bound as typed.
        Run("1\n127.0.0.1\n1\n8443\n" + Hash.ToUpper() + "\n", file);
        Assert.Equal(new[] { "127.0.0.1:8443 " + Hash.ToUpper() + " {00000000-0000-0000-0000-000000000000}" }, File.ReadAllLines(file));
        File.Delete(file);
    }

    [Fact]
    public void BadAnswersAreAskedAgain()
    {
        string file = Path.GetTempFileName();
        string o = Run("\n3\n1\n300.1.1.1\n127.0.0.1\n2\n80\nabc\n8443\n8443\n8444\nXYZ\n" + Hash + "\n", file);
        foreach (string m in new[] { "Enter value can't be blank.", "Enter value should be 1 or 2.", "This is not a valid IP address.",
            "8443 port number is already enter.", "This is not a valid Certificate Thumbprint." })
            Assert.Contains(m, o);
        // Splitting on the prompt gives one piece more than the number of times it appears.
        Assert.Equal(2, o.Split(new[] { "Enter Port Number between 1024 to 65535." }, StringSplitOptions.None).Length - 1);
        Assert.Equal(2, File.ReadAllLines(file).Length);
        Assert.DoesNotContain("unknon error", o);
        File.Delete(file);
    }
}
