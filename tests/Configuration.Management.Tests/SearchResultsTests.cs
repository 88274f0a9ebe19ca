/*
 * Exercises the SQLite search-result store directly. xUnit builds a new instance per test, so each
 * test gets its own temporary folder and SearchResults file, which Dispose closes and deletes.
 * AddSample inserts five events at known offsets from T0. Each test then reads them through item
 * providers: paging and sorting, include, exclude, LIKE and range filters, distinct value lists,
 * the row limit, and DateTimeRangeProvider's time buckets.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Configuration.Management;
using Configuration.Management.Database.Data;
using Configuration.Management.Database.SearchResult;
using Xunit;

namespace Configuration.Management.Tests
{
    /// <summary>
    /// The SQLite store of search results and the filters, value lists and date buckets read from it.
    /// </summary>
    public class SearchResultsTests : IDisposable
    {
        /// <summary>
        /// Every sample timestamp is an offset from this UTC instant.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 3, 10, 8, 15, 0, DateTimeKind.Utc);
        /// <summary>
        /// A fresh GUID per instance keeps tests from sharing a database file.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cm-search-" + Guid.NewGuid().ToString("N"));
        private readonly SearchResults _db;
        private readonly Agent _agent = new Agent("AGENT0", "localhost", null);

        public SearchResultsTests()
        {
            _db = new SearchResults(Path.Combine(_dir, "p.fmSearchResult"));
        }

        public void Dispose()
        {
            _db.Dispose();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Line joins host and path with a tab; unc stays null unless given, which shows in the
        /// UncPath value list.
        /// </summary>
        private static SearchResult Event(string host, string user, DateTime time, string path, string unc = null)
        {
            return new SearchResult
            {
                Line = host + "\t" + path, AgentName = "localhost", AgentId = "AGENT0", Host = host, User = user,
                Timestamp = time, Operation = "Read", ObjectType = "File", Path = path, UncPath = unc
            };
        }

        /// <summary>
        /// This adds three fs1 rows at T0, +10 min and +2 h, and two fs2 rows at +3 h and +4 h; one
        /// path holds % and _ for the LIKE test, and one user is a SID string.
        /// </summary>
        private void AddSample()
        {
            _db.AddSearchResults(_agent, new List<SearchResult>
            {
                Event("fs1", "alice", T0, @"C:\docs\a.txt", @"\\fs1\docs\a.txt"),
                Event("fs1", "bob", T0.AddMinutes(10), @"C:\docs\b.txt", @"\\fs1\docs\b.txt"),
                Event("fs1", "alice", T0.AddHours(2), @"C:\docs\a.txt", @"\\fs1\docs\a.txt"),
                Event("fs2", "carol", T0.AddHours(3), @"D:\data\100%_c.txt"),
                Event("fs2", "S-1-5-18", T0.AddHours(4), @"D:\data\d.txt"),
            });
        }

        /// <summary>
        /// A count of 1000 exceeds every row count here, so one fetch returns everything.
        /// </summary>
        private static List<T> All<T>(IItemsProvider<T> provider)
        {
            int count;
            return provider.FetchRange(0, 1000, out count).ToList();
        }

        [Fact]
        public void StoredEventsAreReadBackNewestFirstInPages()
        {
            AddSample();
            using (var provider = _db.GetSearchResults(new SearchResultFilters(_db)))
            {
                Assert.Equal(5, provider.FetchCount(false));
                int overall;
                // Newest first, the order is +4 h, +3 h, +2 h, +10 min, T0; start index 1 with
                // count 2 gives the +3 h and +2 h rows.
                var page = provider.FetchRange(1, 2, out overall);
                Assert.Equal(5, overall);
                Assert.Equal(new[] { "carol", "alice" }, page.Select(r => r.User));
                // The stored timestamp is marked UTC before being compared with the UTC T0.
                Assert.Equal(T0.AddHours(3), DateTime.SpecifyKind(page[0].Timestamp, DateTimeKind.Utc));
                Assert.Equal(@"\\fs1\docs\a.txt", page[1].UncPath);

                provider.Filter.SetSortOrder("User", ListSortDirection.Ascending);
                // The SID sorts first because uppercase "S" comes before lowercase letters.
                Assert.Equal(new[] { "S-1-5-18", "alice", "alice", "bob", "carol" }, All(provider).Select(r => r.User));
            }
        }

        [Fact]
        public void FiltersIncludeExcludeLikeAndDateRanges()
        {
            AddSample();
            using (var provider = _db.GetSearchResults(new SearchResultFilters(_db)))
            {
                var filter = provider.Filter;
                // The second argument is an include set and the third an exclude set; null clears
                // them. Keeping fs1 leaves 3 rows.
                filter.FilterBy("Host", new HashSet<string> { "fs1" }, null);
                Assert.Equal(3, provider.FetchCount(false));

                filter.FilterBy("Host", null, null);
                // Excluding two users leaves the +4 h and +10 min rows, newest first.
                filter.FilterBy("User", null, new HashSet<string> { "alice", "carol" });
                Assert.Equal(new[] { "S-1-5-18", "bob" }, All(provider).Select(r => r.User));

                // LIKE text is a plain substring: % and _ match themselves.
                filter.FilterBy("User", null, null);
                filter.SetLike("Path", "0%_");
                Assert.Equal(new[] { @"D:\data\100%_c.txt" }, All(provider).Select(r => r.Path));
                // "DOCS" still matches the three lowercase docs paths, so LIKE ignores case.
                filter.SetLike("Path", "DOCS");
                Assert.Equal(3, provider.FetchCount(false));
                Assert.Equal("DOCS", filter.GetLike("Path"));

                // Ranges include their start and exclude their end; several ranges are alternatives.
                filter.SetLike("Path", null);
                // The range [T0, T0+10 min) keeps the T0 row but not the +10 min one, and [+3 h,
                // +5 h) keeps both fs2 rows; newest first, that gives fs2, fs2, fs1.
                filter.Between("Timestamp", new HashSet<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(T0.ToString("o"), T0.AddMinutes(10).ToString("o")),
                    new KeyValuePair<string, string>(T0.AddHours(3).ToString("o"), T0.AddHours(5).ToString("o")),
                });
                Assert.Equal(new[] { "fs2", "fs2", "fs1" }, All(provider).Select(r => r.Host));
            }
        }

        [Fact]
        public void ValueListsAndUsers()
        {
            AddSample();
            Assert.Equal(new[] { "fs1", "fs2" }, All(_db.GetValues("Host")));
            // The five rows hold a.txt twice, leaving 4 distinct paths.
            Assert.Equal(4, All(_db.GetValues("Path")).Count);
            // Only the fs1 rows carry a UNC path, and null is not listed, leaving two distinct
            // values.
            Assert.Equal(new[] { @"\\fs1\docs\a.txt", @"\\fs1\docs\b.txt" }, All(_db.GetValues("UncPath")).OrderBy(p => p));

            var users = _db.GetUsers();
            Assert.Equal(4, users.FetchCount(false));
            // Ordinal ordering is used so the SID sorts before the lowercase names, as in the
            // store's own order.
            Assert.Equal(new[] { "S-1-5-18", "alice", "bob", "carol" }, All(users).Select(u => u.UserName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void LimitDropsEventsPastIt()
        {
            // With the limit set first, only 3 of the 10 offered rows are kept.
            _db.Limit = 3;
            AddSample();
            AddSample();
            Assert.Equal(3, _db.GetSearchResults(new SearchResultFilters(_db)).FetchCount(true));

            // Clear empties both the results and the value lists.
            _db.Clear();
            Assert.Equal(0, _db.GetSearchResults(new SearchResultFilters(_db)).FetchCount(true));
            Assert.Empty(All(_db.GetValues("Path")));
        }

        [Fact]
        public void DatesAreBucketedByTheSpanTheyCover()
        {
            // 4 hours: hour buckets from 08:00 to 12:59.
            AddSample();
            using (var buckets = new DateTimeRangeProvider(_db.GetDates("Timestamp"), "Timestamp"))
            {
                // The samples span 08:15 to 12:15, giving hour buckets for 08 through 12, which is
                // 5.
                Assert.Equal(5, buckets.FetchCount(false));
                var hours = All(buckets);
                Assert.Equal(new DateTime(2024, 3, 10, 8, 0, 0), hours[0].From);
                // Each bucket's To is the exclusive end of its hour, so the 12:00 bucket ends at
                // 13:00.
                Assert.Equal(new DateTime(2024, 3, 10, 13, 0, 0), hours[4].To);

                // Bucket titles are filtered by the field's LIKE text.
                buckets.Filter.SetLike("Timestamp", hours[2].Title);
                Assert.Equal(new[] { hours[2].From }, All(buckets).Select(b => b.From));
                // A later page of filtered buckets starts after the filtered buckets before it.
                buckets.Filter.SetLike("Timestamp", "1");
                int count;
                Assert.Equal(hours.Where(h => h.Title.Contains("1")).Skip(1).Select(h => h.From), buckets.FetchRange(1, 10, out count).Select(b => b.From));
                buckets.Filter.SetLike("Timestamp", null);

                // A paged collection keeps the full count after loading a page.
                var collection = new VirtualizingCollection<DateTimeRange>(buckets, 2, 10000);
                Assert.Equal(5, collection.Count);
                Assert.Equal(hours[1].From, collection[1].Data.From);
                Assert.Equal(5, collection.Count);

                // Three days: day buckets; five months: month buckets; over a year: year buckets
                // (a forced count sees the new rows).
                _db.AddSearchResults(_agent, new List<SearchResult> { Event("fs3", "dave", T0.AddDays(2), @"E:\x") });
                Assert.Equal(3, buckets.FetchCount(true));
                // A row four months later gives five month buckets, the last starting on the first
                // of that month.
                _db.AddSearchResults(_agent, new List<SearchResult> { Event("fs3", "dave", T0.AddMonths(4), @"E:\x") });
                Assert.Equal(5, buckets.FetchCount(true));
                Assert.Equal(new DateTime(2024, 7, 1), All(buckets).Last().From);
                // A row two years later switches the buckets to years, one per calendar year.
                _db.AddSearchResults(_agent, new List<SearchResult> { Event("fs3", "dave", T0.AddYears(2), @"E:\x") });
                buckets.FetchCount(true);
                Assert.Equal(new[] { "2024", "2025", "2026" }, All(buckets).Select(b => b.Title));
            }
        }
    }
}
