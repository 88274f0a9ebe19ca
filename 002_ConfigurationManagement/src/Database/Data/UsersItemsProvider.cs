/*
 * Presents the users of a SearchResults as a paged list of User rows. The count is read straight
 * from the users collection, while each page is cut from a fresh snapshot by walking it from the
 * start, so a row's Id is its position in that snapshot. The filter is only stored and returned,
 * and this class raises no filter-change event.
 */
using System.Collections.Generic;
using Configuration.Management.Database.SearchResult;

namespace Configuration.Management.Database.Data
{
    class UsersItemsProvider : IItemsProvider<User>
    {
        //========================================
        #region Properties
        //========================================

        //========================================
        // - Query info accessors
        //========================================
        private readonly SearchResults _searchResults;
        private readonly IItemsProviderFilter _filter;

        //========================================
        #endregion // Properties
        //========================================

        #region Constructor

        public UsersItemsProvider(SearchResults searchResults, IItemsProviderFilter filter)
        {
            _searchResults = searchResults;
            _filter = filter;
        }

        #endregion

        #region IItemsProvider

        public IItemsProviderFilter Filter
        {
            get { return _filter; }
        }

        public event ItemsProviderFilterChangedDelegate OnItemsProviderFilterChanged;

        public void Dispose()
        {
        }

        /// <summary>
        /// Count and page come from separate reads of the users, so the count can differ from the
        /// snapshot a later page is taken from.
        /// </summary>
        public int FetchCount(bool force)
        {
            return _searchResults.Users.GetCount();
        }

        public IList<User> FetchRange(int startIndex, int pageSize, out int overallCount)
        {
            var users = _searchResults.Users.GetSnapshot();

            overallCount = users.Count;

            var list = new List<User>();

            int index = 0;
            // Every call walks from the first user, so reaching a late page costs startIndex
            // steps; Id equals the running index.
            foreach (var user in users)
            {
                if (index >= startIndex)
                {
                    // An empty AccountName or Sid falls back to the dictionary key, so a user with
                    // no name shows its key.
                    list.Add(new User
                    {
                        Id = index,
                        UserId = user.Key,
                        UserName = user.Value.AccountName != string.Empty ? user.Value.AccountName : user.Key,
                        UserSid = user.Value.Sid != string.Empty ? user.Value.Sid : user.Key
                    });
                    // Stops as soon as the page holds pageSize rows.
                    if (list.Count >= pageSize)
                    {
                        break;
                    }
                }
                index++;
            }

            return list;
        }
        #endregion
    }
}
