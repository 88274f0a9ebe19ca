/*
 * Owns one SQLite search-result file, writing rows into it and handing out paged providers that
 * read from it. AddSearchResults stores each batch in a single transaction, fills the Paths and
 * UncPaths side tables with the paths it sees, and resolves user SIDs into a shared cache.
 * GetValues, GetDates and GetUsers build filters that the providers turn into limit/offset
 * queries, and GetSearchResults does the same with a caller-supplied filter. An optional Limit
 * caps how many events are stored in total; Clear empties all three tables and resets that count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Configuration.Management.Database.Accounts;
using Configuration.Management.Database.Data;
using Configuration.Management.Database.Utils;
using Dapper;
using NLog;
using Dalsanor.Common;
using Dalsanor.Common.Caching;
using Dalsanor.Common.Performance;

namespace Configuration.Management.Database.SearchResult
{
    public class SearchResults : SqliteDatabase
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly Profiler Profiler = ProfilerManager.GetCurrentClassProfiler();
        /// <summary>
        /// Number of events committed so far, compared against Limit; it changes only after a
        /// successful commit and is reset by Clear.
        /// </summary>
        private int _eventCount;
        /// <summary>
        /// Set once the base class reports that it disposed; after that, the methods that check
        /// this flag return empty providers or do nothing.
        /// </summary>
        private bool _disposed;

        public struct UserDetails
        {
            public string AccountName;
            public string Sid;
        }

        /// <summary>
        /// The schema resource name is derived from the SearchResult namespace, giving
        /// "Configuration.Management.Database.SearchResult.schema.sql.txt".
        /// </summary>
        public SearchResults(string filePath) : base(filePath, (typeof(SearchResult).Namespace + ".schema.sql.txt"))
        {
            // A connection is opened and closed once here, so whatever GetConnection does on first
            // use happens at construction rather than at the first query.
            using (var conn = GetConnection())
            {
            }
            _eventCount = 0;
        }

        /// <summary>
        /// Maps the raw user value of a result to its resolved account details; its size comes from
        /// the Search.UsersCacheSize setting, 1000000 entries by default, and each entry is kept
        /// for one day.
        /// </summary>
        public InMemoryCache<string, UserDetails> Users { get; } = new InMemoryCache<string, UserDetails>(
                maxSize: Config.Get("Search.UsersCacheSize", 1000000u));
        /// <summary>
        /// Zero or a negative value means the number of stored events is not capped.
        /// </summary>
        public int Limit { get; set; }

        /// <summary>
        /// Path and UncPath are read from their side tables, which are filled only through insert
        /// or ignore; any other field is selected from SearchResults in ascending order. The field
        /// name becomes part of the SQL text, so it must be a column name.
        /// </summary>
        public IItemsProvider<string> GetValues(string field)
        {
            if (field == "Path")
            {
                var filter = new PropertyFilter("Paths", field)
                {
                    Distinct = false
                };
                return new SqliteItemsProvider<string>(this, filter);
            }
            else if (field == "UncPath")
            {
                var filter = new PropertyFilter("UncPaths", field)
                {
                    Distinct = false
                };
                return new SqliteItemsProvider<string>(this, filter);
            }
            else
            {
                // only show distinct because the large number of duplicates, specifically 
                // when grouping by user, makes unusable filters.
                var filter = new PropertyFilter(field);
                filter.SetSortOrder(field, ListSortDirection.Ascending);
                return new SqliteItemsProvider<string>(this, filter);
            }
        }
        
        public IItemsProvider<User> GetUsers()
        {
            if (_disposed)
                return new EmptyItemsProvider<User>();
            var filter = new UserFilter(this);
            return new UsersItemsProvider(this, filter);
        }

        /// <summary>
        /// Lists every row's value, duplicates included, in ascending order.
        /// </summary>
        public IItemsProvider<DateTime> GetDates(string field)
        {
            var filter = new PropertyFilter(field) {Distinct = false};
            filter.SetSortOrder(field, ListSortDirection.Ascending);
            return new SqliteItemsProvider<DateTime>(this, filter);
        }

        /// <summary>
        /// SqliteItemsProvider takes its own reference on this database and disposes the filter
        /// when the provider itself is disposed.
        /// </summary>
        public IItemsProvider<SearchResult> GetSearchResults(SearchResultFilters filters)
        {
            if (_disposed)
                return new EmptyItemsProvider<SearchResult>();
            return new SqliteItemsProvider<SearchResult>(this, filters);
        }

        /// <summary>
        /// Stores at most Limit minus the events already stored. With Limit 100 and 95 stored, a
        /// batch of 10 inserts 5 rows, the count becomes 100, and later calls return at once. Any
        /// failure rolls back the whole batch and is only logged, so the caller sees no exception
        /// and the count stays unchanged.
        /// </summary>
        public void AddSearchResults(Agent agent, List<SearchResult> results)
        {
            if (_disposed)
                return;
            if (Limit > 0 && Limit == _eventCount)
                return;
            using (var _ = Profiler.Measure("AddSearchResults"))
            {
                using (var conn = GetConnection(false))
                {
                    var insertSql =
                    @"insert into SearchResults (Line,AgentName,AgentId,Timestamp,Host,Operation,User,ObjectType,Path,NewPath,UncPath,UncNewPath,ClientIp,IOType,ShareName,Protocol,ProtocolVersion) 
                                         values (@Line,@AgentName,@AgentId,@Timestamp,@Host,@Operation,@UserName,@ObjectType,@Path,@NewPath,@UncPath,@UncNewPath,@ClientIp,@IOType,@ShareName,@Protocol,@ProtocolVersion)";
                    // The three commands are prepared once and reused for every row; only their
                    // parameter values change from row to row.
                    var insertCmd = new SQLiteCommand(insertSql, conn);
                    // Parameters are set by index in the loop, so the order of these Add calls
                    // must match indices 0 to 16 used there.
                    insertCmd.Parameters.Add(new SQLiteParameter("@Line", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@AgentName", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@AgentId", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@Timestamp", DbType.DateTime));
                    insertCmd.Parameters.Add(new SQLiteParameter("@Host", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@Operation", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@UserName", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@ObjectType", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@Path", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@NewPath", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@UncPath", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@UncNewPath", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@ClientIp", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@IOType", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@ShareName", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@Protocol", DbType.String));
                    insertCmd.Parameters.Add(new SQLiteParameter("@ProtocolVersion", DbType.String));
                    insertCmd.Prepare();

                    // insert or ignore skips a row that would violate a constraint on Paths, so a
                    // repeated path does not abort the batch.
                    var insertPath = new SQLiteCommand("insert or ignore into Paths (Path) values (@Path)", conn);
                    insertPath.Parameters.Add(new SQLiteParameter("@Path", DbType.String));
                    insertPath.Prepare();

                    var insertUncPath = new SQLiteCommand("insert or ignore into UncPaths (UncPath) values (@UncPath)", conn);
                    insertUncPath.Parameters.Add(new SQLiteParameter("@UncPath", DbType.String));
                    insertUncPath.Prepare();

                    using (SQLiteTransaction transaction = conn.BeginTransaction())
                    {
                        try
                        {
                            // Counting in a local keeps _eventCount unchanged when the transaction
                            // is rolled back.
                            int localEventCount = _eventCount;
                            foreach (var result in results)
                            {
                                insertCmd.Parameters[0].Value = result.Line;
                                insertCmd.Parameters[1].Value = result.AgentName;
                                insertCmd.Parameters[2].Value = result.AgentId;
                                // Converted to UTC before storing; ToUniversalTime treats a value
                                // of Unspecified kind as local time.
                                insertCmd.Parameters[3].Value = result.Timestamp.ToUniversalTime();
                                insertCmd.Parameters[4].Value = result.Host;
                                insertCmd.Parameters[5].Value = result.Operation;
                                insertCmd.Parameters[6].Value = result.User;
                                insertCmd.Parameters[7].Value = result.ObjectType;
                                insertCmd.Parameters[8].Value = result.Path;
                                insertCmd.Parameters[9].Value = result.NewPath;
                                insertCmd.Parameters[10].Value = result.UncPath;
                                insertCmd.Parameters[11].Value = result.UncNewPath;
                                insertCmd.Parameters[12].Value = result.ClientIp;
                                insertCmd.Parameters[13].Value = result.IOType;
                                insertCmd.Parameters[14].Value = result.ShareName;
                                insertCmd.Parameters[15].Value = result.Protocol;
                                insertCmd.Parameters[16].Value = result.ProtocolVersion;
                                insertCmd.ExecuteNonQuery();

                                // now add the path
                                insertPath.Parameters[0].Value = result.Path;
                                // The path is written even when it is null or empty, unlike
                                // UncPath below.
                                insertPath.ExecuteNonQuery();

                                // and unc path
                                if (!string.IsNullOrEmpty(result.UncPath))
                                {
                                    insertUncPath.Parameters[0].Value = result.UncPath;
                                    insertUncPath.ExecuteNonQuery();
                                }

                                // we didn't have that user cached. Correct that.
                                UserDetails details;
                                // Only a cache miss starts account resolution; a hit keeps the
                                // cached entry, even one with an empty name and SID, until it
                                // expires.
                                if (!Users.TryGet(result.User, out details))
                                {
                                    details = new UserDetails
                                    {
                                        AccountName = string.Empty,
                                        Sid = string.Empty
                                    };
                                    // A user value that is not a valid SID is cached with an empty
                                    // name and SID.
                                    if (FilteredAccount.IsSidValid(result.User))
                                    {
                                        var account = new FilteredAccount(agent, result.User); 
                                        if (account.IsNameResolved)
                                        {
                                            details.AccountName = account.Name;
                                            details.Sid = account.SID.ToString();
                                        }
                                        else
                                            // if we don't know the name we need to keep checking until it changes.
                                            account.PropertyChanged += (o, e) =>
                                            {
                                                // The handler captures this result's user key and
                                                // overwrites the cached entry each time the account
                                                // raises PropertyChanged, as long as this database
                                                // is not disposed.
                                                if (!_disposed)
                                                    Users.Put(result.User, new UserDetails {AccountName = account.Name, Sid = account.SID.ToString()}, TimeSpan.FromDays(1));
                                            };
                                    }
                                    // may have been updated by the previous account.PropertyChanged call.
                                    Users.Put(result.User, details, TimeSpan.FromDays(1));
                                }

                                // When the loop stops at the limit, the remaining rows of the
                                // batch are dropped, not kept for later.
                                localEventCount++;
                                // support for counting over event limit for paged collections
                                if (Limit > 0 && Limit == localEventCount)
                                    break;
                            }

                            using (_.MarkBlockAs("Commit"))
                            {
                                transaction.Commit();
                            }
                            _eventCount = localEventCount;
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            Log.ErrorException("AddSearchResults failed.", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties all three tables in one batch of statements and resets the event count, so Limit
        /// applies again from zero.
        /// </summary>
        public void Clear()
        {
            if (_disposed)
                return;
            using (var conn = GetConnection(false))
                conn.Execute(@"delete from SearchResults; delete from Paths; delete from UncPaths");
            _eventCount = 0;
        }

        /// <summary>
        /// Marks this instance disposed only when the base class reports that it disposed, and
        /// passes the base result back either way.
        /// </summary>
        protected override bool Dispose(bool disposing)
        {
            if (base.Dispose(disposing))
            {
                if (_disposed)
                    return true;
                _disposed = true;
                return true;
            }
            return false;
        }
    }
}
