/*
 * Runs the SharePoint monitoring loop for the agent and offers a one-off connection test. Monitor
 * wakes about every 100 ms. A ConfigurationChanged event only clears a flag; the next pass then
 * disposes the old hosts, reloads them from the agent and builds a new SharePointServer over the
 * enabled SharePoint hosts. That server decides when its polling interval has elapsed and reads
 * the audit logs. Test builds a throwaway host with the id "test", which makes SharePointServer
 * skip caching and saving, and returns the outcome as a serialized TestSharePointResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MonitorService.Model;
using MonitorService.Model.SharePointEvent;
using MonitorService.Model.Utils.WNet;
using NLog;
using Dalsanor.Common.Threading;
using EnPath = System.IO.Path;
using EnThread = System.Threading.Thread;

namespace SharePointMonitor
{
    public class Program : IActivityMonitor
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private IList<IMonitoredHost> _hosts = new List<IMonitoredHost>();
        /// <summary>
        /// False at start, so the first pass of Monitor loads the hosts. ConfigurationChanged sets
        /// it false again to force a reload.
        /// </summary>
        private bool _valid_hosts = false;

        private void Agent_ConfigurationChanged(object sender, EventArgs e)
        {
            Log.Debug("Configuration changed");
            _valid_hosts = false;
        }

        /// <summary>
        /// Disposes the hosts from the last query. Monitor replaces _hosts right after this, except
        /// when it is cancelling.
        /// </summary>
        private void Clean()
        {
            foreach (IMonitoredHost host in _hosts)
            {
                ((IDisposable)host).Dispose();
            }
        }

        public void Monitor(IAgent agent, CancellationToken cancelToken)
        {
            agent.ConfigurationChanged += Agent_ConfigurationChanged;
            SharePointServer sharepoint = null;

            while (true)
            {
                if (cancelToken.IsCancelled)
                {
                    Clean();
                    break;
                }

                if (!_valid_hosts)
                {
                    Clean();
                    _hosts = agent.QueryMonitoredHosts();
                    _valid_hosts = true;
                    var sp_hosts = new List<SPMonitoredHost>();
                    sharepoint = null;
                    var hostIds = new List<string>();
                    // Every SharePoint id, enabled or not, is passed to Polling, so the saved file
                    // keeps entries for disabled hosts too. Only enabled hosts are wrapped for
                    // polling.
                    foreach (var host in _hosts.Where(h => h.HostType == StorageDeviceType.SharePoint))
                    {
                        hostIds.Add(host.Id);
                        if (host.IsEnabled) { sp_hosts.Add(new SPMonitoredHost(host)); }
                    }
                    // With no enabled SharePoint host, sharepoint stays null and the loop only
                    // waits for cancellation or a new configuration.
                    if (sp_hosts.Count() > 0)
                    {
                        Polling polling = new Polling(hostIds.ToArray(), agent.DataDirectoryPath);
                        sharepoint = new SharePointServer(sp_hosts, polling, cancelToken);
                    }
                }

                if (sharepoint != null && sharepoint.IsPollingIntervalElapsed())
                {
                    try
                    {
                        sharepoint.GetAuditLogs();
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the loop keeps running. The next pass asks the
                        // server again whether to poll.
                        var message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                        Log.Error(message);
                    }
                }

                // The sleep bounds how soon cancellation or a configuration change is noticed, on
                // top of the time taken by a poll already running.
                EnThread.Sleep(100);
            }
        }

        public string Test(params string[] param)
        {
            Log.Info("Test started.");
            var message = String.Empty;
            try
            {
                // Fewer than three parameters throw IndexOutOfRangeException, and the catch turns
                // that into the returned message.
                var username = param[0];
                var password = param[1];
                var host = param[2];

                var iniFile = new MemoryIniFile();
                iniFile.SetValue("SHAREPOINT_MONITOR1", "HOST", Environment.MachineName);
                // SharePointServer.IsTest checks for the id "test". In a test the range starts at
                // the current time, the caches and polling.xml are left alone, and a missing
                // SharePoint library throws instead of returning quietly.
                iniFile.SetValue("SHAREPOINT_MONITOR1", "ID", "test");
                iniFile.SetValue("SHAREPOINT_MONITOR1", "LOGIN_USERNAME", username);
                iniFile.SetValue("SHAREPOINT_MONITOR1", "LOGIN_PASSWORD", password);
                MonitoredHost monitoredHost = MonitoredHost.CreateFromIniFile("SHAREPOINT_MONITOR1", iniFile);
                var sphosts = new List<SPMonitoredHost>();
                sphosts.Add(new SPMonitoredHost(monitoredHost));
                var cancelToken = new CancellationToken();
                // An empty data directory gives the relative path Data\polling.xml. That file is
                // read if it exists, but a test never writes it.
                var polling = new Polling(new string[] { monitoredHost.Id }, string.Empty);
                var sharepoint = new SharePointServer(sphosts, polling, cancelToken);
                sharepoint.GetAuditLogs();

                Log.Info("Test complited.");
            }
            catch (Exception ex)
            {
                message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                Log.Error("Test: " + message);
            }
            // The test succeeds only when no exception was caught, that is, when message stayed
            // empty.
            return new TestSharePointResult { Successful = string.IsNullOrEmpty(message), Message = message }.SerializeToString();
        }
    }
}
