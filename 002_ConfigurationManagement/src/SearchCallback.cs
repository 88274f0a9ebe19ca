/*
 * Receives search progress from the service and passes it on to two callbacks, closing the service
 * client when the search is no longer in progress. Each report is stored as LastEvent under a
 * lock, and a final state closes the client before either callback runs. Close and Dispose share
 * one path that takes the client out under the lock, so whichever runs first closes it and the
 * other finds nothing to do.
 */
using System;
using System.ServiceModel;
using Configuration.Management.Client;
using Configuration.Model;
using Configuration.Utils;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management
{
    /// <summary>
    /// Represents a server-side callback for reporting search progress and results.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class SearchCallback : ISearchCallback, IDisposable
    {
        #region Static fields

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        
        #endregion

        #region Fields

        private readonly Action<SearchProgress> _progressCallback;
        private readonly Action<SearchProgress> _progressCallbackAsync;
        private readonly object _lock = new object();

        #endregion

        #region Construction

        public SearchCallback(Action<SearchProgress> progressCallback, Action<SearchProgress> progressCallbackAsync, SyncContext syncContext = null)
        {
            {
                Arg.IsNotNull(progressCallback, nameof(progressCallback));
                var ctx = syncContext ?? new SyncContext(null);
                // The required callback is wrapped to run through the given SyncContext, or
                // through a new one when none is given; the optional async callback is kept as is
                // and called directly.
                _progressCallback = progress => ctx.Call(() => progressCallback(progress));
            }
            _progressCallbackAsync = progressCallbackAsync;
        }

        #endregion

        #region Properties
        
        public string SearchId { get; internal set; }

        public SearchProgress LastEvent { get; private set; }

        internal AgentServiceClient Client { get; set; }

        #endregion
        
        #region ISearchCallback Members

        void ISearchCallback.SearchProgress(SearchProgress progress)
        {
            lock (_lock)
            {
                LastEvent = progress;
            }
            if (progress.State != OperationState.InProgress)
            {
                Close();
            }
            // The async callback may be null and runs first; the required one always runs, after
            // the client is closed on a final state.
            _progressCallbackAsync?.Invoke(progress);
            _progressCallback(progress);
        }
        
        #endregion

        #region Methods

        private void Close()
        {
            AgentServiceClient client;
            lock (_lock)
            {
                // The client is swapped out under the lock, so concurrent Close calls never close
                // the same client twice.
                client = Client;
                Client = null;
            }
            if (client != null)
            {
                try
                {
                    client.Close();
                }
                catch (Exception ex)
                {
                    // A failed close is logged and the client aborted; Dispose still runs after it.
                    Log.Error("Failed to close search. {0}", ex.Message);
                    client.Abort();
                }
                ((IDisposable)client).Dispose();
            }
        }

        public void Dispose()
        {
            Close();
        }

        #endregion
    }
}
