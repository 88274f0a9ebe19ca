/*
 * Extends ActivityEvent with SharePoint audit fields and writes them as a tab-separated line whose
 * columns follow GetTsvHeaderLine. Path doubles as DocLocation. EventType and the three user
 * fields are mirrored into the Parameters dictionary, so code that reads only Parameters still
 * sees them. Each of those values is stored as a non-null string.
 */
using System;
using System.Globalization;
using MonitorService.Model.SharePointTypes;

namespace MonitorService.Model.SharePointEvent
{
    /// <summary>
    /// One SharePoint audit entry with the site, web, user and item details the SharePoint monitor
    /// adds. Path is the site-relative DocLocation and FullPath the URL under the site; the filters
    /// read EventType, UserName, UserLogin and UserSid from Parameters.
    /// </summary>
    public class SharePointActivityEvent : ActivityEvent, IActivityEvent
    {
        /// <summary>
        /// Kept in its own field so the getter returns the enum itself, while Parameters holds only
        /// its string form.
        /// </summary>
        private SPAuditEventType _eventType;

        public SharePointActivityEvent(DateTime occurred)
        {
            TimeUtc = occurred;
            // Starts empty rather than null, so FullPath can test it and the TSV column is never
            // null.
            Path = string.Empty;
        }

        public Guid SiteId { get; set; }
        public string SiteUrl { get; set; }
        public string WebTitle { get; set; }
        public string WebApplicationName { get; set; }
        public Guid ItemID { get; set; }
        public string ItemTitle { get; set; }
        public SPAuditItemType ItemType { get; set; }
        public SPAuditEventSource EventSource { get; set; }
        public SPAuditLocationType LocationType { get; set; }
        public string AppPrincipalId { get; set; }
        public string SourceName { get; set; }
        public string EventData { get; set; }
        public string Param { get; set; }

        public string DocLocation
        {
            get { return Path; }
            set { Path = value ?? string.Empty; }
        }

        public string FullPath
        {
            // Example: SiteUrl "/sites/a" with DocLocation "Docs/x.docx" gives
            // "/sites/a/Docs/x.docx"; with an empty DocLocation the result is SiteUrl alone, with
            // no trailing slash.
            get { return string.IsNullOrEmpty(DocLocation) ? SiteUrl : SiteUrl + "/" + DocLocation; }
        }

        public SPAuditEventType EventType
        {
            get { return _eventType; }
            // Setting the property also writes the enum name, e.g. "View", under the "EventType"
            // parameter.
            set { _eventType = value; Parameters["EventType"] = value.ToString(); }
        }

        public string UserName
        {
            get { return GetParameter("UserName"); }
            set { Parameters["UserName"] = value ?? string.Empty; }
        }

        public string UserLogin
        {
            get { return GetParameter("UserLogin"); }
            set { Parameters["UserLogin"] = value ?? string.Empty; }
        }

        public string UserSid
        {
            get { return GetParameter("UserSid"); }
            set { Parameters["UserSid"] = value ?? string.Empty; }
        }

        private string GetParameter(string name)
        {
            string value;
            // A parameter that was never set reads as empty, so the getters never return null.
            return Parameters.TryGetValue(name, out value) ? value : string.Empty;
        }

        public override string GetTsvHeaderLine()
        {
            return "TimeUtc\tHost\tSiteId\tWebTitle\tSiteUrl\tDocLocation\tUserId\tUserName\tUserLogin\tUserSid\tItemID\tItemTitle\tItemType\tEventType\tEventSource\tEventData\tWebApplicationName\tLocationType\tFullPath\tAppPrincipalId\tSourceName\tParam";
        }

        /// <summary>
        /// The SharePoint columns, in the order of GetTsvHeaderLine, instead of the file-activity
        /// ones of ActivityEvent.
        /// </summary>
        public new string FormatTsvLine(IOutput output)
        {
            // With no output, or one that does not ask for milliseconds, the time is written
            // compactly as yyyyMMddTHHmmss; otherwise it is ISO form with milliseconds and a Z
            // suffix. Keep the value order in step with GetTsvHeaderLine. Because this method
            // hides the base method rather than overriding it, a call through an ActivityEvent
            // reference runs the base formatter.
            return string.Join("\t",
                (output == null) || !output.GetUseMilliseconds() ? TimeUtc.ToString("yyyyMMddTHHmmss", CultureInfo.InvariantCulture) : TimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture),
                HostName, SiteId, WebTitle, SiteUrl, DocLocation, UserId, UserName, UserLogin, UserSid,
                ItemID, ItemTitle, ItemType, EventType, EventSource, EventData, WebApplicationName, LocationType,
                FullPath, AppPrincipalId, SourceName, Param);
        }

        public override string ToString()
        {
            // Passing null selects the compact time format.
            return FormatTsvLine(null);
        }
    }
}
