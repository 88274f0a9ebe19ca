/*
 * Keeps a local monitoring Windows service in step with the storage devices in a ConfigFile.
 * CheckConfig looks at the enabled Celerra, Isilon and Proofpoint devices, the service state and
 * free disk space, and from these decides whether to install, enable, disable or uninstall the
 * service; it also adds Warning entries for the caller. Enabling and disabling edit the CEE
 * registry configuration through EnableCeeEndpoint, which registers or removes an endpoint name in
 * either the Audit or the VCAPS key. When any registry value was written, the external CEE
 * services are restarted. The service path is resolved on the first CheckConfig call and kept in
 * static state shared by all later calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using ConfigurationAgent.Statistics;

using Microsoft.Win32;

using MonitorService.Model;
using MonitorService.Model.Utils;

using NLog;

using Dalsanor.Common;

namespace ConfigurationAgent.ServiceManagement
{
    internal static class EmcMonitor
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly string ServiceName = Branding.Strings.CelerraServiceName;
        private static readonly string ServiceFileName = Branding.Strings.CelerraServiceFileName;
        private static readonly string ServiceDisplayName = Branding.Strings.CelerraServiceDisplayName;
        private static readonly string ServiceDescription = Branding.Strings.CelerraServiceDescription;
        /// <summary>
        /// Stays empty until CheckConfig first runs. EnableMonitoring passes it to the installer,
        /// so CheckConfig must have run once before EnableMonitoring is called directly.
        /// </summary>
        private static string ServiceFullPath = String.Empty;

        public static void CheckConfig(ConfigFile configFile, bool newFile, List<Warning> warnings)
        {
            if (ServiceFullPath == String.Empty)
            {
                // The service executable is expected in the same directory as the assembly that
                // contains this class.
                ServiceFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ServiceFileName);
            }

            // True when at least one enabled device has one of the three monitored types. Disabled
            // devices never count, so a config with only disabled ones leads to disabling the
            // service and later uninstalling it.
            bool checkerEnabled = configFile.StorageDevices.Any(c => c.IsEnabled &&
                   (c.DeviceType == StorageDeviceType.Celerra ||
                    c.DeviceType == StorageDeviceType.Isilon ||
                    c.DeviceType == StorageDeviceType.Proofpoint
                   ));

            bool celerraServiceInstalled = IsInstalled();
            // Short-circuits so the running state is queried only for an installed service; a
            // service that is not installed counts as not running.
            bool celerraServiceRunning = celerraServiceInstalled && IsRunning();

            // These flags are not refreshed after this point, so the uninstall step further down
            // queries IsStopped afresh instead of reusing them.
            if (!checkerEnabled && celerraServiceRunning)
            {
                Log.Info("No EMC items in the INI file. Disabling EMC monitoring");
                DisableMonitoring(configFile.AgentSettings);
            }

            // Either of the two monitor service names is enough to suppress the warning. The
            // warning is advisory only, and CheckConfig carries on after adding it.
            if (checkerEnabled && !ServiceUtil.IsServiceInstalled("EMC CEE Monitor") && !ServiceUtil.IsServiceInstalled("CEEMonitorSvc"))
            {
                warnings.Add(new Warning
                {
                    Message = "EMC CEE Monitor is not installed. The product depends on it to collect events. Install it on this or other machine.",
                });
                Log.Error("EMC CEE Monitor is not installed.");
            }

            if (checkerEnabled && !ServiceUtil.IsServiceInstalled("EMC Checker Server"))
            {
                warnings.Add(new Warning
                {
                    Message = "EMC CAVA service is not installed. The product depends on it to collect events. Install it on this or other machine.",
                });
                Log.Error("EMC CAVA service is not installed.");
            }

            if (checkerEnabled)
            {
                // Low disk space only disables a service that is running and never starts
                // anything; a stopped service is left unchanged in this branch.
                if (IsLowDiskSpace(configFile))
                {
                    if (celerraServiceRunning)
                    {
                        Log.Error("Low Disk Space. Disabling EMC monitoring");
                        DisableMonitoring(configFile.AgentSettings);
                    }
                }
                else
                {
                    // Start EMC CEE services
                    RunCEEservices();

                    // With newFile set, monitoring is enabled again even when the service already
                    // runs. This calls Install again and reapplies the registry endpoint settings
                    // from the current AgentSettings.
                    if (!celerraServiceRunning || newFile)
                    {
                        Log.Info("EMC service is not running. Enabling monitoring.");
                        EnableMonitoring(configFile.AgentSettings);
                    }
                }
            }

            // Checker not enabled and the service may or may not be enabled, but it is not running.
            // Disable the service, no more Checkers in our interest.
            if (!checkerEnabled && celerraServiceInstalled && IsStopped())
            {
                // IsStopped is queried now rather than taken from the earlier flags. A service
                // that DisableMonitoring has only just asked to stop is therefore uninstalled only
                // once it reports stopped, which can happen on a later CheckConfig call.
                Log.Info("EMC service is completely stopped -> uninstall it.");
                ServiceUtil.UnInstall(ServiceName);
            }

            // Report on filtering Access Zones
            if (checkerEnabled && IsInstalled() && IsRunning() && IsCeeInstalled())
            {
                // Installed and running are re-queried in the condition above because
                // EnableMonitoring may just have changed them. Any device qualifies, enabled or
                // not, when it lists several access zones or a single zone other than "*": ["*"]
                // means no filtering, while ["z1"] or ["*","z1"] does filter.
                if (configFile.StorageDevices.Any(device => (device.IsilonAccessZones.Length > 1) || (device.IsilonAccessZones.Length == 1 && device.IsilonAccessZones[0] != "*")))
                {
                    string warning;
                    Version ceeVersion = CeeVersion(out warning);
                    if (warning == String.Empty && ceeVersion < new Version(7, 1, 0, 0))
                        warning = "CEE version is less than 7.1. Please, update the CEE for filtering by Access Zones.";

                    if (warning != String.Empty)
                    {
                        warnings.Add(new Warning
                        {
                            Message = warning,
                        });
                    }
                }
            }

            // Report on devices if Report UNC Path feature requires Credentials for One FS API
            foreach (StorageDevice device in configFile.StorageDevices.Where(c => c.DeviceType == StorageDeviceType.Isilon && c.ReportUncPath && (c.LoginUserName.IsNullOrEmpty() || c.LoginPassword.IsNullOrEmpty())))
            {
                // Adds one warning per Isilon device that has ReportUncPath on and lacks a user
                // name or password, prefixed with the device host. This check ignores IsEnabled
                // and checkerEnabled.
                warnings.Add(new Warning { Message = device.Host + " : Report UNC Path feature requires credentials to access to OneFS API. Please provide the credentials in device properties." });
            }
        }

        /// <summary>
        /// Requests a start for each of the three external services that is installed but not
        /// running. Services that are absent are skipped without a message, and the outcome of each
        /// start request is not checked here.
        /// </summary>
        private static void RunCEEservices()
        {
            // CEEMonitorSvc
            if (ServiceUtil.IsServiceInstalled("CEEMonitorSvc") && !ServiceUtil.IsServiceRunning("CEEMonitorSvc"))
            {
                ServiceUtil.StartAsync("CEEMonitorSvc");
                // Logged at error level after the start request, so the log records that the
                // service had been found stopped.
                Log.Error("CEEMonitorSvc is not started. Start it.");
            }

            // "EMC CEE Monitor"
            if (ServiceUtil.IsServiceInstalled("EMC CEE Monitor") && !ServiceUtil.IsServiceRunning("EMC CEE Monitor"))
            {
                ServiceUtil.StartAsync("EMC CEE Monitor");
                Log.Error("EMC CEE Monitor is not started. Start it.");
            }

            // "EMC Checker Server"
            if (ServiceUtil.IsServiceInstalled("EMC Checker Server") && !ServiceUtil.IsServiceRunning("EMC Checker Server"))
            {
                ServiceUtil.StartAsync("EMC Checker Server");
                Log.Error("EMC Checker Server is not started. Start it.");
            }
        }

        /// <summary>
        /// Only the first enabled device of the three monitored types is checked, so the
        /// DiskSpaceValidator verdict for that one device decides for all of them. Returns false
        /// when no such device exists.
        /// </summary>
        public static bool IsLowDiskSpace(ConfigFile configFile)
        {
            //if EMC is not enabled there is no need to check diskspace any further
            StorageDevice checker = configFile.StorageDevices.FirstOrDefault(device => device.IsEnabled &&
                (device.DeviceType == StorageDeviceType.Celerra ||
                device.DeviceType == StorageDeviceType.Isilon ||
                device.DeviceType == StorageDeviceType.Proofpoint));

            if (checker == null)
                return false;

            return DiskSpaceValidator.IsLowDiskSpace(checker);
        }

        /// <summary>
        /// IsInstalled, IsRunning and IsStopped each query the monitoring service by ServiceName on
        /// every call; nothing is cached.
        /// </summary>
        public static bool IsInstalled()
        {
            return ServiceUtil.IsServiceInstalled(ServiceName);
        }

        public static bool IsRunning()
        {
            return ServiceUtil.IsServiceRunning(ServiceName);
        }

        public static bool IsStopped()
        {
            return ServiceUtil.IsServiceStopped(ServiceName);
        }

        /// <summary>
        /// Installs the service, then registers the endpoint with a restart of the CEE services
        /// allowed, then switches the start type with true and requests a start, in that order.
        /// </summary>
        public static void EnableMonitoring(AgentSettings agentSettings)
        {
            try
            {
                Log.Debug("Installing EMC monitoring");
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);

                Log.Debug("Enabling EMC monitoring");
                // Configure FX Monitor in order to get plug-in events.
                EnableCeeEndpoint(agentSettings, true, true);

                ServiceUtil.TryChangeStartType(ServiceName, true);
                ServiceUtil.StartAsync(ServiceName);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Install and Start EMC monitoring.", ex);
                // The original exception is logged and replaced by a new Exception that carries
                // its message, so the failure propagates to CheckConfig's caller.
                throw new Exception("Failed to Install and Start EMC monitoring. {0}".FormatWith(ex.Message));
            }
        }

        /// <summary>
        /// Unregisters the endpoint before stopping the service, then requests a stop and switches
        /// the start type with false. Failures are only logged and swallowed, so CheckConfig
        /// continues.
        /// </summary>
        public static void DisableMonitoring(AgentSettings agentSettings)
        {
            try
            {
                Log.Debug("Stoping EMC monitoring");
                // Remove CA endpoint from the list of FX endpoints otherwise
                // we will get the access denied errors related to "Access the WMI Namespace"
                // permission issue.
                EnableCeeEndpoint(agentSettings, false, true);
                Log.Debug("Cee Endpoint disabled");
                ServiceUtil.StopAsync(ServiceName);
                ServiceUtil.TryChangeStartType(ServiceName, false);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Stop and UnInstall EMC monitoring.", ex);
            }
        }

        /// <summary>
        /// Overload that discards the error text; an unreadable version comes back as 0.0.0.0.
        /// </summary>
        public static Version CeeVersion()
        {
            string error;
            return CeeVersion(out error);
        }

        public static bool IsCeeInstalled()
        {
            // Reports only whether the Audit configuration key exists, opened read-only; the
            // values inside it are not checked.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\EMC\CEE\CEPP\Audit\Configuration", /*writable*/ false))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Registers (or removes registration of) our endpoint with EMC CEE.
        /// It also enables the EMC CEE endpoint feed if it is not already enabled and disables it otherwise.
        /// </summary>
        /// <param name="enable">true - to register the endpoint, false - to unregister.</param>
        private static void EnableCeeEndpoint(AgentSettings agentSettings, bool enable, bool allowRestart)
        {
            // Set by every registry write in either key. The CEE services are restarted at the end
            // only when this is set and allowRestart is true.
            bool cepEndpoint = false;

            // Our name of the endpoint.
            String ourEndPointName = Config.Get<String>("CeeEndPointName", Branding.Strings.CelerraServiceCeeRegisterEndpoint);

            Log.Debug("Configuring EMC CEE endpoint");

            // Windows Registry Editor Version 5.00
            //
            // [HKEY_LOCAL_MACHINE\SOFTWARE\EMC\CEE\CEPP\Audit\Configuration]
            // "EndPoint"="CA;FEED;X1;"
            // "Enabled"=dword:00000000
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\EMC\CEE\CEPP\Audit\Configuration", /*writable*/ true))
            {
                // EMC CEE is not installed, return immediately.
                if (key == null)
                {
                    Log.Debug("EMC CEE is not installed, nothing to configure.");
                    // Returning here skips the VCAPS key and the service restart altogether.
                    return;
                }

                // A missing or non-string EndPoint value is read as empty. The list is split on
                // ';', trimmed and cleared of blanks, so " A ;B;;" gives [A, B], and our name is
                // matched case-insensitively.
                string emcEndPoints = key.GetValue("EndPoint", "") as string ?? "";
                string[] endPoints = emcEndPoints.Split(';').Select(value => value.Trim()).Where(value => !value.IsNullOrEmpty()).ToArray();
                bool contains = endPoints.Contains(ourEndPointName, StringComparer.InvariantCultureIgnoreCase);

                // The Audit key receives our endpoint only when VCAPS is off. With VCAPS on, or
                // when disabling, our name is removed from it, so the enable path leaves at most
                // one of the two keys holding our registration.
                if (enable && !agentSettings.CeeVCapsEnabled)
                {
                    if (!contains)
                    {
                        // Appends to the raw string, not to the parsed list, so a trailing ';'
                        // leaves an empty item: "A;" becomes "A;;ours". The parsing above ignores
                        // such blanks.
                        emcEndPoints = emcEndPoints.IsNullOrEmpty()
                            ? ourEndPointName : (emcEndPoints + ";" + ourEndPointName);
                        key.SetValue("EndPoint", emcEndPoints);
                        cepEndpoint = true;
                        Log.Debug("Added EMC CEE Audit endpoint");
                    }

                    // Enabled is read as a DWORD, taken as 0 when absent, and set to 1 whenever it
                    // is 0.
                    if ((int)key.GetValue("Enabled", 0) == 0)
                    {
                        key.SetValue("Enabled", 1);
                        cepEndpoint = true;
                        Log.Debug("Enabled EMC CEE Audit endpoint");
                    }
                }
                else
                {
                    bool disableEmc = false;

                    if (contains)
                    {
                        // Rebuilds the value from the parsed list, so besides dropping our name it
                        // also drops blanks and spaces: "A; Ours ;B;" becomes "A;B".
                        string newEndPointValue = String.Join(";", endPoints.Where(value => !value.EqualsNoCase(ourEndPointName)).ToArray());
                        key.SetValue("EndPoint", newEndPointValue);
                        cepEndpoint = true;
                        // Enabled is cleared only when our removal leaves the list empty. While
                        // other endpoints remain, the feed stays on, and if our name was never
                        // listed, Enabled is left as it is.
                        disableEmc = (newEndPointValue.IsNullOrEmpty());
                        Log.Debug("Removed EMC CEE Audit endpoint");
                    }

                    if (disableEmc && (int)key.GetValue("Enabled", 0) != 0)
                    {
                        key.SetValue("Enabled", 0);
                        cepEndpoint = true;
                        Log.Debug("Disabled EMC CEE Audit endpoint");
                    }
                }
            }

            // Windows Registry Editor Version 5.00
            //
            // [HKEY_LOCAL_MACHINE\SOFTWARE\EMC\CEE\CEPP\VCAPS\Configuration]
            // "EndPoint"="CAVCAPS"
            // "FeedInterval"=dword:0000003e
            // "Enabled"=dword:00000001
            // "MaxEventsPerFeed"=dword:00000064
            using (RegistryKey vcapsKey = Registry.LocalMachine.OpenSubKey(@"Software\EMC\CEE\CEPP\VCAPS\Configuration", /*writable*/ true))
            {
                // EMC CEE is not installed, return immediately.
                if (vcapsKey == null)
                {
                    // Returning here also skips the restart at the end, even if the Audit key was
                    // just changed.
                    Log.Debug("EMC CEE is not installed, nothing to configure.");
                    return;
                }

                string emcEndPoints = vcapsKey.GetValue("EndPoint", "") as string ?? "";
                string[] endPoints = emcEndPoints.Split(';').Select(value => value.Trim()).Where(value => !value.IsNullOrEmpty()).ToArray();
                bool contains = endPoints.Contains(ourEndPointName, StringComparer.InvariantCultureIgnoreCase);

                // Same add and remove logic as for the Audit key, chosen when CeeVCapsEnabled is
                // true; this branch also synchronises the feed settings.
                if (enable && agentSettings.CeeVCapsEnabled)
                {
                    if (!contains)
                    {
                        emcEndPoints = emcEndPoints.IsNullOrEmpty()
                            ? ourEndPointName : (emcEndPoints + ";" + ourEndPointName);
                        vcapsKey.SetValue("EndPoint", emcEndPoints);
                        cepEndpoint = true;
                        Log.Debug("Added EMC CEE VCAPS endpoint");
                    }

                    if ((int)vcapsKey.GetValue("Enabled", 0) == 0)
                    {
                        vcapsKey.SetValue("Enabled", 1);
                        cepEndpoint = true;
                        Log.Debug("Enabled EMC CEE VCAPS endpoint");
                    }

                    // A missing FeedInterval is taken as 60 and a missing MaxEventsPerFeed as 100,
                    // so a setting equal to that default writes nothing. For example, with
                    // FeedInterval absent, a setting of 60 leaves the key untouched, while a
                    // setting of 30 writes 30.
                    if ((int)vcapsKey.GetValue("FeedInterval", 60) != agentSettings.CeeVCapsFeedInterval)
                    {
                        vcapsKey.SetValue("FeedInterval", agentSettings.CeeVCapsFeedInterval);
                        cepEndpoint = true;
                        Log.Debug("EMC CEE VCAPS FeedInterval has been changed, new value = {0}", agentSettings.CeeVCapsFeedInterval);
                    }

                    if ((int)vcapsKey.GetValue("MaxEventsPerFeed", 100) != agentSettings.CeeVCapsMaxEvents)
                    {
                        vcapsKey.SetValue("MaxEventsPerFeed", agentSettings.CeeVCapsMaxEvents);
                        cepEndpoint = true;
                        Log.Debug("EMC CEE VCAPS MaxEventsPerFeed has been changed, new value = {0}", agentSettings.CeeVCapsMaxEvents);
                    }
                }
                else
                {
                    bool disableEmc = false;

                    if (contains)
                    {
                        string newEndPointValue = String.Join(";", endPoints.Where(value => !value.EqualsNoCase(ourEndPointName)).ToArray());
                        vcapsKey.SetValue("EndPoint", newEndPointValue);
                        cepEndpoint = true;
                        disableEmc = newEndPointValue.IsNullOrEmpty();
                        Log.Debug("Removed EMC CEE VCAPS endpoint");
                    }

                    if (disableEmc && (int)vcapsKey.GetValue("Enabled", 0) != 0)
                    {
                        vcapsKey.SetValue("Enabled", 0);
                        cepEndpoint = true;
                        Log.Debug("Disabled EMC CEE VCAPS endpoint");
                    }
                }
            }

            // We should be sure than CAVA service is running
            // otherwise FX monitor won't be able to connect to our endpoint.
            if (cepEndpoint && allowRestart)
                RestartCeeServices();
        }

        /// <summary>
        /// Restarts the checker server without checking that it is installed, then restarts each of
        /// the two monitor services only if installed. All restarts use the timeout from
        /// EmcCeeServicesStopTimeoutSec, which defaults to 5 seconds.
        /// </summary>
        private static void RestartCeeServices()
        {
            try
            {
                Log.Debug("Restaring EMC Checker Server");
                // Restart Checker Service first so that FX Monitor can finally connect to us.
                TimeSpan timeout = TimeSpan.FromSeconds(Config.Get("EmcCeeServicesStopTimeoutSec", 5));

                ServiceUtil.Restart("EMC Checker Server", timeout, true /*Force custom code*/);
                Log.Debug("Restaring EMC CEE Monitor");

                if (ServiceUtil.IsServiceInstalled("CEEMonitorSvc"))
                    ServiceUtil.Restart("CEEMonitorSvc", timeout, true /*Force custom code*/);

                if (ServiceUtil.IsServiceInstalled("EMC CEE Monitor"))
                    ServiceUtil.Restart("EMC CEE Monitor", timeout, true /*Force custom code*/);
            }
            catch (Exception ex)
            {
                // An exception in any restart skips the remaining ones. It is logged as fatal and
                // not rethrown, so the registry changes stay written even if the services did not
                // restart.
                Log.FatalException("Failed to restart CEE services. {0}".FormatWith(ex.Message), ex);
            }
        }

        private static Version CeeVersion(out string error)
        {
            error = String.Empty;

            // [HKEY_LOCAL_MACHINE\SOFTWARE\EMC\CEE]
            // "Version"="8.0.1.519"
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\EMC\CEE", /*writable*/ false))
            {
                Version ceeVersion;
                if ((key != null && Version.TryParse(key.GetValue("Version", "") as string ?? "", out ceeVersion)))
                    return ceeVersion;
            }

            error = "Can't get EMC CEE version.";
            return new Version(0, 0, 0, 0);
        }
    }
}
