/*
 * Keeps a registry of running searches under sequential ids. StartSearch creates and starts a
 * SearchWorker whose progress passes through ReportProgress to the caller's callback, and
 * CancelSearch and Stop cancel workers. An entry leaves the registry when it is cancelled by id or
 * when its worker reports a final state. The dictionary and the id counter are only touched under
 * _lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Model;
using MonitorService.Model;
using NLog;
using Dalsanor.Common;

namespace ConfigurationAgent.Search
{
    internal class SearchManager
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly object _lock = new object();
        private readonly Dictionary<string, SearchWorker> _searcherWorkers = new Dictionary<string, SearchWorker>();
        private long _nextId;

        public ConfigFile ConfigFile { get; set; }

        public string StartSearch(Configuration.Model.SearchRequest request, ISearchCallback callback)
        {
            Arg.IsNotNull(request, "request");
            Arg.IsNotNull(callback, "callback");

            // Read once, so a ConfigFile set later does not affect this search.
            ConfigFile configFile = ConfigFile;
            if (configFile == null)
                throw new InvalidOperationException("No INI file.");

            lock (_lock)
            {
                // Ids start at "1" and grow by one per search within this manager.
                string searchId = (++_nextId).ToString();
                var searcherWorker = new SearchWorker(searchId, request, configFile, progress =>
                {
                    //report progress
                    ReportProgress(progress, callback);
                });

                // Registered before Start and under the lock, so a worker that finishes at once
                // can already be found and removed by ReportProgress.
                _searcherWorkers.Add(searchId, searcherWorker);

                searcherWorker.Start();
                return searchId;
            }
        }

        public void CancelSearch(Configuration.Model.SearchCancelRequest request)
        {
            Log.Info("Cancelling search {0}.", request.SearchId);
            SearchWorker searcherWorker;

            lock (_lock)
            {
                if (_searcherWorkers.TryGetValue(request.SearchId, out searcherWorker))
                    _searcherWorkers.Remove(request.SearchId);
                else
                    Log.Error("Search {0} was not found.", request.SearchId);
            }

            // The worker is stopped and joined outside the lock because its final report takes
            // _lock to remove itself and would otherwise block until the join timeout.
            if (searcherWorker == null)
                return;

            searcherWorker.Stop(true, request.Reason);
        }

        public void Stop()
        {
            Log.Info("Stopping all active searches.");
            List<SearchWorker> workers;
            lock (_lock)
            {
                workers = _searcherWorkers.Values.ToList();
            }

            // Signals every worker first so they wind down together, then waits for each, so the
            // total wait is near that of the slowest worker rather than the sum.
            workers.ForEach(s => s.Stop(false, ""));
            workers.ForEach(s => s.Stop(true, ""));
        }

        private void ReportProgress(SearchProgress progress, ISearchCallback callback)
        {
            Exception exception = null;

            try
            {
                callback.SearchProgress(progress);
            }
            catch (Exception e)
            {
                exception = e;

                Log.ErrorException("Failed to report search {0} progress. {1}".FormatWith(progress.SearchId, e.Message), e);
            }

            //check if operation completed and can be removed from index
            bool canRemove = progress.State == OperationState.Idle || progress.State == OperationState.Failed ||
                             progress.State == OperationState.Cancelled;

            // Idle, Failed and Cancelled are final: the worker is removed and a callback failure
            // is only logged; for any other state the exception goes back to whoever invoked the
            // progress callback.
            if (canRemove)
            {
                lock (_lock)
                {
                    _searcherWorkers.Remove(progress.SearchId);
                }
            }

            //re-throw exception to service dispatcher
            if (exception != null && !canRemove)
                throw exception;
        }
    }
}
