/*
 * Each test opens its own channel with the fixture's Connect and closes it in finally through
 * AgentFixture.Close, so a failing assert does not leave a session open on the shared agent. The
 * tests read status and the INI file, change INI sections through the service and check the file
 * on disk, set the trace level, resolve accounts, check a local administrator's password, and
 * watch zips being archived and expired. Counter and archive checks poll with WaitUntil, since
 * those results appear through the agent's own work and not through a call.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using Configuration.Model;
using Microsoft.Win32;
using MonitorService.Model;
using Xunit;

namespace ConfigurationAgent.Tests
{
    /// <summary>
    /// The operations of IAgentService, called over net.tcp on 127.0.0.1 on the agent the fixture
    /// started through its App.
    /// </summary>
    [Collection("agent")]
    public class AgentServiceTests
    {
        private readonly AgentFixture _fixture;

        public AgentServiceTests(AgentFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Status_and_ini_file_come_from_the_running_agent_with_the_log_counters()
        {
            var agent = _fixture.Connect();
            try
            {
                var ini = agent.GetIniFile();
                // The path must be the one the fixture wrote, and the Hash must equal the status's
                // IniFileHash, which ties both answers to the same file.
                Assert.Equal(_fixture.IniPath, ini.Path);
                Assert.Contains("UNITY1", ini.Content.GetSectionNames());

                // Counters may not be filled yet, so besides this read, GetStatus is polled again
                // below until UNITY1 shows four files.
                var status = agent.GetStatus();
                Assert.Equal(Environment.MachineName, status.HostName);
                Assert.Equal(ini.Hash, status.IniFileHash);
                // No product version in the registry: the model assembly's.
                Assert.Equal(typeof(ActivityEvent).Assembly.GetName().Version, status.AgentVersion);
                // Enough free space, a reachable archive, Unity devices only.
                Assert.Empty(status.Warnings);

                // LogStatistics counts the four TSV files of UNITY1.
                AgentFixture.WaitUntil(() => agent.GetStatus().Counters.Any(c => c.DeviceName == "UNITY1" && c.FilesCount == 4));
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }

        [Fact]
        public void Merge_rename_and_remove_change_the_ini_file_on_disk()
        {
            var agent = _fixture.Connect();
            try
            {
                // The agent runs in this process, so the variable set here is the one that
                // %AGENT_TESTS_FOLDER% expands to in the merged value.
                Environment.SetEnvironmentVariable("AGENT_TESTS_FOLDER", "/srv/agent-tests");
                var merge = new MemoryIniFile();
                merge.SetValue("CUSTOM_SETTINGS", "FOLDER", "%AGENT_TESTS_FOLDER%/x");
                var result = agent.MergeFile(merge);
                Assert.Contains("CUSTOM_SETTINGS", result.Content.GetSectionNames());
                // IniText reads the file itself rather than the service's answer, so each check
                // sees what reached the disk.
                Assert.Contains("FOLDER=/srv/agent-tests/x", IniText());

                agent.RenameSection("CUSTOM_SETTINGS", "CUSTOM_RENAMED");
                Assert.Contains("[CUSTOM_RENAMED]", IniText());
                Assert.DoesNotContain("[CUSTOM_SETTINGS]", IniText());

                result = agent.RemoveSection("CUSTOM_RENAMED");
                Assert.DoesNotContain("[CUSTOM_RENAMED]", IniText());
                // The hash returned by RemoveSection must match the one GetStatus reports, so the
                // status follows each change of the file.
                Assert.Equal(result.Hash, agent.GetStatus().IniFileHash);
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }

        private string IniText()
        {
            // The INI may be UTF-16 LE with a BOM (FF FE) or UTF-8. With a BOM, the two BOM bytes
            // are skipped before decoding.
            var bytes = File.ReadAllBytes(_fixture.IniPath);
            return bytes.Length > 1 && bytes[0] == 0xFF && bytes[1] == 0xFE
                ? Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2)
                : Encoding.UTF8.GetString(bytes);
        }

        [Fact]
        public void Trace_level_is_kept_in_the_registry()
        {
            var agent = _fixture.Connect();
            try
            {
                // Setting two different levels in turn shows that GetStatus follows each change
                // rather than a default that happens to match.
                agent.SetTraceLevel(ServiceTraceLevel.Debug);
                Assert.Equal(ServiceTraceLevel.Debug, agent.GetStatus().TraceLevel);
                agent.SetTraceLevel(ServiceTraceLevel.Trace);
                Assert.Equal(ServiceTraceLevel.Trace, agent.GetStatus().TraceLevel);
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }

        [Fact]
        public void Accounts_resolve_from_name_to_sid_and_back()
        {
            var agent = _fixture.Connect();
            try
            {
                var group = agent.ResolveAccount(@"BUILTIN\Administrators");
                Assert.True(group.Successful);
                // On success, Message holds the SID of the resolved account.
                Assert.Equal("S-1-5-32-544", group.Message);
                Assert.True(group.IsGroup);

                var user = agent.ResolveAccount("root");
                Assert.True(user.Successful, user.Message);
                Assert.False(user.IsGroup);
                // Resolving the user's SID gives a name prefixed by a domain or machine, so only
                // the \root ending is checked.
                var name = agent.ResolveAccount(user.Message);
                Assert.True(name.Successful);
                Assert.EndsWith(@"\root", name.Message);

                // An unknown name fails and still returns a non-empty Message.
                var unknown = agent.ResolveAccount("no-such-account");
                Assert.False(unknown.Successful);
                Assert.False(string.IsNullOrEmpty(unknown.Message));
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }

        [Fact]
        public void A_local_admin_is_told_by_the_password_of_the_account()
        {
            // root's password among the stand-in's accounts (win32/users under MONO_REGISTRY_PATH).
            var users = Directory.CreateDirectory(Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "win32")).FullName;
            // Appends a tab-separated line for root to the users file under the registry folder,
            // so the password can then be tried right and wrong.
            File.AppendAllText(Path.Combine(users, "users"), "root\tRoot-Pw1\t2\t513\tthe test's administrator\t\t\n");
            var agent = _fixture.Connect();
            try
            {
                // The account is qualified with Environment.UserDomainName, and admin.Error is
                // shown if the check fails.
                var admin = agent.IsUserLocalAdmin(Environment.UserDomainName + @"\root", "Root-Pw1");
                Assert.True(admin.Successful, admin.Error);
                Assert.False(agent.IsUserLocalAdmin(Environment.UserDomainName + @"\root", "wrong").Successful);
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }

        [Fact]
        public void Archiving_copies_bulk_zips_to_the_archive_and_drops_expired_ones()
        {
            // pending is the 1-day-old zip the fixture put in UNITY2's log folder, and archived is
            // where it must end up. expired (30 days) must go, and kept (3 days) must stay.
            var pending = Path.Combine(_fixture.ArchiveDeviceLogs, "unity" + _fixture.DaysAgo(1) + ".tsv.zip");
            var archived = Path.Combine(_fixture.ArchiveDeviceArchive, Path.GetFileName(pending));
            var expired = Path.Combine(_fixture.ArchiveDeviceArchive, "unity" + _fixture.DaysAgo(30) + ".tsv.zip");
            var kept = Path.Combine(_fixture.ArchiveDeviceArchive, "unity" + _fixture.DaysAgo(3) + ".tsv.zip");

            // Polled, since archiving happens in the agent's own work. The 3-day zip must survive
            // because it is inside the 10-day retention.
            AgentFixture.WaitUntil(() => File.Exists(archived) && !File.Exists(pending) && !File.Exists(expired));
            Assert.True(File.Exists(kept));

            var agent = _fixture.Connect();
            try
            {
                // Two archive files remain: the copied 1-day-old zip and the kept 3-day-old one.
                AgentFixture.WaitUntil(() => agent.GetStatus().Counters.Any(c => c.DeviceName == "UNITY2" && c.ArchiveFilesCount == 2));
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }
    }
}
