/*
 * Keeps the Windows device monitoring service in step with the configuration file as one of the
 * check delegates. When no enabled Windows device is listed, a running service is stopped. When
 * one is listed and disk space is sufficient, a service that isn't running is installed and
 * started, unless an MSI installation is in progress, in which case the start waits for a later
 * pass. Low disk space stops a running service and skips the start. Unlike SharepointMonitor, this
 * code never uninstalls the service and does not use newFile or the warning list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Branding;
using MonitorService.Model;
using MonitorService.Model.Utils;
using ConfigurationAgent.Statistics;
using Dalsanor.Common;

namespace ConfigurationAgent.ServiceManagement {
    internal static class WindowsDriver {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private static readonly string ServiceName = Strings.WindowsDriverServiceName;
        private static readonly string ServiceFileName = Strings.WindowsDriverServiceFileName;
        private static readonly string ServiceDisplayName = Strings.WindowsDriverServiceDisplayName;
        private static readonly string ServiceDescription = Strings.WindowsDriverServiceDescription;
        /// <summary>
        /// Filled on the first CheckConfig call as the service file next to the executing assembly,
        /// then reused by every install.
        /// </summary>
        private static string ServiceFullPath = string.Empty;

        public static void CheckConfig(ConfigFile configFile, bool newFile, List<Warning> warnings) {

            if (ServiceFullPath == string.Empty) {
                ServiceFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ServiceFileName);
            }

            var hasWindows = configFile.StorageDevices.Any(c => c.IsEnabled && c.DeviceType == StorageDeviceType.Windows);

            // The short-circuit treats a missing service as not running without asking for its
            // state.
            var running = IsInstalled()&& IsRunning();

            if (!hasWindows && running) {
                Log.Info("There's no Windows device in the INI file. Disabling Windows monitoring.");
                DisableMonitoring();
            }

            if (hasWindows) {
                var lowDiskSpace = IsLowDiskSpace(configFile);
                if (lowDiskSpace) {
                    if (running) {
                        Log.Error("Low Disk Space. Disabling Windows monitoring");
                        DisableMonitoring();
                    }
                    return;
                }

                // Queried only when the service is down; the start is put off while an installer
                // runs, so the two don't clash.
                var msiInstall = !running && ServiceUtil.IsMsiInstallationInProgress();
                
                // EnableMonitoring calls Install on every such pass, even when the service exists
                // but is stopped.
                if (!running && !msiInstall) {
                    Log.Info("Windows monitoring service is not started. Starting.");
                    EnableMonitoring();
                    return;
                }

                // The service stays down; the next pass, at most one check interval later, tries
                // again.
                if (!running && msiInstall) {
                    Log.Info("Windows monitoring service is not started. Another Installation is in progress.");
                    return;
                }
            }
        }

        public static bool IsLowDiskSpace(ConfigFile configFile) {

            // Only the first enabled Windows device goes to the validator; with none the result is
            // false.
            var windowsDevice = configFile.StorageDevices
                .FirstOrDefault(c => c.IsEnabled && c.DeviceType == StorageDeviceType.Windows);

            if (windowsDevice == null)
                return false;

            return DiskSpaceValidator.IsLowDiskSpace(windowsDevice);
        }

        public static bool IsInstalled() {
            return ServiceUtil.IsServiceInstalled(ServiceName);
        }

        public static bool IsRunning() {
            return ServiceUtil.IsServiceRunning(ServiceName);
        }

        public static void EnableMonitoring() {
            try {
                Log.Debug("Installing Windows monitoring");
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);

                Log.Debug("Enabling Windows monitoring");
                ServiceUtil.StartAsync(ServiceName);
            } catch (Exception ex) {
                Log.ErrorException("Failed to start Windows monitoring.", ex);
                // Rethrown with only the message, not the inner exception; the checker loop logs
                // it.
                throw new Exception("Failed to start Windows monitoring. {0}".FormatWith(ex.Message));
            }
        }
        /// <summary>
        /// StopAsync returns without waiting; errors are only logged, and unlike SharepointMonitor
        /// the start type is left unchanged.
        /// </summary>
        public static void DisableMonitoring() {
            try {
                ServiceUtil.StopAsync(ServiceName);
            } catch (Exception ex) {
                Log.ErrorException("Failed to stop Windows monitoring.", ex);
            }
        }

    }

}
