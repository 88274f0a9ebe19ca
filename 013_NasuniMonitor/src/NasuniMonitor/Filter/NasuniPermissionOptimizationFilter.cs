/*
 * Suppresses repeated permission changes for a path using a cache keyed by the upper-cased path
 * and stamped with the time of first sighting. CheckEvent prunes stale entries first, then
 * decides: other operations pass through, an uncached path is cached and reported, a cached
 * permission change is dropped, and a cached attribute change evicts the path and is reported.
 */
using System;
using System.Collections.Generic;
using MonitorService.Model;
using System.Linq;
using NLog;
using MonitorService.Model.Filters;

namespace  NasuniMonitor.Filter
{
    public class NasuniPermissionOptimizationFilter : IFilter
    {
        class Record
        {
            internal DateTime Time { get; set; } = NasuniMonitor.Time.UtcNow;
        }

        public FilterResult CheckEvent(IActivityEvent e, string pathUpperCase)
        {
            // Pruning runs only from here, so the cache ages only while events arrive.
            Cleanup();

            if (e.Operation != Operation.PermissionChange &&
                            e.Operation != Operation.FileAttributeChange)
            {
                Log.Trace("Ignore event {0} {1}", e.ObjectType, e.Operation);
                return FilterResult.ReportEvent;
            }

            if(_screenedFiles.ContainsKey(pathUpperCase))
            {
                if(e.Operation == Operation.PermissionChange)
                {
                    Log.Trace("Ignore repeated permission change for {0}", pathUpperCase);
                    return FilterResult.IgnoreEvent;
                }
                else
                {
                    Log.Trace("Clean cache for '{2}' {0} {1}", e.ObjectType, e.Operation, pathUpperCase);
                    _screenedFiles.Remove(pathUpperCase);
                    return FilterResult.ReportEvent;
                }
            }
            else
            {
                Log.Trace("Add permission change to cache {0} {1} {2}", pathUpperCase, e.ObjectType, e.Operation);
                // Attribute changes on an uncached path are cached too, so a permission change
                // following soon after is dropped.
                _screenedFiles.Add(pathUpperCase, new Record { Time = Time.UtcNow });
                return FilterResult.ReportEvent;
            }
        }

        private void Cleanup()
        {
            var now = Time.UtcNow;
            if(now - _listCleanup > TimeSpan.FromMinutes(1))
            {
                // Keeps entries under one minute old; with pruning at most once a minute an entry
                // lives one to about two minutes, e.g. added at 0:30, kept at a 1:00 pass, dropped
                // at 2:00.
                _screenedFiles = _screenedFiles.Where(o => ((now - o.Value.Time) < TimeSpan.FromMinutes(1))).ToDictionary(o => o.Key, o => o.Value);
                _listCleanup = now;
            }
        }

        private DateTime _listCleanup = Time.UtcNow;
        private Dictionary<string, Record> _screenedFiles = new Dictionary<string, Record>();

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }
}
