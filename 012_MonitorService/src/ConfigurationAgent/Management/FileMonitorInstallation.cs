/*
 * Finds the configuration file and the product's identity in the local machine registry and falls
 * back to defaults when they are missing. GetIniFilePath reads the stored path; if it is absent it
 * runs Initialize, which makes sure the default folder and file exist, writes their path to the
 * registry, and then reads the path again. Version and ProductCode are read once and cached in
 * static fields. Version falls back to the executing assembly's version, and ProductCode falls
 * back to a new random GUID. Initialize logs its failures instead of throwing, so GetIniFilePath
 * can still return null.
 */
using Branding;
using MonitorService.Model;
using Microsoft.Win32;
using Dalsanor.Common;
using System;
using System.IO;
using System.ServiceProcess;

namespace ConfigurationAgent.Management
{
	static class FileMonitorInstallation
	{
		private static System.Version _version;
		private static Guid _productCode = Guid.Empty;
		private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		public static string GetDefaultLogsPath()
		{
			string folder = Environment.ExpandEnvironmentVariables(Strings.DefaultLogsFolder);
			// ExpandEnvironmentVariables leaves an undefined variable as literal text, such as
			// "%ALLUSERSPROFILE%\...", which is not rooted, so the path is then placed under the
			// native Program Files folder.
			if (!Path.IsPathRooted(folder))
				folder = Path.Combine(HostUtils.GetNativeProgramFilesPath(), folder);
			return folder;
		}

		public static string GetIniFilePath()
		{
			// This is null when the key or value is missing or when the value is not a string.
			string ini_file = ReadIniFilePathFromRegistry();
			if (ini_file.IsNullOrEmpty())
			{
				Initialize();
				ini_file = ReadIniFilePathFromRegistry();
			}
			return ini_file;
		}

		private static string ReadIniFilePathFromRegistry()
		{
			string ini_file = null;
			using (var key = Registry.LocalMachine.OpenSubKey(Strings.IniLocationRegistryKey))
			{
				if (null != key)
				{
					ini_file = key.GetValue(Strings.IniLocationRegistryValue) as string;
				}
			}
			return ini_file;
		}
		
		public static System.Version Version
		{
			get
			{
				if (_version == null)
				{
					using (var key = Registry.LocalMachine.OpenSubKey(Strings.ProductCodeRegistryKey))
					{
						if (key != null)
						{
							// The cast throws if the value is stored as a non-string type. A
							// malformed version string makes the Version constructor throw, and
							// that exception leaves the getter.
							string version_str = (string)key.GetValue(Strings.VersionRegistryValue, "");
							if (!version_str.IsNullOrEmpty())
							{
								_version = new Version(version_str);
							}
						}
					}
					if (_version == null)
					{
						// This fallback is cached, so a registry value written later is not seen
						// during this process.
						_version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
					}
				}
				return _version;
			}
		}

		public static Guid ProductCode
		{
			get
			{
				if (_productCode == Guid.Empty)
				{
					using (var key = Registry.LocalMachine.OpenSubKey(Strings.ProductCodeRegistryKey))
					{
						if (key != null)
						{
							string guid_str = (string)key.GetValue(Strings.ProductCodeRegistryValue, "");
							if (!guid_str.IsNullOrEmpty())
							{
								_productCode = new Guid(guid_str);
							}
						}
					}
					if (_productCode == Guid.Empty)
					{
						// The random GUID is only kept in memory, so every process that finds no
						// registry value gets a different code.
						_productCode = Guid.NewGuid();
					}
				}
				return _productCode;
			}
		}

		public static void Initialize()
		{
			try
			{
				// Create configuration path in registry
				string ini_folder = Environment.ExpandEnvironmentVariables(Strings.DefaultIniFolder);
				if (!Path.IsPathRooted(ini_folder))
					ini_folder = Path.Combine(HostUtils.GetNativeProgramFilesPath(), ini_folder);

				// The folder check and the file check call the same method, so a missing folder
				// and a missing file in an existing folder are handled the same way.
				if (!Directory.Exists(ini_folder)) // Directory.Exists returns false if user has no permission
				{
					ConfigFile.CreateDefaultIniFileIn(ini_folder);
				}

				string ini_file = Path.Combine(ini_folder, Strings.IniFileName);
				if (!File.Exists(ini_file))   // File.Exists returns false if user has no permission
				{
					ConfigFile.CreateDefaultIniFileIn(ini_folder);
				}
				
				// CreateSubKey opens the key if it exists, and writing to the local machine hive
				// needs write access. The path is written even when the file creation above did
				// nothing.
				using (var key = Registry.LocalMachine.CreateSubKey(Strings.IniLocationRegistryKey))
				{
					if (null == key)
						throw new Exception("Cannot create or open the registry key {0}.".FormatWith(Strings.IniLocationRegistryKey));
					key.SetValue(Strings.IniLocationRegistryValue, ini_file);
				}
			}
			catch (Exception ex)
			{
				Log.Error("Failed to set configuration file location in the registry. Error: {0}.".FormatWith(ex.Message));
			}
		}
	}
}
