using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Configuration.Management.NativeApi;
using Configuration.Utils;
using Microsoft.Win32;
using MonitorService.Model;
using MonitorService.Model.Utils;

namespace Configuration.Management.Tests
{
    /// <summary>
    /// A run folder with the agent's INI (two devices, one with a TSV log), its own Mono registry and
    /// service-manager folder, ConfigurationAgent.exe running as the local agent service through the
    /// service-manager stand-in, and the NativeBinding a native caller creates: it finds the service
    /// installed and running and adds "localhost" to Agents.ini (in the run folder, the working
    /// folder of the test).
    /// </summary>
    public class AgentFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "cm-agent-" + Guid.NewGuid().ToString("N"));
        public readonly string IniPath;
        public readonly NativeBinding Binding;
        private readonly string _serviceManager;
        private readonly string _serviceName = BrandingString("ConfigurationAgentServiceName");

        public AgentFixture()
        {
            IniPath = Path.Combine(Root, "MonitoredHosts.ini");
            Directory.CreateDirectory(Path.Combine(Root, "logs"));
            File.WriteAllText(IniPath,
                "[AGENT]\nARCHIVE_ENABLED=OFF\n" +
                "[UNITY1]\nHOST=unity1.example\nCOMMENT=first\nEXCPATH=C:\\tmp\nLOG_FILE=" + Path.Combine(Root, "logs", "unity_.tsv") + "\n" +
                "[UNITY2]\nHOST=unity2.example\nLOG_FILE=" + Path.Combine(Root, "logs", "unity2_.tsv") + "\n");
            File.WriteAllLines(Path.Combine(Root, "logs", "unity2_20241210.tsv"), new[]
            {
                "20241210T101500\tunity2.example\talice\tRead\tFILE\tC:\\docs\\a.txt\t\t10.0.0.5\tLocal\t\t\t\tCIFS\t\\\\unity2\\docs\\a.txt\t\t\tdocs\t3.0",
                "20241210T101700\tunity2.example\tbob\tDelete\tFILE\tC:\\data\\b.txt\t\t10.0.0.6\tLocal\t\t\t\tCIFS\t\t\t\tdata\t3.0",
                "20241210T102000\tunity2.example\tbob\tUpdate\tFILE\tC:\\docs\\c.txt\t\t10.0.0.6\tLocal\t\t\t\tCIFS\t\t\t\tdocs\t3.0",
            });

            var repo = Path.GetDirectoryName(typeof(AgentFixture).Assembly.Location);
            while (!File.Exists(Path.Combine(repo, "stubs", "ServiceManager", "servicemanager")))
                repo = Path.GetDirectoryName(repo);
            _serviceManager = Path.Combine(repo, "stubs", "ServiceManager", "servicemanager");

            // The agent process inherits these; this process reads the same registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("SERVICE_MANAGER", _serviceManager);
            Environment.SetEnvironmentVariable("SERVICE_MANAGER_ROOT", Path.Combine(Root, "services"));
            using (var key = Registry.LocalMachine.CreateSubKey(BrandingString("IniLocationRegistryKey")))
                key.SetValue(BrandingString("IniLocationRegistryValue"), IniPath);
            Environment.CurrentDirectory = Root;

            // The agent runs as the local agent service, as the README starts it: installed from this
            // folder (where LocalAgent finds it too) and given time to listen and load its INI.
            var exe = Path.Combine(Path.GetDirectoryName(typeof(NativeBinding).Assembly.Location), "ConfigurationAgent.exe");
            ServiceManager("create", _serviceName, exe);
            for (int i = 0; i < 1200 && NetworkUtils.IsTcpPortOccupied(ManagementConfig.AgentPort); i++)
                Thread.Sleep(100);   // free first: what answers then is this agent
            ServiceManager("start", _serviceName);
            for (int i = 0; i < 600 && !NetworkUtils.IsTcpPortOccupied(ManagementConfig.AgentPort); i++)
                Thread.Sleep(100);
            Thread.Sleep(2000);

            Binding = new NativeBinding();
        }

        public string AgentsIni => File.ReadAllText(Path.Combine(Root, "Agents.ini"));

        public void Dispose()
        {
            // Every service the stand-in started for these tests ends: stopped, killed after 10 s.
            for (var until = DateTime.UtcNow.AddSeconds(40); DateTime.UtcNow < until; Thread.Sleep(200))
            {
                var running = ServiceManager("list").Split('\n').Where(s => s != "" && ServiceManager("query", s).Trim() != "Stopped").ToList();
                if (running.Count == 0)
                    break;
                running.ForEach(s => ServiceManager("stop", s, "10"));
            }
            ServiceManager("delete", _serviceName);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        private string ServiceManager(params string[] args)
        {
            using (var p = Process.Start(new ProcessStartInfo(_serviceManager, string.Join(" ", args))
                   { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        private static string BrandingString(string name)
        {
            return (string) typeof(StorageDevice).Assembly.GetType("Branding.Strings")
                .GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }
    }
}
