/*
 * Archives zipped log files from per-device log folders to a network share, deletes expired
 * archives and reports archive sizes and share warnings. A single background thread runs the work:
 * config changes, folder changes or a 60-second timeout wake it. On each wake it reloads settings
 * when needed, queues and deletes expired files, copies new zip files to the share, refreshes
 * per-device size counters and updates the warning list. DeleteQueue carries paths whose deletion
 * failed so later periodic passes can retry them. LogFolders groups devices by log directory and
 * notifies the manager when zip files change there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MonitorService.Model;
using MonitorService.Model.Utils.WNet;
using NLog;
using Dalsanor.Common;
using System.Linq;
using Configuration.Utils;

namespace ConfigurationAgent.ServiceManagement
{
    /// <summary>
    /// Owns the archiving thread and the state it publishes to other threads. Start must run before
    /// any work happens, and Stop ends the thread. The thread replaces _counters and _warnings as
    /// whole objects instead of editing them in place.
    /// </summary>
    class ArchivingManager
    {
        #region Constructor, Private fields, Properties
        /// <summary>
        /// Both events start unsignalled, and Start sets the config event itself. The settings
        /// object is only a placeholder until the thread reads the config.
        /// </summary>
        public ArchivingManager()
        {
            _configChangedEvent = new AutoResetEvent(false);
            _zipChangedEvent = new AutoResetEvent(false);
            _warnings = new List<Warning>();
            _agentSettings = new AgentSettings();
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Rebuilt on each config reload while archiving is enabled, and null otherwise. The thread
        /// reads it only after such a reload has set it.
        /// </summary>
        private LogFolders logFolders;
        /// <summary>
        /// Settings from the last config read. Passes that do not reload the config reuse it.
        /// </summary>
        private AgentSettings _agentSettings;
        private Thread _thread;
        /// <summary>
        /// Set by Stop and checked by the thread after every wake-up.
        /// </summary>
        private volatile bool _stopping;
        /// <summary>
        /// Signalled by ConfigFile assignment, by file change notifications, by Start and by Stop.
        /// Being auto-reset, it is cleared again when WaitAny returns it.
        /// </summary>
        private readonly AutoResetEvent _configChangedEvent;
        /// <summary>
        /// Signalled by LogFolders when a watched folder reports a zip file change.
        /// </summary>
        private readonly AutoResetEvent _zipChangedEvent;
        private ConfigFile _configFile;
        /// <summary>
        /// Replaced, never edited, by the thread, so the Warnings property wraps one consistent
        /// list.
        /// </summary>
        private List<Warning> _warnings;
        /// <summary>
        /// Starts empty and is swapped for a new array after each size recalculation. It is
        /// volatile so GetSnapshot sees the latest array.
        /// </summary>
        private volatile Counters[] _counters = new Counters[0];

        /// <summary>
        /// Access to note that configuration changed
        /// </summary>
        public ConfigFile ConfigFile
        {
            get { return _configFile; }
            set
            {
                // Assigning the same instance again does nothing and does not wake the thread.
                if (_configFile == value) return;

                if (_configFile != null)
                    _configFile.FileChanged -= OnConfigChanged;

                _configFile = value;
                if (_configFile != null)
                    _configFile.FileChanged += OnConfigChanged;

                // Wakes the thread even when the new value is null. The thread then skips work
                // until a config is present.
                OnConfigChanged(null, null);
            }
        }

        private void OnConfigChanged(object sender, EventArgs e)
        {
            // Note config is changed.
            _configChangedEvent.Set();
        }
        /// <summary>
        /// Note that a log folder changed
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnLogFolderChanged(object source, FileSystemEventArgs e)
        {
            // Runs on the notification thread. It only signals; all archiving happens on the
            // manager thread.
            _zipChangedEvent.Set();
        }

        public ReadOnlyCollection<Warning> Warnings
        {
            // Wraps the list that is current at call time. A later replacement by the thread does
            // not change a wrapper already handed out.
            get { return new ReadOnlyCollection<Warning>(_warnings); }
        }

        #endregion Constructor, Private fields, Properties

        #region Public methods
        /// <summary>
        /// A second Start while the thread exists is ignored.
        /// </summary>
        public void Start()
        {
            if (_thread != null)
                return;

            Log.Info("Starting Archiving Manager");
            _stopping = false;

            // Signalling config first makes the thread's first pass reload settings and set up
            // folder watching.
            _configChangedEvent.Set();
            // Drops any folder signal left from a previous run. The first pass will scan folders
            // anyway after the reload.
            _zipChangedEvent.Reset();

            // Background, so an unstopped thread does not keep the process alive.
            _thread = new Thread(ManagerThread) { Name = "ArchivingManager", IsBackground = true };
            _thread.Start();
        }
        public void Stop()
        {
            if (_thread == null)
                return;

            Log.Info("Stopping Archiving Manager");

            // The flag must be set before the signal, so the woken thread sees it and exits.
            _stopping = true;

            // Wakes the thread from its 60-second wait so it can notice _stopping at once.
            _configChangedEvent.Set();

            // wait for termination of our thread
            if (!_thread.Join(TimeSpan.FromSeconds(10)))
                Log.Warn("Archiving Manager thread did not terminate in a timely manner.");

            // Cleared even if the join timed out, so a later Start can create a new thread.
            _thread = null;
        }

        /// <summary>
        /// Returns the current array without copying it. Callers should treat it as read-only.
        /// </summary>
        public Counters[] GetSnapshot()
        {
            return _counters;
        }


        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Thread function to archiving *.zip files
        /// </summary>
        private void ManagerThread()
        {
            // Local to the thread and kept across passes. Files whose deletion failed stay queued
            // here.
            var deleteQueue = new DeleteQueue();
            var activityTimer = Stopwatch.StartNew();
            var updateSizeTimer = Stopwatch.StartNew();
            // MinValue makes the first pass with archiving enabled run the retention check,
            // whatever today is.
            var zipArchiveRetentionDate = DateTime.MinValue.Date;

            for (; ; )
            {
                // WaitAny returns 0 for config, 1 for a folder change, or WaitTimeout after 60
                // seconds. The per-pass try keeps one failing pass from ending the loop.
                try
                {
                    //--- WaitAny ------------------
                    int waitWhat = WaitHandle.WaitAny(new WaitHandle[] { _configChangedEvent, _zipChangedEvent }, TimeSpan.FromSeconds(60));
                    //--- /WaitAny -----------------

                    if (_stopping)
                    {
                        // Leaves logFolders undisposed; only the thread exits here.
                        Log.Debug("Archiving Manager is terminating");
                        break; //! Exit normally from the thread
                    }

                    // When both events are signalled, WaitAny reports the lower index, config. The
                    // folder event stays set for the next pass.
                    bool isConfigChanged = waitWhat == 0;
                    bool isLogFolderChanged = waitWhat == 1;
                    bool isPeriodicActivity = waitWhat == WaitHandle.WaitTimeout;
                    bool processPeriodicActivity = isPeriodicActivity;
                    bool recalcFilesStatistic = false;
                    Log.Debug("Archiving Thread is activated, source: {0}",
                        isConfigChanged ? "Config changed" :
                        isLogFolderChanged ? "LogFolder changed" : "Periodic activity");

                    // Make periodic tasks (like removing outdated Archive files)
                    if (isPeriodicActivity)
                    {
                        // Refresh number and size of log-files once per 10 minutes
                        if (activityTimer.Elapsed.TotalMinutes >= 10)
                            isConfigChanged = true;
                    }
                    // After ten minutes with no config-driven pass, a timeout is promoted to a
                    // config change, which rereads settings and rebuilds watchers. Any config pass
                    // restarts this ten-minute window.
                    if (isConfigChanged)
                        activityTimer.Restart();

                    // Sizes are recalculated on any config or folder change, or on a timeout once
                    // the configured interval has passed. The interval is
                    // Archiving.RefreshSizeIntervalSec, 180 seconds by default. For example, with
                    // 180, the third 60-second timeout after a refresh triggers the next one.
                    if ((isPeriodicActivity && updateSizeTimer.Elapsed.TotalSeconds >= TimeSpan.FromSeconds(Config.Get("Archiving.RefreshSizeIntervalSec", 180)).TotalSeconds)
                        || isConfigChanged
                        || isLogFolderChanged)
                    {
                        recalcFilesStatistic = true;
                        updateSizeTimer.Restart();
                    }

                    // Get config
                    var configFile = _configFile;
                    // Read once into a local, so a concurrent ConfigFile assignment cannot change
                    // it partway through the pass.
                    if (configFile == null)
                    {
                        Log.Debug("Archiving Thread, skipped: Config is null");
                        continue;
                    }

                    AgentSettings agentSettings;
                    // Only config-driven passes parse the ini settings. Other passes reuse the
                    // cached object.
                    if (!isConfigChanged)
                    {
                        agentSettings = _agentSettings;
                    }
                    else
                    {
                        Log.Debug("Read Archiving parameters from config");
                        // Parses the settings from an in-memory copy of the config file.
                        agentSettings = IniFileParser.GetAgentSettings(configFile.ToMemoryFile());
                        _agentSettings = agentSettings;

                        // Unsubscribe from old subfolders, if any
                        if (logFolders != null)
                        {
                            // Old watchers are disposed before new ones are made, so a reload
                            // never leaves two sets watching.
                            logFolders.Dispose();
                            logFolders = null;
                        }

                        // Subscribe on modifications storage Folders
                        if (agentSettings.ArchiveIsEnabled)
                        {
                            // The handler signals the folder event. Marking a folder change also
                            // makes this same pass archive files already waiting in the folders.
                            logFolders = new LogFolders(configFile, OnLogFolderChanged);
                            isLogFolderChanged = true;
                        }
                    }

                    Log.Trace("Archiving parameters: {0}", agentSettings.ToString());

                    // Check to recalc zip retention
                    if ((zipArchiveRetentionDate != DateTime.Now.Date || isPeriodicActivity) && agentSettings.ArchiveIsEnabled)
                    {
                        // Recorded before the scan, so the daily check runs once per date change.
                        // The scan also repeats on every periodic timeout.
                        zipArchiveRetentionDate = DateTime.Now.Date;

                        // Check whether there are file-candidates for delete
                        string[] candidates = GetArchiveRetantionFiles(configFile).Where(file => !deleteQueue.ArchiveFiles.Contains(file)).ToArray();
                        // Paths already queued are skipped, so the set holds each expired file
                        // once.
                        foreach (string file in candidates)
                        {
                            deleteQueue.ArchiveFiles.Add(file);
                        }
                        // Found candidates force a delete attempt now, even on a pass not driven
                        // by the timer.
                        if (candidates.Length > 0)
                            processPeriodicActivity = true;
                    }

                    // Delete files if any
                    if (processPeriodicActivity)
                    {
                        // Log files are retried even when archiving is disabled. Archive files are
                        // touched only while it is enabled.
                        deleteQueue.TryToDeleteLogFiles(agentSettings);
                        if (agentSettings.ArchiveIsEnabled)
                            deleteQueue.TryToDeleteArchiveFiles(agentSettings);
                    }

                    // When disabled, counters are emptied and the pass ends. The warning list and
                    // any pending archive work are left as they are.
                    if (!agentSettings.ArchiveIsEnabled)
                    {
                        // Note: Hack to simulate "disable" archiving
                        if (_counters.Length > 0)
                            _counters = new Counters[0];

                        continue;
                    }

                    // Make a local list
                    var warnings = new List<Warning>();
                    // Set when at least one file was archived. A separate share-access test is
                    // then not needed this pass.
                    bool hasZipChanges = false;
                    if (isLogFolderChanged)
                    {
                        try
                        {
                            bool configChanged = false;
                            string lastErr = String.Empty;
                            // Maps each zip path to the folder that found it. Files already
                            // archived but not yet deletable are left out so they are not copied
                            // again.
                            var logFiles = logFolders.GetFiles().Where(pair => !deleteQueue.LogFiles.Contains(pair.Key));
                            Log.Debug("Found {0} zip-files for archiving", logFiles.Count());
                            foreach (var logFilePair in logFiles)
                            {
                                Guid id;
                                var file = logFilePair.Key;
                                // The folder maps the file name to a device id. Files it cannot
                                // map stay in place and are logged on every scan.
                                if (!logFilePair.Value.IdByFileName(file, out id))
                                {
                                    Log.Warn("Archiving. The file name doesn't match to any of devices: {0}", file);
                                    continue;
                                }

                                // Files for missing or disabled devices stay in the log folder
                                // untouched.
                                var device = configFile.StorageDevices.FirstOrDefault(d => d.Id.Equals(id));
                                if (device == null || !device.IsEnabled)
                                {
                                    Log.Warn("Archiving. Device {0} is disabled. Can't archive the file: {1}", id, file);
                                    continue;
                                }

                                // Get archived file name from the configuration
                                var archiveLogFile = device.ArchiveLogFile;

                                // Compress to the archiving folder
                                bool success = ArchiveZipFile(file, archiveLogFile, agentSettings, out lastErr);
                                Log.Debug("Archiving \"{0}\" to \"{1}\" : {2}, warning: {3}", file,
                                    Path.Combine(agentSettings.ArchivePath, Environment.MachineName, id.ToString()),
                                    success ? "succeed" : "failed", string.IsNullOrEmpty(lastErr) ? "none" : lastErr);

                                if (!string.IsNullOrEmpty(lastErr))
                                    warnings.Add(new Warning { Message = string.Format("Archiving to \"{0}\" : {1}", agentSettings.ArchivePath, lastErr) });

                                // Even when the archive copy already existed, the source is still
                                // deleted, because success covers that case.
                                if (success)
                                {
                                    // Delete log file after successful Zip-ing
                                    try
                                    {
                                        File.Delete(file);
                                    }
                                    catch (Exception ex)
                                    {
                                        warnings.Add(new Warning { Message = string.Format("Archiving. Cannot delete : {0}", ex.Message) });
                                        // The retry happens in TryToDeleteLogFiles on later
                                        // periodic passes. Meanwhile the file is excluded from
                                        // rescans.
                                        deleteQueue.LogFiles.Add(file);
                                    }

                                    hasZipChanges = true;
                                }

                                // Check for reload config
                                if (_configChangedEvent.WaitOne(0))
                                {
                                    // Raise the signal again so the next wait sees the change at once.
                                    _configChangedEvent.Set();
                                    // WaitOne(0) consumed the signal, so it was raised again
                                    // above. Breaking out skips statistics and warnings, and the
                                    // next pass reloads at once.
                                    configChanged = true;
                                    break;
                                }
                            }

                            // Exit if config changed while processing the files in the outer loop
                            if (configChanged)
                                continue;
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorException("Archiving failed.", ex);
                        }
                    }

                    // Runs outside the archiving try, so archive failures still let statistics
                    // refresh.
                    if (recalcFilesStatistic)
                    {
                        try
                        {
                            // Count existing zip size
                            var counters = GetArchiveFilesSize(configFile);
                            // Published only when the whole calculation succeeds. On failure the
                            // previous counters remain.
                            _counters = counters;
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorException("Recalc Archiving Files statistic failed.", ex);
                        }
                    }


                    // Check availability of the archiving folder
                    if (agentSettings.ArchiveIsEnabled && !hasZipChanges)
                    {
                        // Any share-test failure or exception message becomes one warning for this
                        // pass.
                        string lastErr = string.Empty;
                        try
                        {
                            ShareTest(agentSettings, out lastErr);
                        }
                        catch (Exception ex)
                        {
                            lastErr = ex.Message;
                        }

                        // Fill the warnings list
                        if (!String.IsNullOrEmpty(lastErr))
                            warnings.Add(new Warning { Message = string.Format("Cannot access the shared folder: \"{0}\" {1}", agentSettings.ArchivePath, lastErr) });
                    }


                    // Update list of warning
                    var fixedWarnings = _warnings.Except(warnings).ToList(); // Check which warning eliminated
                    // Except compares items using Warning's own equality. A warning that repeats
                    // each pass therefore counts as neither new nor fixed.
                    var newWarnings = warnings.Except(_warnings).ToList(); // Check which warning was added

                    // The shared list is replaced only when something changed, so readers keep the
                    // same list across quiet passes.
                    if (newWarnings.Count + fixedWarnings.Count > 0)  // Any difference
                    {
                        var list = _warnings.ToList();  // Make local copy of the list for update

                        foreach (var item in fixedWarnings)
                        {
                            Log.Info("Remove warning: {0}", item.Message);
                            list.Remove(item);
                        }
                        foreach (var item in newWarnings)
                        {
                            Log.Info("Add warning: {0}", item.Message);
                            list.Add(item);
                        }

                        // Built on a copy and then assigned in one step, so readers never see a
                        // half-updated list.
                        _warnings = list;  // Reassign list of warning
                    }
                }
                catch (Exception ex)
                {
                    // Note: Protect this thread from termination by unhandled exception
                    Log.ErrorException("Archiving Manager thread unhandled exception.", ex);
                }
            }
        }

        /// <summary>
        /// Get the files-counters for each device.
        /// </summary>
        /// <param name="configFile"></param>
        /// <returns></returns>
        private static Counters[] GetArchiveFilesSize(ConfigFile configFile)
        {
            // Devices with no archived files get no entry, so the Sum, Count and Max below never
            // run on an empty list.
            var list = new List<Counters>();
            foreach (var device in configFile.StorageDevices)
            {
                // Find Archived files
                var fileList = GetArchiveFilesForDevice(device, configFile);
                if (fileList.Count > 0)
                {
                    var counters = new Counters
                    {
                        DeviceName = device.Name,
                        ArchiveFilesSize = fileList.Sum(f => f.Length),
                        ArchiveFilesCount = fileList.Count(),
                        ArchiveLastUpdateUtc = fileList.Max(f => f.LastWriteTimeUtc)
                    };
                    list.Add(counters);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Return list of Archived files for the device.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="configFile"></param>
        /// <returns></returns>
        private static List<FileInfo> GetArchiveFilesForDevice(StorageDevice device, ConfigFile configFile)
        {
            // Uses the credentials and path from configFile.AgentSettings, not the settings cached
            // by the thread.
            Arg.IsNotNull(configFile, "configFile");

            var list = new List<FileInfo>();

            // Connect to share
            var archivePath = configFile.AgentSettings.ArchivePath;
            var archiveUserName = configFile.AgentSettings.ArchiveUserName;
            var archivePassword = configFile.AgentSettings.ArchivePassword;

            // The connection lasts for the whole directory scan and is disposed on every path out,
            // including the early return.
            using (WNetConnection.Connect(archiveUserName, archivePassword))
            {
                try
                {
                    // Make path. Note: it doesn't exists if no archive files yet

                    var folderPath = Path.Combine(archivePath, Environment.MachineName, device.Host + "_" + device.Id);
                    // A device that has never been archived has no folder. It counts as zero
                    // files, not as an error.
                    if (!Directory.Exists(folderPath))
                        return list; //! return

                    // With no prefix, for example an empty BulkLogPath, every zip in the folder
                    // counts for the device.
                    var prefixes = GetFileNamePrefixes(device);
                    var files = new DirectoryInfo(folderPath).GetFiles("*.zip").ToArray();
                    foreach (var file in files)
                    {
                        // The match on the name without extension is case-insensitive.
                        if (prefixes.Length > 0 && prefixes.FirstOrDefault(p => Path.GetFileNameWithoutExtension(file.Name).StartsWith(p, StringComparison.OrdinalIgnoreCase)) == null)
                            continue;

                        // A search pattern with a three-letter extension can also match longer
                        // extensions. This keeps only names whose extension is exactly .zip.
                        if (!Path.GetExtension("*.zip").Equals(Path.GetExtension(file.Name), StringComparison.OrdinalIgnoreCase))
                            continue;

                        list.Add(file);
                    }
                }
                catch (Exception e)
                {
                    Log.ErrorException("GetArchiveFiles.", e);
                }
            }
            return list;
        }

        /// <summary>
        /// Calculate List of outdated Archive files.
        /// </summary>
        /// <param name="configFile"></param>
        /// <returns></returns>
        private static List<string> GetArchiveRetantionFiles(ConfigFile configFile)
        {
            // Only enabled devices are examined. Each device's archive folder comes from the
            // directory of its ArchiveLogFile.
            Arg.IsNotNull(configFile, "configFile");

            var archiveUserName = configFile.AgentSettings.ArchiveUserName;
            var archivePassword = configFile.AgentSettings.ArchivePassword;

            var list = new List<string>();
            foreach (var device in configFile.StorageDevices)
            {
                // The file must be older than this many whole days to expire. It is one less than
                // DaysToRetainLog, floored at zero.
                uint daysToConcede = 0;
                if (device.IsEnabled)
                {
                    // Note: By defines the number of days the log file (imported) will be retained
                    //       in the archive directory before it is deleted. A value of 0 indicates
                    //       that the log file for this device will be deleted as soon as it is
                    //       imported. A value of 1 will cause imported log files for this device
                    //       to be deleted the next day. Etc.
                    daysToConcede = device.DaysToRetainLog;
                    // For example, DaysToRetainLog 3 gives 2: a file dated three days ago expires,
                    // one dated two days ago stays. Both 0 and 1 give 0, so files from yesterday
                    // or earlier expire.
                    if (daysToConcede > 0)
                        daysToConcede--;

                    using (WNetConnection.Connect(archiveUserName, archivePassword))
                    {
                        try
                        {
                            var folderPath = Path.GetDirectoryName(device.ArchiveLogFile);
                            // Inside the using, continue disposes this device's connection and
                            // moves on to the next device.
                            if (!Directory.Exists(folderPath))
                                continue;

                            var prefixes = GetFileNamePrefixes(device);
                            var files = new DirectoryInfo(folderPath).GetFiles("*.zip").ToArray();
                            foreach (var file in files)
                            {
                                if (prefixes.Length > 0 && prefixes.FirstOrDefault(p => Path.GetFileNameWithoutExtension(file.Name).StartsWith(p, StringComparison.OrdinalIgnoreCase)) == null)
                                    continue;

                                if (!Path.GetExtension("*.zip").Equals(Path.GetExtension(file.Name), StringComparison.OrdinalIgnoreCase))
                                    continue;

                                // A name without a parseable date yields MaxValue. The difference
                                // is then negative, so such files never expire.
                                if ((DateTime.Now.Date - GetDateFromFileName(file.Name).Date) > TimeSpan.FromDays(daysToConcede))
                                    list.Add(file.FullName);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.ErrorException("Archiving Retention procedure.", e);
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Return file name prefixes to filter the file lists for retention
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private static string[] GetFileNamePrefixes(StorageDevice device)
        {
            // The prefix is the base name of the device's bulk log path. For a path ending in
            // log.zip, it is "log".
            Arg.IsNotNull(device, "device");

            // Directory and extension are dropped, so only the base name is compared against
            // archive file names.
            var logFileNameBase = Path.GetFileNameWithoutExtension(device.BulkLogPath);
            var list = new List<string>();
            if (!string.IsNullOrEmpty(logFileNameBase))
                list.Add(logFileNameBase);

            return list.ToArray();
        }
        /// <summary>
        /// Calc DateTime in file name
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static DateTime GetDateFromFileName(string fileName)
        {
            string prefix;
            DateTime date;
            // The prefix from the split is not used here; only the date matters.
            if (SplitFileNameOnPrefixAndDate(fileName, out prefix, out date))
                return date;

            // MaxValue acts as "no date", which keeps the file out of retention.
            return DateTime.MaxValue;
        }

        /// <summary>
        /// Split a file name into prefix and date
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="prefix"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public static bool SplitFileNameOnPrefixAndDate(string fileName, out string prefix, out DateTime date)
        {
            // Callers receive these defaults whenever the method returns false.
            prefix = String.Empty;
            date = DateTime.MaxValue;

            // A name with an inner extension, such as .v9.zip, needs both calls. Without one, the
            // second call removes whatever follows the last remaining dot.
            fileName = Path.GetFileNameWithoutExtension(fileName);
            fileName = Path.GetFileNameWithoutExtension(fileName); // second time removes the .v9 from .v9.zip
            // At this point fileName -should- end with yyyyMMdd_HHmmss or yyyyMMdd

            DateTime resDate;
            // The longer form, yyyyMMdd_HHmmss (15 characters), is tried first so its time part is
            // not misread. For a base name of "log" followed by the 15-character stamp, prefix is
            // "log".
            if (fileName.Length >= "yyyyMMdd_HHmmss".Length
                && DateTime.TryParseExact(fileName.Substring(fileName.Length - "yyyyMMdd_HHmmss".Length), "yyyyMMdd_HHmmss",
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out resDate))
            {
                date = resDate;
                prefix = fileName.Substring(0, fileName.Length - "yyyyMMdd_HHmmss".Length);
                return true;
            }

            // Fallback for names that end only in an 8-digit yyyyMMdd date. The prefix is
            // everything before those 8 characters.
            if (fileName.Length >= "yyyyMMdd".Length
                && DateTime.TryParseExact(fileName.Substring(fileName.Length - "yyyyMMdd".Length), "yyyyMMdd",
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out resDate))
            {
                date = resDate;
                prefix = fileName.Substring(0, fileName.Length - "yyyyMMdd".Length);
                return true;
            }

            // Parsing uses the invariant culture, so results do not depend on machine locale.
            return false;
        }

        /// <summary>
        /// Archive a file to the specified location, defined in Archiving parameters
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="archiveLogFile"></param>
        /// <param name="agentSettings"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private static bool ArchiveZipFile(string zipFile, string archiveLogFile, AgentSettings agentSettings
            , out string err
            )
        {
            // Argument checks run before the share connection is opened.
            Arg.IsNotNullOrEmpty(zipFile, "zipFile");
            Arg.IsNotNullOrEmpty(archiveLogFile, "archiveLogFile");
            Arg.IsNotNull(agentSettings, "AgentSettings");

            var archiveUserName = agentSettings.ArchiveUserName;
            var archivePassword = agentSettings.ArchivePassword;

            err = string.Empty;
            bool success = false;
            using (WNetConnection.Connect(archiveUserName, archivePassword))
            {
                try
                {
                    // The target folder is the directory of the device's ArchiveLogFile. It is
                    // created on first use.
                    var archiveFolder2 = Path.GetDirectoryName(archiveLogFile);
                    if (!Directory.Exists(archiveFolder2))
                    {
                        Directory.CreateDirectory(archiveFolder2);
                    }

                    // Keeps the source file's name, so the same zip always maps to the same
                    // archive path.
                    var newPath = Path.Combine(archiveFolder2, Path.GetFileName(zipFile));

                    // An existing archive copy is kept as is and still reported as success, so the
                    // source can be deleted.
                    if (!File.Exists(newPath))
                    {
                        // temp safe copy to a destination share
                        var tmpFile = newPath + "_tmp";
                        // A leftover temporary file from an interrupted copy is removed so the
                        // copy can proceed.
                        if (File.Exists(tmpFile)) File.Delete(tmpFile);
                        File.Copy(zipFile, tmpFile);

                        // move temp safe file to a destination
                        File.Move(tmpFile, newPath);
                    }
                    // Reached after either a new copy or an existing target. Exceptions skip it.
                    success = true;
                }
                catch (Exception e)
                {
                    // Only the message is returned. The caller turns it into a warning and leaves
                    // the source file in place.
                    err = e.Message;
                }
            }
            return success;
        }

        /// <summary>
        /// Check archiving share
        /// </summary>
        /// <param name="agentSettings"></param>
        /// <param name="err"></param>
        private static void ShareTest(AgentSettings agentSettings, out string err)
        {
            // An empty or null result means the share test passed. Any text is shown as the
            // warning detail.
            err = NetworkShareAccesser.TestShare(agentSettings.ArchivePath, agentSettings.ArchiveUserName, agentSettings.ArchivePassword);
        }

        #endregion Private methods
    }

    /// <summary>
    /// Holds paths the thread still has to delete, kept between passes. Only the manager thread
    /// uses it, so no locking is done.
    /// </summary>
    class DeleteQueue
    {
        #region Constructor. Properties
        /// <summary>
        /// Log files already archived whose deletion failed. They are excluded from archiving scans
        /// until removed.
        /// </summary>
        public HashSet<string> LogFiles
        {
            get { return _logFiles; }
        }

        public HashSet<string> ArchiveFiles
        {
            get { return _archiveFiles; }
        }

        #endregion Constructor. Properties

        #region Private fields
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        HashSet<string> _logFiles = new HashSet<string>();
        HashSet<string> _archiveFiles = new HashSet<string>();

        #endregion Private fields

        #region Public  Methods
        /// <summary>
        /// A path leaves the set once deleted or found missing. Paths that throw stay for the next
        /// attempt. The return value counts actual deletions only.
        /// </summary>
        public int TryToDeleteLogFiles(AgentSettings agentSettings)
        {
            int totalDeleted = 0;
            var list = new List<string>();
            foreach (var file in _logFiles)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                        totalDeleted++;
                    }

                    // Missing files are also dropped, since there is nothing left to delete.
                    list.Add(file);
                }
                catch (Exception ex)
                {
                    Log.Debug("Cannot delete {0} : {1}", file, ex.Message);
                }
            }
            // Removal happens after the loop, because changing a HashSet while enumerating it
            // throws.
            foreach (var file in list)
            {
                _logFiles.Remove(file);
            }
            if (totalDeleted > 0)
                Log.Debug("Deleted {0} log-files", totalDeleted);

            return totalDeleted;
        }
        public int TryToDeleteArchiveFiles(AgentSettings agentSettings)
        {
            int totalDeleted = 0;

            // No share connection is opened when nothing is queued.
            if (_archiveFiles.Count > 0)
            {
                // Connect to Archiving folder
                var archiveUserName = agentSettings.ArchiveUserName;
                var archivePassword = agentSettings.ArchivePassword;

                // Expired archives live on the share, so deletion runs under the archive
                // credentials.
                using (WNetConnection.Connect(archiveUserName, archivePassword))
                {
                    var list = new List<string>();
                    foreach (var file in _archiveFiles)
                    {
                        try
                        {
                            if (File.Exists(file))
                            {
                                File.Delete(file);
                                totalDeleted++;
                            }

                            list.Add(file);
                        }
                        catch (Exception ex)
                        {
                            Log.Debug("Cannot delete {0} : {1}", file, ex.Message);
                        }
                    }
                    foreach (var file in list)
                    {
                        _archiveFiles.Remove(file);
                    }
                }
            }

            if (totalDeleted > 0)
                Log.Debug("Deleted {0} archive-files", totalDeleted);

            return totalDeleted;
        }
        #endregion Public  Methods
    }

    /// <summary>
    /// Pairs a device's bulk log path with the device, as input for grouping devices by folder in
    /// LogFolders.
    /// </summary>
    class LogFileInfo
    {
        private readonly string _logFile;
        private readonly StorageDevice _device;
        public LogFileInfo(string logFile, StorageDevice device)
        {
            _logFile = logFile;
            _device = device;
        }

        public string LogFile
        {
            get { return _logFile; }
        }

        public StorageDevice Device
        {
            get { return _device; }
        }
    }

    /// <summary>
    /// One LogFolder per distinct log directory. Disposing this object disposes all of them.
    /// </summary>
    class LogFolders : IDisposable
    {
        #region Constructor, private readonly
        private readonly ReadOnlyCollection<LogFolder> _list;
        /// <summary>
        /// Devices without a bulk log path, or whose path has no directory part, are left out.
        /// Directory names are grouped case-insensitively, so two devices that differ only by case
        /// share one folder.
        /// </summary>
        public LogFolders(ConfigFile configFile, FileSystemEventHandler OnChanged)
        {
            Arg.IsNotNull(configFile, "configFile");
            Arg.IsNotNull(OnChanged, "OnChanged");

            var storageDevices = configFile.StorageDevices;
            var list = new List<LogFolder>();
            foreach (var group in storageDevices
                .Where(d => !String.IsNullOrEmpty(d.BulkLogPath))
                .Where(d => Path.GetDirectoryName(d.BulkLogPath) != null)
                .Select(d => new LogFileInfo(d.BulkLogPath, d))
                .GroupBy(pair => Path.GetDirectoryName(pair.LogFile), pair => pair, StringComparer.InvariantCultureIgnoreCase))
            {
                // Create a folder
                var folder = group.Key;
                // Missing log directories are created, so watching can start before any device has
                // written there.
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);

                // Create the LogFolder object
                list.Add(new LogFolder(folder, group.ToArray(), OnChanged, "*.zip"));
            }

            // Fixed at construction. A config change builds a new LogFolders rather than editing
            // this one.
            _list = new ReadOnlyCollection<LogFolder>(list);
        }
        #endregion Constructor

        #region Methods
        /// <summary>
        /// Disposing more than once disposes each folder again.
        /// </summary>
        public void Dispose()
        {
            foreach (var folder in _list)
            {
                folder.Dispose();
            }
        }

        /// <summary>
        /// Return all files in all folders
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, LogFolder> GetFiles()
        {
            // Keys are full file paths from each folder. Dictionary.Add throws if the same path is
            // returned twice.
            var result = new Dictionary<string, LogFolder>();
            foreach (var folder in _list)
            {
                foreach (string file in folder.GetFiles())
                {
                    // Records which folder found the file, so the caller can ask that folder to
                    // map the name to a device id.
                    result.Add(file, folder);
                }
            }
            return result;
        }

        #endregion Methods
    }
}
