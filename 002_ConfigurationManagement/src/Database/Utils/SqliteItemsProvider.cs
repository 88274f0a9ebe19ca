/*
 * Pages through the rows of one filter's query on a SqliteDatabase. The filter's SQL text gets a
 * limit/offset suffix, and its parameters are copied with the page's own offset and limit. The
 * total row count is computed by wrapping the query in count(*) and is cached until the filter
 * raises OnFilterChanged, which is also passed on to this provider's listeners. The provider holds
 * a reference on the database and disposes both the database and the filter when disposed.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using Configuration.Management.Database.Data;
using Dapper;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.Performance;

#pragma warning disable 1591

namespace Configuration.Management.Database.Utils
{
    class SqliteItemsProvider<T> : IItemsProvider<T>
    {
        private static readonly Profiler Profiler = ProfilerManager.GetCurrentClassProfiler();
        
        private bool _disposed;
        private readonly SqliteDatabase _db;
        /// <summary>
        /// -1 means the count is unknown and must be queried again.
        /// </summary>
        private int _count;
        private readonly Logger Log;

        public IItemsProviderFilter Filter { get; }
        public event ItemsProviderFilterChangedDelegate OnItemsProviderFilterChanged;

        public SqliteItemsProvider(SqliteDatabase db, IItemsProviderFilter filter)
        {
            _count = -1;
            Log = LogManager.GetCurrentClassLogger();
            Log.Trace("Create SqliteItemsProvider for {0}", filter.ToString());
            _db = db;
            _db.AddRef();
            Filter = filter;
            Filter.OnFilterChanged += (o, args) =>
            {
                Log.Trace("Filter {0} changed", Filter.ToString());
                _count = -1;
                OnItemsProviderFilterChanged?.Invoke(this, new EventArgs());
            };
        }

        public int FetchCount(bool force)
        {
            using (var _ = Profiler.Measure("FetchCount"))
            {
                if (_count == -1 || force)
                {
                    Log.Trace("Fetch count. Old count {0}. Force {1}", _count, force);
                    using (_.MarkBlockAs("Load"))
                    {
                        using (var conn = _db.GetConnection())
                        {
                            // The later Add calls replace the filter's Offset and Limit. LIMIT -1
                            // gives SQLite no upper bound and a negative offset skips nothing, so
                            // the count covers every matching row, as in select count(*) from
                            // (select * from SearchResults ... limit @Limit offset @Offset).
                            var p = new DynamicParameters((dynamic) Params);
                            p.Add("Offset", -1);
                            p.Add("Limit", -1);
                            var sql = @"select count(*) from ({0})".FormatWith(Sql);
                            _count = (int) conn.Query<Int64>(sql, p).Single();
                            Log.Trace("{1} records for {0}", _count, sql);
                        }
                    }
                }
            }

            return _count;
        }

        /// <summary>
        /// The count is fetched first, from the cache when possible; startIndex 200 with pageSize
        /// 50 returns rows 201 to 250 in the filter's order.
        /// </summary>
        public IList<T> FetchRange(int startIndex, int pageSize, out int overallCount)
        {
            using (var _ = Profiler.Measure("FetchRange"))
            {
                Log.Trace("FetchRange({0}, {1}) with {2}", startIndex, pageSize, Sql);
                
                using (_.MarkBlockAs("FetchCount")) 
                    overallCount = FetchCount(false);

                using (_.MarkBlockAs("Query"))
                {
                    using (var conn = _db.GetConnection())
                    {
                        var p = new DynamicParameters((dynamic) Params);
                        p.Add("Offset", startIndex);
                        p.Add("Limit", pageSize);

                        return conn.Query<T>(Sql, p).ToList(); 
                    }
                }
            }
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
                _db?.Dispose();
                // The filter is disposed together with the provider, so it must not be shared with
                // another provider.
                Filter?.Dispose();
            }
            _disposed = true;
        }

        private string Sql => @"{0} limit @Limit offset @Offset".FormatWith(Filter.ToString());
        private object Params => Filter.Params;
    }
}
