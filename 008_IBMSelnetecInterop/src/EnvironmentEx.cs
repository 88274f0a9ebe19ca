using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;

namespace IBM.Selnetec.Interop
{
	/// <summary>
	/// Model the System.Environment type, and add supplementary functions
	/// </summary>
	public static class EnvironmentEx
	{
		/// <summary>
		/// All privileges
		/// </summary>
		public const string SeCreateTokenName = "SeCreateTokenPrivilege";
		/// <summary>
		/// These strings go unchanged to LookupPrivilegeValueW, so a name must match exactly or the
		/// lookup throws Win32Exception.
		/// </summary>
		public const string SeAssignPrimaryTokenName = "SeAssignPrimaryTokenPrivilege";
		public const string SeLockMemoryName = "SeLockMemoryPrivilege";
		public const string SeIncreaseQuotaName = "SeIncreaseQuotaPrivilege";
		public const string SeUnsolicitedInputName = "SeUnsolicitedInputPrivilege";
		public const string SeMachineAccountName = "SeMachineAccountPrivilege";
		public const string SeTcbName = "SeTcbPrivilege";
		public const string SeSecurityName = "SeSecurityPrivilege";
		public const string SeTakeOwnershipName = "SeTakeOwnershipPrivilege";
		public const string SeLoadDriverName = "SeLoadDriverPrivilege";
		public const string SeSystemProfileName = "SeSystemProfilePrivilege";
		public const string SeSystemtimeName = "SeSystemtimePrivilege";
		public const string SeProfileSingleProcessName = "SeProfileSingleProcessPrivilege";
		public const string SeIncreaseBasePriorityName = "SeIncreaseBasePriorityPrivilege";
		public const string SeCreatePagefileName = "SeCreatePagefilePrivilege";
		public const string SeCreatePermanentName = "SeCreatePermanentPrivilege";
		public const string SeBackupName = "SeBackupPrivilege";
		public const string SeRestoreName = "SeRestorePrivilege";
		public const string SeShutdownName = "SeShutdownPrivilege";
		public const string SeDebugName = "SeDebugPrivilege";
		public const string SeAuditName = "SeAuditPrivilege";
		public const string SeSystemEnvironmentName = "SeSystemEnvironmentPrivilege";
		public const string SeChangeNotifyName = "SeChangeNotifyPrivilege";
		public const string SeRemoteShutdownName = "SeRemoteShutdownPrivilege";
		public const string SeUndockName = "SeUndockPrivilege";
		public const string SeSyncAgentName = "SeSyncAgentPrivilege";
		public const string SeEnableDelegationName = "SeEnableDelegationPrivilege";
		public const string SeManageVolumeName = "SeManageVolumePrivilege";
		public const string SeImpersonateName = "SeImpersonatePrivilege";
		public const string SeCreateGlobalName = "SeCreateGlobalPrivilege";
		public const string SeTrustedCredManAccessName = "SeTrustedCredManAccessPrivilege";
		public const string SeRelabelName = "SeRelabelPrivilege";
		public const string SeIncreaseWorkingSetName = "SeIncreaseWorkingSetPrivilege";
		public const string SeTimeZoneName = "SeTimeZonePrivilege";
		public const string SeCreateSymbolicLinkName = "SeCreateSymbolicLinkPrivilege";

		/// <summary>
		/// Gets and sets the system %PATH% variable
		/// </summary>
		public static string Path
		{
			get { return GetPath(); }
			// Setting this writes the machine-wide registry value and broadcasts the change. The
			// process's own Environment is not updated.
			set { SetPath(value); }
		}

		/// <summary>
		/// Whether the current process runs under WOW64
		/// </summary>
		public static bool IsWow64Process
		{
			// This is true only for a 32-bit process on 64-bit Windows. A native 64-bit process,
			// and any process on 32-bit Windows, gets false.
			get { return GetIsWow64Process(); }
		}

