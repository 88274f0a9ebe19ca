// Stand-in for a SharePoint farm's configuration, content and audit data (which only a Windows farm server holds):
// an in-memory farm read from an XML data file - the file named by SHAREPOINT_STANDIN_DATA, else farm.xml beside
// this assembly - and read again whenever the file changes, so entries added to it show up on the next query.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    internal sealed class FarmData
    {
        private static readonly object Sync = new object();
        private static string _path;
        private static DateTime _stamp;
        private static FarmData _current;

        public readonly List<WebApplicationData> WebApplications = new List<WebApplicationData>();

        /// <summary>The farm of the data file, or null when there is no data file (no farm to connect to).</summary>
        public static FarmData Current
        {
            get
            {
                lock (Sync)
                {
                    var path = Environment.GetEnvironmentVariable("SHAREPOINT_STANDIN_DATA");
                    if (string.IsNullOrEmpty(path))
                        path = Path.Combine(Path.GetDirectoryName(typeof(FarmData).Assembly.Location), "farm.xml");
                    if (!File.Exists(path))
                        return null;
                    var stamp = File.GetLastWriteTimeUtc(path);
                    if (_current == null || path != _path || stamp != _stamp)
                    {
                        _current = Load(XDocument.Load(path).Root);
                        _path = path;
                        _stamp = stamp;
                    }
                    return _current;
                }
            }
        }

        public SiteData FindSite(Guid id)
        {
            return WebApplications.SelectMany(a => a.Sites).FirstOrDefault(s => s.Id == id);
        }

        private static FarmData Load(XElement root)
        {
            var farm = new FarmData();
            foreach (var xa in root.Elements("WebApplication"))
            {
                var app = new WebApplicationData { Name = Attr(xa, "Name", ""), IsCentralAdministration = Attr(xa, "CentralAdministration", "false") == "true" };
                foreach (var xs in xa.Elements("Site"))
                {
                    var site = new SiteData { Id = Guid.Parse(Req(xs, "Id")), Url = Req(xs, "Url").TrimEnd('/'), WebApplication = app };
                    // A web without an Id attribute gets a new Guid each time the file is read
                    // again. In SharePoint a web keeps the same ID.
                    site.Webs.AddRange(xs.Elements("Web").Select(x => new WebData { Id = ParseGuid(Attr(x, "Id", null)), Name = Attr(x, "Name", ""), Title = Attr(x, "Title", "") }));
                    if (!site.Webs.Any(w => w.Name == ""))
                        site.Webs.Insert(0, new WebData { Id = Guid.NewGuid(), Name = "", Title = site.Url });
                    site.Users.AddRange(xs.Elements("User").Select(x => new UserData
                    {
                        Id = int.Parse(Req(x, "Id")), Name = Attr(x, "Name", ""), LoginName = Attr(x, "LoginName", ""),
                        Sid = Attr(x, "Sid", ""), NameId = Attr(x, "NameId", null), NameIdIssuer = Attr(x, "NameIdIssuer", null)
                    }));
                    site.Groups.AddRange(xs.Elements("Group").Select(x => new NamedData { Id = int.Parse(Req(x, "Id")), Name = Attr(x, "Name", "") }));
                    site.Roles.AddRange(xs.Elements("Role").Select(x => new NamedData { Id = int.Parse(Req(x, "Id")), Name = Attr(x, "Name", "") }));
                    site.ListItems.AddRange(xs.Elements("ListItem").Select(x => new ItemData { Url = Attr(x, "Url", ""), Title = Attr(x, "Title", ""), DisplayName = Attr(x, "DisplayName", "") }));
                    site.Lists.AddRange(xs.Elements("List").Select(x => new ItemData { Url = Attr(x, "Url", ""), Title = Attr(x, "Title", "") }));
                    site.Entries.AddRange(xs.Elements("Entry").Select(x => new EntryData
                    {
                        Occurred = DateTime.Parse(Req(x, "Occurred"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
                        SiteId = site.Id,
                        DocLocation = Attr(x, "DocLocation", ""),
                        UserId = int.Parse(Attr(x, "UserId", "0")),
                        ItemId = ParseGuid(Attr(x, "ItemId", Guid.Empty.ToString())),
                        ItemType = ParseEnum<SPAuditItemType>(Attr(x, "ItemType", "Document")),
                        Event = ParseEnum<SPAuditEventType>(Req(x, "Event")),
                        EventSource = ParseEnum<SPAuditEventSource>(Attr(x, "EventSource", "SharePoint")),
                        LocationType = ParseEnum<SPAuditLocationType>(Attr(x, "LocationType", "Url")),
                        AppPrincipalId = x.Attribute("AppPrincipalId") == null ? (int?)null : int.Parse(x.Attribute("AppPrincipalId").Value),
                        SourceName = Attr(x, "SourceName", null),
                        EventData = x.Value
                    }));
                    app.Sites.Add(site);
                }
                farm.WebApplications.Add(app);
            }
            return farm;
        }

        private static string Attr(XElement x, string name, string def)
        {
            var a = x.Attribute(name);
            return a == null ? def : a.Value;
        }

        private static string Req(XElement x, string name)
        {
            var a = x.Attribute(name);
            if (a == null)
                throw new InvalidDataException(string.Format("{0}: attribute '{1}' is missing", x.Name, name));
            return a.Value;
        }

        private static Guid ParseGuid(string s)
        {
            return s == null ? Guid.NewGuid() : Guid.Parse(s);
        }

        private static T ParseEnum<T>(string s) where T : struct
        {
            return (T)Enum.Parse(typeof(T), s, true);
        }
    }

    internal sealed class WebApplicationData
    {
        public string Name;
        public bool IsCentralAdministration;
        public readonly List<SiteData> Sites = new List<SiteData>();
    }

    internal sealed class SiteData
    {
        public Guid Id;
        public string Url;
        public WebApplicationData WebApplication;
        public readonly List<WebData> Webs = new List<WebData>();
        public readonly List<UserData> Users = new List<UserData>();
        public readonly List<NamedData> Groups = new List<NamedData>();
        public readonly List<NamedData> Roles = new List<NamedData>();
        public readonly List<ItemData> ListItems = new List<ItemData>();
        public readonly List<ItemData> Lists = new List<ItemData>();
        public readonly List<EntryData> Entries = new List<EntryData>();
    }

    internal sealed class WebData { public Guid Id; public string Name; public string Title; }
    internal sealed class UserData { public int Id; public string Name, LoginName, Sid, NameId, NameIdIssuer; }
    internal sealed class NamedData { public int Id; public string Name; }
    internal sealed class ItemData { public string Url, Title, DisplayName; }

    internal sealed class EntryData
    {
        public DateTime Occurred;
        public Guid SiteId;
        public string DocLocation;
        public int UserId;
        public Guid ItemId;
        public SPAuditItemType ItemType;
        public SPAuditEventType Event;
        public SPAuditEventSource EventSource;
        public SPAuditLocationType LocationType;
        public int? AppPrincipalId;
        public string SourceName;
        public string EventData;
    }
}
