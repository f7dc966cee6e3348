/*
 * Manages one Windows service. It reads the service's settings through a WMI Win32_Service query
 * plus a port value in the registry. It installs and removes the service by running the service
 * executable with command-line switches, or through WMI create and delete. It starts, stops and
 * restarts the service with ServiceController and changes its account and display name through the
 * WMI Change method. The executable-based paths decide success only by scanning the program's
 * console output for "FAILED". Most operations report failure as a false return plus text in the
 * ref strerrmsg argument; GetService and the executable paths let exceptions escape.
 */
using System;
using System.ServiceProcess;
using System.Management;
using System.Diagnostics;

using QuaneRo;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using System.IO;

namespace DbCapCommsConfig
{
    public class ServiceManager
    {
        /// <summary>
        /// Numbered 0 to 3 in declaration order and passed as the ErrorControl argument of the WMI
        /// create call.
        /// </summary>
        public enum OnError : int
        {
            UserIsNotNotified = 0,
            UserIsNotified,
            SystemRestartedLastGoodConfiguraion,
            SystemAttemptStartWithGoodConfiguration
        }
        /// <summary>
        /// Only the member name is used: create receives the text "Automatic", not its number.
        /// </summary>
        public enum StartMode : int
        {
            Boot = 0,
            System,
            Automatic,
            Manual,
            Disabled
        }
        /// <summary>
        /// Bit-flag values; only OwnProcess (16) is passed to create.
        /// </summary>
        public enum ServiceType : uint
        {
            KernelDriver = 1,
            FileSystemDriver = 2,
            Adapter = 4,
            RecognizerDriver = 8,
            OwnProcess = 16,
            ShareProcess = 32,
            Interactive = 256
        }
        /// <summary>
        /// Numbered 0 to 25 in declaration order so the integer ReturnValue from the WMI create,
        /// delete and Change calls can be turned into a name, e.g. 2 becomes AccessDenied and 15
        /// becomes ServiceLogonFailure.
        /// </summary>
        public enum ReturnValue : int
        {
            Success = 0,
            NotSupported,
            AccessDenied,
            DependentServicesRunning,
            InvalidServiceControl,
            ServiceCannotAcceptControl,
            ServiceNotActive,
            ServiceRequestTimeout,
            UnknownFailure,
            PathNotFound,
            ServiceAlreadyRunning,
            ServiceDatabaseLocked,
            ServiceDependencyDeleted,
            ServiceDependencyFailure,
            ServiceDisabled,
            ServiceLogonFailure,
            ServiceMarkedForDeletion,
            ServiceNoThread,
            StatusCircularDependency,
            StatusDuplicateName,
            StatusInvalidName,
            StatusInvalidParameter,
            StatusInvalidServiceAccount,
            StatusServiceExists,
            ServiceAlreadyPaused,
            ServiceNotFound
        }

        /// <summary>
        /// Looks the service up by exact name and returns null when WMI finds no match. Name is
        /// copied from the argument rather than read from WMI.
        /// </summary>
        public static DbCapCommsService GetService(string servicename)
        {
            DbCapCommsService info = null;
            // The name is escaped so a quote inside it cannot end the WQL string literal, e.g.
            // O'Neil is sent as O\'Neil.
            SelectQuery query = new SelectQuery(String.Format("select name, displayname, description, startname, startmode, state, status, processid, pathname from Win32_Service where name = '{0}'", EscapeWql(servicename)));
            using (ManagementObjectSearcher objects = new ManagementObjectSearcher(query))
            {
                objects.Get();
                foreach (ManagementObject o in objects.Get())
                {
                    info = new DbCapCommsService();
                    info.Name = servicename;
                    info.DisplayName = (string)o["DisplayName"];
                    info.LogOnAs = (string)o["StartName"];
                    info.State = (string)o["State"];
                    info.StartupType = (string)o["StartMode"];
                    // WMI quotes PathName when the path holds spaces; trimming the quote
                    // characters leaves a plain file path, so "C:\Program Files\svc.exe" in quotes
                    // becomes C:\Program Files\svc.exe.
                    info.ExecutablePath = ((string)o["PathName"]).Trim('"');
                    info.Description = (string)o["Description"];

                    string path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + servicename + "\\Settings";
                    // The port is stored under the service's own Settings subkey; "31450" is
                    // passed as the fallback value for the lookup.
                    info.Port = RegEdit.GetSetting(path, "port", "31450");


                    // Only the first matching row is used.
                    break;
                }
            }
            return info;
        }