		/// <summary>
		/// Retrieves the NetBIOS name of the local computer.
		/// </summary>
		/// <remarks>
		/// Adapted from
		/// http://pinvoke.net/default.aspx/kernel32.GetComputerNameEx
		/// </remarks>
		public static string NetBIOS
		{
			get
			{
				StringBuilder value;
				uint nSize = 0;

				// Expected to fail without a buffer, reporting the required size
				bool success = Win32.GetComputerNameExW(ComputerNameFormat.NETBios, null, ref nSize);
				// Retry if it's a recoverable error, otherwise re-expose the failure
				if (!success && Marshal.GetLastWin32Error() == 234)
				{
					// The first call set nSize to the length the name needs, so this buffer is
					// sized from that report.
					value = new StringBuilder((int)nSize);
					success = Win32.GetComputerNameExW(ComputerNameFormat.NETBios, value, ref nSize);
					if (!success) throw new Win32Exception();
					return value.ToString();
				}
				else
				{
					// Failed for unexpected reason
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// The NetBIOS name of the local physical computer.
		/// </summary>
		public static string PhysicalNetBIOS
		{
			get
			{
				StringBuilder value;
				uint nSize = 0;

				// This follows the same two-call pattern as NetBIOS. Any failure other than 234 on
				// the sizing call throws.
				bool success = Win32.GetComputerNameExW(ComputerNameFormat.PhysicalNETBios, null, ref nSize);
				if (!success && Marshal.GetLastWin32Error() == 234)
				{
					value = new StringBuilder((int)nSize);
					success = Win32.GetComputerNameExW(ComputerNameFormat.PhysicalNETBios, value, ref nSize);
					if (!success) throw new Win32Exception();
					return value.ToString();
				}
				else
				{
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// The DNS hostname of the local computer.
		/// </summary>
		/// <remarks>
		/// If the local computer is a node in a cluster, lpBuffer receives the DNS
		/// hostname of the cluster virtual server.
		/// </remarks>
		public static string DnsHost
		{
			get
			{
				StringBuilder value;
				uint nSize = 0;

				bool success = Win32.GetComputerNameExW(ComputerNameFormat.DnsHostName, null, ref nSize);
				if (!success && Marshal.GetLastWin32Error() == 234)
				{
					value = new StringBuilder((int)nSize);
					success = Win32.GetComputerNameExW(ComputerNameFormat.DnsHostName, value, ref nSize);
					if (!success) throw new Win32Exception();
					return value.ToString();
				}
				else
				{
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// The DNS domain name assigned to the local computer.
		/// </summary>
		public static string DnsDomain
		{
			get
			{
				StringBuilder value;
				uint nSize = 0;

				bool success = Win32.GetComputerNameExW(ComputerNameFormat.DnsName, null, ref nSize);
				if (!success && Marshal.GetLastWin32Error() == 234)
				{
					value = new StringBuilder((int)nSize);
					success = Win32.GetComputerNameExW(ComputerNameFormat.DnsName, value, ref nSize);
					if (!success) throw new Win32Exception();
					return value.ToString();
				}
				else
				{
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// The fully qualified DNS name that uniquely identifies the local computer.
		/// </summary>
		/// <remarks>
		/// This name is a combination of the DNS hostname and the DNS domain name,
		/// using the form <see cref="DnsHost"/> + "." + <see cref="DnsDomain"/>.
		/// If the local computer is a node in a cluster, lpBuffer receives the fully
		/// qualified DNS name of the cluster virtual server.
		/// </remarks>
		public static string FullDnsName
		{
			get
			{
				StringBuilder value;
				uint nSize = 0;

				bool success = Win32.GetComputerNameExW(ComputerNameFormat.DnsFullyQualified, null, ref nSize);
				if (!success && Marshal.GetLastWin32Error() == 234)
				{
					value = new StringBuilder((int)nSize);
					success = Win32.GetComputerNameExW(ComputerNameFormat.DnsFullyQualified, value, ref nSize);
					if (!success) throw new Win32Exception();
					return value.ToString();
				}
				else
				{
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// The DNS hostname of the local physical computer.
		/// </summary>
		public static string PhysicalDnsHost
		{
			get
			{
				StringBuilder value;
				uint nSize = 0;

				bool success = Win32.GetComputerNameExW(ComputerNameFormat.PhysicalDnsHostName, null, ref nSize);
				if (!success && Marshal.GetLastWin32Error() == 234)
				{
					value = new StringBuilder((int)nSize);
					success = Win32.GetComputerNameExW(ComputerNameFormat.PhysicalDnsHostName, value, ref nSize);
					if (!success) throw new Win32Exception();
					return value.ToString();
				}
				else
				{
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// The DNS domain name assigned to the local physical computer.
		/// </summary>
		public static string PhysicalDnsDomain
		{
			get
			{
				StringBuilder value;
				uint nSize = 0;

				bool success = Win32.GetComputerNameExW(ComputerNameFormat.PhysicalDnsName, null, ref nSize);
				if (!success && Marshal.GetLastWin32Error() == 234)
				{
					value = new StringBuilder((int)nSize);
					success = Win32.GetComputerNameExW(ComputerNameFormat.PhysicalDnsName, value, ref nSize);
					if (!success) throw new Win32Exception();
					return value.ToString();
				}
				else
				{
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// The fully qualified DNS name that uniquely identifies the local physical computer.
		/// </summary>
		/// <remarks>
		/// This name is a combination of the DNS hostname and the DNS domain name,
		/// using the form <see cref="PhysicalDnsHost"/> + "." + <see cref="PhysicalDnsDomain"/>.
		/// </remarks>
		public static string PhysicalFullDnsName
		{
			get
			{
				StringBuilder value;
				uint nSize = 0;

				bool success = Win32.GetComputerNameExW(ComputerNameFormat.PhysicalDnsFullyQualified, null, ref nSize);
				if (!success && Marshal.GetLastWin32Error() == 234)
				{
					value = new StringBuilder((int)nSize);
					success = Win32.GetComputerNameExW(ComputerNameFormat.PhysicalDnsFullyQualified, value, ref nSize);
					if (!success) throw new Win32Exception();
					return value.ToString();
				}
				else
				{
					throw new Win32Exception();
				}
			}
		}

		/// <summary>
		/// Gets the system architecture
		/// </summary>
		public static HardwareArchitecture ProcessorArchitecture
		{
			get { return GetProcessorArchitecture(); }
		}

		/// <summary>
		/// Returns the user's full name
		/// </summary>
		public static string FullUserName
		{
			get { return GetFullUserName(); }
		}

		/// <summary>
		/// Retrieves the path to the All Users Desktop folder.
		/// </summary>
		public static string CommonDesktopDirectory
		{
			get
			{
				string filepath;
				// Major version 6 and above uses the Public profile. ExpandEnvironmentVariables
				// leaves any variable it cannot resolve in place as literal text.
				if (Environment.OSVersion.Version.Major >= 6)
					filepath = @"%SystemDrive%\Users\Public\Desktop";
				else
					filepath = @"%AllUsersProfile%\Desktop";

				// Expansion happens on every read, so the result follows the current environment
				// of this process.
				return Environment.ExpandEnvironmentVariables(filepath);
			}
		}

		/// <summary>
		/// Retrieves the path to the All Users Programs folder (formerly Start Menu).
		/// </summary>
		public static string CommonPrograms
		{
			get
			{
				string filepath;
				// This and the following Start Menu paths all sit under %AllUsersProfile% and
				// differ only in the folder layout used before and after major version 6.
				if (Environment.OSVersion.Version.Major >= 6)
					filepath = @"%AllUsersProfile%\Microsoft\Windows\Start Menu\Programs";
				else
					filepath = @"%AllUsersProfile%\Start Menu\Programs";

				return Environment.ExpandEnvironmentVariables(filepath);
			}
		}

		/// <summary>
		/// Retrieves the path to the All Users Startup folder.
		/// </summary>
		public static string CommonStartup
		{
			get
			{
				string filepath;
				if (Environment.OSVersion.Version.Major >= 6)
					filepath = @"%AllUsersProfile%\Microsoft\Windows\Start Menu\Programs\Startup";
				else
					filepath = @"%AllUsersProfile%\Start Menu\Programs\Startup";

				return Environment.ExpandEnvironmentVariables(filepath);
			}
		}

		/// <summary>
		/// Retrieves the path to the All Users Start Menu folder.
		/// </summary>
		public static string CommonStartMenu
		{
			get
			{
				string filepath;
				if (Environment.OSVersion.Version.Major >= 6)
					filepath = @"%AllUsersProfile%\Microsoft\Windows\Start Menu";
				else
					filepath = @"%AllUsersProfile%\Start Menu";

				return Environment.ExpandEnvironmentVariables(filepath);
			}
		}

		/// <summary>
		/// Adds a folder to the system path.
		/// </summary>
		public static void AddToPath(string _folder)
		{
			// Create a folder "list" from the path, filter out white space
			string path = GetPath();
			// RemoveEmptyEntries drops the empty segments produced by ";;" or a trailing ';'. An
			// entry made only of spaces is kept.
			string[] folders = path.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			// Remove duplicates and any occurences of the requested folder
			path = "";
			for (int i = 0; i < folders.Length; ++i)
			{
				// Both sides are wrapped in ';' so only whole entries match. For example, with
				// path "C:\ab", the lookup for "C:\a" searches ";C:\ab;" for ";C:\a;" and finds
				// nothing. The match ignores case, and the first occurrence keeps its position.
				// "C:\a" and "C:\a\" still count as different entries.
				if ((";" + path + ";").IndexOf(";" + folders[i] + ";", StringComparison.OrdinalIgnoreCase) < 0
					&& string.Compare(folders[i], _folder, true) != 0)
				{
					path += (path.Length == 0 ? folders[i] : ";" + folders[i]);
				}
			}
			// Add the folder
			path += (path.Length == 0 ? _folder : ";" + _folder);
			// The value is rewritten and broadcast even when nothing changed.
			SetPath(path);
		}

		/// <summary>
		/// Removes a folder from the system path.
		/// </summary>
		public static void RemoveFromPath(string _folder)
		{
			// Create a folder "list" from the path, filter out white space
			string path = GetPath();
			string[] folders = path.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			// Remove duplicates and any occurences of the requested folder
			path = "";
			for (int i = 0; i < folders.Length; ++i)
			{
				if ((";" + path + ";").IndexOf(";" + folders[i] + ";", StringComparison.OrdinalIgnoreCase) < 0
					&& string.Compare(folders[i], _folder, true) != 0)
				{
				    path += (path.Length == 0 ? folders[i] : ";" + folders[i]);
				}
			}
			// Besides dropping the folder, this also removes duplicate and empty entries. It
			// writes the path back even when the folder was never present.
			SetPath(path);
			
		}

		/// <summary>
		/// Notifies the shell of changes to file types
		/// </summary>
		public static void ShellAssociationChanged()
		{
			// Notify the shell, only flag specified is SHCNF_IDLIST, dwItem1 and dwItem2 are 0
			Win32.SHChangeNotify(
				ShcneAssocChanged, 
				ShellFlags.IdList, 
				null, 
				null);
		}

		/// <summary>
		/// Try to enable a process privilege.
		/// </summary>
		/// <remarks>
		/// This method will throw <see cref="System.ComponentModel.Win32Exception"/>.
		/// </remarks>
		/// <param name="_privilegeName">"SeXxxx" string</param>
		public static void EnablePrivilege(string _privilegeName)
		{
			// A single name is wrapped in an array so that one path handles both the single and
			// the multiple case.
			AdjustPrivileges(new string[] { _privilegeName }, PrivilegeAttribute.Enabled);
		}

		/// <summary>
		/// Try to enable process privileges.
		/// </summary>
		/// <remarks>
		/// This method will throw <see cref="System.ComponentModel.Win32Exception"/>.
		/// </remarks>
		/// <param name="_privilegeNames">Array of "SeXxxx" strings</param>
		public static void EnablePrivileges(string[] _privilegeNames)
		{
			AdjustPrivileges(_privilegeNames, PrivilegeAttribute.Enabled);
		}

		/// <summary>
		/// Try to disable a process privilege.
		/// </summary>
		/// <remarks>
		/// This method will throw <see cref="System.ComponentModel.Win32Exception"/>.
		/// </remarks>
		/// <param name="_privilegeName">"SeXxxx" string</param>
		public static void DisablePrivilege(string _privilegeName)
		{
			AdjustPrivileges(new string[] { _privilegeName }, (PrivilegeAttribute)0);
		}

		/// <summary>
		/// Try to disable process privileges.
		/// </summary>
		/// <remarks>
		/// This method will throw <see cref="System.ComponentModel.Win32Exception"/>.
		/// </remarks>
		/// <param name="_privilegeNames">Array of "SeXxxx" strings</param>
		public static void DisablePrivileges(string[] _privilegeNames)
		{
			AdjustPrivileges(_privilegeNames, (PrivilegeAttribute)0);
		}

		/// <summary>
		/// Reboot the system
		/// </summary>
		/// <param name="_reason">Reason code for the reboot</param>
		public static void RebootSystem(ShutdownReason _reason)
		{
			// ExitWindowsEx needs SeShutdownPrivilege enabled in the caller's token, for example
			// through EnablePrivilege(SeShutdownName). Success means the restart has started, not
			// that it has finished.
			bool result = Win32.ExitWindowsEx(Ewx.Reboot, _reason);
			if (!result) throw new Win32Exception();
		}
		
		/// <summary>
		/// Shutdown the system
		/// </summary>
		/// <param name="_reason">Reason code for the shutdown</param>
		public static void ShutdownSystem(ShutdownReason _reason)
		{
			// The same privilege rule applies here as for RebootSystem. PowerOff turns the machine
			// off rather than only halting Windows.
			bool result = Win32.ExitWindowsEx(Ewx.PowerOff, _reason);
			if (!result) throw new Win32Exception();
		}

		#region Private Implementation

		private static bool GetIsWow64Process()
		{
			bool __is64, __result;

			// The handle comes from the current process object and is used only for this query.
			__result = Win32.IsWow64Process(new ProcessHandle(System.Diagnostics.Process.GetCurrentProcess().Handle), out __is64);
			if (!__result) throw new Win32Exception();
			return __is64;
		}

		private static HardwareArchitecture GetProcessorArchitecture()
		{
			// Call the native kernel function, store the result in a SystemInformation
			SystemInformation sysinfo = new SystemInformation();
			// GetNativeSystemInfo reports the machine's own architecture even inside a WOW64
			// process, where GetSystemInfo would report the emulated one.
			Win32.GetNativeSystemInfo(sysinfo);
			// Return only the hardware field
			return sysinfo.HardwareArchitecture;
		}

		/// <summary>
		/// Helper function to provide a factory method interface to privilege adjustment.
		/// </summary>
		/// <param name="privilegeNames">Array of privilege names as strings</param>
		/// <param name="adjustment"><see cref="PrivilegeAttribute.Enabled"/> to enable, 
		/// 0 to disable.</param>
		private static void AdjustPrivileges(string[] privilegeNames, PrivilegeAttribute adjustment)
		{
			// Create an array of unpopulated SE_PRIVILEGE[] LUIDs
			LuidAndAttributes[] luidAndAttributes = new LuidAndAttributes[privilegeNames.Length];
			for (int i = 0; i < luidAndAttributes.Length; ++i)
			{
				Luid luid = new Luid();
				// Populate this LUID from the privilege name to get the LUID
				bool result = Win32.LookupPrivilegeValueW(
					null,				// No system name
					privilegeNames[i],	// The privilege name
					luid				// Retrieved value
				);
				// Every name is resolved before the token is opened. One unknown or misspelt name
				// therefore throws here and leaves every privilege unchanged.
				if (!result) throw new Win32Exception();
				// Populate struct
				luidAndAttributes[i] = new LuidAndAttributes(luid, (uint)adjustment);
			}
			// Create the TOKEN_PRIVILEGES block
			TokenPrivileges tokenPrivileges = new TokenPrivileges(luidAndAttributes);

			TokenHandle tokenHandle;
			// The token handle is opened with every access right. Opening it fails unless the
			// process may open its own token that way.
			bool getTokenResult = Win32.OpenProcessToken(
				new ProcessHandle(System.Diagnostics.Process.GetCurrentProcess().Handle),
				TokenAccessRights.AllAccess,
				out tokenHandle
			);
			if (getTokenResult)
			{
				// Disposing the token handle here does not undo the adjustment. The privileges
				// stay as set on the process token.
				using (tokenHandle)
				{
					Win32.AdjustTokenPrivileges(
						tokenHandle,
						false,
						tokenPrivileges
					);
				}
			}
			else
			{
				throw new Win32Exception();
			}
		}

		/// <summary>
		/// Reads the %PATH% for local machine
		/// </summary>
		/// <returns>%%PATH%% variable data</returns>
		private static string GetPath()
		{
			using (RegistryKey systemEnv = Registry.LocalMachine.OpenSubKey(SystemEnvironmentKey))
			{
				if (systemEnv != null)
				{
					// DoNotExpandEnvironmentNames keeps references such as %SystemRoot% literal.
					// AddToPath and RemoveFromPath write this text straight back, and SetPath
					// stores it as ExpandString, so those references survive the round trip
					// instead of being frozen into fixed paths.
					object fooPath = systemEnv.GetValue(
						PathEnvironmentVariable,
						null,
						RegistryValueOptions.DoNotExpandEnvironmentNames
					);
					if (fooPath != null)
					{
						return fooPath.ToString();
					}
					else
					{
						// A missing Path value is reported as ArgumentException, the same type
						// used for a missing key below.
						throw new ArgumentException("Registry value was not found");
					}
				}
				else
				{
					throw new ArgumentException("Registry key was not found");
				}
			}
		}

		/// <summary>
		/// Sets the given path
		/// </summary>
		/// <param name="path">Value to set</param>
		private static void SetPath(string path)
		{
			// CreateSubKey opens the key writable and creates it if it is missing. Writing under
			// HKEY_LOCAL_MACHINE needs administrative rights.
			using (RegistryKey systemEnv = Registry.LocalMachine.CreateSubKey(SystemEnvironmentKey))
			{
				if (systemEnv != null)
				{
					systemEnv.SetValue(PathEnvironmentVariable, path, RegistryValueKind.ExpandString);
					// Broadcasting WM_SETTINGCHANGE with "ENVIRONMENT" to all top-level windows
					// (0xFFFF) lets listeners such as Explorer reload the environment. Processes
					// that are already running keep their own copy of the old value. SendMessage
					// waits for each window to handle the message, so this call can block on an
					// unresponsive window.
					Win32.SendMessageA(
						new WindowHandle((uint)0xFFFF),
						WmSettingChange,
						0,
						EnvironmentBroadcastString
					);
				}
				else
				{
					// CreateSubKey returning null is reported as ApplicationException rather than
					// a Win32 error.
					throw new ApplicationException("The operation failed");
				}
			}
		}

		private static string GetFullUserName()
		{
			string DCName = null;
			try
			{
				// When the domain name equals the machine name, the account is local. DCName then
				// stays null, and NetUserGetInfo queries the local computer.
				if (Environment.UserDomainName != Environment.MachineName)
					Win32.NetGetDCName(null, Environment.UserDomainName, out DCName);
			}
			catch (System.ComponentModel.Win32Exception _e)
			{
				// If no domain controller is found, the lookup falls back to the local computer
				// with DCName still null. Any other failure is rethrown.
				if (_e.NativeErrorCode != NerrDCNotFound) throw;
			}

			try
			{
				UserInfo2 ui;
				// The catch below expects failures from this call as Win32Exception carrying a
				// NERR code.
				Win32.NetUserGetInfo(
					DCName,
					Environment.UserName,
					out ui
				);
				return ui.FullName;
			}
			catch (System.ComponentModel.Win32Exception _e)
			{
				// An unknown user yields an empty string, never null. Every other failure
				// propagates.
				if (_e.NativeErrorCode != NerrUserNotFound) throw;
				return "";
			}
		}
		#endregion

		#region Private Constants
		/// <summary>
		/// The registry path to the system environment variables
		/// </summary>
		private const string SystemEnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";
		/// <summary>
		/// The name of the primary system environment variable
		/// </summary>
		private const string PathEnvironmentVariable = "Path";
		/// <summary>
		/// SHCNE_ASSOCCHANGED shell change event
		/// </summary>
		private const int ShcneAssocChanged = 0x08000000;
		/// <summary>
		/// WM_SETTINGCHANGE window message
		/// </summary>
		private const uint WmSettingChange = 0x001A;
		/// <summary>
		/// The setting name broadcast after an environment change
		/// </summary>
		private const string EnvironmentBroadcastString = "ENVIRONMENT";
		/// <summary>
		/// NERR_DCNotFound network error code
		/// </summary>
		private const int NerrDCNotFound = 2453;
		/// <summary>
		/// NERR_UserNotFound network error code
		/// </summary>
		private const int NerrUserNotFound = 2221;
		#endregion
	}
}
