// Stand-in for the SharePoint server object model (Microsoft.SharePoint.dll): only the types and members that
// SharePointMonitor45.dll reaches by reflection, working over the in-memory farm of Farm.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPAuditItemType { Document = 1, ListItem = 3, List = 4, Folder = 5, Web = 6, Site = 7 }

    public enum SPAuditEventType
    {
        CheckOut = 1, CheckIn = 2, View = 3, Delete = 4, Update = 5, ProfileChange = 6, ChildDelete = 7, SchemaChange = 8,
        Undelete = 10, Workflow = 11, Copy = 12, Move = 13, AuditMaskChange = 14, Search = 15, ChildMove = 16, FileFragmentWrite = 17,
        SecGroupCreate = 30, SecGroupDelete = 31, SecGroupMemberAdd = 32, SecGroupMemberDel = 33, SecRoleDefCreate = 34,
        SecRoleDefDelete = 35, SecRoleDefModify = 36, SecRoleDefBreakInherit = 37, SecRoleBindUpdate = 38, SecRoleBindInherit = 39,
        SecRoleBindBreakInherit = 40, EventsDeleted = 50, AppPermissionGrant = 51, AppPermissionDelete = 52, Custom = 100
    }

    public enum SPAuditEventSource { SharePoint = 0, ObjectModel = 1 }

    public enum SPAuditLocationType { Invalid = -1, Url = 0, ClientLocation = 1 }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>The stand-in has no identities to switch: the code runs at once, on this thread.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    /// <summary>Read-only collection: Count and a position indexer.</summary>
    public abstract class SPBaseCollection<T>
    {
        /// <summary>
        /// SharePoint's SPBaseCollection implements IEnumerable, but this one has no enumerator. A
        /// foreach over any of these collections does not compile against this stub, so items are
        /// reached only through Count and the indexer.
        /// </summary>
        protected readonly List<T> Items;

        protected SPBaseCollection(IEnumerable<T> items)
        {
            Items = items.ToList();
        }

        public int Count { get { return Items.Count; } }

        public T this[int index] { get { return Items[index]; } }
    }

    public class SPSite : IDisposable
    {
        internal readonly SiteData Data;

        public SPSite(Guid id)
        {
            var farm = FarmData.Current;
            Data = farm == null ? null : farm.FindSite(id);
            if (Data == null)
                throw new FileNotFoundException(string.Format("The site with the id {0} could not be found.", id));
        }

        internal SPSite(SiteData data)
        {
            Data = data;
        }

        public Guid ID { get { return Data.Id; } }
        public string Url { get { return Data.Url; } }
        public string HostName { get { return new Uri(Data.Url).Host; } }
        public SPWebApplication WebApplication { get { return new SPWebApplication(Data.WebApplication); } }
        public SPWebCollection AllWebs { get { return new SPWebCollection(Data.Webs.Select(w => new SPWeb(Data, w))); } }
        public SPWeb RootWeb { get { return OpenWeb(); } }

        public SPWeb OpenWeb()
        {
            return new SPWeb(Data, Data.Webs.First(w => w.Name == ""));
        }

        /// <summary>Opens the web at a site-relative URL, ignoring case and surrounding slashes.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            var name = (strUrl ?? "").Trim('/');
            var web = Data.Webs.FirstOrDefault(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase));
            if (web == null)
                throw new FileNotFoundException(string.Format("There is no Web named \"{0}\".", strUrl));
            return new SPWeb(Data, web);
        }

        /// <summary>
        /// Does nothing in this stub, because nothing is held open. SharePoint's SPSite.Dispose
        /// releases the unmanaged resources behind the object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWebCollection : SPBaseCollection<SPWeb>
    {
        internal SPWebCollection(IEnumerable<SPWeb> webs) : base(webs) { }
    }

    public class SPWeb : IDisposable
    {
        private readonly SiteData _site;
        private readonly WebData _web;

        internal SPWeb(SiteData site, WebData web)
        {
            _site = site;
            _web = web;
        }

        public SPSite Site { get { return new SPSite(_site); } }
        public Guid ID { get { return _web.Id; } }
        public string Name { get { return _web.Name; } }
        public string Title { get { return _web.Title; } }
        public SPAudit Audit { get { return new SPAudit(_site); } }
        /// <summary>
        /// This stub gives the same users as SiteUsers. In SharePoint, AllUsers and SiteUsers are
        /// separate collections and can hold different users.
        /// </summary>
        public SPUserCollection AllUsers { get { return new SPUserCollection(_site.Users); } }
        public SPUserCollection SiteUsers { get { return new SPUserCollection(_site.Users); } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(_site.Groups); } }
        public SPRoleDefinitionCollection RoleDefinitions { get { return new SPRoleDefinitionCollection(_site.Roles); } }

        /// <summary>The list item at a site-relative URL, or null.</summary>
        public SPListItem GetListItem(string strUrl)
        {
            var item = _site.ListItems.FirstOrDefault(i => string.Equals(i.Url, strUrl, StringComparison.OrdinalIgnoreCase));
            return item == null ? null : new SPListItem(item);
        }

        /// <summary>The list at a site-relative URL, or null.</summary>
        public SPList GetList(string strUrl)
        {
            var list = _site.Lists.FirstOrDefault(i => string.Equals(i.Url, strUrl, StringComparison.OrdinalIgnoreCase));
            return list == null ? null : new SPList(list);
        }

        /// <summary>
        /// Empty in this stub. SharePoint's SPWeb.Dispose frees the web's unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPListItem
    {
        private readonly ItemData _item;
        internal SPListItem(ItemData item) { _item = item; }
        public string Title { get { return _item.Title; } }
        public string DisplayName { get { return _item.DisplayName; } }
    }

    public class SPList
    {
        private readonly ItemData _list;
        internal SPList(ItemData list) { _list = list; }
        public string Title { get { return _list.Title; } }
    }

    public class SPUserId
    {
        internal SPUserId(string nameId, string nameIdIssuer)
        {
            NameId = nameId;
            NameIdIssuer = nameIdIssuer;
        }

        public string NameId { get; private set; }
        public string NameIdIssuer { get; private set; }
    }

    public class SPUser
    {
        private readonly UserData _user;
        internal SPUser(UserData user) { _user = user; }
        public int ID { get { return _user.Id; } }
        public string Name { get { return _user.Name; } }
        public string LoginName { get { return _user.LoginName; } }
        public string Sid { get { return _user.Sid; } }
        /// <summary>The claims identity of a user without a Windows SID; null for Windows users.</summary>
        public SPUserId UserId { get { return _user.NameId == null ? null : new SPUserId(_user.NameId, _user.NameIdIssuer); } }
    }

    public class SPUserCollection : SPBaseCollection<SPUser>
    {
        internal SPUserCollection(IEnumerable<UserData> users) : base(users.Select(u => new SPUser(u))) { }
        /// <summary>
        /// An unknown id gives null in this stub, whereas SharePoint's GetByID throws an
        /// SPException.
        /// </summary>
        public SPUser GetByID(int id) { return Items.FirstOrDefault(u => u.ID == id); }
    }

    public class SPGroup
    {
        private readonly NamedData _group;
        internal SPGroup(NamedData group) { _group = group; }
        public int ID { get { return _group.Id; } }
        public string Name { get { return _group.Name; } }
    }

    public class SPGroupCollection : SPBaseCollection<SPGroup>
    {
        internal SPGroupCollection(IEnumerable<NamedData> groups) : base(groups.Select(g => new SPGroup(g))) { }
        /// <summary>
        /// An unknown id gives null in this stub, whereas SharePoint's GetByID throws an
        /// SPException.
        /// </summary>
        public SPGroup GetByID(int id) { return Items.FirstOrDefault(g => g.ID == id); }
    }

    public class SPRoleDefinition
    {
        private readonly NamedData _role;
        internal SPRoleDefinition(NamedData role) { _role = role; }
        public int Id { get { return _role.Id; } }
        public string Name { get { return _role.Name; } }
    }

    public class SPRoleDefinitionCollection : SPBaseCollection<SPRoleDefinition>
    {
        internal SPRoleDefinitionCollection(IEnumerable<NamedData> roles) : base(roles.Select(r => new SPRoleDefinition(r))) { }
        public SPRoleDefinition GetById(int id) { return Items.FirstOrDefault(r => r.Id == id); }
    }

    public class SPAuditQuery
    {
        internal readonly SiteData Site;
        internal DateTime Start = DateTime.MinValue;
        internal DateTime End = DateTime.MaxValue;

        public SPAuditQuery(SPSite site)
        {
            Site = site.Data;
        }

        public void SetRangeStart(DateTime value) { Start = value.ToUniversalTime(); }
        public void SetRangeEnd(DateTime value) { End = value.ToUniversalTime(); }
    }

    public class SPAudit
    {
        private readonly SiteData _site;
        internal SPAudit(SiteData site) { _site = site; }

        /// <summary>The site's entries with start &lt;= Occurred &lt; end, oldest first.</summary>
        public SPAuditEntryCollection GetEntries(SPAuditQuery query)
        {
            return new SPAuditEntryCollection(_site.Entries
                .Where(e => e.SiteId == query.Site.Id && e.Occurred >= query.Start && e.Occurred < query.End)
                .OrderBy(e => e.Occurred)
                .Select(e => new SPAuditEntry(e)));
        }
    }

    public class SPAuditEntryCollection : SPBaseCollection<SPAuditEntry>
    {
        internal SPAuditEntryCollection(IEnumerable<SPAuditEntry> entries) : base(entries) { }
    }

    public class SPAuditEntry
    {
        private readonly EntryData _e;
        internal SPAuditEntry(EntryData e) { _e = e; }
        public DateTime Occurred { get { return _e.Occurred; } }
        public Guid SiteId { get { return _e.SiteId; } }
        public string DocLocation { get { return _e.DocLocation; } }
        public int UserId { get { return _e.UserId; } }
        public Guid ItemId { get { return _e.ItemId; } }
        public SPAuditItemType ItemType { get { return _e.ItemType; } }
        public SPAuditEventType Event { get { return _e.Event; } }
        public SPAuditEventSource EventSource { get { return _e.EventSource; } }
        public SPAuditLocationType LocationType { get { return _e.LocationType; } }
        public int? AppPrincipalId { get { return _e.AppPrincipalId; } }
        public string SourceName { get { return _e.SourceName; } }
        public string EventData { get { return _e.EventData; } }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        private readonly FarmData _farm;
        private SPFarm(FarmData farm) { _farm = farm; }

        /// <summary>Null when there is no farm (no data file).</summary>
        public static SPFarm Local
        {
            get
            {
                var farm = FarmData.Current;
                return farm == null ? null : new SPFarm(farm);
            }
        }

        public SPServiceCollection Services { get { return new SPServiceCollection(new SPService[] { new SPWebService(_farm) }); } }
    }

    public class SPService
    {
        public virtual string Name { get { return ""; } }
    }

    public class SPServiceCollection : SPBaseCollection<SPService>
    {
        internal SPServiceCollection(IEnumerable<SPService> services) : base(services) { }

        /// <summary>The farm's service of type T with the given name ("" is the default one), or null.</summary>
        public T GetValue<T>(string name) where T : SPService
        {
            return Items.OfType<T>().FirstOrDefault(s => s.Name == (name ?? ""));
        }
    }

    /// <summary>The content web service: every web application of the farm but central administration.</summary>
    public class SPWebService : SPService
    {
        private readonly FarmData _farm;
        internal SPWebService(FarmData farm) { _farm = farm; }

        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(_farm.WebApplications.Where(a => !a.IsCentralAdministration).Select(a => new SPWebApplication(a))); }
        }
    }

    public class SPWebApplicationCollection : SPBaseCollection<SPWebApplication>
    {
        internal SPWebApplicationCollection(IEnumerable<SPWebApplication> apps) : base(apps) { }
    }

    public class SPWebApplication
    {
        internal readonly WebApplicationData Data;
        internal SPWebApplication(WebApplicationData data) { Data = data; }
        public string DisplayName { get { return Data.Name; } }
        public SPSiteCollection Sites { get { return new SPSiteCollection(Data.Sites.Select(s => new SPSite(s))); } }
    }

    public sealed class SPAdministrationWebApplication : SPWebApplication
    {
        private SPAdministrationWebApplication(WebApplicationData data) : base(data) { }

        /// <summary>The central administration web application (one without sites when the data file names none).</summary>
        public static SPAdministrationWebApplication Local
        {
            get
            {
                var farm = FarmData.Current;
                var data = farm == null ? null : farm.WebApplications.FirstOrDefault(a => a.IsCentralAdministration);
                return new SPAdministrationWebApplication(data ?? new WebApplicationData { Name = "SharePoint Central Administration v4", IsCentralAdministration = true });
            }
        }
    }

    public class SPSiteCollection : SPBaseCollection<SPSite>
    {
        internal SPSiteCollection(IEnumerable<SPSite> sites) : base(sites) { }
    }
}
