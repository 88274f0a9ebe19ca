/*
 * Runs one search on its own background thread and turns the Searcher's outcome into
 * SearchProgress reports through the owner's callback: InProgress reports while searching, then
 * one final report with Idle, Cancelled or Failed. Stop signals the cancellation token shared with
 * the Searcher and can then join the thread. Stop does nothing until Start has created the thread.
 */
using System;
using System.Linq;
using System.Threading;
using Configuration.Model;
using MonitorService.Model;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.IO;
using Dalsanor.Common.Performance;
using Dalsanor.Common.Threading;
using CancellationToken = Dalsanor.Common.Threading.CancellationToken;

namespace ConfigurationAgent.Search
{
    internal class SearchWorker
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private static readonly Profiler Profiler = ProfilerManager.GetCurrentClassProfiler();

        private readonly CancellationToken _cancellationToken = new CancellationToken();

        private readonly ConfigFile _configFile;

        private readonly string _searchId;

        private readonly Action<SearchProgress> _progressCallback;
        private readonly Configuration.Model.SearchRequest _request;
        /// <summary>
        /// Appended to the final ErrorMessage; set by Stop.
        /// </summary>
        private string _cancelReason = "";

        /// <summary>
        /// Set by Start and cleared by Stop with wait; Start does nothing while it is set and Stop
        /// does nothing while it is null.
        /// </summary>
        private Thread _thread;

        public SearchWorker(string searchId, Configuration.Model.SearchRequest request, ConfigFile configFile, Action<SearchProgress> progressCallback)
        {
            Arg.IsNotNullOrEmpty(searchId, "searchId");
            Arg.IsNotNull(request, "request");
            Arg.IsNotNull(configFile, "configFile");
            Arg.IsNotNull(progressCallback, "progressCallback");

            _searchId = searchId;
            _request = request;
            _configFile = configFile;
            _progressCallback = progressCallback;
        }

        /// <summary>
        ///     Start worker thread.
        /// </summary>
        public void Start()
        {
            if (_thread != null)
                return;
            Log.Info("Starting searcher {0}", _searchId);

            // Clears any earlier cancellation so a new thread does not end straight away.
            _cancellationToken.Reset();

            // A background thread does not keep the process alive at exit.
            _thread = new Thread(SearchThread)
            {
                Name = "Search{0}".FormatWith(_searchId),
                IsBackground = true
            };
            _thread.Start();
        }

        /// <summary>
        ///     Stop worker thread.
        /// </summary>
        public void Stop(bool wait, string reason)
        {
            if (_thread == null)
                return;
            Log.Info("Stopping searcher {0}", _searchId);
            // Only signals cancellation; the thread ends once the Searcher or SearchThread
            // observes the token.
            _cancellationToken.Cancel();
            _cancelReason = reason;

            // Without wait, _thread stays set, which lets SearchManager.Stop call again with wait
            // true to join.
            if (!wait)
                return;

            // Waits up to ShutdownTimeoutSec from configuration, 10 seconds by default; the
            // reference is cleared even after a timeout, while that thread may still be running.
            if (!_thread.Join(TimeSpan.FromSeconds(Config.Get("ShutdownTimeoutSec", 10))))
            {
                Log.Warn("Searcher thread {0} did not terminate in a timely manner.", _searchId);
            }

            _thread = null;
        }

        private void SearchThread()
        {
            using (var measurement = Profiler.Measure("Search"))
            {
                try
                {
                    Log.Info("Searcher {0} started. {1}", _searchId, _request);
                    // Progress from the Searcher is forwarded with the same measurement so time in
                    // the callback is marked apart from search time.
                    var searcher = new Searcher(_request, _configFile, _cancellationToken, (percent, foundLines) =>
                    {
                        //report progress
                        ReportProgress(measurement, percent, foundLines);
                    });
                    searcher.Search();
                    // Search can return normally after cancellation, so the token is checked here;
                    // only a search that ran to the end reports Idle and its Cookie.
                    if (!_cancellationToken.IsCancelled)
                    {
                        Log.Info("Searcher {0} completed. {1} records found.", _searchId, searcher.LinesFound);
                        ReportCompletion(measurement, OperationState.Idle, null, searcher.Cookie);
                    }
                    else
                    {
                        Log.Info("Searcher {0} cancelled.", _searchId);
                        ReportCompletion(measurement, OperationState.Cancelled, "Operation aborted.");
                    }
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation raised as an exception also ends as Cancelled, with the
                    // exception message added.
                    Log.Info("Searcher {0} aborted. {1}", _searchId, e.Message);
                    ReportCompletion(measurement, OperationState.Cancelled, "Operation aborted. {0}.".FormatWith(e.Message));
                }
                catch (Exception e)
                {
                    // Any other error still ends in a final Failed report, so the owner learns the
                    // search is over.
                    Log.ErrorException("Searcher {0} unhandled exception. {1}".FormatWith(_searchId, e.Message), e);
                    ReportCompletion(measurement, OperationState.Failed, "Unexpected error. {0}.".FormatWith(e.Message));
                }
            }
        }

        /// <summary>
        /// Each report carries the percent and found lines handed over by the Searcher, timed in a
        /// profiler block of its own.
        /// </summary>
        private void ReportProgress(IMeasurement measurement, byte percent, string[] foundLines)
        {
            using (measurement.MarkBlockAs("ProgressCallback"))
            {
                _progressCallback(new SearchProgress
                {
                    SearchId = _searchId,
                    State = OperationState.InProgress,
                    ProgressPercent = percent,
                    FoundLines = foundLines
                });
            }
        }

        /// <summary>
        /// Every final report has ProgressPercent 100; ErrorMessage joins message and _cancelReason
        /// with a space only when message is not empty, e.g. "Operation aborted." with reason
        /// "timeout" gives "Operation aborted. timeout".
        /// </summary>
        private void ReportCompletion(IMeasurement measurement, OperationState state, string message = null, string cookie = null)
        {
            using (measurement.MarkBlockAs("CompletionCallback"))
            {
                _progressCallback(new SearchProgress
                {
                    SearchId = _searchId,
                    State = state,
                    ErrorMessage = "{0}{1}{2}".FormatWith(message, message.IsNullOrEmpty() ? "" : " ", _cancelReason),
                    Cookie = cookie,
                    ProgressPercent = 100
                });
            }
        }
    }
}
