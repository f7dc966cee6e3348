using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace DbCapture.Tests
{
    [Collection("Registry")]
    public class DbCapUtilTests
    {
        static readonly Type Program = Assembly.Load("DbCapUtil").GetType("DbCapUtil.Program");

        static object Call(string method, params object[] args)
        {
            return Program.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        static object Field(string name)
        {
            return Program.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        static string Captured(Func<object> run, out object result)
        {
            var output = new StringWriter();
            var saved = Console.Out;
            Console.SetOut(output);
            try { result = run(); }
            finally { Console.SetOut(saved); }
            return output.ToString();
        }

        // Main's parsing steps, in its order: -i, the command word, then the command's switches.
        static string Parse(out bool ok, params string[] args)
        {
            object result;
            string output = Captured(() =>
            {
                Call("GetShowID", new object[] { args });
                return Call("GetSwitches", Call("GetCommand", new object[] { args }), args);
            }, out result);
            ok = (bool)result;
            return output;
        }

        [Fact]
        public void SwitchesTakeGluedOrSeparateValuesAndDropTheProfileExtension()
        {
            bool ok;
            Parse(out ok, "accept", "-s127.0.0.1", "-o", "31450", "-ufred", "-p", "pw", "-dbcp", "Invoices.DBCP", "-d12");
            Assert.True(ok);
            Assert.Equal("127.0.0.1", Field("m_servername"));
            Assert.Equal(31450, Field("m_nserverport"));
            Assert.Equal("fred", Field("m_username"));
            Assert.Equal("Invoices", Field("m_dbcpname"));
            Assert.Equal(12, Field("m_ndocid"));

            // A sid stands in for the user name and password; -i is taken out before the switches.
            Assert.Equal("", Parse(out ok, "-i", "DEPOSIT", "-s", "h", "-o", "1", "-sid", "S1", "-doc", "@a.tif", "-y", "tif", "-dbcp", "P"));
            Assert.True(ok);
            Assert.Equal("S1", Field("m_sid"));
        }

        [Fact]
        public void SessionSwitchesAreCaseSensitiveAndTheRestIgnoreCase()
        {
            bool ok;
            Assert.Contains("Missing server name", Parse(out ok, "QUERY", "-S", "h", "-o", "1", "-u", "u", "-p", "p", "-dbcp", "P"));
            Assert.False(ok);
            Assert.Contains("Missing document ID", Parse(out ok, "REPROCESS", "-s", "h", "-o", "1", "-u", "u", "-p", "p", "-DBCP", "P", "-D", "5"));
            Assert.Equal("P", Field("m_dbcpname"));
            Parse(out ok, "Query", "-s", "h", "-o", "1", "-u", "u", "-p", "p", "-DbCp", "P", "-QRYOUT", "all", "-ApplyLocale", "true");
            Assert.True(ok);
            Assert.Equal("all", Field("m_qryouttype"));
            Assert.True((bool)Field("m_bapplylocale"));
            Assert.Contains("Illegal port specification.", Parse(out ok, "DELETE", "-s", "h", "-o", "x", "-u", "u", "-p", "p", "-dbcp", "P", "-d", "1"));
            Assert.Contains("Missing password", Parse(out ok, "VALIDATE", "-s", "h", "-o", "1", "-u", "u", "-dbcp", "P", "-d", "1"));
        }

        [Fact]
        public void DbLoginTagNamesTheEnvironmentAndMovesServerSwitchesToDbLogin()
        {
            bool ok;
            Parse(out ok, "QUERY", "-l", "Test:caputil", "-s", "127.0.0.1", "-o", "32001", "-u", "u", "-p", "p", "-dbcp", "P");
            Assert.True(ok);
            Assert.Equal("Test", Field("m_environment"));
            Assert.Equal("caputil", Field("m_dblitag"));
            Assert.Equal("127.0.0.1", Field("m_dbliserver"));
            Assert.Equal("32001", Field("m_dbliport"));
            Parse(out ok, "QUERY", "-l", "caputil", "-u", "u", "-p", "p", "-dbcp", "P");
            Assert.Equal("Live", Field("m_environment"));
            Assert.Contains("Invalid syntax for dblogin tag Test:", Parse(out ok, "QUERY", "-l", "Test:", "-u", "u", "-p", "p", "-dbcp", "P"));
            Assert.False(ok);
        }
    }
}
