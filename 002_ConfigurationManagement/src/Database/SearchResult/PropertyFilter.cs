/*
 * Builds a single-column select over a given table, used as the query behind value lists for one
 * property. The column and table names go straight into the SQL text, while paging values and the
 * base class's like-patterns go in as Dapper parameters. Only the query side is supported: the
 * per-attribute value lookups all throw NotSupportedException.
 */
using System;
using System.Text;
using Configuration.Management.Database.Data;
using Dapper;

namespace Configuration.Management.Database.SearchResult
{
    public class PropertyFilter : BaseItemsProviderFilter
    {
        private readonly string _property_name;
        private readonly string _table = "SearchResults";

        /// <summary>
        /// Both table and property_name are concatenated into the statement unquoted, so each must
        /// be a plain identifier that exists in the schema.
        /// </summary>
        public PropertyFilter(string table, string property_name)
        {
            _table = table;
            _property_name = property_name;
        }

        public PropertyFilter(string property_name)
            : this("SearchResults", property_name)
        {
        }

        public override object Params
        {
            get
            {
                var p = new DynamicParameters();
                p.Add("Offset", Offset);
                p.Add("Limit", Limit);
                p.Add("Field", _property_name);
                PutLikeParams(p);
                return p;
            }
        }

        public override string ToString()
        {
            var b = new StringBuilder();
            b.Append(@"select ");
            if (Distinct)
                b.Append(@" distinct ");
            b.Append(_property_name);
            b.Append(@" from ");
            b.Append(_table);
            // When the filter is not Enabled no where clause is added, but the ordering is still
            // appended.
            if (Enabled)
                b.Append(WhereString());
            b.Append(OrderByString());
            return b.ToString();
        }

        public override IItemsProvider<string> GetStringValues(string attribute)
        {
            throw new NotSupportedException();
        }

        public override IItemsProvider<DateTime> GetDateTimeValues(string attribute)
        {
            throw new NotSupportedException();
        }

        public override IItemsProvider<User> GetUsers(string attribute)
        {
            throw new NotSupportedException();
        }
    }
}
