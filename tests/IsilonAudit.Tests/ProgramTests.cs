using System.Linq;
using Xunit;

namespace IsilonAudit.Tests
{
    /// <summary>IsilonAudit.exe's jobs run against the OneFS stand-in.</summary>
    public class ProgramTests
    {
        [Fact]
        public void Shares_ListsSmbThenNfsSharesTabSeparated()
        {
            using (var run = new AuditRun())
            {
                var r = run.Main("-s");
                Assert.Equal(0, r.ExitCode);
                // Lines starting with 0 are SMB shares and the line starting with 1 is the NFS
                // export, each with a name and path. The listing ends with an empty line.
                Assert.Equal("0\tifs\t/ifs\n0\tfinance\t/ifs/finance/shared\n1\t/projects\t/ifs/data/projects\n\n", r.Out);
            }
        }

        [Fact]
        public void PlainRun_ReadsSettingsAndChangesNothing()
        {
            using (var run = new AuditRun())
            {
                var r = run.Main("-v");
                Assert.Equal(0, r.ExitCode);
                Assert.Contains("Storage cluster name:          cluster1", r.Out);
                Assert.Contains("Audited zones:                 System", r.Out);
                // The cluster's certificate check is the client's own, not the whole process's.
                Assert.Null(System.Net.ServicePointManager.ServerCertificateValidationCallback);
            }
        }

        [Fact]
        public void Enable_AllZonesAndName_UpdatesClusterThenFindsNothingToUpdate()
        {
            using (var run = new AuditRun())
            {
                var first = run.Main("-e", "--all-zones", "-n", "NAME", "-v");
                Assert.Equal(0, first.ExitCode);
                Assert.Contains("Protocol auditing enabled.", first.Out);
                var s = run.Settings;
                Assert.True(s.protocol_auditing_enabled);
                Assert.Equal("NAME", s.hostname);
                Assert.Equal(new[] { "System", "Finance" }, s.audited_zones);

                // The same name in lower case finds nothing to update and keeps "NAME", so names
                // are compared without regard to case.
                var second = run.Main("-e", "--all-zones", "-n", "name", "-v");
                Assert.Equal(0, second.ExitCode);
                Assert.Contains("Everything is correct, nothing to update.", second.Out);
                Assert.Equal("NAME", run.Settings.hostname);
            }
        }

        [Fact]
        public void RegisterCee_AddsTheUriOnce()
        {
            using (var run = new AuditRun())
            {
                // Seeding CEE on port 12228 makes it count as installed; without it, as in the
                // next test, -r changes nothing.
                run.SeedCee(12228);
                var first = run.Main("-e", "-r", "--cee-server-uri", "http://127.0.0.1:12228/cee");
                Assert.Equal(0, first.ExitCode);
                var second = run.Main("-e", "-r", "--cee-server-uri", "http://127.0.0.1:12228/other", "-v");
                Assert.Equal(0, second.ExitCode);
                Assert.Contains("The CEE server is already registered.", second.Out);
                // The existing ceehost URI is kept and the first URI is appended. The second URI,
                // which differs only in path, is refused as already registered.
                Assert.Equal(new[] { "http://ceehost:12228/cee", "http://127.0.0.1:12228/cee" }, run.Settings.cee_server_uris);
            }
        }

        [Fact]
        public void RegisterCee_WithoutCeeInstalled_LeavesUrisAlone()
        {
            using (var run = new AuditRun())
            {
                var r = run.Main("-e", "-r", "--cee-server-uri", "http://127.0.0.1:12228/cee");
                Assert.Equal(0, r.ExitCode);
                Assert.Contains("CEE is not installed.", r.Out);
                Assert.Equal(new[] { "http://ceehost:12228/cee" }, run.Settings.cee_server_uris);
            }
        }

        [Fact]
        public void WrongPassword_GivesTheApiErrorAndExit1()
        {
            using (var run = new AuditRun())
            {
                // Exe is used so that the wrong password is passed explicitly; the API's status
                // and error text go to stderr with exit code 1.
                var r = run.Exe("-c", run.Cluster, "-u", AuditRun.User, "-p", "wrong", "-e");
                Assert.Equal(1, r.ExitCode);
                Assert.Contains("Invalid status code Unauthorized", r.Error);
                Assert.Contains("AEC_UNAUTHORIZED - Authorization required.", r.Error);
            }
        }

        [Theory]
        [InlineData("-u", "admin", "-p", "secret")]
        [InlineData("--help")]
        public void BadArgumentsOrHelp_PrintUsageToStderrAndExit1(params string[] args)
        {
            using (var run = new AuditRun())
            {
                var r = run.Exe(args);
                Assert.Equal(1, r.ExitCode);
                Assert.Equal("", r.Out);
                Assert.Contains("-c, --cluster", r.Error);
                Assert.Contains("--help", r.Error);
            }
        }

        // Zones: merged case-insensitively without duplicates, replaced outright by --clear-zones (even by nothing),
        // and --all-zones takes the cluster's zones over -z.
        [Theory]
        [InlineData("System", "-e")]
        [InlineData("System,zoneB", "-e", "-z", "system", "zoneB", "ZONEB")]
        [InlineData("zoneC", "-e", "--clear-zones", "-z", "zoneC")]
        [InlineData("", "-e", "--clear-zones")]
        [InlineData("System,Finance", "-e", "--all-zones", "-z", "zoneC")]
        public void Enable_ZoneRules(string expected, params string[] args)
        {
            using (var run = new AuditRun())
            {
                Assert.Equal(0, run.Main(args).ExitCode);
                // For example, "-z system zoneB ZONEB" merges with the existing System and drops
                // ZONEB as a duplicate of zoneB, giving "System,zoneB". "--clear-zones" alone
                // gives the empty string.
                Assert.Equal(expected, string.Join(",", run.Settings.audited_zones));
            }
        }
    }
}
