/*
 * Sets up one shared agent for the agent test collection. A temporary root holds the registry,
 * services and log folders, and environment variables point the program's registry and
 * service-manager use there. Sample TSV logs, bulk-log zips and an INI file describing two devices
 * are written before App starts on that INI. Tests reach the agent over net.tcp through Connect,
 * poll with WaitUntil and end channels with Close, and StartAgentService runs a copy of the
 * program as a second agent. Dispose stops App, then every service still listed as running, then
 * deletes the root.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Configuration.Model;
using Microsoft.Win32;
using MonitorService.Model;
using Xunit;

namespace ConfigurationAgent.Tests
{
    /// <summary>
    /// Every test class marked [Collection("agent")] shares one AgentFixture, so the agent starts
    /// once and is disposed after all of them.
    /// </summary>
    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }

    /// <summary>
    /// One agent for the tests: the program's App with its workers and net.tcp host, over an INI
    /// and log folders of its own, with the services it installs kept by the service-manager
    /// stand-in in the same folder.
    /// </summary>
    public sealed class AgentFixture : IDisposable
    {
        /// <summary>
        /// These ids are written into the INI as the ID values of UNITY1 and UNITY2. The archive
        /// device's id is also part of its archive folder name.
        /// </summary>
        public static readonly Guid LogsDeviceId = new Guid("11111111-1111-1111-1111-111111111111");
        public static readonly Guid ArchiveDeviceId = new Guid("22222222-2222-2222-2222-222222222222");
        public const string ArchiveDeviceHost = "unity2.test";

        public readonly string Root;
        public readonly string IniPath;
        public readonly string ServiceManager;
        public readonly string ArchiveDeviceLogs;
        public readonly string ArchiveDeviceArchive;
        public readonly DateTime Today = DateTime.Now.Date;   // taken once: a run may cross midnight
        internal readonly App App;

        public AgentFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "ConfigurationAgent.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            // Searches upward from the test output folder for the service manager and throws if
            // none is found.
            ServiceManager = FindRepoFile("stubs/ServiceManager/servicemanager");
            // These variables are set before App is created, so the registry and services the
            // agent uses live under Root.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("SERVICE_MANAGER_ROOT", Path.Combine(Root, "services"));
            Environment.SetEnvironmentVariable("SERVICE_MANAGER", ServiceManager);
            Environment.SetEnvironmentVariable("SERVICE_MANAGER_STOP_TIMEOUT", "5");
            // Only the key's existence is needed here, so the handle is disposed at once.
            Registry.LocalMachine.CreateSubKey(Branding.Strings.IniLocationRegistryKey).Dispose();

            // UNITY1: current TSV logs to search and count.
            var logs1 = Directory.CreateDirectory(Path.Combine(Root, "logs1")).FullName;
            // Together with the three files below, UNITY1 has four TSV files, the count the status
            // test waits for.
            File.WriteAllLines(Path.Combine(logs1, "unity20261110.tsv"), new[]
            {
                Line("2026-11-10T10:00:00", User1, Operation.Add, "/share/docs/a.txt"),
                Line("2026-11-10T10:01:00", User2, Operation.Delete, "/share/docs/b.txt"),
                Line("2026-11-10T10:02:00", User1, Operation.Delete, "/share/other/c.txt"),
                Line("2026-11-10T10:03:00", User1, Operation.Read, "/share/docs/d.txt"),
                Line("2026-11-10T10:04:00", User1, Operation.Delete, "/share/docs/f.txt")
            });
            // A log started at a given time of the day carries the time after the date.
            File.WriteAllLines(Path.Combine(logs1, "unity20261110_120000.tsv"), new[]
            {
                Line("2026-11-10T12:00:00", User1, Operation.Add, "/share/docs/g.txt")
            });
            File.WriteAllLines(Path.Combine(logs1, "unity20261111.tsv"), new[]
            {
                Line("2026-11-11T10:00:00", User1, Operation.Delete, "/share/docs/e.txt")
            });
            // The same line is written BigFileLines times, which makes a file of 300000 identical
            // lines.
            var bigLine = Line("2026-10-01T10:00:00", User2, Operation.Update, "/share/big/file.txt");
            using (var writer = new StreamWriter(Path.Combine(logs1, "unity20261001.tsv")))
                for (int i = 0; i < BigFileLines; i++)
                    writer.WriteLine(bigLine);

            // UNITY2: a bulk-log zip waiting to be archived, and an archive folder with an expired
            // and a kept zip (DAYS_TO_RETAIN_LOG=10).
            ArchiveDeviceLogs = Directory.CreateDirectory(Path.Combine(Root, "logs2")).FullName;
            // The archive folder is ARCHIVE_PATH, then the machine name, then
            // <ArchiveDeviceHost>_<ArchiveDeviceId>.
            var archiveRoot = Path.Combine(Root, "archive");
            ArchiveDeviceArchive = Directory.CreateDirectory(
                Path.Combine(archiveRoot, Environment.MachineName, ArchiveDeviceHost + "_" + ArchiveDeviceId)).FullName;
            // The zip dates come from Today, so their ages (1, 30 and 3 days) hold whatever day
            // the tests run. Against DAYS_TO_RETAIN_LOG=10, the 30-day zip is past retention and
            // the 3-day zip is within it.
            File.WriteAllText(Path.Combine(ArchiveDeviceLogs, "unity" + DaysAgo(1) + ".tsv.zip"), "zip");
            File.WriteAllText(Path.Combine(ArchiveDeviceArchive, "unity" + DaysAgo(30) + ".tsv.zip"), "zip");
            File.WriteAllText(Path.Combine(ArchiveDeviceArchive, "unity" + DaysAgo(3) + ".tsv.zip"), "zip");

            IniPath = Path.Combine(Root, "MonitoredHosts.ini");
            // The lines are joined with CRLF and written as ASCII, and the trailing empty string
            // ends the file with a line break. Only UNITY2 sets a retention.
            File.WriteAllText(IniPath, string.Join("\r\n",
                "[AGENT]",
                "ARCHIVE_ENABLED=ON",
                "ARCHIVE_PATH=" + archiveRoot,
                "MIN_LOCAL_FREE_SPACE=1MB",
                "MIN_LOCAL_FREE_SPACE_WARNING=1MB",
                "[UNITY1]",
                "ID=" + LogsDeviceId,
                "HOST=unity1.test",
                "LOG_FILE=" + Path.Combine(logs1, "unity.tsv"),
                "[UNITY2]",
                "ID=" + ArchiveDeviceId,
                "HOST=" + ArchiveDeviceHost,
                "LOG_FILE=" + Path.Combine(ArchiveDeviceLogs, "unity.tsv"),
                "DAYS_TO_RETAIN_LOG=10",
                ""), Encoding.ASCII);

            // Free first: what answers then is this agent.
            WaitUntil(() => !PortOpen(MonitorService.Model.Utils.ManagementConfig.AgentPort), 120);
            // Start comes after the wait for AgentPort to be free, so a later connection to that
            // port reaches this App.
            App = new App(IniPath);
            App.Start();
        }

        /// <summary>
        /// This is the line count of the big UNITY1 file, made public so that tests can compare
        /// against it.
        /// </summary>
        public const int BigFileLines = 300000;
        public const string User1 = "S-1-5-21-100-200-300-1001";
        public const string User2 = "S-1-5-21-100-200-300-1002";

        /// <summary>
        /// Formats one sample event as a TSV line. Appending Z makes the time UTC, so
        /// "2026-11-10T10:00:00" means 10:00 UTC whatever the local zone. Host, client address,
        /// protocol and object type are the same for every line.
        /// </summary>
        public static string Line(string timeUtc, string user, Operation operation, string path)
        {
            return new ActivityEvent
            {
                TimeUtc = DateTime.Parse(timeUtc + "Z").ToUniversalTime(),
                HostName = "unity1.test",
                UserId = user,
                Operation = operation,
                ObjectType = ObjectType.File,
                Path = path,
                ClientIp = "127.0.0.2",
                Protocol = Protocol.CIFS
            }.FormatTsvLine(null);
        }

        /// <summary>
        /// Returns the yyyyMMdd stamp of the day that is the given number of days before Today, the
        /// form used in the zip names.
        /// </summary>
        public string DaysAgo(int days)
        {
            return Today.AddDays(-days).ToString("yyyyMMdd");
        }

        /// <summary>
        /// A channel to the agent on 127.0.0.1 with the binding of the management console's client.
        /// </summary>
        public static IAgentService Connect(int port, ISearchCallback callback = null)
        {
            // Transport security with Windows credentials, encrypted and signed. Buffer and
            // message limits are 64 MiB (67,108,864 bytes), and sends and receives time out after
            // 60 s.
            var binding = new NetTcpBinding(SecurityMode.Transport)
            {
                Security =
                {
                    Transport = { ClientCredentialType = TcpClientCredentialType.Windows, ProtectionLevel = System.Net.Security.ProtectionLevel.EncryptAndSign }
                },
                MaxBufferSize = 64 * 1024 * 1024,
                MaxReceivedMessageSize = 64 * 1024 * 1024,
                SendTimeout = TimeSpan.FromSeconds(60),
                ReceiveTimeout = TimeSpan.FromSeconds(60)
            };
            // The InstanceContext carries the callback object for search progress. When none is
            // given a new SearchCallback is used, so duplex calls always have a target.
            var factory = new DuplexChannelFactory<IAgentService>(new InstanceContext(callback ?? new SearchCallback()),
                binding, new EndpointAddress("net.tcp://127.0.0.1:" + port + "/agent"));
            return factory.CreateChannel();
        }

        public IAgentService Connect(ISearchCallback callback = null)
        {
            // Uses the fixed AgentPort that the fixture's App serves.
            return Connect(MonitorService.Model.Utils.ManagementConfig.AgentPort, callback);
        }

        /// <summary>
        /// Mono's duplex channel waits the whole close timeout on Close, so channels are aborted;
        /// not at once, though: a session aborted while Mono's server is still busy with its last
        /// callback can make the server reset the next connection.
        /// </summary>
        public static void Close(IAgentService agent)
        {
            Thread.Sleep(300);
            ((IClientChannel)agent).Abort();
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            // Polls every 200 ms. The condition is tested before the deadline, so a condition that
            // is already true returns at once, and the assert fails the test once the deadline has
            // passed.
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "The condition was not met in " + seconds + " s.");
                Thread.Sleep(200);
            }
        }

        public string RunServiceManager(params string[] args)
        {
            // Each argument is wrapped in double quotes, so a name or path with spaces stays one
            // argument.
            var startInfo = new ProcessStartInfo(ServiceManager, string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(startInfo))
            {
                // Reading all output before WaitForExit keeps a full output pipe from blocking
                // both the process and the wait.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// A second agent: the program itself, copied with its own settings and started by the
        /// running agent as a service of this machine (mono-service). Returns the first channel that
        /// it answers (a new connection right after an aborted one can hang under Mono).
        /// </summary>
        public IAgentService StartAgentService(IAgentService agent, string name, string adminGroup)
        {
            // The service gets its own folder under Root, named after it, holding a copy of every
            // file from the test output folder.
            var dir = Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)), true);
            // A port from FreePort keeps the second agent off the AgentPort of the first.
            var port = FreePort();
            // The config sets the admin group, the port and a 3600 s checker interval, and maps
            // three Windows DLL names to libwin32stub.so.
            File.WriteAllText(Path.Combine(dir, "ConfigurationAgent.exe.config"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <appSettings>\n" +
                "    <add key=\"AdminGroup\" value=\"" + adminGroup + "\" />\n" +
                "    <add key=\"AgentPort\" value=\"" + port + "\" />\n" +
                "    <add key=\"CheckerIntervalSec\" value=\"3600\" />\n" +
                "  </appSettings>\n" +
                "  <dllmap dll=\"i:netapi32.dll\" target=\"libwin32stub.so\" />\n" +
                "  <dllmap dll=\"i:advapi32.dll\" target=\"libwin32stub.so\" />\n" +
                "  <dllmap dll=\"i:kernel32.dll\" target=\"libwin32stub.so\" />\n</configuration>\n");
            // Registers the copied ConfigurationAgent.exe under the name before the running agent
            // is asked to start it.
            RunServiceManager("create", name, Path.Combine(dir, "ConfigurationAgent.exe"));

            agent.StartService(name, true);
            // Running only shows that the service started, so the loop below also waits until the
            // new agent answers on its port.
            WaitUntil(() => agent.GetServicesInfo(new[] { name }).Single().Status == ServiceStatus.Running);
            IAgentService answering = null;
            WaitUntil(() =>
            {
                IAgentService second = null;
                try
                {
                    second = Connect(port);
                    // A successful ResolveAccount of a built-in group is the probe that the
                    // channel works end to end.
                    if (second.ResolveAccount(@"BUILTIN\Administrators").Successful)
                    {
                        answering = second;
                        return true;
                    }
                }
                catch (Exception e) when (e is CommunicationException || e is SocketException)
                {
                }
                // A channel that threw or answered unsuccessfully is aborted, and the next try
                // opens a new one.
                if (second != null)
                    ((IClientChannel)second).Abort();
                return false;
            });
            return answering;
        }

        public static bool PortOpen(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Binds port 0 so the system picks a port, reads that port and releases it for the caller.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string FindRepoFile(string relativePath)
        {
            // Checks the output folder and then each ancestor, nearest first, so the closest match
            // wins.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, relativePath);
                if (File.Exists(path))
                    return path;
            }
            throw new FileNotFoundException(relativePath);
        }

        public void Dispose()
        {
            App.Dispose();
            // Every service the stand-in started for these tests ends: stopped, killed after 5 s.
            for (var until = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < until; Thread.Sleep(200))
            {
                // A service counts as running unless query prints Stopped. Empty entries left by
                // splitting on newlines are dropped.
                var running = RunServiceManager("list").Split('\n').Where(s => s != "" && RunServiceManager("query", s).Trim() != "Stopped").ToList();
                if (running.Count == 0)
                    break;
                // The list is taken again after each round of stops, and the loop gives up after
                // 30 s.
                running.ForEach(s => RunServiceManager("stop", s, "5"));
            }
            try
            {
                // An IOException, such as from a file still in use, leaves the folder in place
                // instead of failing the run.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// UseSynchronizationContext = false with ConcurrencyMode.Multiple lets callbacks arrive on any
    /// thread and at the same time, which is why Lines is locked when appended.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SearchCallback : ISearchCallback
    {
        public readonly System.Collections.Generic.List<string> Lines = new System.Collections.Generic.List<string>();
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        public SearchProgress Final;

        public void SearchProgress(SearchProgress progress)
        {
            lock (Lines)
            {
                // A progress message may carry no lines. Found lines accumulate across all
                // messages.
                if (progress.FoundLines != null)
                    Lines.AddRange(progress.FoundLines);
            }
            // Any state other than InProgress is final: it is kept in Final, and Done releases a
            // test waiting on it.
            if (progress.State != OperationState.InProgress)
            {
                Final = progress;
                Done.Set();
            }
        }
    }
}
