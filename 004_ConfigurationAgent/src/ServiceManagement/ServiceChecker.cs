/*
 * Runs a background thread that, on demand or on a timer, passes the current configuration file
 * through a fixed list of check delegates and keeps the warnings they report. Setting FileToCheck
 * moves the FileChanged subscription from the old file to the new one and wakes the thread with
 * the new-file flag set, and a file change does the same. Each pass waits on an auto-reset event,
 * reads and clears the flag in one atomic step, and collects warnings from every checker into a
 * fresh list. When that set differs from the current one, it publishes a new list rather than
 * editing the one readers may hold. No checks run until Start creates the thread, and Stop sets
 * the stopping flag before signalling so the woken thread exits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using MonitorService.Model;
using Dalsanor.Common;

namespace ConfigurationAgent.ServiceManagement {
    public class ServiceChecker {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        private Thread _thread;
        private volatile bool _stopping;
        /// <summary>
        /// Held as an int, not a bool, so the thread can read and reset it in one step with
        /// Interlocked.Exchange; 1 means the next pass tells checkers the file is new.
        /// </summary>
        private int _newFile;
        private readonly AutoResetEvent _wakeUpEvent;
        private ConfigFile _fileToCheck;
        /// <summary>
        /// Called in array order each pass with the file, the new-file flag and one shared warning
        /// list; a checker that throws is logged and the remaining ones still run.
        /// </summary>
        private readonly Action<ConfigFile, bool, List<Warning>>[] _checkers;
        private List<Warning> _warnings;

        public ServiceChecker() {
            _wakeUpEvent = new AutoResetEvent(false);
            _warnings = new List<Warning>();

            _checkers = new Action<ConfigFile, bool, List<Warning>>[] {
                NetAppMonitor.CheckConfig,
                EmcMonitor.CheckConfig,
				WindowsDriver.CheckConfig,
                HitachiMonitor.CheckConfig,
                SharepointMonitor.CheckConfig,
                NasuniMonitor.CheckConfig,
                LoggingService.CheckConfig
            };
        }

        public ConfigFile FileToCheck {
            get { return _fileToCheck; }
            set {
                if (_fileToCheck == value)
                    return;

                if (_fileToCheck != null)
                    _fileToCheck.FileChanged -= OnFileChanged;

                _fileToCheck = value;

                if (_fileToCheck != null)
                    _fileToCheck.FileChanged += OnFileChanged;

                // Runs on every change of file, including to null; the woken thread then finds no
                // file and skips that pass.
                CheckNow(newFile: true);
            }
        }

        public ReadOnlyCollection<Warning> Warnings {
            // Wraps whichever list is current; the thread replaces _warnings instead of editing a
            // published list, so a caller's wrapper keeps showing the list it got.
            get { return new ReadOnlyCollection<Warning>(_warnings); }
        }

        public void Start() {
            if (_thread != null)
                return;

            Log.Info("Starting service checker");

            _stopping = false;
            // Drops any signal left by earlier CheckNow calls, so a file assigned before Start is
            // first checked only when the interval runs out or a new signal arrives.
            _wakeUpEvent.Reset();
            _thread = new Thread(CheckerThread) { Name = "ServiceChecker", IsBackground = true };
            _thread.Start();
        }

        public void Stop() {
            if (_thread == null)
                return;

            Log.Info("Stopping service checker");

            _stopping = true;
            _wakeUpEvent.Set();

            // Waits up to ShutdownTimeoutSec (default 10) seconds; on timeout the thread is only
            // logged and forgotten, and being a background thread it does not keep the process
            // alive.
            if (!_thread.Join(TimeSpan.FromSeconds(Config.Get("ShutdownTimeoutSec", 10))))
                Log.Warn("Checker thread did not terminate in a timely manner.");

            _thread = null;
        }

        private void CheckNow(bool newFile = false) {
            _newFile = newFile ? 1 : 0;
            _wakeUpEvent.Set();
        }

        private void OnFileChanged(object sender, EventArgs e) {
            CheckNow(newFile: true);
        }

        private void CheckerThread() {
            while (true) {
                try {
                    Log.Trace("CheckerThread is running");

                    // Returns on a signal or after CheckerIntervalSec (default 5) seconds, so
                    // checks also repeat periodically, then with newFile false.
                    _wakeUpEvent.WaitOne(TimeSpan.FromSeconds(Config.Get("CheckerIntervalSec", 5)));

                    if (_stopping) {
                        Log.Debug("Checker is terminating");
                        break;
                    }

                    // A CheckNow arriving after this exchange sets the flag again for the next
                    // pass instead of being merged into this one.
                    var newFile = Interlocked.Exchange(ref _newFile, 0) != 0;
                    var configFile = _fileToCheck;

                    if (configFile == null)
                        continue;

                    var warnings = new List<Warning>();

                    foreach (var check in _checkers)
                        try {
                            check(configFile, newFile, warnings);
                        } catch (Exception e) {
                            Log.ErrorException("Checker failed.", e);
                        }

                    // Compared by Warning equality, and Except also removes duplicates; e.g. old
                    // {A,B} and new {B,C} give remove {A} and add {C}.
                    var warningsToRemove = _warnings.Except(warnings).ToList();
                    var warningsToAdd = warnings.Except(_warnings).ToList();

                    // When nothing changed the published list stays the same instance.
                    if (warningsToAdd.Count + warningsToRemove.Count > 0) {
                        var newWarnings = _warnings.ToList();

                        foreach (var warning in warningsToRemove) {
                            Log.Info("Remove warning: {0}", warning.Message);
                            newWarnings.Remove(warning);
                        }

                        foreach (var warning in warningsToAdd) {
                            Log.Info("Add warning: {0}", warning.Message);
                            newWarnings.Add(warning);
                        }

                        _warnings = newWarnings;
                    }
                } catch (Exception e) {
                    // Any failure outside the individual checkers is logged and the loop goes on;
                    // only the stopping flag ends it.
                    Log.ErrorException("Checker thread unhandled exception.", e);
                }
            }
        }
    }
}
