/*
 * A process-wide cache of SharePoint group names, keyed by site id and then by group id, which
 * SharePointServer fills while it walks a site's webs. Init replaces the whole map for a site, and
 * HasSite lets callers skip reloading it. A lookup of an unknown site or group returns an empty
 * string.
 */
using System;
using System.Collections.Generic;
using Dalsanor.Common.Caching;

namespace SharePointMonitor
{
    class SPCacheGroups
    {
        private static SPCacheGroups instance;
        private readonly InMemoryCache<Guid, Dictionary<int, string>> cache;

        private SPCacheGroups()
        {
            cache = new InMemoryCache<Guid, Dictionary<int, string>>(10000, null);
        }

        public static SPCacheGroups Instance
        {
            get
            {
                // Created on the first access to Instance. The private constructor makes this the
                // only way to obtain the cache.
                if (instance == null)
                {
                    instance = new SPCacheGroups();
                }
                return instance;
            }
        }

        public string GetSiteGroupById(Guid SiteId, int GroupId)
        {
            if (cache.TryGet(SiteId, out Dictionary<int, string> groups))
            {
                if (groups.TryGetValue(GroupId, out string group))
                {
                    return group;
                }
            }
            return string.Empty;
        }

        public void Init(Guid SiteId, IEnumerable<KeyValuePair<int, string>> Groups)
        {
            // The site's entry is removed and rebuilt. If a group id appears twice, the indexer
            // keeps its last name.
            cache.Remove(SiteId);
            var dict = new Dictionary<int, string>();
            foreach (var group in Groups)
            {
                dict[group.Key] = group.Value;
            }
            cache.Put(SiteId, dict, new TimeSpan(365, 0, 0, 0, 0));
        }

        public bool HasSite(Guid SiteId)
        {
            if (cache.TryGet(SiteId, out Dictionary<int, string> _)) return true;
            return false;
        }
    }
}
