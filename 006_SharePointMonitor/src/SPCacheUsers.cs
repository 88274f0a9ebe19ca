/*
 * A process-wide cache of SharePoint user names, keyed by site id and then by user id, which
 * SharePointServer fills while it walks a site's webs. Init swaps in a complete map for a site,
 * and HasSite avoids reloading it. A missing site or user yields an empty string.
 */
using System;
using System.Collections.Generic;
using Dalsanor.Common.Caching;

namespace SharePointMonitor
{
    class SPCacheUsers
    {
        private static SPCacheUsers instance;
        private readonly InMemoryCache<Guid, Dictionary<int, string>> cache;

        private SPCacheUsers()
        {
            cache = new InMemoryCache<Guid, Dictionary<int, string>>(10000, null);
        }

        public static SPCacheUsers Instance
        {
            get
            {
                // Built lazily on first use of Instance, since the constructor is private.
                if (instance == null)
                {
                    instance = new SPCacheUsers();
                }
                return instance;
            }
        }

        public string GetSiteUserById(Guid SiteId, int UserId)
        {
            if (cache.TryGet(SiteId, out var users))
            {
                if (users.TryGetValue(UserId, out var user))
                {
                    return user;
                }
            }
            return string.Empty;
        }

        public void Init(Guid SiteId, IEnumerable<KeyValuePair<int, string>> Users)
        {
            // The whole map for the site is replaced. If a user id appears twice, the indexer
            // keeps the last name.
            cache.Remove(SiteId);
            var dict = new Dictionary<int, string>();
            foreach (var user in Users)
            {
                dict[user.Key] = user.Value;
            }
            cache.Put(SiteId, dict,  new TimeSpan(365, 0, 0, 0, 0));
        }

        public bool HasSite(Guid SiteId)
        {
            if (cache.TryGet(SiteId, out Dictionary<int, string> _)) return true;
            return false;
        }
    }
}
