/*
 * Runs a background worker that gathers per-device counters and warnings for the storage devices
 * in the current ConfigFile. The worker runs a pass each time it is woken or the interval passes.
 * Counters come from each device's monitor status in shared memory, then from its log files;
 * warnings come from the disk-space and certificate validators. Each pass swaps in a new counters
 * array and warnings list under a lock, then raises Updated. Newly appearing warnings go to the
 * Windows event log, with repeats held back for a while, and to NLog. Setting ConfigFile
 * subscribes to its change event and wakes the worker; Start launches the worker and Stop cancels
 * and joins it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Branding;
using Configuration.Monitor.Status;
using ConfigurationAgent.Model;
using MonitorService.Model;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.Caching;
using Dalsanor.Common.Threading;
using CancellationToken = Dalsanor.Common.Threading.CancellationToken;

namespace ConfigurationAgent.Statistics
{
    public class LogStatistics
    {
        #region Fields

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private ConfigFile _configFile;
        /// <summary>
        /// Starts as an empty array so GetSnapshot returns no null before the first pass finishes.
        /// </summary>
        private Counters[] _counters = new Counters[] { };
        /// <summary>
        /// Once published this list is never changed in place; each change installs a new list, so
        /// a wrapper returned by Warnings stays stable.
        /// </summary>
        private List<Warning> _warnings = new List<Warning>();
        /// <summary>
        /// Guards only the swapping of the _counters and _warnings references between the worker
        /// and readers.
        /// </summary>
        private readonly object _lock = new object();
        private readonly CancellationToken _cancellationToken = new CancellationToken();
        private readonly AutoResetEvent _wakeUpEvent = new AutoResetEvent(false);
        private Thread _thread;
        /// <summary>
        /// Keyed by warning message, case-insensitive, with a placeholder value; a live entry means
        /// the message already went to the event log within the reporting interval.
        /// </summary>
        private readonly InMemoryCache<string, bool> _reportedWarnings = new InMemoryCache<string, bool>(1000, StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Keeps the last nonzero collecting time per device key so a device whose monitor reports
        /// MinValue keeps its previous time; used only on the worker thread.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastStatuses = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Public methods

        public ConfigFile ConfigFile
        {
            get { return _configFile; }
            set
            {
                // Assigning the same instance again neither resubscribes nor wakes the worker.
                if (_configFile != value)
                    SetConfigFile(value);
            }
        }

        public Counters[] GetSnapshot()
        {
            // Returns the shared array itself; the worker builds a new array of new Counters
            // objects each pass, so a snapshot is never modified afterwards.
            lock (_lock)
                return _counters;
        }

        public ReadOnlyCollection<Warning> Warnings
        {
            get
            {
                lock (_lock)
                    return new ReadOnlyCollection<Warning>(_warnings);
            }
        }

        public void Start()
        {
            // Does nothing if a worker is already running.
            if (_thread != null)
                return;
            Log.Info("Starting log statistics updater");
            // Clears a cancel and a pending wake-up left by an earlier Stop so the new thread does
            // not exit or run a pass at once.
            _cancellationToken.Reset();
            _wakeUpEvent.Reset();
            _thread = new Thread(UpdaterThread) { Name = "LogStatistics", IsBackground = true };
            _thread.Start();
        }

        public void Stop()
        {
            if (_thread == null)
                return;
            Log.Info("Stopping log statistics updater");
            _cancellationToken.Cancel();
            _wakeUpEvent.Set();
            // Waits ShutdownTimeoutSec seconds (default 10); on timeout the thread is only
            // abandoned, and as a background thread it will not keep the process alive.
            if (!_thread.Join(TimeSpan.FromSeconds(Config.Get("ShutdownTimeoutSec", 10))))
                Log.Warn("Log statistics thread did not terminate in a timely manner.");
            _thread = null;
        }

        /// <summary>
        /// The empty default handler lets Updated be raised without a null check.
        /// </summary>
        public event EventHandler<EventArgs> Updated = delegate { };

        #endregion

        #region Private methods

        private void SetConfigFile(ConfigFile configFile)
        {
            // Unsubscribes from the previous file so its changes no longer wake the worker.
            if (_configFile != null)
                _configFile.FileChanged -= OnConfigurationChanged;
            _configFile = configFile;
            if (_configFile != null)
                _configFile.FileChanged += OnConfigurationChanged;
            // Wakes the worker now instead of waiting for the interval; with a null file the
            // worker simply skips passes.
            Update();
        }

        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void Update()
        {
            // Because the event auto-resets, several calls made before the worker waits again
            // produce a single pass.
            _wakeUpEvent.Set();
        }

        private void UpdaterThread()
        {
            while (true)
            {
                try
                {
                    // Waits for a wake-up, a cancel, or StatisticsIntervalSec seconds (default
                    // 10); the result is ignored, so anything short of a cancel runs a pass.
                    WaitHandle.WaitAny(new[] { _wakeUpEvent, _cancellationToken.WaitHandle }, TimeSpan.FromSeconds(Config.Get("StatisticsIntervalSec", 10)));
                    if (_cancellationToken.IsCancelled)
                    {
                        Log.Debug("Statistics is terminating");
                        break;
                    }

                    // Read once into a local so a concurrent setter cannot switch files in the
                    // middle of a pass.
                    var configFile = _configFile;
                    if (configFile == null)
                        continue;

                    Counters[] newItems;
                    try
                    {
                        newItems = GetNewStatistics(configFile, _cancellationToken);
                    }
                    catch (Exception e)
                    {
                        Log.ErrorException("Failed to update statistics.", e);
                        // On failure, readers see empty counters rather than the previous pass's
                        // counters.
                        newItems = new Counters[0];
                    }

                    List<Warning> oldWarnings;
                    lock (_lock)
                    {
                        _counters = newItems;
                        oldWarnings = _warnings;
                    }

                    // If the validators throw, newWarnings stays the old list, both differences
                    // come out empty and the published list is kept.
                    var newWarnings = oldWarnings;
                    try
                    {
                        newWarnings = GetNewWarnings(configFile);
                    }
                    catch (Exception e)
                    {
                        Log.ErrorException("Failed to update warnings.", e);
                    }

                    // Example: old {A, B}, new {B, C} gives removed {A} and added {C}, and the
                    // published list becomes {B, C}.
                    var removedWarnings = oldWarnings.Except(newWarnings).ToList();
                    var newAddedWarnings = newWarnings.Except(oldWarnings).ToList();
                    // Only warnings new in this pass are reported, so a warning that persists is
                    // logged when it first appears.
                    LogWarnings(newAddedWarnings);

                    if (newAddedWarnings.Count + removedWarnings.Count > 0)
                    {
                        var updated = oldWarnings.ToList();
                        foreach (var w in removedWarnings)
                        {
                            Log.Info("Remove warning: {0}", w.Message);
                            updated.Remove(w);
                        }
                        foreach (var w in newAddedWarnings)
                        {
                            Log.Info("Add warning: {0}", w.Message);
                            updated.Add(w);
                        }

                        lock (_lock)
                            _warnings = updated;
                    }

                    // Raised on the worker thread after every completed pass, even when nothing
                    // changed.
                    Updated(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    // Keeps the loop alive after an unexpected error; only a cancel ends it.
                    Log.ErrorException("Statistics thread unhandled exception.", e);
                }
            }
        }

        private Counters[] GetNewStatistics(ConfigFile configFile, CancellationToken cancellationToken)
        {
            var stats = new Dictionary<string, Counters>();

            // Shared memory goes first; the log-file pass then moves LastUpdateUtc only when a
            // file was written later than the value already set.
            CollectStatisticsViaSharedMemory(configFile, stats);

            CollectStatisticsFromLogFiles(configFile, stats);

            return stats.Values.ToArray();
        }

        private void CollectStatisticsViaSharedMemory(ConfigFile configFile, Dictionary<string, Counters> stats)
        {
            var existingItems = new HashSet<string>();

            foreach (var device in configFile.StorageDevices)
            {
                // Records each configured device's key so that stale _lastStatuses entries can be
                // pruned below.
                existingItems.Add(device.Name.MakeEnabled());

                using (var reader = new MonitorStatusReader(device.Name, TimeSpan.FromMilliseconds(Config.Get("MonitorStatusReadTimeoutMsec", 200))))
                {
                    var status = reader.Read();

                    // Takes the later of the log-file and syslog last-event times.
                    var lastCollectingTimeUtc = status.LastEventUtcTimeLogFile;
                    if (status.LastEventUtcTimeSyslog > lastCollectingTimeUtc)
                        lastCollectingTimeUtc = status.LastEventUtcTimeSyslog;

                    // For the new format (2.0.1+), the last event time is filled even if Collector for device in disabled.
                    // So if last event time is MinValue, device was disabled, NetConfigAgent should preserve last updated
                    // time till device be enabled again.
                    // For the old format (2.0-), the data is truncated when Monitor stops.
                    if ((lastCollectingTimeUtc == DateTime.MinValue) && !_lastStatuses.TryGetValue(device.Name.MakeEnabled(), out lastCollectingTimeUtc))
                        lastCollectingTimeUtc = DateTime.MinValue;

                    // Example: the monitor reports MinValue and T was remembered, so T is kept.
                    // With nothing remembered, no counters entry is created here.
                    if (lastCollectingTimeUtc != DateTime.MinValue)
                    {
                        // _lastStatuses uses the MakeEnabled form of the name, while stats is
                        // keyed by the plain device name.
                        _lastStatuses[device.Name.MakeEnabled()] = lastCollectingTimeUtc;

                        Counters counters;
                        if (!stats.TryGetValue(device.Name, out counters))
                        {
                            counters = new Counters { DeviceName = device.Name };
                            stats[device.Name] = counters;
                        }

                        counters.LastUpdateUtc = lastCollectingTimeUtc;
                    }
                }

                // Checked after each device, so a cancel returns the counters gathered so far.
                if (_cancellationToken.IsCancelled)
                    break;
            }

            // Drops remembered times for device keys not recorded during this pass.
            foreach (var alive in _lastStatuses.Keys.Except(existingItems).ToArray())
                _lastStatuses.Remove(alive);
        }

        private void CollectStatisticsFromLogFiles(ConfigFile configFile, Dictionary<string, Counters> stats)
        {
            foreach (var file in LogFilesTraverser.Traverse(configFile.StorageDevices))
            {
                Counters counters;
                if (!stats.TryGetValue(file.Device.Name, out counters))
                {
                    counters = new Counters { DeviceName = file.Device.Name };
                    stats[file.Device.Name] = counters;
                }

                // Every file traversed adds to FilesCount and FilesSize, whatever its age.
                counters.FilesCount++;
                counters.FilesSize += file.FileInfo.Length;

                // Example: counters at 10:00 and a plain log written at 10:05 whose last event
                // reads 10:04 give 10:04. If the last event cannot be read, the time stays 10:05
                // and the file's size is taken back out.
                if (counters.LastUpdateUtc < file.FileInfo.LastWriteTime.ToUniversalTime())
                {
                    counters.LastUpdateUtc = file.FileInfo.LastWriteTime.ToUniversalTime();

                    // For ZIP files use file creation time (it is set from last event time when log file was compressing).
                    // For log files try to get last event time from file content.
                    if (!file.IsZipFile)
                    {
                        DateTime filePostProcessedTimeUtc;
                        if (LogFileStats.TryGetLastEventTimeInLogFile(file.FileInfo.FullName, out filePostProcessedTimeUtc))
                            counters.LastUpdateUtc = filePostProcessedTimeUtc;
                        else
                            counters.FilesSize -= file.FileInfo.Length; // Seems that file is damaged (for example not flushed). Don't count it in diagnostic report
                    }
                }

                if (_cancellationToken.IsCancelled)
                    break;
            }
        }

        /// <summary>
        /// Joins the results of both validators; if either throws, the caller keeps the previous
        /// warnings.
        /// </summary>
        private static List<Warning> GetNewWarnings(ConfigFile configFile)
        {
            var warnings = new List<Warning>();

            warnings.AddRange(DiskSpaceValidator.CheckDisksFreeSpace(configFile));
            warnings.AddRange(NetAppValidator.CheckFPolicyServerCertificate(configFile));

            return warnings;
        }

        private void LogWarnings(List<Warning> warnings)
        {
            if (warnings.Count == 0)
                return;

            // Uses the service display name as the event source and creates it under the
            // Application log if it is missing.
            var eventSource = Strings.ConfigurationAgentServiceDisplayName;
            if (!EventLog.SourceExists(eventSource))
                EventLog.CreateEventSource(eventSource, "Application");

            foreach (var warning in warnings)
            {
                bool unused;
                // Writes at most one event-log entry per message every
                // EventLogReportingIntervalMinutes minutes (default 180).
                if (!_reportedWarnings.TryGet(warning.Message, out unused))
                {
                    _reportedWarnings.Put(warning.Message, true, TimeSpan.FromMinutes(Config.Get("EventLogReportingIntervalMinutes", 180)));
                    EventLog.WriteEntry(eventSource, warning.Message, ((warning.Type == WarningType.Error) ? EventLogEntryType.Error : EventLogEntryType.Warning));
                }

                // NLog gets every warning passed in, even those held back from the event log.
                if (warning.Type == WarningType.Error)
                    Log.Error(warning.Message);
                else
                    Log.Warn(warning.Message);
            }
        }

        #endregion
    }
}
