/*
 * Reads command-line options into public static fields, then installs or removes a Windows service
 * through the service control manager calls wrapped by Win32if, and adds or deletes a matching
 * registry entry under HKLM. ParseCommandLine must run first: it fills ServiceAction, ServiceName,
 * DisplayName and FileName, which InstallService, RemoveService and both manifest methods then
 * read. InstallService writes the registry entry only after the service is created, and
 * RemoveService deletes it only after the service is deleted. GetServiceName works on its own,
 * asking WMI which service owns the running process.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;

namespace V1ServiceMgr
{
public static class ServiceGlobals 
{
	/// <summary>
	/// Unknown until ParseCommandLine sets it; with no arguments it becomes Start.
	/// </summary>
	static public Actions ServiceAction = Actions.Unknown;
	static public string ServiceName	= "";
	static public string Description 	= "";
	static public string DisplayName	= "";
	static public string AppName		= "";
	static public string ExeName		= "";
	static public string UserName		= "";
	/// <summary>
	/// Passed to CreateService only when UserName is non-empty.
	/// </summary>
	static public string Password		= "";
	static public string FileName		= "";
	/// <summary>
	/// Passed unchanged as the dependencies argument to CreateService.
	/// </summary>
	static public string Dependancies	= "";

	public enum Actions
	{
		Unknown 	= 0,
		Install 	= 1,
		Remove 		= 2,
		Debug 		= 3,
		Start 		= 4
	};

	/// <summary>
	/// Returns the name of the first Win32_Service whose ProcessId matches this process, or null
	/// when none matches, e.g. when run from a console.
	/// </summary>
	static public string GetServiceName()
	{
		int procId = Process.GetCurrentProcess().Id;
		string query = "SELECT * FROM Win32_Service where ProcessId = " + procId;
		System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query);

		foreach (System.Management.ManagementObject queryObj in searcher.Get())
		{
			return queryObj["Name"].ToString();
		}
		return null;
	}

	/// <summary>
	/// With no arguments it picks Start and returns 0. Otherwise it returns the index just past the
	/// last argument it read. For example, "-name Foo -install Bar" leaves i at 3 on the break and
	/// returns 4.
	/// </summary>
	public static int ParseCommandLine(string[] args)
	{
		int		i = 0;
		const int strsize = 1024;
		StringBuilder sb = new StringBuilder(strsize);

		if (args.Length == 0)
		{
			ServiceAction = Actions.Start;    // default
			return 0;
		}

		// The module path is read into a 1024-character buffer; a return of 0 means the call
		// failed.
		if (Win32if.GetModuleFileNameA(0, sb, sb.Capacity) == 0)
			throw new System.Exception("Cannot determine EXE name");
		
		FileName = sb.ToString();

		try
		{
			ServiceAction = Actions.Unknown;

			for (i = 0; i < args.Length; i++)
			{
				// Options that take a value read it with ++i; if that runs past the end, the
				// IndexOutOfRangeException is reported by the catch below.
				if (args[i].Equals("-name", StringComparison.OrdinalIgnoreCase))
					ServiceName = args[++i];
				else if (args[i].Equals("-desc", StringComparison.OrdinalIgnoreCase))
					Description = args[++i];
				else if (args[i].Equals("-user", StringComparison.OrdinalIgnoreCase))
					UserName = args[++i];
				else if (args[i].Equals("-pass", StringComparison.OrdinalIgnoreCase))
					Password = args[++i];
				else if (args[i].Equals("-install", StringComparison.OrdinalIgnoreCase))
				{
					// -install, -remove and -debug each end parsing, so any later arguments are
					// not read. After -install an optional next argument becomes the display name;
					// after -remove it becomes the service name.
					ServiceAction = Actions.Install;
					if(i+1 < args.Length)
						DisplayName = args[++i];
					break;
				}
				else if (args[i].Equals("-remove", StringComparison.OrdinalIgnoreCase))
				{
					ServiceAction = Actions.Remove;
					if( i+1 < args.Length )
						ServiceName = args[++i];
					break;
				}
				else if (args[i].Equals("-debug", StringComparison.OrdinalIgnoreCase))
				{
					ServiceAction = Actions.Debug;
					break;
				}
				else
					throw new System.Exception("Unrecognised command: " + args[i]);
			}
			if (ServiceAction == Actions.Unknown)
				throw new System.Exception("Must specify '-install', '-remove' or '-debug'");
			// Without -name (or a name after -remove), the service name is the EXE file name
			// without its folder or extension.
			if(String.IsNullOrEmpty(ServiceName))
				ServiceNameFromEXE(FileName, ref ServiceName);
			if (String.IsNullOrEmpty(ServiceName))
				throw new System.Exception("Cannot determine service-name: use '-name' option");
			if (String.IsNullOrEmpty(DisplayName))
				DisplayName = ServiceName;
			return (i + 1);
		}
		catch (System.Exception Ex)
		{
			// After an overrun, i equals args.Length, so args[i - 1] is the option that lacked its
			// value. Every other exception, including the ones thrown above, is rethrown with a
			// parsing prefix.
			if (Ex.GetType() == typeof(System.IndexOutOfRangeException))
				throw new System.Exception("Error parsing command-line: missing parameter for '" + args[i - 1] + "'");
			else
				throw new System.Exception("Error parsing command-line: " + Ex.Message);
		}
	}

	/// <summary>
	/// Creates an auto-start, own-process service that runs the quoted EXE path, under
	/// UserName/Password when a user is given and under LocalSystem when it is not. Returns 1 on
	/// success and 0 on failure.
	/// </summary>
	public static int InstallService(string[] args)
	{
		int result = 0;
		if( String.IsNullOrEmpty(UserName))
			Console.WriteLine("Service will run as LOCAL SYSTEM");
		else
			Console.WriteLine("Service will run as " + UserName);
		Console.WriteLine(string.Format("Service name will be '{0}'", ServiceName));
		Console.WriteLine(string.Format("Description will be '{0}'", Description));
		Console.WriteLine(string.Format("Display name will be '{0}'", DisplayName));
		
		IntPtr SCMHandle = Win32if.OpenSCManager(null,null, Win32if.SC_MANAGER_ALL_ACCESS);
		IntPtr serviceHandle;
		if (!String.IsNullOrEmpty(UserName))
		{
			serviceHandle = Win32if.CreateService(SCMHandle, ServiceName, DisplayName,
					Win32if.SERVICE_ALL_ACCESS,
					Win32if.SERVICE_WIN32_OWN_PROCESS,
					Win32if.SERVICE_AUTO_START,
					Win32if.SERVICE_ERROR_NORMAL,
					"\"" + FileName + "\"", null, null, Dependancies, UserName, Password);
		}
		else
		{
			serviceHandle = Win32if.CreateService(SCMHandle, ServiceName, DisplayName,
				Win32if.SERVICE_ALL_ACCESS,
				Win32if.SERVICE_WIN32_OWN_PROCESS,
				Win32if.SERVICE_AUTO_START,
				Win32if.SERVICE_ERROR_NORMAL,
				"\"" + FileName + "\"", null, null, Dependancies, null, null);
		}

		// CreateService returns a zero handle on failure, and GetLastError is read straight away
		// so no later call can overwrite the error code.
		long createError = serviceHandle.ToInt64();
		if (createError == 0)
		{
			int err = Win32if.GetLastError();
			Console.WriteLine(string.Format("Failed to create service. {0} {1}",err, Win32if.CreateServiceErrorDescription(err)));
		}
		else
		{
			// The description is set with ChangeServiceConfig2, which needs the
			// SERVICE_DESCRIPTION struct copied into unmanaged memory; that buffer is freed on
			// both the success and the failure path.
			if( Description != null )
			{
				Win32if.SERVICE_DESCRIPTION service = new Win32if.SERVICE_DESCRIPTION();
				service.lpDescription = Description;
				IntPtr buffer = Marshal.AllocHGlobal( Marshal.SizeOf(service) );
				if(buffer == IntPtr.Zero)
				{
					Marshal.FreeHGlobal(buffer);
					Console.WriteLine("Failed to allocate memory for setting description");
				}
				else
				{
					Marshal.StructureToPtr(service, buffer, false);
					bool bResult = Win32if.ChangeServiceConfig2(serviceHandle, Win32if.SERVICE_CONFIG_DESCRIPTION, buffer);
					if (!bResult)
						Console.WriteLine("Failed to set service description");
					Marshal.FreeHGlobal(buffer);
				}
			}
			Console.WriteLine(string.Format("{0} installed", DisplayName));
			Console.WriteLine(string.Format("Created manifest entry {0}", AppName + "\\" + ServiceName));
			CreateManifestEntry();
			result = 1;
		}

		// Both handles are closed whether or not creation succeeded.
		Win32if.CloseServiceHandle(serviceHandle);
		Win32if.CloseServiceHandle(SCMHandle);
		return result;
	}
	
	/// <summary>
	/// Asks the service to stop, then deletes it. Deletion is tried even when the stop request is
	/// refused or the service never reaches Stopped. Returns 1 only when DeleteService succeeds.
	/// </summary>
	public static int RemoveService( string[] args)
	{
		IntPtr SCMHandle;
		IntPtr serviceHandle;

		Win32if.SERVICE_STATUS status = new Win32if.SERVICE_STATUS();
		int result = 0;

		if( String.IsNullOrEmpty(UserName))
			Console.WriteLine("Service will run as LOCAL SYSTEM");
		else
			Console.WriteLine("Service will run as " + UserName);
		Console.WriteLine(string.Format("Service name will be '{0}'", ServiceName));
		Console.WriteLine(string.Format("Description will be '{0}'", Description));
		
		SCMHandle = Win32if.OpenSCManager(null, null, Win32if.SC_MANAGER_ALL_ACCESS);
		serviceHandle = Win32if.OpenService(SCMHandle, ServiceName, Win32if.SERVICE_ALL_ACCESS);
		
		if (Win32if.ControlService(serviceHandle, Win32if.SERVICE_CONTROL.STOP, ref status))
		{
			Console.Write("Stopping service " + ServiceName + ".");
			Thread.Sleep(1000);

			// Polls once a second; the loop ends when the state is no longer StopPending or the
			// status query fails.
			while( Win32if.QueryServiceStatus(serviceHandle, ref status) )
			{
				if (status.dwCurrentState != Win32if.SERVICE_STATE.SERVICE_STOP_PENDING)
					break;
				Console.Write(".");
				Thread.Sleep(1000);
			}
			if (status.dwCurrentState == Win32if.SERVICE_STATE.SERVICE_STOPPED)
				Console.WriteLine("\nService " + ServiceName + " successfully stopped");
			else
				Console.WriteLine("\n Failed to stop service service " + ServiceName);
		}

		// The registry entry is removed only after the service itself is deleted.
		if( Win32if.DeleteService(serviceHandle) )
		{
			RemoveManifestEntry();
		    Console.WriteLine("Service " + ServiceName + " successfully removed");
			Console.WriteLine(string.Format("Removed manifest entry {0}", AppName + "\\" + ServiceName));
		    result = 1;
		}
		else
		{
			int err = Win32if.GetLastError();
			Console.WriteLine(string.Format("Remove service {2} operation failed. {0} {1}", err, Win32if.DeleteServiceErrorDescription(err), ServiceName));
		}

		Win32if.CloseServiceHandle(serviceHandle);
		Win32if.CloseServiceHandle(SCMHandle);
		return result;
	}

	/// <summary>
	/// Creates or opens the fixed base key, then AppName, then ServiceName beneath it, and writes a
	/// "User" value only when a user was given. Errors are printed and not rethrown, so a registry
	/// failure does not undo the service install.
	/// </summary>
	public static void CreateManifestEntry()
	{
		string subkeyName = "Software\\JALVERIA Limited\\Manifest\\Services";
		try
		{
			Microsoft.Win32.RegistryKey v1Node = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(subkeyName);
			if (v1Node != null)
			{
				Microsoft.Win32.RegistryKey appNode = v1Node.CreateSubKey(ServiceGlobals.AppName);
				if (appNode != null)
				{
					Microsoft.Win32.RegistryKey serviceNode = appNode.CreateSubKey(ServiceGlobals.ServiceName);
					if( serviceNode != null )
					{
						if (!String.IsNullOrEmpty(ServiceGlobals.UserName))
						{
							serviceNode.SetValue("User", ServiceGlobals.UserName);
						}
						serviceNode.Close();
					}
					appNode.Close();
				}
				v1Node.Close();
			}
		}
		catch (System.Exception exception)
		{
			Console.WriteLine("Failed to update manifest");
			Console.WriteLine(exception.ToString());
		}
	}

	/// <summary>
	/// Opens the base key read-only and only the AppName key for writing, because only the
	/// ServiceName subtree is deleted; the AppName key stays. If that subtree is missing,
	/// DeleteSubKeyTree throws, and the error is caught and printed.
	/// </summary>
	public static void RemoveManifestEntry()
	{
		string subkeyName = "Software\\JALVERIA Limited\\Manifest\\Services";
		try
		{
			Microsoft.Win32.RegistryKey v1Node = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkeyName);
			if (v1Node != null)
			{
				Microsoft.Win32.RegistryKey appNode = v1Node.OpenSubKey(ServiceGlobals.AppName, true);
				if (appNode != null)
				{
					appNode.DeleteSubKeyTree(ServiceGlobals.ServiceName);
					appNode.Close();
				}
				v1Node.Close();
			}
		}
		catch (System.Exception exception)
		{
			Console.WriteLine("Failed to update manifest");
			Console.WriteLine(exception.ToString());
		}
	}

	/// <summary>
	/// Strips the folder and then the last extension. For example, "C:\\svc\\OcrHost.exe" becomes
	/// "OcrHost.exe" and then "OcrHost", and "a.b.exe" becomes "a.b". A name with no backslash or
	/// no dot keeps that part whole.
	/// </summary>
	public static void ServiceNameFromEXE(string filename, ref string servicename )
	{
		int lastbackslash = 0;
		// finds service name from EXE name
		lastbackslash = filename.LastIndexOf("\\");
		string tempstring = "";
		string exename = filename;
		if (lastbackslash >= 0 && lastbackslash < filename.Length)
		{
			exename = filename.Substring(lastbackslash + 1);
		}
		tempstring = exename;
		lastbackslash = tempstring.LastIndexOf(".");
		if (lastbackslash >= 0 && lastbackslash < filename.Length)
		{
			tempstring = exename.Substring(0, lastbackslash);
		}
		servicename = tempstring;
		return;
	}
} // ServiceGlobals
} // JALVERIA
