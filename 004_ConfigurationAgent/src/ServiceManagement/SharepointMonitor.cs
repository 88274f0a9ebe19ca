/*
 * Keeps one monitoring Windows service in step with the configuration file, running as one of the
 * check delegates on every pass. CheckConfig compares whether an enabled device of this type
 * exists with whether the service is installed and running. From that it stops, installs, starts
 * or uninstalls the service, and on a new file it moves the service onto the devices' login
 * account. Changing the account resolves the user to a SID, grants the logon right to accounts
 * other than service accounts and Modify access to the log and program folders, and restarts the
 * service if it runs. The product version is read once when the type loads and selects the file
 * names and texts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using Branding;
using Configuration.Model;
using Configuration.Utils;
using MonitorService.Model;
using MonitorService.Model.Utils;
using Dalsanor.Common;
using ConfigurationAgent.Statistics;

namespace ConfigurationAgent.ServiceManagement {
    internal class SharepointMonitor {
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
        private static readonly string ServiceName = Strings.SharePointServiceName;
        private static readonly StorageDeviceType DeviceType = StorageDeviceType.SharePoint;
        /// <summary>
        /// An Unknown version falls back to 2013, so the chains below yield the empty string only
        /// for a version other than 2010, 2013 or 2016.
        /// </summary>
        private static readonly SharePointVersion version = SharePointVersions.GetVersion() != SharePointVersion.Unknown ? SharePointVersions.GetVersion() : SharePointVersion.SharePoint2013;
        private static readonly string ServiceFileName = version == SharePointVersion.SharePoint2010 ? Strings.SharePoint2010ServiceFileName : version == SharePointVersion.SharePoint2013 ? Strings.SharePoint2013ServiceFileName : version == SharePointVersion.SharePoint2016 ? Strings.SharePoint2016ServiceFileName : string.Empty;
        private static readonly string ServiceDisplayName = version == SharePointVersion.SharePoint2010 ? Strings.SharePoint2010ServiceDisplayName : version == SharePointVersion.SharePoint2013 ? Strings.SharePoint2013ServiceDisplayName : version == SharePointVersion.SharePoint2016 ? Strings.SharePoint2016ServiceDisplayName : string.Empty;
        private static readonly string ServiceDescription = version == SharePointVersion.SharePoint2010 ? Strings.SharePoint2010ServiceDescription : version == SharePointVersion.SharePoint2013 ? Strings.SharePoint2013ServiceDescription : version == SharePointVersion.SharePoint2016 ? Strings.SharePoint2016ServiceDescription : string.Empty;
        private static readonly string MonitorFileName = version == SharePointVersion.SharePoint2010 ? Strings.SharePoint2010MonitorFileName : version == SharePointVersion.SharePoint2013 ? Strings.SharePoint2013MonitorFileName : version == SharePointVersion.SharePoint2016 ? Strings.SharePoint2016MonitorFileName : string.Empty;
        /// <summary>
        /// Filled on the first CheckConfig call as the service file next to the executing assembly,
        /// then reused by every install.
        /// </summary>
        private static string ServiceFullPath = string.Empty;

        public static void CheckConfig(ConfigFile configFile, bool newFile, List<Warning> warnings) {

            if (ServiceFullPath == string.Empty) {
                ServiceFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ServiceFileName);
            }

            // Disabled devices don't count; only an enabled device of this type makes the service
            // wanted.
            var hasSharePoint = configFile.StorageDevices.Any(c => c.IsEnabled && c.DeviceType == DeviceType);
            var installed = IsInstalled();
            // Not queried when the service is missing, so running is false in that case.
            var running = installed && IsRunning();

            // Stops and disables a service that no device needs; the uninstall at the end waits
            // until the service reports stopped, which may take further passes because the stop is
            // asynchronous.
            if (!hasSharePoint && running) {
                Log.Info("There's no {0} in the INI file. Disabling {0} monitoring. ({1})", StorageDeviceTypes.GetDescription(DeviceType), SharePointVersions.GetDescription(version));
                DisableMonitoring();
            }

            if (hasSharePoint) {
                var lowDiskSpace = IsLowDiskSpace(configFile);
                // Low disk space overrides everything else: a running service is disabled and
                // nothing is installed, reconfigured or started. The return also skips the
                // uninstall check.
                if (lowDiskSpace) {
                    if (running) {
                        Log.Error("Low Disk Space. Disabling {0} monitoring. ({1})", StorageDeviceTypes.GetDescription(DeviceType), SharePointVersions.GetDescription(version));
                        DisableMonitoring();
                    }
                    return;
                }

                if (!installed) {
                    InstallService();
                }

                // Usernames are lowercased before Distinct, so one user written in two cases
                // counts once, while one user with two different passwords counts twice.
                var credentials = GetSharePointCredentials(configFile);

                // More than one distinct pair only adds a warning; the first pair is still applied
                // below.
                if (credentials.Count > 1)
                    warnings.Add(new Warning {
                        Message = "Cannot use different credentials for SharePoint devices. Make sure all SharePoint connections to use the same credentials."
                    });

                // Done only for a new file; periodic passes with the same file leave the service
                // account alone.
                if (credentials.Count >= 1 && newFile)
                    ChangeServiceCredentials(credentials[0], configFile);

                // Uses the state read at the top, so a service installed earlier in this pass is
                // started here.
                if (!running) {
                    StartService();
                }
            }

            // Requires a fully stopped state rather than just not running, so a service still
            // stopping after DisableMonitoring stays installed until a later pass sees it stopped.
            if (!hasSharePoint && installed && IsStopped()) {
                Log.Info("SharePoint service is completely stopped -> uninstall it.");

                ServiceUtil.UnInstall(ServiceName);
            }
        }

        public static void StartService() {
            try {
                Log.Info("Enabling SharePoint monitoring");
                ServiceUtil.TryChangeStartType(ServiceName, true);
                // Passes the version-specific monitor file name as the --assembly argument.
                ServiceUtil.StartAsync(ServiceName, new[] { "--assembly=" + MonitorFileName });
            } catch (Exception ex) {
                Log.ErrorException("Failed to Start SharePoint monitoring.", ex);
                // Rethrown with the inner message appended; inside CheckConfig this ends the pass
                // for this device type, and the checker loop logs it.
                throw new Exception("Failed to Start SharePoint monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        public static void InstallService() {
            try {
                Log.Debug("Installing SharePoint monitoring");
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);
            } catch (Exception ex) {
                Log.ErrorException("Failed to Install SharePoint monitoring.", ex);
                throw new Exception("Failed to Install SharePoint monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        public static void ChangeServiceCredentials(NetworkCredential newCredential, ConfigFile configFile) {
            Arg.IsNotNull(newCredential, "newCredential");

            // If the service already runs as this user, compared without case, only the password is set.
            if ((ServiceUtil.GetAccount(ServiceName) ?? "").EqualsNoCase(newCredential.UserName)) {
                // On this path the logon right, the folder access and the restart are all skipped.
                ServiceUtil.SetAccount(ServiceName, newCredential.UserName, newCredential.Password);
                return;
            }

            // Resolve user to SID
            Log.Debug("Resolving account '{0}'", newCredential.UserName);
            // Translate throws when the name can't be mapped to a SID, which stops before any
            // right or account is changed.
            var accountSid = (SecurityIdentifier)new NTAccount(newCredential.UserName).Translate(typeof(SecurityIdentifier));
            Log.Debug("Account '{0}' resolved to {1}", newCredential.UserName, accountSid);

            // If local/domain, grant 'Logon as a service' right
            if (!ServiceUtil.IsServiceAccountName(newCredential.UserName)) {
                using (var lsa = new LsaWrapper(null))
                {
                    Log.Debug("Granting account '{0}' 'Logon as a service' privilege", newCredential.UserName);
                    lsa.AddPrivileges(accountSid, "SeServiceLogonRight");
                }
            }

            // Folder access is granted before the account switch, so the service can write its
            // logs once it runs as the new user.
            GrantWriteAccess(accountSid, configFile);

            ServiceUtil.SetAccount(ServiceName, newCredential.UserName, newCredential.Password);

            // A stopped service is left stopped; the new account applies when it next starts.
            if (IsRunning())
                RestartMonitoring();
        }

        private static void RestartMonitoring() {
            try {
                ServiceUtil.TryChangeStartType(ServiceName, true);

                // Restart waits up to SharePointServiceRestartTimeoutSec (default 30) seconds.
                if (IsRunning())
                    ServiceUtil.Restart(ServiceName, TimeSpan.FromSeconds(Config.Get("SharePointServiceRestartTimeoutSec", 30)));
                else
                    ServiceUtil.StartAsync(ServiceName);

            } catch (Exception ex) {
                Log.ErrorException("Failed to restart SharePoint monitoring.", ex);
                throw new Exception("Failed to restart SharePoint monitoring. {0}".FormatWith(ex.Message), ex);
            }
        }

        /// <summary>
        /// Collects the bulk and notify log folders of every device of this type, enabled or not,
        /// plus the folders holding the INI file and this assembly. It keeps only existing folders,
        /// drops duplicates ignoring case, skips nested folders, and grants the account inheritable
        /// Modify on each remaining folder where it lacks it.
        /// </summary>
        private static void GrantWriteAccess(SecurityIdentifier accountSid, ConfigFile configFile) {
            Log.Debug("Ensure account has write access to trace and log folders.");

            var pathsToGrantAccess = new[] { configFile.IniFilePath, Assembly.GetExecutingAssembly().Location };

            var directories = configFile
                    .StorageDevices
                    .Where(config => config.DeviceType == StorageDeviceType.SharePoint)
                    .SelectMany(config => new[] { config.BulkLogPath, config.NotifyLogPath })
                .Concat(pathsToGrantAccess)
                .Where(path => !path.IsNullOrEmpty())
                .Select(Path.GetDirectoryName)
                .Where(dir => !dir.IsNullOrEmpty() && Directory.Exists(dir))
                .Distinct(StringComparer.InvariantCultureIgnoreCase)
                .ToList();

            // Folders that lie inside another listed folder are treated as nested and skipped,
            // since inherited rights cover them; e.g. C:\Logs\Bulk is dropped when C:\Logs is
            // listed.
            var parents = from f1 in directories
                          from f2 in directories
                          where f1.Length > f2.Length && f1.StartsWith(f2.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase)
                          select f1;

            // A folder that fails is logged and the rest are still processed.
            foreach (var dir in directories.Except(parents)) {
                Log.Debug("Checking security of directory '{0}'", dir);

                try {
                    var directoryInfo = new DirectoryInfo(dir);
                    var directorySecurity = directoryInfo.GetAccessControl(AccessControlSections.Access);

                    // Starting from Read leaves the test below to hinge on the account's allow
                    // rules; e.g. one allow rule granting FullControl already contains Modify, so
                    // nothing is added.
                    var rights = FileSystemRights.Read;

                    // Rules are read as SIDs so they compare directly with accountSid; explicit
                    // and inherited allow rules are OR-ed together, and deny rules are not taken
                    // into account.
                    foreach (FileSystemAccessRule rule in directorySecurity.GetAccessRules(includeExplicit: true, includeInherited: true, targetType: typeof(SecurityIdentifier)))
                        if (accountSid.Equals(rule.IdentityReference) && rule.AccessControlType == AccessControlType.Allow)
                            rights |= rule.FileSystemRights;

                    if ((rights & FileSystemRights.Modify) == FileSystemRights.Modify)  // Has enough rights, do nothing
                        Log.Debug("User already has all required rights.");
                    else {
                        Log.Debug("Granting write access to '{0}' on '{1}'", accountSid, dir);

                        // ContainerInherit and ObjectInherit carry the new rule down to files and
                        // subfolders.
                        directorySecurity.AddAccessRule(new FileSystemAccessRule(
                            accountSid,
                            FileSystemRights.Modify,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow
                        ));

                        // Writes the ACL back; AddAccessRule only changed the in-memory copy.
                        directoryInfo.SetAccessControl(directorySecurity);
                    }

                } catch (Exception e) {
                    Log.Error("Failed to grant access to '{0}' on '{1}'. {2}", accountSid, dir, e.Message);
                }
            }
        }

        private static List<NetworkCredential> GetSharePointCredentials(ConfigFile configFile) {
            return configFile.StorageDevices
                .Where(c => c.IsEnabled && c.DeviceType == StorageDeviceType.SharePoint && !c.LoginUserName.IsNullOrEmpty())
                .Select(c => new {
                    LoginUserName = c.LoginUserName.ToLowerInvariant(),
                    c.LoginPassword
                })
                .Distinct()
                .Select(c => new NetworkCredential(c.LoginUserName, c.LoginPassword))
                .ToList();
        }

        public static bool IsLowDiskSpace(ConfigFile configFile) {

            // Only the first enabled device of this type goes to the validator; with none the
            // result is false.
            var sharePointDevice = configFile.StorageDevices
                .FirstOrDefault(c => c.IsEnabled && c.DeviceType == DeviceType);

            if (sharePointDevice == null)
                return false;

            return DiskSpaceValidator.IsLowDiskSpace(sharePointDevice);
        }

        public static bool IsInstalled() {
            return ServiceUtil.IsServiceInstalled(ServiceName);
        }

        public static bool IsRunning() {
            return ServiceUtil.IsServiceRunning(ServiceName);
        }

        public static bool IsStopped() {
            return ServiceUtil.IsServiceStopped(ServiceName);
        }

        /// <summary>
        /// Installs, sets the start type and starts in one call; the rethrown exception keeps the
        /// original message but not the inner exception.
        /// </summary>
        public static void EnableMonitoring() {
            try {
                Log.Debug("Installing {0} monitoring. ({1})", StorageDeviceTypes.GetDescription(DeviceType), SharePointVersions.GetDescription(version));
                ServiceUtil.Install(ServiceName, ServiceDisplayName, ServiceDescription, ServiceFullPath);
                ServiceUtil.TryChangeStartType(ServiceName, true);

                Log.Debug("Enabling {0} monitoring.  ({1})", StorageDeviceTypes.GetDescription(DeviceType), SharePointVersions.GetDescription(version));
                ServiceUtil.StartAsync(ServiceName, new[] { "--assembly=" + MonitorFileName });
            } catch (Exception ex) {
                var message = string.Format("Failed to start {0} monitoring. ({1})", StorageDeviceTypes.GetDescription(DeviceType), SharePointVersions.GetDescription(version));
                Log.ErrorException(message, ex);
                throw new Exception("Failed to start {0} monitoring. ({1}) {2}".FormatWith(StorageDeviceTypes.GetDescription(DeviceType), SharePointVersions.GetDescription(version), ex.Message));
            }
        }
        /// <summary>
        /// Stops without waiting, then passes false to TryChangeStartType; failures are only logged
        /// and never rethrown, so CheckConfig carries on.
        /// </summary>
        public static void DisableMonitoring() {
            try {
                ServiceUtil.StopAsync(ServiceName);
                ServiceUtil.TryChangeStartType(ServiceName, false);
            } catch (Exception ex) {
                var message = "Failed to stop {0} monitoring.".FormatWith(StorageDeviceTypes.GetDescription(DeviceType));
                Log.ErrorException(message, ex);
            }
        }
    }
}
