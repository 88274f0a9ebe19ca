using System;
using System.Collections.Generic;
using NLog;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// Drops an event of the given operation (an Add) for a file path already reported within
    /// the window; the device repeats the create of a file that is opened again.
    /// </summary>
    public class NetAppDropAddsForExistingFileFilter : IFilter
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly Operation _operation;
        private readonly TimeSpan _window;
        private readonly Dictionary<string, DateTime> _seen = new Dictionary<string, DateTime>();
        private readonly object _sync = new object();

        public NetAppDropAddsForExistingFileFilter(Operation operation, TimeSpan window)
        {
            _operation = operation;
            _window = window;
        }

        public FilterResult CheckEvent(IActivityEvent e, string pathUpperCase)
        {
            if (e.ObjectType != ObjectType.File)
                return FilterResult.ReportEvent;

            lock (_sync)
            {
                // A delete or rename ends the life of the path, so a later add is reported again.
                if (e.Operation == Operation.Delete || e.Operation == Operation.Rename)
                {
                    _seen.Remove(pathUpperCase);
                    return FilterResult.ReportEvent;
                }
                if (e.Operation != _operation)
                    return FilterResult.ReportEvent;

                var now = e.TimeUtc;
                DateTime last;
                var result = _seen.TryGetValue(pathUpperCase, out last) && (now - last).Duration() <= _window
                    ? FilterResult.IgnoreEvent
                    : FilterResult.ReportEvent;
                _seen[pathUpperCase] = now;

                if (_seen.Count > 10000)
                {
                    var expired = new List<string>();
                    foreach (var pair in _seen)
                        if ((now - pair.Value).Duration() > _window)
                            expired.Add(pair.Key);
                    foreach (var key in expired)
                        _seen.Remove(key);
                }

                Log.Trace("Evaluated to {0}", result);
                return result;
            }
        }
    }
}
