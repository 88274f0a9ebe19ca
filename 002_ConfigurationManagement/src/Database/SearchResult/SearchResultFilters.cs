/*
 * Query filter for full search-result rows, built on the base filter's where, order and
 * like-parameter helpers. It is also the bridge to the per-column value lists, date lists and user
 * lists of one SearchResults database. It takes a reference on that database at construction and
 * gives it back on disposal, so the database stays open while any filter still points at it.
 */
using System;
using System.Text;
using Configuration.Management.Database.Data;
using Dapper;
using Dalsanor.Common;

namespace Configuration.Management.Database.SearchResult
{
    public class SearchResultFilters : BaseItemsProviderFilter
    {
        private readonly string _table = "SearchResults";
        private readonly SearchResults _db;
        private bool _disposed;

        public SearchResultFilters(SearchResults db)
        {
            _db = db;
            _db.AddRef();
        }

        public override object Params
        {
            get
            {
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
            b.Append(@"select * from ");
            b.Append(_table);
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
            return _db.GetUsers();
        }

        /// <summary>
        /// Falls back to newest first when no sort order is set, so result pages come back in a
        /// defined order.
        /// </summary>
        protected override string OrderByString()
        {
            var orderBy = base.OrderByString();
            if (orderBy.IsNullOrEmpty())
                orderBy = @" order by Timestamp desc ";
            return orderBy;
        }

        /// <summary>
        /// The _disposed flag keeps a second Dispose from releasing the database reference twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing && _db != null)
                _db.Dispose();
            _disposed = true;
            base.Dispose(disposing);
        }
    }
}
