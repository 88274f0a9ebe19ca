/*
 * Drives the native host API, Agents.ini management and remote search against one real agent
 * process that the shared AgentFixture starts once for the whole class. All tests see the same INI
 * and Agents.ini, so changes persist between them; after the first test, for example, UNITY1 is
 * disabled. GetHosts follows the native calling pattern: it passes an unmanaged slot, reads the
 * host set through Marshal, copies its strings into _hostsText, and destroys the set. The search
 * test streams results into a SQLite result file and polls it, because found lines arrive after
 * the state change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Configuration.Management.Database.SearchResult;
using Configuration.Management.NativeApi;
using Configuration.Model;
using MonitorService.Model;
using Xunit;

namespace Configuration.Management.Tests
{
    /// <summary>
    /// NativeBinding, AgentManager and Searcher against a running ConfigurationAgent.
    /// </summary>
    public class AgentTests : IClassFixture<AgentFixture>
    {
        /// <summary>
        /// This is the single fixture instance shared by every test in the class.
        /// </summary>
        private readonly AgentFixture _agent;

        public AgentTests(AgentFixture agent)
        {
            _agent = agent;
        }

        /// <summary>
        /// Calls GetMonitoredHosts64 as a native caller does and copies the hosts out of the set,
        /// which is then destroyed.
        /// </summary>
        private int GetHosts(string hostName, out List<KeyValuePair<ActivityMonitorHost, ActivityMonitorHostConfig>> hosts)
        {
            hosts = new List<KeyValuePair<ActivityMonitorHost, ActivityMonitorHostConfig>>();
            // The slot is eight bytes so it can hold a 64-bit pointer; GetMonitoredHosts64 stores
            // the set's address in it.
            IntPtr slot = Marshal.AllocHGlobal(8);   // the 8-byte slot GetMonitoredHosts writes
            try
            {
                int r = _agent.Binding.GetMonitoredHosts64(hostName, (ulong) slot.ToInt64());
                // On a nonzero code, nothing was allocated by the agent side, so there is no set
                // to read or destroy and hosts stays empty.
                if (r != 0)
                    return r;
                IntPtr pSet = Marshal.ReadIntPtr(slot);
                var set = (ActivityMonitorHostSet) Marshal.PtrToStructure(pSet, typeof(ActivityMonitorHostSet));
                for (int i = 0; i < set.count; i++)
                {
                    // set.hosts is an array of host pointers; entry i sits at byte offset i *
                    // IntPtr.Size, so i = 1 reads offset 8 on a 64-bit process.
                    var host = (ActivityMonitorHost) Marshal.PtrToStructure(Marshal.ReadIntPtr(set.hosts, i * IntPtr.Size), typeof(ActivityMonitorHost));
                    hosts.Add(new KeyValuePair<ActivityMonitorHost, ActivityMonitorHostConfig>(host,
                        (ActivityMonitorHostConfig) Marshal.PtrToStructure(host.config, typeof(ActivityMonitorHostConfig))));
                }
                // The strings are read before the set is freed.
                _hostsText = hosts.ToDictionary(h => Name(h.Key), h => { var c = h.Value; return ActivityMonitorHostConfig.GetComment(ref c) + "|" + string.Join(",", ActivityMonitorHostConfig.GetPathsExclusion(ref c)); });
                // The set is destroyed only after the comments and excluded paths have been copied
                // into managed strings.
                _agent.Binding.DestroyMonitoredHosts64((ulong) pSet.ToInt64());
                return r;
            }
            finally
            {
                // The slot is freed on every path, including early returns and exceptions.
                Marshal.FreeHGlobal(slot);
            }
        }

        /// <summary>
        /// Each successful GetHosts replaces this map; its key is the host name and its value is
        /// "comment|path,path".
        /// </summary>
        private Dictionary<string, string> _hostsText;

        /// <summary>
        /// hostName is a fixed byte buffer padded with NULs, so the padding is trimmed after UTF-8
        /// decoding.
        /// </summary>
        private static string Name(ActivityMonitorHost host) => Encoding.UTF8.GetString(host.hostName).TrimEnd('\0');

        [Fact]
        public void NativeBindingReadsAndChangesTheAgentsHosts()
        {
            List<KeyValuePair<ActivityMonitorHost, ActivityMonitorHostConfig>> hosts;
            // An empty host name asks for every host, which gives the two devices from the fixture
            // INI.
            Assert.Equal(0, GetHosts("", out hosts));
            Assert.Equal(new[] { "unity1.example", "unity2.example" }, hosts.Select(h => Name(h.Key)).OrderBy(n => n));
            var unity = hosts.Single(h => Name(h.Key) == "unity1.example");
            Assert.Equal(ActivityMonitorPlatform.ActivityMonitorPlatform_EmcUnity, unity.Key.platform);
            Assert.Equal(HostMonitorState.HostMonitorState_Enabled, unity.Value.state);
            // The COMMENT and EXCPATH keys of [UNITY1] in the fixture INI yield "first" and the
            // single excluded path "C:\tmp".
            Assert.Equal(@"first|C:\tmp", _hostsText["unity1.example"]);

            // Host names match ignoring case; an unknown one is HOST_NOT_FOUND (3).
            Assert.Equal(0, GetHosts("UNITY1.example", out hosts));
            Assert.Single(hosts);
            Assert.Equal(3, GetHosts("nohost.example", out hosts));

            // Disabled, reads only, a new comment and no excluded paths: the agent's INI changes.
            var config = new ActivityMonitorHostConfig { state = HostMonitorState.HostMonitorState_Disabled, operationsMask = 0x1 };
            ActivityMonitorHostConfig.SetComment(ref config, "changed");
            // The unmanaged copy is the form a native caller passes; fresh memory holds no old
            // structure, hence fDeleteOld false at 312.
            IntPtr pConfig = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ActivityMonitorHostConfig)));
            try
            {
                Marshal.StructureToPtr(config, pConfig, false);
                Assert.Equal(0, _agent.Binding.SetMonitoredHost64("unity1.example", (ulong) pConfig.ToInt64()));
                Assert.Equal(3, _agent.Binding.SetMonitoredHost64("nohost.example", (ulong) pConfig.ToInt64()));
            }
            finally
            {
                Marshal.FreeHGlobal(pConfig);
                ActivityMonitorHostConfig.Clear(ref config);
            }

            var ini = File.ReadAllText(_agent.IniPath);
            // Disabling a host renames its section with DisabledPrefix instead of deleting it.
            Assert.Contains("[" + StorageDeviceTypes.DisabledPrefix + "UNITY1]", ini);
            Assert.DoesNotContain("[UNITY1]", ini);
            Assert.Contains("COMMENT=changed", ini);
            Assert.Equal(0, GetHosts("unity1.example", out hosts));
            Assert.Equal(HostMonitorState.HostMonitorState_Disabled, hosts[0].Value.state);
            Assert.Equal(0x1u, hosts[0].Value.operationsMask);
            // Nothing follows the "|" because the new config lists no excluded paths.
            Assert.Equal("changed|", _hostsText["unity1.example"]);
        }

        [Fact]
        public void AgentManagerKeepsOneSectionPerAgent()
        {
            var manager = new AgentManager(true);
            // The entry for localhost was written when the fixture constructed NativeBinding.
            Assert.Contains("HOST=localhost", _agent.AgentsIni);
            Assert.Equal(new[] { "localhost" }, manager.Agents.Select(a => a.Host));

            // The lowest free AGENTn is taken; the password is not stored as given.
            var added = manager.Add(" fs9.example ", new Credentials(@"DOM\user", "secret"));
            // The host was given with surrounding spaces, but the lookup at 346 finds it as
            // "fs9.example", so it is stored trimmed.
            Assert.Equal("AGENT1", added.Id);
            Assert.Contains("[AGENT1]", _agent.AgentsIni);
            Assert.Contains(@"USERNAME=DOM\user", _agent.AgentsIni);
            Assert.DoesNotContain("secret", _agent.AgentsIni);
            // A host differing only in case counts as a duplicate.
            Assert.Throws<ArgumentException>(() => manager.Add("FS9.example", null));
            // A fresh manager reads Agents.ini back, so the stored form of the password decodes to
            // the original.
            Assert.Equal("secret", new AgentManager(true).Agents.Single(a => a.Host == "fs9.example").Credentials.Password);

            manager.Remove("fs9.example");
            Assert.DoesNotContain("fs9.example", _agent.AgentsIni);
            Assert.Throws<ArgumentException>(() => manager.Remove("fs9.example"));
            // Removing fs9.example frees AGENT1 again, so the next add reuses it.
            Assert.Equal("AGENT1", manager.Add("fs10.example", null).Id);
            manager.Remove("fs10.example");
        }

        [Fact]
        public void SearchStoresTheAgentsMatchingLines()
        {
            var project = Path.Combine(_agent.Root, "search.proj");
            using (var db = SearchResultsManager.CreateSearchResult(project))
            using (var searcher = new Searcher(db) { Collect = true })
            using (var done = new ManualResetEvent(false))
            {
                // The handler sets the event at the first state that is not InProgress, whether
                // success or failure.
                searcher.StateChanged += (s, e) => { if (searcher.State != OperationState.InProgress) done.Set(); };
                // The regex \\docs\\ matches a literal "\docs\" in the path, so two of the
                // fixture's three log lines match: a.txt and c.txt, but not data\b.txt.
                searcher.Start(new List<Agent> { new Agent("AGENT0", "localhost", null) }, new SearchRequest
                {
                    TimeFromUtc = DateTime.MinValue, TimeToUtc = DateTime.MaxValue, PathPattern = @"\\docs\\",
                    Operations = FileOperation.All, IOTypeSet = IOType.LocalIO | IOType.RemotePeerIO | IOType.RemoteIntraActionIO
                });
                Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)));
                Assert.Equal(OperationState.Idle, searcher.State);
                // The found lines come on callbacks of their own.
                var provider = db.GetSearchResults(new SearchResultFilters(db));
                // This polls up to 100 × 100 ms = 10 s for both rows; passing true forces a fresh
                // count.
                for (int i = 0; i < 100 && provider.FetchCount(true) < 2; i++)
                    Thread.Sleep(100);
                int count;
                var rows = provider.FetchRange(0, 10, out count);
                // Rows come back newest first: the c.txt line (10:20:00) before the a.txt line
                // (10:15:00).
                Assert.Equal(new[] { @"C:\docs\c.txt", @"C:\docs\a.txt" }, rows.Select(r => r.Path));
                Assert.Equal(new[] { "bob", "alice" }, rows.Select(r => r.User));
                Assert.Equal(new[] { "Update", "Read" }, rows.Select(r => r.Operation));
                Assert.Equal(new DateTime(2024, 12, 10, 10, 20, 0), rows[0].Timestamp);
                // The result file lands under %ALLUSERSPROFILE%, not beside search.proj.
                Assert.Equal(Environment.ExpandEnvironmentVariables(@"%ALLUSERSPROFILE%\IBM\Selnetec\ActivityMonitor\Search\search.fmSearchResult"), db.FilePath);
                provider.Dispose();
            }
            // Deleting through the manager removes the project's result file, which lives outside
            // the run folder.
            SearchResultsManager.DeleteSearchResult(project);
        }
    }
}
