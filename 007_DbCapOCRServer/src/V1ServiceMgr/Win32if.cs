/*
 * Declares the native calls for opening the service control manager and for creating, opening,
 * stopping, querying, describing and deleting services, along with the constants and structures
 * they take. Handles from OpenSCManager, CreateService and OpenService must be released with
 * CloseServiceHandle. Read GetLastError before any other marshalled call, because each call with
 * SetLastError replaces the saved code.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace V1ServiceMgr
{
/// <summary>
/// The kernel32 and advapi32 service-manager calls used by ServiceGlobals and the service Mains.
/// Failures leave their code for GetLastError.
/// </summary>
public static class Win32if
{
	/// <summary>
	/// Access rights passed to OpenSCManager and to CreateService or OpenService.
	/// </summary>
	public const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
	public const uint SERVICE_ALL_ACCESS = 0xF01FF;
	/// <summary>
	/// The service type, start type and error control for CreateService: a service in its own
	/// process, started automatically, whose start failures are logged while startup goes on.
	/// </summary>
	public const uint SERVICE_WIN32_OWN_PROCESS = 0x10;
	public const uint SERVICE_AUTO_START = 2;
	public const uint SERVICE_ERROR_NORMAL = 1;
	/// <summary>
	/// Info level for ChangeServiceConfig2, which then needs lpInfo to point to a
	/// SERVICE_DESCRIPTION in unmanaged memory.
	/// </summary>
	public const uint SERVICE_CONFIG_DESCRIPTION = 1;

	public enum SERVICE_CONTROL : uint
	{
		/// <summary>
		/// Only the stop control is declared, for ControlService.
		/// </summary>
		STOP = 1
	}

	/// <summary>
	/// Values of dwCurrentState as QueryServiceStatus and ControlService report them.
	/// </summary>
	public enum SERVICE_STATE : uint
	{
		SERVICE_STOPPED = 1,
		SERVICE_START_PENDING = 2,
		SERVICE_STOP_PENDING = 3,
		SERVICE_RUNNING = 4,
		SERVICE_CONTINUE_PENDING = 5,
		SERVICE_PAUSE_PENDING = 6,
		SERVICE_PAUSED = 7
	}

	/// <summary>
	/// The sequential layout of seven 32-bit fields matches the native structure, so it can be
	/// passed by ref and filled in place.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SERVICE_STATUS
	{
		public uint dwServiceType;
		public SERVICE_STATE dwCurrentState;
		public uint dwControlsAccepted;
		public uint dwWin32ExitCode;
		public uint dwServiceSpecificExitCode;
		public uint dwCheckPoint;
		public uint dwWaitHint;
	}

	/// <summary>
	/// Ansi, so lpDescription becomes a single-byte string pointer once the struct is marshalled to
	/// unmanaged memory for ChangeServiceConfig2.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct SERVICE_DESCRIPTION
	{
		public string lpDescription;
	}

	/// <summary>
	/// An hModule of 0 gives the current process's executable. The call returns the number of
	/// characters copied, or 0 on failure, and nSize should be the builder's capacity.
	/// </summary>
	[DllImport("kernel32.dll", SetLastError = true)]
	public static extern int GetModuleFileNameA(int hModule, StringBuilder lpFilename, int nSize);

	/// <summary>
	/// Null machine and database names open the local machine's active database. The call returns
	/// IntPtr.Zero on failure.
	/// </summary>
	[DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
	public static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

	/// <summary>
	/// Returns IntPtr.Zero on failure, and the code then goes to CreateServiceErrorDescription. A
	/// null lpServiceStartName with a null lpPassword runs the service as LocalSystem.
	/// </summary>
	[DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
	public static extern IntPtr CreateService(IntPtr hSCManager, string lpServiceName, string lpDisplayName,
		uint dwDesiredAccess, uint dwServiceType, uint dwStartType, uint dwErrorControl, string lpBinaryPathName,
		string lpLoadOrderGroup, string lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);

	[DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
	public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

	/// <summary>
	/// Whether or not it succeeds, lpServiceStatus gets the service's latest status.
	/// </summary>
	[DllImport("advapi32.dll", SetLastError = true)]
	public static extern bool ControlService(IntPtr hService, SERVICE_CONTROL dwControl, ref SERVICE_STATUS lpServiceStatus);

	[DllImport("advapi32.dll", SetLastError = true)]
	public static extern bool QueryServiceStatus(IntPtr hService, ref SERVICE_STATUS lpServiceStatus);

	/// <summary>
	/// This only marks the service for deletion. It is removed once it has stopped and every handle
	/// to it is closed.
	/// </summary>
	[DllImport("advapi32.dll", SetLastError = true)]
	public static extern bool DeleteService(IntPtr hService);

	[DllImport("advapi32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
	public static extern bool ChangeServiceConfig2(IntPtr hService, uint dwInfoLevel, IntPtr lpInfo);

	[DllImport("advapi32.dll", SetLastError = true)]
	public static extern bool CloseServiceHandle(IntPtr hSCObject);

	/// <summary>The error code the last of the calls above left.</summary>
	public static int GetLastError()
	{
		// Marshal holds the code saved after the last SetLastError import on this thread, so the
		// native GetLastError is not called directly.
		return Marshal.GetLastWin32Error();
	}

	/// <summary>The meaning of a CreateService error code.</summary>
	public static string CreateServiceErrorDescription(int err)
	{
		// Codes not listed, such as 1060 here, fall through to "Unknown error.".
		switch (err)
		{
			case 5: return "The handle to the SCM database does not have the SC_MANAGER_CREATE_SERVICE access right.";
			case 6: return "The handle to the specified service control manager database is invalid.";
			case 87: return "A parameter that was specified is invalid.";
			case 123: return "The specified service name is invalid.";
			case 1057: return "The user account name specified in the lpServiceStartName parameter does not exist.";
			case 1059: return "A circular service dependency was specified.";
			case 1072: return "The specified service already exists in this database and has been marked for deletion.";
			case 1073: return "The specified service already exists in this database.";
			case 1078: return "The display name already exists in the service control manager database either as a service name or as another display name.";
			default: return "Unknown error.";
		}
	}

	/// <summary>The meaning of a DeleteService (or OpenService) error code.</summary>
	public static string DeleteServiceErrorDescription(int err)
	{
		// 1060 also covers OpenService called for a service that is not installed.
		switch (err)
		{
			case 5: return "The handle does not have the DELETE access right.";
			case 6: return "The specified handle is invalid.";
			case 1060: return "The specified service does not exist.";
			case 1072: return "The specified service has already been marked for deletion.";
			default: return "Unknown error.";
		}
	}
} // Win32if
} // V1ServiceMgr
