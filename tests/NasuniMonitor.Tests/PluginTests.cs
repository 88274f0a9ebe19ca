using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using MonitorService.Model;
using MonitorService.Model.Filters;
using MonitorService.Model.Logging;
using Newtonsoft.Json.Linq;
using Xunit;
using CancellationToken = Dalsanor.Common.Threading.CancellationToken;

namespace NasuniMonitor.Tests
{
    /// <summary>
    /// The plug-in as MonitorService45 loads it (App.GetActivityMonitor), monitoring one filer section against the
    /// filer stand-in: the stand-in's events reach the host's output through the filters, and stopping posts
    /// auditing "False" for every volume.
    /// </summary>
    public class PluginTests : IAgent
    {
        [Fact]
        public void Plugin_ReportsFilteredEvents_AndDisablesAuditingOnStop()
        {
            // The plug-in keeps its AMQP certificates in the INI folder, taken from this run's own registry.
            var folder = Path.Combine(Path.GetTempPath(), "nasuni-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(folder, "registry"));
            using (var key = Registry.LocalMachine.CreateSubKey(Branding.Strings.IniLocationRegistryKey))
                key.SetValue(Branding.Strings.IniLocationRegistryValue, Path.Combine(folder, "nasuni.ini"));
            DataDirectoryPath = folder;

            var ini = new MemoryIniFile();
            foreach (var pair in new Dictionary<string, string>
            {
                { "HOST", "127.0.0.1" }, { "ID", "1" }, { "LOGIN_USERNAME", "key" }, { "LOGIN_PASSWORD", "secret" },
                { "API_PROTOCOL", "HttpsIgnoreCertificateErrors" }, { "AMQP_PORT", FreePort().ToString() },
                { "EXCPATH", @"C:\vol1\tmp;C:\vol1\old\vol1" }, { "REPORT_UNC_PATH", "True" }
            })
                ini.SetValue("NASUNI1", pair.Key, pair.Value);
            var host = MonitoredHost.CreateFromIniFile("NASUNI1", ini);
            var output = new LinesOutput();
            host.Outputs.Add(output);
            _hosts = new List<IMonitoredHost> { host };

            using (var filer = new FilerStandIn())
            try
            {
                var monitor = MonitorService.App.GetActivityMonitor("NasuniMonitor.dll");
                var cancel = new CancellationToken();
                var thread = new Thread(() => monitor.Monitor(this, cancel));
                thread.Start();
                var published = filer.WaitForLine("AMQP: closed");
                // The first volume's auditing as the plug-in set it up; stopping replaces it.
                Assert.True(filer.WaitForLine("POST /api/volumes/auditing volume=vol-guid-1 enabled=True"));
                var blacklist = JObject.Parse(filer.State)["auditing"][0]["path_blacklist"].Select(p => (string)p).ToList();
                // Certificate errors are let through for the filer's requests only.
                Assert.False(ServicePointManager.ServerCertificateValidationCallback(new object(), null, null, SslPolicyErrors.RemoteCertificateChainErrors));
                cancel.Cancel();
                thread.Join();

                Assert.True(published, "the stand-in's events were not all acknowledged");
                // The write under C:\vol1\tmp (EXCPATH) and the event of a volume the filer does not list are dropped;
                // a CIFS path's UNC form is built from the host and the volume's share.
                Assert.Equal(new[]
                {
                    "20261213T100001\t127.0.0.1\tS-1-5-21-1-2-3-1001\tAdd\tFILE\tC:\\vol1\\docs\\report.txt\t\t10.0.0.5\t\t\t\t\tCIFS\t\\\\127.0.0.1\\share1\\docs\\report.txt\t\tvol-guid-1\tshare1\t",
                    "20261213T100002\t127.0.0.1\tS-1-5-21-1-2-3-1001\tRename\tFILE\tC:\\vol1\\docs\\report.txt\tC:\\vol1\\docs\\final.txt\t10.0.0.5\t\t\t\t\tCIFS\t\\\\127.0.0.1\\share1\\docs\\report.txt\t\\\\127.0.0.1\\share1\\docs\\final.txt\tvol-guid-1\tshare1\t",
                    "20261213T100004\t127.0.0.1\tS-1-5-21-1-2-3-1003\tDelete\tFOLD\tC:\\mnt\\vol-guid-2\\now\\old\t\t10.0.0.7\t\t\t\t\tNFS\t\t\tvol-guid-2\t\t"
                }, output.Lines);

                var state = JObject.Parse(filer.State);
                Assert.Equal("127.0.0.1:" + host.Parameters.GetValueOrDefault("AMQP_PORT", ""),
                    "127.0.0.1:" + (string)state["destinations"][0]["port"]);
                Assert.Equal(new[] { "vol-guid-1 False", "vol-guid-2 False" },
                    state["auditing"].Select(a => (string)a["volume"] + " " + (string)a["enabled"]));
                // Only the leading volume name is taken off a path.
                Assert.Equal(new[] { "/tmp*", "/old/vol1*" }, blacklist);
            }
            finally
            {
                using (var key = Registry.LocalMachine.CreateSubKey(Branding.Strings.IniLocationRegistryKey))
                    key.DeleteValue(Branding.Strings.IniLocationRegistryValue, false);
                Directory.Delete(folder, true);
            }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        IList<IMonitoredHost> _hosts;

        public string DataDirectoryPath { get; private set; }

        public event EventHandler<EventArgs> ConfigurationChanged;

        public IList<IMonitoredHost> QueryMonitoredHosts()
        {
            return _hosts;
        }

        /// <summary>Keeps the TSV line of each event its filters pass.</summary>
        sealed class LinesOutput : IOutput
        {
            public readonly List<string> Lines = new List<string>();

            public string Id { get { return "lines"; } }
            public string Comment { get { return ""; } }
            public string ManagedBy { get { return ""; } }
            public OutputType OutputType { get { return OutputType.TsvFile; } }
            public string SubstitutiveHostName { get { return ""; } }
            public bool AddCToPaths { get { return true; } }
            public bool ReportUncPaths { get { return true; } }
            public IParamsDictionary Parameters { get { return null; } }
            public IFilters Filters { get; set; }
            public LogFileMask ActiveMask { get { return LogFileMask.BulkLogFile; } }

            public void ReportEvent(IActivityEvent activityEvent)
            {
                if (Filters.Evaluate(activityEvent) == FilterResult.ReportEvent)
                    lock (Lines)
                        Lines.Add(activityEvent.FormatTsvLine(this));
            }

            public void Dispose()
            {
            }
        }
    }
}
