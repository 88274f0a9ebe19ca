/*
 * Suppresses repeated file-activity events of one chosen operation for each user and path within a
 * time threshold. Deletes, other operations and first sightings still pass through.
 * ActivityOptimizationFilter<U> builds and configures a U, forwards each CheckEvent to it, and
 * runs its Cleanup loop on a dedicated thread until Dispose interrupts that thread.
 * ActivityOptimizationFilterImpl<T> keeps a map from user id to path to last-seen UTC time, which
 * CheckEvent and Cleanup share under one lock. It asks the T strategy which events are deletes or
 * adds and which map key a path uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// Owns one U instance. The constructor sets Threshold before it starts the cleanup thread, so
    /// Cleanup's first sleep already uses the configured threshold.
    /// </summary>
    public class ActivityOptimizationFilter<U> : IFilter, IDisposable where U : IActivityOptimizationFilter, new()
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        readonly U _filterImpl = new U();
        private System.Threading.Thread _cleanupThread;

        public ActivityOptimizationFilter(Operation operationToOptimize,
                                          TimeSpan threshold,
                                          bool alsoOptimizeForNewFiles)
        {
            _filterImpl.SetOperation(operationToOptimize);
            _filterImpl.AlsoOptimizeForNewFiles = alsoOptimizeForNewFiles;
            _filterImpl.Threshold = threshold;
            // Cleanup loops until it is interrupted, so this thread lives as long as the filter.
            // The lambda captures the same _filterImpl instance that CheckEvent calls, which is
            // why the map behind it is guarded by a lock.
            _cleanupThread = new System.Threading.Thread(() => { _filterImpl.Cleanup(); });
            _cleanupThread.Start();
        }

        //NOTE: we are using public API instead of FileSystemEvent to provide flexibility to add other types of 
        //Events sources if required in the future
        public FilterResult CheckEvent(IActivityEvent e, String pathUpperCase)
        {
            FilterResult result = _filterImpl.CheckEvent(e, pathUpperCase);
            Log.Trace("{0}. Evaluated to {1}", typeof(U).Name, result);
            return result;
        }

        public void Dispose()
        {
            // The interrupt raises ThreadInterruptedException at Cleanup's next Sleep or lock
            // wait. Cleanup catches it and returns, which ends the thread. Dispose does not wait
            // for the thread to finish.
            _cleanupThread.Interrupt();
            _cleanupThread = null;
        }

    }


    /// <summary>
    /// Records, for each user id, when each strategy-mapped path last passed the filter. Threshold
    /// defaults to one minute and add-optimization is off until the wrapper sets them.
    /// </summary>
    public class ActivityOptimizationFilterImpl<T> : IActivityOptimizationFilter where T : IActivityOptimizeStrategy, new()
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps user id to a dictionary of path key (from _strategy.GetPath) and the UtcNow value
        /// when that key was last recorded. Cleanup replaces the whole dictionary, so read and
        /// write it only while holding _mapAccessGuard.
        /// </summary>
        private System.Collections.Generic.Dictionary<String, System.Collections.Generic.Dictionary<String, DateTime>> _sidToPathesMap =
            new System.Collections.Generic.Dictionary<String, System.Collections.Generic.Dictionary<String, DateTime>>();

        private Operation OperationToOptimize;

        private readonly Object _mapAccessGuard = new object();
        readonly T _strategy = new T();

        private DateTime _latestEventTime;

        public ActivityOptimizationFilterImpl()
        {
            Threshold = TimeSpan.FromMinutes(1);
            AlsoOptimizeForNewFiles = false;
        }

        #region IActivityOptimizationFilter Members

        public TimeSpan Threshold { get; set; }
        public bool AlsoOptimizeForNewFiles { get; set; }

        public void SetOperation(Operation value)
        {
            OperationToOptimize = value;
        }

        //NOTE: we are using public API instead of FileSystemEvent to provide flexibility to add other types of 
        //Events sources if required in the future
        public FilterResult CheckEvent(IActivityEvent e, String pathUpperCase)
        {
            Log.Trace("Check OptOp {0} event {1}.{2} with {3}", OperationToOptimize,
                typeof (T).Name, pathUpperCase, e.ToString());

            _latestEventTime = e.TimeUtc;
            bool deleteOperation = _strategy.IsDeleteOperation(e);

            // With add-optimization off, adds get no special handling here and fall through to the
            // operation check below.
            bool addOperation = AlsoOptimizeForNewFiles ? _strategy.IsAddOperation(e) : false;

            // An event that is neither a delete, an enabled add, nor the optimized operation is
            // reported without touching the map.
            if (!deleteOperation && !addOperation
                && e.Operation != OperationToOptimize)
            {
                Log.Trace("!deleteOperation && !addOperation && e.Operation != OperationToOptimize evaluated to FilterResult.ReportEvent");
                return FilterResult.ReportEvent;
            }

            // Times come from the local clock rather than e.TimeUtc, so Threshold measures the gap
            // between checks as they arrive at this filter.
            DateTime thisTime = DateTime.UtcNow;
            lock (_mapAccessGuard)
            {
                Dictionary<String  , DateTime> pathes;
                bool sidIsKnown = _sidToPathesMap.TryGetValue(e.UserId, out pathes);

                // Deletes are always reported. A known user's entry is removed to keep the map
                // small, and an unknown user is not added.
                if (deleteOperation)
                {
                    Log.Trace("Handle delete operation");
                    //we still have to report deleted files -- to clean up server side cash
                    //but we remove path from map to minimize map size.
                    if (sidIsKnown)
                    {
                        pathes.Remove(pathUpperCase);
                    }

                    return FilterResult.ReportEvent;
                }
                else if (addOperation)
                {
                    Log.Trace("Optimization: Add operation. Suppressing further {0} of {1}", OperationToOptimize,
                        pathUpperCase);
                }

                // The first event for a user creates that user's dictionary holding this path, and
                // the event is reported.
                if (!sidIsKnown)
                {
                    Log.Trace("No sid info, report");
                    Dictionary<String, DateTime> v = new Dictionary<string,DateTime>();
                    v.Add(_strategy.GetPath(pathUpperCase), thisTime);

                    _sidToPathesMap.Add(e.UserId, v);
                    return FilterResult.ReportEvent;
                }
                else
                {
                    Log.Trace("Has sid info");
                    var pdict = _sidToPathesMap[e.UserId];

                    DateTime ts;
                    // A path not yet seen for a known user is recorded with the current time and
                    // reported.
                    if (!pdict.TryGetValue(_strategy.GetPath(pathUpperCase), out ts))
                    {
                        Log.Trace("New entry {0}. Report event", _strategy.GetPath(pathUpperCase));
                        pdict.Add(_strategy.GetPath(pathUpperCase), thisTime);
                        return FilterResult.ReportEvent;
                    }

                    // A known path that is being added is reported without refreshing its time, so
                    // a later repeat is still measured from the earlier stamp.
                    if (addOperation)
                    {
                        return FilterResult.ReportEvent;
                    }

                    // Repeats within Threshold are ignored, and the stamp is refreshed either way,
                    // so a steady stream keeps itself suppressed. With one minute: stamp 10:00:00;
                    // a repeat at 10:00:40 is 40 s <= 60 s, so it is ignored and the stamp becomes
                    // 10:00:40; the next one at 10:02:00 is 80 s > 60 s, so it is reported.
                    FilterResult result = (thisTime - ts) <= Threshold ? FilterResult.IgnoreEvent : FilterResult.ReportEvent;
                    pdict[_strategy.GetPath(pathUpperCase)] = thisTime;

                    if (result == FilterResult.IgnoreEvent)
                        Log.Trace("Optimization: skipping {0} {1}. Now {2} Old {3} dt {4}", OperationToOptimize, pathUpperCase, thisTime, ts, thisTime - ts);

                    return result;
                }
            }
        }


        /// <summary>
        /// Every Threshold, rebuilds the map, dropping paths stamped before now minus Threshold and
        /// users left with no paths. A dropped entry is older than Threshold, so CheckEvent would
        /// have reported it anyway as a repeat. Pruning therefore shrinks the map without changing
        /// any result.
        /// </summary>
        public void Cleanup()
        {
            try
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(Threshold);

                    lock (_mapAccessGuard)
                    {
                        var nowUtc = DateTime.UtcNow;
                        var threshold = nowUtc - Threshold;
                        long sidsAlive = 0, sidsRemoved = 0, pathsAlive = 0, pathsRemoved = 0;

                        // The new dictionary is built and assigned while the lock is held, so
                        // CheckEvent never sees a half-built map. The counters are tallied inside
                        // the lambdas as ToDictionary runs them.
                        _sidToPathesMap = _sidToPathesMap.Select(curSid =>
                        {
                            var paths = curSid.Value.Where(curPath =>
                            {
                                if (curPath.Value < threshold)
                                {
                                    pathsRemoved++;
                                    return false;
                                }
                                pathsAlive++;
                                return true;
                            }).ToDictionary(o => o.Key, o => o.Value);

                            return new KeyValuePair<string, System.Collections.Generic.Dictionary<string, DateTime>>(curSid.Key, paths);
                        })
                        .Where(curPath =>
                        {
                            if (curPath.Value.Count > 0)
                            {
                                sidsAlive++;
                                return true;
                            }
                            sidsRemoved++;
                            return false;
                        }).ToDictionary(o => o.Key, o => o.Value);

                        //double check
                        foreach (var se in _sidToPathesMap)
                        {
                            var pDict = se.Value.Where(o =>
                            {
                                if (o.Value < threshold)
                                {
                                    pathsRemoved++;
                                    return false;
                                }
                                pathsAlive++;
                                return true;
                            }).ToDictionary(o => o.Key, o => o.Value);

                            pathsRemoved += se.Value.Count - pDict.Count;
                            pathsAlive += pDict.Count;
                        }
                    }
                }
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                //ignore
            }
            catch (Exception)
            {
                //ignore all other exceptions
            }
        }

        #endregion
    }
}
