using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using System.Windows.Threading;
using MonitorService.Model;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.Caching;
using Dalsanor.Common.Threading;

namespace Configuration.Management.Database.Accounts
{
    /// <summary>
    /// Resolves account SIDs to names on a single background thread and caches the results,
    /// including failures. Names are set on the accounts through the UI dispatcher.
    /// </summary>
    public static class AccountResolver
    {
        private static readonly AutoResetEvent WakeUpEvent = new AutoResetEvent(false);
        private static readonly Dalsanor.Common.Threading.CancellationToken CancellationToken = new Dalsanor.Common.Threading.CancellationToken();

        private static readonly InMemoryCache<SecurityIdentifier, string> Cache = new InMemoryCache<SecurityIdentifier, string>(Config.Get("ResolvedAccountsCacheSize", 10000u));

        private static readonly object QueueLock = new object();
        private static Queue<FilteredAccount> ResolveQueue = new Queue<FilteredAccount>();

        private static Thread _thread;
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public static bool Resolve(FilteredAccount account)
        {
            // The idea is obtain the account name as quick as possible; if we have a resolved name already we will set it if not we will queue for a resolution later
            // In terms of display, I am first populate the account name SID and then queue it to be resolved later. the idea is to "get something up on screen" immediately
            Arg.IsNotNull(account, "account");

            string name;
            // A cache hit sets the name at once; a failure cached earlier sets an empty name,
            // which FilteredAccount shows as the SID.
            if (Cache.TryGet(account.SID, out name))
            {
                account.Name = name;
                return true; // we have it, so we don't need resolution later
            }

            // its not in the cache so we will need to resolve it; queue it up and banish to a background thread to be resolved later
            lock (QueueLock)
            {
                ResolveQueue.Enqueue(account);
            }
            // One signal can cover many queued accounts; the loop takes the whole queue each time
            // it wakes.
            WakeUpEvent.Set(); // wake the background thread up to see if it has any work to do;

            //notify there is a need for a resolution later
            return false; // name resolution is delayed; caller should handle it accordingly
        }

        /// <summary>
        /// This should only be called once at startup of the main UI dispatcher for the application
        /// </summary>
        public static void Initialize(Dispatcher dispatcher)
        {
            // This is a background thread, so it does not keep the process alive if Shutdown is
            // never called.
            _thread = new Thread(ResolveLoop) { IsBackground = true, Name = "AccountResolver" };
            _thread.Start(dispatcher);
        }

        /// <summary>
        /// stop the background processing thread before the WPF main window closes but after we no longer have the dispatcher
        /// </summary>
        public static void Shutdown()
        {
            CancellationToken.Cancel();
            // The join waits at most 3 seconds; a resolve that is still waiting on an agent can
            // outlive this call.
            _thread.Join(TimeSpan.FromSeconds(3));
            _thread = null;
        }

        private static void ResolveLoop(object o)
        {
            while (true)
            {
                try
                {
                    var dispatcher = o as Dispatcher;
// ReSharper disable once CoVariantArrayConversion
                    WaitHandle.WaitAny(new WaitHandle[] { CancellationToken.WaitHandle, WakeUpEvent });
                    if (CancellationToken.IsCancelled)
                        break;

                    Queue<FilteredAccount> toResolve = null;
                    lock (QueueLock)
                    {
                        if (ResolveQueue.Count > 0)
                        {
                            // The queue is swapped out under the lock and then resolved outside
                            // it, so Resolve does not block while names are being looked up.
                            toResolve = ResolveQueue;
                            ResolveQueue = new Queue<FilteredAccount>();
                        }
                    }

                    if (toResolve == null)
                        continue;

                    foreach (FilteredAccount account in toResolve)
                    {
                        Log.Trace("Resolving {0}", account.SID);

                        string name;
                        // A SID can be queued more than once before its first resolve finishes;
                        // this check avoids a second lookup.
                        if (Cache.TryGet(account.SID, out name))
                        {
                            // well the work has been done already, so we don't need to do it again
                            NotifySuccess(dispatcher, account, name);
                            continue;
                        }
                        try
                        {
                            if (account.HasAgent)
                            {
                                using (var evt = new ManualResetEvent(false))
                                {
                                    account.Agent.ResolveAccountAsync(account.SID.ToString(), (exception, result) =>
                                    {
                                        try
                                        {
                                            try
                                            {
                                                if (exception != null)
                                                {
                                                    Log.Error("Has failed to resolve {0}.\n{1}", account.SID, exception);
                                                    CacheAndNotifyFailure(account.SID);
                                                    return;
                                                }
                                                ResolveResult resolved = result as ResolveResult;
                                                if (resolved.Successful)
                                                    CacheAndNotifySuccess(dispatcher, account, resolved.Message);
                                                else
                                                {
                                                    CacheAndNotifyFailure(account.SID);
                                                }
                                            }
                                            finally
                                            {
                                                // The event is set in a finally block so the wait
                                                // below ends even when handling the result throws.
                                                evt.Set();
                                            }
                                        }
                                        catch (ObjectDisposedException e)
                                        {
                                            Log.Debug("ResolveAccountAsync failed. {0}", e.ToString());
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Error("ResolveAccountAsync failed. {0}", e.ToString());
                                        }

                                    }
                                    , null);
                                    // Each agent lookup is waited on for up to 5 seconds, so
                                    // accounts in the batch are resolved one at a time.
                                    evt.WaitOne(5000);
                                }
                            }
                            else
                            {
                                // fallback to local machine resolver if we didn't have a connection to a remote workstation for a resolve
                                IdentityReference resolved = account.SID.Translate(typeof(NTAccount));
                                CacheAndNotifySuccess(dispatcher, account, resolved.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Debug("Failed to resolve {0}. {1}", account.SID, ex.Message);
                            CacheAndNotifyFailure(account.SID); // if there was an exception there is no need to set something different later
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Log.Debug("Shutting down.");
                    break;
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Resolve failed.", ex);
                }
            }
        }

        private static void CacheAndNotifySuccess(Dispatcher dispatcher, FilteredAccount account, string newName)
        {
            Cache.Put(account.SID, newName, TimeSpan.FromSeconds(Config.Get("ResolvedAccountsCacheSuccessTTLSec", 1800)));
            NotifySuccess(dispatcher, account, newName);
        }

        private static void CacheAndNotifyFailure(SecurityIdentifier sid)
        {
            // Failures are cached with a short time to live, 15 seconds by default, so they are
            // tried again soon.
            Cache.Put(sid, string.Empty, TimeSpan.FromSeconds(Config.Get("ResolvedAccountsCacheFailureTTLSec", 15)));
            NotifyFailure(sid);
        }

        public static void NotifySuccess(Dispatcher dispatcher, FilteredAccount account, string newName)
        {
            if (dispatcher == null)
                return;
            // The name is set on the dispatcher thread because Name raises PropertyChanged for
            // bound UI. Invoke blocks this thread until the UI has run it.
            dispatcher.Invoke(DispatcherPriority.Background, (Action)(() => account.Name = newName));
        }

        private static void NotifyFailure(SecurityIdentifier sid)
        {
        }
    }
}
