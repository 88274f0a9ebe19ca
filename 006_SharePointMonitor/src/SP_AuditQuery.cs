/*
 * Creates a SharePoint SPAuditQuery by reflection for a given site object, using the assembly
 * SP_Utils locates, exposes the raw instance, and passes start and end date limits to it through
 * late-bound calls.
 */
using System;

namespace SharePointMonitor
{
    public sealed class SP_AuditQuery
    {
        readonly object _site;
        readonly object _auditQuery;

        public SP_AuditQuery(object SPSite)
        {
            _site = SPSite;
            var auditQueryType = SP_Utils.SharePointAssembly.GetType("Microsoft.SharePoint.SPAuditQuery");
            // The site is the only constructor argument, and Activator picks the matching
            // constructor at runtime.
            _auditQuery = Activator.CreateInstance(auditQueryType, new object[] { _site });
        }

        public object SPAuditQuery
        {
            get { return _auditQuery; }
        }
        
        public void SetRangeEnd(DateTime end)
        {

            _auditQuery.GetType().GetMethod("SetRangeEnd").Invoke(_auditQuery, new object[] { end });
        }

        public void SetRangeStart(DateTime start)
        {
            _auditQuery.GetType().GetMethod("SetRangeStart").Invoke(_auditQuery, new object[] { start });
        }
    }
}