        public static bool InstallService(string servicename, string displayname, string port, string servicestartname, string password, String filename, string description, ref string strerrmsg)
        {
            bool instsvc = false;

            RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\ElviRa\DbCapComms\Settings", "UseExeInstall", "0");
            // The display name is wrapped in quotes so a name containing spaces reaches the
            // executable as a single positional argument after -install.
            instsvc = InstallServiceExe(servicename,"\""+displayname+"\"", port, servicestartname, password, filename, 
                description, ref strerrmsg);

            return instsvc;
        }

        /// <summary>
        /// Builds the command line for the service executable. Switch values follow their switch
        /// with no space, so name "Cap1" gives "-nameCap1". A full example is " -nameCap1
        /// "-userDOM\bob" "-passxyz" "-desc Text" -install "Cap 1" 31450".
        /// </summary>
        public static bool InstallServiceExe(string name, String displayname, string port, string servicestartname, string password, String filename, string description, ref string strerrmsg)
        {
            string sprocarg;
            string sservicename = name;
            sprocarg = "";
            sprocarg = sprocarg + " -name" + name;
            if (!String.IsNullOrEmpty(servicestartname))
            {
                // The whole switch, value included, is quoted so an account such as DOM\first last
                // stays one argument; the password switch is added only when an account is given.
                sprocarg = sprocarg + " " + "\"-user" + servicestartname + "\"";
                if (!String.IsNullOrEmpty(password))
                {
                    sprocarg = sprocarg + " " + "\"-pass" + password + "\"";
                }
            }
            if (!String.IsNullOrEmpty(description))
            {
                sprocarg = sprocarg + " " + "\"-desc " + description + "\"";
            }
            sprocarg = sprocarg + " " +"-install";
            // Display name and port are positional and follow -install in that order, so the
            // executable tells them apart by position.
            if (!String.IsNullOrEmpty(displayname))
            {
                sprocarg = sprocarg + " " + displayname;
            }
            if (!String.IsNullOrEmpty(port))
            {
                sprocarg = sprocarg + " " + port;
            }
           
            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.CreateNoWindow = true;
            // UseShellExecute must be false for RedirectStandardOutput to be allowed.
            procInfo.UseShellExecute = false;
            procInfo.FileName = filename;  
            procInfo.Arguments = sprocarg;
            procInfo.RedirectStandardOutput = true;
            string strmsg = "";
            using (Process c = Process.Start(procInfo))
            {
                // Output is read to the end before WaitForExit; waiting first could stall once the
                // child fills the pipe buffer and blocks on writing.
                strmsg = c.StandardOutput.ReadToEnd();
                c.WaitForExit();
            }

            // The exit code is not consulted; the outcome rests only on the text scan in
            // ErrorReported.
            if (ErrorReported(strmsg, ref strerrmsg))
            {
                return false;
            }
            // The description is written into the service's registry key only after the executable
            // reported no failure.
            RegEdit.SaveSetting(
                @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + sservicename,
                "description", description);

            return true;
        }

        public static bool InstallServiceWMI(string displayname, string port, string servicestartname, string password, String filename, string description, ref string strerrmsg)
        {


            string servicename;
  
            // The service name comes from the file name, e.g. C:\svc\DbCapComms.exe gives
            // DbCapComms.
            servicename = Path.GetFileNameWithoutExtension(filename);

            ManagementClass managementClass = new ManagementClass("Win32_Service");
            ManagementBaseObject inParams = managementClass.GetMethodParameters("create");
            inParams["Name"] = servicename;
            inParams["DisplayName"] = displayname;
            // Quoting PathName keeps a path with spaces from being split into an executable plus
            // arguments.
            inParams["PathName"] = "\"" + filename + "\"";
            inParams["StartMode"] = StartMode.Automatic.ToString();
            inParams["ServiceType"] = ServiceType.OwnProcess;
            inParams["ErrorControl"] = OnError.UserIsNotNotified;

            // With no account, the service runs as LocalSystem with desktop interaction and an
            // empty password; otherwise it runs as the given account without desktop interaction.
            if (String.IsNullOrEmpty(servicestartname))
            {
                inParams["StartName"] = ".\\LocalSystem";
                inParams["StartPassword"] = "";
                inParams["DesktopInteract"] = "True";
            }
            else
            {
                inParams["StartName"] = servicestartname;
                inParams["StartPassword"] = password;
                inParams["DesktopInteract"] = "False";
            }
            inParams["LoadOrderGroup"] = null;
            inParams["LoadOrderGroupDependencies"] = null;
            inParams["ServiceDependencies"] = null;

            try
            {
                ManagementBaseObject outParams = managementClass.InvokeMethod("create", inParams, null);

                // The numeric result is turned into text and parsed back as the enum, so 0 becomes
                // Success; a number above 25 also parses and prints as its digits.
                ReturnValue result = (ReturnValue)Enum.Parse(typeof(ReturnValue), outParams["ReturnValue"].ToString());
                if (result != ReturnValue.Success)
                {
                    strerrmsg = "Create service error reported " + result.ToString();
                    return false;
                }
                // Registry writes run only after create succeeded; port and display name go to the
                // Settings subkey that GetService reads the port from.
                RegEdit.SaveSetting(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + servicename,
                    "description", description);

                RegEdit.SaveSetting(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + servicename + "\\Settings",
                    "port", port);

                RegEdit.SaveSetting(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + servicename + "\\Settings",
                    "displayname", displayname);

                return true;
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is handed back as the message.
                strerrmsg = ex.ToString();
                return false;
            }
        }



