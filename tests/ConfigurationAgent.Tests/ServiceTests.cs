using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Configuration.Model;
using MonitorService.Model;
using Xunit;

namespace ConfigurationAgent.Tests
{
    /// <summary>
    /// The services of this machine as the agent manages them through the service manager (the
    /// stand-in command of stubs/ServiceManager).
    /// </summary>
    [Collection("agent")]
    public class ServiceTests
    {
        private readonly AgentFixture _fixture;

        public ServiceTests(AgentFixture fixture)
        {
            _fixture = fixture;
        }

        private static ServiceInfo Info(IAgentService agent, string name)
        {
            return agent.GetServicesInfo(new[] { name }).Single();
        }

        [Fact]
        public void Service_checker_runs_the_monitor_of_an_enabled_device_until_it_is_disabled()
        {
            var name = Branding.Strings.NasuniServiceName;
            var agent = _fixture.Connect();
            try
            {
                var ini = new MemoryIniFile();
                ini.SetValue("NASUNI1", "ID", "33333333-3333-3333-3333-333333333333");
                ini.SetValue("NASUNI1", "HOST", "nasuni1.test");
                agent.MergeFile(ini);
                AgentFixture.WaitUntil(() => Info(agent, name).Status == ServiceStatus.Running, 60);
                Assert.NotNull(Info(agent, name).Version);

                agent.SetServiceAccount(name, @"NT AUTHORITY\LocalService", "");
                Assert.Equal(@"NT AUTHORITY\LocalService", Info(agent, name).Account);

                // Stopped by hand, the monitor is started again by the checker: a new pid in mono-service's lock file.
                var lockFile = Path.Combine(_fixture.Root, "services", name, "lock");
                Func<string> pid = () => File.Exists(lockFile) ? File.ReadAllText(lockFile) : "";
                var first = pid();
                agent.StopService(name, false);
                AgentFixture.WaitUntil(() => Info(agent, name).Status == ServiceStatus.Running && pid() != first, 60);

                // The console disables a device by renaming its section: the service is stopped and removed.
                agent.RenameSection("NASUNI1", "DISABLED_NASUNI1");
                AgentFixture.WaitUntil(() =>
                {
                    try
                    {
                        return Info(agent, name).Status == ServiceStatus.NotInstalled;
                    }
                    catch (FaultException)
                    {
                        return false; // removed between the agent's "installed?" and "status?" questions
                    }
                }, 60);
                var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => agent.StartService(name, true));
                Assert.Contains("is not installed", fault.Detail.Message);
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }

        /// <summary>
        /// A second agent, the program itself started as a service by mono-service, whose
        /// AdminGroup names a group its process user is not in: the calls that check access are
        /// refused, the account lookup (no access check) is answered.
        /// </summary>
        [Fact]
        public void Agent_service_refuses_callers_outside_its_admin_group()
        {
            const string name = "ConfigurationAgentTests.SecondAgent";
            var agent = _fixture.Connect();
            try
            {
                var refused = _fixture.StartAgentService(agent, name, "nogroup");
                try
                {
                    Assert.True(refused.ResolveAccount("root").Successful);
                    Assert.Contains("principal refused", Assert.Throws<FaultException<ExceptionDetail>>(() => refused.GetStatus()).Detail.Message);
                    Assert.Contains("principal refused", Assert.Throws<FaultException<ExceptionDetail>>(() => refused.GetIniFile()).Detail.Message);
                }
                finally
                {
                    AgentFixture.Close(refused);
                }

                agent.StopService(name, true);
                AgentFixture.WaitUntil(() => Info(agent, name).Status == ServiceStatus.Stopped);
            }
            finally
            {
                AgentFixture.Close(agent);
            }
        }
    }
}
