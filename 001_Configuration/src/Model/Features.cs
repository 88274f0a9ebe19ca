/*
 * Decides which storage device types are enabled. The set comes from the FEATURES section of
 * Console.ini beside the running assembly when that file exists and reads without error. Otherwise
 * a fixed default list is used, adding Windows only when Windows monitoring is switched on. The
 * set is fixed after construction, and the Use* and summary properties all query it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Branding;
using MonitorService.Model;
using MonitorService.Model.Utils;


namespace Configuration.Model
{
	public class Features
	{
		private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();


		public Features()
		{
			var config_file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Console.ini");
			try
			{
				if (File.Exists(config_file))
				{
					ReadConfig(config_file);
					return;
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Failed to read features set. {0}. Revert to default", ex.Message);
			}

			Log.Info("{0} not found. Use default settings", config_file);
			// Clear drops anything ReadConfig added before it threw, so defaults never mix with a
			// partial file.
			_enabledStorageDevices.Clear();
			_enabledStorageDevices.Add(StorageDeviceType.Celerra);
			_enabledStorageDevices.Add(StorageDeviceType.Hitachi);
			_enabledStorageDevices.Add(StorageDeviceType.Isilon);
			_enabledStorageDevices.Add(StorageDeviceType.Nasuni);
			_enabledStorageDevices.Add(StorageDeviceType.NetApp);
			_enabledStorageDevices.Add(StorageDeviceType.SharePoint);
			_enabledStorageDevices.Add(StorageDeviceType.Unity);
			if (Switches.HasWindowsMonitoring)
				_enabledStorageDevices.Add(StorageDeviceType.Windows);
		}


		//-----------------------------------------------------------------------------
		//
		// Public members
		//
		//-----------------------------------------------------------------------------
		#region Public members

		public bool UseDevice(StorageDeviceType value)
		{
			return _enabledStorageDevices.Contains(value);
		}


		/// <summary>
		/// True only when exactly one type is enabled and it is Windows or SharePoint; an empty set
		/// gives false because neither Use check can pass.
		/// </summary>
		public bool IsSingleType { get { return _enabledStorageDevices.Count <= 1 && (UseWindows || UseSharePoint); } }


		public StorageDeviceType GetDefaultStorageDevice(List<StorageDeviceType> exclude)
		{
			// Windows is preferred unless excluded; otherwise the first remaining type in HashSet
			// enumeration order is used, and First throws InvalidOperationException when every
			// enabled type is excluded.
			if (_enabledStorageDevices.Contains(StorageDeviceType.Windows) && !exclude.Contains(StorageDeviceType.Windows))
				return StorageDeviceType.Windows;

			return _enabledStorageDevices.First(o => !exclude.Contains(o));
		}


		public int TotalCount { get { return _enabledStorageDevices.Count; } }


		public bool HasNasDevices { get { return UseCelerra || UseHitachi || UseIsilon || UseNasuni || UseNetApp || UseUnity; } }
		public bool UseCelerra { get { return UseDevice(StorageDeviceType.Celerra); } }
		public bool UseHitachi { get { return UseDevice(StorageDeviceType.Hitachi); } }
		public bool UseIsilon { get { return UseDevice(StorageDeviceType.Isilon); } }
		public bool UseNasuni { get { return UseDevice(StorageDeviceType.Nasuni); } }
		public bool UseNetApp { get { return UseDevice(StorageDeviceType.NetApp); } }
		public bool UseSharePoint { get { return UseDevice(StorageDeviceType.SharePoint); } }
		public bool UseUnity { get { return UseDevice(StorageDeviceType.Unity); } }
		public bool UseWindows { get { return UseDevice(StorageDeviceType.Windows); } }

		#endregion

		private void ReadConfig(string configFilePath)
		{
			var ini = new IniFile(configFilePath);
			var sections = ini.GetSectionNames();
            // A missing section throws, which the constructor turns into the default set.
            if (!sections.Contains(SECTION_NAME))
				throw new Exception(SECTION_NAME + " not found.");

			foreach (StorageDeviceType item in Enum.GetValues(typeof(StorageDeviceType)))
			{
				// Each enum member's name is looked up as a key in the section, and absent keys
				// count as false; for example, a key named NetApp whose value reads as true
				// enables NetApp.
				if (ini.GetBoolValueOrDefault(SECTION_NAME, item.ToString(), false))
					_enabledStorageDevices.Add(item);
			}
		}


		private static string SECTION_NAME = "FEATURES";
		private readonly HashSet<StorageDeviceType> _enabledStorageDevices = new HashSet<StorageDeviceType>();
	}
}
