/*
 * Applies install, enable, disable and uninstall decisions to its own monitoring service, based on
 * enabled devices of type Hitachi, with no registry or external-service handling. CheckConfig
 * resolves the service path into static state on its first call. It then compares the device list
 * with the service state and free disk space, and calls EnableMonitoring, DisableMonitoring or
 * ServiceUtil.UnInstall accordingly. It never writes to the warnings list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using ConfigurationAgent.Statistics;

using MonitorService.Model;
using MonitorService.Model.Utils;

using NLog;

using Dalsanor.Common;

namespace ConfigurationAgent.ServiceManagement
{
    internal static class HitachiMonitor
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private static readonly string ServiceName = Branding.Strings.HitachiServiceName;
        private static readonly string ServiceFileName = Branding.Strings.HitachiServiceFileName;
        private static readonly string ServiceDisplayName = Branding.Strings.HitachiServiceDisplayName;
        private static readonly string ServiceDescription = Branding.Strings.HitachiServiceDescription;
        private static string ServiceFullPath = String.Empty;

        public static void CheckConfig(ConfigFile configFile, bool newFile, List<Warning> warnings)
        {
            if (ServiceFullPath == String.Empty)
            {
                // EnableMonitoring installs from this path, so CheckConfig must run once before
                // EnableMonitoring is called directly.
                ServiceFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ServiceFileName);
            }

            bool checkerEnabled = configFile.StorageDevices.Any(c => c.IsEnabled &&
                   (c.DeviceType == StorageDeviceType.Hitachi));

            bool celerraServiceInstalled = IsInstalled();
            // A service that is not installed counts as not running, without its state being
            // queried.
            bool celerraServiceRunning = celerraServiceInstalled && IsRunning();

            if (!checkerEnabled && celerraServiceRunning)
            {
                Log.Info("No Hitachi NAS items in the INI file. Disabling Hitachi NAS monitoring");
                DisableMonitoring();
            }

            if (checkerEnabled)
            {
                // Low disk space disables only a running service; a stopped one is left alone.
                if (IsLowDiskSpace(configFile))
                {
                    if (celerraServiceRunning)
                    {
                        Log.Error("Low Disk Space. Disabling Hitachi NAS monitoring");
                        DisableMonitoring();
                    }
                }
                else if (!celerraServiceRunning)
                {
                    // Monitoring is enabled only when the service is not running; newFile plays no
                    // part in this decision.
                    Log.Info("Hitachi NAS service is not running. Enabling monitoring.");
                    EnableMonitoring();
                }
            }

            // Checker not enabled and the service may or may not be enabled, but it is not running.
            // Disable the service, no more Checkers in our interest.
            if (!checkerEnabled && celerraServiceInstalled && IsStopped())
            {
                // IsStopped is queried afresh, so a service that was just asked to stop above is
                // removed only once it reports stopped.
                Log.Info("Hitachi NAS service is completely stopped -> uninstall it.");
                ServiceUtil.UnInstall(ServiceName);
            }
        }

        /// <summary>
        /// Only the first enabled Hitachi device is passed to DiskSpaceValidator; with none enabled
        /// the result is false.
        /// </summary>
        public static bool IsLowDiskSpace(ConfigFile configFile)
        {
            //if Hitachi NAS is not enabled there is no need to check diskspace any further
            StorageDevice checker = configFile.StorageDevices.FirstOrDefault(device => device.IsEnabled &&
                (device.DeviceType == StorageDeviceType.Hitachi));

            if (checker == null)
                return false;

            return DiskSpaceValidator.IsLowDiskSpace(checker);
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

        /// <summary>
        /// Installs the service, switches the start type with true and requests a start. Any
        /// failure is logged and rethrown as a new Exception with the original message.
        /// </summary>
        public static void EnableMonitoring()
        {
            try
            {
                Log.Debug("Installing Hitachi NAS monitoring");
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);
                Log.Debug("Enabling Hitachi NAS monitoring");

                ServiceUtil.TryChangeStartType(ServiceName, true);
                ServiceUtil.StartAsync(ServiceName);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Install and Start Hitachi NAS monitoring.", ex);
                throw new Exception("Failed to Install and Start Hitachi NAS monitoring. {0}".FormatWith(ex.Message));
            }
        }

        /// <summary>
        /// Requests a stop and switches the start type with false. Failures are only logged, so
        /// CheckConfig carries on.
        /// </summary>
        public static void DisableMonitoring()
        {
            try
            {
                Log.Debug("Stoping Hitachi NAS monitoring");
                ServiceUtil.StopAsync(ServiceName);
                ServiceUtil.TryChangeStartType(ServiceName, false);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Stop and UnInstall Hitachi NAS monitoring.", ex);
            }
        }
    }
}