        /// <summary>
        /// Binds straight to the instance by its key path and calls delete; a missing service shows
        /// up as an exception caught below.
        /// </summary>
        public static bool RemoveServiceWMI(string servicename, ref string strerrmsg)
        {
            string path = string.Format("Win32_Service.Name='{0}'", EscapeWql(servicename));
            using (ManagementObject service = new ManagementObject(new ManagementPath(path)))
            {
                try
                {
                    ManagementBaseObject outParams = service.InvokeMethod("delete", null, null);
                    ReturnValue result = (ReturnValue)Enum.Parse(typeof(ReturnValue), outParams["ReturnValue"].ToString());
                    if (result != ReturnValue.Success)
                    {
                        strerrmsg = "Remove service error reported " + result.ToString();
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    strerrmsg = ex.ToString();
                    return false;
                }
            }
        }

        public static bool RemoveService(string servicename, string filename, int timeoutMilliseconds, ref string strerrmsg)
        {
            bool bstop = false;
            RegEdit.GetSetting(@"HKEY_LOCAL_MACHINE\Software\ElviRa\DbCapComms\Settings", "UseExeInstall", "0");
            // Removal always goes through the service executable.
            bstop = RemoveServiceExe(servicename, filename, ref strerrmsg);


            return bstop;
        }

        public static bool RemoveServiceExe(string name, String filename, ref string strerrmsg)
        {
            string sprocarg;
            // Produces, for name Cap1, "-nameCap1 -remove".
            sprocarg = String.Format("-name{0} -remove", name);

            ProcessStartInfo procInfo = new ProcessStartInfo();
            procInfo.CreateNoWindow = true;
            procInfo.UseShellExecute = false;
            procInfo.FileName = filename;  
            procInfo.Arguments = sprocarg;
            procInfo.RedirectStandardOutput = true;
            string strmsg = "";
            using (Process c = Process.Start(procInfo))
            {
                strmsg = c.StandardOutput.ReadToEnd();
                c.WaitForExit();
            }

            // As with install, a line containing "FAILED" in the output marks the removal as
            // failed.
            if (ErrorReported(strmsg, ref strerrmsg))
            {
                return false;
            }

            return true;

        }

        /// <summary>
        /// Start throws when the service is already running or cannot be found, and WaitForStatus
        /// throws when the timeout passes first; all of these end in the same fixed message and
        /// false.
        /// </summary>
        public static bool StartService(string serviceName, int timeoutMilliseconds, ref string strerrmsg)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                
                return true;
            }
            catch (Exception)
            {
                strerrmsg = "Failed to start service.";
                return false;
            }
        }
        public static bool StopService(string serviceName, int timeoutMilliseconds, ref string strerrmsg)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                return true;
            }
            catch (Exception)
            {
                strerrmsg = "Failed to stop service.";
                return false;
            }
        }
        /// <summary>
        /// The stop and the start each get the full timeout, so the whole call can take up to twice
        /// timeoutMilliseconds. A service that is already stopped makes Stop throw, so the restart
        /// reports failure without starting it.
        /// </summary>
        public static bool RestartService(string serviceName, int timeoutMilliseconds, ref string strerrmsg)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);

                service.Start();
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);

                return true;
            }
            catch (Exception)
            {
                strerrmsg = "Failed to restart service.";
                return false;
            }
        }

        /// <summary>
        /// Splits on \n and trims each line, which also drops the \r of CRLF output. Matching is
        /// case-insensitive through ToUpper, and the first line containing FAILED becomes the
        /// message, e.g. "Install failed: access denied\r" gives "Install failed: access denied".
        /// </summary>
        private static bool ErrorReported(string report, ref string msg)
        {
            string[] lines = report.Split('\n');
            foreach (string line in lines)
            {
                string sline = line.Trim();
                if (sline.ToUpper().IndexOf("FAILED") >= 0)
                {
                    msg = sline;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped; the reverse order would double the
        /// backslash just added for each quote. Example: a\b'c becomes a\\b\'c. Null is returned
        /// unchanged.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Adds the local-machine prefix when the name has no backslash or starts with one, e.g.
        /// bob becomes .\bob. DOM\bob is left as it is, and null or empty input is untouched.
        /// </summary>
        private static void MissingDomainFormat(ref string logonas)
        {
            int slashpos = 0;
            if (String.IsNullOrEmpty(logonas))
            {
                return;
            }
            slashpos = logonas.IndexOf('\\');
            if (slashpos <= 0)
            {
                logonas = ".\\" + logonas;
            }
        }

        private static bool ValidateUser(string logonas, string password, ref string strerrmsg)
        {
            string suser = "";
            string sdomain = "";
            int iandposn = 0;
            bool ok = false;
            iandposn = logonas.IndexOf('\\');
            if (iandposn <= 0)
            {
                suser = logonas;
                sdomain = "";
            }
            else if (iandposn > 0)
            {
                sdomain = logonas.Substring(0, iandposn);
                if (sdomain == ".")
                {
                    sdomain = "";
                }
                suser = logonas.Substring(iandposn + 1, logonas.Length - iandposn - 1);
            }
            try
            {
                ok = Common.Validate(sdomain, suser, password);
                if (!ok)
                {
                    // A false from Validate means the directory rejected the pair; exceptions from
                    // reaching the domain land in the catch instead.
                    strerrmsg = "Failed to identify username/password";
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                strerrmsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// At least one of the three flags must be set. Parameters left unset stay null, so the WMI
        /// Change call leaves those properties as they are.
        /// </summary>
        public static bool ChangeServiceSettings(bool bconfiguredisplayname, bool bconfiguredescription, bool bconfigureaccount, String servicename, string displayname, string description, String logonas, string password, ref string strerrmsg)
        {
            if (!bconfiguredisplayname && !bconfiguredescription && !bconfigureaccount)
            {
                strerrmsg = "Incorrect procedure call to change service settings";
                return false;
            }

            string path = string.Format("Win32_Service.Name='{0}'", EscapeWql(servicename));
            using (ManagementObject service = new ManagementObject(new ManagementPath(path)))
            {
                ManagementBaseObject inParams = service.GetMethodParameters("Change");
                if (bconfigureaccount)
                {
                    // An empty account switches the service back to LocalSystem with desktop
                    // interaction, matching what InstallServiceWMI does on create.
                    if (String.IsNullOrEmpty(logonas))
                    {
                        inParams["StartName"] = ".\\LocalSystem";
                        inParams["StartPassword"] = "";
                        inParams["DesktopInteract"] = "True";
                    }
                    else
                    {
                        inParams["StartName"] = logonas;
                        inParams["StartPassword"] = password;
                        inParams["DesktopInteract"] = "False";
                    }
                }
                if (bconfiguredisplayname)
                {
                    inParams["DisplayName"] = displayname;
                }
                if (bconfiguredescription)
                {
                    // The description goes to the registry before Change runs, so it stays written
                    // even when Change later fails. When only this flag is set, Change is still
                    // called with no other parameters.
                    RegEdit.SaveSetting(
                        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + servicename,
                        "description", description);
                }


                try
                {
                    ManagementBaseObject outParams = service.InvokeMethod("Change", inParams, null);
                    // Same number-to-enum conversion as in create, so a failure message names the
                    // WMI result code, e.g. StatusInvalidServiceAccount.
                    ReturnValue result = (ReturnValue)Enum.Parse(typeof(ReturnValue), outParams["ReturnValue"].ToString());
                    if (result != ReturnValue.Success)
                    {
                        strerrmsg = "Change service account error reported " + result.ToString();
                        return false;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    strerrmsg = ex.ToString();
                    return false;
                }
            }
        }
    }
}
