/*
 * Hosts the agent: it reads one INI file, runs service checker, archiving, log statistics and
 * search workers over it, and exposes AgentService over net.tcp. The constructor creates the parts
 * and records the instance in a static slot. Start wires the config file into the workers and
 * starts them before opening the host, and Stop aborts the host before stopping the workers.
 * Dispose stops once and then disposes the config file. A behavior on the host gives calls that
 * arrive without a security context the principal of the agent process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using ConfigurationAgent.Management;
using ConfigurationAgent.Search;
using ConfigurationAgent.ServiceManagement;
using ConfigurationAgent.Statistics;
using MonitorService.Model;
using MonitorService.Model.Utils;
using Dalsanor.Common;

namespace ConfigurationAgent
{
    /// <summary>
    /// The agent: its INI file, the workers that follow it (service checker, archiving, log
    /// statistics, searches) and the net.tcp host of AgentService. Current returns the most
    /// recently constructed instance.
    /// </summary>
    internal class App : IDisposable
    {
        /// <summary>
        /// Set by each constructor and never cleared, so Current keeps pointing at the last App
        /// even after it is disposed.
        /// </summary>
        private static App _instance;
        private ServiceHost _host;
        private bool _disposed;

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public static App Current
        {
            get { return _instance; }
        }

        public ConfigFile ConfigFile { get; private set; }
        public ServiceChecker ServiceChecker { get; private set; }
        public ArchivingManager ArchivingManager { get; private set; }
        public LogStatistics LogStatistics { get; private set; }
        public SearchManager SearchManager { get; private set; }

        public App(string iniFilePath)
        {
            _instance = this;
            Log.Info("Agent created for {0}", iniFilePath);
            ConfigFile = new ConfigFile(iniFilePath);
            ServiceChecker = new ServiceChecker();
            ArchivingManager = new ArchivingManager();
            LogStatistics = new LogStatistics();
            SearchManager = new SearchManager { ConfigFile = ConfigFile };
        }

        /// <summary>
        /// The workers first, since every operation of AgentService reads them; then the host.
        /// </summary>
        public void Start()
        {
            Log.Info("Starting the agent.");
            ServiceChecker.FileToCheck = ConfigFile;
            ServiceChecker.Start();
            ArchivingManager.ConfigFile = ConfigFile;
            ArchivingManager.Start();
            LogStatistics.ConfigFile = ConfigFile;
            LogStatistics.Start();

            _host = CreateHost();
            _host.Open();
            Log.Info("The agent listens on {0}.", _host.Description.Endpoints[0].Address);
        }

        public void Stop()
        {
            Log.Info("Stopping the agent.");
            // Aborting drops calls in progress at once. Doing it before the workers stop keeps new
            // calls from reaching workers that are shutting down.
            if (_host != null)
            {
                _host.Abort();
                _host = null;
            }
            SearchManager.Stop();
            ServiceChecker.Stop();
            ArchivingManager.Stop();
            LogStatistics.Stop();
            Log.Info("The agent was stopped.");
        }

        public void Dispose()
        {
            // A second Dispose is a no-op. The config file is disposed only after Stop, since the
            // workers hold it.
            if (_disposed)
                return;
            _disposed = true;
            Stop();
            ConfigFile.Dispose();
        }

        /// <summary>
        /// One entry per device: the log file counters of LogStatistics with the archive counters
        /// of ArchivingManager.
        /// </summary>
        public Counters[] GetFilesStatistics()
        {
            var result = new Dictionary<string, Counters>();
            foreach (var item in LogStatistics.GetSnapshot())
            {
                // Null and empty device names share the key "", so they merge into one entry. A
                // later snapshot item with the same key replaces the earlier one.
                result[item.DeviceName ?? ""] = new Counters
                {
                    DeviceName = item.DeviceName,
                    FilesCount = item.FilesCount,
                    FilesSize = item.FilesSize,
                    LastUpdateUtc = item.LastUpdateUtc
                };
            }
            foreach (var item in ArchivingManager.GetSnapshot())
            {
                Counters counters;
                // A device seen only in the archive snapshot gets a new entry with unset file
                // counters. For example, statistics for A and archives for A and B give two
                // entries, with B holding archive counters only.
                if (!result.TryGetValue(item.DeviceName ?? "", out counters))
                    result[item.DeviceName ?? ""] = counters = new Counters { DeviceName = item.DeviceName };
                counters.ArchiveFilesCount = item.ArchiveFilesCount;
                counters.ArchiveFilesSize = item.ArchiveFilesSize;
                counters.ArchiveLastUpdateUtc = item.ArchiveLastUpdateUtc;
            }
            return result.Values.ToArray();
        }

        /// <summary>
        /// The endpoint the management console's AgentServiceClient connects to:
        /// net.tcp://host:AgentPort/agent, Windows transport security, duplex for the search
        /// callback, the same message sizes as the client.
        /// </summary>
        private static ServiceHost CreateHost()
        {
            // Uses Windows credentials with encrypt-and-sign protection. Buffer and message limits
            // come from ManagementConfig, and the XML reader quotas are set to their maximum.
            var binding = new NetTcpBinding(SecurityMode.Transport)
            {
                Security =
                {
                    Transport = { ClientCredentialType = TcpClientCredentialType.Windows, ProtectionLevel = ProtectionLevel.EncryptAndSign }
                },
                MaxBufferSize = ManagementConfig.AgentMaxBufferSize,
                MaxReceivedMessageSize = ManagementConfig.AgentMaxMessageSize,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };

            var host = new ServiceHost(typeof(AgentService));
            host.AddServiceEndpoint(typeof(Configuration.Model.IAgentService), binding,
                "net.tcp://localhost:{0}/agent".FormatWith(ManagementConfig.AgentPort));
            // ServiceHost adds a ServiceDebugBehavior by default, so Find returns it; exception
            // details then go back to clients in faults.
            host.Description.Behaviors.Find<ServiceDebugBehavior>().IncludeExceptionDetailInFaults = true;
            host.Description.Behaviors.Add(new ProcessIdentityPrincipal());
            return host;
        }

        /// <summary>
        /// Mono ignores transport security, so a call comes with no caller identity and
        /// CheckAccess would see an empty principal. Such a call runs under the identity the agent
        /// process runs as; the AdminGroup setting names the group that may manage the agent.
        /// </summary>
        private class ProcessIdentityPrincipal : IServiceBehavior, ICallContextInitializer
        {
            public object BeforeInvoke(InstanceContext instanceContext, IClientChannel channel, Message message)
            {
                // The principal in place before the call is returned as the correlation state and
                // restored in AfterInvoke, so the substitution never outlives one operation.
                var previous = Thread.CurrentPrincipal;
                // Only calls without a security context are changed; calls that carry a caller
                // keep their principal.
                if (ServiceSecurityContext.Current == null)
                    Thread.CurrentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return previous;
            }

            public void AfterInvoke(object correlationState)
            {
                Thread.CurrentPrincipal = (IPrincipal)correlationState;
            }

            public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
                // Registers this object as a call context initializer on every operation of every
                // endpoint, so BeforeInvoke and AfterInvoke wrap each call.
                foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
                    foreach (var endpoint in channelDispatcher.Endpoints)
                        foreach (var operation in endpoint.DispatchRuntime.Operations)
                            operation.CallContextInitializers.Add(this);
            }

            /// <summary>
            /// No binding parameters or validation are needed, so both interface methods are empty.
            /// </summary>
            public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
                System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
            {
            }

            public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
            {
            }
        }
    }
}
