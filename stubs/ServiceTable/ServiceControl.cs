// Stand-in for the service manager's controls on Mono, where ServiceController and WMI throw on
// Linux: Win32_Service.Change (System.Management) and ServiceController Status, Start, Stop and
// WaitForStatus (System.ServiceProcess), over the service table of ServiceTable.cs. Starting or
// stopping records the state; no process is started or stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public partial class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(SelectQuery query) : this(query.QueryString)
        {
        }
    }

    /// <summary>An instance path such as Win32_Service.Name='DbCapComms31450' (WQL escapes).</summary>
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    /// <summary>Method parameters, in or out: named values, null when unset.</summary>
    public class ManagementBaseObject
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// An unset name gives null here, whereas the indexer of System.Management throws
        /// ManagementException for a property the object does not have.
        /// </summary>
        public object this[string propertyName]
        {
            get { object value; return values.TryGetValue(propertyName, out value) ? value : null; }
            set { values[propertyName] = value; }
        }
    }

    public partial class ManagementObject : IDisposable
    {
        static readonly Regex ServicePath = new Regex(@"^Win32_Service\.Name='((?:[^'\\]|\\.)*)'$", RegexOptions.IgnoreCase);
        readonly string name;

        /// <summary>
        /// Only paths of the form Win32_Service.Name='…' are taken, and any other path throws
        /// NotSupportedException. System.Management binds a ManagementObject to a path of any WMI
        /// class.
        /// </summary>
        public ManagementObject(ManagementPath path) : this(ServiceTable.Find(Name(path)))
        {
            name = Name(path);
        }

        static string Name(ManagementPath path)
        {
            Match m = ServicePath.Match(path.Path);
            if (!m.Success)
                throw new NotSupportedException("Only Win32_Service instances are kept by this stand-in: " + path.Path);
            return Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1");
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            Bound(methodName);
            return new ManagementBaseObject();
        }

        /// <summary>Change: sets the display name and the account given (".\LocalSystem" is kept as LocalSystem).</summary>
        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            // Only DisplayName and StartName are applied, and options is ignored. WMI's Change
            // also applies its other parameters, such as StartMode, PathName and StartPassword.
            Bound(methodName);
            var result = new ManagementBaseObject();
            string display = (string)inParameters["DisplayName"], account = (string)inParameters["StartName"];
            if (account != null && account.Equals(@".\LocalSystem", StringComparison.OrdinalIgnoreCase))
                account = "LocalSystem";
            bool found = (display == null || ServiceTable.Update(name, 1, display)) && (account == null || ServiceTable.Update(name, 4, account));
            result["ReturnValue"] = found ? 0u : 8u;
            return result;
        }

        void Bound(string methodName)
        {
            // A service missing from the table throws InvalidOperationException here, where
            // System.Management throws ManagementException with the text Not found.
            if (properties == null)
                throw new InvalidOperationException("Not found");
            if (!methodName.Equals("Change", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only Win32_Service.Change is kept by this stand-in");
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Win32_Service's class methods (Create) are not kept: the services are created through advapi32.</summary>
    public class ManagementClass
    {
        /// <summary>
        /// The path is ignored and both methods throw, unlike System.Management, where
        /// Win32_Service's Create can be invoked through this class.
        /// </summary>
        public ManagementClass(string path)
        {
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            throw new NotSupportedException("Only Win32_Service.Change is kept by this stand-in");
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            throw new NotSupportedException("Only Win32_Service.Change is kept by this stand-in");
        }
    }

    static partial class ServiceTable
    {
        internal static int StateCode(string state)
        {
            return Array.IndexOf(States, state);
        }

        internal static Dictionary<string, object> Find(string name)
        {
            foreach (Dictionary<string, object> service in Services())
                if (((string)service["Name"]).Equals(name, StringComparison.OrdinalIgnoreCase))
                    return service;
            return null;
        }

        /// <summary>Sets one field of a service's row; false when there is no such service.</summary>
        internal static bool Update(string name, int field, string value)
        {
            if (!File.Exists(FileName))
                return false;
            string[] lines = File.ReadAllLines(FileName);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] f = lines[i].Split('\t');
                if (f.Length > field && f[0].Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    f[field] = Regex.Replace(value, "[\t\r\n]", " ");
                    lines[i] = string.Join("\t", f);
                    File.WriteAllLines(FileName, lines);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// As on Windows, the Description value of HKLM\SYSTEM\CurrentControlSet\Services\&lt;name&gt;
        /// (any letter case) is the service's description; else the one recorded in the table.
        /// </summary>
        static string Description(string name, string recorded)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + name))
                if (key != null)
                    foreach (string value in key.GetValueNames())
                        if (value.Equals("Description", StringComparison.OrdinalIgnoreCase))
                            return Convert.ToString(key.GetValue(value));
            return recorded;
        }
    }
}

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused
    }

    public class ServiceController
    {
        readonly string name;

        public ServiceController(string name)
        {
            this.name = name;
        }

        /// <summary>The Win32_Service state, read afresh each time.</summary>
        public ServiceControllerStatus Status
        {
            get
            {
                Dictionary<string, object> service = ServiceTable.Find(name);
                if (service == null)
                    throw new InvalidOperationException("Service " + name + " was not found on computer '.'.");
                return (ServiceControllerStatus)ServiceTable.StateCode((string)service["State"]);
            }
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot start service " + name + ": an instance of the service is already running.");
            ServiceTable.Update(name, 6, ((int)ServiceControllerStatus.Running).ToString());
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
                throw new InvalidOperationException("Cannot stop service " + name + ": the service has not been started.");
            ServiceTable.Update(name, 6, ((int)ServiceControllerStatus.Stopped).ToString());
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow >= end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(250);
            }
        }
    }
}
