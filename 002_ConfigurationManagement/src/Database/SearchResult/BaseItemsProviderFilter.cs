/*
 * A subclass builds its query by appending WhereString and OrderByString to its own select, and
 * fills its Params with PutLikeParams. Both walk the column conditions in the same dictionary
 * order with the same counter, so the parameter names match as long as no column is added between
 * building the text and building the parameters. Column entries are created on first use and never
 * removed; clearing a condition leaves an entry that adds no SQL. Each setter raises
 * OnFilterChanged so listeners can rerun the query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Configuration.Management.Database.Data;
using Dapper;
using Dalsanor.Common;

namespace Configuration.Management.Database.SearchResult
{
    /// <summary>
    /// Holds the conditions of a filter (include and exclude sets, ranges and LIKE texts per column,
    /// plus sort orders) and turns them into a SQL where clause and order by clause whose values are
    /// Dapper parameters. Every change raises OnFilterChanged.
    /// </summary>
    public abstract class BaseItemsProviderFilter : IItemsProviderFilter
    {
        /// <summary>
        /// Conditions on one column; a null member means that kind of condition is not applied.
        /// </summary>
        private class ColumnFilter
        {
            public HashSet<string> Include;
            public HashSet<string> Exclude;
            public HashSet<KeyValuePair<string, string>> Ranges;
            public string Like;
        }

        /// <summary>
        /// Keyed by column name; an entry's enumeration position is the number in its parameter
        /// names (in0, ex0, from0_1, like0).
        /// </summary>
        private readonly Dictionary<string, ColumnFilter> _columns = new Dictionary<string, ColumnFilter>();
        /// <summary>
        /// List order is sort priority: the first entry is the primary key of the order by.
        /// </summary>
        private readonly List<KeyValuePair<string, ListSortDirection>> _sortOrder = new List<KeyValuePair<string, ListSortDirection>>();
        private bool _enabled = true;
        private bool _distinct = true;
        private bool _disposed;

        protected int Offset { get; set; }
        protected int Limit { get; set; } = -1;

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // An unchanged value raises no event, so listeners don't rerun the query for
                // nothing.
                if (_enabled == value)
                    return;
                _enabled = value;
                RaiseFilterChanged();
            }
        }

        public bool Distinct
        {
            get { return _distinct; }
            set
            {
                if (_distinct == value)
                    return;
                _distinct = value;
                RaiseFilterChanged();
            }
        }

        public abstract object Params { get; }

        public event FilterChangedDelegate OnFilterChanged;

        public event CollectionChangedDelegate OnCollectionChanged;

        public void FilterBy(string column, HashSet<string> include, HashSet<string> exclude)
        {
            Arg.IsNotNullOrEmpty(column, nameof(column));
            var filter = GetColumn(column);
            // The sets are copied, so later changes to the caller's set don't reach the filter; a
            // null or empty set is stored as null and adds no condition.
            filter.Include = include != null && include.Count > 0 ? new HashSet<string>(include) : null;
            filter.Exclude = exclude != null && exclude.Count > 0 ? new HashSet<string>(exclude) : null;
            RaiseFilterChanged();
        }

        public void Between(string column, HashSet<KeyValuePair<string, string>> values)
        {
            Arg.IsNotNullOrEmpty(column, nameof(column));
            // Each pair is a from/to bound; a null or empty set removes the range condition.
            GetColumn(column).Ranges = values != null && values.Count > 0 ? new HashSet<KeyValuePair<string, string>>(values) : null;
            RaiseFilterChanged();
        }

        public void SetLike(string field, string value)
        {
            Arg.IsNotNullOrEmpty(field, nameof(field));
            // Null or empty text removes the LIKE condition.
            GetColumn(field).Like = value.IsNullOrEmpty() ? null : value;
            RaiseFilterChanged();
        }

        public string GetLike(string field)
        {
            ColumnFilter filter;
            // Null for a null field or for a column that was never filtered.
            return field != null && _columns.TryGetValue(field, out filter) ? filter.Like : null;
        }

        public void SetSortOrder(string field, ListSortDirection? dir)
        {
            Arg.IsNotNullOrEmpty(field, nameof(field));
            // Removing first keeps one entry per field, so setting a field again moves it to the
            // end. With A asc and B desc set, SetSortOrder(A, desc) gives order by B desc, A desc;
            // a null direction only removes A.
            _sortOrder.RemoveAll(s => s.Key == field);
            if (dir.HasValue)
                _sortOrder.Add(new KeyValuePair<string, ListSortDirection>(field, dir.Value));
            RaiseFilterChanged();
        }

        public ListSortDirection? GetSortOrder(string field)
        {
            foreach (var s in _sortOrder)
                if (s.Key == field)
                    return s.Value;
            return null;
        }

        public abstract IItemsProvider<string> GetStringValues(string attribute);

        public abstract IItemsProvider<DateTime> GetDateTimeValues(string attribute);

        public abstract IItemsProvider<User> GetUsers(string attribute);

        /// <summary>
        /// Adds the values the where clause refers to (include/exclude sets, range bounds and LIKE
        /// patterns), under the names WhereString gives them.
        /// </summary>
        protected void PutLikeParams(DynamicParameters p)
        {
            // c advances for every column, even one whose conditions are all null, to stay in step
            // with WhereString.
            int c = 0;
            foreach (var column in _columns.Values)
            {
                if (column.Include != null)
                    p.Add("in{0}".FormatWith(c), column.Include.ToArray());
                if (column.Exclude != null)
                    p.Add("ex{0}".FormatWith(c), column.Exclude.ToArray());
                if (column.Ranges != null)
                {
                    int r = 0;
                    foreach (var range in column.Ranges)
                    {
                        // Range r of column c is bound as from{c}_{r} and to{c}_{r}. Only the
                        // number of ranges has to agree with WhereString, since both bounds of one
                        // pair share the same r.
                        p.Add("from{0}_{1}".FormatWith(c, r), RangeValue(range.Key));
                        p.Add("to{0}_{1}".FormatWith(c, r), RangeValue(range.Value));
                        r++;
                    }
                }
                if (column.Like != null)
                    p.Add("like{0}".FormatWith(c), "%" + column.Like.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_") + "%");
                c++;
            }
        }

        /// <summary>
        /// " where ..." with every condition joined by "and", or empty when there is none. A row
        /// passes a column's include set if its value is one of them, its exclude set if it is none
        /// of them (or null), its ranges if it lies in one of them (from inclusive, to exclusive),
        /// and its LIKE text if it contains the text.
        /// </summary>
        protected string WhereString()
        {
            var conditions = new List<string>();
            int c = 0;
            foreach (var item in _columns)
            {
                var name = QuoteName(item.Key);
                var column = item.Value;
                if (column.Include != null)
                    conditions.Add("{0} in @in{1}".FormatWith(name, c));
                // Null is let through explicitly: in SQL, x not in (...) is unknown for a null x,
                // and the row would be dropped.
                if (column.Exclude != null)
                    conditions.Add("({0} is null or {0} not in @ex{1})".FormatWith(name, c));
                if (column.Ranges != null)
                {
                    // One bracketed alternative per range; for column Time at position 0 with two
                    // ranges: ("Time" >= @from0_0 and "Time" < @to0_0) or ("Time" >= @from0_1 and
                    // "Time" < @to0_1).
                    var ranges = Enumerable.Range(0, column.Ranges.Count)
                        .Select(r => "({0} >= @from{1}_{2} and {0} < @to{1}_{2})".FormatWith(name, c, r));
                    conditions.Add("(" + string.Join(" or ", ranges) + ")");
                }
                if (column.Like != null)
                    conditions.Add("{0} like @like{1} escape '\\'".FormatWith(name, c));
                c++;
            }
            // The trailing space lets the caller append the order by directly.
            return conditions.Count == 0 ? "" : " where " + string.Join(" and ", conditions) + " ";
        }

        protected virtual string OrderByString()
        {
            if (_sortOrder.Count == 0)
                return "";
            var b = new StringBuilder(" order by ");
            // Quoted names in priority order, e.g. "User" asc, "Time" desc.
            b.Append(string.Join(", ", _sortOrder.Select(s => QuoteName(s.Key) + (s.Value == ListSortDirection.Ascending ? " asc" : " desc"))));
            b.Append(" ");
            return b.ToString();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            if (disposing)
            {
                // Dropping the handlers releases the subscribers, so a disposed filter notifies no
                // one; a second Dispose returns early.
                OnFilterChanged = null;
                OnCollectionChanged = null;
            }
            _disposed = true;
        }

        private ColumnFilter GetColumn(string column)
        {
            ColumnFilter filter;
            if (!_columns.TryGetValue(column, out filter))
            {
                filter = new ColumnFilter();
                _columns[column] = filter;
            }
            return filter;
        }

        private void RaiseFilterChanged()
        {
            OnFilterChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Range bounds that read as a date are passed as DateTime, so they compare the way stored
        /// timestamps do.
        /// </summary>
        private static object RangeValue(string value)
        {
            DateTime date;
            // Strings under 8 characters stay strings even when they would parse; parsed values
            // are read as UTC and kept in UTC.
            if (value != null && value.Length >= 8 &&
                DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
                return date;
            return value;
        }

        private static string QuoteName(string name)
        {
            // Double quotes inside the name are doubled, so a"b becomes "a""b" and stays one
            // identifier.
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
