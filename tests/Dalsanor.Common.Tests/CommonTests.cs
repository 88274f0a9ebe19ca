/*
 * Exercises the shared library helpers: the in-memory and two-level caches against a hand-set
 * clock, the countdown latch and cancellation token across a second thread, the profiler's static
 * counters, tree-shaped validation reports, path and string extensions, and registry key
 * operations. Each test builds its own objects except the profiler test, which works on
 * ProfilerManager's static state and so enables and resets it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Dalsanor.Common;
using Dalsanor.Common.Caching;
using Dalsanor.Common.Collections.Generic;
using Dalsanor.Common.IO;
using Dalsanor.Common.Performance;
using Dalsanor.Common.Validation;
using Microsoft.Win32;
using Xunit;
using CancellationToken = Dalsanor.Common.Threading.CancellationToken;
using CountdownLatch = Dalsanor.Common.Threading.CountdownLatch;

public class CommonTests
{
    /// <summary>
    /// Cache expiry follows assigned times instead of real waiting; Now derives from UtcNow, so one
    /// assignment moves both.
    /// </summary>
    private class TestClock : ISystemClock
    {
        public DateTime UtcNow { get; set; }
        public DateTime Now { get { return UtcNow.ToLocalTime(); } }
    }

    [Fact]
    public void Cache_keeps_entries_until_their_ttl_and_evicts_when_full()
    {
        // Capacity 2 with a case-insensitive comparer, so the lookup of "A" below finds "a". The
        // three entries expire at +10 s, +20 s and +30 s from this start time.
        var clock = new TestClock { UtcNow = new DateTime(2020, 1, 1) };
        var cache = new InMemoryCache<string, int>(2, StringComparer.OrdinalIgnoreCase, clock);
        cache.Put("a", 1, TimeSpan.FromSeconds(10));
        cache.Put("b", 2, TimeSpan.FromSeconds(20));
        int value;
        Assert.True(cache.TryGet("A", out value));
        Assert.Equal(1, value);

        cache.Put("c", 3, TimeSpan.FromSeconds(30));   // full: the earliest to expire goes
        Assert.False(cache.TryGet("a", out value));
        Assert.Equal(2, cache.GetCount());

        // At +25 s, "c" (expiry +30 s) is the only entry still live.
        clock.UtcNow = clock.UtcNow.AddSeconds(25);     // "b" expired
        Assert.False(cache.TryGet("b", out value));
        Assert.Equal(new[] { "c" }, cache.GetSnapshot().Keys.ToArray());

        cache.Remove("c");
        Assert.Equal(0, cache.GetCount());
        Assert.Throws<ArgumentException>(() => new InMemoryCache<string, int>(0));
        Assert.Throws<ArgumentNullException>(() => cache.Put(null, 1, TimeSpan.FromSeconds(1)));
    }

    [Fact]
    public void TwoLevelCache_copies_a_level_two_hit_into_level_one()
    {
        // The value is stored only in the second level, so the wrapper's hit must come from there;
        // the later direct read of l1 shows it was copied up.
        var l1 = new InMemoryCache<int, string>(10);
        var l2 = new InMemoryCache<int, string>(10);
        var cache = new TwoLevelCache<int, string>(l1, l2);
        l2.Put(1, "one", TimeSpan.FromMinutes(1));
        string value;
        Assert.True(cache.TryGet(1, out value));
        Assert.Equal("one", value);
        Assert.True(l1.TryGet(1, out value));
        Assert.False(cache.TryGet(2, out value));
        Assert.Throws<ArgumentNullException>(() => new TwoLevelCache<int, string>(l1, null));
    }

    [Fact]
    public void Latch_and_cancellation_token_release_waiters()
    {
        using (var latch = new CountdownLatch(2))
        using (var token = new CancellationToken())
        {
            // Two signals bring the count of 2 to zero before the cancel; the five-second waits
            // make a lost signal fail the test instead of blocking it.
            new Thread(() => { latch.Signal(); latch.Signal(); token.Cancel(); }).Start();
            Assert.True(latch.WaitOne(TimeSpan.FromSeconds(5)));
            Assert.Equal(0, latch.Remains);
            Assert.True(token.WaitHandle.WaitOne(TimeSpan.FromSeconds(5)));
            Assert.True(token.IsCancelled);
        }
    }

    [Fact]
    public void Profiler_snapshot_reports_measured_blocks()
    {
        // Profiler state is static, so it is switched on and cleared here; otherwise other
        // measurements would change the invocation count.
        ProfilerManager.ProfilingEnabled = true;
        ProfilerManager.ResetAll();
        var profiler = ProfilerManager.GetCurrentClassProfiler();
        // The class profiler takes the calling class's full name, which is how its counter is
        // found in the snapshot below.
        Assert.Equal(typeof(CommonTests).FullName, profiler.Name);
        using (var measurement = profiler.Measure("work"))
        {
            // The marked inner block still leaves one invocation on the counter; the 20 ms sleep
            // is checked against 15 ms to allow for timer granularity.
            using (measurement.MarkBlockAs("inner"))
                Thread.Sleep(20);
        }
        var snapshot = ProfilerManager.GetSnapshot();
        var counter = snapshot.Counters.Single(c => c.Name == profiler.Name);
        Assert.Equal(1, counter.InvocationCount);
        Assert.True(counter.MeasuredTime >= TimeSpan.FromMilliseconds(15));
        Assert.True(snapshot.TotalMeasuredTime >= counter.MeasuredTime);
        Assert.Contains("work", snapshot.ToString());
        Assert.Throws<ArgumentException>(() => ProfilerManager.GetProfiler(""));
    }

    private class Settings : IValidatable
    {
        public string Name { get; set; }
        public Settings Child { get; set; }

        /// <summary>
        /// Only a Name over three characters adds an error: "ok" passes, "toolong" fails.
        /// </summary>
        public void Validate(TreeList<string> outErrorList, ReportArgs e)
        {
            outErrorList.NodeName = "Settings " + Name;
            if (Name.Length > 3)
                outErrorList.Add("Name is too long");
        }
    }

    [Fact]
    public void Validation_report_lists_the_failing_members_only()
    {
        var settings = new Settings { Name = "ok", Child = new Settings { Name = "toolong" } };
        // With true the failing Child is reached and the result is false; with false only the
        // valid parent is judged. The report keeps the parent's node as the path leading to the
        // child's error.
        Assert.False(ValidateAndSummary.IsValid(settings, true));
        Assert.True(ValidateAndSummary.IsValid(settings, false));
        Assert.Equal("Settings ok\r\nSettings toolong\r\nName is too long".Replace("\r\n", Environment.NewLine),
            ValidateTextFormatter.GetReport(ValidateAndSummary.Validate(settings, true)));
    }

    [Fact]
    public void Relative_path_and_string_helpers()
    {
        // After the common prefix \a\b the from-path keeps c and d.txt, giving two ..\ steps
        // before d; in the next call only c remains, so one step and nothing after it. Paths with
        // no common start are refused.
        Assert.Equal(@"..\..\d", RelativePathBuilder.RelativePath(@"\a\b\c\d.txt", @"\a\b\d"));
        Assert.Equal(@"..\", RelativePathBuilder.RelativePath(@"\a\b\c", @"\a\b"));
        Assert.Throws<ArgumentException>(() => RelativePathBuilder.RelativePath(@"x\a", @"y\a"));
        Assert.Equal("O''Brien", "O'Brien".SafeSqlLiteral());
        Assert.Equal("a%3A%2Fb%25", "a:/b%".EncodeUriReserved());
        Assert.Equal("1-x", "{0}-{1}".FormatWith(1, "x"));
        Assert.True("ABC".EqualsNoCase("abc"));
        Assert.True("Hello".ContainsNoCase("ELL"));
        Assert.True(((string)null).IsNullOrEmpty());
        Assert.Equal("cba", "abc".Reverse());
    }

    [Fact]
    public void Registry_utilities_create_copy_rename_and_delete_keys_in_the_file_registry()
    {
        // MONO_REGISTRY_PATH is set by the test command; the keys go under HKCU of that folder.
        using (var registry = new RegistryUtilities(System.Net.Dns.GetHostName()))
        {
            Assert.True(registry.IsLocalHost);
            // A fresh GUID in the root name keeps runs from seeing each other's keys; the whole
            // tree is deleted at the end.
            string root = @"HKEY_CURRENT_USER\Software\CommonTests" + Guid.NewGuid().ToString("N");
            registry.CreateRegistryKey(root + @"\src\sub").Dispose();
            using (var key = registry.GetRegistryKey(root + @"\src\sub"))
                key.SetValue("v", "data");
            // The copy carries the sub key and its value; after the rename the old path looks up
            // as null instead of throwing.
            Assert.True(registry.CopyRegistryKey(root + @"\src", root + @"\copy", false));
            registry.RenameSubKey(root + @"\copy", "moved", false).Dispose();
            using (var moved = registry.GetRegistryKey(root + @"\moved\sub"))
                Assert.Equal("data", moved.GetValue("v"));
            Assert.Null(registry.GetRegistryKey(root + @"\copy"));
            registry.DeleteRegistryKey(root);
            Assert.Null(registry.GetRegistryKey(root));

            var error = Assert.Throws<ERegistryUtilitiesWarning>(() => registry.GetRegistryKey(@"HKLMX\Software"));
            Assert.Equal("GetRegistryHiveByName: HKLMX (Unknown hive name)", error.Message);
        }
    }
}
