/*
 * Keeps the Nasuni monitoring service, driven by ServiceUtil, in line with the enabled Nasuni
 * devices in the configuration, and uninstalls it once none remain. CheckConfig decides from
 * whether an enabled Nasuni device exists, whether the service is installed and running, and a
 * disk-space check on the first such device. EnableMonitoring installs, sets the start type and
 * starts with an --assembly argument. DisableMonitoring stops, resets the start type and only logs
 * failures. ServiceFullPath is filled lazily by CheckConfig and is the binary path every install
 * uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.IO;
using System.Net;
using Configuration.Monitor;
using ConfigurationAgent.Statistics;
using MonitorService.Model;
using MonitorService.Model.Utils;
using Dalsanor.Common;

namespace ConfigurationAgent.ServiceManagement
{
    class NasuniMonitor
    {
        private static readonly string ServiceName = Branding.Strings.NasuniServiceName;
        private static readonly StorageDeviceType DeviceType = StorageDeviceType.Nasuni;
        private static readonly string ServiceFileName = Branding.Strings.NasuniServiceFileName;
        private static readonly string ServiceDisplayName = Branding.Strings.NasuniServiceDisplayName;
        private static readonly string ServiceDescription = Branding.Strings.NasuniServiceDescription;
        private static readonly string MonitorFileName = Branding.Strings.NasuniMonitorFileName;

        private static string ServiceFullPath = string.Empty;

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        public static void CheckConfig(ConfigFile configFile, bool newFile, List<Warning> warnings)
        {
            if (ServiceFullPath == string.Empty)
            {
                // Set on the first call only, from the folder of the executing assembly.
                // InstallService and EnableMonitoring use this value.
                ServiceFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ServiceFileName);
            }

            bool hasNasuni = configFile.StorageDevices.Any(c => c.IsEnabled && c.DeviceType == StorageDeviceType.Nasuni);
            var isInstalled = IsInstalled();
            // An uninstalled service counts as not running, without its status being queried.
            bool isRunning = isInstalled && IsRunning();

            //if disabled
            if (!hasNasuni && isRunning)
            {
                //Disable
                Log.Info("No Nasuni NAS items in the INI file. Disabling Nasuni NAS monitoring");
                // Only a running service is stopped here. Removal is left to the uninstall step at
                // the end.
                DisableMonitoring();
            }
            if (hasNasuni)
            {
                // With low space, a running service is stopped, nothing is started, and the method
                // returns.
                if (IsLowDiskSpace(configFile))
                {
                    if (isRunning)
                    {
                        Log.Error("Low Disk Space. Disabling Nasuni NAS monitoring");
                        DisableMonitoring();
                    }
                    return;
                }
                else if (!isRunning)
                {
                    Log.Info("Nasuni NAS service is not running. Enabling monitoring.");
                    // Also covers a service that is not installed, since EnableMonitoring installs
                    // before starting.
                    EnableMonitoring();
                }
            }
            //delete the service files if uninstalled.
            if (!hasNasuni && isInstalled && IsStopped())
            {
                // IsStopped is asked afresh rather than reusing the earlier state. If a service
                // stopped just above does not report stopped yet, removal waits for a later
                // CheckConfig call.
                Log.Info("Nasuni NAS service is completely stopped -> uninstall it.");
                ServiceUtil.UnInstall(ServiceName);
            }
        }

        public static void StartService()
        {
            try
            {
                Log.Info("Enabling Nasuni monitoring");
                ServiceUtil.TryChangeStartType(ServiceName, true);
                // Sets the start type, then starts with an --assembly argument. Failures are
                // rethrown with the original as the inner exception.
                ServiceUtil.StartAsync(ServiceName, "--assembly=" + MonitorFileName);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Start Nasuni monitoring.", ex);
                throw new Exception("Failed to Start Nasuni monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        public static void InstallService()
        {
            try
            {
                Log.Debug("Installing Nasuni monitoring");
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Install Nasuni monitoring.", ex);
                throw new Exception("Failed to Install Nasuni monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        private static void RestartMonitoring()
        {
            try
            {
                ServiceUtil.TryChangeStartType(ServiceName, true);
                if (IsRunning())
                {
                    // The timeout comes from NasuniServiceRestartTimeoutSec, with 30 seconds as
                    // the fallback passed to Config.Get. A service that is not running is started
                    // instead.
                    ServiceUtil.Restart(ServiceName, TimeSpan.FromSeconds(Config.Get("NasuniServiceRestartTimeoutSec", 30)));
                }
                else
                {
                    ServiceUtil.StartAsync(ServiceName);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to restart Nasuni monitoring.", ex);
                throw new Exception("Failed to restart Nasuni monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        private static List<NetworkCredential> GetNasuniCredentials(ConfigFile configFile)
        {
            // Distinct compares the anonymous pairs by value after usernames are lowercased. So
            // "Admin"/"p1" and "admin"/"p1" give one credential, while "admin"/"p1" and
            // "admin"/"p2" give two.
            return configFile.StorageDevices
                .Where(c => c.IsEnabled && c.DeviceType == StorageDeviceType.Nasuni && !c.LoginUserName.IsNullOrEmpty())
                .Select(c => new { LoginUserName = c.LoginUserName.ToLowerInvariant(), LoginPassword = c.LoginPassword })
                .Distinct()
                .Select(c => new NetworkCredential(c.LoginUserName, c.LoginPassword))
                .ToList();
        }

        public static bool IsLowDiskSpace(ConfigFile configFile)
        {
            // Only the first enabled Nasuni device is checked. If there is none, space counts as
            // not low.
            var device = configFile.StorageDevices.FirstOrDefault(c => c.IsEnabled && c.DeviceType == DeviceType);
            if (device == null)
                return false;

            return DiskSpaceValidator.IsLowDiskSpace(device);
        }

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

        public static void EnableMonitoring()
        {
            try
            {
                Log.Debug("Installing {0} monitoring.", StorageDeviceTypes.GetDescription(DeviceType));
                // Install runs on every call, before the start type is set and the service is
                // started with the --assembly argument.
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);
                ServiceUtil.TryChangeStartType(ServiceName, true);

                Log.Debug("Enabling {0} monitoring.", StorageDeviceTypes.GetDescription(DeviceType));
                ServiceUtil.StartAsync(ServiceName, "--assembly=" + MonitorFileName);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to start {0} monitoring.".FormatWith(StorageDeviceTypes.GetDescription(DeviceType)), ex);
                // The rethrown exception keeps the original message text, but not the original
                // exception.
                throw new Exception("Failed to start {0} monitoring. {1}".FormatWith(StorageDeviceTypes.GetDescription(DeviceType), ex.Message));
            }
        }
        
        public static void DisableMonitoring()
        {
            try
            {
                // Failures are only logged, so CheckConfig still reaches its uninstall check after
                // a failed stop.
                ServiceUtil.StopAsync(ServiceName);
                ServiceUtil.TryChangeStartType(ServiceName, false);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to stop {0} monitoring.".FormatWith(StorageDeviceTypes.GetDescription(DeviceType)), ex);
            }
        }
    }
}
