/*
 * Reports an event when its upper-cased zone name is in AccessZones, or when the event has no zone
 * name; events from any other zone are ignored. DefaultFilters upper-cases the configured zones so
 * that lookups ignore case.
 */
using NLog;
using System;
using System.Collections.Generic;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter checks if the AccessZone is marked as “included” for monitoring. The filter is only used for Isilon hosts.
    /// </summary>
    public class CheckAccessZonesFilter : IFilter
    {
        private HashSet<string> _zones = new HashSet<string>();

        #region Properties

        public HashSet<string> AccessZones { get { return _zones; } set { _zones = value; } }

        #endregion Properties

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            return CheckAccessZones(AccessZones, e, path);
        }

        #endregion IFilter

        #region Private static functions

        private static FilterResult CheckAccessZones(HashSet<string> accessZones, IActivityEvent e, string pathUpperCase)
        {
            // The path argument plays no part; only the zone name decides.
            string zoneName = e.GetZoneName().ToUpper();
            // An empty zone name means the event carries no zone, so it is reported rather than
            // dropped.
            if (String.IsNullOrEmpty(zoneName))
            {
                return FilterResult.ReportEvent;
            }
            if (accessZones.Contains(zoneName))
            {
                return FilterResult.ReportEvent;
            }
            return FilterResult.IgnoreEvent;
        }

        #endregion Private static functions
    }
}
