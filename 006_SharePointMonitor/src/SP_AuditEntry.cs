/*
 * Wraps a SharePoint audit entry held as a plain object and exposes its fields by reading them
 * through SP_Utils.GetPropValue. Nothing is cached, so each getter goes back to the wrapped object
 * on every access and casts the raw value to a fixed type. The enum-typed properties cast to the
 * model enums from MonitorService.Model.SharePointTypes.
 */
using System;
using MonitorService.Model.SharePointTypes;

namespace SharePointMonitor
{
    public class SP_AuditEntry
    {
        /// <summary>
        /// The live audit entry; it is read only through reflection, never through a typed
        /// reference.
        /// </summary>
        private readonly object _entry;
        public SP_AuditEntry(object SPAuditEntry)
        {
            _entry = SPAuditEntry;
        }
        public DateTime Occurred { get { return (DateTime)SP_Utils.GetPropValue(_entry, "Occurred"); } }
        public Guid SiteId { get { return (Guid)SP_Utils.GetPropValue(_entry, "SiteId"); } }
        public string DocLocation { get { return (string)SP_Utils.GetPropValue(_entry, "DocLocation"); } }
        public int UserId { get { return (int)SP_Utils.GetPropValue(_entry, "UserId"); } }
        public Guid ItemId { get { return (Guid)SP_Utils.GetPropValue(_entry, "ItemId"); } }
        public SPAuditItemType ItemType { get { return (SPAuditItemType)SP_Utils.GetPropValue(_entry, "ItemType"); } }
        public SPAuditEventType Event { get { return (SPAuditEventType)SP_Utils.GetPropValue(_entry, "Event"); } }
        public SPAuditEventSource EventSource { get { return (SPAuditEventSource)SP_Utils.GetPropValue(_entry, "EventSource"); } }
        public SPAuditLocationType LocationType { get { return (SPAuditLocationType)SP_Utils.GetPropValue(_entry, "LocationType"); } }
        /// <summary>
        /// A null from the wrapped object comes back as null; a non-null value must be a boxed int
        /// for the cast to succeed.
        /// </summary>
        public int? AppPrincipalId
        {
            get
            {
                var value = SP_Utils.GetPropValue(_entry, "AppPrincipalId");
                if (value != null)
                {
                    return (int?)value;
                }
                return null;
            }
        }
        public string SourceName { get { return (string)SP_Utils.GetPropValue(_entry, "SourceName"); } }
        public string EventData { get { return (string)SP_Utils.GetPropValue(_entry, "EventData"); } }
    }
}
