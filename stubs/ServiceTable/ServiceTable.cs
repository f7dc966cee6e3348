// Stand-in for WMI (System.Management) on Mono, where the framework's WMI throws
// NotImplementedException: WQL selects on Win32_Service answered from the service table that
// servicetable.c keeps for the advapi32 service calls (one service a line, tab-separated).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    public partial class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// Names must match in letter case, and an unknown name throws KeyNotFoundException. WMI
        /// matches property names in any letter case and throws ManagementException.
        /// </summary>
        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    /// <summary>Runs "SELECT … FROM Win32_Service [WHERE Property = value]".</summary>
    public partial class ManagementObjectSearcher : IDisposable
    {
        static readonly Regex Wql = new Regex(@"^\s*select\s+.+?\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*('(?:[^'\\]|\\.)*'|\S+))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>
        /// Only Win32_Service with at most one Property = value test is understood, and other WQL
        /// throws ArgumentException or NotSupportedException; WMI also takes AND, OR, LIKE and
        /// other classes. The selected property list is ignored, so each row carries all its
        /// properties.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(query);
            if (!m.Success)
                throw new ArgumentException("Invalid query: " + query);
            if (!m.Groups[1].Value.Equals("Win32_Service", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only Win32_Service is kept by this stand-in");
            string value = m.Groups[3].Value;
            if (value.StartsWith("'"))
                value = Regex.Replace(value.Substring(1, value.Length - 2), @"\\(.)", "$1");
            var found = new List<ManagementObject>();
            foreach (Dictionary<string, object> service in ServiceTable.Services())
            {
                string key = null;
                foreach (string name in service.Keys)
                    if (name.Equals(m.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                        key = name;
                if (!m.Groups[2].Success || (key != null && string.Equals(Convert.ToString(service[key]), value, StringComparison.OrdinalIgnoreCase)))
                    found.Add(new ManagementObject(service));
            }
            return new ManagementObjectCollection(found);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The service table file, read as Win32_Service rows. A service's ProcessId is that of a live
    /// mono-service process hosting its binary (mono-service's -m:&lt;name&gt; picks one of several
    /// services sharing a binary); such a service is Running, the others keep their recorded state.
    /// </summary>
    static partial class ServiceTable
    {
        static readonly string[] States = { "Unknown", "Stopped", "Start Pending", "Stop Pending", "Running", "Continue Pending", "Pause Pending", "Paused" };
        static readonly string[] StartModes = { "Boot", "System", "Auto", "Manual", "Disabled" };

        internal static string FileName
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("SERVICE_TABLE");
                return string.IsNullOrEmpty(file) ? "/var/lib/servicetable/services.tsv" : file;
            }
        }

        internal static List<Dictionary<string, object>> Services()
        {
            var services = new List<Dictionary<string, object>>();
            if (!File.Exists(FileName))
                return services;
            List<string[]> programs = Programs();
            foreach (string line in File.ReadAllLines(FileName))
            {
                string[] f = line.Split('\t');
                if (f.Length < 7)
                    continue;
                uint pid = 0;
                foreach (string[] p in programs)
                    if (p[1] == f[2].Trim('"') && (p[2] == null || p[2].Equals(f[0], StringComparison.OrdinalIgnoreCase)) && pid == 0)
                        pid = uint.Parse(p[0]);
                int state, start;
                int.TryParse(f[6], out state);
                int.TryParse(f[3], out start);
                // Only these eight properties exist, unlike WMI's Win32_Service, which has many
                // more.
                services.Add(new Dictionary<string, object> {
                    { "Name", f[0] }, { "DisplayName", f[1] }, { "PathName", f[2] },
                    { "StartMode", start >= 0 && start < StartModes.Length ? StartModes[start] : "Unknown" },
                    { "StartName", f[4] }, { "Description", Description(f[0], f[5]) },
                    { "State", pid != 0 ? "Running" : States[state >= 0 && state < States.Length ? state : 0] },
                    { "ProcessId", pid } });
            }
            return services;
        }

        // Each live mono-service process as { pid, program path, its -m: name or null }, the program
        // being the first argument past mono's options and mono-service.exe with its options.
        static List<string[]> Programs()
        {
            var programs = new List<string[]>();
            if (!Directory.Exists("/proc"))
                return programs;
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid))
                    continue;
                try
                {
                    string[] args = File.ReadAllText(Path.Combine(dir, "cmdline")).Split('\0');
                    string logname = null;
                    bool hosted = false;
                    for (int i = 1; i < args.Length && args[i] != ""; i++)
                    {
                        if (args[i].StartsWith("-m:"))
                            logname = args[i].Substring(3);
                        if (Path.GetFileName(args[i]) == "mono-service.exe")
                            hosted = true;
                        else if (!args[i].StartsWith("-"))
                        {
                            if (hosted)
                                programs.Add(new[] { pid.ToString(), Path.GetFullPath(Path.Combine(Cwd(dir), args[i])), logname });
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // the process ended or is not ours to read
                }
            }
            return programs;
        }

        [DllImport("libc", SetLastError = true)]
        static extern int readlink(string path, byte[] buffer, int size);

        static string Cwd(string procdir)
        {
            var buffer = new byte[4096];
            int n = readlink(Path.Combine(procdir, "cwd"), buffer, buffer.Length);
            if (n < 0)
                throw new IOException("cannot read " + procdir + "/cwd");
            return Encoding.UTF8.GetString(buffer, 0, n);
        }
    }
}
