/*
 * Reports an event only when its EventType parameter parses to an SPAuditEventType that is in
 * Operations. Events with no such parameter, with a value that does not parse, or with a type that
 * is not listed are ignored. A missing or unparsable value also logs a warning, and each verdict
 * is logged at trace level. The path argument plays no part.
 */
using MonitorService.Model.SharePointTypes;
using MonitorService.Model.Utils;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MonitorService.Model.Filters
{
    /// <summary>
    /// The filter checks if SharePoint Operation is marked as “included” for monitoring. The filter is only used for SharePoint web events.
    /// </summary>
    class CheckSharePointOperationsFilter : IFilter
    {
        private HashSet<SPAuditEventType> _operations = new HashSet<SPAuditEventType>();

        #region logger

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Properties

        public HashSet<SPAuditEventType> Operations { get { return _operations; } set { _operations = value; } }

        #endregion Properties

        #region IFilter

        public FilterResult CheckEvent(IActivityEvent e, string path)
        {
            var result = CheckSharePointOperations(Operations, e);
            Log.Trace("Evaluated to {0}", result);
            return result;
        }

        #endregion IFilter

        #region Private static functions

        private static FilterResult CheckSharePointOperations(HashSet<SPAuditEventType> operations, IActivityEvent e)
        {
            if (e.Parameters.ContainsKey("EventType"))
            {
                SPAuditEventType eventType;
                // A failed parse does not throw: it logs a warning and the event falls through to
                // IgnoreEvent.
                if (EnumExtentions.TryParse35< SPAuditEventType>(e.Parameters["EventType"], out eventType))
                {
                    if(operations.Contains(eventType))
                    {
                        return FilterResult.ReportEvent;
                    }
                }
                else
                {
                    Log.Warn("Failed to parse the EventType: {0}", e.Parameters["EventType"]);
                }
            }
            else
            {
                Log.Warn("The event does not contain EventType.");
            }
            // Every case that does not hit a listed type ends here, so an empty Operations set
            // drops all events.
            return FilterResult.IgnoreEvent;
        }

        #endregion Private static functions
    }
}
