/*
 * Tests the SharePoint plug-in against the farm described by farm.xml. StandIn lays out a per-run
 * registry folder and an install location through which the plug-in finds a farm. PluginRun is a
 * class fixture shared by SharePointPluginTests: it loads the plug-in in this process and blocks
 * until a late event arrives, while EventsOutput collects the events for the tests to query.
 * MonitorServiceHostTests instead start the console and service executables under mono as child
 * processes. Those processes get the same folder layout through MONO_REGISTRY_PATH,
 * SHAREPOINT_STANDIN_DATA and TMPDIR, and the tests check their TSV output, option parsing and
 * test mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using MonitorService.Model;
using MonitorService.Model.Filters;
using MonitorService.Model.Logging;
using MonitorService.Model.SharePointEvent;
using MonitorService.Model.SharePointTypes;
using Xunit;
using CancellationToken = Dalsanor.Common.Threading.CancellationToken;

namespace SharePointMonitor.Tests
{
    /// <summary>
    /// Puts the SharePoint stand-in where the plug-in looks for it, as stubs/SharePoint/install.sh does: the registry
    /// values of SharePoint 2016, the ISAPI copy of Microsoft.SharePoint.dll (the one beside the host is in the test
    /// folder already) and the farm account spadmin/secret among the machine's accounts of stubs/win32.
    /// </summary>
    static class StandIn
    {
        /// <summary>
        /// The test assembly's folder; every binary and farm.xml that the tests copy or start is
        /// taken from here.
        /// </summary>
        public static readonly string Bin = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);

        public static string NewFolder()
        {
            // A GUID in the name keeps concurrent or leftover runs apart.
            var dir = Path.Combine(Path.GetTempPath(), "sharepoint-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void Install(string registry, string location)
        {
            // Mono's file registry keeps each key as a folder under the registry path with its
            // values in values.xml, so this folder is the 16.0 key.
            var key = Path.Combine(registry, "LocalMachine", "software", "microsoft", "shared tools", "web server extensions", "16.0");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values>\n<value name=\"SharePoint\" type=\"string\">Installed</value>\n<value name=\"Version\" type=\"string\">16.0.4351.1000</value>\n" +
                "<value name=\"Location\" type=\"string\">" + SecurityElement.Escape(location) + "</value>\n</values>\n");
            Directory.CreateDirectory(Path.Combine(location, "ISAPI"));
            File.Copy(Path.Combine(Bin, "Microsoft.SharePoint.dll"), Path.Combine(location, "ISAPI", "Microsoft.SharePoint.dll"), true);
            // On Unix a backslash is an ordinary file-name character, so this creates a second
            // file directly in location whose name contains "ISAPI\". A lookup that joins the path
            // with a backslash finds that file.
            File.Copy(Path.Combine(Bin, "Microsoft.SharePoint.dll"), Path.Combine(location, "ISAPI\\Microsoft.SharePoint.dll"), true);
            Directory.CreateDirectory(Path.Combine(registry, "win32"));
            // Appended, not overwritten, so the users file keeps any accounts already listed.
            File.AppendAllText(Path.Combine(registry, "win32", "users"), "spadmin\tsecret\t1\t513\tSharePoint farm account\t\t\n");
        }
    }

    /// <summary>
    /// The plug-in as MonitorService45 loads it (App.GetActivityMonitor), monitoring one SharePoint host over the
    /// stand-in farm of farm.xml until the tests are done; its events are kept by an output of the host.
    /// </summary>
    public sealed class PluginRun : IDisposable, IAgent
    {
        /// <summary>
        /// Cancelled in Dispose to end the plug-in's Monitor loop.
        /// </summary>
        private readonly CancellationToken _cancel = new CancellationToken();
        private readonly Thread _thread;
        private readonly IList<IMonitoredHost> _hosts;
        public readonly EventsOutput Output = new EventsOutput();
        public readonly string FarmFile;

        public PluginRun()
        {
            // Also the agent data folder the plug-in writes to; the polling test reads
            // Data\polling.xml from here.
            DataDirectoryPath = StandIn.NewFolder();
            // A registry of this run's own (Mono reads the variable at the first registry access, the logon stand-in
            // at each logon).
            var registry = Path.Combine(DataDirectoryPath, "registry");
            // Set before anything touches the registry, since Mono reads this variable only at the
            // first registry access.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            StandIn.Install(registry, Path.Combine(DataDirectoryPath, "sharepoint"));
            FarmFile = Path.Combine(DataDirectoryPath, "farm.xml");
            // The tests work on a copy because TheNextPollPicksUpANewEntry edits this file, and
            // the copy in Bin is also used by MonitorServiceHostTests.
            File.Copy(Path.Combine(StandIn.Bin, "farm.xml"), FarmFile);
            Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_DATA", FarmFile);

            var ini = new MemoryIniFile();
            ini.SetValue("SHAREPOINT_MONITOR1", "HOST", "sp.local");
            ini.SetValue("SHAREPOINT_MONITOR1", "ID", "3f2a6c1e-8d4b-4e7a-9c10-5b6d7e8f9a01");
            ini.SetValue("SHAREPOINT_MONITOR1", "LOGIN_USERNAME", @"DOM\spadmin");
            ini.SetValue("SHAREPOINT_MONITOR1", "LOGIN_PASSWORD", "secret");
            // Polling every second lets an entry added by a test be reported well within WaitFor's
            // 60 seconds.
            ini.SetValue("SHAREPOINT_MONITOR1", "EVT_POLLING_INTERVAL_SEC", "1");
            ini.SetValue("SHAREPOINT_MONITOR1", "START_TIME", "2025-01-01");
            var host = MonitoredHost.CreateFromIniFile("SHAREPOINT_MONITOR1", ini);
            host.Outputs.Add(Output);
            _hosts = new List<IMonitoredHost> { host };

            var monitor = MonitorService.App.GetActivityMonitor("SharePointMonitor45.dll");
            _thread = new Thread(() => monitor.Monitor(this, _cancel));
            _thread.Start();
            // Blocks the fixture until the inheritance event has been reported; the tests then
            // read the events gathered so far. WaitFor returns null after 60 seconds without
            // throwing, so a slow plug-in shows up as failing assertions.
            Output.WaitFor(e => e.EventType == SPAuditEventType.SecRoleBindInherit);
        }

        public string DataDirectoryPath { get; private set; }

        public event EventHandler<EventArgs> ConfigurationChanged;

        public IList<IMonitoredHost> QueryMonitoredHosts()
        {
            return _hosts;
        }

        public void Dispose()
        {
            _cancel.Cancel();
            // Joining before the folder is deleted makes sure the plug-in has stopped writing into
            // it.
            _thread.Join();
            Directory.Delete(DataDirectoryPath, true);
        }
    }

    /// <summary>Keeps the events reported to it.</summary>
    public sealed class EventsOutput : IOutput
    {
        /// <summary>
        /// Guarded by a lock on itself; ReportEvent and WaitFor also use it as the monitor for
        /// Pulse and Wait.
        /// </summary>
        private readonly List<SharePointActivityEvent> _events = new List<SharePointActivityEvent>();

        public string Id { get { return "events"; } }
        public string Comment { get { return ""; } }
        public string ManagedBy { get { return ""; } }
        public OutputType OutputType { get { return OutputType.TsvFile; } }
        public string SubstitutiveHostName { get { return ""; } }
        public bool AddCToPaths { get { return false; } }
        public bool ReportUncPaths { get { return false; } }
        public IParamsDictionary Parameters { get { return null; } }
        /// <summary>
        /// Settable, but ReportEvent keeps every event without evaluating filters.
        /// </summary>
        public IFilters Filters { get; set; }
        public LogFileMask ActiveMask { get { return LogFileMask.BulkLogFile; } }

        public void ReportEvent(IActivityEvent activityEvent)
        {
            lock (_events)
            {
                // Only SharePoint events are expected; any other type would throw
                // InvalidCastException on the plug-in's thread.
                _events.Add((SharePointActivityEvent)activityEvent);
                Monitor.PulseAll(_events);
            }
        }

        public SharePointActivityEvent WaitFor(Func<SharePointActivityEvent, bool> match)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            lock (_events)
            {
                while (true)
                {
                    // FirstOrDefault returns the earliest matching event, so a match that was
                    // already reported is found at once.
                    var found = _events.FirstOrDefault(match);
                    if (found != null || DateTime.UtcNow > end)
                        return found;
                    // Wait releases the lock so ReportEvent can add events; the 500 ms timeout
                    // lets the deadline be checked without a pulse.
                    Monitor.Wait(_events, 500);
                }
            }
        }

        /// <summary>
        /// Returns a snapshot taken under the lock, safe to enumerate while events keep arriving.
        /// </summary>
        public SharePointActivityEvent[] Of(SPAuditEventType type)
        {
            lock (_events)
                return _events.Where(e => e.EventType == type).ToArray();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// With IClassFixture, one PluginRun serves all tests in this class, so they share one event
    /// list and one farm file.
    /// </summary>
    public class SharePointPluginTests : IClassFixture<PluginRun>
    {
        private readonly PluginRun _run;

        public SharePointPluginTests(PluginRun run)
        {
            _run = run;
        }

        [Fact]
        public void ItemEventsCarryTheItemTitleUserAndVersionOrRecycleText()
        {
            // Single requires exactly one check-in; the polling test relies on this count staying
            // 1 after later polls.
            var checkIn = _run.Output.Of(SPAuditEventType.CheckIn).Single();
            Assert.Equal("Project plan", checkIn.ItemTitle);
            Assert.Equal("Team Site", checkIn.WebTitle);
            Assert.Equal("http://sp.local/team/Shared Documents/plan.docx", checkIn.FullPath);
            Assert.Equal(new[] { "Alice", @"DOM\alice", "S-1-5-21-1-2-3-1107" }, new[] { checkIn.UserName, checkIn.UserLogin, checkIn.UserSid });
            Assert.Equal("A document is checked in. The new version of the document: 2.0", checkIn.Param);
            Assert.Equal("CheckIn", checkIn.Parameters["EventType"]);

            var delete = _run.Output.Of(SPAuditEventType.Delete).Single();
            Assert.Equal("budget", delete.ItemTitle);
            Assert.Equal("carol@example.com", delete.UserSid);
            Assert.Equal("The audited object is deleted: Moved to Recycle.", delete.Param);
        }

        [Fact]
        public void ListEventsCarryTheListTitle()
        {
            var view = _run.Output.Of(SPAuditEventType.View).Single();
            Assert.Equal("Documents", view.ItemTitle);
            Assert.Equal("Bob", view.UserName);
            Assert.Equal("", view.Param);
        }

        [Fact]
        public void GroupEventsNameTheGroupAndTheUsers()
        {
            Assert.Equal("A group 'Reviewers' (id=10) is created for the site by user 'Alice'", _run.Output.Of(SPAuditEventType.SecGroupCreate).Single().Param);
            Assert.Equal("User 'Bob' was added to group 'Team Members' (id=5)", _run.Output.Of(SPAuditEventType.SecGroupMemberAdd).Single().Param);
        }

        [Fact]
        public void RoleEventsNameTheRoleItsPermissionsAndThePrincipal()
        {
            var roleAdd = _run.Output.Of(SPAuditEventType.SecRoleDefCreate).Single();
            Assert.Equal("'Approvers' (id=1073741930) role has been created with 'ApproveItems' Permissions", roleAdd.Param);
            Assert.Equal(new[] { "System Account", @"SHAREPOINT\system", "S-1-0-0" }, new[] { roleAdd.UserName, roleAdd.UserLogin, roleAdd.UserSid });
            Assert.Equal("Group 'Team Members' was given 'Contribute' permission", _run.Output.Of(SPAuditEventType.SecRoleBindUpdate).Single().Param);
        }

        [Fact]
        public void InheritanceEventsNameTheUrl()
        {
            Assert.Equal("Disabled permissions inheritance for: http://sp.local/team/Shared Documents", _run.Output.Of(SPAuditEventType.SecRoleBindBreakInherit).Single().Param);
            Assert.Equal("Enabled permissions inheritance for: http://sp.local/team/Shared Documents", _run.Output.Of(SPAuditEventType.SecRoleBindInherit).Single().Param);
        }

        [Fact]
        public void TheNextPollPicksUpANewEntryAndThePollingFileIsKept()
        {
            // Adds a check-out entry, stamped with the current UTC time in round-trip format, just
            // before the closing Site tag of the copied farm file.
            var text = File.ReadAllText(_run.FarmFile).Replace("</Site>",
                "<Entry Occurred=\"" + DateTime.UtcNow.ToString("o") + "\" Event=\"CheckOut\" DocLocation=\"team/Shared Documents/plan.docx\" UserId=\"8\" /></Site>");
            File.WriteAllText(_run.FarmFile, text);

            var checkOut = _run.Output.WaitFor(e => e.EventType == SPAuditEventType.CheckOut);
            Assert.NotNull(checkOut);
            Assert.Equal("Bob", checkOut.UserName);
            // A later poll reports only the new entry, so the earlier check-in is still counted
            // once.
            Assert.Single(_run.Output.Of(SPAuditEventType.CheckIn));
            // The polling file is rewritten after the poll's events are handed on.
            var polling = "";
            // Retries up to 50 times, 100 ms apart (about 5 seconds), until the host entry shows
            // up. An IOException is ignored because the plug-in may be rewriting the file at that
            // moment.
            for (int i = 0; i < 50 && !polling.Contains("<Host HostId="); i++, Thread.Sleep(100))
                try { polling = File.ReadAllText(Path.Combine(_run.DataDirectoryPath, @"Data\polling.xml")); } catch (IOException) { }
            Assert.Contains("<Host HostId=\"3f2a6c1e-8d4b-4e7a-9c10-5b6d7e8f9a01\" />", polling);
        }
    }

    public class MonitorServiceHostTests
    {
        private static Process Start(string program, string arguments, string dir, string registry)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir
            };
            // The variables are set in the child's start info, so the test process's own
            // environment is left alone.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["SHAREPOINT_STANDIN_DATA"] = Path.Combine(StandIn.Bin, "farm.xml");
            // The logging pipe (a socket in the temporary folder) stays this test's own.
            start.EnvironmentVariables["TMPDIR"] = dir;
            var process = Process.Start(start);
            // Standard error is drained in the background so that a full pipe cannot block the
            // child; its text is not used.
            process.StandardError.ReadToEndAsync();
            return process;
        }

        /// <summary>
        /// The README run: Configuration.Monitor.exe, then MonitorService45.exe as a service with the SharePoint
        /// plug-in; every audit entry of the farm reaches the console as a TSV line, once per output (two outputs,
        /// so two clients of the logging server).
        /// </summary>
        [Fact]
        public void ConfigurationMonitorShowsTheAuditEntriesAsTsvLines()
        {
            var dir = StandIn.NewFolder();
            var registry = Path.Combine(dir, "registry");
            StandIn.Install(registry, Path.Combine(dir, "sharepoint"));
            // LOG_FILE and LOG_FILE_SI make two outputs, so each audit entry reaches the console
            // twice.
            File.WriteAllText(Path.Combine(dir, "MonitoredHosts.ini"), "[SHAREPOINT_MONITOR1]\nHOST=sp.local\nID=3f2a6c1e-8d4b-4e7a-9c10-5b6d7e8f9a01\n" +
                "LOGIN_USERNAME=DOM\\spadmin\nLOGIN_PASSWORD=secret\nEVT_POLLING_INTERVAL_SEC=1\nSTART_TIME=2025-01-01\nLOG_FILE=sharepoint.tsv\nLOG_FILE_SI=sharepoint-si.tsv\n");
            var lines = new List<string>();
            try
            {
                using (var console = Start("mono", "\"" + Path.Combine(StandIn.Bin, "Configuration.Monitor.exe") + "\"", dir, registry))
                {
                    // Gives the console time to start its logging server before the service
                    // connects to it.
                    Thread.Sleep(1000);
                    // --no-daemon keeps the service in the foreground as a child that service.Kill
                    // can end; its lock file stays in the test folder.
                    using (var service = Start("mono-service", string.Format("--no-daemon \"-l:{0}\" \"{1}\" --assembly=SharePointMonitor45.dll \"--ini-file={2}\"",
                        Path.Combine(dir, "monitor.lock"), Path.Combine(StandIn.Bin, "MonitorService45.exe"), Path.Combine(dir, "MonitoredHosts.ini")), dir, registry))
                    {
                        // Stops after 18 lines (nine entries, each printed by both outputs) or at
                        // end of output.
                        var read = new Thread(() => { string line; while (lines.Count < 18 && (line = console.StandardOutput.ReadLine()) != null) lock (lines) lines.Add(line); });
                        read.Start();
                        // Waits at most 60 seconds; the service is killed whether or not all lines
                        // arrived.
                        read.Join(60000);
                        service.Kill();
                    }
                    // Closing the console's standard input makes it exit, which the assertion
                    // checks within 10 seconds.
                    console.StandardInput.Close();
                    Assert.True(console.WaitForExit(10000));
                }
                lock (lines)
                {
                    Assert.Equal(18, lines.Count);
                    // The check-in entry appears once for each of the two outputs.
                    Assert.Equal(2, lines.Count(l => l.StartsWith("20250602T090000\t")));
                    var checkIn = lines.First(l => l.StartsWith("20250602T090000\t")).Split('\t');
                    Assert.Equal(new[] { "20250602T090000", "sp.local", "6b1c5b4e-1f0a-4c55-9d0e-2a7d6f3e8c11", "Team Site", "http://sp.local", "team/Shared Documents/plan.docx", "7", "Alice" },
                        checkIn.Take(8).ToArray());
                    Assert.Equal("A document is checked in. The new version of the document: 2.0", checkIn.Last());
                    // Event and item types by the server's names.
                    Assert.Contains("Document", checkIn);
                    Assert.Contains(lines, l => l.Split('\t').Contains("SecGroupMemberAdd"));
                }
                Assert.True(File.Exists(Path.Combine(dir, @"Data\polling.xml")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void OptionsArePrefixedCaseSensitiveAndTrimmed()
        {
            // Options are matched with their exact case, so "--username=other" does not replace
            // "--UserName", and " DOM\spadmin " is trimmed. The leading executable name is not an
            // option, and "--test=TRUE" enables test mode.
            var config = MonitorService.Program.GetConfig(new[] { "MonitorService45.exe", "--assembly=SharePointMonitor45.dll", "--test=TRUE",
                "--UserName= DOM\\spadmin ", "--Password=secret", "--URLs=http://sp.local", "--username=other", "--ini-file=hosts.ini" });
            Assert.Equal("SharePointMonitor45.dll", config.AssemblyFileName);
            Assert.Equal("hosts.ini", config.IniFile);
            Assert.True(config.Test.IsEnabled);
            Assert.Equal(new[] { @"DOM\spadmin", "secret", "http://sp.local" }, new[] { config.Test.UserName, config.Test.Password, config.Test.URLs });

            // "--test=0" disables test mode, and without --ini-file the INI file defaults to
            // MonitoredHosts.ini.
            config = MonitorService.Program.GetConfig(new[] { "--assembly=SharePointMonitor45.dll", "--test=0" });
            Assert.False(config.Test.IsEnabled);
            Assert.Equal("MonitoredHosts.ini", config.IniFile);
            // Without --assembly, GetConfig throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => MonitorService.Program.GetConfig(new[] { "--test=1" }));
        }

        /// <summary>
        /// MonitorService45.exe --test=1 prints one line: the XML of TestSharePointResult; where no SharePoint is
        /// installed it says so (the agent's ConnectionTestTests run it against the stand-in farm).
        /// </summary>
        [Fact]
        public void TestModeTellsThatNoFarmIsInstalled()
        {
            var dir = StandIn.NewFolder();
            var registry = Path.Combine(dir, "registry");
            // StandIn.Install is not run for this folder, so the registry it points to has no farm
            // entries.
            var start = new ProcessStartInfo("mono", string.Format("\"{0}\" --test=1 --assembly=SharePointMonitor45.dll \"--UserName=DOM\\spadmin\" --Password=secret --URLs=http://sp.local",
                Path.Combine(StandIn.Bin, "MonitorService45.exe")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = dir
            };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["SHAREPOINT_STANDIN_DATA"] = Path.Combine(StandIn.Bin, "farm.xml");
            try
            {
                using (var process = Process.Start(start))
                {
                    process.StandardError.ReadToEndAsync();
                    // Standard output is read to the end before WaitForExit; Trim removes the line
                    // ending before the XML is parsed.
                    var output = process.StandardOutput.ReadToEnd().Trim();
                    Assert.True(process.WaitForExit(60000));
                    var result = TestSharePointResult.DeserializeFromString(output);
                    Assert.False(result.Successful);
                    // "?? \"\"" turns a null message into a failed assertion instead of an
                    // exception.
                    Assert.StartsWith("SharePoint Server-side Object Model library not found.", result.Message ?? "");
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
