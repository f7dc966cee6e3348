// Stand-in for Windows cmd.exe with "netsh http add sslcert" / "netsh http delete sslcert", the lines
// SSLConfig (014) writes to cmd.exe's standard input. Arguments are ignored, as cmd.exe ignores them
// without /c or /k. The bindings are kept in a text file, one "ipport certhash appid" line each:
// $NETSH_SSLCERT_FILE, else sslcert.txt beside this exe.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

class Cmd
{
    static void Main()
    {
        string file = Environment.GetEnvironmentVariable("NETSH_SSLCERT_FILE")
            ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sslcert.txt");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(">" + line);
            string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            if (w[0].ToLowerInvariant() != "netsh")
            {
                Console.WriteLine("'{0}' is not recognized as an internal or external command,\noperable program or batch file.", w[0]);
                continue;
            }
            string verb = string.Join(" ", w.Skip(1).Take(3)).ToLowerInvariant();
            if (verb != "http add sslcert" && verb != "http delete sslcert")
            {
                Console.WriteLine("The following command was not found: {0}.", string.Join(" ", w.Skip(1)));
                continue;
            }
            Console.WriteLine();
            Console.WriteLine(Run(file, verb == "http add sslcert", w.Skip(4)));
            Console.WriteLine();
        }
    }

    static string Run(string file, bool add, IEnumerable<string> args)
    {
        var tags = new Dictionary<string, string>();
        foreach (string a in args)
        {
            int eq = a.IndexOf('=');
            if (eq <= 0 || eq == a.Length - 1) return "The parameter is incorrect.";
            tags[a.Substring(0, eq).ToLowerInvariant()] = a.Substring(eq + 1);
        }
        string ipport, hash = "", appid = "";
        // certhash is stored as given without a check, whereas netsh requires it to name a
        // certificate in the machine store. Other tags, such as certstorename, are accepted and
        // ignored.
        if (!tags.TryGetValue("ipport", out ipport) || add && (!tags.TryGetValue("certhash", out hash) || !tags.TryGetValue("appid", out appid)))
            return "One or more essential parameters were not entered.\nVerify the required parameters, and reenter them.";
        int colon = ipport.LastIndexOf(':');
        IPAddress ip; ushort port; Guid g;
        if (colon < 0 || !IPAddress.TryParse(ipport.Substring(0, colon), out ip) || !ushort.TryParse(ipport.Substring(colon + 1), out port)
            || add && !Guid.TryParse(appid, out g))
            return "The parameter is incorrect.";
        var lines = File.Exists(file) ? File.ReadAllLines(file).ToList() : new List<string>();
        bool exists = lines.Any(l => l.Split(' ')[0] == ipport);
        if (add)
        {
            if (exists) return "SSL Certificate add failed, Error: 183\nCannot create a file when that file already exists.";
            File.AppendAllText(file, ipport + " " + hash + " " + appid + Environment.NewLine);
            return "SSL Certificate successfully added";
        }
        if (!exists) return "SSL Certificate deletion failed, Error: 2\nThe system cannot find the file specified.";
        File.WriteAllLines(file, lines.Where(l => l.Split(' ')[0] != ipport));
        return "SSL Certificate successfully deleted";
    }
}
