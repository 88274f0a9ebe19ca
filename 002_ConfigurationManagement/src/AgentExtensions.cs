/*
 * Extension methods that install a monitoring agent and, when asked, make sure it ends up with one
 * enabled Windows monitoring device. InstallAsync logs the install and, on success, starts a
 * refresh. The refresh handler, AgentRefreshHandler, receives the agent as its state and then
 * enables an existing Windows device or adds a new one. Errors from enabling or adding are only
 * logged, and the caller's completion sees only the install result.
 */
using System;
using System.Linq;
using Configuration.Utils;
using MonitorService.Model;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management
{
    public static class AgentExtensions
    {
        #region Static fields

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        #endregion

        #region Methods

        /// <summary>
        /// The caller's completion runs once the install finishes, whether or not it failed. It
        /// gets the install exception (null on success) and the caller's own userState, not the
        /// inner state.
        /// </summary>
        public static void InstallAsync(this Agent agent, bool enableWindowsMonitoring, Action<Exception, object> completion = null, object userState = null)
        {
            Log.Info("Installing agent on '{0}'.", agent.Host);
            agent.InstallAsync((exception, state) =>
                               {
                                   if (exception != null)
                                   {
                                       Log.Error("Agent installation failed on '{0}': {1}", agent.Host, exception.ConcatMessages());
                                   }
                                   else
                                   {
                                       Log.Info("Agent was installed on '{0}'.", agent.Host);
                                       if (enableWindowsMonitoring)
                                       {
                                           // The agent is passed as state so the static handler
                                           // can find it; this refresh starts only after a
                                           // successful install and only when Windows monitoring
                                           // was requested.
                                           agent.RefreshAsync(true, AgentRefreshHandler, agent);
                                       }
                                   }

                                   if (completion != null)
                                   {
                                       completion(exception, userState);
                                   }
                               }, null);
        }

        /// <summary>
        /// The refresh exception is not examined; the handler works from whatever Devices list the
        /// agent holds at that point.
        /// </summary>
        private static void AgentRefreshHandler(Exception exception, object userState)
        {
            var agent = (Agent)userState;
            if (agent.Devices.Any(d => d.DeviceType == StorageDeviceType.Windows && d.IsEnabled))
            {
                Log.Debug("Agent on '{0}' already has an enabled Windows monitoring.", agent.Host);
                return;
            }
            // Reached only when no Windows device is enabled, so any Windows device found here is
            // a disabled one.
            var firstDisabledWindowsDevice = agent.Devices.FirstOrDefault(d => d.DeviceType == StorageDeviceType.Windows);
            if (firstDisabledWindowsDevice != null)
            {
                Log.Info("Enabling an existing Windows device on '{0}'.", agent.Host);
                agent.EnableDeviceAsync(firstDisabledWindowsDevice, true, (ex, _) =>
                {
                    if (ex != null)
                    {
                        Log.ErrorException("Failed to enable a Windows device on '{0}'. {1}".FormatWith(agent.Host, ex.Message), ex);
                    }
                }, null);
            }
            else
            {
                Log.Info("Adding and enabling Windows monitoring on '{0}'.", agent.Host);
                // A new device gets the agent's NetbiosName as its host, then common and Windows
                // defaults are filled in before it is added.
                StorageDevice device = StorageDevice.CreateNew(StorageDeviceType.Windows);
                device.Host = agent.NetbiosName;
                DefaultValues.FillCommonDefaults(agent, device);
                DefaultValues.FillDefaultWindowsOptions(device);
                agent.AddDeviceAsync(device, (ex, _) =>
                {
                    if (ex != null)
                    {
                        Log.ErrorException("Failed to add a Windows device to '{0}'. {1}".FormatWith(agent.Host, ex.Message), ex);
                    }
                }, null);
            }
        }

        #endregion
    }
}
