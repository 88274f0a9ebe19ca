/*
 * Keeps the list of monitored agents in step with an INI file that has one section per agent,
 * named AGENT plus a number and holding HOST, USERNAME and PASSWORD. The constructor can load the
 * file, creating it from a template when absent, deleting sections whose host repeats, and filling
 * Agents sorted by host. It can then register a local agent in one branding mode. Add, Update and
 * Remove write the INI file first and then change Agents, reopening the file on each call from the
 * path Load stored. The bulk methods start asynchronous refreshes or trace-level changes on the
 * agents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Configuration.Management.Deployment;
using MonitorService.Model;
using MonitorService.Model.Utils;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management
{
    public class AgentManager
    {
        #region Static fields

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Fields

        private string _iniPath;

        #endregion

        /// <summary>
        /// With initializeAgents false, Load never runs, so the INI path that Add, Update and
        /// Remove open stays null.
        /// </summary>
        public AgentManager(bool initializeAgents = true)
        {
            Agents = new ObservableCollection<Agent>();
            if (initializeAgents)
            {
                Load();
                // InitLocalAgent must follow Load because it looks in Agents for an existing
                // localhost entry and adds one through Add, which needs the INI path.
                InitLocalAgent();
            }
        }

        #region Properties

        public ObservableCollection<Agent> Agents { get; private set; }

        public int AgentPort => ManagementConfig.AgentPort;

        #endregion

        #region Methods

        public void RefreshAllIdleAsync()
        {
            foreach (var agent in Agents.Where(a => !a.IsBusy))
            {
                agent.RefreshAsync(true, null, null);
            }
        }

        public void RefreshAllNonFailedAndIdleAsync()
        {
            // Skips agents that are busy or whose install failed or never happened.
            foreach (var agent in Agents.Where(a => !a.IsBusy && a.InstallState != InstallState.Failed && a.InstallState != InstallState.NotInstalled))
            {
                agent.RefreshAsync(true, null, null);
            }
        }

        public void TestCredentials(string host, Credentials credentials)
        {
            Arg.IsNotNullOrEmpty(host, nameof(host));
            using (var connection = new Connection(host, credentials))
            {
                var deploy = new AgentDeploy(connection);
                deploy.TestCredentials(ManagementConfig.AdminGroupSid);
            }
        }

        public Agent Add(string host, Credentials credentials)
        {
            // Host is trimmed before the check, so null or whitespace-only input fails the
            // non-empty check; duplicates are matched against existing hosts with EqualsNoCase.
            host = (host ?? "").Trim();
            credentials = credentials ?? Credentials.CurrentUser;
            Arg.IsNotNullOrEmpty(host, nameof(host));
            var agent = Agents.FirstOrDefault(a => a.Host.EqualsNoCase(host));
            if (agent != null)
            {
                throw new ArgumentException("Agent already exists.");
            }

            var iniFile = new IniFile(_iniPath);
            var agentSectionNames = new HashSet<string>(GetAgentSectionNames(iniFile));
            string newSectionName = null;
            // Takes the lowest free number: with sections AGENT0 and AGENT2 present, the loop
            // stops at i = 1 and the new section is AGENT1.
            for (uint i = 0; i < uint.MaxValue; i++)
            {
                newSectionName = "AGENT" + i;
                if (!agentSectionNames.Contains(newSectionName))
                    break;
            }

            agent = new Agent(newSectionName, host, credentials);
            // The section is saved before the agent joins Agents, so a failed write leaves the
            // collection unchanged.
            SaveAgent(iniFile, agent);
            Agents.Add(agent);
            return agent;
        }

        public void Update(Agent agent)
        {
            Arg.IsNotNull(agent, nameof(agent));
            SaveAgent(new IniFile(_iniPath), agent);
        }

        public void Remove(string host)
        {
            host = (host ?? "").Trim();
            Arg.IsNotNullOrEmpty(host, nameof(host));
            var agent = Agents.FirstOrDefault(a => a.Host.EqualsNoCase(host));
            if (agent == null)
            {
                throw new ArgumentException("Agent not found.");
            }

            var iniFile = new IniFile(_iniPath);
            // The agent's Id is its section name, so only that agent's section is deleted.
            iniFile.DeleteSection(agent.Id);
            Agents.Remove(agent);
        }

        public void SetTraceLevelAsync(ServiceTraceLevel level)
        {
            foreach (var agent in this.Agents)
            {
                agent.SetTraceLevelAsync(level, null, null);
            }
        }

        private void Load()
        {
            _iniPath = ManagementConfig.AgentsIniFilePath;
            if (!File.Exists(_iniPath))
            {
                CreateDefaultIni(_iniPath);
            }
            // Reading one line makes an unreadable file fail here with an exception, before any
            // parsing.
            EnsureCanReadFile(_iniPath);

            var iniFile = new IniFile(_iniPath);

            // Duplicates are deleted from the file before loading, so the loop below sees each
            // host once.
            RemoveDuplicateAgents(iniFile);

            List<Agent> agents = new List<Agent>();
            foreach (string sectionName in GetAgentSectionNames(iniFile))
            {
                string host = iniFile.GetValue(sectionName, "HOST");
                if (host.IsNullOrEmpty())
                {
                    // Sections without HOST are logged and left out of Agents, but they stay in
                    // the file.
                    Log.Error("Invalid agent section [{0}]. HOST parameter not found. Skipping.", sectionName);
                    continue;
                }

                var credentials = new Credentials(iniFile.GetValue(sectionName, "USERNAME"), iniFile.GetPassword(sectionName, "PASSWORD"));
                var agent = new Agent(sectionName, host, credentials);
                agents.Add(agent);
            }
            // Sorts by host, ignoring case. The existing collection is cleared and refilled rather
            // than replaced, so anything holding Agents keeps the same instance.
            agents.Sort((a1, a2) => string.Compare(a1.Host, a2.Host, StringComparison.InvariantCultureIgnoreCase));

            Agents.Clear();
            agents.ForEach(a => Agents.Add(a));
        }

        private void InitLocalAgent()
        {
            // Outside this one branding mode, no local agent is set up.
            if (Branding.Strings.Mode != "IBM")
                return;

            var localAgent = new LocalAgent();
            if (!localAgent.IsInstalled)
            {
                // On a first install the agent port is checked before the service is installed;
                // the service is started either way.
                localAgent.EnsureAgentPortIsNotOccupied();
                localAgent.InstallAgentService();
            }
            localAgent.StartAgentService();

            // Add the agent if it doesn't already exist
            if (!Agents.Any(a => a.Host.EqualsNoCase("localhost")))
            {
                Add("localhost", Credentials.CurrentUser);
            }
        }

        /// <summary>
        /// Matching is by the AGENT prefix alone, so any section whose name starts with it counts,
        /// numbered or not.
        /// </summary>
        private static string[] GetAgentSectionNames(IniFile iniFile) => iniFile.GetSectionNames().Where(name => name.StartsWith("AGENT")).ToArray();

        private static void SaveAgent(IniFile iniFile, Agent agent)
        {
            iniFile.SetValue(agent.Id, "HOST", agent.Host);
            // HOST is always written; USERNAME and PASSWORD are removed from the section when
            // empty rather than stored blank.
            iniFile.SetValueOrRemoveIfEmpty(agent.Id, "USERNAME", agent.Credentials.FullName);
            iniFile.SetPasswordOrRemoveIfEmpty(agent.Id, "PASSWORD", agent.Credentials.Password);
        }

        private void CreateDefaultIni(string iniPath)
        {
            string iniDir = Path.GetDirectoryName(iniPath);
            if (iniDir != null && !Directory.Exists(iniDir))
            {
                Directory.CreateDirectory(iniDir);
            }
            if (!File.Exists(iniPath))
            {
                // The new file gets the branding template text in the INI file's default encoding.
                File.WriteAllText(iniPath, Branding.Strings.AgentsIniFileNameTemplate, IniFile.DefaultEncoding);
            }
        }

        private void EnsureCanReadFile(string iniFilePath)
        {
            using (var reader = File.OpenText(iniFilePath))
            {
                reader.ReadLine();
            }
        }

        private void RemoveDuplicateAgents(IniFile iniFile)
        {
            var hosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string sectionName in GetAgentSectionNames(iniFile))
            {
                string host = iniFile.GetValue(sectionName, "HOST");
                if (host.IsNullOrEmpty())
                    continue;

                // HashSet.Add returns false for a host already seen, compared ordinally and
                // ignoring case. The first section for a host is kept and every later one is
                // deleted.
                if (!hosts.Add(host))
                {
                    Log.Error("Duplicate agent '{0}' found. Removing section [{1}].", host, sectionName);
                    iniFile.DeleteSection(sectionName);
                }
            }
        }

        #endregion
    }
}
