/*
 * Keeps the current license up to date and announces changes. Refresh reads the license file in
 * the folder or, when it is absent, builds a ten-day single-host trial from timestamps kept in an
 * alternate data stream of a configuration file there. Refresh runs at construction, on license
 * file change or deletion, on system clock changes, and from a one-shot timer re-armed for just
 * after each local midnight.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;

using Branding;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using MonitorService.Model;
using MonitorService.Model.Utils;
using Dalsanor.Common;

using Configuration.Utils;


namespace Configuration.Licensing
{
	public class LicenseManager : NotifyPropertyChanged, IDisposable, ILicenseManager
	{
		/// <summary>
		/// Valid license with only the main feature flag: it has no ExpDate or Hosts, so it never
		/// expires and allows int.MaxValue hosts.
		/// </summary>
		public static LicenseInfo UnlimitedLicense = new LicenseInfo(LicenseState.Valid, "<unlimited>", new Dictionary<string, string>
		{
			{Strings.LicenseFeatureName, bool.TrueString}
		});


		public LicenseManager(string licenseFolderPath)
		{
			Arg.IsNotNullOrEmpty(licenseFolderPath, "licenseFolderPath");


			Directory.CreateDirectory(licenseFolderPath);
			_licenseFolderPath = licenseFolderPath;
			_licenseFilePath = Path.Combine(licenseFolderPath, LicenseFileName);

			_fileObserver = new FileObserver(_licenseFilePath, TimeSpan.FromSeconds(2), true);
			_fileObserver.FileChanged += delegate { Refresh(); };
			_fileObserver.FileDeleted += delegate { Refresh(); };
			_fileObserver.Enabled = true;

			SystemEvents.TimeChanged += OnSystemClockChanged;

			// Created disabled; each firing refreshes and then re-arms itself, so the timer must
			// exist before the first ScheduleRefresh.
			_timer = new Timer(delegate { Refresh(); ScheduleRefresh(); }, null, Timeout.Infinite, Timeout.Infinite);

			Refresh();
			ScheduleRefresh();
		}


		public event EventHandler<EventArgs> LicenseChanged = delegate { };

		public LicenseInfo CurrentLicense
		{
			get { return _currentLicense; }
			private set
			{
				// LicenseInfo does not override Equals, so only the same instance is skipped;
				// every freshly read license raises PropertyChanged and then LicenseChanged
				// through the sync context.
				if (Equals(value, _currentLicense))
					return;

				_currentLicense = value;

				RaisePropertyChanged(() => CurrentLicense);

				_syncContext.Call(() => LicenseChanged(this, EventArgs.Empty));
			}
		}


		/// <summary>
		/// Attempts to receive an updated license information form <see cref="LicenseFileName"/>.
		/// </summary>
		public void Refresh()
		{
			CurrentLicense = GetCurrentLicenseInfo();
		}


		public void ApplyNewLicense(string newLicenseFilePath)
		{
			Arg.IsNotNullOrEmpty(newLicenseFilePath, "newLicenseFilePath");

			// Parsing first keeps a bad file from replacing the active one; ReadLicenseFile maps
			// any read or parse exception, including a missing file, to Corrupted.
			LicenseInfo new_license_info = ReadLicenseFile(newLicenseFilePath);
			Arg.Satisfies(new_license_info.State != LicenseState.NotFound, "newLicenseFilePath", @"The specified license file does not exist.");
			Arg.Satisfies(new_license_info.State != LicenseState.Corrupted, "newLicenseFilePath", @"The specified license file is corrupt.");

			var licFolder = Path.GetDirectoryName(_licenseFilePath);
			if( !licFolder.IsNullOrEmpty() )
				Directory.CreateDirectory(licFolder);

			// Overwrites the active license file and tells the observer of this write; the already
			// parsed info is then set directly rather than rereading the copy.
			File.Copy(newLicenseFilePath, _licenseFilePath, overwrite: true);
			_fileObserver.FileWasUpdatedByMe();

			CurrentLicense = new_license_info;
		}


		public static LicenseInfo ReadLicenseFile(string filePath)
		{
			try
			{
				return LicenseParser.Parse(File.ReadAllBytes(filePath));
			}
			catch (Exception ex)
			{
				Log.ErrorException("Failed to read the license file '{0}'. {1}".FormatWith(filePath, ex.Message), ex);
				return new LicenseInfo(LicenseState.Corrupted);
			}
		}


		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// SystemEvents is static and holds this handler, so it must be removed or the instance
			// stays reachable and keeps refreshing.
			SystemEvents.TimeChanged -= OnSystemClockChanged;
			_fileObserver.Dispose();
			_timer.Dispose();
		}


		//-----------------------------------------------------------------------------
		//
		// Implementation
		//
		//-----------------------------------------------------------------------------
		#region Implementation

		private LicenseInfo GetCurrentLicenseInfo()
		{
			Log.Debug("Refreshing license");
			if (!File.Exists(_licenseFilePath))
				return GetTrialLicense();

			return ReadLicenseFile(_licenseFilePath);
		}


		private LicenseInfo GetTrialLicense()
		{
			try
			{
				var run_firstly = Environment.GetCommandLineArgs().Any(arg => arg.EqualsNoCase("-firstrun"));
				var client_data_path = Path.Combine(_licenseFolderPath, Strings.ConfigurationConfigFile);
				if (!File.Exists(client_data_path))
					return new LicenseInfo(LicenseState.NotFound);
				// The ":lic" suffix names an NTFS alternate data stream on the configuration file;
				// OpenOrCreate creates it if absent.
				var alt_data_file = client_data_path + ":lic";
				var handle = Win32.CreateFile(alt_data_file, FileAccess.ReadWrite, FileShare.Read,
					IntPtr.Zero,
					FileMode.OpenOrCreate, FileAttributes.Normal, IntPtr.Zero);
				// Must be read right after CreateFile (SetLastError is on). With OpenOrCreate,
				// ERROR_ALREADY_EXISTS means the stream already existed, which the valid handle
				// alone does not show.
				var err_code = Marshal.GetLastWin32Error();
				if (handle.IsInvalid)
				{
					Log.Debug("Initialized the config file. {0}", err_code);
					return new LicenseInfo(LicenseState.NotFound);
				}

				using (var stream = new FileStream(handle, FileAccess.ReadWrite))
				{
					var exists = err_code == Win32.ERROR_ALREADY_EXISTS;
					var install_date_utc = DateTime.MinValue;
					var prev_check_time = DateTime.MinValue;
					// A new stream on a -firstrun launch starts the trial today. A new stream
					// otherwise, or an existing one lacking two timestamp lines, gives NotFound,
					// and since nothing is written then, the stream stays empty on later runs.
					if (run_firstly && !exists)
					{
						install_date_utc = DateTime.Today;
						prev_check_time = DateTime.UtcNow;
					}
					else
					{
						if (!exists) // File does not exist
							return new LicenseInfo(LicenseState.NotFound);

						if (!ReadConfig(stream, out install_date_utc, out prev_check_time))	// Failed to read timestamps
						{
							Log.Debug("Initialized an empty config file.");
							return new LicenseInfo(LicenseState.NotFound);
						}
					}

					// With a last check at 10:20 UTC, a current time of 10:00 is 20 minutes back
					// and gives NotFound, while 10:10 is within the 15-minute tolerance and is
					// accepted.
					if (DateTime.UtcNow < prev_check_time)
					{
						if ((prev_check_time - DateTime.UtcNow).TotalMinutes > 15)
						{
							Log.Debug("Initialized the empty config file.");
							return new LicenseInfo(LicenseState.NotFound);
						}
					}

					UpdateConfig(stream, install_date_utc, DateTime.UtcNow);

					// Expiry is ten days after the install date; Limit marks the license as
					// evaluation and Hosts caps it at one.
					var ts = install_date_utc.AddDays(10);
					return new LicenseInfo(LicenseState.Valid, "<Trial User>", new Dictionary<string, string>
					{
						{"ExpDate", ts.ToString("s", CultureInfo.InvariantCulture)},
						{"Hosts", "1"},
						{"Limit", bool.TrueString},
						{Strings.LicenseFeatureName, bool.TrueString}
					});
				}
			}
			catch (Exception ex)
			{
				Log.Debug("Initialized the config file. {0}", ex.ConcatMessages());
			}

			return new LicenseInfo(LicenseState.NotFound);
		}


		private static bool ReadConfig(FileStream stream, out DateTime installDate, out DateTime lastCheckTimeStampUtc)
		{
			stream.Position = 0;
			var reader = new StreamReader(stream, Encoding.ASCII);
			var install = reader.ReadLine();
			var check = reader.ReadLine();
			if (install.IsNullOrEmpty() || check.IsNullOrEmpty())
			{
				installDate = DateTime.MinValue;
				lastCheckTimeStampUtc = DateTime.MinValue;
				return false;
			}
			// AssumeUniversal without AdjustToUniversal yields local time, so the install date
			// comes back local, while the last check is converted to UTC for comparison with
			// UtcNow.
			installDate = DateTime.ParseExact(install, "u", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
			lastCheckTimeStampUtc = DateTime.ParseExact(check, "u", System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal).ToUniversalTime();
			return true;
		}


		private static void UpdateConfig(FileStream stream, DateTime installDate, DateTime lastCheckTimeStampUtc)
		{
			// Overwrites from the start without truncating; the "u" format always gives 20
			// characters, so both lines keep their length. The writer is flushed, not disposed,
			// because the caller owns the stream.
			stream.Position = 0;
			var writer = new StreamWriter(stream, Encoding.ASCII);
			writer.WriteLine("{0}", installDate.ToUniversalTime().ToString("u", System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteLine("{0}", lastCheckTimeStampUtc.ToString("u", System.Globalization.CultureInfo.InvariantCulture));
			writer.Flush();
		}


		private void OnSystemClockChanged(object sender, EventArgs e)
		{
			Refresh();
			// A clock jump moves the next local midnight, so the timer is re-armed as well.
			ScheduleRefresh();
		}


		private void ScheduleRefresh()
		{
			// Due time is the span to 00:00:01 tomorrow, e.g. 1 h 0 min 1 s at 23:00:00; a period
			// of -1 ms makes it one-shot.
			_timer.Change(DateTime.Today.AddDays(1).AddSeconds(1) - DateTime.Now, TimeSpan.FromMilliseconds(-1));
		}

		#endregion

		private static NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

		private const string LicenseFileName = "FileMonitor.lic";

		private readonly SyncContext _syncContext = new SyncContext(null);

		private readonly string _licenseFolderPath;
		private readonly string _licenseFilePath;
		private LicenseInfo _currentLicense;

		private readonly FileObserver _fileObserver;
		private readonly Timer _timer;

		//-----------------------------------------------------------------------------
		//
		// WIN32 interop
		//
		//-----------------------------------------------------------------------------
		private static class Win32
		{
			public const int ERROR_ALREADY_EXISTS = 183;

			[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
			public static extern SafeFileHandle CreateFile(string lpFileName,
				[MarshalAs(UnmanagedType.U4)] FileAccess dwDesiredAccess,
				[MarshalAs(UnmanagedType.U4)] FileShare dwShareMode, IntPtr lpSecurityAttributes,
				[MarshalAs(UnmanagedType.U4)] FileMode dwCreationDisposition,
				[MarshalAs(UnmanagedType.U4)] FileAttributes dwFlagsAndAttributes,
				IntPtr hTemplateFile);
		}
	}
}
