// Stand-in for the .NET Framework's installutil.exe, the host that runs an assembly's installer
// classes. Mono's own copy (/usr/lib/mono/4.5/installutil.exe) cannot stand in: it rejects
// /Name=value switches and never hands the installer a Context.
// Usage: InstallUtil.exe [/u] [/Name=value ...] Assembly.dll ...
// Runs each [RunInstaller(true)] Installer of the assemblies with the switches as Context
// parameters: Install then Commit, or Uninstall with /u.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Reflection;

static class InstallUtil
{
    static int Main(string[] args)
    {
        List<string> switches = new List<string>();
        List<string> assemblies = new List<string>();
        bool uninstall = false;
        foreach (string arg in args)
        {
            if (!arg.StartsWith("/") && !arg.StartsWith("-") || File.Exists(arg)) // an absolute path starts with '/' here
                assemblies.Add(arg);
            else if (arg.Substring(1).ToLower() == "u" || arg.Substring(1).ToLower() == "uninstall")
                uninstall = true;
            else
                switches.Add(arg.Substring(1)); // Mono's InstallContext keeps a leading '/' in the name
        }
        if (assemblies.Count == 0)
        {
            Console.Error.WriteLine("Usage: InstallUtil.exe [/u] [/Name=value ...] Assembly.dll ...");
            return 1;
        }
        foreach (string path in assemblies)
            foreach (Type t in Assembly.LoadFrom(path).GetTypes())
            {
                RunInstallerAttribute ria = (RunInstallerAttribute)Attribute.GetCustomAttribute(
                    t, typeof(RunInstallerAttribute));
                if (!t.IsSubclassOf(typeof(Installer)) || ria == null || !ria.RunInstaller)
                    continue;
                Installer installer = (Installer)Activator.CreateInstance(t);
                installer.Context = new InstallContext(null, switches.ToArray());
                foreach (string s in switches) // Mono's InstallContext lowercases the values too
                    if (s.IndexOf('=') > 0)
                        installer.Context.Parameters[s.Substring(0, s.IndexOf('='))] = s.Substring(s.IndexOf('=') + 1);
                Hashtable state = new Hashtable();
                Console.WriteLine("{0} {1}", uninstall ? "Uninstalling" : "Installing", t.FullName);
                if (uninstall)
                    installer.Uninstall(state);
                else
                {
                    installer.Install(state);
                    installer.Commit(state);
                }
            }
        Console.WriteLine("Done.");
        return 0;
    }
}
