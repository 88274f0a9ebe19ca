/*
 * Builds the user-list query for a SearchResults database: ToString gives the SQL text and Params
 * the matching values, and the Get* members pass value lookups on to the database object.
 */
using System;
using System.Text;
using Configuration.Management.Database.Data;
using Dapper;

namespace Configuration.Management.Database.SearchResult
{
    /// <summary>
    /// Filter of the user list of a SearchResults database: the distinct User values of the stored
    /// events.
    /// </summary>
    public class UserFilter : BaseItemsProviderFilter
    {
        private readonly SearchResults _db;

        public UserFilter(SearchResults db)
        {
            _db = db;
        }

        public override object Params
        {
            get
            {
                // Built fresh on each read, so it reflects the filter's conditions at that moment.
                var p = new DynamicParameters();
                p.Add("Offset", Offset);
                p.Add("Limit", Limit);
                PutLikeParams(p);
                return p;
            }
        }

        public override string ToString()
        {
            var b = new StringBuilder();
            b.Append(@"select distinct User from SearchResults");
            // With the filter disabled, its conditions are left out but the sort order still
            // applies.
            if (Enabled)
                b.Append(WhereString());
            b.Append(OrderByString());
            return b.ToString();
        }

        public override IItemsProvider<string> GetStringValues(string attribute)
        {
            return _db.GetValues(attribute);
        }

        public override IItemsProvider<DateTime> GetDateTimeValues(string attribute)
        {
            return _db.GetDates(attribute);
        }

        public override IItemsProvider<User> GetUsers(string attribute)
        {
            // The attribute is not used; the database's user list is returned.
            return _db.GetUsers();
        }
    }
}
