/*
 * Drops every Read event, whatever its object type or path, and reports all other operations,
 * logging each verdict at trace level. DefaultFilters puts it first in the chain when a host does
 * not record reads.
 */
using System;
using NLog;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter drops all the read events.
    /// </summary>
    class DropReadEventsFilter : IFilter
    {
        #region logger

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        private static Func<IActivityEvent, string, FilterResult> DropReadEvents = (e, path) =>
        {
            return  e.Operation == Operation.Read ? FilterResult.IgnoreEvent : FilterResult.ReportEvent;
        };

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            var result = DropReadEvents(e, path);
            Log.Trace("Evaluated to {0}", result);
            return result;
        }

        #endregion IFilter
    }
}
