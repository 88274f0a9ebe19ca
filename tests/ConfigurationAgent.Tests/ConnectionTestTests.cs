using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using MonitorService.Model;
using Xunit;

namespace ConfigurationAgent.Tests
{
    /// <summary>
    /// The connection tests the console runs through the agent: TestNasuni loads NasuniMonitor.dll
    /// beside the agent and runs its Test against the filer stand-in (stubs/NasuniFiler);
    /// TestSharePoint runs MonitorService45.exe --test=1 with the SharePoint plug-in over the
    /// SharePoint stand-in (stubs/SharePoint).
    /// </summary>
    [Collection("agent")]
    public class ConnectionTestTests
    {
        private readonly AgentFixture _fixture;

        public ConnectionTestTests(AgentFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Nasuni_test_connects_to_the_filer_and_reports_a_refused_login()
        {
            // The plug-in calls the filer API on port 8443 of the given host (taken one at a time).
            AgentFixture.WaitUntil(() => !AgentFixture.PortOpen(8443), 120);
            var filer = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --data \"{1}\" --port 8443 --user key --password secret",
                AgentFixture.FindRepoFile("stubs/NasuniFiler/filer.py"), AgentFixture.FindRepoFile("stubs/NasuniFiler/events.json")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            var agent = _fixture.Connect();
            try
            {
                // Printed once it listens (it ends if the port is taken).
                Assert.StartsWith("Filer stand-in on", filer.StandardOutput.ReadLine());

                var input = new TestNasuniInput
                {
                    Host = "127.0.0.1",
                    ApiKeyName = "key",
                    ApiKeyValue = "secret",
                    HostApiProtocol = NasuniApiProtocol.HttpsIgnoreCertificateErrors
                };
                var result = agent.TestNasuni(input);
                Assert.True(result.Successful, result.Message);
                Assert.Equal(NasuniApiProtocol.HttpsIgnoreCertificateErrors, result.Protocol);
                Assert.Contains("Connected successfully to filer1", result.Message);

                input.ApiKeyValue = "wrong";
                result = agent.TestNasuni(input);
                Assert.False(result.Successful);
                Assert.Contains("Protocol HttpsIgnoreCertificateErrors is not working", result.Message);
            }
            finally
            {
                AgentFixture.Close(agent);
                filer.Kill();
                filer.WaitForExit();
            }
        }

        [Fact]
        public void SharePoint_test_runs_the_monitor_in_test_mode_as_the_given_account()
        {
            // SharePoint 2016 "installed" as its setup leaves it: registry values, the server object model
            // (the stand-in Microsoft.SharePoint.dll) in the ISAPI folder, a farm account of this machine.
            var registry = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            var location = Path.Combine(_fixture.Root, "sharepoint");
            var key = Path.Combine(registry, "LocalMachine", "software", "microsoft", "shared tools", "web server extensions", "16.0");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"),
                "<values>\n<value name=\"SharePoint\" type=\"string\">Installed</value>\n" +
                "<value name=\"Version\" type=\"string\">16.0.4351.1000</value>\n" +
                "<value name=\"Location\" type=\"string\">" + location + "</value>\n</values>\n");
            var bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(location, "ISAPI"));
            File.Copy(Path.Combine(bin, "Microsoft.SharePoint.dll"), Path.Combine(location, "ISAPI", "Microsoft.SharePoint.dll"), true);
            File.Copy(Path.Combine(bin, "Microsoft.SharePoint.dll"), Path.Combine(location, "ISAPI\\Microsoft.SharePoint.dll"), true);
            Directory.CreateDirectory(Path.Combine(registry, "win32"));
            File.WriteAllText(Path.Combine(registry, "win32", "users"), "SYSTEM\tse\"cret\t1\t513\tSharePoint farm account\t\t\n");
            Environment.SetEnvironmentVariable("SHAREPOINT_STANDIN_DATA", AgentFixture.FindRepoFile("stubs/SharePoint/farm.xml"));

            // The test runs the monitor found beside the agent's program, so it takes the agent
            // started as a service.
            const string name = "ConfigurationAgentTests.SharePointAgent";
            var agent = _fixture.Connect();
            try
            {
                var second = _fixture.StartAgentService(agent, name, "root");
                try
                {
                    // A quote in the password reaches the monitor's command line as part of the password.
                    var result = second.TestSharePoint("http://sp.local", @"NT AUTHORITY\SYSTEM", "se\"cret");
                    Assert.True(result.Successful, result.Message);
                    Assert.StartsWith("SharePoint 2016 (16.0", result.Version);

                    result = second.TestSharePoint("http://sp.local", @"NT AUTHORITY\SYSTEM", "wrong");
                    Assert.False(result.Successful);
                    Assert.StartsWith(@"Logon of 'NT AUTHORITY\SYSTEM' failed.", result.Message);
                }
                finally
                {
                    AgentFixture.Close(second);
                }
                agent.StopService(name, true);
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }
    }
}
