/*
 * Combines child filters with a logical and: an event is reported only if no child returns
 * IgnoreEvent, and evaluation stops at the first child that does. Dispose passes disposal on to
 * each child that implements IDisposable.
 */
using System;
using System.Collections.Generic;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// Represents the compound filter by "and" operation.
    /// </summary>
    public class AndFilter : IFilter, IDisposable
    {
        public List<IFilter> Filters { get; set; }

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            return FiltersAnd(Filters, e, path);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            foreach (var o in Filters)
            {
                if (o is IDisposable)
                    (o as IDisposable).Dispose();
            }
        }

        #endregion

        #region Private static methods

        /// <summary>
        /// And Function.
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        private static FilterResult FiltersAnd(List<IFilter> filters, IActivityEvent e, string path)
        {
            // The path is upper-cased once here, so every child receives the same upper-case form;
            // an already upper-case path passes through unchanged.
            string upperCasePath = path.ToUpper();
            foreach (var f in filters)
            {
                // Order matters: children after an ignoring child never see the event, so stateful
                // filters placed later keep no record of it. An empty list reports every event.
                if (f.CheckEvent(e, upperCasePath) == FilterResult.IgnoreEvent)
                    return FilterResult.IgnoreEvent;
            }
            return FilterResult.ReportEvent;
        }

        #endregion
    }
}
