/*
 * Helpers that reach SharePoint through reflection and turn audit entries into readable text.
 * SharePointAssembly finds and caches the loaded assembly that holds SPFarm, which the wrapper
 * classes use to resolve SharePoint types. GetPropValue and GetEnumerableValue read late-bound
 * properties and collections. TryGetWeb maps a document location to the deepest matching subsite,
 * and GetWebTitle and GetItemTitle build on it to name webs, items and lists. GetEventEnrichment
 * reads the tag-based EventData of an audit event with GetTagValue and resolves group, user and
 * role ids through shared caches, falling back to live site lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MonitorService.Model.SharePointEvent;
using MonitorService.Model.SharePointTypes;
using MonitorService.Model.Utils;

namespace SharePointMonitor
{
    static class SP_Utils
    {

        /// <summary>
        /// Cached result of the assembly search. It stays null, and the search runs again on every
        /// get, while no loaded assembly defines SPFarm.
        /// </summary>
        static Assembly _sharePointAssembly;
        internal static Assembly SharePointAssembly
        {
            get
            {
                if (_sharePointAssembly == null)
                {
                    // SPFarm serves only as a marker type for finding the assembly.
                    _sharePointAssembly = GetAssemblyByTypeName("Microsoft.SharePoint.Administration.SPFarm");
                }

                return _sharePointAssembly;
            }
            // The setter lets callers supply the assembly directly and skip the AppDomain search.
            set { _sharePointAssembly = value; }
        }

        /// <summary>
        /// Returns the first assembly loaded in the current AppDomain that defines typeName,
        /// matched case-insensitively without throwing when it is absent. Returns null when none
        /// does, so the SharePoint assembly must already be loaded.
        /// </summary>
        internal static Assembly GetAssemblyByTypeName(string typeName)
        {
            var domainAssemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (var asm in domainAssemblies)
            {
                if (asm.GetType(typeName, false, true) != null)
                {
                    return asm;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads a public property by name. If the property is missing, GetProperty returns null
        /// and the GetValue call then throws.
        /// </summary>
        internal static object GetPropValue(object src, string propName)
        {
            return src.GetType().GetProperty(propName).GetValue(src, null);
        }

        /// <summary>
        /// Copies a late-bound collection that exposes Count into an array. Null input or a zero
        /// Count gives an empty array. When an int indexer exists, items 0 to Count-1 are read
        /// through it; otherwise the object's GetEnumerator is walked with reflected MoveNext and
        /// Current.
        /// </summary>
        internal static object[] GetEnumerableValue(object src)
        {
            if (src == null)
            {
                return new object[] {};
            }
            // Count must be an int property; the cast or GetPropValue throws otherwise.
            var count = (int)GetPropValue(src, "Count");

            if (count == 0)
            {
                return new object[] { };
            }
            var values = new List<object>(count);
            // "Item" with a single int parameter is the reflected name of a C# indexer.
            var pInfo = src.GetType().GetProperty("Item", new[] { typeof(int) });

            if (pInfo != null)
            {
                for (var i = 0; i < count; i++)
                {
                    var val = pInfo.GetValue(src, new object[] { i });
                    values.Add(val);
                }
            }
            else
            {
                // Enumerate
                var enumerator = src.GetType().GetMethod("GetEnumerator").Invoke(src, null);
                // In this branch the array holds as many items as the enumerator yields, which
                // need not equal Count.
                if (enumerator != null)
                {
                    var methodInfo = enumerator.GetType().GetMethod("MoveNext");
                    var propInfo = enumerator.GetType().GetProperty("Current");
                    while ((bool)methodInfo.Invoke(enumerator, null))
                    {
                        var val = GetPropValue(enumerator, "Current");
                        values.Add(val);
                    }
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Returns the Title of the web TryGetWeb picks, or empty when it returns null. The finally
        /// block disposes the web even if reading Title throws.
        /// </summary>
        internal static string GetWebTitle(SP_Site site, string docLocation)
        {
            var web = TryGetWeb(site, docLocation);
            if (web == null)
            {
                return string.Empty;
            }
            try
            {
                return web.Title;
            }
            finally
            {
                web.Dispose();
            }
        }

        /// <summary>
        /// Picks the web whose name is the longest case-insensitive prefix of docLocation that ends
        /// at a path boundary. For example, with names "a" and "a/b", the location "a/b/doc.txt"
        /// tries "a/b" first and opens it, while "a/bc" matches only "a". If no name matches, or
        /// every matching open throws, the site's RootWeb is returned.
        /// </summary>
        internal static SP_Web TryGetWeb(SP_Site site, string docLocation)
        {
            var webs = site.AllWebs;
            // Empty names are dropped and the rest are lower-cased and sorted longest first, so
            // deeper subsites win over their parents.
            var versions = (from webname in webs.Names
                            where !string.IsNullOrEmpty(webname)
                            select webname.ToLower()).OrderByDescending(n => n.Length)
                            .ToArray();
            // Only the names are kept, so each enumerated web is disposed here.
            foreach (var web in webs)
                web.Dispose();

            // A null location becomes empty, which matches no non-empty name and so falls through
            // to RootWeb.
            docLocation = (docLocation ?? string.Empty).ToLower();

            foreach (var version in versions)
            {
                // The trailing "/" keeps "a" from matching "ab/x".
                if (docLocation.Equals(version) || docLocation.StartsWith(version + "/"))
                {
                    try
                    {
                        return site.OpenWeb(version);
                    }
                    catch
                    {
                        // A web that fails to open is skipped and the next shorter candidate is
                        // tried.
                        continue;
                    }

                }
            }
            return site.RootWeb;
        }

        /// <summary>
        /// Resolves a display title for document, list item and list audit entries by opening the
        /// entry's site and the web under its DocLocation. Other item types, a null web or a failed
        /// lookup leave the result empty; exceptions are caught and only logged to the console.
        /// </summary>
        internal static string GetItemTitle(SP_AuditEntry entry)
        {
            var title = string.Empty;
            if (entry.ItemType == SPAuditItemType.Document || entry.ItemType == SPAuditItemType.ListItem)
            {
                // The using blocks dispose both the site and the web when done.
                using (var site = new SP_Site(entry.SiteId))
                using (var web = TryGetWeb(site, entry.DocLocation))
                {
                    if (web != null)
                    {
                        try
                        {
                            var item = web.GetListItem(entry.DocLocation);
                            if (item != null)
                            {
                                // Items without a Title fall back to DisplayName.
                                title = !string.IsNullOrEmpty(item.Title) ? item.Title : item.DisplayName;
                            }
                        }
                        catch
                        {
                            Console.WriteLine("exception!!!");
                        }
                    }
                }
            }
            else if (entry.ItemType == SPAuditItemType.List)
            {
                using (var site = new SP_Site(entry.SiteId))
                using (var web = TryGetWeb(site, entry.DocLocation))
                {
                    if (web != null)
                    {
                        try
                        {
                            var list = web.GetList(entry.DocLocation);
                            if (list != null)
                            {
                                title = list.Title;
                            }
                        }
                        catch
                        {
                            Console.WriteLine("exception!!!");
                        }
                    }
                }
            }
            return title;
        }

        /// <summary>
        /// Returns the text between the first &lt;tagName&gt; and the first &lt;/tagName&gt;, found
        /// by plain string search rather than XML parsing. For example, "Major" in
        /// "&lt;Major&gt;2&lt;/Major&gt;&lt;Minor&gt;0&lt;/Minor&gt;" gives "2". Null input, a
        /// missing tag, or a closing tag before the opening one gives empty. Tags that carry
        /// attributes are not matched.
        /// </summary>
        private static string GetTagValue(string tagName, string xmlString)
        {
            var result = string.Empty;

            if (xmlString != null)
            {
                var indexA = xmlString.IndexOf(string.Format("<{0}>", tagName));
                var indexB = xmlString.IndexOf(string.Format("</{0}>", tagName));

                if (indexA < 0 || indexB < 0 || indexA > indexB)
                {
                    result = string.Empty;
                }
                else
                {
                    // Skip past the opening tag so that only the inner text is taken.
                    var start = indexA + string.Format("<{0}>", tagName).Length;
                    result = xmlString.Substring(start, indexB - start);
                }
            }
            return result;
        }

        /// <summary>
        /// Turns a group id string into a name. Empty or non-numeric ids give empty. The shared
        /// cache for this site is tried first, and when it returns empty the web's SiteGroups are
        /// queried. Any exception gives empty.
        /// </summary>
        private static string GetGroupById(string strGroupId, SP_Web web)
        {
            if (string.IsNullOrEmpty(strGroupId))
                return string.Empty;

            int groupId;
            if (int.TryParse(strGroupId, out groupId) == false)
                return string.Empty;

            var result = string.Empty;
            try
            {
                result = SPCacheGroups.Instance.GetSiteGroupById(web.Site.ID, groupId);
                if (result == string.Empty)
                {
                    result = web.SiteGroups.GetByID(groupId).Name;
                }
            }
            catch
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Uses the same lookup order as GetGroupById, but against the user cache and the web's
        /// SiteUsers.
        /// </summary>
        private static string GetUserById(string strUserId, SP_Web web)
        {
            if (string.IsNullOrEmpty(strUserId))
                return string.Empty;

            int userId;
            if (int.TryParse(strUserId, out userId) == false)
                return string.Empty;

            var result = string.Empty;
            try
            {
                result = SPCacheUsers.Instance.GetSiteUserById(web.Site.ID, userId);
                if (result == string.Empty)
                {
                    result = web.SiteUsers.GetByID(userId).Name;
                }
            }
            catch
            {
                result = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Uses the same lookup for role definitions; callers treat an empty result as an
        /// unresolved role.
        /// </summary>
        private static string GetRoleById(string strRoleId, SP_Web web)
        {
            if (string.IsNullOrEmpty(strRoleId))
                return string.Empty;
            
            int roleId;
            if (int.TryParse(strRoleId, out roleId) == false)
                return string.Empty;

            var result = string.Empty;
            try
            {
                result = SPCacheRoles.Instance.GetSiteRoleById(web.Site.ID, roleId);
                if (result == string.Empty)
                {
                    result = web.RoleDefinitions.GetById(roleId).Name;
                }
            }
            catch
            {
                result = string.Empty;
            }

            return result;
        }
        
        /// <summary>
        /// Builds a readable sentence for an audit event from its EventData, with the format chosen
        /// by EventType; types not handled here give empty. The group and role create, delete and
        /// modify handlers, and member-add, call Init on the matching cache with the web's current
        /// collection so that later id lookups see the new state.
        /// </summary>
        internal static string GetEventEnrichment(SP_Web w, SharePointActivityEvent e)
        {
            if (e.EventType == SPAuditEventType.AuditMaskChange)
            {
                SPAuditMaskType flags;
                // If TryParse35 accepts the mask, it is rewritten as the names of its set
                // SPAuditMaskType flags, joined by " | " in enum value order with the zero member
                // skipped. A mask it rejects is shown as raw text.
                var newFlags = GetTagValue("NewAuditMask", e.EventData);
                if(newFlags.TryParse35(true, out flags))
                {
                    newFlags = string.Empty;
                    foreach (var flag in Enum.GetValues(typeof(SPAuditMaskType)).Cast<SPAuditMaskType>().Where(m => flags.HasFlag35(m) && (uint)m != 0u))
                    {
                        newFlags += (newFlags != string.Empty ? " | " : "") + flag;
                    }
                    // A parsed mask with no non-zero flags set is shown as None.
                    if (newFlags == string.Empty)
                    {
                        newFlags = SPAuditMaskType.None.ToString();
                    }
                }
                return string.Format("The new audit mask: {0}", newFlags);
            }
            if (e.EventType == SPAuditEventType.ItemDelete)
            {
                // The Location value is relative, so it is appended to the site URL.
                var val = e.SiteUrl + "/" + GetTagValue("Location", e.EventData);
                return string.Format("Item deleted: {0}", val);
            }
            if (e.EventType == SPAuditEventType.ItemMove)
            {
                var val = e.SiteUrl + "/" + GetTagValue("NewName", e.EventData);
                return string.Format("Item moved, new path: {0}", val);
            }
            if (e.EventType == SPAuditEventType.CheckIn)
            {
                var major = GetTagValue("Major", e.EventData);
                var minor = GetTagValue("Minor", e.EventData);
                return string.Format("A document is checked in. The new version of the document: {0}.{1}", major, minor);
            }
            if (e.EventType == SPAuditEventType.Copy)
            {
                // For copies, the whole EventData is reported as the target URL.
                return string.Format("The audited item is copied. The URL of the target copy: {0}", e.EventData);
            }
            if (e.EventType == SPAuditEventType.Delete)
            {
                var recycle = GetTagValue("Recycle", e.EventData);
                // A Recycle value of "1" reads as moved to Recycle and "0" as deleted completely;
                // any other or missing value just ends the sentence.
                return string.Format("The audited object is deleted{0}",
                    recycle == "1"
                        ? ": Moved to Recycle."
                        : recycle == "0" ? ": Deleted completely." : ".");
            }
            if (e.EventType == SPAuditEventType.SearchQueryPerformed)
            {
                var rows = GetTagValue("Rows", e.EventData);
                var endDate = GetTagValue("EndDate", e.EventData);
                return string.Format("Rows: {0} EndDate: {1}", rows, endDate);
            }
            if (e.EventType == SPAuditEventType.ItemVersionDelete)
            {
                var major = GetTagValue("Major", e.EventData);
                var minor = GetTagValue("Minor", e.EventData);
                // Without a Major tag, the version number is left out.
                return major == string.Empty
                    ? "A version of the item is deleted."
                    : string.Format("A version of the item is deleted. The deleted version: {0}.{1}", major, minor);
            }
            if (e.EventType == SPAuditEventType.SecureObject)
            {
                // Lazy groups capture the quoted query and constraint, and only the first match is
                // used. For example, "query='foo';constraint='bar'" gives foo and bar.
                const string pattern = @"query='(?<query>.*?)';constraint='(?<constraint>.*?)'";
                var regex = new Regex(pattern, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

                var matches = regex.Matches(e.EventData);

                if (matches.Count > 0)
                {
                    var query = matches[0].Groups["query"].Value;
                    var constraint = matches[0].Groups["constraint"].Value;
                    return string.Format("Site '{0}' searched for '{1}' with constraint '{2}'", e.SiteUrl, query, constraint);
                }
                return string.Format("Site searched, invalid event data: {0}", e.EventData);
            }
            if (e.EventType == SPAuditEventType.SecGroupCreate)
            {
                // The group cache is refreshed before the creating user is resolved.
                SPCacheGroups.Instance.Init(w.Site.ID, w.SiteGroups.Select(g => new KeyValuePair<int, string>(g.ID, g.Name)));

                var title = GetTagValue("title", e.EventData);
                var groupId = GetTagValue("groupid", e.EventData);
                var user = GetUserById(GetTagValue("user", e.EventData), w);
                return string.Format("A group '{0}' (id={1}) is created for the site by user '{2}'", title, groupId, user);
            }
            if (e.EventType == SPAuditEventType.SecGroupDelete)
            {
                var groupId = GetTagValue("groupid", e.EventData);
                // The name is looked up before the cache is reinitialised, so a deleted group can
                // still be named if the cache held it. An unresolved name becomes "<n/a>".
                var groupTitle = GetGroupById(groupId, w);
                if (groupTitle == string.Empty)
                {
                    groupTitle = "<n/a>";
                }
                SPCacheGroups.Instance.Init(w.Site.ID, w.SiteGroups.Select(g => new KeyValuePair<int, string>(g.ID, g.Name)));

                return string.Format("A group '{2}' id={0} is deleted for the site by user '{1}'", groupId, e.UserName, groupTitle);
            }
            if (e.EventType == SPAuditEventType.SecGroupMemberAdd)
            {
                SPCacheUsers.Instance.Init(w.Site.ID, w.SiteUsers.Select(u => new KeyValuePair<int, string>(u.ID, u.Name)));
                // Changes to site collection administrators arrive as EventData that starts with a
                // siteadmin element and carries the user in a user tag instead of a group.
                if (e.EventData.StartsWith("<siteadmin", StringComparison.OrdinalIgnoreCase))
                {
                    var user = GetUserById(GetTagValue("user", e.EventData), w);
                    return string.Format("User '{0}' was added to Site Collection Administrators", user);

                }
                var groupId = GetTagValue("groupid", e.EventData);
                var groupTitle = GetGroupById(groupId, w);
                // Member-add reads the added user from the userid tag, while member-del below
                // reads it from the user tag.
                var userTitle = GetUserById(GetTagValue("userid", e.EventData), w);
                return string.Format("User '{2}' was added to group '{0}' (id={1})", groupTitle, groupId, userTitle);
            }
            if (e.EventType == SPAuditEventType.SecGroupMemberDel)
            {
                if (e.EventData.StartsWith("<siteadmin", StringComparison.OrdinalIgnoreCase))
                {
                    var user = GetUserById(GetTagValue("user", e.EventData), w);
                    return string.Format("User '{0}' was removed from Site Collection Administrators", user);
                }
                var groupId = GetTagValue("groupid", e.EventData);
                var groupTitle = GetGroupById(groupId, w);
                var userTitle = GetUserById(GetTagValue("user", e.EventData), w);
                return string.Format("User '{2}' was removed from group '{0}' (id={1})", groupTitle, groupId, userTitle);
            }
            if (e.EventType == SPAuditEventType.SecRoleBindBreakInherit)
            {
                var url = e.SiteUrl + "/" + GetTagValue("url", e.EventData);
                return string.Format("Disabled permissions inheritance for: {0}", url);
            }
            if (e.EventType == SPAuditEventType.SecRoleBindInherit)
            {
                var url = e.SiteUrl + "/" + GetTagValue("url", e.EventData);
                return string.Format("Enabled permissions inheritance for: {0}", url);
            }
            if (e.EventType == SPAuditEventType.SecRoleBindUpdate)
            {
                // An operation of "ensure removed", compared in lower case, marks a removal; any
                // other value is reported as a grant.
                bool remove = GetTagValue("operation", e.EventData).ToLower() == "ensure removed";
                var role = GetRoleById(GetTagValue("roleid", e.EventData), w);
                
                var isGroup = false;
                // The principal is tried as a user first and then as a group. isGroup is set even
                // when the group lookup is also empty.
                var idPrincipal = GetTagValue("principalid", e.EventData);
                var principalName= GetUserById(idPrincipal, w);
                if (principalName == string.Empty)
                {
                    principalName = GetGroupById(idPrincipal, w);
                    isGroup = true;
                }
                if (role == string.Empty)
                {
                    if (remove)
                    {
                        return string.Format("{0} '{1}' was removed all permissions.", isGroup ? "Group" : "Username", principalName);
                    }
                    role = "<none>";
                }
                return string.Format("{2} '{0}' was {3} '{1}' permission", principalName, role,
                    isGroup ? "Group" : "Username",
                    remove ? "removed" : "given");
            }
            if (e.EventType == SPAuditEventType.SecRoleDefCreate)
            {
                // The role cache is refreshed first, while the new role's name and id come from
                // EventData itself.
                SPCacheRoles.Instance.Init(w.Site.ID, w.RoleDefinitions.Select(r => new KeyValuePair<int, string>(r.Id, r.Name)));
                
                var roleName = GetTagValue("name", e.EventData);
                var roleId = GetTagValue("id", e.EventData);

                var perm = GetTagValue("perm", e.EventData);
                
                perm = DecodePerm(perm);

                return string.Format("'{0}' (id={1}) role has been created with '{2}' Permissions", roleName, roleId, perm);
            }
            if (e.EventType == SPAuditEventType.SecRoleDefDelete)
            {
                var roleId = GetTagValue("id", e.EventData);
                var role = GetRoleById(roleId, w);
                if (role == string.Empty)
                {
                    role = "<n/a>";
                }

                // The cache refresh follows the name lookup so that the deleted role can still be
                // named.
                SPCacheRoles.Instance.Init(w.Site.ID, w.RoleDefinitions.Select(r => new KeyValuePair<int, string>(r.Id, r.Name)));
                return string.Format("'{1}' id={0} role has been deleted.", roleId, role);
            }
            if (e.EventType == SPAuditEventType.SecRoleDefModify)
            {
                SPCacheRoles.Instance.Init(w.Site.ID, w.RoleDefinitions.Select(r => new KeyValuePair<int, string>(r.Id, r.Name)));

                var roleName = GetTagValue("name", e.EventData);
                var roleId = GetTagValue("id", e.EventData);

                var perm = GetTagValue("perm", e.EventData);
                perm = DecodePerm(perm);
                
                return string.Format("'{0}' (id={1}) role has been updated with '{2}' Permissions", roleName, roleId, perm);
            }
            
            return string.Empty;
        }

        private static string DecodePerm(string perm)
        {
            SPBasePermissions flags;
            if (perm.TryParse35(out flags))
            {
                perm = string.Empty;
                foreach (var flag in Enum.GetValues(typeof (SPBasePermissions)).Cast<SPBasePermissions>()
                    .Where(m => flags.HasFlag35(m) && (long) m != 0))
                {
                    perm += (perm != string.Empty ? " | " : "") + flag;
                }
                if (perm == string.Empty)
	            {
		            perm = "<none>";
	            }
            }
            return perm;
        }
    }
}
