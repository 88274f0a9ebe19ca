/*
 * Keeps one Windows service, driven by ServiceUtil, in step with the configuration. CheckConfig
 * looks for enabled NAS storage devices and checks disk space on the first one, then starts or
 * stops the service to match. State is read through IsInstalled and IsRunning. Changes go through
 * EnableMonitoring, which installs, sets the start type and starts, or DisableMonitoring, which
 * stops and resets the start type. ServiceFullPath is a shared static that stays empty until
 * CheckConfig first fills it, so an install made before that passes an empty path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.IO;
using Configuration.Monitor;
using ConfigurationAgent.Statistics;
using MonitorService.Model;
using MonitorService.Model.Utils;
using Dalsanor.Common;

namespace ConfigurationAgent.ServiceManagement
{
    class LoggingService
    {
        private static readonly string ServiceName = Branding.Strings.LoggingServiceName;
        private static readonly string ServiceFileName = Branding.Strings.LoggingServiceFileName;
        private static readonly string ServiceDisplayName = Branding.Strings.LoggingServiceDisplayName;
        private static readonly string ServiceDescription = Branding.Strings.LoggingServiceDescription;
        private static readonly string MonitorFileName = Branding.Strings.LoggingServiceFileName;

        private static string ServiceFullPath = string.Empty;

        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        static LoggingService()
        {
        }

        public static void CheckConfig(ConfigFile configFile, bool newFile, List<Warning> warnings)
        {
            // Filled on the first call only, as the service file name inside the folder of the
            // executing assembly.
            if (ServiceFullPath == string.Empty)
            {
                ServiceFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ServiceFileName);
            }
            bool isInstalled = IsInstalled();
            // Running is queried only for an installed service, so an absent service counts as not
            // running.
            bool isRunning = isInstalled && IsRunning();

            //if disabled
            bool hasNas = configFile.StorageDevices.Any(c => c.IsEnabled && (c.DeviceType == StorageDeviceType.Isilon || c.DeviceType == StorageDeviceType.VNXe || c.DeviceType == StorageDeviceType.VNX || c.DeviceType == StorageDeviceType.HCP || c.DeviceType == StorageDeviceType.Hitachi || c.DeviceType == StorageDeviceType.Nasuni || c.DeviceType == StorageDeviceType.DellCompellent));

            // Only enabled devices of the seven listed types count. With none of them and the
            // service not running, nothing changes, and this class never uninstalls.
            if (!hasNas && isRunning)
            {
                //Disable
                Log.Info("No NAS items in the INI file. Disabling logging service");
                DisableMonitoring();
            }
            if (hasNas)
            {
                // Low disk space wins over enabling. A running service is stopped, a stopped one
                // stays stopped, and the method returns.
                if (IsLowDiskSpace(configFile))
                {
                    if (isRunning)
                    {
                        Log.Error("Low Disk Space. Disabling logging service");
                        DisableMonitoring();
                    }
                    return;
                }
                else if (!isRunning)
                {
                    Log.Info("Loggings service is not running. Enabling service.");
                    // Reached with NAS devices present, enough space and the service not running,
                    // which includes a service that is not yet installed.
                    EnableMonitoring();
                }
            }
        }

        public static void StartService()
        {
            try
            {
                Log.Info("Enabling Logging monitoring");
                ServiceUtil.TryChangeStartType(ServiceName, true);
                // Unlike EnableMonitoring, this start passes an --assembly argument naming
                // MonitorFileName.
                ServiceUtil.StartAsync(ServiceName, "--assembly=" + MonitorFileName);
                
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Start Logging monitoring.", ex);
                throw new Exception("Failed to Start Logging monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        public static void InstallService()
        {
            try
            {
                Log.Debug("Installing Logging monitoring");
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to Install Logging monitoring.", ex);
                throw new Exception("Failed to Install Logging monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        private static void RestartMonitoring()
        {
            try
            {
                ServiceUtil.TryChangeStartType(ServiceName, true);
                if (IsRunning())
                {
                    // The timeout comes from the LoggingServiceRestartTimeoutSec setting, with 30
                    // seconds as the fallback passed to Config.Get. A service that is not running
                    // is just started.
                    ServiceUtil.Restart(ServiceName, TimeSpan.FromSeconds(Config.Get("LoggingServiceRestartTimeoutSec", 30)));
                }
                else
                {
                    ServiceUtil.StartAsync(ServiceName);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to restart Logging monitoring.", ex);
                throw new Exception("Failed to restart Logging monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }
        
        public static bool IsLowDiskSpace(ConfigFile configFile)
        {
            // Only the first enabled NAS device in list order is checked. If there is none, space
            // is reported as not low.
            var device = configFile.StorageDevices.FirstOrDefault(c => c.IsEnabled && (c.DeviceType == StorageDeviceType.Isilon || c.DeviceType == StorageDeviceType.VNXe || c.DeviceType == StorageDeviceType.VNX || c.DeviceType == StorageDeviceType.HCP || c.DeviceType == StorageDeviceType.Hitachi || c.DeviceType == StorageDeviceType.Nasuni || c.DeviceType == StorageDeviceType.DellCompellent));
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
                Log.Debug("Installing logging service.");
                // Install is called on every enable, whether or not the service already exists,
                // before the start type is changed and the service started.
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);
                ServiceUtil.TryChangeStartType(ServiceName, true);

                Log.Debug("Enabling logging service.");
                ServiceUtil.StartAsync(ServiceName);
            }
            catch (Exception ex)
            {
                Log.ErrorException(string.Format("Failed to start logging servuce."), ex);
                // The rethrown exception carries the original message text, but not the original
                // exception.
                throw new Exception(string.Format("Failed to start loggings service. {0}", ex.Message));
            }
        }

        public static void DisableMonitoring()
        {
            try
            {
                // Failures are only logged, so a failed stop does not end CheckConfig with an
                // exception.
                ServiceUtil.StopAsync(ServiceName);
                ServiceUtil.TryChangeStartType(ServiceName, false);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Failed to stop logging service.", ex);
            }
        }
    }
}
